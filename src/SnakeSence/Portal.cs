/*
 * Animates a portal that closes once: OnTryDestroy, received via SendMessage, starts a 1.2-second
 * countdown only from the running state. Update then plays the "end" animation once, and
 * DestroySelf removes the object.
 */
using System;
using UnityEngine;

namespace SnakeSence
{
	public class Portal : MonoBehaviour
	{
		protected const string kRunningAnim = "run";
		
		protected const string kEndAnim = "end";
		
		protected const int kRun = 0;
		
		protected const int kTryDestroy = 1;
		
		protected const int kDestroy = 2;
		
		protected int m_nState;
		
		protected float m_fLeft;
		
		protected Animator m_Animator;

		public Portal()
		{
		}
		
		private void Start()
		{
			this.m_nState = kRun;
			this.m_Animator = base.GetComponent<Animator>();
		}
		
		private void Update()
		{
			if (this.m_nState == kTryDestroy)
			{
				this.m_fLeft -= Time.deltaTime;
				if (this.m_fLeft <= 0f)
				{
					this.m_nState = kDestroy;
					if (this.m_Animator != null)
					{
						this.m_Animator.Play(kEndAnim);
					}
				}
			}
		}
		
		public void DestroySelf()
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		
		/// <summary>
		/// Calls after the first are ignored, so the countdown never restarts.
		/// </summary>
		protected void OnTryDestroy()
		{
			if (this.m_nState == kRun)
			{
				this.m_nState = kTryDestroy;
				this.m_fLeft = 1.2f;
			}
		}
	}
}

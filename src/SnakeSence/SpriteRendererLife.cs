/*
 * Fades the sprite's alpha linearly over m_LifeTime seconds, then destroys the object. With the
 * default 2 seconds, alpha is 0.25 after 1.5 seconds.
 */
using System;
using UnityEngine;

namespace SnakeSence
{
	public class SpriteRendererLife : MonoBehaviour
	{
		protected float m_fMaxLifeTime;
		
		protected SpriteRenderer m_SpriteRenderer;
		
		public float m_LifeTime = 2f;

		public SpriteRendererLife()
		{
		}
		
		private void Start()
		{
			this.m_fMaxLifeTime = this.m_LifeTime;
			this.m_SpriteRenderer = base.GetComponent<SpriteRenderer>();
		}
		
		private void Update()
		{
			this.m_LifeTime -= Time.deltaTime;
			if (this.m_LifeTime <= 0f)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
			else
			{
				Color color = this.m_SpriteRenderer.color;
				color.a = this.m_LifeTime / this.m_fMaxLifeTime;
				this.m_SpriteRenderer.color = color;
			}
		}
	}
}

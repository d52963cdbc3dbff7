/*
 * Holds one attack's damage value and its hit-effect, blood-effect and hit-sound ids. The
 * constructor runs Reset, which sets damage to 0 and each id to -1, and Clone copies all four
 * fields into an existing instance.
 */
using UnityEngine;

namespace SnakeSence.AttackSystem
{
	public class Data 
	{
		protected float m_fAttack;

		protected int m_nHitEffect;
		protected int m_nBloodEffect;

		protected int m_nHitSound;

		public Data()
		{
			Reset();
		}

		public void Reset()
		{
			m_fAttack = 0f;
			
			m_nHitEffect = -1;
			m_nBloodEffect = -1;

			m_nHitSound = -1;
		}

		public void Clone( ref Data other )
		{
			other.m_fAttack = m_fAttack;

			other.m_nHitEffect = m_nHitEffect;
			other.m_nBloodEffect = m_nBloodEffect;

			other.m_nHitSound = m_nHitSound;
		}

		public float attack
		{
			get{ return m_fAttack; }
			set{ m_fAttack = value; }
		}

		public int hitEffect
		{
			get{ return m_nHitEffect; }
			set{ m_nHitEffect = value; }
		}

		public int bloodEffect
		{
			get{ return m_nBloodEffect; }
			set{ m_nBloodEffect = value; }
		}

		public int hitSound
		{
			get{ return m_nHitSound; }
			set{ m_nHitSound = value; }
		}
	}
}

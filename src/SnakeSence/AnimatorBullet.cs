/*
 * Bullet whose setup also resets its local rotation and plays one of four directional clips from
 * Common.Globe.s_DirectionAction. The clip is chosen by the larger horizontal component of its
 * travel from start to end.
 */
using UnityEngine;

namespace SnakeSence
{
    public class AnimatorBullet : Bullet
    {
        public Animator m_Animator;

        ~AnimatorBullet() {

        }

        public override void Create(int nKey, Vector3 vStart, Vector3 vEnd, float fSpeed, int nAttackType, int nAttackRange, AttackSystem.Data attackData, bool bPlayer) {
            base.Create(nKey, vStart, vEnd, fSpeed, nAttackType, nAttackRange, attackData, bPlayer);            
            transform.localRotation = Quaternion.identity;
            
            if (m_Animator != null) {
                Vector3 vDir = vEnd - vStart;
                vDir.Normalize();
                float fX = Mathf.Abs(vDir.x);
                float fZ = Mathf.Abs(vDir.z);
                // E.g. start (0,0,0) and end (3,0,-4) normalize to (0.6, 0, -0.8); z dominates and
                // is negative, so Backward plays. Ties go to the z branch, and zero components
                // count as positive.
                if (fX > fZ)  {
                    if (vDir.x >= 0) {
                        m_Animator.Play(Common.Globe.s_DirectionAction[(int)Common.Globe.Direction.Right]);
                    }
                    else {
                        m_Animator.Play(Common.Globe.s_DirectionAction[(int)Common.Globe.Direction.Left]);
                    }
                }
                else {
                    if (vDir.z >= 0) {
                        m_Animator.Play(Common.Globe.s_DirectionAction[(int)Common.Globe.Direction.Forward]);
                    }
                    else {
                        m_Animator.Play(Common.Globe.s_DirectionAction[(int)Common.Globe.Direction.Backward]);
                    }
                }
            }
        }
    }
}

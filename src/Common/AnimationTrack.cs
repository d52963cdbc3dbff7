/*
 * Sits on an animated object, counts down an optional lifetime, and forwards animation event calls
 * to the AnimationOwner. The AnimationOwner registers itself here in its own Start. Without an
 * owner, Attack and FinishAttack do nothing and DestroySelf destroys the object directly.
 */
using UnityEngine;

namespace Common {
    public class AnimationTrack : MonoBehaviour {
        public bool m_TimeLimit;         // 是否有时间限制
        /// <summary>
        /// The countdown decrements this field in place, so the value set in the inspector is used
        /// up as the lifetime runs.
        /// </summary>
        public float m_RunTime;          // 运行时间   单位：秒
        public bool m_IgnorePause = true;  // 暂停游戏时忽略

        public const int kDestroyMessage = 10;
        protected bool m_bPause;
        protected float m_fAnimatorSpeed;
        protected Animator m_Animator;
        protected AnimationOwner m_Owner;

        // Get and Set
        public AnimationOwner owner {
            set { m_Owner = value; }
            get { return m_Owner; }
        }

        public AnimationTrack() {
            m_bPause = false;
            m_fAnimatorSpeed = 0.0f;
            m_Animator = null;
            m_Owner = null;
        }

        ~AnimationTrack() {
        }

        private void Start() {
            m_Animator = GetComponent<Animator>();
            if (m_Animator) {
                m_fAnimatorSpeed = m_Animator.speed;
            }
        }

        private void Update() {
            // The lifetime counts down only when m_TimeLimit is set. For example, m_RunTime 2 at
            // 60 frames per second reaches zero after about 120 frames, and then the object is
            // destroyed.
            if (m_bPause == false && m_TimeLimit) {
                m_RunTime -= Time.deltaTime;
                if (m_RunTime <= 0) {
                    Destroy(gameObject);
                }
            }
        }

        // 攻击动作回调事件
        public void Attack() {
            if (m_Owner) {
                m_Owner.OnAttack();
            }
        }

        // 完成攻击动作回调事件
        public void FinishAttack() {
            if (m_Owner) {
                m_Owner.OnFinishAttack();
            }
        }

        /// <summary>
        /// The owner is preferred so that a destroy callback set on it handles removal instead of a
        /// plain Destroy.
        /// </summary>
        public void DestroySelf() {
            if (m_Owner) {
                m_Owner.DestroySelf();
            }
            else {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Clears references as the object goes away, so late event calls see no owner.
        /// </summary>
        private void OnDestroy() {
            m_Animator = null;
            m_Owner = null;
        }
    }
}

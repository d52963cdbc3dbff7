/*
 * Links a spawned animated object back to the game object that owns it. AnimationTrack forwards
 * animation events here, and they are relayed to the owner through SendMessage. DestroySelf either
 * destroys the object or hands it, with its key, to a callback. It then clears the key, callback
 * and owner.
 */
using UnityEngine;

namespace Common {
    public class AnimationOwner : MonoBehaviour {
        public AnimationTrack m_AnimationTrack;
        protected int m_nKey;
        protected VoidDelegate m_DestroyMethod;
        protected GameObject m_Owner;

        // Get and Set
        public int key {
            set { m_nKey = value; }
            get { return m_nKey; }
        }

        // Set
        public VoidDelegate destroyMethod {
            set { m_DestroyMethod = value; }
        }

        public AnimationOwner() {
            // -1 means no key is assigned, and DestroySelf resets the key to this value.
            m_nKey = -1;
        }

        private void Start() {
            if (m_AnimationTrack != null) {
                m_AnimationTrack.owner = this;
            }
        }

        public virtual void Init(GameObject owner) {
            m_Owner = owner;
        }

        public void DestroySelf() {
            if (m_DestroyMethod == null) {
                Destroy(gameObject);
            }
            else {
                // When a callback is set, this method does not destroy the object. The callback
                // receives the key and the object and decides what happens to them.
                m_DestroyMethod(m_nKey, gameObject);
            }
            m_nKey = -1;
            m_DestroyMethod = null;
            m_Owner = null;
        }

        public void OnAttack() {
            if (m_Owner) {
                // DontRequireReceiver lets an owner without an OnAttackEnemy or OnFinishAttack
                // handler ignore the message without an error.
                m_Owner.SendMessage("OnAttackEnemy", SendMessageOptions.DontRequireReceiver);
            }
        }

        public void OnFinishAttack() {
            if (m_Owner) {
                m_Owner.SendMessage("OnFinishAttack", SendMessageOptions.DontRequireReceiver);
            }
        }

        public delegate void VoidDelegate(int nKey, GameObject obj);
    }
}

/*
 * Moves its owner along a spring motion computed by SpringVarTrack. Tick advances that calculation
 * each call and copies the resulting position onto the owner, and Run restarts it with new
 * parameters.
 */
using UnityEngine;

namespace Common {
    public class SpringTrack : MovementTrack {
        protected SpringVarTrack m_SpringVarTrack = null;

        public SpringTrack(GameObject owner, Vector3 vOrigin, Vector3 vDirection, float fCycles, float fTotalTime)
            : base(owner) {
            m_SpringVarTrack = new SpringVarTrack(vOrigin, vDirection, fCycles, fTotalTime);
        }

        public override void Tick(float fTime) {
            if (!m_bRunning) {
                return;
            }

            m_SpringVarTrack.Calculate(fTime);
            // The position from the final step is still applied before the track stops.
            m_bRunning = m_SpringVarTrack.run;
            m_Owner.transform.position = m_SpringVarTrack.position;
        }

        public void Run(Vector3 vOrigin, Vector3 vDirection, float fCycles, float fTotalTime) {
            if (m_SpringVarTrack == null) {
                m_SpringVarTrack = new SpringVarTrack(vOrigin, vDirection, fCycles, fTotalTime);
            }
            m_SpringVarTrack.Run(vOrigin, vDirection, fCycles, fTotalTime);
            m_bRunning = true;
        }
    }
}

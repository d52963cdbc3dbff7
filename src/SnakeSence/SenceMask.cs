/*
 * Animates the fill amount of a mask texture in Update: OpenMask runs it from 0 to 1 and CloseMask
 * from 1 to 0 over m_FillTime seconds. When a run completes, the state returns to Unknown and
 * messages go to MainSence and to the SnakeSenceControl on the object named Canvas. isRunning
 * reports whether a run is still in progress.
 */
using UnityEngine;

namespace SnakeSence {
    public class SenceMask : MonoBehaviour {
        protected enum State {
            Unknown,
            Open,
            Close
        }

        public UITexture m_TextureMask;
        public float m_FillTime = 1.2f;

        protected SenceMask.State m_State;
        protected float m_fRunningTime;
        protected float m_fFillAmount;

        public SenceMask() {
            m_State = SenceMask.State.Unknown;
        }

        // Use this for initialization
        void Start() {
        }
        
        // Update is called once per frame
        void Update() {
            switch( m_State ) {
            case SenceMask.State.Open:
                m_fRunningTime += Time.deltaTime;
                // Progress is linear; for example, with m_FillTime 1.2 the fill is 0.5 after 0.6
                // s. The frame that reaches 1.2 s snaps the fill to exactly 1.
                float fAmount = m_fRunningTime / m_FillTime;
                if( fAmount >= 1.0f ) {
                    m_State = SenceMask.State.Unknown;
                    m_TextureMask.fillAmount = 1.0f;
                    // DontRequireReceiver lets the run finish even when no component handles the
                    // message.
                    MainSence.instance.SendMessage( "OnOpenMask", SendMessageOptions.DontRequireReceiver );

                    GameObject canvas = GameObject.Find( "Canvas" );
                    if( canvas != null ) {
                        canvas.GetComponent<SenceSystem.SnakeSenceControl>().SendMessage( "Msg_UIReset", SendMessageOptions.DontRequireReceiver );
                    }
                }
                else {
                    m_TextureMask.fillAmount = fAmount;
                }
                break;

            case SenceMask.State.Close:
                m_fRunningTime += Time.deltaTime;
                // Mirrors the open case: with m_FillTime 1.2 the fill is 0.75 after 0.3 s, and it
                // is clamped to 0 on the last frame.
                float fAmountLeft = 1.0f - m_fRunningTime / m_FillTime;
                if( fAmountLeft <= 0.0f ) {
                    m_State = SenceMask.State.Unknown;
                    m_TextureMask.fillAmount = 0.0f;
                    MainSence.instance.SendMessage( "OnCloseMask", SendMessageOptions.DontRequireReceiver );

                    GameObject canvas = GameObject.Find( "Canvas" );
                    if( canvas != null ) {
                        canvas.GetComponent<SenceSystem.SnakeSenceControl>().SendMessage( "Msg_Bar", SendMessageOptions.DontRequireReceiver );
                    }
                }
                else {
                    m_TextureMask.fillAmount = fAmountLeft;
                }
                break;
            }
        }

        /// <summary>
        /// Without a texture the call does nothing, so the state stays as it was and no completion
        /// message is sent.
        /// </summary>
        public void OpenMask() {
            if( m_TextureMask != null ) {
                m_State = SenceMask.State.Open;
                m_fRunningTime = 0.0f;
                m_fFillAmount = 0.0f;
                m_TextureMask.fillAmount = m_fFillAmount;
            }
        }

        public void CloseMask() {
            if( m_TextureMask != null ) {
                m_State = SenceMask.State.Close;
                m_fRunningTime = 0.0f;
                m_fFillAmount = 1.0f;
                m_TextureMask.fillAmount = m_fFillAmount;
            }
        }

        public bool isRunning {
            get {
                return m_State != SenceMask.State.Unknown ? true : false;
            }
        }
    }
}

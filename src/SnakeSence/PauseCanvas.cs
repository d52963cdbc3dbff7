/*
 * Pause menu that freezes the game by setting Time.timeScale to 0 in Show and restores 1 in Hide.
 * m_Sel records which button caused the hide. When the fade finishes, OnAlphaFinish swaps the
 * billboards if the menu has just opened; if it closed through Exit, it saves and loads the main
 * scene.
 */
using UnityEngine;

namespace SnakeSence {
    public class PauseCanvas : MonoBehaviour {
        protected enum Sel : int {
            Unknown,
            Exit,
            Reset,
            Back
        }

        protected bool m_bShow;
        protected Sel m_Sel;
        protected TweenAlpha m_TweenAlpha;

        public PauseCanvas() {
            m_bShow = false;
        }

        // Use this for initialization
        void Start() {
            m_TweenAlpha = GetComponent<TweenAlpha>();
        }

        public void Show() {
            // Guarded so that a repeated Show neither replays the sound nor resets the choice.
            if( !m_bShow ) {
                m_bShow = true;
                // Resetting the choice keeps a stale Exit from an earlier pause from triggering
                // the scene change.
                m_Sel = Sel.Unknown;
                Time.timeScale = 0.0f;
                m_TweenAlpha.PlayForward();
                if( SoundManager.Instance != null ) {
                    SoundManager.Instance.PlaySound( "s55" );
                }
            }
        }

        public void Hide() {
            m_bShow = false;
            Time.timeScale = 1.0f;
            m_TweenAlpha.PlayReverse();
            Common.PlatformInterface.ShowBillboard( 0 );
            Common.PlatformInterface.HideBillboard( 1 );
            if( SoundManager.Instance != null ) {
                SoundManager.Instance.PlaySound( "s56" );
            }
        }

        public void OnExit() {
            m_Sel = Sel.Exit;
            Hide();
            if( SoundManager.Instance != null ) {
                SoundManager.Instance.PlaySound( "s04" );
            }
        }

        public void OnBack() {
            m_Sel = Sel.Back;
            Hide();
        }

        /// <summary>
        /// Only Exit has an action once the menu has closed; Back and Unknown simply leave it
        /// closed.
        /// </summary>
        public void OnAlphaFinish() {
            if( !m_bShow ) {
                switch( m_Sel ) {
                case Sel.Exit:
                    MainSence.instance.Save();
                    Common.PlatformInterface.HideAllBillboard();
                    Application.LoadLevel( Common.Globe.s_MainSence );
                    break;
                }
            }
            else {
                // The reverse of the swap in Hide: while paused, billboard 1 is shown and
                // billboard 0 hidden.
                Common.PlatformInterface.ShowBillboard( 1 );
                Common.PlatformInterface.HideBillboard( 0 );
            }
        }

        public bool isShow {
            get {
                return m_bShow;
            }
        }
    }
}

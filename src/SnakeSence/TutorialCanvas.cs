/*
 * Plays the tweens of the tutorial panels and keeps an attack-level indicator in step with
 * senceData.red. Panels with a guarded pair follow a two-step cycle on m_bShow. Show* works only
 * while the flag is false, and OnNextTutorial then sets it true. The matching Close or Hide works
 * only while it is true, and the next OnNextTutorial sets it false and advances the shell's
 * tutorial. The swipe prompts ignore the flag.
 */
using UnityEngine;

namespace SnakeSence {
    public class TutorialCanvas : MonoBehaviour {
        protected const int kBuffTweenRotate = 3;
        protected const int kBuffTweenAlpha = 4;

        protected static string kAttackEnhancement = "AttackEnhancement";
        protected static string kBuffAttack = "BuffLevel_Attack";

        public TweenScale m_IntroductionScale;
        public TweenAlpha m_SenceIntroductionAlpha;
        public TweenAlpha m_SwipeRightAlpha;
        public TweenAlpha m_SwipeDownAlpha;
        public TweenAlpha m_AttackTipsAlpha;
        public TweenAlpha m_GoodJobAlpha;
        public TweenScale m_EndTutorialScale;

        protected bool m_bShow;
        protected int m_nAttackLevel;
        protected UISprite m_BuffAttack;
        protected TweenAlpha m_AttackEnhancementAlpha;

        public TutorialCanvas() {
            m_bShow = false;
        }

        // Use this for initialization
        void Start() {
            // -1 never equals a level, so the first Update always syncs the indicator.
            m_nAttackLevel = -1;
            m_AttackEnhancementAlpha = transform.FindChild( kAttackEnhancement ).GetComponent<TweenAlpha>();
            m_BuffAttack = GameObject.Find( kBuffAttack ).GetComponent<UISprite>();
        }
        
        // Update is called once per frame
        void Update() {
            // Does work only when the level changes. At 0 the whole indicator is hidden without
            // touching its children. Otherwise the first three children light one per level, child
            // 3 appears only at level 3, and child 4's alpha tween replays if the level rose. For
            // example, going from 1 to 2 shows children 0 and 1, hides 2 and 3 and replays the
            // flash; dropping back to 1 updates them without the flash.
            if( m_nAttackLevel != MainSence.instance.senceData.red ) {
                if( MainSence.instance.senceData.red == 0 ) {
                    m_nAttackLevel = MainSence.instance.senceData.red;
                    m_BuffAttack.alpha = 0.0f;
                    return;
                }

                UISprite buff = null;
                m_BuffAttack.alpha = 1.0f;
                for( int i = 0; i < kBuffTweenRotate; ++i ) {
                    buff = m_BuffAttack.transform.GetChild( i ).GetComponent<UISprite>();
                    buff.alpha = ( i < MainSence.instance.senceData.red ) ? 1.0f : 0.0f;
                }
                buff = m_BuffAttack.transform.GetChild( kBuffTweenRotate ).GetComponent<UISprite>();
                buff.alpha = ( MainSence.instance.senceData.red == 3 ) ? 1.0f : 0.0f;

                if( MainSence.instance.senceData.red > m_nAttackLevel ) {
                    TweenAlpha buffAlpha = m_BuffAttack.transform.GetChild( kBuffTweenAlpha ).GetComponent<TweenAlpha>();
                    buffAlpha.tweenFactor = 0.0f;
                    buffAlpha.PlayForward();
                }

                m_nAttackLevel = MainSence.instance.senceData.red;
            }
        }

        public void ShowIntroduction() {
            // Show calls do not set m_bShow themselves. Until OnNextTutorial runs, the matching
            // Close call is ignored.
            if( !m_bShow && m_IntroductionScale != null ) {
                m_IntroductionScale.PlayForward();
            }
        }

        public void CloseIntroduction() {
            if( m_bShow ) {
                if( m_IntroductionScale != null ) {
                    m_IntroductionScale.PlayReverse();
                }
                if( SoundManager.Instance != null ) {
                    SoundManager.Instance.PlaySound( "s54" );
                }
            }
        }

        public void ShowSenceIntroduction() {
            if( !m_bShow && m_SenceIntroductionAlpha != null ) {
                m_SenceIntroductionAlpha.PlayForward();
            }
        }

        public void CloseSenceIntroduction() {
            if( m_bShow ) {
                if( m_SenceIntroductionAlpha != null ) {
                    m_SenceIntroductionAlpha.PlayReverse();
                }
                if( SoundManager.Instance != null ) {
                    SoundManager.Instance.PlaySound( "s54" );
                }
            }
        }

        public void ShowSwipeRight() {
            if( m_SwipeRightAlpha != null ) {
                m_SwipeRightAlpha.PlayForward();
            }
        }

        public void CloseSwipeRight() {
            if( m_SwipeRightAlpha != null ) {
                m_SwipeRightAlpha.PlayReverse();
            }
        }

        public void ShowSwipeDown() {
            if( m_SwipeDownAlpha != null ) {
                m_SwipeDownAlpha.PlayForward();
            }
        }

        public void CloseSwipeDown() {
            if( m_SwipeDownAlpha != null ) {
                m_SwipeDownAlpha.PlayReverse();
            }
        }

        public void ShowAttackTips() {
            if( !m_bShow && m_AttackTipsAlpha != null ) {
                m_AttackTipsAlpha.PlayForward();
            }
        }

        public void HideAttackTips() {
            if( m_bShow ) {
                if( m_AttackTipsAlpha != null ) {
                    m_AttackTipsAlpha.PlayReverse();
                }
                if( SoundManager.Instance != null ) {
                    SoundManager.Instance.PlaySound( "s54" );
                }
            }
        }

        public void ShowAttackEnhancement() {
            if( !m_bShow && m_AttackEnhancementAlpha != null ) {
                m_AttackEnhancementAlpha.PlayForward();
            }
        }

        public void HideAttackEnhancement() {
            if( m_bShow ) {
                if( m_AttackEnhancementAlpha != null ) {
                    m_AttackEnhancementAlpha.PlayReverse();
                }
                if( SoundManager.Instance != null ) {
                    SoundManager.Instance.PlaySound( "s54" );
                }
            }
        }

        public void ShowGoodJob() {
            if( !m_bShow && m_GoodJobAlpha != null ) {
                m_GoodJobAlpha.PlayForward();
            }
        }

        public void HideGoodJob() {
            if( m_bShow ) {
                if( m_GoodJobAlpha != null ) {
                    m_GoodJobAlpha.PlayReverse();
                }
                if( SoundManager.Instance != null ) {
                    SoundManager.Instance.PlaySound( "s54" );
                }
            }
        }

        public void ShowEndTutorial() {
            if( !m_bShow && m_EndTutorialScale != null ) {
                m_EndTutorialScale.PlayForward();
            }
        }

        public void HideEndTutorial() {
            if( m_bShow ) {
                if( m_EndTutorialScale != null ) {
                    m_EndTutorialScale.PlayReverse();
                }
                if( SoundManager.Instance != null ) {
                    SoundManager.Instance.PlaySound( "s54" );
                }
            }
        }

        /// <summary>
        /// The first call marks the current panel as shown. The second marks it closed and asks the
        /// client shell for the next tutorial step.
        /// </summary>
        public void OnNextTutorial() {
            if( m_bShow ) {
                m_bShow = false;
                MainSence.instance.clientShell.NextTutorial();
            }
            else {
                m_bShow = true;
            }
        }
    }
}

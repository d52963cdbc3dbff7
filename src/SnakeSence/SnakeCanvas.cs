/*
 * Runs the in-game overlay: floating coin, experience and miss labels, buff tips, and three timed
 * icons for the magnet, shield and attack-speed states. Start finds most of the widgets by object
 * name. Each Show*Tips call starts a countdown, and Update starts an icon's fade once the time
 * left falls to its tween's duration. Reset clears the three icons and hides the coin and
 * experience labels.
 */
using UnityEngine;
using Common;

namespace SnakeSence {
    public class SnakeCanvas : MonoBehaviour {
        protected const float kShowExpTime = 2.0f;
        protected const string kBuffAttLabel = "Buff_Att";
        protected const string kBuffDefLabel = "Buff_Def";
        protected const string kBuffSpeedLabel = "Buff_AttackInterval";
        protected const string kBuffHPLabel = "Buff_Cure";
        protected const string kFrozenMask = "FrozenMask";
        protected const string kAttackMask = "AttackMask";
        protected const string kMoveState = "MoveState";
        protected const string kMagnetState = "MagnetState";
        protected const string kShieldState = "ShieldState";
        protected const string kAttackSpeedState = "AttackSpeedState";
        protected const string kMissTips = "MissTips";

        public DropCoins m_DropCoins;
        public DropCoins m_GetExp;

        protected int m_nMissTips;
        protected int m_nMaxMissTips;
        protected float m_fMagnetTime;
        protected float m_fShieldTime;
        protected float m_fAttackSpeedTime;

        protected GameObject m_MoveState;
        // magnet
        protected UIWidget m_MagnetState;
        protected UIWidget m_ShieldState;
        protected UIWidget m_AttackSpeedState;
        protected TweenAlpha m_MagnetAlpha;
        protected TweenAlpha m_ShieldAlpha;
        protected TweenAlpha m_AttackSpeedAlpha;

        protected BuffTips[] m_BuffLabel;
        protected DropCoins[] m_MissTips;

        public SnakeCanvas() {
        }

        // Use this for initialization
        void Start() {
            // The array order sets the indexes that callers pass to ShowBuffTips: 0 is the
            // kBuffAttLabel object, 1 kBuffSpeedLabel, 2 kBuffDefLabel and 3 kBuffHPLabel.
            // ShowAttackSpeedTips relies on index 1.
            m_BuffLabel = new BuffTips[4];
            m_BuffLabel[0] = GameObject.Find( kBuffAttLabel ).GetComponent<BuffTips>();
            m_BuffLabel[1] = GameObject.Find( kBuffSpeedLabel ).GetComponent<BuffTips>();
            m_BuffLabel[2] = GameObject.Find( kBuffDefLabel ).GetComponent<BuffTips>();
            m_BuffLabel[3] = GameObject.Find( kBuffHPLabel ).GetComponent<BuffTips>();

            // Each child of the MissTips object is a reusable DropCoins. If there are none, the
            // count stays 0 and ShowMissTips does nothing.
            GameObject parent = GameObject.Find( kMissTips );
            if( parent != null && parent.transform.childCount != 0 ) {
                m_nMaxMissTips = parent.transform.childCount;
                m_MissTips = new DropCoins[m_nMaxMissTips];
                for( int i = 0; i < m_nMaxMissTips; ++i ) {
                    m_MissTips[i] = parent.transform.GetChild( i ).GetComponent<DropCoins>();
                }
            }
            else {
                m_nMaxMissTips = 0;
                m_MissTips = null;
            }

            m_MoveState = GameObject.Find( kMoveState );
            if( m_MoveState != null ) {
                // The move-state object is active only if the speed buff was bought for this
                // mission.
                m_MoveState.SetActive( PlayerData.instance.missionData.payBuff[BonusSystem.kSpeed] );
            }

            parent = GameObject.Find( kMagnetState );
            if( parent != null ) {
                m_MagnetState = parent.GetComponent<UIWidget>();
                m_MagnetAlpha = parent.GetComponent<TweenAlpha>();
            }

            parent = GameObject.Find( kShieldState );
            if( parent != null ) {
                m_ShieldState = parent.GetComponent<UIWidget>();
                m_ShieldAlpha = parent.GetComponent<TweenAlpha>();
            }

            parent = GameObject.Find( kAttackSpeedState );
            if( parent != null ) {
                m_AttackSpeedState = parent.GetComponent<UIWidget>();
                m_AttackSpeedAlpha = parent.GetComponent<TweenAlpha>();
            }
        }

        // Update is called once per frame
        void Update() {
            if( m_MagnetState != null && m_fMagnetTime > 0.0f ) {
                m_fMagnetTime -= Time.deltaTime;
                // The fade starts only while the icon is still mostly visible and its tween is
                // idle, so it starts once per activation. The duration is 30% of the full time, so
                // a 10 s magnet starts fading with 3 s left, together with its first child's
                // tween.
                if( m_MagnetState.alpha > 0.5f && !m_MagnetAlpha.enabled && m_fMagnetTime <= m_MagnetAlpha.duration ) {
                    m_MagnetAlpha.tweenFactor = 0.0f;
                    m_MagnetAlpha.PlayForward();
                    TweenAlpha tweenAlpha = m_MagnetAlpha.transform.GetChild( 0 ).GetComponent<TweenAlpha>();
                    tweenAlpha.PlayForward();
                }
            }
            if( m_ShieldState != null && m_fShieldTime > 0.0f ) {
                m_fShieldTime -= Time.deltaTime;
                if( m_ShieldState.alpha > 0.5f && !m_ShieldAlpha.enabled && m_fShieldTime <= m_ShieldAlpha.duration ) {
                    m_ShieldAlpha.tweenFactor = 0.0f;
                    m_ShieldAlpha.PlayForward();
                    TweenAlpha tweenAlpha = m_ShieldAlpha.transform.GetChild( 0 ).GetComponent<TweenAlpha>();
                    tweenAlpha.PlayForward();
                }
            }
            if( m_AttackSpeedState != null && m_fAttackSpeedTime > 0.0f ) {
                m_fAttackSpeedTime -= Time.deltaTime;
                if( m_AttackSpeedState.alpha > 0.5f && !m_AttackSpeedAlpha.enabled && m_fAttackSpeedTime <= m_AttackSpeedAlpha.duration ) {
                    m_AttackSpeedAlpha.tweenFactor = 0.0f;
                    m_AttackSpeedAlpha.PlayForward();
                    TweenAlpha tweenAlpha = m_AttackSpeedAlpha.transform.GetChild( 0 ).GetComponent<TweenAlpha>();
                    tweenAlpha.PlayForward();
                }
            }
        }

        /// <summary>
        /// Uses all three state widgets, their tweens and both DropCoins fields without null
        /// checks, so every one of them must exist.
        /// </summary>
        public void Reset() {
            m_fMagnetTime = 0.0f;
            m_MagnetState.alpha = 0.0f;
            m_MagnetAlpha.enabled = false;

            m_fShieldTime = 0.0f;
            m_ShieldState.alpha = 0.0f;
            m_ShieldAlpha.enabled = false;

            m_fAttackSpeedTime = 0.0f;
            m_AttackSpeedState.alpha = 0.0f;
            m_AttackSpeedAlpha.enabled = false;

            m_DropCoins.Hide();
            m_GetExp.Hide();
        }

        public void ShowCoin( Vector3 vPosition, float fTime, int nCoins ) {
            if( m_DropCoins != null ) {
                m_DropCoins.Show( vPosition, fTime, nCoins );
            }
        }

        public void ShowExp( Vector3 vPosition, int nExp ) {
            if( m_GetExp != null ) {
                m_GetExp.Show( vPosition, kShowExpTime, nExp );
            }
        }

        public void ShowBuffTips( int nBuff, int nEffect, Vector3 vPosition ) {
            m_BuffLabel[nBuff].Show( vPosition, nEffect );
        }

        /// <summary>
        /// Cycles through the pool: with 3 tips, successive misses use 0, 1, 2, 0, so a new miss
        /// reuses the oldest label. The label fades over kShowExpTime and shows 0 as its text.
        /// </summary>
        public void ShowMissTips( Vector3 vPosition ) {
            if( m_nMaxMissTips != 0 ) {
                m_MissTips[m_nMissTips].Show( vPosition, kShowExpTime, 0 );
                m_nMissTips = ( m_nMissTips + 1 ) % m_nMaxMissTips;
            }
        }

        /// <summary>
        /// A repeat call during a fade restores the icon and its first child to full opacity, stops
        /// both tweens and recomputes the fade duration as 30% of the new time.
        /// </summary>
        public void ShowMagnetTips( float fTime ) {
            if( m_MagnetState != null ) {
                m_fMagnetTime = fTime;
                m_MagnetState.alpha = 1.0f;
                m_MagnetAlpha.enabled = false;
                m_MagnetAlpha.duration = 0.3f * m_fMagnetTime;
                m_MagnetState.transform.GetChild( 0 ).GetComponent<UISprite>().alpha = 1.0f;
                m_MagnetState.transform.GetChild( 0 ).GetComponent<TweenAlpha>().enabled = false;
            }
        }

        public void ShowShieldTips( float fTime ) {
            if( m_ShieldState != null ) {
                m_fShieldTime = fTime;
                m_ShieldState.alpha = 1.0f;
                m_ShieldAlpha.enabled = false;
                m_ShieldAlpha.duration = 0.3f * m_fShieldTime;
                m_ShieldState.transform.GetChild( 0 ).GetComponent<UISprite>().alpha = 1.0f;
                m_ShieldState.transform.GetChild( 0 ).GetComponent<TweenAlpha>().enabled = false;
            }
        }

        public void ShowAttackSpeedTips( float fTime ) {
            if( m_AttackSpeedState != null ) {
                m_fAttackSpeedTime = fTime;
                m_AttackSpeedState.alpha = 1.0f;
                m_AttackSpeedAlpha.enabled = false;
                m_AttackSpeedAlpha.duration = 0.3f * m_fAttackSpeedTime;
                m_AttackSpeedState.transform.GetChild( 0 ).GetComponent<UISprite>().alpha = 1.0f;
                m_AttackSpeedState.transform.GetChild( 0 ).GetComponent<TweenAlpha>().enabled = false;

                // Also shows buff tip 1 at the player's position with an effect of -1.
                ShowBuffTips( 1, -1, MainSence.instance.clientShell.player.transform.position );
            }
        }
    }
}

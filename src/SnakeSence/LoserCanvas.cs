/*
 * Drives the game-over panel. Show fills the labels from the mission, scene and player data, sets
 * the revive price and the button state, draws the scores as digit sprites and plays the fade-in;
 * OnAlphaFinish then plays the main scale and OnShow checks for a new record. DoRevive either
 * opens the store or spends the coins, rebuilds the mission's character lists and loads the
 * prepare scene, while OnExit returns to the main scene. Start finds the store page by name and
 * points its payment and hide callbacks at this canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;

namespace SnakeSence {
    public class LoserCanvas : MonoBehaviour {
        public TweenScale m_MainTweenScale;
        public UIWidget m_NewRecord;
        public UIButton m_ReviveButton;
        public UILabel m_RaisedGold;
        public UILabel m_StageLabel;
        public UILabel m_GoldCoins;
        public UILabel m_TotalKills;
        public UILabel m_ExpLabel;
        public UILabel m_TipsLabel;
        public Transform m_TotalScore;
        public Transform m_TopScore;

        protected bool m_bShow;
        protected int m_nRaisedGold;
        protected TweenAlpha m_TweenAlpha;
        protected StoreCanvas m_StoreCanvas;

        public LoserCanvas() {
            m_bShow = false;
        }

        // Use this for initialization
        void Start() {
            m_TweenAlpha = GetComponent<TweenAlpha>();

            // Requires an object named StorePage that carries a StoreCanvas, because DoRevive
            // calls m_StoreCanvas without a null check.
            m_StoreCanvas = GameObject.Find( "StorePage" ).GetComponent<StoreCanvas>();
            m_StoreCanvas.m_PayCompleted = PayCompleted;
            m_StoreCanvas.m_HideEvent = HideStorePage;
        }

        public void Show() {
            m_bShow = true;
            m_TweenAlpha.PlayForward();

            m_StageLabel.text = "" + MainSence.instance.clientShell.currentStage;
            m_GoldCoins.text = "" + PlayerData.instance.missionData.totalCoin;
            m_TotalKills.text = "" + MainSence.instance.senceData.totalKills;
            m_ExpLabel.text = "" + PlayerData.instance.missionData.totalExp;

            // Random.Range with integer bounds excludes the upper bound, so this picks one of the
            // four consecutive entries that start at LoserTips.
            int nMark = (int)Common.Globe.GlobeInformation.LoserTips + Random.Range( 0, 4 );
            m_TipsLabel.text = Common.Globe.g_GlobeInformation[nMark][0];

            m_nRaisedGold = PlayerData.instance.missionData.reviveCoin;
            m_RaisedGold.text = "" + m_nRaisedGold;
            // When the player lacks the coins, the button stays usable only if paying is enabled,
            // because pressing it then opens the store instead of reviving.
            if( PlayerData.instance.coin < m_nRaisedGold ) {
                m_ReviveButton.isEnabled = Common.Globe.s_bPayEnabled;
            }
            else {
                m_ReviveButton.isEnabled = true;
            }

            SetScore( m_TotalScore, 41, PlayerData.instance.missionData.totalScore );
            SetScore( m_TopScore, 84, PlayerData.instance.topScore );

            StartCoroutine( ShowBillboard() );

            if( SoundManager.Instance != null ) {
                SoundManager.Instance.PlaySound( "s04" );
            }
        }

        public void Hide() {
            m_bShow = false;
            m_TweenAlpha.PlayReverse();
            m_MainTweenScale.PlayReverse();
        }

        public void HideStorePage() {
        }

        /// <summary>
        /// A result of 0 only plays a sound. This method changes no coin balance.
        /// </summary>
        public void PayCompleted( int nResult ) {
            if( nResult == 0 ) {
                if( SoundManager.Instance != null ) {
                    SoundManager.Instance.PlaySound( "s63" );
                }
            }
        }

        public void DoRevive() {
            PlayerData data = PlayerData.instance;
            if( data.coin < m_nRaisedGold ) {
                // The store asks for only the shortfall, e.g. price 400 with 150 coins asks for
                // 250 (Show takes the price and subtracts the coins).
                m_StoreCanvas.Show( m_nRaisedGold );
                return;
            }

            PlayerData.MissionData missionData = data.missionData;
            IClientShell shell = MainSence.instance.clientShell;
            int i, n;

            // Each revive doubles the next price, capped at 32000; for example, 400 becomes 800,
            // and 20000 would become 40000 and be clamped. The charge below uses m_nRaisedGold,
            // the price that was shown, not the doubled value.
            missionData.reviveCoin <<= 1;
            if( missionData.reviveCoin > 32000 ) missionData.reviveCoin = 32000;
            data.coin -= m_nRaisedGold;

            // Clears every bought-buff flag, so those buffs do not carry into the revived run.
            for( i = 0; i < missionData.payBuff.Length; ++i ) {
                missionData.payBuff[i] = false;
            }

            // Rebuilds the list from the shell's character store, then tops it up to minCharacters
            // with random picks from shell.characters.
            data.missionData.characterList.Clear();
            for( i = 0; i < shell.characterStore.Count; ++i ) {
                data.missionData.characterList.Add( shell.characterStore[i] );
            }
            if( data.missionData.characterList.Count < data.missionData.minCharacters ) {
                // The pool is every shell character minus those already in the list. The while
                // loop advances only when nothing is removed, so consecutive matches are all
                // removed. For example, characters {1,2,3,4}, list {2} and minCharacters 3 give
                // the pool {1,3,4}, and each pick is removed from the pool so the two picks
                // differ.
                List<int> list = new List<int>( shell.characters );
                for( i = 0; i < data.missionData.characterList.Count; ++i ) {
                    n = 0;
                    while( n < list.Count ) {
                        if( data.missionData.characterList[i] == list[n] ) {
                            list.RemoveAt( n );
                        }
                        else {
                            ++n;
                        }
                    }
                }
                for( i = data.missionData.characterList.Count; i < data.missionData.minCharacters; ++i ) {
                    int nRand = Random.Range( 0, list.Count );
                    data.missionData.characterList.Add( list[nRand] );
                    list.RemoveAt( nRand );
                }
            }

            // appearList receives every shell character that did not end up in characterList, in
            // shell order.
            data.missionData.appearList.Clear();
            for( i = 0; i < shell.characters.Count; ++i ) {
                bool bAdd = true;
                for( n = 0; n < data.missionData.characterList.Count; ++n ) {
                    if( shell.characters[i] == data.missionData.characterList[n] ) {
                        bAdd = false;
                        break;
                    }
                }
                if( bAdd ) {
                    data.missionData.appearList.Add( shell.characters[i] );
                }
            }
            // The stage is stored and the derived mission values recomputed before saving, so the
            // prepare scene loads the updated data.
            data.missionData.missionNums = shell.currentStage;
            data.missionData.ReCalculate();

            ++data.numResurrection;

            MainSence.instance.Save();
            PlatformInterface.HideAllBillboard();
            Application.LoadLevel( Globe.s_PrepareSence );
        }

        /// <summary>
        /// Plays the main scale only while the panel is shown, so a call that arrives after Hide
        /// does not reopen it.
        /// </summary>
        public void OnAlphaFinish() {
            if( m_bShow ) {
                m_MainTweenScale.PlayForward();
            }
        }

        public void OnShow() {
            PlayerData data = PlayerData.instance;
            SenceData senceData = MainSence.instance.senceData;

            // A record is a stage beyond topStage or a score beyond senceData.topScore. Both
            // stored values are raised with Max, so beating only one leaves the other unchanged.
            if( data.missionData.topStage < MainSence.instance.clientShell.currentStage || senceData.topScore < senceData.totalScore ) {
                m_NewRecord.alpha = 1.0f;
                var tween = m_NewRecord.GetComponent<TweenScale>();
                tween.PlayForward();
                data.missionData.topStage = Mathf.Max( data.missionData.topStage, MainSence.instance.clientShell.currentStage );
                senceData.topScore = Mathf.Max( senceData.topScore, senceData.totalScore );
                if( SoundManager.Instance != null ) {
                    SoundManager.Instance.PlaySound( "s83" );
                }
            }
        }

        public void OnExit() {
            if( SoundManager.Instance != null ) {
                SoundManager.Instance.PlaySound( "s56" );
            }
            PlatformInterface.HideAllBillboard();
            Application.LoadLevel( Globe.s_MainSence );
        }

        /// <summary>
        /// Writes num one digit per child sprite, left to right, and names each sprite nStart plus
        /// the digit; for example, 507 with nStart 41 gives sprites 46, 41 and 48. Children past
        /// the last digit are made transparent, and digits past the last child are not shown.
        /// </summary>
        protected void SetScore( Transform target, int nStart, int num ) {
            string szNum = "" + num;
            for( int i = 0; i < target.childCount; ++i ) {
                UISprite sprite = target.GetChild( i ).GetComponent<UISprite>();
                if( i < szNum.Length ) {
                    sprite.alpha = 1.0f;
                    sprite.spriteName = "" + ( nStart + int.Parse( szNum.Substring( i, 1 ) ) );
                }
                else {
                    sprite.alpha = 0.0f;
                }
            }
        }

        protected IEnumerator ShowBillboard() {
            // WaitForSeconds counts scaled time, so this waits half a second of game time before
            // swapping billboard 0 for billboard 1.
            yield return new WaitForSeconds( 0.5f );
            PlatformInterface.ShowBillboard( 1 );
            PlatformInterface.HideBillboard( 0 );
        }
    }
}

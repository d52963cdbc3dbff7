/*
 * Runs the screen shown before a mission, where coins buy extra hunters, a higher starting mission
 * and buffs. Start looks up the UI nodes by name and sends every button to TouchEvent. LoadData
 * then builds the hunter row and unlocks input. Purchases only add to m_nPayCoin, and the coin
 * label, store prompts and button states all work from coin minus m_nPayCoin, so PlayerData is not
 * charged until Play deducts the total and saves. ResetAuraData turns runs of same-colored hunters
 * and bought buffs into aura levels, which UpdateState then draws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;
using SnakeSence;

namespace SenceSystem
{
	/// <summary>
	///Character item is selected to display all aspects of the interface scripting. It can be adjusted by distance of each individual character, the character appears a special effect,character sprite transparency and so on.
	/// </summary>
	public class PrepareSenceControl : SenceBase
	{
        /// <summary>
        /// 按钮参数的常量
        /// </summary>
        protected struct ButtonParameter
        {
            /// <summary>
            /// These strings must match scene object names exactly, because Start finds objects by
            /// them and TouchEvent switches on the clicked object's name.
            /// </summary>
            public const string kAddHunter = "Button_AddHunter";
            public const string kPlay      = "Button_Play";
            public const string kBuffMission = "Button_Mission";
            public const string kBuffAtt   = "Button_Att";
            public const string kBuffSpe   = "Button_Spe";
            public const string kBuffDef   = "Button_Def";
            public const string kBuffCure  = "Button_Hp";
            public const string kBuffAttSpe= "Button_Attspe";
            public const string kBuffTransform   = "BuffButton";
            public const string kCanvasHunter    = "Canvas_hunter";
            public const string kCanvasBg        = "canvas_bg";
            public const string kAddHeroCoin     = "AddHeroCoin";
        }

		/// <summary>
        /// State canvas used nodes of the panel and are arranged on the router at nodes
		/// </summary>
		protected struct StateControls
		{
            /// <summary>
            /// UpdateState fills the children of these nodes with digit sprites, prices and aura
            /// pips.
            /// </summary>
            public const string kStateCoin        = "State_Coin";
			public const string kStateCharacters  = "State_Characters";
            public const string kStateMission     = "State_Mission";
            public const string kStateTopMission  = "State_Top_Mission";
            public const string kStateKilleds     = "State_Killeds";
			public const string kStateBuffCoin    = "State_BuffCoin";
			public const string kStateBuff        = "State_Buff";
		}

        /// <summary>
        /// BUFF panel interface nodes are arranged on the router at nodes within the node data
        /// </summary>
        protected struct BuffCtrls
        {
            /// <summary>
            /// The button names double as case labels in TouchEvent. The tip labels slide in when
            /// an aura level rises after loading.
            /// </summary>
            public const string kAttackButton      = "Button_Att";
            public const string kAttackSpeedButton = "Button_Attspe";
            public const string kDefenseButton     = "Button_Def";
            public const string kCureButton        = "Button_Hp";
            public const string kSpeedButton       = "Button_Spe";

            public const string kBuffCoinAttack    = "Buff_Coin_Attack";
            public const string kBuffCoinAttackSpeed  = "Buff_Coin_AttackSpeed";
            public const string kBuffCoinDefense      = "Buff_Coin_Defense";
            public const string kBuffCoinCure         = "Buff_Coin_Cure";
            public const string kBuffCoinSpeed        = "Buff_Coin_Speed";

            public const string kBuffTipsAttack       = "Buff_Tips_Attack";
            public const string kBuffTipsDefense      = "Buff_Tips_Defense";
            public const string kBuffTipsAttackSpeed  = "Buff_Tips_AttackSpeed";
            public const string kBuffTipsCure         = "Buff_Tips_Cure";
            public const string kBuffTipsMove         = "Buff_Tips_Move";
        }

        //private:
		//private variable {
        private UILabel             m_StateCoin;
        private UILabel             m_StateCharacterNums;
        private Transform           m_StateMission;
        private Transform           m_StateTopMission;
		private Transform           m_StateKills;      
        private Transform           m_StateBuffCoin;
        private Transform           m_StateBuff;
		private Transform           m_BuffTransform;
        private Transform           m_CanvasHunter;

        //protected:
	    //protected member variable {
		protected bool              m_bLoading;
        /// <summary>
        /// Coins committed during this visit but not yet taken from PlayerData.coin. Play subtracts
        /// the whole amount at once, and a buff refund lowers it again.
        /// </summary>
        protected int               m_nPayCoin;   
		/// <summary>
		/// Buffs bought during this visit. It sets the next buff price and is added to
		/// PlayerData.numPayBuff on Play.
		/// </summary>
		protected int               m_nPayNumBuff;
        /// <summary>
        /// Price of the next buff: kPayBuffCoin plus kIncPayBuffCoin for each buff already bought.
        /// </summary>
        protected int               m_nBuffCoin;
        /// <summary>
        /// Price of the next hunter: kBaseCharacterCoin plus kIncCharacterCoin for each hunter
        /// above the first.
        /// </summary>
        protected int               m_nCharacterCoin;
        /// <summary>
        /// Child index in the hunter row that ResetParty gives the appear effect to, or -1 for
        /// none. ResetParty sets it back to -1 after each layout.
        /// </summary>
        protected int               m_nAppearAnimation;

        protected const string      kPrepareSenceQuit       = "PrepareSenceQuit";
        protected const string      kBuffMoveEffect         = "Z-Prefabs/item/sudu";
        protected const string      kAppearAnimation        = "Z-Prefabs/item/PrepareAppearAnimation";

        protected const int         kBuffTweenRotate        = 3;
        protected const int         kBuffTweenAlpha         = 4;
        /// <summary>
        /// The mission price is this times the current missionNums; for example, mission 3 costs
        /// 750.
        /// </summary>
        protected const int         kPayMissionCoin         = 250;
        protected const int         kPayBuffCoin            = 500;
        protected const int         kIncPayBuffCoin         = 500;
        protected const int         kBaseCharacterCoin      = 100;
        protected const int         kIncCharacterCoin       = 100;
        /// <summary>
        /// Horizontal gap in local units between neighbouring hunters in the row.
        /// </summary>
        protected const float       kCharacterSpace         = 0.6f;
        /// <summary>
        /// Sprite alpha for hunters at or beyond minCharacters, so that hunters not yet in the
        /// party appear faded.
        /// </summary>
        protected const float       kCharacterAlpha         = 0.6f;

        /// <summary>
        /// Current level per aura, indexed by a hunter's kBuffColor minus one.
        /// </summary>
        protected int[]             m_AuraLevel;
        /// <summary>
        /// Highest level already shown per aura. It is only ever raised, so the level-up tween
        /// plays only when a level goes above that mark.
        /// </summary>
        protected int[]             m_LastAuraLv;
        /// <summary>
        /// These arrays follow the same order as missionData.payBuff, because UpdateState pairs
        /// m_BuffButton[i] with payBuff[i].
        /// </summary>
        protected UIButton[]        m_BuffButton;
        protected UILabel[]         m_BuffCoinLabel;
        protected UILabel[]         m_BuffTipsLabel;
        protected UISprite          m_MissionDesc;
        protected UIButton          m_AddHunterBtn;
        protected UIButton          m_PayMissionBtn;
        protected UILabel           m_AddHeroCoin;
        protected UILabel           m_PrepareSenceQuit;
        protected TweenAlpha        m_PrepareSenceQuitAlpha;
        protected GameObject        m_BuffMoveTips;
        /// <summary>
        /// Created on the first move-buff purchase, then only shown or hidden after that.
        /// </summary>
        protected GameObject        m_BuffMoveEffect;
        protected StoreCanvas       m_StoreCanvas;
        public    AchievementTips   m_AchievementTips;
		//protected member function {
		/// <summary>
		/// Looks up the scene's objects by the names in the constants, sets the first prices,
		/// routes the buttons to TouchEvent, hands the store its callbacks and starts LoadData.
		/// </summary>
		private void Start()
		{
			// Each lookup expects the named object to exist; GameObject.Find returns null
			// otherwise and the GetComponent call throws.
			m_StateCoin          = GameObject.Find(StateControls.kStateCoin).GetComponent<UILabel>();
			m_StateCharacterNums = GameObject.Find(StateControls.kStateCharacters).GetComponent<UILabel>();
			m_StateMission       = GameObject.Find(StateControls.kStateMission).transform;
			m_StateTopMission    = GameObject.Find(StateControls.kStateTopMission).transform;
			m_StateKills         = GameObject.Find(StateControls.kStateKilleds).transform;
			m_StateBuffCoin      = GameObject.Find(StateControls.kStateBuffCoin).transform;
			m_StateBuff          = GameObject.Find(StateControls.kStateBuff).transform;
			m_BuffTransform      = GameObject.Find(ButtonParameter.kBuffTransform).transform;
			m_CanvasHunter       = GameObject.Find(ButtonParameter.kCanvasHunter).transform;
			m_AddHunterBtn       = GameObject.Find(ButtonParameter.kAddHunter).GetComponent<UIButton>();
			m_PayMissionBtn      = GameObject.Find(ButtonParameter.kBuffMission).GetComponent<UIButton>();
			m_AddHeroCoin        = GameObject.Find(ButtonParameter.kAddHeroCoin).GetComponent<UILabel>();
			m_PrepareSenceQuit   = GameObject.Find(kPrepareSenceQuit).GetComponent<UILabel>();
			m_PrepareSenceQuitAlpha = m_PrepareSenceQuit.GetComponent<TweenAlpha>();
			m_BuffMoveTips       = GameObject.Find(BuffCtrls.kBuffTipsMove);

			// Buff slots in PayBuff order: attack, attack speed, defense, cure, move.
			string[] buttons = { BuffCtrls.kAttackButton, BuffCtrls.kAttackSpeedButton, BuffCtrls.kDefenseButton, BuffCtrls.kCureButton, BuffCtrls.kSpeedButton };
			string[] coins = { BuffCtrls.kBuffCoinAttack, BuffCtrls.kBuffCoinAttackSpeed, BuffCtrls.kBuffCoinDefense, BuffCtrls.kBuffCoinCure, BuffCtrls.kBuffCoinSpeed };
			string[] tips = { BuffCtrls.kBuffTipsAttack, BuffCtrls.kBuffTipsAttackSpeed, BuffCtrls.kBuffTipsDefense, BuffCtrls.kBuffTipsCure };
			m_BuffButton    = new UIButton[buttons.Length];
			m_BuffCoinLabel = new UILabel[coins.Length];
			for(int i = 0; i < buttons.Length; i++)
			{
				m_BuffButton[i]    = GameObject.Find(buttons[i]).GetComponent<UIButton>();
				m_BuffCoinLabel[i] = GameObject.Find(coins[i]).GetComponent<UILabel>();
				// All five buff buttons share TouchEvent, which tells them apart by the object's
				// name.
				UIEventListener.Get(m_BuffButton[i].gameObject).onClick = TouchEvent;
			}
			m_BuffTipsLabel = new UILabel[tips.Length];
			for(int i = 0; i < tips.Length; i++)
			{
				m_BuffTipsLabel[i] = GameObject.Find(tips[i]).GetComponent<UILabel>();
			}
			// One slot per aura type, both starting at zero.
			m_AuraLevel  = new int[CommonRescource.Context.AuraNumber];
			m_LastAuraLv = new int[CommonRescource.Context.AuraNumber];

			UIEventListener.Get(m_AddHunterBtn.gameObject).onClick  = TouchEvent;
			UIEventListener.Get(m_PayMissionBtn.gameObject).onClick = TouchEvent;
			UIEventListener.Get(GameObject.Find(ButtonParameter.kPlay)).onClick = TouchEvent;

			// While this is true, ResetAuraData does not animate the tips. LoadData clears it once
			// the party is built.
			m_bLoading         = true;
			m_nAppearAnimation = -1;
			// m_nPayNumBuff is still zero here, so the first buff costs 500.
			m_nBuffCoin        = kPayBuffCoin + m_nPayNumBuff * kIncPayBuffCoin;
			// For example, a minCharacters of 3 gives 100 + 2 * 100 = 300 for the next hunter.
			m_nCharacterCoin   = kBaseCharacterCoin + (PlayerData.instance.missionData.minCharacters - 1) * kIncCharacterCoin;

			m_StoreCanvas = GameObject.Find(Globe.s_StorePage).GetComponent<StoreCanvas>();
			// The store reports purchases and closing back to this screen through these delegates.
			m_StoreCanvas.m_PayCompleted = PayCompleted;
			m_StoreCanvas.m_HideEvent    = HideStorePage;

			StartCoroutine(LoadData());
		}

		private void Update()
        {
            // Escape is also what Unity reports for the Android back button.
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                OnKeyCodeBack();
            }
        }

		protected override IEnumerator LoadData()
		{
            // Waits one frame before building, so the panel stays hidden and input stays blocked
            // until the party exists.
            yield return 0;
            UpdateState();

			// Spawns one debut prefab per hunter already in the party, in list order, which
			// becomes their order in the row.
			for(int i=0; i < PlayerData.instance.missionData.characterList.Count;i++)
			{
				CreateHunterPrefabs(PlayerData.instance.missionData.characterList[i]);
			}
			ResetParty();

			// Reveals the panel only after the hunters have been created and placed.
			GetComponent<UIPanel>().alpha = 1f;
			m_bLoading = false;

            m_AchievementTips.isRunning = true;
            // Checks the resurrection achievement against the stored count, with results passed to
            // the tips popup.
            PlayerData.instance.CheckAchievement(Globe.AchievementType.kResurrection, PlayerData.instance.numResurrection, m_AchievementTips.AddNewAchievement);
		}

		/// <summary>
        /// Add prepare character components of touch events
		/// </summary>
        /// <param name="btn">Touched button.</param>
		protected override void TouchEvent(GameObject btn)
		{
            PlayerData data = PlayerData.instance;

            // This is the default sound. Any case that sets it to -1 plays no sound.
            int btnSound = 54;
            switch(btn.name)
            {
                case ButtonParameter.kAddHunter:
				    btnSound = 56;

				    // Affordability uses the coins left after pending purchases, not the raw
				    // balance.
				    if(data.coin - m_nPayCoin < m_nCharacterCoin)
				    {
					    // The store asks for the shortfall, e.g. price 300 with 250 available opens
					    // the store asking for 50.
					    int coin = m_nCharacterCoin - (data.coin - m_nPayCoin);
					    // The store gets the full balance plus the shortfall. For example, holding
					    // 400 with 150 pending and a price of 300 gives Show(450).
					    m_StoreCanvas.Show(coin + data.coin);
				    }
				    else
				    {
					    // The cost is only queued here; Play deducts it.
					    m_nPayCoin += m_nCharacterCoin;

					    // If the row already holds more hunters than minCharacters, the faded
					    // hunter at index minCharacters becomes active and gets the appear effect.
					    if(m_CanvasHunter.childCount != data.missionData.minCharacters)
					    {
						    m_nAppearAnimation = data.missionData.minCharacters;
					    }

					    data.missionData.minCharacters++;
					    data.missionData.isOneCharacter = false;

					    // The price is recomputed after the increment, so going from 2 to 3
					    // hunters raises the next price from 200 to 300.
					    m_nCharacterCoin = kBaseCharacterCoin + (data.missionData.minCharacters - 1) * kIncCharacterCoin;

					    // Draws a new hunter into characterList and spawns it before ResetParty
					    // lays out the row.
					    AddHunter();
					    ResetParty();
				    }
                    break;

                case ButtonParameter.kPlay:
				    btnSound = 20;

				    // This is the only place where pending coins and buff counts reach PlayerData
				    // before the data is saved and the mission scene loads.
				    PlayerData.instance.coin -= m_nPayCoin;
				    PlayerData.instance.numPayBuff += m_nPayNumBuff;
				    PlayerData.instance.SaveData();

				    Application.LoadLevel(Globe.s_SnakeSence);

                    break;

                case BuffCtrls.kAttackButton:
				    // A failed purchase means the store was opened instead, so no click sound
				    // plays.
				    btnSound = PayBuff(BonusSystem.kAttack) ? 56 : -1;
				    break;

                case BuffCtrls.kSpeedButton:
				    if(PayBuff(BonusSystem.kSpeed))
				    {
					    btnSound = 56;
				    }
				    else
				    {
					    btnSound = -1;
				    }
				    break;

                case BuffCtrls.kCureButton:
				    if(PayBuff(BonusSystem.kCure))
				    {
					    btnSound = 56;
				    }
				    else
				    {
					    btnSound = -1;
				    }
				    break;

                case BuffCtrls.kDefenseButton:
				    if(PayBuff(BonusSystem.kDefense))
				    {
					    btnSound = 56;
				    }
				    else
				    {
					    btnSound = -1;
				    }
				    break;

                case BuffCtrls.kAttackSpeedButton:
				    if(PayBuff(BonusSystem.kAttackInterval))
				    {
					    btnSound = 56;
				    }
				    else
				    {
					    btnSound = -1;
				    }
				    break;

			    case ButtonParameter.kBuffMission:
				    // For example, at mission 3 the next mission costs 750.
				    int nMissionCoin = kPayMissionCoin * data.missionData.missionNums;
				    if(data.coin - m_nPayCoin < nMissionCoin)
				    {
					    int coin = nMissionCoin - (data.coin - m_nPayCoin);
					    m_StoreCanvas.Show(coin + data.coin);
					    // Returns early, so no sound plays and the state is not refreshed while
					    // the store is open.
					    return;
				    }
				    else
				    {
					    btnSound = 57;

					    m_nPayCoin += nMissionCoin;
					    data.missionData.missionNums++;
				    }
				    break;
            }

            if(null != SoundManager.Instance && btnSound != -1)
            {
                SoundManager.Instance.PlaySound("s" + btnSound);
            }

            // Play leaves the scene, so refreshing the state there would be wasted work.
            if(btn.name != ButtonParameter.kPlay)
            {
			    UpdateState();
            }
		}
		
		/// <summary>
        /// Update all states
		/// </summary>
		protected void UpdateState()
		{
			PlayerData data = PlayerData.instance;

			GameObject obj = null;
            // Background textures cycle through s_SpaceIdentity by mission. Mission 1 uses entry
            // 0, and the list wraps once it is exhausted.
            int index = SnakeSence.Context.s_SpaceIdentity[(data.missionData.missionNums-1) % SnakeSence.Context.s_SpaceIdentity.Length];
            obj = GameObject.Find(ButtonParameter.kCanvasBg);
            UITexture[] textures = obj.GetComponentsInChildren<UITexture>();
            foreach(UITexture texture in textures)
            {
			    texture.mainTexture = RezManager.instance.LoadResource("Z-Texture/BG_PIC" + index, typeof(Texture)) as Texture;
            }

			//Update coin
            m_StateCoin.text = string.Empty + (data.coin - m_nPayCoin);
			
			//Update the maximum number of characters that a
			m_StateCharacterNums.text = data.missionData.characterList.Count + " / " + PlayerData.instance.missionData.numCharacters;
			
			//Updated level
			string missionNums = string.Empty + data.missionData.missionNums;
			// One child sprite per decimal digit, with unused children hidden. For example,
			// mission 12 shows children 0 and 1 as "1" and "2".
			for(int i = 0; i < m_StateMission.childCount; i++)
			{
				Transform child = m_StateMission.GetChild(i);
				if(i < missionNums.Length)
				{
					child.gameObject.SetActive(true);
					child.GetComponent<UISprite>().spriteName = missionNums.Substring(i, 1);
				}
				else
				{
					child.gameObject.SetActive(false);
				}
			}

			//Updated top level
			string maxMission = string.Empty + (data.maxMissionComplete + 1);
			for(int i = 0; i < m_StateTopMission.childCount; i++)
			{
				Transform trans = m_StateTopMission.GetChild(i);
				UISprite child = trans.GetComponent<UISprite>();
				if(i < maxMission.Length)
				{
					child.alpha = 1f;
					// Each digit is added to a fixed base number to pick the sprite name, and
					// unused slots are hidden by alpha instead of being deactivated.
					child.spriteName = string.Empty + (164 + int.Parse(maxMission.Substring(i, 1)));
				}
				else
				{
					child.alpha = 0f;
				}
			}

			//Updated kill number
            string killNum = string.Empty + data.missionData.kills;
            for(int i = 0; i < m_StateKills.childCount; i++)
            {
				obj = m_StateKills.GetChild(i).gameObject;
                if(i < killNum.Length)
                {
                    obj.SetActive(true);
					obj.GetComponent<UISprite>().spriteName = string.Empty + (18 + int.Parse(killNum.Substring(i, 1)));
                }
                else
                {
                    obj.SetActive(false);    
                }
            }
			
			//Update level coins needed
			m_StateBuffCoin.GetChild(0).GetComponent<UILabel>().text = string.Empty + (data.missionData.missionNums * kPayMissionCoin);
            m_AddHeroCoin.text = string.Empty + m_nCharacterCoin;

            //Update purchase Buff require coins
            for(int i = 1; i < m_StateBuffCoin.childCount; i++)
            {
                m_StateBuffCoin.GetChild(i).GetComponent<UILabel>().text = string.Empty + m_nBuffCoin;
            }
			
			//Update the Buff panel display depends on the situation of the area on the router
            for(int i = 0; i < m_AuraLevel.Length; i++)
            {
				Transform trans = m_StateBuff.GetChild(i);
				UISprite buff = trans.GetComponent<UISprite>();
                UISprite buffLevel = null;
                
				// A zero-level aura hides its whole icon. Otherwise children 0 to 2 are pips lit
				// up to the level, child 3 marks the maximum level, and child 4 holds the level-up
				// tween.
				if(m_AuraLevel[i] == 0)
				{
					buff.alpha = 0f;
				}
				else
				{
					buff.alpha = 1f;
					for(int j=0; j < 3; j++)
					{
						buffLevel = trans.GetChild(j).GetComponent<UISprite>();
						buffLevel.alpha = j < m_AuraLevel[i] ? 1f : 0f;
					}
					buffLevel = trans.GetChild(3).GetComponent<UISprite>();
					buffLevel.alpha = m_AuraLevel[i] == BonusSystem.kMaxBuffLevel ? 1f : 0f;

					if(m_AuraLevel[i] > m_LastAuraLv[i])
					{
						m_LastAuraLv[i] = m_AuraLevel[i];
						TweenAlpha tween = trans.GetChild(4).GetComponent<TweenAlpha>();
						tween.tweenFactor = 0f;
						tween.PlayForward();
					}
				}
            }

            //If the level hall coupons to visible level is not the maximum
            if(data.missionData.missionNums >= data.maxMissionComplete + 1)
            {
                m_PayMissionBtn.isEnabled = false;
            }
            else if(data.coin - m_nPayCoin < kPayMissionCoin * data.missionData.missionNums)
            {
                // When coins are short, the button stays usable only if paying through the store
                // is allowed, since clicking it then opens the store.
                m_PayMissionBtn.isEnabled = Globe.s_bPayEnabled;
            }
            else
            {
                m_PayMissionBtn.isEnabled = true;
            }

			//Update purse is not visible if the level could not buff, if it is can be buff can buff Party
			for(int i = 0; i < m_BuffButton.Length; i++)
            {
                // Bought buffs keep their current state, so clicking one again refunds it through
                // PayBuff.
                if(data.missionData.payBuff[i])
                {
                    continue;
                }

				if(data.coin - m_nPayCoin < m_nBuffCoin)
				{
                    m_BuffButton[i].isEnabled = Globe.s_bPayEnabled;
				}
				else
				{
                    m_BuffButton[i].isEnabled = true;
				}
            }

            //If the maximum number of Party in addition to the maximum
            if(data.missionData.minCharacters >= (data.missionData.appearList.Count + data.missionData.characterList.Count))
            {
                m_AddHunterBtn.isEnabled = false;
            }
            else if(data.coin - m_nPayCoin < m_nCharacterCoin)
            {
                m_AddHunterBtn.isEnabled = Globe.s_bPayEnabled;
            }
            else
            {
                m_AddHunterBtn.isEnabled = true;
            }
		}


		/// <summary>
        /// Buff purchase
		/// </summary>
		/// <returns><c>true</c>, if buff was payed, <c>false</c> otherwise.</returns>
		/// <param name="nIndex">N index.</param>
		protected bool PayBuff(int nIndex)
        {
            PlayerData data = PlayerData.instance;

			//The item is purchased shows that the previous operation was to remove the state Buff
			if(data.missionData.payBuff[nIndex])
			{
				m_nPayNumBuff--;
				m_nBuffCoin = kPayBuffCoin + m_nPayNumBuff * kIncPayBuffCoin;
				m_nPayCoin -= m_nBuffCoin;
				data.missionData.payBuff[nIndex] = false;

				RefreshBuff(nIndex);
				ResetAuraData();

				return true;
			}

			//Not the item is purchased shows that the previous operation was to increase the purchase Buff
            if(data.coin - m_nPayCoin < m_nBuffCoin)
            {
				int coin = m_nBuffCoin - (data.coin - m_nPayCoin);
				m_StoreCanvas.Show(coin + data.coin);
            }
            else
            {
                // The buff is charged at the current price, and the price then rises by 500 for
                // the next buff.
                m_nPayCoin = m_nPayCoin + m_nBuffCoin;
                m_nPayNumBuff++;
                m_nBuffCoin = kPayBuffCoin + m_nPayNumBuff * kIncPayBuffCoin;
                data.missionData.payBuff[nIndex] = true;
				
				RefreshBuff(nIndex);
				ResetAuraData();

                return true;
            }

			return false;
        }

		/// <summary>
        /// Buff interface display updates
		/// </summary>
		/// <param name="nIndex">N index.</param>
		protected void RefreshBuff(int nIndex)
		{
			PlayerData data = PlayerData.instance;
			
			// The buff button's child at nIndex has an "overload" marker that is shown while the
			// buff is bought.
			Transform trans = m_BuffTransform.GetChild(nIndex);
			trans.Find("overload").gameObject.SetActive(data.missionData.payBuff[nIndex]);
			
			// The first four buffs show the player's next aura upgrade level, or MAX once the
			// level reaches kMaxAuraLevel.
			if(nIndex < 4)
			{
				UILabel lv = trans.Find("Label").gameObject.GetComponent<UILabel>();
				if(data.auraData[nIndex].level < Globe.kMaxAuraLevel)
				{
					lv.text = "Lv." +(data.auraData[nIndex].level + 1);
				}
				else
				{
					lv.text = "MAX";
				}
			}
			else if(nIndex == BonusSystem.kSpeed)
			{
				if(data.missionData.payBuff[nIndex])
				{
					TweenPosition component = m_BuffMoveTips.GetComponent<TweenPosition>();
					if(component != null)
					{
						component.tweenFactor = 0f;
						component.PlayForward();
					}
					
					if(m_BuffMoveEffect == null)
					{
						UnityEngine.Object obj = RezManager.instance.LoadResource(kBuffMoveEffect, typeof(GameObject));
						m_BuffMoveEffect = UnityEngine.Object.Instantiate(obj) as GameObject;
						m_BuffMoveEffect.transform.position = m_CanvasHunter.position + new Vector3(0f, 0.15f, 0f);
						
					}
					else
					{
						m_BuffMoveEffect.SetActive(true);
					}
				}//end if(data.missionData.payBuff[nIndex])
				else
				{
					if(m_BuffMoveEffect != null)
					{
						m_BuffMoveEffect.SetActive(false);
					}
				}
			}//end else if(nIndex == 4)
		}

		/// <summary>
        /// Create Party prefabricated objects instantiated process
		/// </summary>
		/// <param name="nIdentity">N identity.</param>
		protected void CreateHunterPrefabs(int nIdentity)
		{
			// Each avatar's attribute row supplies its prefab number and its aura color.
			int[] attr = Globe.g_AvatarAttributes[nIdentity];

			UnityEngine.Object obj = RezManager.instance.LoadResource("Z-Prefabs/avatar/Debut/Debut" + attr[PlayerAvatar.Parameter.kPrefab], typeof(GameObject));
			if(obj != null)
			{
                GameObject avatar = UnityEngine.Object.Instantiate(obj) as GameObject;

                avatar.transform.parent = m_CanvasHunter.transform;
                avatar.transform.localPosition = Vector3.zero;
                avatar.transform.localScale = Vector3.one;
				
				avatar.GetComponent<Animator>().Play("Right");
				
				// kBuffColor is 1-based, so color 1 uses the first aura prefab file.
				string auraPrefabFile = Context.s_PlayerAuraPrefabFile[attr[PlayerAvatar.Parameter.kBuffColor] - 1];
				UnityEngine.Object auraPrefab = RezManager.instance.LoadResource(auraPrefabFile, typeof(GameObject));
				if(auraPrefab != null)
				{
					GameObject effect = UnityEngine.Object.Instantiate(auraPrefab) as GameObject;
					effect.name = "aura";
					effect.transform.parent = avatar.transform;
					effect.transform.localPosition = Vector3.zero;
					effect.transform.localScale = Vector3.one;

                    // Puts every transform under this screen on the UI layer, including the avatar
                    // and aura just added.
                    Transform[] trans = GetComponentsInChildren<Transform>();
                    foreach(Transform child in trans)
                    {
                        child.gameObject.layer = LayerMask.NameToLayer("UI");
                    }
				}
			}
		}

		/// <summary>
        /// Add a new prepare Party message notification processing
		/// </summary>
		protected void AddHunter ()
		{
			PlayerData data = PlayerData.instance;

			// With no hunters left to draw, nothing is added and the price already paid is kept.
			if(data.missionData.appearList.Count == 0)
			{
				return;
			}
			
			int nIdentity = 0;
			if(data.missionData.appearList.Count == 1)
			{
				nIdentity = data.missionData.appearList[0];	
				data.missionData.appearList.Clear();
			}
			else
			{
				// Several candidates means a random pick, and removing it from appearList ensures
				// the same hunter is never drawn twice.
				int index = UnityEngine.Random.Range(0, data.missionData.appearList.Count);
				nIdentity = data.missionData.appearList[index];
				data.missionData.appearList.RemoveAt(index);
			}
			
			data.missionData.characterList.Add(nIdentity);
            CreateHunterPrefabs(nIdentity);
            // Recomputes auras because the new hunter may extend a run of one color.
            ResetAuraData();
		}
		
		/// <summary>
        /// Prepare interface rearrange the location of Party
		/// </summary>
		protected void ResetParty()
		{
			// Places hunters from a right-hand offset leftward in steps of kCharacterSpace.
			int nCharactersCount = m_CanvasHunter.childCount;
			
			//Every 2 place side by side, reserving space for a single
			float left = 0f;
			if(nCharactersCount >> 1 > 0)
			{
				// Three hunters give 1 * 0.6 + 0.5 * 0.6 = 0.9, placing them at 0.9, 0.3 and -0.3.
				// A single hunter stays at 0.
				left = ((nCharactersCount >> 1) * kCharacterSpace + (nCharactersCount % 2) * 0.5f * kCharacterSpace);
			}
			
			//Update the current party, add transparent flag added
			PlayerData.MissionData mission = PlayerData.instance.missionData;
			
			for(int i=0; i < nCharactersCount; i++)
			{
				Transform trans = m_CanvasHunter.GetChild(i);
				trans.localPosition = new Vector3(left - i * kCharacterSpace, 0f, 0f);
				
				//Re Party sprite transparency
                SpriteRenderer sprite = trans.gameObject.GetComponentInChildren<SpriteRenderer>();
				if(sprite != null)
				{
					Color color = sprite.color;
					// The first minCharacters children are fully opaque; the rest are drawn at
					// kCharacterAlpha.
					color.a = (i < mission.minCharacters ? 1f : kCharacterAlpha);
					sprite.color = color;
				}
				
				//Create a Party new mark
				if(i == m_nAppearAnimation)
				{
					UnityEngine.Object obj = RezManager.instance.LoadResource(kAppearAnimation, typeof(GameObject));
					if(obj != null)
					{
						GameObject appearEffect = UnityEngine.Object.Instantiate(obj) as GameObject;
						appearEffect.transform.parent = trans;
						appearEffect.transform.localPosition = Vector3.zero;
						appearEffect.transform.localScale = Vector3.one;
					}
				}
			}
			
			m_nAppearAnimation = -1;
		}

		/// <summary>
        /// Rearrange AI refresh level depends on the true Party
		/// </summary>
        protected void ResetAuraData()
        {
			// Keeps the previous levels so that rises can be detected once the new levels are
			// computed.
			int[] lastAuraLv = new int[m_AuraLevel.Length];
            PlayerData data = PlayerData.instance;
			
			//Character records AI level information
			for(int i = 0; i < m_AuraLevel.Length;i++)
			{
				lastAuraLv[i] = m_AuraLevel[i];
				m_AuraLevel[i] = 0;
			}
			
			//Rearrange Ai Ai Party grade reach the highest number according to
            for(int i=0; i < data.missionData.characterList.Count;)
            {
                int[] attrData = Globe.g_AvatarAttributes[data.missionData.characterList[i]];
				
				int auraLevel = attrData[PlayerAvatar.Parameter.kBuffColor];
                int continueCharacters = 0;
				for(int j=(i+1); j < data.missionData.characterList.Count; j++)
				{
					attrData = Globe.g_AvatarAttributes[data.missionData.characterList[j]];
					if(attrData[PlayerAvatar.Parameter.kBuffColor] != auraLevel)
					{
						break;
					}
					continueCharacters++;
				}

				if(continueCharacters != 0)
				{
					if(continueCharacters > m_AuraLevel[auraLevel - 1])
					{
						m_AuraLevel[auraLevel - 1] = continueCharacters;
					}
					
					// Skips past the whole run, so each hunter is counted in only one run.
					i += (continueCharacters + 1);
				}
				else
				{
					i++;
				}
            }
			
			//Player purchase item's aura has the most advanced
			for(int i=0; i < m_AuraLevel.Length; i++)
			{
				if(data.missionData.payBuff[i])
				{
					m_AuraLevel[i] = BonusSystem.kMaxBuffLevel;
				}
			}

            if(!m_bLoading)
            {
                for(int i = 0; i < m_AuraLevel.Length; i++)
                {
			        if(m_AuraLevel[i] > lastAuraLv[i])
			        {
                        // For example, a level of 2 with a buffEffect of 5 shows "10%".
                        m_BuffTipsLabel[i].text = string.Empty + m_AuraLevel[i] * data.missionData.buffEffect[i] + "%";
				        TweenPosition tween = m_BuffTipsLabel[i].GetComponent<TweenPosition>();
				        tween.tweenFactor = 0f;
				        tween.PlayForward();
			        }
                }
            }
        }

		/// <summary>
		/// Hides the store page.
		/// </summary>
		public void HideStorePage()
		{
		}

		/// <summary>
		/// Pays the completed.
		/// </summary>
		/// <param name="nResult">N result.</param>
		public void PayCompleted(int nResult)
		{
			// Refreshes only the coin label, still net of pending purchases. The button states
			// update on the next UpdateState.
			m_StateCoin.text = string.Empty + (PlayerData.instance.coin - m_nPayCoin);
			
			// A result of zero plays the purchase sound.
			if(0 == nResult)
			{
				if(SoundManager.Instance != null)
				{
			        SoundManager.Instance.PlaySound("s63");
				}
			}
		}

		/// <summary>
        /// Pressed return key processing
		/// </summary>
        protected void OnKeyCodeBack()
        {
		    // Back first closes the store if it is open.
		    if(m_StoreCanvas.isShow)
		    {
			    m_StoreCanvas.TryHide();
		    }
		    else
		    {
			    // Leaves at once when reviveCoin is still at its initial value. Otherwise the
			    // first press starts the quit prompt's fade, and pressing again while that tween
			    // is still enabled leaves.
			    if(PlayerData.instance.missionData.reviveCoin == Globe.kReviveInitialCoin || m_PrepareSenceQuitAlpha.enabled)
			    {
				    Application.LoadLevel(Globe.s_MainSence);
			    }
			    else
			    {
				    m_PrepareSenceQuitAlpha.tweenFactor = 0f;
				    m_PrepareSenceQuitAlpha.PlayForward();
			    }
		    }
        }

        /// <summary>
        /// Clears the text of every loaded UILabel that FindObjectsOfType returns.
        /// </summary>
        private void removeLabelText()
        {
            UILabel[] labels;

            labels = FindObjectsOfType(typeof(UILabel)) as UILabel[];
            for (int i = 0; i < labels.Length; ++i)
            {
                labels[i].text = "";
            }
        }
	};
}

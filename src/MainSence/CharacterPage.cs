/*
 * Runs the main-menu character screen. Start finds its labels and buttons by scene object name,
 * attaches an upgrade effect, hides the platform service buttons this platform does not use and
 * enlarges the coin button. If the last mission left experience in PlayerData, Start also launches
 * ProcessExp. SelectCharacter records which hunter is shown, and OnButtonClick routes presses by
 * object name to page switches, unlocking, or ResetPlayerState followed by loading the prepare
 * scene. ProcessExp waits until PlayerData's selected index equals this page's selection, then
 * feeds the pending experience into that hunter one step per frame, levelling up at thresholds,
 * and saves once the experience label tween has ended.
 */
namespace MainSence
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public partial class CharacterPage : BasePage
    {
        protected const string kExpBox = "ExpBox";
        protected const string kGetCoinsLabel = "GetCoinsLabel";
        protected const string kAuraPayLabel = "AuraPayLabel";
        protected const string kItemPayLabel = "ItemPayLabel";
        protected const string kExpLabel = "ExpLabel";
        protected const string kBackground = "Character_BG";
        protected const string kUpgradeCharacterEffect = "Z-Prefabs/item/UPTipsEffect";
        /// <summary>
        /// True while the experience label tween is playing. ActiveExpLabel sets it, OnTweenEvent
        /// clears it when the tween on the object named kExpLabel reports, and ProcessExp waits for
        /// it to clear before hiding the background and saving.
        /// </summary>
        protected bool m_bActiveExp;
        protected Transform m_Background;
        protected const int kMaxKillsCount = 1000000;
        public GameObject m_AttState;
        public GameObject m_DefState;
        public UISprite m_CharacterExp;
        public UISprite m_CharacterLevel;
        protected UILabel m_CharacterLockMsg;
        protected UILabel m_CharacterName;
        protected GameObject m_ExpBoxSprite;
        protected UILabel m_ExpLabel;
        protected UILabel m_GetCoinsLabel;
        protected UILabel m_AuraPayLabel;
        protected UILabel m_ItemPayLabel;
        /// <summary>
        /// Divisor for the per-frame experience step in ProcessExp. For example, 100 pending points
        /// give 100 / 25 + 1 = 5 points per step, so about 20 frames, plus extra steps where a
        /// level threshold clamps one.
        /// </summary>
        protected const int kExpYieldCount = 25;
        public GameObject m_KillsState;
        public UISprite m_MaxLevel;
        /// <summary>
        /// Index into PlayerData.hunterData for the hunter this page shows; it is -1 from Start
        /// until SelectCharacter is called.
        /// </summary>
        protected int m_nSelectCharacter;
        protected UIButton m_PlayButton;
        protected UIButton m_IntroductionButton;
        public UILabel m_PayCharacterCoins;
        protected UIButton m_UnlockCharacterBtn;
        protected UIButton m_UpgradeCharacterBtn;

        private void Start()
        {
            this.m_nSelectCharacter = -1;
            // GameObject.Find only returns active objects, so each named object must exist and be
            // active when Start runs; otherwise the chained call throws a NullReferenceException.
            this.m_Background = GameObject.Find(kBackground).transform;
            this.m_ExpBoxSprite = GameObject.Find(kExpBox).gameObject;
            this.m_CharacterName = GameObject.Find(CharacterCtrls.kName).GetComponent<UILabel>();
            this.m_CharacterLockMsg = GameObject.Find(CharacterCtrls.kLockMsg).GetComponent<UILabel>();
            this.m_GetCoinsLabel = GameObject.Find(kGetCoinsLabel).GetComponent<UILabel>();
            this.m_AuraPayLabel = GameObject.Find(kAuraPayLabel).GetComponent<UILabel>();
            this.m_ItemPayLabel = GameObject.Find(kItemPayLabel).GetComponent<UILabel>();
            this.m_ExpLabel = GameObject.Find(kExpLabel).GetComponent<UILabel>();
            this.m_PlayButton = GameObject.Find(Button.kPlay).GetComponent<UIButton>();
            this.m_IntroductionButton = GameObject.Find(Button.kIntroduction).GetComponent<UIButton>();
            this.m_UpgradeCharacterBtn = GameObject.Find(Button.kUpgradeCharacter).GetComponent<UIButton>();
            this.m_UnlockCharacterBtn = GameObject.Find(Button.kUnlockCharacter).GetComponent<UIButton>();
            // Instantiates the upgrade effect prefab as a child of the upgrade button, at the
            // button's local origin, with a 100x local scale.
            GameObject effect = UnityEngine.Object.Instantiate(Common.RezManager.instance.LoadResource(kUpgradeCharacterEffect, typeof(GameObject))) as GameObject;
            effect.transform.parent = this.m_UpgradeCharacterBtn.transform;
            effect.transform.localPosition = Vector3.zero;
            effect.transform.localScale = new Vector3(100f, 100f, 100f);
            // A nonzero totalExp means a finished mission left experience to award, so the
            // background stays visible while ProcessExp animates it; otherwise the background is
            // hidden at once.
            if (PlayerData.instance.missionData.totalExp != 0)
            {
                base.StartCoroutine(this.ProcessExp());
            }
            else
            {
                this.m_Background.gameObject.SetActive(false);
            }
            // Hides service buttons by setting their sprite alpha to zero, which leaves the
            // objects active. Editor and Android hide the same three; Standalone also hides the
            // achievement button; WindowsPhone keeps OpenXLive and IOS keeps Game Center. Platform
            // values not listed hide nothing.
            switch (Common.Globe.s_CurrentPlatform)
            {
                case Common.Globe.Platform.Editor:
                    GameObject.Find(Button.kOpenXLive).GetComponent<UISprite>().alpha = 0f;
                    GameObject.Find(Button.kIOSGameCenter).GetComponent<UISprite>().alpha = 0f;
                    GameObject.Find(Button.kGooglePlayButton).GetComponent<UISprite>().alpha = 0f;
                    break;
                case Common.Globe.Platform.Standalone:
                    GameObject.Find(Button.kOpenXLive).GetComponent<UISprite>().alpha = 0f;
                    GameObject.Find(Button.kIOSGameCenter).GetComponent<UISprite>().alpha = 0f;
                    GameObject.Find(Button.kGooglePlayButton).GetComponent<UISprite>().alpha = 0f;
                    GameObject.Find(Button.kAchievement).GetComponent<UISprite>().alpha = 0f;
                    break;
                case Common.Globe.Platform.WindowsPhone:
                    GameObject.Find(Button.kIOSGameCenter).GetComponent<UISprite>().alpha = 0f;
                    GameObject.Find(Button.kGooglePlayButton).GetComponent<UISprite>().alpha = 0f;
                    break;
                case Common.Globe.Platform.Android:
                    GameObject.Find(Button.kOpenXLive).GetComponent<UISprite>().alpha = 0f;
                    GameObject.Find(Button.kIOSGameCenter).GetComponent<UISprite>().alpha = 0f;
                    GameObject.Find(Button.kGooglePlayButton).GetComponent<UISprite>().alpha = 0f;
                    break;
                case Common.Globe.Platform.IOS:
                    GameObject.Find(Button.kOpenXLive).GetComponent<UISprite>().alpha = 0f;
                    GameObject.Find(Button.kGooglePlayButton).GetComponent<UISprite>().alpha = 0f;
                    break;
            }
            this.m_bLoading = false;
            // Scales the coin button by 1.5 with truncating casts, so a width of 33 becomes 49.
            // The inner sprite grows only in height, and the coin label grows in font size.
            GameObject coinButton = GameObject.Find("CoinPage").GetComponentInChildren<UIButton>().gameObject;
            UISprite coinSprite = coinButton.GetComponent<UISprite>();
            coinSprite.height = (int) (coinSprite.height * 1.5);
            coinSprite.width = (int) (coinSprite.width * 1.5);
            UISprite innerSprite = coinButton.transform.FindChild("Sprite").GetComponent<UISprite>();
            innerSprite.height = (int) (innerSprite.height * 1.5);
            UILabel coinLabel = coinButton.transform.FindChild("PlayerCoin").GetComponent<UILabel>();
            coinLabel.fontSize = (int) (coinLabel.fontSize * 1.5);
        }

        public override void Show()
        {
            // Requests fresh pay counts and redraws the selected character before applying pending
            // coins. The global coin counter is cleared after being added, so each pending amount
            // is credited once.
            base.Show();
            this.DoPayInfo();
            this.RefreshInfo();
            if (Common.Globe.s_nUnfulfilledCoin != 0)
            {
                PlayerData.instance.coin += Common.Globe.s_nUnfulfilledCoin;
                RootSence.instance.PayCompleted(0);
                Common.Globe.s_nUnfulfilledCoin = 0;
            }
        }

        public void SwitchDescription()
        {
            RootSence.instance.SwitchPage(RootSence.PageKey.Upgrade);
        }

        public void SelectCharacter(int nIndex)
        {
            this.m_nSelectCharacter = nIndex;
            this.RefreshInfo();
        }

        public void OnTweenEvent(GameObject obj)
        {
            switch (obj.name)
            {
                case kExpLabel:
                    this.m_bActiveExp = false;
                    break;
            }
        }

        /// <summary>
        /// Sound 54 is the default. Most navigation buttons switch to 55, and the final sound name
        /// is "s" followed by the number.
        /// </summary>
        public void OnButtonClick(GameObject btn)
        {
            int nSound = 54;
            switch (btn.name)
            {
                case Button.kPlay:
                    // Reads PlayerData's selected index, not this page's selection. A blocked
                    // hunter (block == 1) returns early, so no sound plays and no scene loads.
                    if (PlayerData.instance.hunterData[PlayerData.instance.m_SelectIndex].block == 1)
                    {
                        return;
                    }
                    nSound = 55;
                    this.ResetPlayerState();
                    Application.LoadLevel(Common.Globe.s_PrepareSence);
                    break;
                case Button.kIntroduction:
                    nSound = 55;
                    RootSence.instance.SwitchPage(RootSence.PageKey.Upgrade);
                    break;
                case Button.kIOSGameCenter:
                    if (!Common.PlatformInterface.ShowGameCenter())
                    {
                        RootSence.instance.UnconnectGameCenter();
                    }
                    break;
                case Button.kGooglePlayButton:
                    if (!Common.PlatformInterface.ShowGameCenter())
                    {
                        RootSence.instance.UnconnectGameCenter();
                    }
                    break;
                case Button.kOpenXLive:
                    nSound = 55;
                    if (!Common.PlatformInterface.ShowGameCenter())
                    {
                        RootSence.instance.UnconnectGameCenter();
                    }
                    else
                    {
                        // Only achievements in state 1 are reported. Each one the platform accepts
                        // moves to state 2, so later presses skip it; a failed report leaves it at
                        // 1 for a retry.
                        List<int> keys = new List<int>(PlayerData.instance.achievementData.Keys);
                        for (int i = 0; i < keys.Count; i++)
                        {
                            if ((PlayerData.instance.achievementData[keys[i]].state == 1) && Common.PlatformInterface.ReportAchievement(PlayerData.instance.achievementData[keys[i]].code))
                            {
                                PlayerData.instance.achievementData[keys[i]].state = 2;
                            }
                        }
                    }
                    break;
                case Button.kAchievement:
                    RootSence.instance.SwitchPage(RootSence.PageKey.AchievementPage);
                    break;
                case Button.kEmail:
                    nSound = 55;
                    RootSence.instance.SwitchPage(RootSence.PageKey.Email);
                    break;
                case Button.kAura:
                    nSound = 55;
                    RootSence.instance.SwitchPage(RootSence.PageKey.Aura);
                    break;
                case Button.kShop:
                    nSound = 55;
                    RootSence.instance.SwitchPage(RootSence.PageKey.Shop);
                    break;
                case Button.kOptions:
                    nSound = 55;
                    RootSence.instance.SwitchPage(RootSence.PageKey.Options);
                    break;
                case Button.kUpgradeCharacter:
                    nSound = 55;
                    RootSence.instance.SwitchPage(RootSence.PageKey.Upgrade);
                    break;
                case Button.kUnlockCharacter:
                    this.UnlockCharacter();
                    break;
            }
            // SoundManager may not exist in this scene, so the click sound is skipped when its
            // instance is null.
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlaySound("s" + nSound);
            }
        }

        /// <summary>
        /// Shows exactly one of the play and unlock buttons: play for an active character, unlock
        /// otherwise.
        /// </summary>
        protected void ActiveCharacter(bool bActive)
        {
            this.m_PlayButton.gameObject.SetActive(bActive);
            this.m_UnlockCharacterBtn.gameObject.SetActive(!bActive);
        }

        /// <summary>
        /// Shows the pending total experience and restarts both tweens from factor 0, so they
        /// replay even after finishing before; the flag then holds ProcessExp until the tween event
        /// clears it.
        /// </summary>
        protected void ActiveExpLabel()
        {
            this.m_ExpLabel.text = string.Empty + PlayerData.instance.missionData.totalExp;
            TweenAlpha component = this.m_ExpLabel.gameObject.GetComponent<TweenAlpha>();
            component.tweenFactor = 0f;
            component.PlayForward();
            TweenPosition position = this.m_ExpLabel.gameObject.GetComponent<TweenPosition>();
            position.tweenFactor = 0f;
            position.PlayForward();
            this.m_bActiveExp = true;
        }

        /// <summary>
        /// Asks RootSence to refresh its pay counts, then shows each nonzero count and hides a zero
        /// count with alpha 0.
        /// </summary>
        protected void DoPayInfo()
        {
            RootSence.instance.RequestPayInfo();
            if (RootSence.instance.payAuraCount == 0)
            {
                this.m_AuraPayLabel.alpha = 0f;
            }
            else
            {
                this.m_AuraPayLabel.alpha = 1f;
                this.m_AuraPayLabel.text = string.Empty + RootSence.instance.payAuraCount;
            }
            if (RootSence.instance.payItemCount == 0)
            {
                this.m_ItemPayLabel.alpha = 0f;
            }
            else
            {
                this.m_ItemPayLabel.alpha = 1f;
                this.m_ItemPayLabel.text = string.Empty + RootSence.instance.payItemCount;
            }
        }

        /// <summary>
        /// Charges and grants the experience the selected hunter still needs for its next level,
        /// then animates it with ProcessExp. A blocked hunter returns without any change.
        /// </summary>
        protected void UpgradeCharacter()
        {
            PlayerData.HunterData hunterData = PlayerData.instance.hunterData[this.m_nSelectCharacter];
            if (hunterData.block == 1)
            {
                return;
            }
            int nIdentity = hunterData.identity;
            int[] avatarAttribute = Common.Globe.g_AvatarAttributes[nIdentity];
            // Follows the kNextLevel links from the base identity once per level, so a level-2
            // hunter makes two hops. The walk stops early at a row whose next link is 0, which is
            // the top level.
            for (int i = 0; i < hunterData.level; i++)
            {
                int nNextIdentity = avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kNextLevel];
                if (nNextIdentity == 0)
                {
                    break;
                }
                avatarAttribute = Common.Globe.g_AvatarAttributes[nNextIdentity];
            }
            // Needed experience is the row's threshold minus current experience; a threshold of
            // 500 with 320 exp gives 180. That amount is both paid through PayCoin and set as the
            // pending total.
            int nNeedExp = avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kLevelExp] - hunterData.exp;
            RootSence.instance.PayCoin(nNeedExp);
            this.DoPayInfo();
            PlayerData.instance.missionData.totalExp = nNeedExp;
            // ProcessExp spins until PlayerData's index matches this page's selection, so the
            // index is set before the coroutine starts.
            PlayerData.instance.m_SelectIndex = this.m_nSelectCharacter;
            this.m_Background.gameObject.SetActive(true);
            base.StartCoroutine(this.ProcessExp());
        }

        protected void UnlockCharacter()
        {
            PlayerData.HunterData hunterData = PlayerData.instance.hunterData[this.m_nSelectCharacter];
            int nIdentity = hunterData.identity;
            int[] avatarAttribute = Common.Globe.g_AvatarAttributes[nIdentity];
            // The unlock price is the kLevelGold value of the hunter's base identity row. With too
            // few coins, the store page opens, receiving that price, and nothing else changes.
            if (PlayerData.instance.coin < avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kLevelGold])
            {
                RootSence.instance.ShowStorePage(avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kLevelGold]);
            }
            else
            {
                int nPrice = avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kLevelGold];
                // The hunter is unblocked and checked for the hero-unlock achievement before the
                // coins are paid. HeroGrid is then told via SendMessage; DontRequireReceiver means
                // no error if nothing handles it.
                PlayerData.instance.hunterData[this.m_nSelectCharacter].block = 0;
                PlayerData.instance.CheckAchievement(Common.Globe.AchievementType.kHeroLock, PlayerData.instance.hunterData[this.m_nSelectCharacter].identity, new PlayerData.IntDelegate(RootSence.instance.m_AchievementTips.AddNewAchievement), true);
                RootSence.instance.PayCoin(nPrice);
                this.DoPayInfo();
                GameObject.Find("HeroGrid").SendMessage("OnUnlockHero", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Only starts the transfer once PlayerData's selected index equals this page's selection,
        /// yielding a frame per check.
        /// </summary>
        protected IEnumerator ProcessExp()
        {
            while (PlayerData.instance.m_SelectIndex != this.m_nSelectCharacter)
            {
                yield return 0;
            }
            PlayerData.HunterData hunterData = PlayerData.instance.hunterData[this.m_nSelectCharacter];
            PlayerData.MissionData MissionData = PlayerData.instance.missionData;
            // The step size is the truncated total / 25 plus 1, so it is never zero; 60 pending
            // points give 2 + 1 = 3.
            int nAverageExp = ((int) ((MissionData.totalExp * 1f) / kExpYieldCount)) + 1;
            this.ActiveExpLabel();
            while (true)
            {
                // Recomputed on each outer pass because a level-up changes which row holds the
                // next threshold.
                int[] avatarAttribute = Common.Globe.g_AvatarAttributes[hunterData.identity];
                int nLevel = hunterData.level;
                for (int i = 0; i < hunterData.level; i++)
                {
                    int nNextIdentity = avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kNextLevel];
                    if (nNextIdentity == 0)
                    {
                        break;
                    }
                    avatarAttribute = Common.Globe.g_AvatarAttributes[nNextIdentity];
                }
                // At the top level there is no further threshold, so all remaining experience is
                // added in one go and the pending total drops to 0.
                if (avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kNextLevel] == 0)
                {
                    hunterData.exp += MissionData.totalExp;
                    MissionData.totalExp = 0;
                }
                else
                {
                    int nNextExp = avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kLevelExp];
                    // Steps only while the level is unchanged, so after a level-up control returns
                    // to the outer loop to look up the new threshold.
                    while (((nLevel == hunterData.level) && (MissionData.totalExp != 0)))
                    {
                        // Each step takes the smaller of the step size and what remains, clamped
                        // so exp never passes the threshold. With a threshold of 100, exp 98 and
                        // step 3, the step becomes 2; exp hits 100, the level rises and exp resets
                        // to 0.
                        int nExp = (nAverageExp > MissionData.totalExp) ? MissionData.totalExp : nAverageExp;
                        if ((hunterData.exp + nExp) > nNextExp)
                        {
                            nExp = nNextExp - hunterData.exp;
                        }
                        MissionData.totalExp -= nExp;
                        hunterData.exp += nExp;
                        if (hunterData.exp >= nNextExp)
                        {
                            hunterData.level++;
                            hunterData.exp -= nNextExp;
                            GameObject.Find("HeroGrid").SendMessage("PlayEffect", SendMessageOptions.DontRequireReceiver);
                            if (SoundManager.Instance != null)
                            {
                                SoundManager.Instance.PlaySound("s63");
                            }
                        }
                        this.RefreshInfo();
                        yield return 0;
                    }
                }
                if(MissionData.totalExp == 0)
                    break;
            }
            // After all experience is moved, waits for the label tween to end before hiding the
            // background, redrawing and saving.
            while (this.m_bActiveExp)
            {
                yield return 0;
            }
            this.m_Background.gameObject.SetActive(false);

            this.RefreshInfo();
            PlayerData.instance.SaveData();
        }

        /// <summary>
        /// Prepares PlayerData's mission data for a new run with this page's selected hunter:
        /// counters are zeroed, the top stage is one past the highest completed mission, and revive
        /// coins start at the global initial value.
        /// </summary>
        protected void ResetPlayerState()
        {
            PlayerData instance = PlayerData.instance;
            instance.m_SelectIndex = this.m_nSelectCharacter;
            instance.missionData.missionNums = 1;
            instance.missionData.topStage = instance.maxMissionComplete + 1;
            instance.missionData.totalScore = 0;
            instance.missionData.totalExp = 0;
            instance.missionData.totalCoin = 0;
            instance.missionData.minCharacters = 1;
            instance.missionData.kills = 0;
            instance.missionData.reviveCoin = Common.Globe.kReviveInitialCoin;
            instance.missionData.isOneCharacter = true;
            instance.missionData.isSecurityTeam = true;
            for (int i = 0; i < instance.missionData.payBuff.Length; i++)
            {
                instance.missionData.payBuff[i] = false;
            }
            for (int j = 0; j < instance.auraData.Count; j++)
            {
                // Each aura has a block of TotalStat rows, and the row used is its level plus 1.
                // If TotalStat were 10, aura 2 at level 3 would read row 24.
                int index = (j * CommonRescource.Context.TotalStat) + (instance.auraData[j].level + 1);
                int[] auraRow = Common.Globe.g_AuraData[index];
                instance.missionData.buffEffect[j] = auraRow[SnakeSence.Context.AuraParameter.kEffect];
            }
            instance.missionData.characterList.Clear();
            // The run starts with only the selected hunter. appearList receives every other hunter
            // that is not blocked, and ReCalculate runs after both lists are built.
            instance.missionData.characterList.Add(instance.hunterData[PlayerData.instance.m_SelectIndex].identity);
            instance.missionData.appearList.Clear();
            for (int k = 0; k < instance.hunterData.Count; k++)
            {
                if ((instance.hunterData[k].block != 1) && (k != this.m_nSelectCharacter))
                {
                    instance.missionData.appearList.Add(instance.hunterData[k].identity);
                }
            }
            instance.missionData.ReCalculate();
        }

        public int selectCharacter
        {
            get
            {
                return this.m_nSelectCharacter;
            }
        }

        /// <summary>
        /// Values must match scene object names exactly, because Start finds the objects by these
        /// names and OnButtonClick switches on btn.name.
        /// </summary>
        protected struct Button
        {
            public const string kPlay = "PlayButton";
            public const string kIntroduction = "IntroductionButton";
            public const string kIOSGameCenter = "IOS_GameCenterButton";
            public const string kOpenXLive = "OpenXLiveButton";
            public const string kGooglePlayButton = "GooglePlayButton";
            public const string kAchievement = "AchievementButton";
            public const string kEmail = "EmailButton";
            public const string kAura = "AuraButton";
            public const string kShop = "ShopButton";
            public const string kOptions = "OptionsButton";
            public const string kUnlockCharacter = "UnlcokCharacterBtn";
            public const string kUpgradeCharacter = "UpgradeCharacterBtn";
        }

        /// <summary>
        /// Scene object names of the name and lock-message labels that Start looks up.
        /// </summary>
        protected struct CharacterCtrls
        {
            public const string kName = "character_name";
            public const string kLockMsg = "character_lock_msg";
        }
    }
}

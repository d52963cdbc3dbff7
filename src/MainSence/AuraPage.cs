/*
 * Shows one panel per aura with its current level, stars, description and next upgrade cost, and
 * lets the player buy upgrades with coins. Start collects the upgrade buttons and the AuraState
 * child panels. RefreshAura draws panel i from the player's auraData[i] and from rows of
 * g_AuraData, and Show redraws all panels. Each aura level is a row keyed by aura index times
 * TotalStat plus level plus one; its kNextID column points to the next level's row, and that row's
 * kGold column is the price. UpgradeAura spends the coins, raises the level and redraws every
 * panel, because the lower balance can change which buttons are affordable.
 */
namespace MainSence
{
    using UnityEngine;

    public class AuraPage : BasePage
    {
        protected const string kAuraAtt = "AuraAtt";
        protected const string kAuraAttSpeed = "AuraAttSpeed";
        protected const string kAuraDefense = "AuraDefense";
        protected const string kAuraReplyBlood = "AuraReplyBlood";
        protected const string kAuraBack = "AuraBack";

        /// <summary>
        /// Child panels of AuraState in scene order; panel i, button i and auraData[i] all describe
        /// the same aura.
        /// </summary>
        protected Transform[] m_AuraList;
        protected UIButton[] m_UpgradeButtons;

        // Use this for initialization
        void Start()
        {
            // UpgradeAura uses the BuffType value as the index into auraData, and RefreshAura uses
            // that same index into this array. The button order (Att, AttSpeed, Defense,
            // ReplyBlood) must therefore match Attack, AttackInterval, Defense, Cure.
            m_UpgradeButtons = new UIButton[CommonRescource.Context.AuraNumber];
            m_UpgradeButtons[0] = GameObject.Find(kAuraAtt).GetComponent<UIButton>();
            m_UpgradeButtons[1] = GameObject.Find(kAuraAttSpeed).GetComponent<UIButton>();
            m_UpgradeButtons[2] = GameObject.Find(kAuraDefense).GetComponent<UIButton>();
            m_UpgradeButtons[3] = GameObject.Find(kAuraReplyBlood).GetComponent<UIButton>();

            Transform trAuraList = GameObject.Find("AuraState").transform;
            m_AuraList = new Transform[trAuraList.childCount];
            for (int i = 0; i < m_AuraList.Length; ++i)
            {
                m_AuraList[i] = trAuraList.GetChild(i);
            }
            for (int i = 0; i < m_AuraList.Length; ++i)
            {
                RefreshAura(i);
            }
        }

        public override void Show()
        {
            base.Show();

            for (int i = 0; i < m_AuraList.Length; ++i)
            {
                RefreshAura(i);
            }
        }

        public override void Hide()
        {
            base.Hide();
        }
        /// <summary>
        /// Counts the auras whose next level costs no more than the current coin balance. Each aura
        /// is compared with the whole balance on its own, so with 100 coins and next costs of 60
        /// and 80 it returns 2, though only one can be bought.
        /// </summary>
        public int CalculatePayCount()
        {
            int iPay = 0;
            for (int i = 0; i < CommonRescource.Context.AuraNumber; ++i)
            {
                PlayerData.AuraData data = PlayerData.instance.auraData[i];
                // Row of the current level; for example, if TotalStat were 5, aura 2 at level 1
                // would use key 2 * 5 + 2 = 12.
                int key = i * CommonRescource.Context.TotalStat + (data.level+1);
                int[] infos = Common.Globe.g_AuraData[key];
                key = infos[SnakeSence.Context.AuraParameter.kNextID];
                // A kNextID of 0 means the aura has no further level, so it is not counted.
                if (key == 0)
                {
                    continue;
                }
                infos = Common.Globe.g_AuraData[key];
                if (PlayerData.instance.coin >= infos[SnakeSence.Context.AuraParameter.kGold])
                {
                    ++iPay;
                }
            }
            return iPay;
        }

        public void OnButtonClick(GameObject btn)
        {
            // Upgrade buttons leave this at -1, so no sound plays here; UpgradeAura plays its own
            // sound when an upgrade succeeds.
            int nSoundId = -1;
            switch (btn.name)
            {
                case kAuraAtt:
                    UpgradeAura(Common.Globe.BuffType.Attack);
                    break;
                case kAuraAttSpeed:
                    UpgradeAura(Common.Globe.BuffType.AttackInterval);
                    break;
                case kAuraDefense:
                    UpgradeAura(Common.Globe.BuffType.Defense);
                    break;
                case kAuraReplyBlood:
                    UpgradeAura(Common.Globe.BuffType.Cure);
                    break;
                case kAuraBack:
                    nSoundId = 56;
                    RootSence.instance.SwitchPage(RootSence.PageKey.Character);
                    break;
            }

            if (nSoundId != -1 && SoundManager.Instance != null)
            {
                SoundManager.Instance.PlaySound("s" + nSoundId);
            }
        }

        protected void UpgradeAura(Common.Globe.BuffType buffType)
        {
            int index = (int)buffType;
            int[] level = Common.Globe.g_AuraData[index * CommonRescource.Context.TotalStat + PlayerData.instance.auraData[index].level + 1];
            // Nothing happens when there is no next level.
            if (level[SnakeSence.Context.AuraParameter.kNextID] > 0)
            {
                int[] next = Common.Globe.g_AuraData[level[SnakeSence.Context.AuraParameter.kNextID]];
                // With too few coins, the store opens with the next level's price instead of
                // upgrading.
                if (PlayerData.instance.coin < next[SnakeSence.Context.AuraParameter.kGold])
                {
                    RootSence.instance.ShowStorePage(next[SnakeSence.Context.AuraParameter.kGold]);
                }
                else
                {
                    int iPayCoin = next[SnakeSence.Context.AuraParameter.kGold];
                    // The level is raised and the coins paid before the panels are redrawn, so
                    // RefreshAura sees both the new level and the reduced balance.
                    PlayerData.instance.auraData[index].level++;
                    RootSence.instance.PayCoin(iPayCoin);
                    for (int i = 0; i < m_AuraList.Length; ++i)
                    {
                        RefreshAura(i);
                    }
                    if (SoundManager.Instance != null)
                    {
                        SoundManager.Instance.PlaySound("s65");
                    }
                }
            }
        }

        protected void RefreshAura(int nIndex)
        {
            PlayerData.AuraData data = PlayerData.instance.auraData[nIndex];
            int key = nIndex * CommonRescource.Context.TotalStat + (data.level+1);
            int[] currentLevel = Common.Globe.g_AuraData[key];
            // With no next level, nextLevel falls back to the current row; its price is only shown
            // while the level is below kMaxAuraLevel.
            int[] nextLevel = currentLevel;
            if (currentLevel[SnakeSence.Context.AuraParameter.kNextID] > 0)
            {
                nextLevel = Common.Globe.g_AuraData[currentLevel[SnakeSence.Context.AuraParameter.kNextID]];
            }

            // Panel children are used by position: 0 is the title, 1 the description, 2 the star
            // holder and 3 the price label.
            Transform stars = m_AuraList[nIndex].GetChild(2);
            for (int i = 0; i < stars.childCount; ++i)
            {
                // Stars 0 through level are lit, so level 0 shows one star and level 2 shows
                // three.
                if (i <= data.level)
                {
                    stars.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    stars.GetChild(i).gameObject.SetActive(false);
                }
            }

            UILabel lblTitle = m_AuraList[nIndex].GetChild(0).GetComponent<UILabel>();
            lblTitle.text = Common.Globe.g_AuraInformation[key][Common.Globe.AuraInformation.kName];
            UILabel lblDesc = m_AuraList[nIndex].GetChild(1).GetComponent<UILabel>();
            lblDesc.text = Common.Globe.g_AuraInformation[key][Common.Globe.AuraInformation.kDesc];
            UILabel lblMoney = m_AuraList[nIndex].GetChild(3).GetComponent<UILabel>();
            if (data.level < Common.Globe.kMaxAuraLevel)
            {
                lblMoney.text = "" + nextLevel[SnakeSence.Context.AuraParameter.kGold];
                if (PlayerData.instance.coin < nextLevel[SnakeSence.Context.AuraParameter.kGold])
                {
                    // An unaffordable upgrade is clickable only when s_bPayEnabled is set, and
                    // clicking it makes UpgradeAura open the store. The scale is reset because
                    // stopping the TweenScale leaves the button at whatever size it had reached.
                    m_UpgradeButtons[nIndex].isEnabled = Common.Globe.s_bPayEnabled;
                    m_UpgradeButtons[nIndex].transform.localScale = Vector3.one;
                    m_UpgradeButtons[nIndex].GetComponent<TweenScale>().enabled = false;
                }
                else
                {
                    m_UpgradeButtons[nIndex].isEnabled = true;
                    // Affordable upgrades are enabled and their scale tween runs.
                    m_UpgradeButtons[nIndex].GetComponent<TweenScale>().enabled = true;
                }
            }
            else
            {
                m_UpgradeButtons[nIndex].isEnabled = false;
                m_UpgradeButtons[nIndex].transform.localScale = Vector3.one;
                m_UpgradeButtons[nIndex].GetComponent<TweenScale>().enabled = false;
                // At maximum level the button is disabled and still, and the price label reads
                // "Sell out". The achievement check for this aura's top row also runs on every
                // redraw.
                lblMoney.text = "Sell out";

                PlayerData.instance.CheckAchievement(Common.Globe.AchievementType.kAura, key, RootSence.instance.m_AchievementTips.AddNewAchievement, true);
            }
        }
    }
}

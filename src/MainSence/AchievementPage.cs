/*
 * Builds a vertical list of achievement rows from the global achievement tables, and each time the
 * page is shown it reorders and restyles those rows from the player's achievement data. Start
 * launches LoadResources, which waits for RootSence to finish loading. It then calls
 * CreateAchievement, which clones one row per achievement id and counts the total. Show sorts the
 * ids into unclaimed, claimed and locked groups, moves the rows into that order, tints them and
 * updates the progress bar. A row's claim button calls OnGetGoldEvent, which depends on the "Item"
 * + id row name and on the coin amount written into the button label when the row was created.
 */
namespace MainSence
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;

    public class AchievementPage : BasePage
    {
        /// <summary>
        /// Name of the back button GameObject; OnButtonClick compares the clicked object's name
        /// against it.
        /// </summary>
        protected const string kBackButton = "AchievementBack";

        public UISprite m_ProgressBar;
        public UILabel m_ProgressText;
        public UIGrid m_SelfGrid;
        public GameObject m_GridItem;

        /// <summary>
        /// Number of achievement ids across all groups. CreateAchievement sets it, and it is the
        /// denominator of the progress text and bar; it stays 0 until the rows are built.
        /// </summary>
        protected int m_nTotalAchievements;

        void Start()
        {
            StartCoroutine(LoadResources());
        }


        public override void Show()
        {
            base.Show();

            // Ids the player has earned but not yet claimed. Claimed ids go to lstGotten, and ids
            // missing from the player's data go to lstLocked.
            List<int> lstUnclaimed = new List<int>();
            List<int> lstGotten = new List<int>();
            List<int> lstLocked = new List<int>();
            Dictionary<int, PlayerData.AchievementData> achievements = PlayerData.instance.achievementData;
            // g_Achievements has two levels: the outer keys are groups and the inner keys are
            // achievement ids, which are checked against the player's data.
            List<int> lstKeys = new List<int>(Common.Globe.g_Achievements.Keys);
            for (int i = 0; i < lstKeys.Count; ++i)
            {
                Dictionary<int, Common.Globe.AchievementInfo> achievement = Common.Globe.g_Achievements[lstKeys[i]];
                List<int> lstInnerKeys = new List<int>(achievement.Keys);
                for (int j = 0; j < lstInnerKeys.Count; ++j)
                {
                    int key = lstInnerKeys[j];
                    if (achievements.ContainsKey(key))
                    {
                        if (achievements[key].isGet)
                        {
                            lstGotten.Add(key);
                        }
                        else
                        {
                            lstUnclaimed.Add(key);
                        }
                    }
                    else
                    {
                        lstLocked.Add(key);
                    }
                }
            }

            // Rows are listed unclaimed first, then claimed, then locked, and each group keeps its
            // table order.
            List<int> renderOrder = new List<int>();
            for (int i = 0; i < lstUnclaimed.Count; ++i)
            {
                renderOrder.Add(lstUnclaimed[i]);
            }
            for (int i = 0; i < lstGotten.Count; ++i)
            {
                renderOrder.Add(lstGotten[i]);
            }
            for (int i = 0; i < lstLocked.Count; ++i)
            {
                renderOrder.Add(lstLocked[i]);
            }

            Transform trGrid = m_SelfGrid.gameObject.transform;
            for (int i = 0; i < renderOrder.Count; ++i)
            {
                // Rows are looked up by the "Item" + id name that CreateAchievement gives them. An
                // id without a row is skipped, for example before creation has run, but its slot
                // index i is still used up.
                Transform trItem = trGrid.FindChild("Item"+renderOrder[i]);
                if (trItem == null)
                {
                    continue;
                }
                // A row's y comes from its place in renderOrder, not from its creation index; for
                // example, with a cellHeight of 100 the third row goes to y = -200.
                trItem.localPosition = new Vector3(0f, -1f * i * m_SelfGrid.cellHeight, 0f);

                UISprite completeSprite = trItem.FindChild("complete").GetComponent<UISprite>();
                GameObject objButton = trItem.FindChild("GetButton").gameObject;

                int iKey = 0;
                // The id is read back from the row name after the "Item" prefix. If the name does
                // not parse, the row stays grey and its complete mark is hidden.
                if (!int.TryParse(trItem.name.Substring("Item".Length), out iKey))
                {
                    TintItem(trItem, Color.gray);
                    completeSprite.alpha = 0.0f;
                    continue;
                }

                if (achievements.ContainsKey(iKey))
                {
                    // If the claim button is inactive at this point, GetComponentsInChildren skips
                    // its sprites, so the button is tinted again after it is activated below.
                    TintItem(trItem, Color.white);
                    if (achievements[iKey].isGet)
                    {
                        completeSprite.alpha = 1.0f;
                        objButton.SetActive(false);
                    }
                    else
                    {
                        completeSprite.alpha = 0.0f;
                        objButton.SetActive(true);
                        TintItem(objButton.transform, Color.white);
                    }
                }
                else
                {
                    // Locked rows are greyed, along with their complete mark and any active button
                    // sprites, and show neither the mark nor the button.
                    TintItem(trItem, Color.gray);
                    completeSprite.alpha = 0.0f;
                    objButton.SetActive(false);
                }
            }

            // Progress counts every unlocked achievement, claimed or not. For example, 3 unclaimed
            // plus 4 claimed out of 30 gives the prefix + "07/30" and a fill of 7/30, about 0.23.
            int iAchievement = lstGotten.Count + lstUnclaimed.Count;
            // Counts under 10 get a leading zero, so the number always has at least two digits.
            m_ProgressText.text = Common.Globe.g_GlobeInformation[(int)Common.Globe.GlobeInformation.AchievementProgress][0] + (iAchievement < 10 ? ("0" + iAchievement) : ("" + iAchievement)) + "/" + m_nTotalAchievements;
            m_ProgressBar.fillAmount = 1f*iAchievement/m_nTotalAchievements;
        }

        public void OnButtonClick(GameObject btn)
        {
            // Sound 55 plays for any button. Only the back button changes it to 56 and switches to
            // the Character page.
            int nSoundId = 55;
            switch (btn.name)
            {
                case kBackButton:
                    nSoundId = 56;
                    RootSence.instance.SwitchPage(RootSence.PageKey.Character);
                    break;
            }

            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlaySound("s" + nSoundId);
            }
        }

        /// <summary>
        /// Claim handler for a row's GetButton; the button's parent must be a row named "Item" +
        /// id.
        /// </summary>
        protected void OnGetGoldEvent(GameObject btn)
        {
            Dictionary<int, PlayerData.AchievementData> achievements = PlayerData.instance.achievementData;
            int iKey = 0;
            if (int.TryParse(btn.transform.parent.name.Substring("Item".Length), out iKey))
            {
                if (achievements.ContainsKey(iKey))
                {
                    // The complete mark is shown and the button hidden whenever the id is in the
                    // player's data, even if it was already claimed. The reward is only given when
                    // isGet is still false.
                    btn.transform.parent.FindChild("complete").GetComponent<UISprite>().alpha = 1f;
                    btn.transform.parent.FindChild("GetButton").gameObject.SetActive(false);

                    PlayerData.AchievementData achievement = achievements[iKey];
                    if (!achievement.isGet)
                    {
                        achievement.isGet = true;
                        UILabel lblCoin = btn.transform.FindChild("Label").GetComponent<UILabel>();
                        // The reward comes from the button label, which CreateAchievement filled
                        // with the achievement's coins. The label text must therefore stay an
                        // integer, or int.Parse throws.
                        int nCoin = int.Parse(lblCoin.text);
                        RootSence.instance.GetCoin(nCoin);

                        if (SoundManager.Instance != null)
                        {
                            SoundManager.Instance.PlaySound("s63");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs from LoadResources after loading ends. It clones m_GridItem under the grid for
        /// every achievement id and counts the ids.
        /// </summary>
        protected void CreateAchievement()
        {
            int index = 0;
            m_nTotalAchievements = 0;
            List<int> lstKeys = new List<int>(Common.Globe.g_Achievements.Keys);
            for (int i = 0; i < lstKeys.Count; ++i)
            {
                Dictionary<int, Common.Globe.AchievementInfo> achievement = Common.Globe.g_Achievements[lstKeys[i]];
                List<int> lstInnerKeys = new List<int>(achievement.Keys);
                for (int j = 0; j < lstInnerKeys.Count; ++j)
                {
                    // The total grows even when AddChild returns null, but index only advances for
                    // rows that were actually created, so the initial layout has no gaps.
                    ++m_nTotalAchievements;
                    GameObject obj = NGUITools.AddChild(m_SelfGrid.gameObject, m_GridItem);
                    if (obj != null)
                    {
                        obj.name = "Item" + lstInnerKeys[j];
                        obj.transform.localPosition = new Vector3(0f, -1f * index * m_SelfGrid.cellHeight, 0f);
                        BoxCollider collider = obj.GetComponent<BoxCollider>();
                        if (collider != null)
                        {
                            collider.enabled = true;
                        }

                        UILabel lblName = obj.transform.FindChild("name").GetComponent<UILabel>();
                        // s_AchievementInformation holds strings per id: index 0 is the name and
                        // index 1 the description.
                        lblName.text = Common.Globe.s_AchievementInformation[lstInnerKeys[j]][0];
                        UILabel lblDesc = obj.transform.FindChild("desc").GetComponent<UILabel>();
                        lblDesc.text = Common.Globe.s_AchievementInformation[lstInnerKeys[j]][1];
                        UISprite iconSprite = obj.transform.FindChild("icon").GetComponent<UISprite>();
                        iconSprite.spriteName = CommonRescource.Context.s_AchievementPrefix + achievement[lstInnerKeys[j]].icon;

                        UISprite completeSprite = obj.transform.FindChild("complete").GetComponent<UISprite>();
                        // The sprite names for the complete mark and the claim button depend on
                        // the current language: English uses "190_en" and "get", and any other
                        // language uses the "_cn" names.
                        completeSprite.spriteName = Common.Globe.s_CurrentLanguage == Common.Globe.Language.English ? "190_en" : "190_cn";

                        UIButton btn = obj.transform.FindChild("GetButton").GetComponent<UIButton>();
                        btn.normalSprite = Common.Globe.s_CurrentLanguage == Common.Globe.Language.English ? "get" : "get_cn";
                        btn.state = UIButtonColor.State.Normal;
                        // Assigning onClick replaces any earlier handler, so each row's button
                        // calls only OnGetGoldEvent.
                        UIEventListener.Get(btn.gameObject).onClick = OnGetGoldEvent;
                        UILabel lblCoin = btn.transform.FindChild("Label").GetComponent<UILabel>();
                        // The coin amount is stored as label text, and OnGetGoldEvent parses it
                        // back as the reward.
                        lblCoin.text = "" + achievement[lstInnerKeys[j]].coins;

                        ++index;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the colour of every UISprite on trans and its active descendants; sprites on
        /// inactive objects keep their colour.
        /// </summary>
        protected void TintItem(Transform trans, Color color)
        {
            UISprite[] arrSprites = trans.GetComponentsInChildren<UISprite>();
            foreach (var sprite in arrSprites)
            {
                sprite.color = color;
            }
        }

        protected IEnumerator LoadResources()
        {
            // Yields one frame before checking RootSence's loading flag, then waits frame by frame
            // until loading ends before building the rows.
            yield return 0;
            while (RootSence.instance.isLoading)
            {
                yield return 0;
            }
            CreateAchievement();
        }
    }

}

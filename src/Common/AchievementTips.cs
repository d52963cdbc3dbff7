/*
 * Shows achievement popups one at a time and reports each achievement to the platform. Start
 * queues every saved achievement in kDisplay state and retries the report for those still in
 * kSubmit. AddNewAchievement appends more identities to the queue. While isRunning is true, Update
 * takes the head of the queue, reports and saves it, fills the name and icon from the global
 * tables, and restarts both alpha tweens. The next entry is held back until the background tween
 * reaches a factor of exactly 1.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Common {
    public class AchievementTips : MonoBehaviour {
        public UISprite m_IconSprite;
        public UILabel m_NameLabel;
        public UILabel m_TextLabel;
        public TweenAlpha m_BackgroundTweenAlpha;
        public TweenAlpha m_FlashTweenAlpha;
        protected bool m_bRunning;
        protected bool m_bTweenAlpha;
        protected List<int> m_AchievementList;

        /// <summary>
        /// The setter stores the value only while Globe.s_bShowAchievementTips is set; otherwise it
        /// forces false, so assigning true does nothing while tips are disabled.
        /// </summary>
        public bool isRunning {
            get { return m_bRunning; }
            set {
                if (Globe.s_bShowAchievementTips) {
                    m_bRunning = value;
                }
                else {
                    m_bRunning = false;
                }
            }
        }

        private void Start() {
            m_bRunning = false;
            m_bTweenAlpha = false;
            m_AchievementList = new List<int>();
            // A kDisplay entry is queued for display. A kSubmit entry moves to kPublishing only if
            // ReportAchievement returns true, so a failed report leaves it in kSubmit and it is
            // retried the next time Start runs.
            List<int> achievementKeys = new List<int>(PlayerData.instance.achievementData.Keys);
            for (int i = 0; i < achievementKeys.Count; ++i) {
                if (PlayerData.instance.achievementData[achievementKeys[i]].state == Globe.AchievementState.kDisplay) {
                    m_AchievementList.Add(achievementKeys[i]);
                }
                else if (PlayerData.instance.achievementData[achievementKeys[i]].state == Globe.AchievementState.kSubmit) {
                    if (PlatformInterface.ReportAchievement(PlayerData.instance.achievementData[achievementKeys[i]].code)) {
                        PlayerData.instance.achievementData[achievementKeys[i]].state = Globe.AchievementState.kPublishing;
                    }
                }
            }
            // The congratulation text is the same for every popup, so it is set once here.
            m_TextLabel.text = Globe.g_GlobeInformation[(int)Globe.GlobeInformation.AchievementCongratulations][0];
        }

        private void Update() {
            if (isRunning == false)return;

            // m_bTweenAlpha is true while a popup is fading in, and a new entry is taken only when
            // it is false.
            if (m_bTweenAlpha == false) {
                if (m_AchievementList.Count == 0) return;

                int nIdentity = m_AchievementList[0];
                // The state is set to kSubmit before reporting, so a failed report is still saved
                // as kSubmit and Start retries it later.
                PlayerData.instance.achievementData[nIdentity].state = Globe.AchievementState.kSubmit;
                if (PlatformInterface.ReportAchievement(PlayerData.instance.achievementData[nIdentity].code)) {
                    PlayerData.instance.achievementData[nIdentity].state = Globe.AchievementState.kPublishing;
                }
                PlayerData.instance.SaveData();
                m_AchievementList.RemoveAt(0);
                // Searches each type group of Globe.g_Achievements for the identity and stops at
                // the first group that contains it. If no group holds it, the labels keep the
                // previous popup's name and icon.
                List<int> typeList = new List<int>(Globe.g_Achievements.Keys);
                for (int i = 0; i < typeList.Count; ++i) {
                    bool bFound = false;
                    Dictionary<int, Globe.AchievementInfo> dicAchievements = Globe.g_Achievements[typeList[i]];
                    List<int> identityList = new List<int>(dicAchievements.Keys);
                    for (int j = 0; j < identityList.Count; ++j) {
                        if (identityList[j] == nIdentity) {
                            m_NameLabel.text = Globe.s_AchievementInformation[identityList[j]][0];
                            m_IconSprite.spriteName = "" + dicAchievements[identityList[j]].icon;
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound) break;
                }

                // Setting tweenFactor back to 0 restarts both fades from the start, even if they
                // finished on an earlier popup.
                m_BackgroundTweenAlpha.tweenFactor = 0.0f;
                m_BackgroundTweenAlpha.PlayForward();

                m_FlashTweenAlpha.tweenFactor = 0.0f;
                m_FlashTweenAlpha.PlayForward();

                m_bTweenAlpha = true;
            }
            // This check also runs on the frame the tweens start. Once the background reaches 1,
            // the next queued entry is taken on the following Update.
            if (m_BackgroundTweenAlpha.tweenFactor == 1.0f) {
                m_bTweenAlpha = false;
            }
        }

        /// <summary>
        /// Start must have run first, because the queue list is created there.
        /// </summary>
        public void AddNewAchievement(int nIdentity) {
            m_AchievementList.Add(nIdentity);
        }
    }
}

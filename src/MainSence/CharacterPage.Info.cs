namespace MainSence
{
    using UnityEngine;

    public partial class CharacterPage
    {
        /// <summary>
        /// Shows the selected hero: name and lock message (character information 0 and 3), level,
        /// experience toward the next level (slot 16 of the level's row, walked through slot 12),
        /// attack (slot 3), defence (hit points, slot 2), kills, the unlock price (slot 17 of the
        /// base row), and Play or Unlock. Nothing is shown while no hero is selected (-1).
        /// </summary>
        protected void RefreshInfo()
        {
            if (this.m_nSelectCharacter < 0)
            {
                return;
            }
            PlayerData.HunterData hunterData = PlayerData.instance.hunterData[this.m_nSelectCharacter];
            int[] baseAttribute = Common.Globe.g_AvatarAttributes[hunterData.identity];
            int[] avatarAttribute = baseAttribute;
            for (int i = 0; i < hunterData.level; i++)
            {
                if (avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kNextLevel] == 0)
                {
                    break;
                }
                avatarAttribute = Common.Globe.g_AvatarAttributes[avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kNextLevel]];
            }
            string[] information = Common.Globe.g_CharacterInformation[hunterData.identity];
            bool bLocked = hunterData.block == 1;
            this.m_CharacterName.text = information[Common.Globe.CharacterInformation.kName];
            this.m_CharacterLockMsg.text = bLocked ? information[Common.Globe.CharacterInformation.kLock] : string.Empty;
            this.m_PayCharacterCoins.text = string.Empty + baseAttribute[SnakeSence.PlayerAvatar.Parameter.kLevelGold];
            this.m_PayCharacterCoins.alpha = bLocked ? 1f : 0f;
            SetState(this.m_AttState, avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kAttack]);
            SetState(this.m_DefState, avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kHitPoints]);
            SetState(this.m_KillsState, System.Math.Min(hunterData.killed, kMaxKillsCount));
            if (avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kNextLevel] != 0)
            {
                // Level sprites are named by number, as on the upgrade page: level 0 is 165.
                int nNextExp = avatarAttribute[SnakeSence.PlayerAvatar.Parameter.kLevelExp];
                this.m_CharacterLevel.alpha = 1f;
                this.m_CharacterLevel.spriteName = string.Empty + (164 + hunterData.level + 1);
                this.m_MaxLevel.alpha = 0f;
                this.m_CharacterExp.fillAmount = System.Math.Min(1f, 1f * hunterData.exp / nNextExp);
                this.m_GetCoinsLabel.text = string.Empty + (nNextExp - hunterData.exp);
                this.m_ExpBoxSprite.SetActive(!bLocked);
            }
            else
            {
                this.m_CharacterLevel.alpha = 0f;
                this.m_MaxLevel.alpha = 1f;
                this.m_CharacterExp.fillAmount = 1f;
                this.m_ExpBoxSprite.SetActive(false);
            }
            this.ActiveCharacter(!bLocked);
        }

        protected static void SetState(GameObject state, int nValue)
        {
            state.GetComponentInChildren<UILabel>().text = string.Empty + nValue;
        }
    }
}

/*
 * Holds one run's score, kill, combo and coin counters and the party buff state, and turns them
 * into the final attack, defense, attack-interval and speed values other code reads. The
 * constructor snapshots persistent totals from PlayerData, and Init then copies paid buffs and
 * their percentage effects. UpdateCharacters recounts colour runs along the player avatar chain
 * and feeds ReCalculation, which Tick, ActiveItemAttackInterval and SetBaseSpeed also call. Tick
 * also drives the periodic heal and clears combo and dropped coins once the coin display is
 * hidden. DoKillEnemy pays coins and experience into PlayerData as each enemy dies.
 */
using UnityEngine;

namespace SnakeSence
{
    public class SenceData
    {
        /// <summary>
        /// Cap on final speed; with the paid speed buff, ReCalculation pins speed to exactly this
        /// value.
        /// </summary>
        protected const float kMaxSpeed = 4f;
        /// <summary>
        /// Cap on the coins one ordinary kill can pay, however long the combo.
        /// </summary>
        protected const int kMaxComboMultiple = 5;
        /// <summary>
        /// Passed to OnCure with each periodic heal.
        /// </summary>
        protected const int kCureHpColor = 16;

        /// <summary>
        /// Single-bit flags OR-ed into m_nBuffColor, so several colours can be active at once; e.g.
        /// red and blue together give 5.
        /// </summary>
        public struct BuffColor {
            public const int kRed = 1 << 0;
            public const int kYellow = 1 << 1;
            public const int kBlue = 1 << 2;
            public const int kGreen = 1 << 3;
        }
        /// <summary>
        /// Coin count from PlayerData at construction or at the last ResetStageData.
        /// </summary>
        protected int m_nBaseCoins = 0;
        protected int m_nTopScore = 0;
        protected int m_nTotalScore = 0;
        protected int m_nTotalKills = 0;
        protected int m_nKillArray = 0;
        protected int m_nKillGuards = 0;
        protected int m_nMaxCombo = 0;
        /// <summary>
        /// Kills since the coin display was last hidden; Tick resets it together with m_nDropCoins.
        /// </summary>
        protected int m_nComboKill = 0;
        protected int m_nDropCoins = 0;
        
        protected int m_nBuffColor = 0;
        /// <summary>
        /// Four buff levels indexed by the BonusSystem buff constants, rebuilt on each
        /// UpdateCharacters.
        /// </summary>
        protected int[] m_BuffLevel;
        protected bool[] m_bActiveBuff;
        /// <summary>
        /// Per-buff effect as a fraction, filled by Init from percentages.
        /// </summary>
        protected float[] m_fBuffEffect;

        protected bool m_bCure = false;
        /// <summary>
        /// Seconds until the next heal; counts down from m_fMaxCureTime while m_bCure is set.
        /// </summary>
        protected float m_fCureTime = 0f;
        protected float m_fMaxCureTime = 0f;
        /// <summary>
        /// Fraction of max HP healed per tick, fixed when curing starts.
        /// </summary>
        protected float m_fFinalCure = 0f;
        
        /// <summary>
        /// Set while an item overrides the attack interval; cleared by Tick when
        /// m_fItemAttackIntervalTime runs out, or by ResetStageData.
        /// </summary>
        protected bool m_bItemAttackInterval = false;
        protected float m_fItemAttackInterval = 0f;
        protected float m_fItemAttackIntervalTime = 0f;

        /// <summary>
        /// The m_fCharacters* values are buff bonuses; ReCalculation folds them into the m_fFinal*
        /// values returned by the properties.
        /// </summary>
        protected float m_fCharactersAttack = 0f;
        protected float m_fFinalAttack = 0f;
        protected float m_fCharactersDefense = 0f;
        protected float m_fFinalDefense = 0f;
        protected float m_fCharactersAttackInterval = 0f;
        protected float m_fFinalAttackInterval = 0f;
        /// <summary>
        /// Speed parts: the base comes from SetBaseSpeed and the increase from party size in
        /// UpdateCharacters, while m_fAdditionalSpeed stays 0 within this class.
        /// </summary>
        protected float m_fBaseSpeed = 0f;
        protected float m_fIncreaseSpeed = 0f;
        protected float m_fAdditionalSpeed = 0f;
        protected float m_fFinalSpeed = 0f;

        public int baseCoins{
            get { return m_nBaseCoins; }
        }
        public int topScore {
            set { m_nTopScore = value; }
            get { return m_nTopScore; }
        }
        public int totalScore {
            set { m_nTotalScore = value; }
            get { return m_nTotalScore; }
        }
        public int totalKills{
            get { return m_nTotalKills; }
        }
        public int killArray {
            set { m_nKillArray = value; }
            get { return m_nKillArray; }
        }
        public int killGuards {
            set { m_nKillGuards = value; }
            get { return m_nKillGuards; }
        }
        public int maxCombo{
            get { return m_nMaxCombo; }
        }
        public int comboKill{
            get { return m_nComboKill; }
        }
        public int dropCoins {
            set { m_nDropCoins = value; }
            get { return m_nDropCoins; }
        }

        public int buffColor{
            get { return m_nBuffColor; }
        }
        public int red{
            get { return m_BuffLevel[0]; }
        }
        public int yellow{
            get { return m_BuffLevel[1]; }
        }
        public int blue {
            get { return m_BuffLevel[2]; }
        }
        public int green{
            get { return m_BuffLevel[3]; }
        }
        
        public float attack{
            get { return m_fFinalAttack; }
        }
        public float defense{
            get { return m_fFinalDefense; }
        }

        public float attackInterval{
            get { return m_fFinalAttackInterval; }
        }

        public float speed { 
            get { return m_fFinalSpeed; } 
        }

        /// <summary>
        /// Reads PlayerData.instance directly, so it must exist before construction. Starts with a
        /// 5-second heal period, attack 2 (1 plus a bonus of 1 until UpdateCharacters recomputes
        /// it), defense and interval 1, and speed 0.
        /// </summary>
        public SenceData() {
            m_nBaseCoins = PlayerData.instance.coin;
            m_nTopScore = PlayerData.instance.topScore;
            m_nTotalScore = PlayerData.instance.missionData.totalScore;
            m_nTotalKills = PlayerData.instance.missionData.kills;

            m_nBuffColor = 0;
            m_BuffLevel = new int[4];
            m_bActiveBuff = new bool[BonusSystem.Number];
            m_fBuffEffect = new float[BonusSystem.Number];

            m_bCure = false;
            m_fMaxCureTime = 5f;
            m_fCureTime = m_fMaxCureTime;
            m_fFinalCure = 0f;

            m_bItemAttackInterval = false;
            m_fItemAttackInterval = 0;
            m_fItemAttackIntervalTime = 0f;

            m_fCharactersAttack = 1f;
            m_fFinalAttack = 1f + m_fCharactersAttack;
            m_fCharactersDefense = 0f;
            m_fFinalDefense = 1f - m_fCharactersDefense;
            m_fCharactersAttackInterval = 0f;
            m_fFinalAttackInterval = 1f - m_fCharactersAttackInterval;
            m_fBaseSpeed = 0f;
            m_fIncreaseSpeed = 0f;
            m_fAdditionalSpeed = 0f;
            m_fFinalSpeed = m_fBaseSpeed + m_fIncreaseSpeed + m_fAdditionalSpeed;
            if (m_fFinalSpeed > kMaxSpeed) m_fFinalSpeed = kMaxSpeed;
        }

        /// <summary>
        /// Call after construction. Copies paid buff flags and converts their effects from
        /// percentages to fractions (e.g. 20 becomes 0.2) for the first kPropItemNumber buffs. For
        /// the speed buff only the flag is copied. Does nothing without PlayerData.
        /// </summary>
        public void Init() {
            PlayerData playerData = PlayerData.instance;
            if (playerData != null) {
                for (int nBuff = 0; nBuff < BonusSystem.kPropItemNumber; ++nBuff) {
                    m_bActiveBuff[nBuff] = playerData.missionData.payBuff[nBuff];
                    m_fBuffEffect[nBuff] = playerData.missionData.buffEffect[nBuff] * 0.01f;
                }
                m_bActiveBuff[BonusSystem.kSpeed] = playerData.missionData.payBuff[BonusSystem.kSpeed];
            }
        }

        /// <summary>
        /// Call every frame with the elapsed seconds.
        /// </summary>
        public  void Tick(float fTime) {
            if (m_bCure) {
                m_fCureTime -= fTime;
                // When the timer runs out, every avatar in the player chain heals m_fFinalCure of
                // its own max HP, e.g. 0.1 × 200 = 20. The timer then restarts from the full
                // period rather than carrying the overshoot.
                if (m_fCureTime <= 0) {
                    Avatar player = MainSence.instance.clientShell.player;
                    for ( ; player; player = player.next) {
                        float fCure = m_fFinalCure * player.maxHp;
                        player.OnCure(fCure, kCureHpColor);
                    }
                    m_fCureTime = m_fMaxCureTime;
                }
            }

            if (m_bItemAttackInterval) {
                m_fItemAttackIntervalTime -= fTime;
                // Once the item runs out, ReCalculation restores the buff-based attack and
                // interval.
                if (m_fItemAttackIntervalTime <= 0f) {
                    m_bItemAttackInterval = false;
                    ReCalculation();
                }
            }

            // Combo and dropped coins reset only after the coin display has been hidden, and not
            // at all if there is no such display.
            if (MainSence.instance.snakeCanvas.m_DropCoins != null && !MainSence.instance.snakeCanvas.m_DropCoins.isShow) {
                m_nComboKill = 0;
                m_nDropCoins = 0;
            }
        }

        /// <summary>
        /// Starts a new stage: re-reads coins and clears per-stage counters and any item effect.
        /// Totals, max combo and buffs carry over. The final values are not recomputed here; they
        /// change at the next ReCalculation.
        /// </summary>
        public void ResetStageData() {
            m_nBaseCoins = PlayerData.instance.coin;

            m_nKillArray = 0;
            m_nKillGuards = 0;
            m_nComboKill = 0;
            m_nDropCoins = 0;

            m_bItemAttackInterval = false;
        }

        /// <summary>
        /// Rebuilds buff levels from the player chain, lets paid buffs override them, then
        /// recomputes the bonuses and final stats.
        /// </summary>
        public void UpdateCharacters() {
            for (int i = 0; i < m_BuffLevel.Length; ++i) m_BuffLevel[i] = 0;
            m_nBuffColor = 0;

            // For each avatar, counts how many directly following avatars share its colour; the
            // highest count per colour becomes that buff's level. E.g. colours red, red, red, blue
            // give counts 2, 1, 0, 0, so red is level 2 and blue, with no same-coloured follower,
            // stays 0.
            for (Avatar player = MainSence.instance.clientShell.player; player != null; player = player.next) {
                Avatar avatar = player.next;
                int nBuffCount = 0;
                while (avatar != null) {
                    if (player.buffColor == avatar.buffColor) {
                        ++nBuffCount;
                        avatar = avatar.next;
                    }
                    else {
                        break;
                    }
                }

                if (nBuffCount != 0) {
                    if (player.buffColor == HpView.Color.kRed) {
                        m_nBuffColor |= BuffColor.kRed;
                        if (m_BuffLevel[BonusSystem.kAttack] < nBuffCount) {
                            m_BuffLevel[BonusSystem.kAttack] = nBuffCount;
                        }
                    }
                    else if (player.buffColor == HpView.Color.kYellow) {
                        m_nBuffColor |= BuffColor.kYellow;
                        if (m_BuffLevel[BonusSystem.kAttackInterval] < nBuffCount) {
                            m_BuffLevel[BonusSystem.kAttackInterval] = nBuffCount;
                        }
                    }
                    else if (player.buffColor == HpView.Color.kBlue) {
                        m_nBuffColor |= BuffColor.kBlue;
                        if (m_BuffLevel[BonusSystem.kDefense] < nBuffCount) {
                            m_BuffLevel[BonusSystem.kDefense] = nBuffCount;
                        }
                    }
                    else if (player.buffColor == HpView.Color.kGreen) {
                        m_nBuffColor |= BuffColor.kGreen;
                        if (m_BuffLevel[BonusSystem.kCure] < nBuffCount) {
                            m_BuffLevel[BonusSystem.kCure] = nBuffCount;
                        }
                    }
                }

                // Every avatar refreshes its buff visuals, whether or not it started a run.
                player.UpdateBuffObjects();
            }

            // Paid buffs set the level to BonusSystem.kMaxBuffLevel and set the colour flag
            // regardless of the chain.
            if (m_bActiveBuff[BonusSystem.kAttack]) {
                m_nBuffColor |= BuffColor.kRed;
                m_BuffLevel[BonusSystem.kAttack] = BonusSystem.kMaxBuffLevel;
            }
            if (m_bActiveBuff[BonusSystem.kDefense]) {
                m_nBuffColor |= BuffColor.kBlue;
                m_BuffLevel[BonusSystem.kDefense] = BonusSystem.kMaxBuffLevel;
            }
            if (m_bActiveBuff[BonusSystem.kAttackInterval]) {
                m_nBuffColor |= BuffColor.kYellow;
                m_BuffLevel[BonusSystem.kAttackInterval] = BonusSystem.kMaxBuffLevel;
            }
            
            // Healing starts when a green buff appears and stops when the level drops to 0 without
            // the paid buff. While it stays on, the heal fraction and timer are left as they were.
            if (m_bActiveBuff[BonusSystem.kCure]) {
                m_nBuffColor |= BuffColor.kGreen;
                m_BuffLevel[BonusSystem.kCure] = BonusSystem.kMaxBuffLevel;
                if (!m_bCure)  {
                    m_bCure = true;
                    m_fCureTime = m_fMaxCureTime;
                    m_fFinalCure = m_BuffLevel[BonusSystem.kCure] * m_fBuffEffect[BonusSystem.kCure];
                }
            }
            else if (m_BuffLevel[BonusSystem.kCure] == 0) {
                m_bCure = false;
            }
            else if (!m_bCure) {
                m_bCure = true;
                m_fCureTime = m_fMaxCureTime;
                m_fFinalCure = m_BuffLevel[BonusSystem.kCure] * m_fBuffEffect[BonusSystem.kCure];
            }

            m_fCharactersAttack = m_BuffLevel[BonusSystem.kAttack] * m_fBuffEffect[BonusSystem.kAttack];
            m_fCharactersDefense = m_BuffLevel[BonusSystem.kDefense] * m_fBuffEffect[BonusSystem.kDefense];
            m_fCharactersAttackInterval = m_BuffLevel[BonusSystem.kAttackInterval] * m_fBuffEffect[BonusSystem.kAttackInterval];
            // Each avatar beyond the first adds 0.15 speed, e.g. 5 avatars give 0.6; the total is
            // capped in ReCalculation.
            m_fIncreaseSpeed = 0.15f * (MainSence.instance.clientShell.playerCount - 1);
            ReCalculation();
        }

        /// <summary>
        /// Item effect lasting fTime seconds: the interval becomes 1 minus fEffect in place of the
        /// buff value, and attack drops by 0.5. Calling again restarts the timer and replaces the
        /// effect.
        /// </summary>
        public void ActiveItemAttackInterval(float fTime, float fEffect) {
            m_bItemAttackInterval = true;
            m_fItemAttackInterval = fEffect;
            m_fItemAttackIntervalTime = fTime;
            ReCalculation();
        }

        /// <summary>
        /// Updates kill, score and combo counters, pays coins and experience straight into
        /// PlayerData, then checks combo, kill and coin achievements.
        /// </summary>
        public void DoKillEnemy(Avatar enemy) {
            ++m_nKillGuards;
            // Score grows by the enemy's max HP, truncated to int.
            m_nTotalScore += (int)enemy.maxHp;
            ++m_nTotalKills;

            ++m_nComboKill;
            if (m_nComboKill > m_nMaxCombo) m_nMaxCombo = m_nComboKill;
            int nCoins = 0;
            int nExp = 0;
            // Bosses pay by stage number, independent of combo.
            if (enemy.type == Avatar.Type.kBoss) {
                int currentStage = MainSence.instance.clientShell.currentStage;
                nCoins = currentStage * Common.Globe.kBossGold;
                nExp = currentStage * Common.Globe.kBossExp;
            }
            else {
                // Ordinary kills pay 1 coin plus one per ten combo kills, capped at 5: combo 9
                // pays 1, combo 10 pays 2, combo 45 pays 5.
                nCoins = (int)(m_nComboKill * 0.1f) + 1;
                if (nCoins > kMaxComboMultiple) nCoins = kMaxComboMultiple;
                nExp = Common.Globe.kEnemyExp;
            }

            m_nDropCoins += nCoins;

            PlayerData.instance.missionData.totalExp += nExp;
            PlayerData.instance.coin += nCoins;
            PlayerData.instance.CheckAchievement(Common.Globe.AchievementType.kCombo, m_nComboKill, MainSence.instance.AddAchievementTips, false);
            PlayerData.instance.CheckAchievement(Common.Globe.AchievementType.kKills, m_nTotalKills, MainSence.instance.AddAchievementTips, false);
            PlayerData.instance.CheckAchievement(Common.Globe.AchievementType.kCoins, m_nDropCoins, MainSence.instance.AddAchievementTips, false);
        }

        /// <summary>
        /// Indexes the array directly; m_bActiveBuff has BonusSystem.Number entries and m_BuffLevel
        /// four, so nBuff must be in range.
        /// </summary>
        public bool IsActiveBuff(int nBuff) {
            return m_bActiveBuff[nBuff];
        }

        /// <summary>
        /// Sets the base speed, then recomputes every final value.
        /// </summary>
        public void SetBaseSpeed(float value) {
            m_fBaseSpeed = value;
            m_fFinalSpeed = m_fBaseSpeed + m_fIncreaseSpeed + m_fAdditionalSpeed;
            if (m_fFinalSpeed > kMaxSpeed) m_fFinalSpeed = kMaxSpeed;
            ReCalculation();
        }

        public int GetBuffLevel(int nBuff) {
            return m_BuffLevel[nBuff];
        }

        /// <summary>
        /// Derives the final values from the bonuses: defense is 1 minus its bonus; attack is 1
        /// plus its bonus, less 0.5 while the item is active; interval is 1 minus the item effect
        /// or the buff bonus. E.g. an attack bonus of 0.4 gives 1.4, or 0.9 under the item. Speed
        /// is pinned to 4 with the paid speed buff, otherwise it is the capped sum of its three
        /// parts.
        /// </summary>
        protected void ReCalculation() {
            m_fFinalDefense = 1f - m_fCharactersDefense;
            if (m_bItemAttackInterval) {
                m_fFinalAttack = 1f + m_fCharactersAttack - 0.5f;
                m_fFinalAttackInterval = 1f - m_fItemAttackInterval;
            }
            else {
                m_fFinalAttack = 1f + m_fCharactersAttack;
                m_fFinalAttackInterval = 1f - m_fCharactersAttackInterval;
            }
            if (m_bActiveBuff[BonusSystem.kSpeed]) {
                m_fFinalSpeed = kMaxSpeed;
            }
            else {
                m_fFinalSpeed = m_fBaseSpeed + m_fIncreaseSpeed + m_fAdditionalSpeed;
                if (m_fFinalSpeed > kMaxSpeed) m_fFinalSpeed = kMaxSpeed;
            }

        }
    }
}

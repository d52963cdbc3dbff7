/*
 * Runs the drop-item layer of a match by rolling weighted random drops, pooling item prefabs,
 * detecting when the player's leader touches one, and applying its effect, sound and visual. At
 * Start, SetPropsData turns the item table rows for the player's item levels into rates, cooldowns
 * and strengths. SearchTarget then waits for the scene, client shell and player before setting
 * m_Ready. From then on, LateUpdate runs pickup, effect timers, magnet pull, cooldowns and chest
 * payout in that order each frame. Items and effects live in pools of parallel lists whose entries
 * are reused once their timers run out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ItemSystem
{
    public class GameItem : ItemBase
    {
        //屬性
        [HeaderAttribute("Item State")]
        public float m_ItemRadius = 0.1f;       // 道具半徑

        // 路徑
        protected const string kItemPath = "Z-Prefabs/Effect/item";
        /// <summary>
        /// Prefab paths get the integer value of an ItemType or EffectType appended, so kIceEffect
        /// (7) loads Z-Prefabs/Effect/effect7 and kCoinSmall (9) loads Z-Prefabs/Effect/item9.
        /// </summary>
        protected const string kEffectPath = "Z-Prefabs/Effect/effect";

        // 容量
        protected const int kMaxProcessChest = 1;
        /// <summary>
        /// Lifetime in seconds that every spawned item gets; it only counts down when m_AutoActive
        /// is set.
        /// </summary>
        protected const float kMaxActiveTime = 10.0f;
        /// <summary>
        /// Once an item's remaining time drops to this many seconds it starts fading, reaching
        /// alpha 0 as the time reaches 0.
        /// </summary>
        protected const float kEnabledAlphaTime = 3;

        //音量
        protected const int kSilver = 5;
        /// <summary>
        /// kSilver is the length of the coin-sound cycle in CreateEffect, and kGold is the id below
        /// which PlaySound pads the sound name with a zero.
        /// </summary>
        protected const int kGold = 10;

        // 狀態
        public bool m_AutoActive = false;      // 是否自動啟動??
        /// <summary>
        /// m_EffectList[i] and _DropItemEffect[i], like m_ItemList[i] and _DropItemType[i],
        /// describe the same pooled object, so both lists of a pair are only added to and cleared
        /// together; entries are never removed one by one, and an entry whose time is at or below
        /// zero is free for reuse.
        /// </summary>
        protected List<Transform> m_EffectList = new List<Transform>();     // 效果清單
        protected List<Transform> m_ItemList = new List<Transform>();       // 道具清單

        /// <summary>
        /// Indexed by ItemType: m_CDLists holds the seconds left before that type may drop again
        /// and m_CDProps the cooldown to restart it with.
        /// </summary>
        private float[] m_CDLists = null;   // 冷卻清單
        private float[] m_CDProps = null;   // 屬性冷卻時間

        private Transform m_Leader = null;
        /// <summary>
        /// Sum of all m_DropItemRate entries and the exclusive upper bound for the roll in
        /// CreateItem.
        /// </summary>
        private int m_TotalRate = new int();    // 道具掉落機率總和
        /// <summary>
        /// One slot per item type plus a final slot whose pick means no drop.
        /// </summary>
        private int[] m_DropItemRate = null;   // 道具掉落機率
        /// <summary>
        /// Set by SearchTarget once scene references are cached; LateUpdate does nothing while it
        /// is false.
        /// </summary>
        private bool m_Ready = false;             // 是否準備好
        /// <summary>
        /// Seconds of magnet pull left; -1 or any value at or below zero means the magnet is off.
        /// </summary>
        private float m_AbsorbTime = -1;

        /// <summary>
        /// Per-pickup strengths read from the item table in SetPropsData; the cure amount is a
        /// fraction of max HP and the freeze time is in seconds.
        /// </summary>
        private float m_fCureRange = new int();         // 治療加總量
        private int m_fCureNumbers = new int();         // 治療人數
        private int m_fExpValues = new int();           // 經驗值
        private float m_fIceBoomCoolingTime = new int();  // IceBoom冷卻時間
        private int m_fIceBoomNumbers = new int();      // IceBoom可冰凍人數

        //金幣數量設定
        protected int m_nCoinSound = ItemSoundParameter.kCoinBig;
        /// <summary>
        /// m_nMaxNumGold and m_nMaxNumSilver are the coins one chest grants, m_nNumGold and
        /// m_nNumSilver the coins still waiting for ProcessChest to spawn, and m_nGold and
        /// m_nSilver the value of one big or small coin.
        /// </summary>
        protected int m_nMaxNumGold;
        protected int m_nMaxNumSilver;
        protected int m_nNumGold;
        protected int m_nNumSilver;
        protected int m_nGold;
        protected int m_nSilver;
        protected float m_fBombRadius;          // 爆炸道具半徑
        protected float m_fAbsorbTotalTime;     // 吸收初始化時間
        protected float m_fAbsorbRadius;        // 吸收半徑
        protected float m_fAbsorbSpeed;         // 吸收速度
        protected float m_fShellCoolingTime;    // 無敵道具冷卻時間
        protected float m_fAttackSpeed;         // 攻擊速度
        /// <summary>
        /// Duration in seconds and speed factor passed to ActiveItemAttackInterval on an
        /// attack-speed pickup.
        /// </summary>
        protected float m_fAttackSpeedTime;

        protected SnakeSence.SenceData m_SenceData = null;     // 場景資料


        // 參考
        protected SnakeSence.MainSence m_MainSence = null;     // 場景
        protected SnakeSence.IClientShell m_ClientShell = null;// 客戶端
        protected SnakeSence.Avatar m_PlayerAvatar = null;     // 玩家
        /// <summary>
        /// Animator on the first child of the light effect attached to the leader; it is replayed
        /// on coin pickups while the magnet runs and hidden when the magnet ends.
        /// </summary>
        private Animator m_CoinEffect = null;             // 吸收磁鐵特效

        /// <summary>
        /// Pooled effects may be parented to the leader, outside this object's hierarchy, so every
        /// pooled item and effect is destroyed explicitly before the lists are dropped. One-shot
        /// effects from CreateEffect are in no list and are not touched here.
        /// </summary>
        void OnDestroy()//銷毀
        {
            //銷毀道具
            for (int i = 0; i < m_EffectList.Count; ++i)//遍歷特效清單
            {
                if (m_EffectList[i] != null)
                {
                    Destroy(m_EffectList[i].gameObject);
                }
            }
            m_EffectList.Clear();
            m_EffectList = null;
            //銷毀道具
            for (int i = 0; i < m_ItemList.Count; ++i)//遍歷道具清單
            {
                if (m_ItemList[i] != null)
                {
                    Destroy(m_ItemList[i].gameObject);
                }
            }
            m_ItemList.Clear();
            m_ItemList = null;
            _DropItemEffect.Clear();
            _DropItemEffect = null;
            _DropItemType.Clear();
            _DropItemType = null;
        }

        // Use this for initialization
        void Start()//初始化
        {
            // 設置屬性資料
            SetPropsData();

            // 搜尋目標
            StartCoroutine(SearchTarget());
        }

        /// <summary>
        /// Every table lookup uses row type * TotalStat + level + 1, so each item type owns a block
        /// of TotalStat rows and the player's level for that type picks the row within it. Column 0
        /// is read as the drop rate and column 7 as the cooldown, while columns 2 and 4 hold the
        /// per-type values read below.
        /// </summary>
        void SetPropsData()//設置屬性資料
        {
            // 掉落機率
            m_DropItemRate = new int[CommonRescource.Context.ItemNumber + 1];
            // The last slot starts at 100 and loses every type's rate, leaving the remainder; for
            // example, rates summing to 60 leave 40.
            m_DropItemRate[m_DropItemRate.Length - 1] = 100;
            for (int i = 0; i < m_DropItemRate.Length - 1; ++i)
            {
                int lvl = PlayerData.instance.itemData[i].level + 1;
                m_DropItemRate[i] = Common.Globe.g_ItemData[i * CommonRescource.Context.TotalStat + lvl][0];
                m_DropItemRate[m_DropItemRate.Length - 1] -= m_DropItemRate[i];
            }
            // The kCoinBig slot's table rate is replaced by an integer half of the remainder, and
            // the no-drop slot keeps the other half, so 40 gives 20 and 20, and an odd 41 also
            // gives 20 and 20, one point short of the remainder in m_TotalRate.
            m_DropItemRate[(int)ItemType.kCoinBig] = m_DropItemRate[m_DropItemRate.Length - 1] / 2;    // 一般金幣
            m_DropItemRate[m_DropItemRate.Length - 1] = m_DropItemRate[m_DropItemRate.Length - 1] / 2;    // 小金幣
            m_TotalRate = 0;
            for (int i = 0; i < m_DropItemRate.Length; ++i)
            {
                m_TotalRate += m_DropItemRate[i];
            }

            // 冷卻時間, 冷卻屬性, 數量
            PlayerData playerData = PlayerData.instance;
            // Cooldowns all start at zero, so every type can drop right away.
            m_CDLists = new float[CommonRescource.Context.ItemNumber];
            m_CDProps = new float[CommonRescource.Context.ItemNumber];
            for (int i = 0; i < m_CDProps.Length; i++)
            {
                // Table cooldowns are in milliseconds, so 2500 becomes 2.5 seconds.
                m_CDProps[i] = Common.Globe.g_ItemData[i * CommonRescource.Context.TotalStat + playerData.itemData[i].level + 1][7] / 1000f;
                m_CDLists[i] = 0.0f;
            }

            // 寶箱
            int index = 0;
            // The blocks below step index through types 0 to 6 in ItemType order, so chest, HP,
            // exp, absorb, bomb, freeze and big coin each read their own row.
            int[] stat = Common.Globe.g_ItemData[index * CommonRescource.Context.TotalStat + playerData.itemData[index].level + 1];
            m_nMaxNumGold = stat[2];
            m_nMaxNumSilver = stat[4];
            index += 1;

            // 回血道具
            stat = Common.Globe.g_ItemData[index * CommonRescource.Context.TotalStat + playerData.itemData[index].level + 1];
            m_fCureRange = 0.01f * stat[2];
            m_fCureNumbers = stat[4];
            index += 1;

            // 經驗道具
            stat = Common.Globe.g_ItemData[index * CommonRescource.Context.TotalStat + playerData.itemData[index].level + 1];
            m_fExpValues = stat[2];
            // Column 4 goes into the global Common.Globe.kEnemyExp rather than into a field of
            // this class.
            Common.Globe.kEnemyExp = stat[4];
            index += 1;

            // 磁鐵道具
            stat = Common.Globe.g_ItemData[index * CommonRescource.Context.TotalStat + playerData.itemData[index].level + 1];
            m_fAbsorbTotalTime = 5.0f;  // 磁鐵效果時間
            m_fAbsorbSpeed = 6.0f;      // 吸收速度 (a second; 0.1 a frame at 60 fps)
            // 0.6 units per table point, so a value of 2 gives a pull square of half-width 1.2.
            m_fAbsorbRadius = 0.6f * stat[2];
            index += 1;

            // 炸彈道具
            stat = Common.Globe.g_ItemData[index * CommonRescource.Context.TotalStat + playerData.itemData[index].level + 1];
            // Same scaling as the magnet: a value of 3 gives a blast square of half-width 1.8.
            m_fBombRadius = 0.6f * stat[2];
            index += 1;

            // 冰凍道具
            stat = Common.Globe.g_ItemData[index * CommonRescource.Context.TotalStat + playerData.itemData[index].level + 1];
            // Milliseconds as well, so 4500 freezes for 4.5 seconds.
            m_fIceBoomCoolingTime = stat[2] / 1000f;
            m_fIceBoomNumbers = stat[4];
            index += 1;

            // 金幣
            stat = Common.Globe.g_ItemData[index * CommonRescource.Context.TotalStat + playerData.itemData[index].level + 1];
            // Coin value per pickup: column 2 for a big coin, column 4 for a small one.
            m_nGold = stat[2];
            m_nSilver = stat[4];

            // 無敵時間
            stat = Common.Globe.g_ItemData[(int)ItemType.kShell * CommonRescource.Context.TotalStat + playerData.itemData[(int)ItemType.kShell].level + 1];
            // Column 2 is in milliseconds, so 3000 gives 3 seconds; CreateEffect also uses this
            // duration for every pooled effect it shows.
            m_fShellCoolingTime = 0.001f * stat[2];

            // 攻擊速度
            stat = Common.Globe.g_ItemData[(int)ItemType.kAttackSpeed * CommonRescource.Context.TotalStat + playerData.itemData[(int)ItemType.kAttackSpeed].level + 1];
            // Duration in milliseconds converted to seconds, and column 4 as hundredths, so 150
            // gives a factor of 1.5.
            m_fAttackSpeedTime = 0.001f * stat[2];
            m_fAttackSpeed = 0.01f * stat[4];
        }

        /// <summary>
        /// Polls once a frame until the scene, its client shell and the player avatar all exist,
        /// then caches them. If every reference already exists, it runs through to m_Ready = true
        /// without yielding.
        /// </summary>
        IEnumerator SearchTarget()//搜尋對象
        {
            while (SnakeSence.MainSence.instance == null)
            {
                // Yielding 0 resumes the loop on the next frame.
                yield return 0;
            }
            while (SnakeSence.MainSence.instance.clientShell == null)
            {
                yield return 0;
            }
            while (SnakeSence.MainSence.instance.clientShell.player == null)
            {
                yield return 0;
            }

            m_MainSence = SnakeSence.MainSence.instance;
            m_SenceData = m_MainSence.senceData;
            m_ClientShell = m_MainSence.clientShell;
            m_PlayerAvatar = m_MainSence.clientShell.player;
            m_Leader = m_PlayerAvatar.gameObject.transform;

            // 特別特效
            UnityEngine.Object obj = Common.RezManager.instance.LoadResource(kEffectPath + (int)ItemBase.EffectType.kLightEffect, typeof(GameObject));
            // The light effect follows the leader at its local origin, and the Animator that
            // CreateEffect and UpdatePosition drive is taken from its first child.
            if (obj != null)
            {
                GameObject go = Instantiate(obj) as GameObject;
                go.transform.parent = m_Leader.transform;
                go.transform.localPosition = Vector3.zero;
                m_CoinEffect = go.transform.GetChild(0).GetComponent<Animator>();
            }

            // Set last, so LateUpdate never runs with references half cached.
            m_Ready = true;
        }

        /// <summary>
        /// Called from LateUpdate when the match ends. Clearing m_Ready first keeps LateUpdate from
        /// calling it again on later frames. Pooled objects are destroyed, both list pairs and all
        /// cooldowns are cleared, and SearchTarget is restarted to cache references again before
        /// updates resume.
        /// </summary>
        protected override void Reset()
        {
            m_Ready = false;
            m_AbsorbTime = -1;

            //銷毀道具
            for (int i = 0; i < m_EffectList.Count; ++i)
            {
                if (m_EffectList[i] != null)
                {
                    Destroy(m_EffectList[i].gameObject);
                }
            }
            m_EffectList.Clear();
            _DropItemEffect.Clear();

            //銷毀道具
            for (int i = 0; i < m_ItemList.Count; ++i)
            {
                Destroy(m_ItemList[i].gameObject);
            }
            m_ItemList.Clear();
            _DropItemType.Clear();

            for (int i = 0; i < m_CDLists.Length; ++i)
            {
                m_CDLists[i] = 0;
            }

            //Begain seaching for other target.
            StartCoroutine(SearchTarget());
        }


        /// <summary>
        /// Runs after every Update of the frame, so positions moved there are already final for the
        /// pickup test. ProcessChest runs last and can reuse slots that UpdateItem freed this
        /// frame.
        /// </summary>
        void LateUpdate()
        {
            if (m_Ready)
            {
                // Any other state neither updates nor resets, so all timers stop while it lasts.
                if (m_ClientShell.state == SnakeSence.IClientShell.State.GameVictory ||
                    m_ClientShell.state == SnakeSence.IClientShell.State.GameOver)
                {
                    Reset();
                }
                else if (m_ClientShell.state == SnakeSence.IClientShell.State.Running ||
                    m_ClientShell.state == SnakeSence.IClientShell.State.PickUp)
                {
                    UpdateItem();
                    UpdateEffect();
                    UpdatePosition();
                    UpdateItemCD();
                    ProcessChest();
                }
            }
        }

        /// <summary>
        /// A picked item is hidden, moved to m_DesertPosition and given activeTime -1, which frees
        /// its slot for CheckItem. CreateEffect runs before PropsData, so an item's visuals are
        /// chosen from the magnet state before its own result is applied.
        /// </summary>
        private void UpdateItem()//更新道具
        {
            float fDisX = 0;
            float fDisY = 0;
            for (int i = 0; i < m_ItemList.Count; ++i)//遍歷道具清單
            {
                // Free slots, whether picked up or expired, are skipped.
                if (_DropItemType[i].activeTime <= 0) continue;

                fDisX = Mathf.Abs(m_ItemList[i].position.x - m_Leader.position.x);
                fDisY = Mathf.Abs(m_ItemList[i].position.z - m_Leader.position.z);
                if (fDisX <= m_ItemRadius && fDisY <= m_ItemRadius)
                {
                    m_ItemList[i].gameObject.SetActive(false);
                    m_ItemList[i].position = m_DesertPosition;
                    _DropItemType[i].activeTime = -1;               // 啟動時間

                    CreateEffect(_DropItemType[i].type);   // 若在玩家(index0)身邊則觸發效果
                    PropsData(m_ItemList[i], _DropItemType[i].type);
                }

                // Without m_AutoActive, items keep their full time and never expire or fade.
                if (m_AutoActive)   // 自動啟動
                {
                    _DropItemType[i].activeTime -= Time.deltaTime;   //啟動時間開始減減
                    if (_DropItemType[i].activeTime <= 0)
                    {
                        m_ItemList[i].gameObject.SetActive(false);
                    }

                    // Alpha
                    if (_DropItemType[i].alphaEnabled)
                    {
                        // Alpha equals the remaining time over kEnabledAlphaTime; for example, 1.5
                        // seconds left gives 0.5.
                        _DropItemType[i].alpha = 1.0f - (kEnabledAlphaTime - _DropItemType[i].activeTime) / kEnabledAlphaTime;
                        SpriteRenderer[] r = m_ItemList[i].gameObject.GetComponentsInChildren<SpriteRenderer>();
                        for (int j = 0; j < r.Length; ++j)
                        {
                            Color color = r[j].color;
                            color.a = _DropItemType[i].alpha;
                            r[j].color = color;
                        }
                    }
                    // The flag is raised after the alpha step, so fading starts on the frame after
                    // the time first reaches kEnabledAlphaTime.
                    if (_DropItemType[i].alphaEnabled == false && _DropItemType[i].activeTime <= kEnabledAlphaTime)
                    {
                        _DropItemType[i].alphaEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// At expiry an effect is hidden and reparented from the leader back to this object, and
        /// its entry then counts as free for CheckEffect.
        /// </summary>
        private void UpdateEffect()//更新效果
        {
            for (int i = 0; i < m_EffectList.Count; ++i)//遍歷效果清單
            {
                if (_DropItemEffect[i].m_ActiveTime <= 0) continue;

                _DropItemEffect[i].m_ActiveTime -= Time.deltaTime;
                if (_DropItemEffect[i].m_ActiveTime <= 0)
                {
                    if (m_EffectList[i] != null)
                    {
                        m_EffectList[i].gameObject.SetActive(false);
                        // Reparenting keeps a hidden effect from following the leader around.
                        m_EffectList[i].transform.parent = transform;
                    }
                }
            }
        }

        /// <summary>
        /// Magnet pull. Active items inside the square of half-width m_fAbsorbRadius move
        /// m_fAbsorbSpeed units per second of game time, whatever the frame rate.
        /// </summary>
        private void UpdatePosition()//更新位置
        {
            // Every frame without a running magnet hides the light effect; the -1 set by Reset
            // also lands here.
            if (m_AbsorbTime <= 0)
            {
                m_CoinEffect.gameObject.SetActive(false);
                return;
            }
            m_AbsorbTime -= Time.deltaTime;

            for (int i = 0; i < m_ItemList.Count; ++i)//遍歷道具清單
            {
                // Only visible items move, since picked-up and expired ones are inactive; every
                // item type is pulled, not just coins.
                if (m_ItemList[i].gameObject.activeSelf)
                {
                    if (m_ItemList[i].position.x > m_Leader.position.x - m_fAbsorbRadius &&
                        m_ItemList[i].position.x < m_Leader.position.x + m_fAbsorbRadius &&
                        m_ItemList[i].position.z < m_Leader.position.z + m_fAbsorbRadius &&
                        m_ItemList[i].position.z > m_Leader.position.z - m_fAbsorbRadius)
                    {
                        m_ItemList[i].position = Vector3.MoveTowards(m_ItemList[i].position, m_Leader.position, m_fAbsorbSpeed * Time.deltaTime);
                    }
                }
            }
        }

        /// <summary>
        /// Timers may go slightly below zero; only a value above zero blocks a drop.
        /// </summary>
        private void UpdateItemCD()             //更新道具冷卻時間(delay一段時間才可以再拿)
        {
            for (int i = 0; i < m_CDLists.Length; ++i)
            {
                if (m_CDLists[i] > 0)
                {
                    m_CDLists[i] -= Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Weighted pick: the cumulative sums are compared with rand drawn from [0, m_TotalRate).
        /// Slots at zero or below are skipped. Each slot takes as many draws as its rate.
        /// </summary>
        protected override void CreateItem(Vector3 _pos)//創造道具(Title中觸發掉落)
        {
            // With rates [10, 0, 30, 20] and a total of 60, a roll of 25 passes slot 0 (sum 10),
            // skips slot 1 and stops at slot 2 (sum 40).
            int rand = UnityEngine.Random.Range(0, m_TotalRate);
            int itemType = 0;
            int rateCount = 0;
            for (int i = 0; i < m_DropItemRate.Length; ++i)
            {
                if (m_DropItemRate[i] <= 0) continue;

                rateCount += m_DropItemRate[i];
                if (rand < rateCount)
                {
                    itemType = i;
                    break;
                }
            }

            // 無掉落時間
            if (itemType == m_DropItemRate.Length - 1) return;

            // 檢查CD
            if (m_CDLists[itemType] > 0) return;

            // 設置CD
            m_CDLists[itemType] = m_CDProps[itemType];

            // The cooldown was started on the rolled slot, so a kCoinBig roll starts the kCoinBig
            // cooldown even when the coin flip below spawns a small coin.
            if (itemType != (int)ItemType.kCoinBig)
            {
                InstantiateItem((ItemType)itemType, _pos);
            }
            else
            {
                //隨機掉落大金幣或小金幣
                InstantiateItem(UnityEngine.Random.Range(0, 2) == 0 ? ItemType.kCoinBig : ItemType.kCoinSmall, _pos);
            }
        }

        /// <summary>
        /// Picks up to two visuals per type. shellEffect is a pooled effect attached to the leader
        /// for m_fShellCoolingTime seconds. effect is a one-shot instance left at the leader's
        /// position and tracked nowhere. LastAtAll means none for either, and types with no case,
        /// such as kEnergy, get neither.
        /// </summary>
        protected override void CreateEffect(ItemType _type)//創造效果
        {
            // 拿道具效果
            EffectType shellEffect = EffectType.LastAtAll;
            EffectType effect = EffectType.LastAtAll;
            switch (_type)
            {
                case ItemBase.ItemType.kHp:                 // 恢復血量
                    shellEffect = EffectType.kHpEffect;
                    effect = EffectType.kHpParticle;
                    PlaySound(ItemSoundParameter.kHp);
                    break;
                case ItemBase.ItemType.kCoinBig:                // 吸收           
                case ItemBase.ItemType.kCoinSmall:                // 吸收
                    // While the magnet runs, a coin pickup restarts the light animation on the
                    // leader from its first frame instead of creating a coin effect.
                    if (m_AbsorbTime > 0)
                    {
                        m_CoinEffect.gameObject.SetActive(true);
                        m_CoinEffect.Play("Light", 0, 0);
                    }
                    else
                    {
                        effect = EffectType.kCoinEffect;
                    }
                    PlaySound(m_nCoinSound);
                    // Starting at 76, the sound id cycles 76, 78, 80, 77, 79 and back to 76: the
                    // inner increment is overwritten by the outer assignment, which keeps the
                    // result between 76 and 80.
                    m_nCoinSound = ItemSoundParameter.kCoinBig + (m_nCoinSound += 1) % kSilver;

                    break;
                // Energy pickups play no sound.
                case ItemBase.ItemType.kGold:               //　恢復能量
                    effect = EffectType.kGoldEffect;
                    break;
                case ItemBase.ItemType.kShell:               // 短暫無敵
                    shellEffect = EffectType.kShell;
                    PlaySound(ItemSoundParameter.kShell);
                    break;
                case ItemBase.ItemType.kBoom:                // 吸收炸彈
                    effect = EffectType.kBoomEffect;
                    PlaySound(ItemSoundParameter.kBoom);
                    break;
                case ItemBase.ItemType.kIceBoom:              // 冰凍(又名)炸彈
                    shellEffect = EffectType.kIceEffect;
                    PlaySound(ItemSoundParameter.kIceBoom);
                    break;
                case ItemBase.ItemType.kChest:                // 寶箱
                    PlaySound(ItemSoundParameter.kChest);
                    break;
                case ItemBase.ItemType.kAbsorb:               // 吸收道具
                    PlaySound(ItemSoundParameter.kAbsorb);
                    break;
                case ItemBase.ItemType.kExp:                  // 經驗值
                    PlaySound(ItemSoundParameter.kExp);
                    break;
                case ItemBase.ItemType.kAttackSpeed:          // 攻擊速度
                    effect = EffectType.kGoldEffect;
                    PlaySound(ItemSoundParameter.kAttackSpeed);
                    break;
                default:
                    break;
            };

            // 第一種特效…？
            if (shellEffect != EffectType.LastAtAll)
            {
                GameObject obj = null;
                DropItemEffect item;
                // Reuses an idle pooled effect of the same type if one exists and restarts its
                // timer; otherwise a new one is loaded and pooled.
                int index = CheckEffect(shellEffect);   // 第幾個可用特效
                if (index != -1)
                {
                    obj = m_EffectList[index].gameObject;
                    item = _DropItemEffect[index];
                    item.m_ActiveTime = m_fShellCoolingTime;
                }
                else
                {
                    UnityEngine.Object resObj = Common.RezManager.instance.LoadResource(kEffectPath + (int)shellEffect, typeof(GameObject));
                    // If the prefab fails to load, obj stays null and nothing is shown or pooled.
                    if (resObj != null)
                    {
                        obj = Instantiate(resObj) as GameObject;
                        m_EffectList.Add(obj.transform);
                        item = new DropItemEffect();
                        item.m_EffectType = shellEffect;
                        item.m_ActiveTime = m_fShellCoolingTime;
                        _DropItemEffect.Add(item);
                    }
                }

                if (obj != null)
                {
                    obj.SetActive(true);
                    obj.transform.parent = m_Leader.transform;
                    //用於直接影響粒子效果
                    obj.transform.position = m_Leader.transform.position;
                    //for 2D plane
                    obj.transform.localRotation = Quaternion.Euler(m_EffectVet);
                }
            }

            // 第2種特效…？
            if (effect != EffectType.LastAtAll && m_AbsorbTime <= 0)
            {
                // While the magnet runs, no one-shot effect is created for any type, not only for
                // coins.
                UnityEngine.Object resObj = Common.RezManager.instance.LoadResource(kEffectPath + (int)effect, typeof(GameObject));
                if (resObj != null)
                {
                    GameObject obj = Instantiate(resObj) as GameObject;
                    obj.SetActive(true);
                    obj.transform.position = m_Leader.transform.position;//for 2D plane
                }
            }
        }


        //道具資料
        private void PropsData(Transform item, ItemType _type)//道具資料
        {
            // Applies the gameplay result of a pickup using the strengths from SetPropsData;
            // UpdateItem calls it right after CreateEffect.
            PlayerData playerData = PlayerData.instance;
            int count = 0;
            switch (_type)
            {
                case ItemType.kChest:   // 寶箱
                    // Chests do not pay out here; they queue coins that ProcessChest spawns one
                    // per frame.
                    m_nNumGold += m_nMaxNumGold;
                    m_nNumSilver += m_nMaxNumSilver;
                    break;
                case ItemType.kHp:      //回血共有幾人
                    {
                        SnakeSence.Avatar pAvatar = m_ClientShell.player;
                        // Heals along the player's linked chain, up to m_fCureNumbers members.
                        // m_fCureRange is a fraction of max HP, for example table value 30 gives
                        // 0.30.
                        while (pAvatar != null && count < m_fCureNumbers)
                        {
                            pAvatar.OnCure(pAvatar.maxHp * m_fCureRange, -1);
                            pAvatar = pAvatar.next;
                            count++;
                        }
                    }
                    break;
                case ItemType.kExp:     // 獲得經驗值
                    {
                        // 增加當前角色經驗值
                        playerData.hunterData[playerData.m_SelectIndex].exp += m_fExpValues;
                        m_MainSence.snakeCanvas.ShowExp(m_ClientShell.player.transform.position, m_fExpValues);
                    }
                    break;
                case ItemType.kCoinBig:  // 大金
                    {
                        // The coin value is added to the saved total and reported to the scene.
                        playerData.coin += m_nGold;
                        m_MainSence.PickupCoin(m_nGold);
                    }
                    break;
                case ItemType.kCoinSmall:  // 小金
                    {
                        playerData.coin += m_nSilver;
                        m_MainSence.PickupCoin(m_nSilver);
                    }
                    break;
                case ItemType.kGold:    // 恢復能量
                    {

                    }
                    break;
                case ItemType.kShell:   // 無敵道具
                    // Both the immunity and its tip last m_fShellCoolingTime seconds.
                    m_PlayerAvatar.ActiveImmuneDamage(m_fShellCoolingTime);
                    m_MainSence.snakeCanvas.ShowShieldTips(m_fShellCoolingTime);
                    break;

                // 會波及到隊友
                case ItemType.kBoom:    // 吸收炸彈
                    {
                        // The blast is a square of half-width m_fBombRadius on X and Z around the
                        // leader. Every non-boss guard inside gets hp 0, and their number is
                        // passed to the bomb achievement check.
                        int killNumber = 0;
                        for (int i = 0; i < m_ClientShell.guardAvatars.Count; ++i)
                        {
                            if (m_ClientShell.guardAvatars[i].type == SnakeSence.Avatar.Type.kBoss) continue;  // 若是大魔王 則略過

                            // 若是非大魔王
                            if (m_ClientShell.guardAvatars[i].transform.position.x > m_Leader.position.x - m_fBombRadius &&
                                m_ClientShell.guardAvatars[i].transform.position.x < m_Leader.position.x + m_fBombRadius &&
                                m_ClientShell.guardAvatars[i].transform.position.z < m_Leader.position.z + m_fBombRadius &&
                                m_ClientShell.guardAvatars[i].transform.position.z > m_Leader.position.z - m_fBombRadius)
                            {
                                killNumber += 1;
                                m_ClientShell.guardAvatars[i].hp = 0;
                            }
                        }

                        playerData.CheckAchievement(Common.Globe.AchievementType.kBomb, killNumber, m_MainSence.AddAchievementTips, false);

                        // 生成一個炸彈粒子
                        GameObject circle = Instantiate(SnakeSence.Context.s_ItemCirclePrefab[0]) as GameObject;
                        if (circle != null)
                        {
                            // The circle is scaled to the blast width; for example, a radius of
                            // 1.2 gives a diameter of 2.4.
                            float diameter = 2 * m_fBombRadius;
                            circle.transform.parent = m_MainSence.m_EffectObjects;
                            circle.transform.position = m_Leader.transform.position;
                            circle.transform.localScale = new Vector3(diameter, diameter, diameter);
                        }

                        // 生成一個炸彈特效
                        GameObject terrain = Instantiate(SnakeSence.Context.s_TerrainEffectPrefab[0]) as GameObject;
                        if (terrain != null)
                        {
                            terrain.transform.parent = m_MainSence.space.transform;
                            terrain.transform.position = m_Leader.transform.position;
                        }

                        // 地震!!
                        m_MainSence.PlayShakeCamera(new Vector3(0.2f, 0, 0), 18, 0.3f);
                    }
                    break;
                case ItemType.kAbsorb:
                    // 吸收道具 開啟吸收時間
                    m_AbsorbTime = m_fAbsorbTotalTime;
                    // The magnet lasts m_fAbsorbTotalTime seconds here and in ActiveMagnet, which
                    // receives the full width of the pull square, twice the half-width.
                    m_MainSence.snakeCanvas.ShowMagnetTips(m_fAbsorbTotalTime);

                    // 開啟自己的吸收道具效果
                    m_ClientShell.player.ActiveMagnet(m_fAbsorbTotalTime, 2 * m_fAbsorbRadius);
                    break;
                case ItemType.kIceBoom:     // 冰凍道具(拿到的時候，在一定範圍內的怪物會cd5秒不動)
                                            // 可冰凍的人數
                    count = 0;
                    // Guards are taken in list order with no position test, up to
                    // m_fIceBoomNumbers; with 5 guards and a limit of 3, indices 0 to 2 are frozen
                    // for m_fIceBoomCoolingTime seconds.
                    for (int i = 0; i < m_ClientShell.guardAvatars.Count; ++i)
                    {
                        if (i < m_fIceBoomNumbers)
                        {
                            // 冰凍debuff 冷卻時間
                            m_ClientShell.guardAvatars[i].StartupDebuff(SnakeSence.Context.Debuff.Frozen, m_fIceBoomCoolingTime);
                            // 被冰凍的人數
                            count += 1;
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                case ItemType.kAttackSpeed:      // 攻擊速度道具
                    // 攻擊速度時間, 攻擊速度
                    m_SenceData.ActiveItemAttackInterval(m_fAttackSpeedTime, m_fAttackSpeed);
                    m_MainSence.snakeCanvas.ShowAttackSpeedTips(m_fAttackSpeedTime);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the first free slot holding the same type, or -1. Only same-type slots qualify
        /// because each slot's GameObject was instantiated from that type's prefab.
        /// </summary>
        protected override int CheckItem(ItemType _type)//檢查道具
        {
            for (int i = 0; i < _DropItemType.Count; ++i)
            {
                if (_DropItemType[i].type == _type)
                {
                    if (_DropItemType[i].activeTime <= 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search for pooled effects: the first entry of the given type whose timer has run
        /// out, or -1.
        /// </summary>
        protected override int CheckEffect(EffectType _type)//檢查效果
        {
            for (int i = 0; i < _DropItemEffect.Count; ++i)
            {
                if (_DropItemEffect[i].m_EffectType == _type &&
                    _DropItemEffect[i].m_ActiveTime <= 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds a two-digit sound name from the id: 6 becomes s06, while 10 and 76 become s10 and
        /// s76.
        /// </summary>
        protected void PlaySound(int soundIndex)
        {
            if (soundIndex < kGold)
            {
                SoundManager.Instance.PlaySound("s0" + soundIndex);
            }
            else
            {
                SoundManager.Instance.PlaySound("s" + soundIndex);
            }
        }

        /// <summary>
        /// Spawns an item at _pos, either by reusing a free pooled slot of that type or by loading
        /// a new prefab added to both lists at once to keep their indices paired. Every spawn
        /// resets the entry to the full kMaxActiveTime, unfaded, and sets all sprite alphas back to
        /// 1 so a reused item that had faded shows fully again. No drop cooldown is checked, so
        /// ProcessChest spawns ignore m_CDLists.
        /// </summary>
        protected void InstantiateItem(ItemType _type, Vector3 _pos)
        {
            DropItemType item = null;
            GameObject obj = null;
            int index = CheckItem(_type);
            if (index == -1)    // 若找不到 則生成
            {
                item = new DropItemType();
                _DropItemType.Add(item);
                UnityEngine.Object resObj = Common.RezManager.instance.LoadResource(kItemPath + (int)_type, typeof(GameObject));
                obj = Instantiate(resObj) as GameObject;
                m_ItemList.Add(obj.transform);
            }
            else
            {
                item = _DropItemType[index];
                obj = m_ItemList[index].gameObject;
            }

            //設置屬性
            item.type = _type;
            item.activeTime = kMaxActiveTime;
            item.alphaEnabled = false;
            item.alpha = 1.0f;

            //設置場景
            obj.SetActive(true);
            obj.transform.parent = this.transform;
            obj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));   // 圖片角度??
            obj.transform.position = _pos;

            //set alpha
            SpriteRenderer[] rs = obj.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < rs.Length; ++i)
            {
                Color color = rs[i].color;
                color.a = item.alpha;
                rs[i].color = color;
            }
        }

        //寶箱
        protected void ProcessChest()//掉落寶箱獲得銀幣
        {
            //ChestCount 一次最多開1個箱子出來
            int chestCount = kMaxProcessChest;
            // At most kMaxProcessChest (1) coin spawns per frame, gold before silver, so a chest
            // worth 3 gold and 2 silver takes five frames: three big coins, then two small ones.
            // Coins land at random points within 6 units of the world origin on X and Z, not near
            // the leader.
            int _num;
            if (m_nNumGold != 0)
            {
                _num = m_nNumGold > chestCount ? chestCount : m_nNumGold;
                for (int i = 0; i < _num; ++i)//掉落寶箱出
                {
                    InstantiateItem(ItemType.kCoinBig,
                        new Vector3(UnityEngine.Random.Range(-6f, 6f), 0, UnityEngine.Random.Range(-6f, 6f)));
                }
                m_nNumGold -= _num;
                chestCount -= _num;
            }
            // Silver waits until no gold is queued, because any gold spawned this frame has
            // already used up chestCount.
            if (chestCount != 0 && m_nNumSilver != 0)
            {
                _num = m_nNumSilver > chestCount ? chestCount : m_nNumSilver;
                for (int i = 0; i < _num; ++i)
                {
                    InstantiateItem(ItemType.kCoinSmall,
                        new Vector3(UnityEngine.Random.Range(-6f, 6f), 0f, UnityEngine.Random.Range(-6f, 6f)));
                }
                m_nNumSilver -= _num;
            }
        }

        /// <summary>
        /// Counts items currently visible in the scene; picked-up and expired pooled items are
        /// inactive and not counted.
        /// </summary>
        public int itemCount//道具數量
        {
            get
            {
                int count = 0;
                for (int i = 0; i < m_ItemList.Count; ++i)
                {
                    if (m_ItemList[i].gameObject.activeSelf)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Queues one chest's worth of coins and starts the magnet on the leader, as a chest pickup
        /// and a magnet pickup would together.
        /// </summary>
        private void CreateMissionRewardMsg()//創造獎勵訊息(暫存)
        {
            m_nNumGold += m_nMaxNumGold;
            m_nNumSilver += m_nMaxNumSilver;
            m_AbsorbTime = kMaxActiveTime;
            m_MainSence.snakeCanvas.ShowMagnetTips(m_fAbsorbTotalTime);
            m_ClientShell.player.ActiveMagnet(m_fAbsorbTotalTime, 2 * m_fAbsorbRadius);
        }
    }

}

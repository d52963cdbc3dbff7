/*
 * Runs the hunt game mode. Initial reads the saved stage and roster. Load turns the checkpoint and
 * monster tables into scaled stage parameters and spawn pools. Tick drives a state machine from
 * Reset through Running and PickUp to victory or game over. While running, a refresh timer starts
 * the CreateGuardTeam coroutine, which builds a leader guard with optional followers over several
 * frames and parks it in m_StandbyGuard until Tick moves it into the active guard list; the
 * m_bCreateGuard flag keeps at most one such build in flight. Each guard removed from that list
 * counts toward the clearance target through ProcessDropEvent, which also rolls for a coin item or
 * a recruitable lone character.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SnakeSence
{
    // 大猎杀模式
    public class HuntClient : IClientShell
    {
        /// <summary>
        /// Creates the spawn pools and per-monster counters empty. LoadStageData fills them, and
        /// Terminate sets them to null, so no spawn or death handling may run after Terminate.
        /// </summary>
        public HuntClient()
        : base()
        {
            m_bCreateGuard   = false;
            m_BossGuards     = new List<int>();
            m_AppearGuards   = new List<int>();
            m_EntourageGuards= new List<int>();
            m_GuardAppearCount = new Dictionary<int, int>();
            m_MonsterInfo    = new Dictionary<int, MonsterInfo>();
        }
        
        // 初始化
        public override void Initial()
        {
            base.Initial();
            
            m_DifficultyModes   = DifficultyModes.Normal;
            
            // The stage number comes from the saved mission progress. The key starts equal to it
            // so that LoadStageData first looks for an exact checkpoint row.
            m_nCurrentStage     = PlayerData.instance.missionData.missionNums;
            m_nCurrentStageKey  = m_nCurrentStage;
            
            // 准备可领取列表
            List<PlayerData.HunterData> hunters = PlayerData.instance.hunterData;
            for ( int i = 0; i < hunters.Count; i++ )
            {
                // Hunters whose block equals 1 are still locked, so they are left out of the list
                // of characters for the next run.
                if ( hunters[i].block == 1 ) continue;
                
                m_PlayerCharacters.Add( hunters[i].identity );
            }
            
            for ( int i = 0; i < PlayerData.instance.missionData.characterList.Count; i ++ )
            {
                // m_CharacterStore is seeded with the saved team. In the Reset state its count
                // becomes m_nPlayerCharacters, which ProcessDropEvent uses to cap recruits.
                this.m_CharacterStore.Add( PlayerData.instance.missionData.characterList[ i ] );
            }
            
            // Started on MainSence so that the one-second delay in ShowBillboard runs alongside
            // the rest of the game without holding up Initial.
            MainSence.instance.StartCoroutine( ShowBillboard() );
        }
        
        public override void Terminate()
        {
            base.Terminate();
            
            // After this, EnemyDeath, LoadStageData and CreateGuardTeam would dereference null
            // collections, so they must not be called.
            m_BossGuards        = null;
            m_AppearGuards      = null;
            m_EntourageGuards   = null;
            m_GuardAppearCount  = null;
            m_MonsterInfo       = null;
        }
        
        public override void Tick( float fTime )
        {
            // base.Tick runs before the state switch on every frame, whatever the state.
            base.Tick ( fTime );
            
            switch ( m_State )
            {
            // Reset does the one-time stage setup and then moves to Wait. Wait has no case in this
            // switch, so this class does no per-frame mode work in that state.
            case State.Reset:
                m_State            = State.Wait;
                m_OperateDirection = Common.Globe.Direction.Forward;

                // The team size is fixed here from the stored roster before CreatePlayerTeam
                // builds it. Lone characters recruited later do not change this count.
                m_nPlayerCharacters = this.m_CharacterStore.Count;
                
                // ResetStageData must run before the team is built so that the spawn timer and the
                // guard budget use the values LoadStageData produced.
                ResetStageData();
                CreatePlayerTeam();
                
                MainSence.instance.DoCloseMask(); // 重置时关闭黑色遮罩
                
                GameObject obj_Canvas = GameObject.Find( "Canvas" );
                // GameObject.Find returns null when there is no object named Canvas, so this line
                // expects one in the scene. DontRequireReceiver lets the message go unhandled
                // without an error.
                obj_Canvas.GetComponent<SenceSystem.SnakeSenceControl>().SendMessage( "Msg_UIReset", SendMessageOptions.DontRequireReceiver );
                
                break;
            case State.Running:
                
                // A dead player ends the frame before guards are ticked, so kills in this frame
                // cannot also trigger victory.
                m_PlayerAvatar.Tick( fTime );
                if ( m_PlayerAvatar.isDie )
                {
                    m_State = State.ToGameOver;
                    break;
                }
                
                // The index only advances when the guard survives, because RemoveAt shifts the
                // next guard into slot i.
                for ( int i = 0; i < m_GuardAvatars.Count; )
                {
                    m_GuardAvatars[i].Tick( fTime );
                    if ( m_GuardAvatars[i].isDie )
                    {
                        // ProcessDropEvent is what increments killArray, so each guard removed
                        // from this list adds exactly one toward the clearance target.
                        ProcessDropEvent( m_GuardAvatars[i].transform.position );
                        
                        GameObject.Destroy( m_GuardAvatars[i].gameObject );
                        m_GuardAvatars.RemoveAt( i );
                    }
                    else
                    {
                        i++;
                    }
                }
                
                // 条件判定
                if ( MainSence.instance.senceData.killArray >= m_nClearanceArray )
                {
                    // The stage is cleared once killArray reaches m_nClearanceArray from
                    // LoadStageData. With a Canvas present, the stage goes to PickUp and the UI
                    // takes over; without one, victory is processed directly.
                    GameObject obj = GameObject.Find( "Canvas" );
                    if ( obj != null  )
                    {
                        m_State = IClientShell.State.PickUp;
                        
                        obj.SendMessage( "LaunchPickUp", SendMessageOptions.DontRequireReceiver );
                        
                        GameObject obj_Effect = GameObject.Find( "EffectPool" );
                        // The mission reward is requested from the EffectPool item system in the
                        // same frame that the pickup UI starts.
                        obj_Effect.GetComponent<ItemSystem.GameItem>().SendMessage( "CreateMissionRewardMsg", SendMessageOptions.DontRequireReceiver );
                    }
                    else
                    {
                        DoGameVictory();
                    }
                }
                else
                {
                    // Lone characters stay in this list while their kAlone flag is set. Once the
                    // flag is cleared they are dropped from the list, but they are not destroyed
                    // here.
                    for ( int i = 0; i < m_AloneAvatars.Count; )
                    {
                        m_AloneAvatars[i].Tick( fTime );
                        if ( ( m_AloneAvatars[i].flags & Avatar.Flag.kAlone ) != 0 )
                        {
                            i++;
                        }
                        else
                        {
                            m_AloneAvatars.RemoveAt( i );
                        }
                    }
                    
                    // 条件符合 生产敌人
                    if ( MainSence.instance.senceData.killArray + m_GuardAvatars.Count < m_nClearanceArray )
                    {
                        // Spawning needs two things: kills plus live guards must still fall short
                        // of the target, and the field must be under m_nMaxSenceArray. Example: a
                        // target of 30 with 26 kills and 4 alive gives 30, so no new guard is
                        // started.
                        if ( m_GuardAvatars.Count < m_nMaxSenceArray )
                        {
                            // While m_bCreateGuard is set, a CreateGuardTeam coroutine is running.
                            // Its guard is added only once it publishes m_StandbyGuard. If the
                            // coroutine gives up it clears the flag itself, which lets the timer
                            // below run again.
                            if ( m_bCreateGuard )
                            {
                                if ( m_StandbyGuard != null )
                                {
                                    m_GuardAvatars.Add( m_StandbyGuard );
                                    
                                    m_bCreateGuard = false;
                                    m_StandbyGuard = null;
                                }
                            }
                            else
                            {
                                m_fGuardRefresh -= fTime;
                                if ( m_fGuardRefresh <= 0 )
                                {
                                    m_bCreateGuard = true;
                                
                                    // Fewer guards on the field gives a shorter interval. Example:
                                    // base 5 s, step 0.5 s, cap 6 and 2 alive give 5 - 4 * 0.5 = 3
                                    // s. The result is clamped to m_fMinRefreshTime.
                                    m_fGuardRefresh = m_fBaseRefreshTime - ( m_nMaxSenceArray - m_GuardAvatars.Count ) * m_fDecRefreshTime;
                                    if ( m_fGuardRefresh < m_fMinRefreshTime ) 
                                        m_fGuardRefresh = m_fMinRefreshTime;
                                    
                                    // The coroutine runs on MainSence and finishes on a later
                                    // frame, which is why the flag was set first.
                                    MainSence.instance.StartCoroutine( CreateGuardTeam() );
                                }
                            }
                        }
                    }
                    
                    // game over 之前统计
                    MainSence.instance.senceData.Tick( fTime );
                    
                    // Input and direction are only processed while the stage is still undecided;
                    // the branch that reaches the target skips them for that frame.
                    UpdateMouseEvent();
                    UpdateDirection();
                }
                break;
            case State.PickUp:
                
                // PickUp ticks the player and lone characters and keeps input live, but it no
                // longer ticks guards or spawns new ones.
                m_PlayerAvatar.Tick( fTime );
                
                for ( int i = 0; i < m_AloneAvatars.Count; )
                {
                    m_AloneAvatars[i].Tick( fTime );
                    if ( ( m_AloneAvatars[i].flags & Avatar.Flag.kAlone ) != 0 )
                    {
                        i++;
                    }
                    else
                    {
                        m_AloneAvatars.RemoveAt( i );
                    }
                }
                
                UpdateMouseEvent();
                UpdateDirection();
                
                break;
            case State.ToGameOver:
                
                // If a guard build is in flight, game over waits until the coroutine either
                // publishes m_StandbyGuard or clears the flag, so that OnGameOver can still move
                // that guard into m_GuardAvatars.
                if ( m_bCreateGuard )
                {
                    if ( m_StandbyGuard != null )
                    {
                        OnGameOver();
                    }
                }
                else
                {
                    OnGameOver();
                }
                
                break;
            }
        }            
        
        // 怪物死亡
        public override void EnemyDeath( Avatar guard )
        {
            // Only monsters with a concurrency cap (column 24) have an entry. The decrement frees
            // a slot for the count == max filters in CreateGuardTeam.
            if ( m_MonsterInfo.ContainsKey( guard.identity ) )
            {
                m_MonsterInfo[guard.identity].count --;
            }
            
            // DoKillEnemy is called before the coin popup reads senceData.dropCoins for this
            // guard.
            MainSence.instance.senceData.DoKillEnemy( guard );
            MainSence.instance.snakeCanvas.m_DropCoins.Show( guard.transform.position, MainSence.instance.m_ComboTime, MainSence.instance.senceData.dropCoins );
            
            if ( SoundManager.Instance != null )
            {
                SoundManager.Instance.PlaySound( "s35");
            }
        }
        
        // 完成场景
        public override void DoGameVictory()
        {
            base.DoGameVictory();
            
            PlayerData data = PlayerData.instance;
            
            m_State = State.GameVictory;
            
            // The store is rebuilt by walking the next links from the player head, so characters
            // lost during the stage drop out of the next run's team. Each survivor is also healed
            // to full.
            m_CharacterStore.Clear();
            
            Avatar avatar = m_PlayerAvatar;
            while( avatar != null )
            {
                m_CharacterStore.Add( avatar.identity );
                avatar.hp = avatar.maxHp;
                
                avatar = avatar.next;
            }
            
            // With no debut character the stage is finished right away. Otherwise the character is
            // unlocked and the debut screen is shown, and OnGameVictory is not called from this
            // branch.
            if ( m_nDebutCharacter == 0 )
            {
                OnGameVictory();
            }
            else
            {
                // 解锁携带角色
                for( int i = 0; i < data.hunterData.Count; i ++ )
                {
                    // Only the first hunter entry with this identity is unlocked.
                    if( data.hunterData[i].identity == m_nDebutCharacter )
                    {
                        PlayerData.instance.hunterData[i].block = 0 ;
                        break;
                    }
                }
        
                // 添加存储的角色中不存在的
                bool isMissing = true;
                // The two membership checks keep the debut character from appearing twice in the
                // stored team or in the next-run list.
                for( int i = 0; i < m_CharacterStore.Count; i ++ )
                {
                    if( m_CharacterStore[i] == m_nDebutCharacter)
                    {
                        isMissing = false;
                        break;
                    }
                }
                if ( isMissing ) m_CharacterStore.Add( m_nDebutCharacter );
                
                // 添加下一局携带角色中不存在的
                isMissing = true;
                for( int i = 0; i < m_PlayerCharacters.Count; i ++ )
                {
                    if( m_PlayerCharacters[i] == m_nDebutCharacter)
                    {
                        isMissing = false;
                        break;
                    }
                }
                if ( isMissing ) m_PlayerCharacters.Add( m_nDebutCharacter );
                
                data.missionData.characterList.Add( m_nDebutCharacter ); // 记录自动添加的
                data.missionData.ReCalculate();
                
                data.CheckAchievement( Common.Globe.AchievementType.kHeroLock, m_nDebutCharacter, MainSence.instance.AddAchievementTips, true );
                
                // The debut screen receives both this stage's debut character and the next
                // upcoming one found by LoadStageData.
                MainSence.instance.m_DebutCanvas.Show( m_nDebutCharacter, m_nNextDebutCharacter );
            }
        }
        
        public override void OnGameVictory()
        {
            PlayerData data = PlayerData.instance;
            
            // Each mission flag gates its own achievement check for the stage that was just
            // cleared.
            if ( data.missionData.isSecurityTeam )
            {
                data.CheckAchievement( Common.Globe.AchievementType.kNoInjury, m_nCurrentStage, MainSence.instance.AddAchievementTips );
            }
            if ( data.missionData.isOneCharacter )
            {
                data.CheckAchievement( Common.Globe.AchievementType.kSeparateClearance, m_nCurrentStage, MainSence.instance.AddAchievementTips );
            }
            
            // maxMissionComplete only grows, so replaying an earlier stage leaves it unchanged. It
            // also keeps LoadStageData from picking a debut character on stages already cleared.
            if ( data.maxMissionComplete < m_nCurrentStage )
            {
                data.maxMissionComplete = m_nCurrentStage;
            }
            
            // The pre-increment stores the next stage number, so the kStage check below receives
            // that number. Example: clearing stage 5 saves missionNums 6 and checks kStage with 6.
            data.missionData.missionNums = ++m_nCurrentStage;
            
            data.CheckAchievement( Common.Globe.AchievementType.kStage, m_nCurrentStage, MainSence.instance.AddAchievementTips );
            
            // Settlement runs before Save so that the updated run totals are part of what gets
            // saved.
            OnSettlement();
            MainSence.instance.Save();
            
            MainSence.instance.DoOpenMask(); // 完成任务 出黑色遮罩 
        }
        
        public override void OnGameOver()
        {
            base.OnGameOver();
            
            m_State = State.GameOver;
            
            // Settlement runs before the avatars are torn down; it reads only PlayerData and
            // senceData.
            OnSettlement();
            
            if ( m_PlayerAvatar != null )
            {
                Avatar avatar = m_PlayerAvatar;
                // Reading avatar.next after Destroy works because Unity defers object destruction
                // until the end of the frame.
                while( avatar!= null)
                {
                    avatar.OnExitSpace();
                    
                    GameObject.Destroy( avatar.gameObject );
                    
                    avatar = avatar.next;
                }
                m_PlayerAvatar = null;
            }
            
            // A guard that the build coroutine finished but that Tick has not yet placed is moved
            // into the guard list here.
            if ( m_StandbyGuard != null )
            {
                m_GuardAvatars.Add( m_StandbyGuard );
                
                m_StandbyGuard = null;
            }
            
            MainSence.instance.m_LoserCanvas.Show();
        }
        
        protected override void Load()
        {
            // base.Load runs first. LoadStageData then uses m_nCurrentStage, which OnGameVictory
            // may have advanced since Initial.
            base.Load();
            
            LoadStageData();
        }
        
        protected void LoadStageData()
        {
            int[] stageData = null;
            // Rows are chosen in this order: an exact stage key wins; failing that, the key used
            // by the previous load is reused; failing that, the largest key in the table is used,
            // with the search starting from 1.
            if ( Context.g_CheckpointData.ContainsKey( m_nCurrentStage ) )
            {
                m_nCurrentStageKey = m_nCurrentStage;
                
                stageData = Context.g_CheckpointData[m_nCurrentStage];
            }
            else
            {
                // 没有的话 就遍历得到最大的关键字
                if ( Context.g_CheckpointData.ContainsKey( m_nCurrentStageKey ) )
                {
                    stageData = Context.g_CheckpointData[m_nCurrentStageKey];
                }
                else
                {
                    List<int> keys = new List<int>( Context.g_CheckpointData.Keys );
                    m_nCurrentStageKey = 1;
                    for ( int i = 0; i < keys.Count; i++ )
                    {
                        if ( m_nCurrentStageKey < keys[i] ) m_nCurrentStageKey = keys[i];
                    }
                    
                    stageData = Context.g_CheckpointData[m_nCurrentStageKey];
                }
            }
            
            // Stages past the chosen row scale linearly by nTimes. Example: row key 10 at stage 13
            // gives nTimes 3, so a base clearance of 20 with an increment of 5 gives 35.
            int nTimes = m_nCurrentStage - m_nCurrentStageKey;
            
            m_nClearanceArray       = stageData[Context.StageParameter.kBaseClearanceArray] + nTimes * stageData[Context.StageParameter.kIncClearanceArray];
            m_nMaxSenceGuards       = stageData[Context.StageParameter.kBaseMaxSenceGuards] + nTimes * stageData[Context.StageParameter.kIncMaxSenceGuards];
            // The per-stage cap on concurrent guards is clamped to the terrain chunk's
            // m_MaxGuards.
            if ( stageData[Context.StageParameter.kMaxSenceArray] > MainSence.instance.space.m_TerrainChunk.m_MaxGuards ) 
                m_nMaxSenceArray    = MainSence.instance.space.m_TerrainChunk.m_MaxGuards;
            else
                m_nMaxSenceArray    = stageData[Context.StageParameter.kMaxSenceArray];
            // Table times are in milliseconds and are turned into seconds by 0.001. The base
            // interval shrinks by kDecRefreshTime for each extra stage. Example: 5000 ms minus 3 *
            // 200 ms gives 4.4 s.
            m_fBaseRefreshTime      = 0.001f * ( stageData[Context.StageParameter.kBaseRefreshTime] - nTimes * stageData[Context.StageParameter.kDecRefreshTime] );
            m_fDecRefreshTime       = 0.001f * stageData[Context.StageParameter.kStageDecRefreshTime]; // 间隔减少量
            m_fMinRefreshTime       = 0.001f * stageData[Context.StageParameter.kMinRefreshTime];
            m_nMaxCharacters        = stageData[Context.StageParameter.kMaxCharacters];
            m_nMaxAloneCharacters   = stageData[Context.StageParameter.kAloneCharacter];
            m_nBaseCharacterRate    = stageData[Context.StageParameter.kBaseCharacterRate];
            m_nIncCharacterRate     = stageData[Context.StageParameter.kIncCharacterRate];
            // Guard hit points are the table value plus per-stage growth, scaled by 0.01.
            m_fGuardHP              = 0.01f * ( stageData[Context.StageParameter.kGuardHitPoint] + nTimes * stageData[Context.StageParameter.kIncGuardHitPoint] );
            
            // 从关卡中获取怪物列表
            m_BossGuards.Clear();
            m_AppearGuards.Clear();
            List<int> keysMonsters = new List<int>( Context.g_MonsterAttributes.Keys );
            for ( int i = 0; i < keysMonsters.Count; i++ )
            {
                int[] monsterData = Context.g_MonsterAttributes[ keysMonsters[i] ];
                // Column 14 is the first stage on which the monster appears (inclusive) and column
                // 15 the stage it stops (exclusive); a value of -1 leaves that bound open. Column
                // 22 must equal the current space.
                if ( monsterData[14] != -1 && m_nCurrentStage < monsterData[14] ) continue; // 出现时间
                if ( monsterData[15] != -1 && m_nCurrentStage >= monsterData[15] ) continue; // 结束时间
                if ( monsterData[22] != MainSence.instance.spaceIdentity ) continue; // 场景
                
                // Bosses go into a separate pool so that CreateGuardTeam can hold them back for
                // the final slots of the clearance target.
                if ( monsterData[GuardAvatar.Parameter.kType] == Avatar.Type.kBoss ) // boss
                {
                    m_BossGuards.Add( keysMonsters[i] );
                }
                else
                {
                    m_AppearGuards.Add( keysMonsters[i] );
                }
                
                // -23怪物出现总次数 -24同时最大数量
                if ( monsterData[23] != 0 && !m_GuardAppearCount.ContainsKey( keysMonsters[i] ) )
                {
                    // Entries are only added when the key is absent, and neither dictionary is
                    // cleared in this method, so counts left from an earlier load carry over.
                    m_GuardAppearCount.Add( keysMonsters[i], monsterData[23] );
                }
                if ( monsterData[24] != 0 && !m_MonsterInfo.ContainsKey( keysMonsters[i] ) )
                {
                    MonsterInfo info = new MonsterInfo();
                    info.max = monsterData[24];
                    m_MonsterInfo.Add( keysMonsters[i], info );
                }
            }
            // 过滤小怪跟随的
            m_EntourageGuards.Clear();
            // Followers are drawn only from ordinary monsters. Elite and leader types are skipped
            // here, and bosses were never in m_AppearGuards.
            for ( int i = 0; i < m_AppearGuards.Count; i++ )
            {
                int[] monsterData = Context.g_MonsterAttributes[ m_AppearGuards[i] ];
                if ( monsterData[GuardAvatar.Parameter.kType] == Avatar.Type.kElite || monsterData[GuardAvatar.Parameter.kType] == Avatar.Type.kLeader ) continue;
                
                m_EntourageGuards.Add( m_AppearGuards[i] );
            }
            
            // 获取 上一个和下一个 出新角色的位置
            int nNextDebutStage = int.MaxValue;
            m_nDebutCharacter       = 0;
            m_nNextDebutCharacter   = 0;
            // Debut characters are only looked for on stages beyond the best completed one, so
            // replays leave both debut fields at 0.
            if ( PlayerData.instance != null && m_nCurrentStage > PlayerData.instance.maxMissionComplete )
            {
                List<int> keysCharacters = new List<int>( Common.Globe.g_AvatarAttributes.Keys );
                for ( int i = 0; i < keysCharacters.Count; i++ )
                {
                    int[] characterData = Common.Globe.g_AvatarAttributes[ keysCharacters[i] ];
                    // Characters with kAppear 0 have no debut stage.
                    if ( characterData[PlayerAvatar.Parameter.kAppear] == 0 )continue;
                    
                    // 这里检查是否已解锁订阅
                    bool bUnsubscribed = false;
                    // A character is a candidate only if it has a hunter entry whose block is
                    // nonzero. A character with no entry keeps bUnsubscribed false and is skipped.
                    for( int j = 0; j < PlayerData.instance.hunterData.Count; j ++ )
                    {
                        if( keysCharacters[i] == PlayerData.instance.hunterData[j].identity )
                        {
                            bUnsubscribed
                                = PlayerData.instance.hunterData[j].block == 0 ? false : true;
                            break;
                        }
                    }
                    if ( bUnsubscribed )
                    {
                        if ( characterData[PlayerAvatar.Parameter.kAppear] == m_nCurrentStage )
                        {
                            // If several characters share this stage, the last one in key order
                            // wins.
                            m_nDebutCharacter = keysCharacters[i];
                        }
                        else
                        {
                            // nNextDebutStage keeps the smallest debut stage above the current one. For
                            // example, on stage 5 with candidates at 7 and 9, the next debut is
                            // the one at 7.
                            if ( characterData[PlayerAvatar.Parameter.kAppear] > m_nCurrentStage && characterData[PlayerAvatar.Parameter.kAppear] < nNextDebutStage )
                            {
                                m_nNextDebutCharacter = keysCharacters[i];
                                nNextDebutStage = characterData[PlayerAvatar.Parameter.kAppear];
                            }
                        }
                    }
                }
            }
        }
        
        protected void ResetStageData()
        {
            // The budgets are restored from the loaded stage values: lone recruits, total guards,
            // and the first spawn delay. The delay uses the same formula Tick applies after each
            // spawn.
            m_nAloneCharacters = m_nMaxAloneCharacters;
            m_nCountGuards = m_nMaxSenceGuards;
            m_fGuardRefresh = m_fBaseRefreshTime - ( m_nMaxSenceArray - m_GuardAvatars.Count ) * m_fDecRefreshTime;
            
            MainSence.instance.senceData.ResetStageData( );
        }
        
        protected override void CreatePlayerTeam()
        {
            base.CreatePlayerTeam();
            
            // 玩家出生传送门
            if ( m_PlayerAvatar != null )
            {
                int nGridX  = m_PlayerAvatar.gridX;
                // The portal goes at the grid cell four steps along Z from the player's cell.
                int nGridZ  = m_PlayerAvatar.gridZ + 4;
                ChunkTerrain.Grid grid = MainSence.instance.space.m_TerrainChunk.GetGrid( nGridX, nGridZ );
                
                UnityEngine.Object pObject = Common.RezManager.instance.LoadResource( kPortalPrefab, typeof (GameObject) );
                GameObject gameObject = UnityEngine.Object.Instantiate( pObject ) as GameObject;
                gameObject.name            = "PlayerPortal";
                gameObject.transform.parent     = MainSence.instance.m_Objects;
                gameObject.transform.position   = grid.position;
            }
            
            // 补足至最低出战数  不考虑单人替补人物
            if ( this.m_CharacterStore.Count < PlayerData.instance.missionData.minCharacters )
            {
                // Each missing slot takes a random lone character out of m_AloneCharacters and
                // decrements m_nAloneCharacters. These fillers therefore use up the same pool
                // ProcessDropEvent recruits from. Example: a minimum of 3 with 1 stored gives 2
                // fillers.
                int nMissing = PlayerData.instance.missionData.minCharacters - this.m_CharacterStore.Count;
                for ( int i = 0; i < nMissing; i ++ )
                {
                    int nIndex         = UnityEngine.Random.Range( 0, m_AloneCharacters.Count );
                    int nCharacter     = m_AloneCharacters[nIndex];
                    
                    m_AloneCharacters.RemoveAt( nIndex );
                    m_nAloneCharacters --;
                    
                    Avatar avatar = CreateAloneCharacter( nCharacter );
                    if ( avatar != null )
                    {
                        avatar.transform.parent     = MainSence.instance.m_DropObjects;
                        // Fillers appear at a terrain born point with the appear effect and are
                        // registered on their grid cell as lone characters.
                        avatar.transform.position   = MainSence.instance.space.m_TerrainChunk.CharacterBornPoint();
                        CreateAppearAnimation( avatar.transform.position );

                        ChunkTerrain.Grid grid      = MainSence.instance.space.m_TerrainChunk.GetGrid( avatar.transform );
                        if ( grid != null )
                        {
                            grid.AddAlone( avatar );
                        }
                    }
                }
            }
        }
        
        protected IEnumerator CreateGuardTeam()
        {
            // Yielding first delays the whole build by at least one frame after Tick starts it.
            yield return 0;
            
            // 从障碍物 获取出生点
            Vector3 vBornPosition = Vector3.zero;
            // Every early exit clears the flag, so Tick's timer resumes and ToGameOver stops
            // waiting.
            if ( !MainSence.instance.space.m_TerrainChunk.GuardBornPoint( ref vBornPosition ) )
            {
                m_bCreateGuard = false;
                yield break;
            }
            
            // 从出现容器中随机获取出怪物对象
            bool    bBoss       = false;
            int     nLocal      = 0;
            int     nIdentity   = 0;
            List<int> appearGuards = new List<int>();
            // Bosses fill the last slots: the boss branch runs when the number of guards still
            // needed equals the boss count. Example: target 30, 27 kills, 1 alive and 2 bosses
            // give 30 - 27 - 1 = 2, so a boss is chosen.
            if ( m_BossGuards.Count != 0 && m_nClearanceArray - MainSence.instance.senceData.killArray - m_GuardAvatars.Count == m_BossGuards.Count )
            {
                bBoss       = true;
                nLocal      = UnityEngine.Random.Range( 0, m_BossGuards.Count );
                nIdentity   = m_BossGuards[nLocal];
            }
            else
            {
                // 随机获取小怪的时候 过滤出最大数量的怪物
                for ( int i = 0; i < m_AppearGuards.Count; i ++ )
                {
                    nIdentity   = m_AppearGuards[i];
                    if ( m_MonsterInfo.ContainsKey( nIdentity ) )
                    {
                        // Monsters whose live count has reached their cap are left out of this
                        // draw.
                        if ( m_MonsterInfo[nIdentity].count == m_MonsterInfo[nIdentity].max ) 
                            continue;
                    }
                    
                    appearGuards.Add( m_AppearGuards[i] );
                }
                
                if ( appearGuards.Count == 0 )
                {
                    m_bCreateGuard = false;
                    yield break;
                }
                
                nLocal      = UnityEngine.Random.Range( 0, appearGuards.Count );
                nIdentity   = appearGuards[nLocal];
            }
            
            if ( !Context.g_MonsterAttributes.ContainsKey( nIdentity ) )
            {
                m_bCreateGuard = false;
                yield break;
            }
            int[] avatarData = Context.g_MonsterAttributes[nIdentity];
            
            GameObject avatarObject = CreateAvatar( avatarData[(int)Common.Globe.MonsterValues.MODEL_ID], "Z-Prefabs/avatar/Monsters/Monster" );
            if ( avatarObject == null )
            {
                m_bCreateGuard = false;
                GameObject.Destroy( avatarObject );
                yield break;
            }
            
            GuardAvatar guardAvatar = avatarObject.GetComponent<GuardAvatar>();
            if ( guardAvatar == null )
            {
                m_bCreateGuard = false;
                GameObject.Destroy( avatarObject );
                yield break;
            }
            
            // The leader is loaded, flagged as a leader, put in EnterSence and placed at the born
            // point. It is not yet in m_GuardAvatars.
            guardAvatar.Load( nIdentity, avatarData );
            guardAvatar.flags   |= Avatar.Flag.kLeader;
            guardAvatar.state   = Avatar.State.EnterSence;
            guardAvatar.terrain = MainSence.instance.space.m_TerrainChunk;
            guardAvatar.OnEnterSpace( vBornPosition );
            
            // m_nCountGuards is the remaining spawn budget, taken from m_nMaxSenceGuards, and
            // leaders and followers both spend it.
            m_nCountGuards--;
            // 数量上限
            if ( m_MonsterInfo.ContainsKey( nIdentity ) )
                m_MonsterInfo[nIdentity].count ++;
            
            // -23 怪物出现总次数
            if ( m_GuardAppearCount.ContainsKey( nIdentity ) )
            {
                // When a monster's total count runs out, a boss is removed by nLocal, which
                // indexes m_BossGuards directly in the boss branch. Other monsters are removed by
                // value from both the appear pool and the follower pool.
                --m_GuardAppearCount[nIdentity];
                if ( m_GuardAppearCount[nIdentity] <= 0 )
                {
                    if ( bBoss )
                    {
                        m_BossGuards.RemoveAt( nLocal );
                    }
                    else
                    {
                        m_AppearGuards.Remove( nIdentity );
                        
                        // 被小怪跟随的怪物删除时要把保存的被小怪组合的容器删除
                        for ( int i = 0; i < m_EntourageGuards.Count; i++ )
                        {
                            if ( m_EntourageGuards[i] == nIdentity )
                            {
                                m_EntourageGuards.RemoveAt( i );
                                break;
                            }
                        }
                    }
                }
            }
            
            // Only picks that are neither boss nor leader get followers, and only while the
            // follower pool is not empty.
            if ( avatarData[GuardAvatar.Parameter.kType] != Avatar.Type.kBoss && avatarData[GuardAvatar.Parameter.kType] != Avatar.Type.kLeader && m_EntourageGuards.Count != 0 )
            {
                // The minus one counts the leader being built. nMaxRandom is the budget left after
                // reserving one guard for each remaining team. Example: budget 10, target 30, 20
                // kills and 4 alive give 5 remaining and a spare of 5.
                int nRemainingTeams = m_nClearanceArray - MainSence.instance.senceData.killArray - m_GuardAvatars.Count - 1; // 还要生产的
                int nMaxRandom      = m_nCountGuards - nRemainingTeams;    // 还可生产的
                if ( nMaxRandom > 0 ) 
                {
                    // Random.Range with ints excludes the upper bound. A spare of exactly 1 always
                    // gives one follower, a spare of 2 gives 0 or 1, and larger spares give 0 to
                    // 2.
                    int randomTimes = nMaxRandom == 1 ? 1 : UnityEngine.Random.Range( 0, nMaxRandom > 3 ? 3 : nMaxRandom );
                    for ( int i = 0; i < randomTimes; i++ )
                    {
                        appearGuards.Clear();        
                        for ( int j = 0; j < m_EntourageGuards.Count; j ++ )
                        {
                            nIdentity   = m_EntourageGuards[j];
                            if ( m_MonsterInfo.ContainsKey( nIdentity ) )
                            {
                                if ( m_MonsterInfo[nIdentity].count == m_MonsterInfo[nIdentity].max ) 
                                    continue;
                            }
                            
                            appearGuards.Add( m_EntourageGuards[j] );
                        }
                        
                        // A skipped follower attempt still waits a frame and still uses up one of
                        // randomTimes.
                        if ( appearGuards.Count == 0 )
                        {
                            yield return 0;
                            continue;
                        }
                        
                        nLocal      = UnityEngine.Random.Range( 0, appearGuards.Count );
                        nIdentity   = appearGuards[nLocal];
                        
                        if ( !Context.g_MonsterAttributes.ContainsKey( nIdentity ) )
                        {
                            yield return 0;
                            continue;
                        }
                        avatarData = Context.g_MonsterAttributes[nIdentity];
                        
                        avatarObject = CreateAvatar( avatarData[(int)Common.Globe.MonsterValues.MODEL_ID], "Z-Prefabs/avatar/Monsters/Monster" );
                        GuardAvatar followAvatar = avatarObject != null ? avatarObject.GetComponent<GuardAvatar>() : null;
                        if ( followAvatar == null )
                        {
                            yield return 0;
                            GameObject.Destroy( avatarObject );
                            continue;
                        }
                        followAvatar.Load( nIdentity, avatarData );
                        // Followers are attached to the leader through AddFollow. They are not
                        // placed in the scene or added to any list here.
                        guardAvatar.AddFollow( followAvatar );
                        
                        m_nCountGuards--;
                        // 数量上限
                        if ( m_MonsterInfo.ContainsKey( nIdentity ) )
                            m_MonsterInfo[nIdentity].count ++;
                            
                        // -23 怪物出现总次数
                        if ( m_GuardAppearCount.ContainsKey( nIdentity ) )
                        {
                            --m_GuardAppearCount[nIdentity];
                            // An exhausted follower identity leaves only the follower pool; its
                            // entry in m_AppearGuards is not touched here.
                            if ( m_GuardAppearCount[nIdentity] <= 0 )
                            {
                                // 这里小怪的时候 是不能清除的 清除了它还会出现
                                for ( int j = 0; j < m_EntourageGuards.Count; j++ )
                                {
                                    if ( nIdentity == m_EntourageGuards[j] )
                                    {
                                        m_EntourageGuards.RemoveAt( j );
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            // The leader is published only after all follower frames have run. Tick is waiting for
            // this: it then adds the leader to m_GuardAvatars and clears m_bCreateGuard.
            m_StandbyGuard = guardAvatar; // 把最后一个参与战斗 即呼出被跟随的小怪
        }
        
        protected void CreateAppearAnimation( Vector3 vPosition )
        {
            // No effect is created when the shared prefab is not set.
            if ( Context.s_AppearAnimationPrefab != null )
            {
                GameObject effectObject = UnityEngine.Object.Instantiate( Context.s_AppearAnimationPrefab ) as GameObject;
                if ( effectObject != null )
                {
                    effectObject.transform.parent       = MainSence.instance.m_EffectObjects;
                    effectObject.transform.position     = vPosition;
                }
            }
        }
        
        
        // 跳Billboard
        protected IEnumerator ShowBillboard()
        {
            // Waits one second, then makes the platform billboard call with argument 0.
            yield return new WaitForSeconds( 1.0f );
            Common.PlatformInterface.ShowBillboard( 0 );
        }
        
        protected override void ProcessDropEvent( Vector3 vPosition )
        {
            // The kill is counted before any drop decision, so every removed guard advances
            // clearance whether it drops a coin item or a character.
            MainSence.instance.senceData.killArray++;
            
            // 数已经够了 只能投币
            if ( m_nAloneCharacters == 0 || m_nPlayerCharacters + m_AloneAvatars.Count >= m_nMaxCharacters )
            {
                // A coin item is the only drop once the recruit budget is spent, or once the team
                // plus lone characters on the field reach m_nMaxCharacters.
                GameObject obj_Effect = GameObject.Find( "EffectPool" );
                obj_Effect.GetComponent<ItemSystem.GameItem>().SendMessage( "CreateItem", vPosition, SendMessageOptions.DontRequireReceiver );
                return;
            }
            
            // The chance, in percent, rises with each empty team slot. Example: base 10, cap 5,
            // team 3 and step 15 give 10 + 2 * 15 = 40.
            int nDropRandom   = m_nBaseCharacterRate + ( m_nMaxCharacters - m_nPlayerCharacters ) * m_nIncCharacterRate;
            int nRandom = UnityEngine.Random.Range( 0, 100 );
            // Random.Range(0, 100) yields 0 to 99. Only rolls above the chance fall back to a coin
            // item, so in the example rolls 0 to 40 (41 of 100) go on to a character.
            if ( nRandom > nDropRandom )
            {
                GameObject obj_Effect = GameObject.Find( "EffectPool" );
                obj_Effect.GetComponent<ItemSystem.GameItem>().SendMessage( "CreateItem", vPosition, SendMessageOptions.DontRequireReceiver );
                return;
            }
            
            // 从容器中获取角色并删除
            if ( m_AloneCharacters.Count != 0 )
            {
                // With an empty pool, nothing drops on this path.
                int nIndex         = UnityEngine.Random.Range( 0, m_AloneCharacters.Count );
                int nCharacter     = m_AloneCharacters[nIndex];
            
                m_AloneCharacters.RemoveAt( nIndex );
                m_nAloneCharacters --;
                
                Avatar avatar = CreateAloneCharacter( nCharacter );
                if ( avatar != null )
                {
                    avatar.transform.parent     = MainSence.instance.m_DropObjects;
                    // The recruit appears where the guard died, under m_DropObjects, with the
                    // appear effect.
                    avatar.transform.position   = vPosition;
                    CreateAppearAnimation( avatar.transform.position );
                }
            }
        }
        
        protected void OnSettlement()
        {
            PlayerData data = PlayerData.instance;
            // Coins gained this run, meaning current coins minus senceData.baseCoins, are added to
            // the mission total. The score is assigned rather than added, and kills are added.
            SenceData senceData = MainSence.instance.senceData;
            
            // 累计获得钱 总分数 总杀敌
            data.missionData.totalCoin += data.coin - senceData.baseCoins;
            data.missionData.totalScore = senceData.totalScore;
            data.missionData.kills += senceData.killGuards;
            // topScore only ever increases.
            if ( data.topScore < data.missionData.totalScore )
            {
                data.topScore = data.missionData.totalScore;
            }
        }
        
        /// <summary>
        /// Tracks a monster's live count against its concurrent cap from column 24. CreateGuardTeam
        /// increments count on each spawn, EnemyDeath decrements it, and the spawn filters compare
        /// count == max.
        /// </summary>
        protected class MonsterInfo
        {
            public MonsterInfo()
            {
                m_nCount    = 0;
                m_nMaxCount = 0;
            }
            
            public int count
            {
                get { return m_nCount; }
                set { m_nCount = value; }
            }
            public int max
            {
                get { return m_nMaxCount; }
                set { m_nMaxCount = value; }
            }
            
            protected int m_nCount;
            protected int m_nMaxCount;
        }
        
        /// <summary>
        /// Resource path loaded for the player's spawn portal in CreatePlayerTeam.
        /// </summary>
        protected const string kPortalPrefab = "Z-Prefabs/item/Portal";
        
        /// <summary>
        /// Set when Tick starts CreateGuardTeam. It is cleared by Tick after placing
        /// m_StandbyGuard, or by the coroutine on any early exit.
        /// </summary>
        protected bool m_bCreateGuard;
        /// <summary>
        /// Spawn interval in seconds before the per-guard reduction, already scaled by stage in
        /// LoadStageData.
        /// </summary>
        protected float m_fBaseRefreshTime;
        protected float m_fDecRefreshTime;      // 每个敌人的间隔增量
        protected float m_fMinRefreshTime;      // 最小间隔
        /// <summary>
        /// Countdown in seconds to the next spawn attempt. It is set in ResetStageData and again
        /// each time a spawn starts.
        /// </summary>
        protected float m_fGuardRefresh;
        
        /// <summary>
        /// Character unlocked by clearing this stage, or 0 for none.
        /// </summary>
        protected int m_nDebutCharacter;
        /// <summary>
        /// The next upcoming debut character after this stage, shown on the debut screen, or 0 for
        /// none.
        /// </summary>
        protected int m_nNextDebutCharacter;
        
        protected int m_nCountGuards;           // 出面敌人数量
        protected int m_nMaxSenceGuards;        // 每个场景怪物出现的最多次数
        protected int m_nMaxSenceArray;         // 场景怪物的最多数量
        
        protected List<int>     m_BossGuards;           // 因为boss唯一 弹出时要清除
        protected List<int>     m_AppearGuards;         // 出现的容器
        protected List<int>     m_EntourageGuards;      // m_AppearGuards的容器中不包含boss和小怪的
        protected Dictionary<int, int>          m_GuardAppearCount;     // -23怪物出现总次数 为0时不再出现
        protected Dictionary<int, MonsterInfo>  m_MonsterInfo;          // -24 某一时段该怪物最大数量 -1表示无限制
        
        protected Avatar    m_StandbyGuard;         // 待命的怪物 当上个敌人死亡时才出战
    }
}

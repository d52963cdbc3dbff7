/*
 * Runs the scripted tutorial level as a client shell. Initial sets an easy first stage, a fixed
 * character list, a hidden swipe hint and every buff value to 5. Tick spawns the team and two lone
 * characters on Reset, then drives UpdateTutorial while Running. UpdateTutorial and NextTutorial
 * share m_Step. UpdateTutorial moves the player and opens prompts after set grid distances or
 * swipes, and NextTutorial moves on from steps waiting on a prompt. The final step marks the
 * tutorial complete, saves, and loads the main scene.
 */
using UnityEngine;
using Common;
using static UnityEngine.Object;

namespace SnakeSence {
    public class TutorialClient : IClientShell {
        /// <summary>
        /// Steps run in this order. Introduction, SenceIntroduction, AttackTips, AttackEnhancement,
        /// GoodJob and EndTutorial do not tick the player and wait for NextTutorial. UpdateTutorial
        /// advances all other steps.
        /// </summary>
        protected enum Step {
            OpenIntroduction = 0, Introduction, Backward, SenceIntroduction, ContinueBackward, OpenSwipeRight,
            Right, OpenSwipeDown, Forward, AttackTips, Attack, ContinueForward_0, AttackEnhancement, ContinueForward_1, GoodJob, EndTutorial
        }

        protected Step m_Step;
        /// <summary>
        /// Player grid position recorded at the start of a movement step, used as the baseline for
        /// its distance threshold.
        /// </summary>
        protected int m_nLastGridX, m_nLastGridZ;
        protected TutorialCanvas m_TutorialCanvas;
        protected GameObject m_SlideTips;
        protected GameObject m_DropAvatar;   // 掉落的道具

        /// <summary>
        /// Added to m_PlayerCharacters in this order, but only the first ID goes into
        /// m_CharacterStore, so on Reset m_nPlayerCharacters is 1.
        /// </summary>
        protected static readonly int[] s_PlayerCharacters = new int[] { 3, 2, 1 };

        public TutorialClient() {
            m_Step = Step.OpenIntroduction;
            m_TutorialCanvas = null;
        }

        public override void Initial() {
            base.Initial();
            // 难度类型
            m_DifficultyModes = DifficultyModes.Easy;
            // 任务关卡
            m_nCurrentStage = 1;
            // 玩家角色ID
            for (int i = 0; i < s_PlayerCharacters.Length; ++i) {
                m_PlayerCharacters.Add(s_PlayerCharacters[i]);
            }
            // 可选择的角色
            m_CharacterStore.Add(m_PlayerCharacters[0]);
            // UI界面
            m_TutorialCanvas = MainSence.instance.m_TutorialCanvas;
            // 新手引导的滑动提示
            Object obj = Common.RezManager.instance.LoadResource("Z-Prefabs/item/shouzhi", typeof(GameObject));
            // If the prefab fails to load, m_SlideTips stays null and the swipe steps skip showing
            // the hint.
            if (obj != null) {
                m_SlideTips = Instantiate(obj) as GameObject;
                if (m_SlideTips != null) {
                    // The scene must contain an object named SlideTips, because its transform is
                    // used without a null check. The hint is placed at that object's origin,
                    // scaled by 100 on each axis, and hidden until a swipe step shows it.
                    GameObject go = GameObject.Find("SlideTips");
                    m_SlideTips.gameObject.transform.parent = go.transform;
                    m_SlideTips.gameObject.transform.localPosition = Vector3.zero;
                    m_SlideTips.gameObject.transform.localScale = new Vector3(100.0f, 100.0f, 100.0f);
                    m_SlideTips.gameObject.SetActive(false);
                }
            }

            // 开启所有的buff
            for (int i = 0; i < PlayerData.instance.missionData.buffEffect.Length; ++i) {
                PlayerData.instance.missionData.buffEffect[i] = 5;
            }
        }

        public override void Terminate() {
            base.Terminate();
            m_TutorialCanvas = null;
            m_SlideTips = null;
        }

        public override void Tick(float fTime) {
            base.Tick(fTime);
            switch (m_State) {
                // Reset runs once, sets the state to Wait, and sets the facing to Backward before
                // building the team and the lone characters. Running is not entered here.
                case State.Reset:
                    m_State = State.Wait;
                    m_OperateDirection = Globe.Direction.Backward;
                    m_nPlayerCharacters = m_CharacterStore.Count;
                    CreatePlayerTeam();
                    CreateAloneCharacters();

                    MainSence.instance.DoCloseMask();
                    break;
                case State.Running:
                    UpdateTutorial(fTime);

                    // The index advances only while an avatar keeps kAlone; otherwise the avatar
                    // is removed and the same index is checked again. For example, in [A,B,C], if
                    // B loses the flag, C is ticked at index 1 in the same pass.
                    for (int i = 0; i < m_AloneAvatars.Count;) {
                        m_AloneAvatars[i].Tick(fTime);
                        if ((m_AloneAvatars[i].flags & Avatar.Flag.kAlone) != 0) {
                            ++i;
                        }
                        else {
                            m_AloneAvatars.RemoveAt(i);
                        }
                    }

                    break;
            }
        }

        // 下一个引导流程
        public override void NextTutorial() {
            // Steps not listed here ignore the call. Leaving Introduction records the baseline Z
            // and calls UpdateDirection while the direction is still Backward from Reset.
            switch (m_Step) {
                case Step.Introduction:
                    m_Step = Step.Backward;
                    m_nLastGridZ = m_PlayerAvatar.gridZ;
                    UpdateDirection();
                    break;
                case Step.SenceIntroduction:
                    m_Step = Step.ContinueBackward;
                    m_nLastGridZ = m_PlayerAvatar.gridZ;
                    break;
                case Step.AttackTips:
                    m_Step = Step.Attack;
                    // Guards leave the EnterSence state set in CreateGuardTeam once the attack
                    // step begins.
                    for (int i = 0; i < m_GuardAvatars.Count; ++i) {
                        m_GuardAvatars[i].state = Avatar.State.Unknown;
                    }
                    break;
                case Step.AttackEnhancement:
                    m_Step = Step.ContinueForward_1;
                    m_nLastGridZ = m_PlayerAvatar.gridZ;
                    break;
                case Step.GoodJob:
                    m_Step = Step.EndTutorial;
                    if (m_TutorialCanvas != null) {
                        m_TutorialCanvas.ShowEndTutorial();
                    }
                    break;
                // This is the second call after GoodJob, which only opened the end panel.
                case Step.EndTutorial:
                    PlayerData.instance.completeTutorial = true;
                    PlayerData.instance.SaveData();
                    Application.LoadLevel(Common.Globe.s_MainSence);
                    break;
            }
        }

        protected void UpdateTutorial(float fTime) {
            switch (m_Step) {
                case Step.OpenIntroduction:
                    m_Step = Step.Introduction;
                    if (m_TutorialCanvas != null) {
                        m_TutorialCanvas.ShowIntroduction();
                    }
                    break;
                case Step.Backward:
                    m_PlayerAvatar.Tick(fTime);
                    // Backward movement increases gridZ. For example, with a baseline of 5, the
                    // prompt opens at gridZ 15.
                    if (m_PlayerAvatar.gridZ - m_nLastGridZ >= 10) {
                        m_Step = Step.SenceIntroduction;
                        if (m_TutorialCanvas != null) {
                            m_TutorialCanvas.ShowSenceIntroduction();
                        }
                    }
                    break;
                case Step.ContinueBackward:
                    m_PlayerAvatar.Tick(fTime);
                    // The baseline was reset when SenceIntroduction was dismissed, so this step
                    // needs 20 more grids from that point.
                    if (m_PlayerAvatar.gridZ - m_nLastGridZ >= 20) {
                        m_Step = Step.OpenSwipeRight;
                        // 滑动提示
                        m_TutorialCanvas.ShowSwipeRight();
                        if (m_SlideTips != null) {
                            m_SlideTips.gameObject.SetActive(true);
                            // The hint is rotated 90 degrees about Z for the right swipe and 0
                            // degrees for the down swipe.
                            m_SlideTips.transform.localRotation = Quaternion.AngleAxis(90.0f, new Vector3(0.0f, 0.0f, 1.0f));
                        }
                    }
                    break;
                case Step.OpenSwipeRight:
                    UpdateMouseEvent();
                    // The step advances only once UpdateMouseEvent has set the direction to Right
                    // and m_bMouseClick is false.
                    if (m_OperateDirection == Globe.Direction.Right && m_bMouseClick == false) {
                        m_Step = Step.Right;
                        m_nLastGridX = m_PlayerAvatar.gridX;
                        m_TutorialCanvas.CloseSwipeRight();
                        if (m_SlideTips != null) {
                            m_SlideTips.gameObject.SetActive(false);
                        }
                        UpdateDirection();
                    }
                    break;
                case Step.Right:
                    m_PlayerAvatar.Tick(fTime);
                    // Moving right increases gridX, and 20 grids are needed from where the swipe
                    // was made.
                    if (m_PlayerAvatar.gridX - m_nLastGridX >= 20) {
                        m_Step = Step.OpenSwipeDown;
                        // 滑动提示
                        m_TutorialCanvas.ShowSwipeDown();
                        if (m_SlideTips != null) {
                            m_SlideTips.gameObject.SetActive(true);
                            m_SlideTips.transform.localRotation = Quaternion.AngleAxis(0.0f, new Vector3(0.0f, 0.0f, 1.0f));
                        }
                    }
                    break;
                case Step.OpenSwipeDown:
                    UpdateMouseEvent();
                    if (m_OperateDirection == Globe.Direction.Forward && m_bMouseClick == false) {
                        m_Step = Step.Forward;
                        // Both coordinates are recorded: X places the guard and Z is the baseline
                        // for the Forward distance.
                        m_nLastGridX = m_PlayerAvatar.gridX;
                        m_nLastGridZ = m_PlayerAvatar.gridZ;
                        m_TutorialCanvas.CloseSwipeDown();
                        if (m_SlideTips != null) {
                            m_SlideTips.gameObject.SetActive(false);
                        }
                        UpdateDirection();

                        // Called after the baselines are set, because CreateGuardTeam reads both
                        // of them.
                        CreateGuardTeam();
                    }
                    break;
                case Step.Forward:
                    m_PlayerAvatar.Tick(fTime);
                    // Forward movement decreases gridZ, so the distance is baseline minus current.
                    // For example, with a baseline of 40, the prompt opens at 20, which is 10
                    // grids short of the guard placed at 10.
                    if (m_nLastGridZ - m_PlayerAvatar.gridZ >= 20) {
                        m_Step = Step.AttackTips;
                        if (m_TutorialCanvas != null) {
                            m_TutorialCanvas.ShowAttackTips();
                        }
                    }
                    break;
                case Step.Attack:
                    m_PlayerAvatar.Tick(fTime);
                    // A guard is removed in place like the lone avatars. Its death moves the step
                    // on, drops the item at its position, destroys it, and removes it from the
                    // list.
                    for (int i = 0; i < m_GuardAvatars.Count;) {
                        m_GuardAvatars[i].Tick(fTime);
                        if (m_GuardAvatars[i].isDie) {
                            m_Step = Step.ContinueForward_0;
                            m_nLastGridZ = m_PlayerAvatar.gridZ;
                            ProcessDropEvent(m_GuardAvatars[i].transform.position);
                            Destroy(m_GuardAvatars[i].gameObject);
                            m_GuardAvatars.RemoveAt(i);
                        }
                        else {
                            ++i;
                        }
                    }
                    break;
                case Step.ContinueForward_0:
                    m_PlayerAvatar.Tick(fTime);
                    // Needs 10 grids past the point of the kill.
                    if (m_nLastGridZ - m_PlayerAvatar.gridZ >= 10) {
                        m_Step = Step.AttackEnhancement;
                        if (m_TutorialCanvas != null) {
                            m_TutorialCanvas.ShowAttackEnhancement();
                        }
                    }
                    break;
                case Step.ContinueForward_1:
                    m_PlayerAvatar.Tick(fTime);
                    // Needs 20 grids past the point where AttackEnhancement was dismissed.
                    if (m_nLastGridZ - m_PlayerAvatar.gridZ >= 20) {
                        m_Step = Step.GoodJob;
                        if (m_TutorialCanvas != null) {
                            m_TutorialCanvas.ShowGoodJob();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Takes the first two IDs from m_AloneCharacters and decrements m_nAloneCharacters once
        /// for each, so at least two IDs must be queued. The first character is placed 10 grids
        /// along X and 31 along Z from the player. The second becomes the hidden m_DropAvatar.
        /// </summary>
        protected void CreateAloneCharacters() {
            int nGridX = m_PlayerAvatar.gridX + 10;
            int nGridZ = m_PlayerAvatar.gridZ + 31;
            ChunkTerrain.Grid grid = null;

            Avatar avatar = null;
            int nAvatarID = m_AloneCharacters[0];
            m_AloneCharacters.RemoveAt(0);
            --m_nAloneCharacters;
            grid = MainSence.instance.space.m_TerrainChunk.GetGrid(nGridX, nGridZ);
            avatar = CreateAloneCharacter(nAvatarID);
            if (avatar != null) {
                avatar.transform.parent = MainSence.instance.m_DropObjects;
                avatar.transform.position = grid.position;
            }

            nAvatarID = m_AloneCharacters[0];
            m_AloneCharacters.RemoveAt(0);
            --m_nAloneCharacters;
            m_DropAvatar = CreateAloneCharacter(nAvatarID).gameObject;
            m_DropAvatar.SetActive(false);
        }

        protected void CreateGuardTeam() {
            int nGridX = m_nLastGridX;
            // The guard stands at the swipe X, 30 grids toward lower Z from the Forward baseline.
            int nGridZ = m_nLastGridZ - 30;
            ChunkTerrain.Grid grid = MainSence.instance.space.m_TerrainChunk.GetGrid(nGridX, nGridZ);
            Vector3 vPosition = grid.position;

            // 创建引导角色
            int nCharacterID = 100;
            // Monster 100's attribute row supplies the model ID for the monster prefab and is
            // passed to Load.
            int[] information = Context.g_MonsterAttributes[nCharacterID];
            GameObject obj = CreateAvatar(information[(int)Common.Globe.MonsterValues.MODEL_ID], "Z-Prefabs/avatar/Monsters/Monster");
            if (obj == null) {
                Destroy(obj);
                return;
            }
            GuardAvatar avatar = obj.GetComponent<GuardAvatar>();
            if (avatar == null) {
                Destroy(obj);
                return;
            }
            avatar.Load(nCharacterID, information);
            // hp is set after Load so that the loaded attributes do not decide it. The guard is
            // also marked as leader and made to enter the scene on this grid.
            avatar.hp = 1;
            avatar.flags |= Avatar.Flag.kLeader;
            avatar.state = Avatar.State.EnterSence;
            avatar.terrain = MainSence.instance.space.m_TerrainChunk;
            avatar.OnEnterSpace(vPosition);
            m_GuardAvatars.Add(avatar);
        }

        /// <summary>
        /// Replaces the base drop handling. It reveals the single prepared m_DropAvatar at the
        /// given position, so CreateAloneCharacters must have run first.
        /// </summary>
        protected override void ProcessDropEvent(Vector3 vPosition) {
            m_DropAvatar.SetActive(true);
            m_DropAvatar.transform.parent = MainSence.instance.m_DropObjects;
            m_DropAvatar.transform.position = vPosition;
        }
    }
}

/*
 * Base game-session shell for the snake scene. It holds the stage and difficulty values, the
 * session state, the player's character roster and the live avatars: the leader with its chain of
 * followers, the guard chains and the strays. Create picks TutorialClient or HuntClient from the
 * loaded level name. Initial must run before anything touches the guard or stray lists. Tick moves
 * Loading to Reset once the scene has loaded, then calls Load. CreatePlayerTeam spawns the team
 * from m_CharacterStore. UpdateMouseEvent turns touch drags into a pending direction that
 * UpdateDirection hands to the leader once. DestroyEntities tears down every avatar.
 */
using SnakeSence;
using SenceSystem;
using System; 
using System.Collections.Generic;
using UnityEngine;
using Common;
using Direction = Common.Globe.Direction;

namespace SnakeSence
{
/// <summary>   
/// For the sake of management, all external needs to modify the member variables of this class 
/// </summary>
public class IClientShell
{
    /// <summary>
    /// Both thresholds are squared so UpdateMouseEvent can compare them to a squared drag length
    /// without a square root. This one applies while at least one touch is active.
    /// </summary>
    protected const float kMinDragDistanceSquare = 3600f;            //最小点击距离 60像素
    /// <summary>
    /// Used only on a frame with no active touch, so a shorter drag counts as a move on the frame
    /// the finger lifts.
    /// </summary>
    protected const float kMinDistanceSquare = 400f;              //最小拖动距离 20像素

    /// <summary>
    /// The base Tick reacts only to Loading. Every other transition is made through the state
    /// setter or by subclasses.
    /// </summary>
    public enum State        //游戏状态
    {
        Unknown = 0,
        Loading,            //加载
        Reset,              //重置
        Wait,               //等待
        Running,            //游戏中
        ToGameOver,         //将要退出游戏
        GameOver,           //游戏结束
        PickUp,
        GameVictory,
    };

    public enum DifficultyModes          //难度模式
    {
        Easy = 1,
        Normal,
        Hard,
    }

    protected State m_State;
    protected DifficultyModes m_DifficultyModes;
    protected int m_nCurrentStage;                              //从0开始
    protected int m_nCurrentStageKey;
    protected int m_nClearanceArray;			                //通关圈数
    protected float m_fGuardHP;                                  //当前圈卫兵HP

    /// <summary>
    /// True while a press is being tracked. m_vMouseClick is the screen position where that press
    /// started.
    /// </summary>
    protected bool m_bMouseClick;
    protected Vector3 m_vMouseClick;
    /// <summary>
    /// Pending steering command. Direction.Unknown means nothing is pending, because
    /// UpdateDirection resets it to Unknown after use.
    /// </summary>
    protected Direction m_OperateDirection;

    protected int m_nMaxCharacters;                              //服务器配置的人物数量
    protected int m_nPlayerCharacters;                           //当前玩家people(人物)数量
    protected int m_nAloneCharacters;                            //当前地图上孤立人物数量
    protected int m_nMaxAloneCharacters;                         //当前地图上孤立人物最大数量
	protected int m_nBaseCharacterRate;	                         //基本人物出现概率
    protected int m_nIncCharacterRate;                           //递增概率

    protected List<int> m_PlayerCharacters;                      //人物数据
    protected List<int> m_CharacterStore;                        //跟随队长出发的人物
    protected List<int> m_AloneCharacters;                       //死亡的人物，意味着失去了，(仅保存Avatar::flags的Avatar::isStandby)

    /// <summary>
    /// Head of a singly linked chain. Followers hang off avatar.next, which is how DestroyEntities
    /// walks the whole team.
    /// </summary>
    protected Avatar m_PlayerAvatar;                               //玩家人物
    /// <summary>
    /// Each entry is the head of its own chain, walked through next just like the player.
    /// </summary>
    protected List<Avatar> m_GuardAvatars;                         //敌人人物
    protected List<Avatar> m_AloneAvatars;    

    /// <summary>
    /// The avatar lists stay null here and are allocated only by Initial, so methods that index
    /// them need Initial first.
    /// </summary>
    public IClientShell() {
        m_State = State.Unknown;
        m_OperateDirection = Direction.Right;           //默认为向右
        m_nPlayerCharacters = 0;
        m_nMaxAloneCharacters = 0;
        m_PlayerCharacters = new List<int>();
        m_CharacterStore = new List<int>();
        m_AloneCharacters = new List<int>();
        m_PlayerAvatar = null;
        m_GuardAvatars = null;
        m_AloneAvatars = null;
    }

    ~IClientShell() {
    }

    // 初始化
    public virtual void Initial() {
        m_GuardAvatars = new List<Avatar>();
        m_AloneAvatars = new List<Avatar>();
    }

    // 终止
    public virtual void Terminate() {
        // Only references are dropped here; no GameObject is destroyed, so DestroyEntities must
        // run first if the scene objects should go.
        m_PlayerAvatar = null;
        if (m_GuardAvatars != null) {
            m_GuardAvatars.Clear();
            m_GuardAvatars = null;
        }
        if (m_AloneAvatars != null) {
            m_AloneAvatars.Clear();
            m_AloneAvatars = null;
        }
    }
    
    // 心跳
    public virtual void Tick(float fTime) {
        switch (m_State) {
            case State.Loading:
                if (!MainSence.instance.isLoading) {
                    // The state is set to Reset before the virtual Load runs, so an override
                    // already sees Reset and may change it further.
                    m_State = State.Reset;          //加载场景完毕
                    Load();
                    GameObject go = GameObject.Find("Canvas");
                    if (go != null)
                    {
                        // DontRequireReceiver keeps a missing Reset handler from raising an error.
                        go.GetComponent<SnakeSenceControl>().SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
                    }
                }
                break;
            default:
                break;
        }
    }

    //运行过程中，死亡了玩家人物
    public void DestroyEntities() {

        //销毁玩家
        if (m_PlayerAvatar != null) {
            // Reading avatar.next after Destroy still works because Unity defers object
            // destruction until the end of the frame.
            for (Avatar avatar = m_PlayerAvatar; avatar != null; avatar = avatar.next) {
                avatar.OnExitSpace();
                GameObject.Destroy(avatar.gameObject);
            }
            m_PlayerAvatar = null;
        }

        //销毁守卫
        for(int i = 0; i < m_GuardAvatars.Count; i++) {
            //销毁当前整条的avatar
            for (Avatar avatar = m_GuardAvatars[i]; avatar != null; avatar = avatar.next) {
                avatar.OnExitSpace();
                GameObject.Destroy(avatar.gameObject);
            }
            //清空整条avatar头部
            m_GuardAvatars[i] = null;
        }
        //清空容器
        m_GuardAvatars.Clear();

        // Strays are single avatars, not chains, so each entry is destroyed on its own without
        // following next.
        for (int i = 0; i < m_AloneAvatars.Count; i++) {
            m_AloneAvatars[i].OnExitSpace();
            GameObject.Destroy(m_AloneAvatars[i].gameObject);
            m_AloneAvatars[i] = null;
        }
        m_AloneAvatars.Clear();

        // Runs last, after every avatar has received OnExitSpace.
        MainSence.ClearSenceObject();
    }

    // 敌人死亡
    public virtual void EnemyDeath(Avatar guard) {
    }

    public virtual void DoGameVictory()
    {
        MainSence.instance.StopShakeCamera();
    }

    // 人物死亡
    public void CharacterDeaths(int nIdentity) {
        // The identity goes to the roster of lost characters; no avatar object is touched here.
        --m_nPlayerCharacters;
        m_AloneCharacters.Add(nIdentity);
    }

    public void DropAvatar(Avatar avatar)
    {
        // The avatar is not unlinked from any chain here. The caller must have detached it.
        --m_nPlayerCharacters;              //先减去
        // Assigned rather than OR-ed, so every other flag bit is cleared; kAlone is the same bit
        // that CreateAloneCharacter sets.
        avatar.flags = Avatar.Flag.kAlone;
        m_AloneAvatars.Add(avatar);

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlaySound("s58");
        }
    }

    // 教学模式/////////

    public virtual void NextTutorial() {}


    // 其他/////////

    public virtual void OnGameVictory() {
    }

    public virtual void OnGameOver() {
        MainSence.instance.StopShakeCamera();
    }

    // 加载
    protected virtual void Load() {
    }

    //根据服务端下发的信息创建角色
    protected GameObject CreateAvatar(int nIndex, string prefabPath) {
        // The index is appended to the path, so prefabPath "…/character" with index 7 loads
        // "…/character7".
        UnityEngine.Object prefab = RezManager.instance.LoadResource(prefabPath + nIndex, typeof(GameObject));
        if (prefab == null) {
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
        if (go == null) {
            return null;
        }
        // When a map root exists, the avatar is parented to it. Otherwise it stays at the scene
        // root.
        if (MainSence.instance.m_AvataMap != null) {
            go.transform.parent = MainSence.instance.m_AvataMap;
        }
        return go;
    }
    
    //根据队列生成玩家队伍
    protected virtual void CreatePlayerTeam() {

        // check avatar
        if (m_CharacterStore.Count == 0 || !Globe.g_AvatarAttributes.ContainsKey(m_CharacterStore[0])) {
            return;
        }

        Vector3 vPosition = Vector3.zero;
        // With no spawn point the method returns before m_PlayerAvatar is assigned, so the
        // previous value is kept.
        if (!MainSence.instance.space.m_TerrainChunk.PlayerBornPoint(ref vPosition)) {
            return;
        }

        // create avatar
        m_PlayerAvatar = CreatePlayerAvatar(m_CharacterStore[0]);
        if (m_PlayerAvatar == null) {
            return;
        }

        // initial avatar state
        m_PlayerAvatar.flags |= Avatar.Flag.kLeader;
        m_PlayerAvatar.state = Avatar.State.EnterSence;
        m_PlayerAvatar.terrain = MainSence.instance.space.m_TerrainChunk;
        m_PlayerAvatar.OnEnterSpace(vPosition);
        // The scene's base speed is taken from the leader alone; followers don't affect it.
        MainSence.instance.senceData.SetBaseSpeed(m_PlayerAvatar.speed);

        // create follows 
        for (int i = 1; i < m_CharacterStore.Count; ++i) {
            // A follower that fails to spawn is skipped, so the chain may be shorter than the
            // store.
            PlayerAvatar follow = CreatePlayerAvatar(m_CharacterStore[i]);
            if (follow == null) {
                continue;
            }
            m_PlayerAvatar.AddFollow(follow);
        }

        //从剩余的队伍人员中移除已经跟随出发的
        m_AloneCharacters.Clear();
        // Rebuilds the list of roster members left behind as roster minus store, keeping roster
        // order and duplicates. Roster [1,2,3] with store [2] gives [1,3].
        for (int i = 0; i < m_PlayerCharacters.Count; ++i) { 
            bool isInsert = true;
            for (int j = 0; j < m_CharacterStore.Count; ++j) {
                if (m_PlayerCharacters[i] == m_CharacterStore[j]) {
                    isInsert = false;
                    break;
                }
            }
            if (isInsert) {
                m_AloneCharacters.Add(m_PlayerCharacters[i]);
            }
        }
    }

    //创建一个孤立的角色
    protected Avatar CreateAloneCharacter(int nIdentity) {
        // Nothing is linked or positioned here; the caller places the returned avatar.
        PlayerAvatar avatar = CreatePlayerAvatar(nIdentity);
        if (avatar == null) {
            return null;
        }
        // kAlone marks the avatar as a stray, matching the value DropAvatar assigns.
        avatar.flags |= Avatar.Flag.kAlone;
        m_AloneAvatars.Add(avatar);
        return avatar;
    }
    
    //创建玩家角色
    protected PlayerAvatar CreatePlayerAvatar(int nIdentity) {
        // check avatar
        if (!Globe.g_AvatarAttributes.ContainsKey(nIdentity)) {
            return null;
        }

        //获取其升级级数
        int nLevel = 0;
        // An identity with no hunterData entry keeps level 0 and uses its base attributes.
        for (int i = 0; i < PlayerData.instance.hunterData.Count; i++)
        {
            if (PlayerData.instance.hunterData[i].identity == nIdentity)
            {
                nLevel = PlayerData.instance.hunterData[i].level;
                break;
            }
        }

        int[] attributes = Globe.g_AvatarAttributes[nIdentity];
        //比如nLevel = 1 则升级一次获取其下个角色id。nextAvartarid = 102
        for (int i = 0; i < nLevel; i++)
        {
            //获取下个角色id，for循环依次获取类似3,2,1等级角色
            if (attributes[PlayerAvatar.Parameter.kNextLevel] == 0)
            {
                break;
            }
            // Each level follows one kNextLevel link, and a zero link stops early. Identity 101 at
            // level 2, with 101 linking to 102 and 102 linking to 103, ends with 103's attributes.
            attributes = Globe.g_AvatarAttributes[attributes[PlayerAvatar.Parameter.kNextLevel]];
        }

        // create avatar
        GameObject go = CreateAvatar(attributes[PlayerAvatar.Parameter.kPrefab], "Z-Prefabs/avatar/Characters/character");
        if (go == null) {
            return null;
        }

        //attach Script
        PlayerAvatar avatar = go.GetComponent<PlayerAvatar>();
        if (avatar == null) {
            // An instance without a PlayerAvatar component is destroyed at once so no orphan
            // object stays in the scene.
            GameObject.Destroy(go);
            return null;
        }
        //初始化其角色属性、id
        avatar.Load(nIdentity, attributes);

        return avatar;
    }

    protected void UpdateMouseEvent() {
        if (m_bMouseClick) {            //运行过程中对玩家的操作

            // The drag vector is measured in screen pixels from the press start, with z forced to
            // 0.
            Vector3 vMouseDir = new Vector3(Input.mousePosition.x - m_vMouseClick.x, Input.mousePosition.y - m_vMouseClick.y, 0);
            float len2 = vMouseDir.x * vMouseDir.x + vMouseDir.y * vMouseDir.y;

            float fDragDistanceSquare = Input.touchCount == 0 ? kMinDistanceSquare : kMinDragDistanceSquare;
            if (len2 > fDragDistanceSquare) {
                vMouseDir.Normalize();
                float fCos = Vector3.Dot(vMouseDir, new Vector3(1.0f, 0.0f, 0.0f));
                // Acos yields 0 to 180 degrees, and the sign of y extends it to -180 to 180. A
                // straight downward drag gives cos 0, so 90, negated to -90, which means Forward.
                float angle = Mathf.Acos(fCos) * 180 / Mathf.PI;
                if (vMouseDir.y <= 0) {
                    angle = angle * -1;
                }

                // Left covers every angle outside -135 to 135. An exactly leftward drag gives
                // -180.
                m_OperateDirection = Direction.Left;            //鼠标或者触摸控制玩家的角色该如何运动，下面形成了方向的判定
                if (angle >= -135 && angle < -45) {
                    m_OperateDirection = Direction.Forward;
                } else if (angle >= -45 && angle < 45) {
                    m_OperateDirection = Direction.Right;
                } else if (angle >= 45 && angle < 135) {
                    m_OperateDirection = Direction.Backward;
                }
                // The press ends once a direction is issued. If the finger stays down, the next
                // frame starts a new press from the current position, so one long drag can steer
                // several times.
                m_bMouseClick = false;
            }
            // Tracking also ends as soon as all touches lift, whether or not the threshold was
            // reached.
            if (Input.touchCount == 0) {
                m_bMouseClick = false;
            }
        } else if (Input.touchCount > 0) {
            // The touch start is read through Input.mousePosition, which Unity fills from the
            // first touch by default.
            m_vMouseClick = Input.mousePosition;
            m_bMouseClick = true;
        }
    }

    //运行过程中玩家设置方向传递给角色
    protected void UpdateDirection()
    {
        if (m_PlayerAvatar == null || m_OperateDirection == Direction.Unknown)
        {
            return;
        }
        
        m_PlayerAvatar.SetDirection(m_OperateDirection);
        // The direction is used only once, so the leader isn't told the same turn every frame.
        m_OperateDirection = Direction.Unknown;
    }

    // 处理释放事件
    protected virtual void ProcessDropEvent(Vector3 vPosition) {
    }
    // 建造客户端入口
    public static IClientShell Create() {
        // Any scene other than the tutorial scene gets HuntClient.
        if (Application.loadedLevelName == Globe.s_TutorialSence) {
            return new TutorialClient();
        }
        return new HuntClient();
    }

    public State state {
        get { return m_State; }
        set { m_State = value; }
    }

    public DifficultyModes difficultyModes {
        get { return m_DifficultyModes; }
    }

    public int currentStage {
        get { return m_nCurrentStage; }
    }

    public int clearanceArray {
        get { return m_nClearanceArray; }
    } 

    public float guardHP {
        get { return m_fGuardHP; }
    }

    public int playerCount {
        // A public setter lets outside code overwrite the count that CharacterDeaths and
        // DropAvatar decrement.
        get { return m_nPlayerCharacters; }
        set { m_nPlayerCharacters = value; }
    }

    public int maxPlayerCount {
        get { return m_nMaxCharacters; }
    }

    /// <summary>
    /// The live list is returned, not a copy, so outside changes go straight into the session
    /// roster.
    /// </summary>
    public List<int> characters {
        get { return m_PlayerCharacters; }
    }

    public List<int> characterStore {
        get { return m_CharacterStore; }
    }

    public int aloneCount {
        // Counts stray avatar objects in the scene, not the identities stored in
        // m_AloneCharacters.
        get { return m_AloneAvatars.Count; }
    }

    public Avatar player {
        get { return m_PlayerAvatar; }
    }

    public List<Avatar> guardAvatars {
        get { return m_GuardAvatars; }
    }
}
}

/*
 * Keeps the player's saved progress in a singleton that survives scene loads, and stores it in a
 * binary file under the persistent data path. Awake starts LoadFile, which makes a placeholder
 * file if none exists, reads it, and then either resets to defaults or passes the reader to
 * ReadData. Callers must wait for isLoadOver. SaveData writes fields in exactly the order ReadData
 * reads them, and ReadData branches on the stored version so older layouts still load.
 * Achievements met through CheckAchievement and changes from the platform restore and purchase
 * messages land in the same state that is saved.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;

public class PlayerData : MonoBehaviour 
{
	/// <summary>
	/// One record per avatar, moved to and from the file as seven ints in the order identity,
	/// block, exp, att, def, killed, level. A block of 0 marks the hunter as open, the value the
	/// loading scene assigns once the avatar's appear stage is reached.
	/// </summary>
	public class HunterData
	{
		public int identity = 0;
		public int block = 0;
		public int exp = 0;
		public int att = 0;
		public int def = 0;
		public int killed = 0;
		public int level = 0;
	}

	/// <summary>
	/// Only the level is stored; the item is known by its list index, and exactly ItemNumber
	/// entries are written and read.
	/// </summary>
	public class ItemData 
	{
		public int level = 0;
	}

	/// <summary>
	/// Indexed the same way as items, with exactly AuraNumber entries in the file.
	/// </summary>
	public class AuraData
	{
		public int level = 0;
	}

    /// <summary>
    /// A recorded achievement. CheckAchievement records new entries with state 0 rather than the -1
    /// default; only identity, state and isGet reach the file, and code is filled again from the
    /// global achievement table on load.
    /// </summary>
    public class AchievementData
    {
        protected int m_nIdentity = 0;
        protected int m_nState = -1;
        protected bool m_bGet = false;
		protected string m_Code = string.Empty;

        public AchievementData()
        {
            m_nIdentity = 0;
            m_nState = -1;
            m_bGet = false;
			m_Code = string.Empty;
        }

        public int identity
        {
            get { return m_nIdentity; }
            set { m_nIdentity = value; }
        }

        public int state
        {
            get { return m_nState; }
            set { m_nState = value; }
        }

        public bool isGet
        {
            get { return m_bGet; }
            set { m_bGet = value; }
        }

		public string code
		{
			get { return m_Code; }
			set { m_Code = value; }
		}
    }

    /// <summary>
    /// Statistics for the mission in play; SaveData writes none of it, so it lasts only for the
    /// session.
    /// </summary>
    public class MissionData
    {
        protected int m_nMissionNums = 0;
        protected int m_nTopStage = 0;
        protected int m_nNumCharacters = 0;
        protected int m_nTotalScore = 0;
        protected int m_nTotalExp = 0;
        protected int m_nTotalCoin = 0;
        protected int m_nMinCharacters = 0;
        protected int m_nKills = 0;
        protected int m_nReviveCoin = 0;

        protected bool m_bOneCharacter = true;
        protected bool m_bSecurityTeam = true;

        /// <summary>
        /// Fixed sizes; the getters hand out these arrays by reference, so callers change elements
        /// in place.
        /// </summary>
        protected bool[]    m_PayBuff = new bool[5];
        protected int[]     m_BuffEffect = new int[4];

        protected List<int> m_CharacterList = new List<int>();
        protected List<int> m_AppearList = new List<int>();

        public MissionData()
        {
            m_nMissionNums = 0;
            m_nTopStage = 0;
            m_nTotalScore = 0;
            m_nTotalExp = 0;
            m_nTotalCoin = 0;
            m_nMinCharacters = 0;
            m_nKills = 0;
            m_nReviveCoin = 0;

            m_bOneCharacter = true;
            m_bSecurityTeam = true;
        }

        /// <summary>
        /// numCharacters has no setter and changes only here, e.g. three characterList entries and
        /// two appearList entries give 5.
        /// </summary>
        public void ReCalculate()
        {
            m_nNumCharacters = m_CharacterList.Count + m_AppearList.Count;
        }

        public int missionNums
        {
            get { return m_nMissionNums; }
            set { m_nMissionNums = value; }
        }

        public int topStage
        {
            get { return m_nTopStage; }
            set { m_nTopStage = value; }
        }

        public int numCharacters
        {
            get { return m_nNumCharacters; }
        }

        public int totalScore
        {
            get { return m_nTotalScore; }
            set { m_nTotalScore = value; }
        }

        public int totalExp
        {
            get { return m_nTotalExp; }
            set { m_nTotalExp = value; }
        }

        public int totalCoin
        {
            get { return m_nTotalCoin; }
            set { m_nTotalCoin = value; }
        }

        public int minCharacters
        {
            get { return m_nMinCharacters; }
            set { m_nMinCharacters = value; }
        }

        public int kills
        {
            get { return m_nKills; }
            set { m_nKills = value; }
        }

        public int reviveCoin
        {
            get { return m_nReviveCoin; }
            set { m_nReviveCoin = value; }
        }

        public bool isOneCharacter
        {
            get { return m_bOneCharacter; }
            set { m_bOneCharacter = value; }
        }

        public bool isSecurityTeam
        {
            get { return m_bSecurityTeam; }
            set { m_bSecurityTeam = value; }
        }

        public bool[] payBuff
        {
            get { return m_PayBuff; }
        }

        public int[] buffEffect
        {
            get { return m_BuffEffect; }
        }

        public List<int> characterList
        {
            get { return m_CharacterList; }
        }

        public List<int> appearList
        {
            get { return m_AppearList; }
        }
    }

    /// <summary>
    /// Signature of the callback CheckAchievement calls with the identity of each achievement it
    /// records.
    /// </summary>
    public delegate void IntDelegate(int nIdentity);

    /// <summary>
    /// Stamped by ResetData and by upgrades of older saves; ReadData also accepts files at 100 and
    /// 101.
    /// </summary>
    public const int        kCurrentVersion = 102;

	protected string kPathURL { get { return Application.persistentDataPath + "/HunterData.dat"; } }

    /// <summary>
    /// Becomes true only at the end of LoadFile.
    /// </summary>
    protected bool          m_bLoadOver = false;
    protected int           m_nVersion = 0;
    protected bool          m_bCompleteTutorial = false;
	protected int			m_nCoin = 0;
	protected int			m_nTopScore = 0;
    protected int           m_nMaxMissionComplete = 0;

    /// <summary>
    /// Zeroed by ReadData and read back only from files newer than version 100.
    /// </summary>
    protected int           m_nNumResurrection = 0;
    protected int           m_nNumPayBuff = 0;

	protected List<HunterData>			m_HunterData = new List<HunterData>();
    protected List<ItemData>			m_ItemData = new List<ItemData>();
    protected List<AuraData>			m_AuraData = new List<AuraData>();
    /// <summary>
    /// Keyed by achievement identity; an entry exists only once the achievement has been met.
    /// </summary>
    protected Dictionary<int, AchievementData> m_AchievementData = new Dictionary<int, AchievementData>();

    protected MissionData   m_MissionData = new MissionData();

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so instance is null before the prefab is spawned.
    /// </summary>
    protected static PlayerData     s_Instance = null;

	/// <summary>
	/// These selection fields are shared with other components but never written to the save file.
	/// </summary>
	[HideInInspector]
	public int					m_SelectIndex = 0;
	[HideInInspector]
	public bool					m_bShowBegin = true;
	[HideInInspector]
	public int					m_SelectItemIndex = 0;

	void Awake() 
	{
		s_Instance = this;

		// Keeps this object, and with it the loaded data, alive across scene loads.
		DontDestroyOnLoad(this);

		StartCoroutine(LoadFile());
	}

	void OnDestroy()
	{
		s_Instance = null;
	}

	/// <summary>
	/// When no save exists, writes a single int -1, so LoadFile reads a version below 100 and takes
	/// the reset path instead of parsing fields that aren't there.
	/// </summary>
	protected void CreateFile()
	{
		FileInfo fileInfo = new FileInfo(kPathURL);
		if (!fileInfo.Exists)
		{
			FileStream stream = fileInfo.Create();
			BinaryWriter writer = new BinaryWriter(stream);

			writer.Write(-1);
			writer.Close();
			stream.Close();
			stream.Dispose();
		}
	}

	/// <summary>
	/// Rewrites the whole file in this order: version, tutorial flag, coin, top score, max mission,
	/// hunter count plus seven ints per hunter, ItemNumber item levels, AuraNumber aura levels,
	/// resurrections, pay buffs, and achievement count plus identity, state and isGet per entry.
	/// The item and aura lists must already hold that many entries, which ResetData or ReadData
	/// provide.
	/// </summary>
	public void SaveData()
	{
		FileStream stream = null;
		FileInfo fileInfo = new FileInfo(kPathURL);
		if (!fileInfo.Exists)
		{
			stream = fileInfo.Create();
		}
		else
		{
			// Deleting first means the new content leaves no bytes of a longer old file behind.
			fileInfo.Delete();
			stream = fileInfo.Open(FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
		}

		BinaryWriter writer = new BinaryWriter(stream);

        writer.Write(m_nVersion);
        writer.Write(m_bCompleteTutorial);
        writer.Write(m_nCoin);
		writer.Write(m_nTopScore);
        writer.Write(m_nMaxMissionComplete);

		writer.Write (m_HunterData.Count);
		for (int i = 0; i < m_HunterData.Count; ++i)
        {
			writer.Write(m_HunterData[i].identity);
            writer.Write(m_HunterData[i].block);
			writer.Write(m_HunterData[i].exp);
			writer.Write(m_HunterData[i].att);
			writer.Write(m_HunterData[i].def);
			writer.Write(m_HunterData[i].killed);
			writer.Write(m_HunterData[i].level);
        }

        for (int i = 0; i < CommonRescource.Context.ItemNumber; ++i)
        {
			writer.Write(m_ItemData[i].level);
        }

        for (int i = 0; i < CommonRescource.Context.AuraNumber; ++i)
        {
			writer.Write(m_AuraData[i].level);
        }

        writer.Write(m_nNumResurrection);
        writer.Write(m_nNumPayBuff);

        // Keys are copied into a list so the count written matches the entries that follow.
        List<int> achievementKeys = new List<int>(m_AchievementData.Keys);

        writer.Write(achievementKeys.Count);
        
        for (int i = 0; i < achievementKeys.Count; ++i)
        {
            writer.Write(achievementKeys[i]);
            writer.Write(m_AchievementData[achievementKeys[i]].state);
            writer.Write(m_AchievementData[achievementKeys[i]].isGet);
        }

		stream.Close();
	}

    protected IEnumerator LoadFile()
    {
		CreateFile();

		// Waits one frame after the file is ensured before reading it.
		yield return 0;

		// Reads the whole file into memory through a file URL before any parsing.
		WWW assetData = new WWW("file://" + kPathURL);
		yield return assetData;
		
		MemoryStream dataStream = new MemoryStream(assetData.bytes);
		BinaryReader dataReader = new BinaryReader(dataStream);
		
		m_nVersion = dataReader.ReadInt32();
        // A version below 100, including the -1 placeholder, ignores the rest of the file, loads
        // defaults and saves them at once so the next launch finds a full file.
        if (m_nVersion < 100)
        {
            ResetData();

            SaveData();
        }
        else
        {
            ReadData(dataReader);
        }

		dataReader.Close();
		dataStream.Close();

        m_bLoadOver = true;
    }

	/// <summary>
	/// Parses what follows the version int that LoadFile has already read. Lists are appended to,
	/// so they are expected to be empty, as they are on first load.
	/// </summary>
	protected void ReadData(BinaryReader dataReader)
	{
        m_bCompleteTutorial = dataReader.ReadBoolean();
		m_nCoin = dataReader.ReadInt32();
		m_nTopScore = dataReader.ReadInt32();
        m_nMaxMissionComplete = dataReader.ReadInt32();
        // These stay zero for version 100 files, which end after the aura levels.
        m_nNumResurrection = 0;
        m_nNumPayBuff = 0;

        int	nCount = dataReader.ReadInt32();

		for(int i = 0; i < nCount; i++)
		{
			HunterData data = new HunterData();

			data.identity = dataReader.ReadInt32();
			data.block = dataReader.ReadInt32();
			data.exp = dataReader.ReadInt32();
			data.att = dataReader.ReadInt32();
			data.def = dataReader.ReadInt32();
			data.killed = dataReader.ReadInt32();
			data.level = dataReader.ReadInt32();

			m_HunterData.Add(data);
		}

        for (int i = 0; i < CommonRescource.Context.ItemNumber; ++i)
        {
			ItemData data = new ItemData();

			data.level = dataReader.ReadInt32();

            m_ItemData.Add(data);
        }

        for (int i = 0; i < CommonRescource.Context.AuraNumber; ++i)
        {
			AuraData data = new AuraData();

			data.level = dataReader.ReadInt32();

			m_AuraData.Add(data);
        }

        // A version 100 file is marked current in memory, so the next SaveData writes the full
        // layout with zero counts and no achievements.
        if (m_nVersion == 100)
        {
            m_nVersion = kCurrentVersion;
        }
        else
        {
            m_nNumResurrection = dataReader.ReadInt32();
            m_nNumPayBuff = dataReader.ReadInt32();
            switch (m_nVersion)
            {
                // Version 101 entries carry only identity and state, so isGet becomes false. An
                // entry is kept only if its identity appears under some category of the global
                // achievement table, which also supplies its code.
                case 101:
                    nCount = dataReader.ReadInt32();

                    for (int i = 0; i < nCount; ++i)
                    {
                        int identity = dataReader.ReadInt32();
                        int state = dataReader.ReadInt32();

                        List<int> keys = new List<int>(Common.Globe.g_Achievements.Keys);
                        for (int j = 0; j < keys.Count; ++j)
                        {
                            bool bFind = false;
                            List<int> minorKeys = new List<int>(Common.Globe.g_Achievements[keys[j]].Keys);
                            for (int k = 0; k < minorKeys.Count; ++k)
                            {
                                if (minorKeys[k] == identity)
                                {
                                    bFind = true;

                                    AchievementData achievementData = new AchievementData();

                                    achievementData.identity = identity;
                                    achievementData.state = state;
                                    achievementData.isGet = false;
									achievementData.code = Common.Globe.g_Achievements[keys[j]][minorKeys[k]].code;
                                    m_AchievementData.Add(identity, achievementData);
                                    break;
                                }
                            }

                            if (bFind)
                            {
                                break;
                            }
                        }
                    }

                    // Marking it current makes the next save write isGet for each entry.
                    m_nVersion = kCurrentVersion;
                    break;
                case 102:
                    nCount = dataReader.ReadInt32();

                    for (int i = 0; i < nCount; ++i)
                    {
                        int identity = dataReader.ReadInt32();
                        int state = dataReader.ReadInt32();
                        bool isGet = dataReader.ReadBoolean();

                        // Same search as for 101: the inner break ends the scan of one category
                        // and bFind ends the outer loop; identities found nowhere are dropped.
                        List<int> keys = new List<int>(Common.Globe.g_Achievements.Keys);
                        for (int j = 0; j < keys.Count; ++j)
                        {
                            bool bFind = false;
                            List<int> minorKeys = new List<int>(Common.Globe.g_Achievements[keys[j]].Keys);
                            for (int k = 0; k < minorKeys.Count; ++k)
                            {
                                if (minorKeys[k] == identity)
                                {
                                    bFind = true;

                                    AchievementData achievementData = new AchievementData();

                                    achievementData.identity = identity;
                                    achievementData.state = state;
                                    achievementData.isGet = isGet;
									achievementData.code = Common.Globe.g_Achievements[keys[j]][minorKeys[k]].code;
                                    m_AchievementData.Add(identity, achievementData);
                                    break;
                                }
                            }

                            if (bFind)
                            {
                                break;
                            }
                        }
                    }

                    break;
            }
        }
	}

    /// <summary>
    /// Walks the achievements of category nType and records each unrecorded one whose value is met,
    /// meaning equal to nValue when bSameValue is set and otherwise at most nValue. New entries get
    /// state 0, isGet false and the table's code, and callback, if any, gets their identity.
    /// Example: values 10, 20 and 30 with nValue 25 record 10 and 20; with bSameValue none match.
    /// Nothing is saved here.
    /// </summary>
    public void CheckAchievement(int nType, int nValue, IntDelegate callback, bool bSameValue = false)
    {
        Dictionary<int, Common.Globe.AchievementInfo> keyStates = Common.Globe.g_Achievements[nType];

        List<int> keys = new List<int>(keyStates.Keys);
        
        for (int i = 0; i < keys.Count; ++i)
        {
            // Skipping recorded identities keeps Add from meeting an existing key and the callback
            // from firing twice.
            if (m_AchievementData.ContainsKey(keys[i]))
            {
                continue;
            }

            if (bSameValue)
            {
                if (nValue == keyStates[keys[i]].value)
                {
                    AchievementData achievementData = new AchievementData();

                    achievementData.identity = keys[i];
                    achievementData.state = 0;
                    achievementData.code = keyStates[keys[i]].code;
                    m_AchievementData.Add(keys[i], achievementData);

                    if (callback != null)
                    {
                        callback(keys[i]);
                    }
                }
            }
            else
            {
                if (nValue >= keyStates[keys[i]].value)
                {
                    AchievementData achievementData = new AchievementData();

                    achievementData.identity = keys[i];
                    achievementData.state = 0;
                    achievementData.code = keyStates[keys[i]].code;
                    m_AchievementData.Add(keys[i], achievementData);

                    if (callback != null)
                    {
                        callback(keys[i]);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Resets version, coin to 1000, top score, max mission and the hunter, item and aura lists.
	/// The tutorial flag, resurrection and pay buff counts and recorded achievements keep their
	/// values.
	/// </summary>
	public void ResetData()
	{
		m_HunterData.Clear ();
        m_ItemData.Clear();
        m_AuraData.Clear();
		
		m_nVersion = kCurrentVersion;
		m_nCoin = 1000;
		m_nTopScore = 0;
        m_nMaxMissionComplete = 0;

        // First pass keeps every avatar whose kType is not kUpgrade; only those get a hunter
        // record.
        List<int> keys = new List<int>(Common.Globe.g_AvatarAttributes.Keys);
        List<int> have = new List<int>();
        for (int i = 0; i < keys.Count; ++i)
        {
            int[] attributes = Common.Globe.g_AvatarAttributes[keys[i]];

            if (attributes[SnakeSence.PlayerAvatar.Parameter.kType] != SnakeSence.Avatar.Type.kUpgrade)
            {
                have.Add(keys[i]);
            }
        }
        
        int count = have.Count;
		for (int i = 0; i < count; ++i)
        {
            int[] attributes = Common.Globe.g_AvatarAttributes[have[i]];

			HunterData data = new HunterData();
			
			data.identity = have[i];
			// kOpenCharacter avatars start open with block 0 and all others with 1; att and def
			// keep their default of 0.
			data.block = attributes[SnakeSence.PlayerAvatar.Parameter.kType] == SnakeSence.Avatar.Type.kOpenCharacter ? 0 : 1;
			data.exp = 0;
			data.killed = 0;
			data.level = 0;

            m_HunterData.Add(data);
        }

        for (int i = 0; i < CommonRescource.Context.ItemNumber; ++i)
        {
			ItemData data = new ItemData();
			
			data.level = 0;

            m_ItemData.Add(data);
        }
        
        for (int i = 0; i < CommonRescource.Context.AuraNumber; ++i)
        {
			AuraData data = new AuraData();
			
			data.level = 0;

			m_AuraData.Add(data);
        }
	}

	/// <summary>
	/// Platform callback with the result as text. Only a value that parses to 1 resets and saves;
	/// anything else, including non-numeric text, is ignored.
	/// </summary>
	public void OnRestore(string resultString)
	{
		int	nRestore = 0;

		if (int.TryParse(resultString, out nRestore))
		{
			if (nRestore == 1)
			{
				ResetData ();
				SaveData();
				
				// Every other GameObject then gets OnRestore so it can refresh;
				// DontRequireReceiver lets objects without that method pass silently.
				UnityEngine.Object[]	gameObjects = FindObjectsOfType (typeof(GameObject));
				
				foreach (GameObject obj in gameObjects) 
				{
					if (obj != gameObject)
					{
						obj.SendMessage ("OnRestore", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}

	/// <summary>
	/// Platform callback with the commodity index as text. Indices 0 to 3 add 60000, 150000, 300000
	/// or 550000 coins. Any other integer adds nothing but still saves and reports 0; non-numeric
	/// text does neither.
	/// </summary>
	public void OnPayCommodity(string commodityName)
	{
		int nSelectCommodity = 0;

		if (int.TryParse (commodityName, out nSelectCommodity))
		{
			if (nSelectCommodity == 0)
			{
				m_nCoin += 60000;
			}
			else if (nSelectCommodity == 1)
			{
				m_nCoin += 150000;
			}
			else if (nSelectCommodity == 2)
			{
				m_nCoin += 300000;
			}
			else if (nSelectCommodity == 3)
			{
				m_nCoin += 550000;
			}

			SaveData ();

			// The store canvas is found by the page name in Common.Globe. Code 0 is sent here, 1
			// from OnPayCommodityFailed and 2 from OnPayCommodityCancel.
			GameObject.Find (Common.Globe.s_StorePage).GetComponent<Common.StoreCanvas>().OnPayCompleted (0);
		}
	}

	public void OnPayCommodityFailed(string msg)
	{
		Common.StoreCanvas		storeCanvas = GameObject.Find (Common.Globe.s_StorePage).GetComponent<Common.StoreCanvas>();
		
		storeCanvas.OnPayCompleted (1);
	}

	public void OnPayCommodityCancel(string msg)
	{
		Common.StoreCanvas		storeCanvas = GameObject.Find (Common.Globe.s_StorePage).GetComponent<Common.StoreCanvas>();
		
		storeCanvas.OnPayCompleted (2);
	}

    public bool isLoadOver
    {
        get { return m_bLoadOver; }

        set { m_bLoadOver = value; }
    }

    public int version
    {
        get { return m_nVersion; }

        set { m_nVersion = value; }
    }

    public bool completeTutorial
    {
        get { return m_bCompleteTutorial; }

        set { m_bCompleteTutorial = value; }
    }

    public int coin
    {
        get { return m_nCoin; }

        set { m_nCoin = value; }
    }
	
	public int topScore
	{
		get { return m_nTopScore; }
		
		set { m_nTopScore = value; }
	}

    public int maxMissionComplete
    {
        get { return m_nMaxMissionComplete; }

        set { m_nMaxMissionComplete = value; }
    }

    public int numResurrection
    {
        get { return m_nNumResurrection; }

        set { m_nNumResurrection = value; }
    }

    public int numPayBuff
    {
        get { return m_nNumPayBuff; }

        set { m_nNumPayBuff = value; }
    }

    /// <summary>
    /// Returned by reference; changes made through it are what SaveData writes.
    /// </summary>
    public List<HunterData> hunterData
    {
        get { return m_HunterData; }
    }

    public List<ItemData> itemData
    {
        get { return m_ItemData; }
    }

    public List<AuraData> auraData
    {
        get { return m_AuraData; }
    }

    public Dictionary<int, AchievementData> achievementData
    {
        get { return m_AchievementData; }
    }

    public MissionData missionData
    {
        get { return m_MissionData; }
    }

    public static PlayerData instance
    {
        get { return s_Instance; }
    }
}

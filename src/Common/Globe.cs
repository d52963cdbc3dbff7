/*
 * Holds game-wide static tables, constants and helpers, plus a set of small time-driven tracks
 * that move, rotate, recolor or shake a GameObject. Globe.Create must run before LoadData or
 * LoadAchievementInfo, because every table field starts null; LoadData parses binary tables into
 * id-keyed arrays, and LoadAchievementInfo regroups achievement rows by type into g_Achievements.
 * LOGD and the scene-dump helpers send text through callAndroid to a method on the current Android
 * activity. Each MovementTrack subclass keeps a run flag and only changes its owner when the
 * caller invokes Tick with the elapsed seconds, usually once per frame. SpringVarTrack has no
 * owner; the caller drives Calculate and reads position.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;


namespace Common
{
public class Globe
{
	#region Scene names
	public static string s_MainSence = "MainSence";
	public static string s_SnakeSence = "SnakeSence";
	public static string s_PrepareSence = "PrepareSence";
	public static string s_TutorialSence = "TutorialSence";
	#endregion

	#region Parameters of Data Tables
	/// <summary>
	/// Column indexes into an achievement row as stored by LoadData, which consumes the id column,
	/// so index 0 is the first column after the id.
	/// </summary>
	public struct AchievementParameter {
		public const int kType = 0;
		public const int kValue = 1;
		public const int kScore = 2;
		public const int kIcon = 3;
		public const int kCode_WP = 4;
		public const int kCode_IOS = 5;
		public const int kCode_ANDROID = 6;
		public const int kCoins = 7;
	};
	/// <summary>
	/// Column indexes into a character row from the string overload of LoadData, counted from the
	/// column after the id.
	/// </summary>
	public struct CharacterInformation {
		public const int kName = 0;
		public const int kDesc = 1;
		public const int kUpgrade = 2;
		public const int kLock = 3;
	};
	public struct AuraInformation {
		public const int kName = 0;
		public const int kDesc = 1;
	};
	public struct ItemInformation {
		public const int kName = 0;
		public const int kDesc = 1;
	};
	#endregion

	#region Max Level

	public const int kMaxAuraLevel = 4;
	public const int kMaxAuraLevel_Fight = 3;
	#endregion

	#region Coins
	/// <summary>
	/// Purchase identities accepted by ProcessUnfulfilledConsumables; each maps to the
	/// kIncreaseCoins constant with the same suffix digit.
	/// </summary>
	public const int kBuyCoins_10000 = 0;
	public const int kBuyCoins_33000 = 1;
	public const int kBuyCoins_120000 = 2;
	public const int kBuyCoins_250000 = 3;
	public const int kIncreaseCoins0 = 10000;
	public const int kIncreaseCoins1 = 33000;
	public const int kIncreaseCoins2 = 120000;
	public const int kIncreaseCoins3 = 250000;
	public const int kReviveInitialCoin = 1000;
	public const int kMaxReviveCoin = 32000;
	public const int kEnemyGold = 1;
	public const int kBossGold = 200;
	#endregion

	#region Attributes
	/// <summary>
	/// All tables are keyed by row id and stay null until Create runs; LoadData fills them.
	/// </summary>
	public static Dictionary<int, int[]> g_AvatarAttributes = null;
	public static Dictionary<int, int[]> g_ItemData = null;
	public static Dictionary<int, int[]> g_AuraData = null;
	public static Dictionary<int, string[]> g_GlobeInformation = null;
	public static Dictionary<int, string[]> g_CharacterInformation = null;
	public static Dictionary<int, string[]> g_AuraInformation = null;
	public static Dictionary<int, string[]> g_ItemInformation = null;
	public static Dictionary<int, string[]> s_AchievementInformation = null;
	#endregion

	#region Achievements
	/// <summary>
	/// One achievement row after parsing; LoadAchievementInfo fills every property from the row's
	/// text columns.
	/// </summary>
	public class AchievementInfo {
		protected int m_nValue;
		protected int m_nScore;
		protected int m_nIcon;
		protected int m_nCoins;
		protected string m_Code;
		public int value { get { return m_nValue; } set{ m_nValue = value; } }
		public int score { get { return m_nScore; } set { m_nScore = value; } }
		public int icon { get { return m_nIcon; } set { m_nIcon = value; } }
		public int coins { get { return m_nCoins; } set { m_nCoins = value; } }
		public string code { get { return m_Code; } set { m_Code = value; } }
	};
	public struct AchievementType {
		public const int kCombo = 1;
		public const int kStage = 2;
		public const int kKills = 3;
		public const int kCoins = 4;
		public const int kNoInjury = 5;
		public const int kSeparateClearance = 6;
		public const int kHeroLock = 7;
		public const int kItem = 8;
		public const int kAura = 9;
		public const int kResurrection = 10;
		public const int kPayBuff = 11;
		public const int kBomb = 12;
	}

	/// <summary>
	/// Outer key is the achievement type parsed from the kType column (an AchievementType value);
	/// inner key is the row id.
	/// </summary>
	public static Dictionary<int, Dictionary<int, AchievementInfo>> g_Achievements = null;
	public struct AchievementState {
		public const int kUnknown = -1;
		public const int kDisplay = 0;
		public const int kSubmit = 1;
		public const int kPublishing = 2;
	};
	public struct eTarget {
		public const int EMPTY = 256;
		public const int DEAD = 512;
	};
	#endregion

	#region Enumerations
	public enum Platform {
		Unknown,
		WindowsPhone,
		OpenXLive,
		Android,
		IOS,
		Editor,
		Standalone
	};

	public enum MonsterValues {
		MODEL_ID = 9
	};

	public enum Language {
		Unknown = -1,
		English = 0,
		Chinese = 1,
		ChineseSimplified = 2
	};
	
	public enum GlobeInformation {
		Unknown = -1,
		IntroductionArray = 0,
		AvoidWalls = 1,
		SwipeRight = 2,
		SwipeDown = 3,
		AttackTips = 4,
		GoodJob = 5,
		EndTutorial = 6,
		IntroductionOperation = 7,
		IntroductionGrowArray = 8,
		IntroductionWalls = 9,
		EndTutorial_0 = 10,
		AttackEnhancement = 11,
		PrepareSenceQuit = 12,
		LoserTips = 13,
		AchievementProgress = 17,
		AchievementCongratulations = 18,
		ConnectGameCenter = 19
	};
	
	public enum Billboard {
		Normal,
		Interstitial
	};

	/// <summary>
	/// Each non-negative value indexes s_DirectionAction, e.g. Left = 2 gives "Left".
	/// </summary>
	public enum Direction
	{
		Unknown = -1,
		Right = 0,
		Forward = 1,
		Left = 2,
		Backward = 3
	};

	public enum BuffType {
		Attack = 0,
		AttackInterval = 1,
		Defense = 2,
		Cure = 3,
		Speed = 4,
		Max = 5
	};

	public enum PayResult {
		Success,
		Failed,
		Cancel
	};
	#endregion

	#region Default value
	public static readonly string s_StorePage = "StorePage";
	
	/// <summary>
	/// Builds a jar URL into the assets folder of the package found at Application.dataPath; the
	/// "!/" separates the archive from the path inside it.
	/// </summary>
	public static readonly string kAssetsURL = "jar:file://" + Application.dataPath + "!/assets/";
	public static readonly string kPersistentAssetsURL = Application.persistentDataPath;
	
	public static bool s_bPayEnabled = true;
	public static bool s_bThirdPartyShop = false;
	public static bool s_bShowAchievementTips = true;	

	public static Language s_CurrentLanguage = Language.Unknown;
	public static Platform s_CurrentPlatform = Platform.Android;
	public static string s_LanguageCode = string.Empty;
	
	public static int s_nUnfulfilledCoin = 0;
	
	public static float s_fDefaultResolutionWidth = 960;
	public static float s_fDefaultResolutionHeight = 640;
	
	/// <summary>
	/// Static rather than const, so it can be changed while the game runs, unlike kBossExp.
	/// </summary>
	public static int kEnemyExp = 5;
	public const int kBossExp = 100;

	public static readonly string[] s_DirectionAction = new string[]{"Right", "Forward", "Left", "Backward"};
	/// <summary>
	/// Seven names; indexes 3 and 4 both give "Snowfield".
	/// </summary>
	public static readonly string[] s_SpaceName = new string[]{ "Forest", "Graveyard", "Gehenna", "Snowfield", "Snowfield", "Island", "Spaceport" };

	public static int s_nNumCharacters = 0;

	public const int kLeaderboard_TopScore = 0;
	#endregion

	#region Functions
	/// <summary>
	/// Replaces every table with a new empty dictionary, so calling it again drops anything loaded
	/// before.
	/// </summary>
	public static void Create()
	{	
		g_AvatarAttributes = new Dictionary<int, int[]>();
		g_ItemData = new Dictionary<int, int[]>();
		g_AuraData = new Dictionary<int, int[]>();
		g_GlobeInformation = new Dictionary<int, string[]>();
		g_CharacterInformation = new Dictionary<int, string[]>();
		g_AuraInformation = new Dictionary<int, string[]>();
		g_ItemInformation = new Dictionary<int, string[]>();
		s_AchievementInformation = new Dictionary<int, string[]>();
		g_Achievements = new Dictionary<int, Dictionary<int, AchievementInfo>>();
	}

	/// <summary>
	/// Format: an Int32 row count, an Int32 column count that includes the id column, then per row
	/// an Int32 id and count-1 Int32 values. Header (2, 3) with rows (5, 10, 20) and (7, 30, 40)
	/// gives {5: [10, 20], 7: [30, 40]}. A column count of 1 yields empty arrays. dataDict must
	/// already exist, e.g. from Create.
	/// </summary>
	public static void LoadData( byte[] fileData, ref Dictionary<int, int[]> dataDict ) {
		MemoryStream stream = new MemoryStream(fileData);
		BinaryReader reader = new BinaryReader(stream);
		
		int iLines = reader.ReadInt32();
		int iDataCount = reader.ReadInt32();
		
		for( int i = 0; i < iLines; ++i ) {
			int iItemId = reader.ReadInt32();
			int[] data = new int[iDataCount-1];
			
			for( int j = 1; j < iDataCount; j++ ) {
				data[j-1] = reader.ReadInt32();
			}
			
			// A repeated id keeps its first row; the later row is still read in full so the stream
			// stays aligned for the rows after it.
			if( !dataDict.ContainsKey(iItemId) ) {
				dataDict.Add( iItemId, data );
			}
		}
		
		reader.Close();
		stream.Close();
	}

	/// <summary>
	/// Same layout as the int overload, but every cell is a BinaryReader length-prefixed string and
	/// the id cell is text parsed by int.Parse, which throws on a non-numeric id.
	/// </summary>
	public static void LoadData( byte[] fileData, ref Dictionary<int, string[]> dataList ) {
		MemoryStream stream = new MemoryStream(fileData);
		BinaryReader reader = new BinaryReader(stream);
		
		int iLines = reader.ReadInt32();
		int iDataCount = reader.ReadInt32();
		
		for( int i = 0; i < iLines; ++i ) {
			int iItemId = int.Parse(reader.ReadString());
			string[] data = new string[iDataCount-1];
			
			for( int j = 1; j < iDataCount; j++ ) {
				data[j-1] = reader.ReadString();
			}
			
			if( !dataList.ContainsKey(iItemId) ) {
				dataList.Add( iItemId, data );
			}
		}
		
		reader.Close();
		stream.Close();
	}

	/// <summary>
	/// Clears g_Achievements and rebuilds it from string rows such as s_AchievementInformation. A
	/// row with id 101 whose type column reads "3" ends up at g_Achievements[3][101]. Only the
	/// Android code column is kept. Source keys are unique, so the inner Add never meets a
	/// duplicate. Needs Create first.
	/// </summary>
	public static void LoadAchievementInfo( Dictionary<int, string[]> dataDict ) {
		g_Achievements.Clear();

		List<int> keyList = new List<int>(dataDict.Keys);
		for( int k = 0; k < keyList.Count; k++) {
			string[] data = dataDict[keyList[k]];
			
			int type = int.Parse(data[AchievementParameter.kType]);
			Dictionary<int, AchievementInfo> infoDictionary = null;
			if( !g_Achievements.ContainsKey(type) ) {
				infoDictionary = new Dictionary<int, AchievementInfo>();
				g_Achievements.Add(type, infoDictionary);
			}else{
				infoDictionary = g_Achievements[type];
			}
			
			AchievementInfo info = new AchievementInfo();
			info.value = int.Parse(data[AchievementParameter.kValue]);
			info.score = int.Parse(data[AchievementParameter.kScore]);
			info.icon = int.Parse(data[AchievementParameter.kIcon]);
			info.coins = int.Parse(data[AchievementParameter.kCoins]);
			info.code = data[AchievementParameter.kCode_ANDROID];
			infoDictionary.Add(keyList[k], info);

		}
	}
	
	/// <summary>
	/// Adds the coin amount for a purchase identity to s_nUnfulfilledCoin; unknown identities
	/// change nothing. Calling with 1 and then 3 leaves 33000 + 250000 = 283000 pending. Nothing
	/// here resets the total, so whoever credits the coins must clear it.
	/// </summary>
	public static void ProcessUnfulfilledConsumables(int nIdentity)
	{		
		switch (nIdentity) {
		case kBuyCoins_10000:
			s_nUnfulfilledCoin += Globe.kIncreaseCoins0;
			break;
		case kBuyCoins_33000:
			s_nUnfulfilledCoin += Globe.kIncreaseCoins1;
			break;
		case kBuyCoins_120000:
			s_nUnfulfilledCoin += Globe.kIncreaseCoins2;
			break;
		case kBuyCoins_250000:
			s_nUnfulfilledCoin += Globe.kIncreaseCoins3;
			break;
		}	
	}

	/// <summary>
	/// Sends text to the activity's LOGD method in chunks of at most 3000 characters. A
	/// 7000-character string goes out as 3000, 3000 and 1000; a string of exactly 3000 characters,
	/// or an empty one, goes out in a single call.
	/// </summary>
	public static void LOGD( string str ) {
		int nMaxLengthPerLine = 3000;
		string strBuf = "";
		while (str.Length > nMaxLengthPerLine) {
			strBuf = str.Substring(0,nMaxLengthPerLine);
			callAndroid( "LOGD", strBuf );
			str = str.Substring(nMaxLengthPerLine);
		}
		callAndroid( "LOGD", str );
	}
	
	/// <summary>
	/// Fetches the current activity from UnityPlayer over JNI and calls the named method with one
	/// string argument, so it only works in an Android player whose activity declares that method.
	/// The using declarations release both JNI references when the method returns.
	/// </summary>
	public static void callAndroid( string methodName, string sParam ) {
		using AndroidJavaClass jc = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>( "currentActivity" );
		jo.Call( methodName, sParam );
	}
	
	/// <summary>
	/// Produces text such as "(UnityEngine.Transform, UILabel(Hi))", adding label text or sprite
	/// name after those two types. The check compares the full type name, so it matches only a type
	/// whose full name is exactly that text. Every GameObject has a Transform, so at least one ", "
	/// is present for the trim below to remove.
	/// </summary>
	public static string serializeGameObject(GameObject obj) {
		string serialization = "(";
		foreach (Component component in obj.GetComponents<Component>() ) {
			if( string.Compare( component.GetType().ToString(), "UILabel" ) == 0 )
				serialization = serialization + component.GetType() + "(" + (component as UILabel).text + "), ";
			else if( string.Compare( component.GetType().ToString(), "UISprite" ) == 0 )
				serialization = serialization + component.GetType() + "(" + (component as UISprite).spriteName + "), ";
			else
				serialization = serialization + component.GetType() + ", ";
		}
		serialization = serialization.Substring(0,serialization.Length-2);
		serialization += ")";
		return serialization;
	}
	
	/// <summary>
	/// Recurses down the hierarchy but logs leaves only; each logged line carries the whole
	/// ancestor chain joined by "--&gt;", e.g. "A(...)--&gt;B(...)" for leaf B under root A.
	/// </summary>
	public static void displayObjTree(GameObject obj, string prefix) {
		if( obj.transform.childCount == 0 ) {
			LOGD( prefix + obj.name + serializeGameObject(obj) );
		} else {
			string nextPrefix = prefix + obj.name + serializeGameObject(obj) + "-->";
			foreach( Transform child in obj.transform ) {
				displayObjTree(child.gameObject, nextPrefix);
			}
		}
	}
	
	/// <summary>
	/// FindObjectsOfType yields active objects only; many of them share a root, so the HashSet
	/// keeps each root once before its tree is dumped.
	/// </summary>
	public static void displayRootStructure() {
		HashSet<GameObject> rootSet = new HashSet<GameObject>();
		foreach( GameObject obj in Component.FindObjectsOfType<GameObject>() ) {
			rootSet.Add(obj.transform.root.gameObject);
		}
		
		foreach (GameObject root in rootSet) {
			displayObjTree(root, "");
		}
	}
	
	public static void printStack()
	{
		// Goes through LOGD, so long traces are split into chunks.
		LOGD( System.Environment.StackTrace );
	}
	
	/// <summary>
	/// Blanks the text of every active UILabel in the loaded scenes.
	/// </summary>
	public static void test() {
		foreach (UILabel element in Component.FindObjectsOfType<UILabel>()) {
			element.text = "";
		}
	}
	
	/// <summary>
	/// Offsets a transform in screen space of the first entry in Camera.allCameras: x and y move in
	/// pixels, z changes the distance from the camera. Throws if no camera is enabled.
	/// </summary>
	public static void changePosition(Transform trans, Vector3 delta) {
		Vector3 scnPos = Camera.allCameras[0].WorldToScreenPoint(trans.position);
		scnPos.x += delta.x;
		scnPos.y += delta.y;
		scnPos.z += delta.z;
		trans.position = Camera.allCameras[0].ScreenToWorldPoint(scnPos);
	}
	#endregion
};

/// <summary>
/// Base for per-frame tracks: stores the owner and run flag, and its Tick does nothing. Subclasses
/// advance only while run is true and read the owner on every tick.
/// </summary>
public class MovementTrack
{
	protected bool m_bRunning;
	protected GameObject m_Owner;

	public GameObject owner { get { return m_Owner; } set { m_Owner = value; } }
	public bool run { get { return m_bRunning; } set { m_bRunning = value; } }

	public MovementTrack( GameObject owner ) {
		m_Owner = owner;
		m_bRunning = false;
	}

	public virtual void Tick( float fTime ) {
	}
};

/// <summary>
/// Moves the owner in a straight line at constant speed and never stops on its own. Create leaves
/// it stopped, so run must be set true afterwards.
/// </summary>
public class LineTrack : MovementTrack
{
	protected float m_fVelocity;
	protected Vector3 m_vDirection;
	
	public LineTrack( GameObject owner ) : base( owner ) {
	}
	
	public override void Tick( float fTime ) {
		if( m_bRunning ) {
			// Velocity 2 and a 0.5-second tick move the owner 1 unit.
			m_Owner.transform.position += m_vDirection * m_fVelocity * fTime;
		}
	}
	
	public static LineTrack Create( GameObject owner, Vector3 vDirection, float fVelocity ) {
		LineTrack track = new LineTrack( owner );
		track.m_fVelocity = fVelocity;
		track.m_vDirection = vDirection;
		// Normalizing lets velocity alone set the speed; a zero or near-zero vector stays zero, so
		// the owner does not move.
		track.m_vDirection.Normalize();
		
		return track;
	}

	public static LineTrack Create( GameObject owner, Vector3 vStart, Vector3 vEnd, float fVelocity ) {
		LineTrack track = new LineTrack( owner );
		track.m_fVelocity = fVelocity;
		track.m_vDirection = vEnd - vStart;
		track.m_vDirection.Normalize();
		
		return track;
	}

	public static LineTrack Create( GameObject owner, GameObject target, float fVelocity ) {
		LineTrack track = new LineTrack( owner );
		track.m_fVelocity = fVelocity;
		// The direction is taken once, so later movement of the target is not followed.
		track.m_vDirection = target.transform.position - owner.transform.position;
		track.m_vDirection.Normalize();
		
		return track;
	}
};

/// <summary>
/// Straight-line motion whose speed changes by a fixed acceleration per second; unlike LineTrack,
/// every Create starts it running through Move.
/// </summary>
public class LineAccTrack : MovementTrack
{
	protected float m_fVelocity;
	protected float m_fAcceleration;
	protected Vector3 m_vDirection;
	
	public LineAccTrack( GameObject owner ) : base( owner ) {
	}
	
	public override void Tick( float fTime ) {
		if( !m_bRunning ) {
			return;
		}
		
		// Distance uses the mean of the old and new speed, exact for constant acceleration. Speed
		// 2, acceleration 4 and a 0.5-second tick give new speed 4 and distance 0.5 * (2 + 4) *
		// 0.5 = 1.5. Speed is not clamped, so a negative acceleration eventually reverses the
		// motion.
		float fCurVelocity = m_fVelocity + m_fAcceleration * fTime;		
		float fDistance = 0.5f * (m_fVelocity + fCurVelocity) * fTime;
		m_fVelocity = fCurVelocity;

		m_Owner.transform.position += fDistance * m_vDirection;
	}

	/// <summary>
	/// Restarts the track with new speed and acceleration; these overloads differ only in how they
	/// form the direction.
	/// </summary>
	public void Move( Vector3 vDirection, float fVelocity, float fAcceleration ) {
		m_bRunning = true;
		m_fVelocity = fVelocity;
		m_fAcceleration = fAcceleration;
		m_vDirection = vDirection;
		m_vDirection.Normalize();
	}

	public void Move( Vector3 vStart, Vector3 vEnd, float fVelocity, float fAcceleration ) {
		m_bRunning = true;
		m_fVelocity = fVelocity;
		m_fAcceleration = fAcceleration;
		m_vDirection = vEnd - vStart;
		m_vDirection.Normalize();
	}

	public void Move( GameObject target, float fVelocity, float fAcceleration ) {
		m_bRunning = true;
		m_fVelocity = fVelocity;
		m_fAcceleration = fAcceleration;
		// Uses the owner's position at the moment of the call.
		m_vDirection = target.transform.position - m_Owner.transform.position;
		m_vDirection.Normalize();
	}
		
	public static LineAccTrack Create( GameObject owner, Vector3 vDirection, float fVelocity, float fAcceleration ) {
		LineAccTrack track = new LineAccTrack( owner );
		track.Move( vDirection, fVelocity, fAcceleration );

		return track;
	}
	
	public static LineAccTrack Create( GameObject owner, Vector3 vStart, Vector3 vEnd, float fVelocity, float fAcceleration ) {
		LineAccTrack track = new LineAccTrack( owner );
		track.Move( vStart, vEnd, fVelocity, fAcceleration );
		
		return track;
	}

	public static LineAccTrack Create( GameObject owner, GameObject target, float fVelocity, float fAcceleration ) {
		LineAccTrack track = new LineAccTrack( owner );
		track.Move( target, fVelocity, fAcceleration );
		
		return track;
	}
};

/// <summary>
/// Moves the owner linearly from m_Start to m_End over m_fDuration seconds, then stops.
/// </summary>
public class DestinationTrack : MovementTrack
{
	public DestinationTrack( GameObject owner ) : base( owner ) {
	}
	
	protected Vector3 m_Start, m_End;
	protected float m_fRunningTime, m_fDuration;

	public override void Tick( float fTime ) {
		if( !m_bRunning ) {
			return;
		}
		
		m_fRunningTime += fTime;
		// Duration 2 with 0.5-second ticks gives ratios 0.25, 0.5, 0.75, then 1, where the track
		// stops at m_End.
		float fRatio = m_fRunningTime / m_fDuration;
		
		if (fRatio >= 1.0f) {
			fRatio = 1.0f;
			m_bRunning = false;
		}
		
		m_Owner.transform.position = Vector3.Lerp( m_Start, m_End, ( fRatio > 1.0f ? 1.0f : fRatio ) );
	}

	/// <summary>
	/// Places the owner at a given fraction directly, with no clamping, so values outside 0..1 go
	/// past the ends; the timer and run flag are left alone.
	/// </summary>
	public void Lerp( float fLerp ) {
		m_Owner.transform.position = m_Start + fLerp * ( m_End - m_Start );
	}
	
	public void MoveTo( Vector3 start, Vector3 end, float fDuration ) {
		m_bRunning = true;
		m_Start = start;
		m_End = end;
		m_fDuration = fDuration;
		m_fRunningTime = 0;
	}
};

/// <summary>
/// Turns the owner from m_Start to m_End over m_fDuration seconds with Quaternion.Lerp, then stops
/// at m_End.
/// </summary>
public class RotateTrack : MovementTrack
{
	public RotateTrack( GameObject owner ) : base( owner ) {
	}

	protected Quaternion m_Start, m_End;
	protected float m_fRunningTime, m_fDuration;

	public override void Tick( float fTime ) {
		if( !m_bRunning ) {
			return;
		}

		float fLerp = 0.0f;
		m_fRunningTime += fTime;
		if( m_fRunningTime >= m_fDuration) {
			fLerp = 1.0f;
			m_bRunning = false;
		} else {
			fLerp = m_fRunningTime / m_fDuration;
		}
		m_Owner.transform.rotation = Quaternion.Lerp( m_Start, m_End, fLerp );
	}

	public void Rotate( Quaternion start, Quaternion end, float fDuration ) {
		m_bRunning = true;
		m_Start = start;
		m_End = end;
		m_fDuration = fDuration;
		m_fRunningTime = 0;
	}
};

/// <summary>
/// Moves the owner along an arc from m_Start to m_Start + m_Forward over m_fDuration, lifted along
/// m_Up.
/// </summary>
public class ParabolaTrack : MovementTrack
{
	public ParabolaTrack( GameObject owner ) : base( owner ) {
	}

	protected Vector3 m_Start, m_End, m_Forward, m_Up;
	protected float m_fTorque, m_fRunningTime, m_fDuration;

	public override void Tick( float fTime ) {
		if( !m_bRunning ) {
			return;
		}
				
		float fLerp = 0.0f;
		m_fRunningTime += fTime;		
		if( m_fRunningTime >= m_fDuration ) {
			fLerp = 1.0f;
			m_bRunning = false;
		} else {
			fLerp = m_fRunningTime / m_fDuration;
		}

		// The sine term is 0 at both ends and peaks at the midpoint: torque 3 at fLerp 0.5 lifts
		// the owner 3 lengths of m_Up. m_Up is not normalized, so its length scales the height.
		m_Owner.transform.position = m_Start + fLerp * m_Forward + Mathf.Sin( fLerp * Mathf.PI ) * m_fTorque * m_Up;
	}

	/// <summary>
	/// Same formula as Tick at a chosen fraction, without touching the timer or run flag.
	/// </summary>
	public void Lerp( float fLerp ) {
		m_Owner.transform.position = m_Start + fLerp * m_Forward + Mathf.Sin( fLerp * Mathf.PI ) * m_fTorque * m_Up;
	}
	
	public void Run( Vector3 start, Vector3 end, Vector3 upDirection, float fTorque, float fDuration ) {
		m_bRunning = true;
		m_Start = start;
		m_End = end;
		m_Forward = end - m_Start;
		m_Up = upDirection;
		m_fTorque = fTorque;
		m_fDuration = fDuration;	
		m_fRunningTime = 0;
	}
};

/// <summary>
/// Linear move between two points that starts running in its constructor, unlike DestinationTrack.
/// </summary>
public class P2PTrack : MovementTrack
{
	protected Vector3 m_vStart, m_vEnd;
	protected float m_fRunningTime, m_fTotalTime;

	public P2PTrack( GameObject owner, Vector3 vStart, Vector3 vEnd, float fTotalTime ) : base( owner ) {
		m_vStart = vStart;
		m_vEnd = vEnd;
		m_fTotalTime = fTotalTime;

		m_fRunningTime = 0.0f;
		m_bRunning = true;
	}

	public override void Tick( float fTime ) {
		if( !m_bRunning ) {
			return;
		}

		m_fRunningTime += fTime;
		float fLerp = m_fRunningTime / m_fTotalTime;
		if( fLerp >= 1.0f ) {
			fLerp = 1.0f;
			m_bRunning = false;
		}

		m_Owner.transform.position = Vector3.Lerp( m_vStart, m_vEnd, fLerp );
	}
};

/// <summary>
/// Blends from m_cStart to m_cEnd and sends each color to the owner's components as a SetColor
/// message; a missing receiver is ignored. When time runs out it sends m_cInitial, not m_cEnd.
/// </summary>
public class ColorTrack : MovementTrack
{
	protected Color m_cStart;
	protected Color m_cEnd;
	protected Color m_cInitial;
	protected float m_fRunningTime;
	protected float m_fTotalTime;

	public ColorTrack( GameObject owner, Color cStart, Color cEnd, Color cInitial, float fTotalTime ) : base( owner ) {
		m_cStart = cStart;
		m_cEnd = cEnd;
		m_cInitial = cInitial;
		m_fTotalTime = fTotalTime;
		
		m_fRunningTime = 0.0f;
		m_bRunning = false;		
	}
	
	public override void Tick( float fTime ) {
		if( !m_bRunning ) {
			return;
		}

		Color cColor = m_cStart;
		m_fRunningTime += fTime;
		float fLerp = m_fRunningTime / m_fTotalTime;
		if( fLerp >= 1.0f ) {
			fLerp = 1.0f;
			m_bRunning = false;
			cColor = m_cInitial;
		} else {
			cColor = Color.Lerp( m_cStart, m_cEnd, fLerp );
		}
	
		m_Owner.SendMessage("SetColor", cColor, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Has effect only while stopped, so calling it during a fade does not restart it.
	/// </summary>
	public void Start() {
		if( !m_bRunning ) {
			m_fRunningTime = 0.0f;
			m_bRunning = true;
		}
	}
};

/// <summary>
/// Swings the owner's color back and forth between two colors for as long as it runs, starting on
/// construction.
/// </summary>
public class ColorAround : MovementTrack
{
	protected Color m_Color0;
	protected Color m_Color1;
	protected float m_fRunningTime;
	protected float m_fTotalTime;

	public ColorAround( GameObject owner, Color color0, Color color1, float fTotalTime ) : base( owner ) {
		m_Color0 = color0;
		m_Color1 = color1;
		m_fTotalTime = fTotalTime;

		m_fRunningTime = 0.0f;
		m_bRunning = true;
	}

	public override void Tick( float fTime ) {
		if( !m_bRunning ) {
			return;
		}
		
		m_fRunningTime += fTime;
		float fLerp = m_fRunningTime / m_fTotalTime;
		// On finishing a pass the ends swap and the leftover carries over: period 1 and running
		// time 1.25 give fLerp 0.25 and running time 0.25, heading back toward the old start
		// color.
		if( fLerp >= 1.0f ) {
			Color temp = m_Color0;
			m_Color0 = m_Color1;
			m_Color1 = temp;
			fLerp -= 1.0f * ( int )fLerp;
			m_fRunningTime -= m_fTotalTime;
		}
		
		Color cColor = Color.Lerp( m_Color0, m_Color1, fLerp );		
		m_Owner.SendMessage("SetColor", cColor, SendMessageOptions.DontRequireReceiver);	
	}
};

/// <summary>
/// Shakes the owner from origin to origin + fLerp * direction and back nShakeCount times within
/// fTotalTime, then snaps it back to the origin and stops.
/// </summary>
public class BumpTrack : MovementTrack
{
	public BumpTrack( GameObject owner, Vector3 vOrigin, Vector3 vDirection, float fLerp, int nShakeCount, float fTotalTime ) : base( owner ) {
		m_vOrigin = vOrigin;
		m_vDirection = vDirection;
		m_vDestination = vOrigin + fLerp * vDirection;
		m_nShakeCount = nShakeCount;
		m_fTotalTime = fTotalTime;
		
		m_fRunningTime = 0.0f;
		m_bRunning = true;
	}

	public override void Tick( float fTime ) {
		if( !m_bRunning ) {
			return;
		}

		m_fRunningTime += fTime;
		float fLerp = m_fRunningTime / m_fTotalTime;
		if( fLerp >= 1.0f ) {
			fLerp = 1.0f;
			m_Owner.transform.position = m_vOrigin;
			m_bRunning = false;
		} else {
			// Scales progress to half-shakes, then removes the largest even whole number, leaving
			// a phase in 0..2: up to 1 moves out, above 1 moves back. With 2 shakes in 1 second,
			// time 0.6 gives 2.4, phase 0.4 outward; time 0.8 gives 3.2, phase 1.2, 0.2 of the way
			// back.
			fLerp *= m_nShakeCount << 1;
			int nHalfShakes = (int)fLerp;
			fLerp -= ( nHalfShakes % 2 == 0 ? nHalfShakes : nHalfShakes - 1 );
			if( fLerp <= 1.0f ) {
				m_Owner.transform.position = Vector3.Lerp( m_vOrigin, m_vDestination, fLerp );
			} else {
				m_Owner.transform.position = Vector3.Lerp( m_vDestination, m_vOrigin, fLerp - 1.0f );
			}
		}		
	}
	
	/// <summary>
	/// The next Tick, whatever its fTime, reaches the end branch, puts the owner at the origin and
	/// stops.
	/// </summary>
	public void Over() {
		m_fRunningTime = m_fTotalTime;
	}

	/// <summary>
	/// The initializer runs before the constructor body, which then replaces the value.
	/// </summary>
	protected int m_nShakeCount = 1;
	protected Vector3 m_vOrigin, m_vDestination;
	protected Vector3 m_vDirection;
	protected float m_fRunningTime;
	protected float m_fTotalTime;
};

//based on mass spring system
public class SpringVarTrack
{
	protected bool m_bRunning;
	protected Vector3 m_vOrigin;
	protected Vector3 m_vDirection;
	protected Vector3 m_vFinal;
	protected float m_fCycles;
	protected float m_fRunningTime;
	protected float m_fTotalTime;

	/// <summary>
	/// Leaves the track stopped and position at the zero vector until Run is called, or run is set
	/// and Calculate runs.
	/// </summary>
	public SpringVarTrack( Vector3 vOrigin, Vector3 vDirection, float fCycles, float fTotalTime ) {
		m_vOrigin = vOrigin;
		m_vDirection = vDirection;
		m_fCycles = fCycles;
		m_fTotalTime = fTotalTime;

		m_fRunningTime = 0.0f;
		m_bRunning = false;
	}

	public void Calculate( float fTime ) {
		if( m_bRunning ) {
			m_fRunningTime += fTime;
			if( m_fRunningTime >= m_fTotalTime ) {
				m_vFinal = m_vOrigin;
				m_bRunning = false;
			} else {
				float fX = m_fRunningTime * m_fCycles;
				// A decaying cosine with x = time * cycles: x = 0 gives 0.5, x = 1 about -0.389, x
				// = 2 about 0.303, each times m_vDirection. One full swing spans 2 in x, so
				// fCycles 1 takes 2 seconds per swing.
				float fVar = 0.5f * Mathf.Exp( -0.25f * fX ) * Mathf.Cos( Mathf.PI * fX );
				m_vFinal = m_vOrigin + fVar * m_vDirection;
			}
		}
	}

	public bool run {
		get{ return m_bRunning; }
		set{ m_bRunning = value; }
	}
	public Vector3 position {
		get{ return m_vFinal; }
	}
	/// <summary>
	/// Sets position to the origin at once; the first Calculate then moves it to nearly origin +
	/// 0.5 * direction.
	/// </summary>
	public void Run( Vector3 vOrigin, Vector3 vDirection, float fCycles, float fTotalTime ) {
		m_vOrigin = vOrigin;
		m_vDirection = vDirection;
		m_vFinal = vOrigin;
		m_fCycles = fCycles;
		m_fTotalTime = fTotalTime;

		m_fRunningTime = 0.0f;
		m_bRunning = true;
	}
};
}

/*
 * Holds the snake scene's shared constants and static resource tables. These are prefab path
 * arrays, Object arrays that LoadPrefabs fills by matching position, single prefab slots and three
 * int-keyed config dictionaries. All of it is static, so every caller shares one copy. Create
 * makes the empty dictionaries, LoadRescoures fills the prefab slots through Common.RezManager,
 * and Destroy nulls those slots again. Until LoadPrefabs runs, every loaded slot reads null. The
 * nested structs hold only named integer constants.
 */
using UnityEngine;
using System.Collections.Generic;
using SenceSystem;
using SnakeSence.AttackSystem;

namespace SnakeSence
{
	/// <summary>
	/// All members are constants, statics or nested types, so callers use the class without an
	/// instance.
	/// </summary>
	public class Context 
	{
		/// <summary>
		/// Values 0 to 4 run in step with the five entries of s_DebuffPrefabFile by position.
		/// Unknown, at -1, is not a valid index into that array.
		/// </summary>
		public enum Debuff
		{
			Unknown = -1,
			Bundle = 0,	// 状态：捆绑
			Frozen = 1,	// 状态：冰冻
			FrozenBullet = 2,	// 状态：冰冻子弹
			Bubble = 3,	// 状态：冒泡（毒）
			SlowLine = 4,	// 状态：毒
			/// <summary>
			/// Equals the entry count of s_DebuffPrefabFile, so a loop up to Max stays inside that
			/// array and inside s_DebuffPrefab once loaded.
			/// </summary>
			Max = 5,		
		}
		/// <summary>
		/// 攻击类型
		/// </summary>
		public struct AttackType
		{
			/// <summary>
			/// 单体
			/// </summary>
			public const int kSingle = 1;
			/// <summary>
			/// 大范围
			/// </summary>
			public const int kShared = 2;
			/// <summary>
			/// 群体
			/// </summary>
			public const int kGroup = 3;
		}
		
		/// <summary>
		/// 语言类型。
		/// </summary>
		public struct LanguageType
		{
			/// <summary>
			/// 中文
			/// </summary>
			public const int cn = 0;
			/// <summary>
			/// 英文
			/// </summary>
			public const int en = 1;
		};
		/// <summary>
		/// 贪吃蛇图块间隔（正方体，边长为0.2）。
		/// </summary>
		public const float kGridSpacing	= 0.2f;
		/// <summary>
		/// 场景水平方向格子数量（蛇头起始位置格子ID=1）。
		/// </summary>
		public const int kHorizontalGrid = 3;
		/// <summary>
		/// 场景垂直方向格子数量（蛇头起始位置格子ID=1）。
		/// </summary>
		public const int kVerticalGrid	= 3;
		/// <summary>
		/// 攻击特效标记。
		/// </summary>
		public const int kAttackEffectMark = 0;
		/// <summary>
		/// 击中特效标记。
		/// </summary>
		public const int kHitEffectMark = 256;
		/// <summary>
		/// 子弹标记。
		/// </summary>
		public const int kBulletMark = 512;
		/// <summary>
		/// 死亡特效标记。
		/// </summary>
		public const int kDieEffectMark = 768;
		/// <summary>
		/// 玩家传送门名称。
		/// </summary>
		public const string kPlayerPortal = "PlayerPortal";
		/// <summary>
		/// 空间标识，用于判定玩家所属格子（0,1,2,3,4,5）。
		/// </summary>
		public static readonly int[] s_SpaceIdentity = new int[]{ 0, 4, 2, 1, 3, 5 };
		/// <summary>
		/// 玩家光环预设。
		/// </summary>
		public static readonly string[] s_PlayerAuraPrefabFile = 
			new string[]{ "Z-Prefabs/aura/Aura0",
						  "Z-Prefabs/aura/Aura1",
						  "Z-Prefabs/aura/Aura2",
						  "Z-Prefabs/aura/Aura3" };
		/// <summary>
		/// 警卫光环预设。
		/// </summary>
		public static readonly string[] s_GuardAuraPrefabFile = 
			new string[]{ "Z-Prefabs/aura/Aura_Boss",
						  "Z-Prefabs/aura/Aura_Boss" };
		/// <summary>
		/// 子弹预设。
		/// </summary>
		public static readonly string[] s_BulletPrefabFile = 
			new string[]{ "Z-Prefabs/bullet/bullet0", 
						  "Z-Prefabs/bullet/bullet1", 
						  "Z-Prefabs/bullet/bullet2",
						  "Z-Prefabs/bullet/bullet3", 
						  "Z-Prefabs/bullet/bullet4",  
						  "Z-Prefabs/bullet/bullet5", 
						  "Z-Prefabs/bullet/bullet6",
						  "Z-Prefabs/bullet/bullet7",
						  "Z-Prefabs/bullet/bullet8",
						  "Z-Prefabs/bullet/bullet9",
						  "Z-Prefabs/bullet/bullet10",
						  "Z-Prefabs/bullet/bullet11",
						  "Z-Prefabs/bullet/bullet12",
						  "Z-Prefabs/bullet/bullet13",
						  "Z-Prefabs/bullet/bullet14",
						  "Z-Prefabs/bullet/bullet15",
						  "Z-Prefabs/bullet/bullet16",
						  "Z-Prefabs/bullet/bullet17",
						  "Z-Prefabs/bullet/bullet18",
						  "Z-Prefabs/bullet/bullet19"};
		/// <summary>
		/// 攻击特效预设。
		/// </summary>
		public static readonly string[] s_AttackEffectPrefabFile = 
			new string[]{ "Z-Prefabs/fx/AttackEffect0",
						"Z-Prefabs/fx/AttackEffect2",
						  "Z-Prefabs/fx/zhanshendao",
						"Z-Prefabs/fx/AttackEffect3",
						  "Z-Prefabs/fx/xiezhu",
						  "Z-Prefabs/fx/jianqi", 
						  "Z-Prefabs/fx/shuangdao",
						  "Z-Prefabs/fx/dajian",	
						  "Z-Prefabs/fx/LaserEmitter", 
						  "Z-Prefabs/fx/liandao",
						  "Z-Prefabs/fx/huoquan", 
						  "Z-Prefabs/fx/Poison", 
						  "Z-Prefabs/fx/liandao_0",       
						 "Z-Prefabs/fx/dadianqiu",         
					   "Z-Prefabs/fx/shuangdao_0"};
		/// <summary>
		/// 击中特效预设。
		/// </summary>
		public static readonly string[] s_HitEffectPrefabFile = 
			new string[]{ "Z-Prefabs/fx/qiege04", 
						  "Z-Prefabs/fx/mabi02",	
						  "Z-Prefabs/fx/chui",
						  "Z-Prefabs/fx/dian1",
						  "Z-Prefabs/fx/BOSSdian",		
						  "Z-Prefabs/fx/shuishuxing",
					      "Z-Prefabs/fx/huoshuxing",
						  "Z-Prefabs/fx/bingshuxing",
						  "Z-Prefabs/fx/baoxie", 
						  "Z-Prefabs/fx/BOOM03",
						  "Z-Prefabs/fx/duyao",
						  "Z-Prefabs/fx/DAJIAN01",	
						  "Z-Prefabs/fx/leishuxing",	
						  "Z-Prefabs/fx/baozhazidan",
						  "Z-Prefabs/fx/zidanB",	
					  "Z-Prefabs/fx/AutoBomb",
					 "Z-Prefabs/fx/ReplyBlood",
					    "Z-Prefabs/fx/zhadanB",	
						  "Z-Prefabs/fx/Fire",
					  "Z-Prefabs/fx/ufodaji",
				   "Z-Prefabs/fx/ufodajiBOSS"};
		/// <summary>
		/// 物品范围预设。
		/// </summary>
		public static readonly string[] s_ItemCirclePrefabFile = 
			new string[]{ "Z-Prefabs/fx/BombCircle",
						  "Z-Prefabs/fx/MagnetCircle" };
		/// <summary>
		/// 环境特效预设。
		/// </summary>
		public static readonly string[] s_TerrainEffectPrefabFile = 
			new string[]{ "Z-Prefabs/fx/Pit" };
		/// <summary>
		/// 状态特效预设。
		/// </summary>
		public static readonly string[] s_DebuffPrefabFile = 
			new string[]{ "Z-Prefabs/fx/Bundle",
					 	  "Z-Prefabs/fx/Frozen",
						  "Z-Prefabs/fx/Frozen",
						  "Z-Prefabs/fx/koushui",
						  "Z-Prefabs/fx/koushui",
						  };
		/// <summary>
		/// 掉落宝箱预设。
		/// </summary>
		public static UnityEngine.Object s_JoinArrayPrefab = null;
		/// <summary>
		/// 状态图标预设。
		/// </summary>
		public static UnityEngine.Object s_HitHaloPrefab = null;
		/// <summary>
		/// 角色提示特效预设。
		/// </summary>
		public static UnityEngine.Object s_CharacterTipsPrefab = null;
		/// <summary>
		/// 死亡特效预设。
		/// </summary>
		public static UnityEngine.Object s_DiePrefab = null;
		/// <summary>
		/// 灵魂特效预设。
		/// </summary>
		public static UnityEngine.Object s_SoulPrefab = null;
		/// <summary>
		/// 升级动画
		/// </summary>
		public static readonly string s_AppearAnimation = "Z-Prefabs/item/AppearAnimation";
		/// <summary>
		/// Filled by LoadPrefabs from the s_AppearAnimation path and nulled by Destroy. The path
		/// string itself is readonly and survives Destroy.
		/// </summary>
		public static UnityEngine.Object s_AppearAnimationPrefab = null;
		
		/// <summary>
		/// 玩家光环预设实例（展示用）。
		/// </summary>
		public static UnityEngine.Object[] s_PlayerAuraPrefab = null;
		/// <summary>
		/// 前锋光环预设实例（展示用）。
		/// </summary>
		public static UnityEngine.Object[] s_GuardAuraPrefab = null;
		/// <summary>
		/// 子弹预设实例（展示用）。
		/// </summary>
		public static UnityEngine.Object[] s_BulletPrefab = null;
		/// <summary>
		/// 攻击特效预设实例（展示用）。
		/// </summary>
		public static UnityEngine.Object[] s_AttackEffectPrefab = null;
		/// <summary>
		/// 击中特效预设实例（展示用）。
		/// </summary>
		public static UnityEngine.Object[] s_HitEffectPrefab = null;
		/// <summary>
		/// 物品范围预设。
		/// </summary>
		public static UnityEngine.Object[] s_ItemCirclePrefab = null;
		/// <summary>
		/// 环境特效预设。
		/// </summary>
		public static UnityEngine.Object[] s_TerrainEffectPrefab = null;
		/// <summary>
		/// 状态特效预设。
		/// </summary>
		public static UnityEngine.Object[] s_DebuffPrefab = null;

		/// <summary>
		/// 玩家光环信息配置数据结构。
		/// </summary>
		public struct AuraParameter
		{
			/// <summary>
			/// 光环特效ID。
			/// </summary>
			public const int kEffect = 0;
			/// <summary>
			/// 金币倍率。
			/// </summary>
			public const int kGold = 1;
			/// <summary>
			/// 下一场景玩家光环ID。
			/// </summary>
			public const int kNextID = 2;
		};

		/// <summary>
		/// 物品信息配置数据结构。
		/// </summary>
		public struct ItemParameter
		{
			/// <summary>
			/// 物件掉落百分比。
			/// </summary>
			public const int kRate= 0;
			/// <summary>
			/// 物件效果ID。
			/// </summary>
			public const int kEffect= 1;
			/// <summary>
			/// 物件效果数值。
			/// </summary>
			public const int kEffectNumber= 2;
			/// <summary>
			/// 物件效果ID。
			/// </summary>
			public const int kEffect2= 3;
			/// <summary>
			/// 物件效果数值。
			/// </summary>
			public const int kEffectNumber2= 4;
			/// <summary>
			/// 获得金币数量。
			/// </summary>
			public const int kGold = 5;
			/// <summary>
			/// 持续时间。
			/// </summary>
			public const int kNextID = 6;
			/// <summary>
			/// CD。
			/// </summary>
			public const int kCD = 7;
		};
		/// <summary>
		/// 场景信息配置数据结构。
		/// </summary>
		public struct StageParameter
		{
			/// <summary>
			/// 场景类型。
			/// </summary>
			public const int kType = 0;
			/// <summary>
			/// 基础板块需求数量。
			/// </summary>
			public const int kBaseClearanceArray = 2;
			/// <summary>
			/// 基础警卫数量。
			/// </summary>
			public const int kBaseMaxSenceGuards= 3;
			/// <summary>
			/// 板块需求数量递增值。
			/// </summary>
			public const int kIncClearanceArray= 4;
			/// <summary>
			/// 警卫数量递增值。
			/// </summary>
			public const int kIncMaxSenceGuards= 5;
			/// <summary>
			/// 基础刷新板块时间（单位秒，允许浮点数）。
			/// </summary>
			public const int kBaseRefreshTime = 6;
			/// <summary>
			/// 每多一个角色减少的刷新板块时间（单位秒，允许浮点数）。
			/// </summary>
			public const int kDecRefreshTime = 7;
			/// <summary>
			/// 玩家数量达到一定个数后的刷新时间（单位秒，允许浮点数）。
			/// </summary>
			public const int kMinRefreshTime = 8;
			/// <summary>
			/// 角色数量下界。
			/// </summary>
			public const int kMaxCharacters = 9;
			/// <summary>
			/// 生成独立行走角色的基础概率。
			/// </summary>
			public const int kAloneCharacter = 10;
			/// <summary>
			/// 警卫基础血量值。
			/// </summary>
			public const int kGuardHitPoint = 11;
			/// <summary>
			/// 警卫血量递增值。
			/// </summary>
			public const int kIncGuardHitPoint = 12;
			/// <summary>
			/// 每一部分最大板块数量。
			/// </summary>
			public const int kMaxSenceArray = 13;
			/// <summary>
			/// 生成角色的基础概率。
			/// </summary>
			public const int kBaseCharacterRate = 14;
			/// <summary>
			/// 生成角色的递增概率。
			/// </summary>
			public const int kIncCharacterRate = 15;
			/// <summary>
			/// 每一场景部分刷新时间减少的秒数（单位秒，允许浮点数）。
			/// </summary>
			public const int kStageDecRefreshTime = 16;
		};
		/// <summary>
		/// 场景配置记录（背景层数，区域层数，前景层数，层名称）。
		/// </summary>
		public static Dictionary< int, int[] > g_CheckpointData = null;
		/// <summary>
		/// 警卫配置记录（血量，护盾，护盾血量，初始方向，移动速度）。
		/// </summary>
		public static Dictionary< int, int[] > g_MonsterAttributes = null;
		/// <summary>
		/// 玩家光环配置记录（技能数量）。
		/// </summary>
		public static Dictionary< int, int[] > g_AvatarSkills = null;
		/// <summary>
		/// 加载资源。
		/// </summary>
		public static void LoadRescoures()
		{
			// Only delegates to LoadPrefabs. Every call loads all prefabs again and replaces the
			// arrays held here. Common.RezManager.instance must already exist.
			LoadPrefabs();
		}
		/// <summary>
		/// 创建资源。
		/// </summary>
		public static void Create()
		{
			// Each call replaces the three dictionaries with new empty ones and drops any records
			// they held. Nothing here fills them, and neither Destroy nor LoadRescoures touches
			// them.
			g_CheckpointData= new Dictionary< int, int[] >();
			g_MonsterAttributes= new Dictionary< int, int[] >();	
			g_AvatarSkills= new Dictionary< int, int[] >();
		}
		/// <summary>
		/// 销毁资源。
		/// </summary>
		public static void Destroy()
		{
			// Only nulls the references held in these static fields. The path arrays and the three
			// config dictionaries are left as they are. Calling LoadRescoures afterwards fills the
			// slots again.
			s_PlayerAuraPrefab = null;
			s_GuardAuraPrefab = null;
			s_BulletPrefab = null;
			s_AttackEffectPrefab = null;
			s_HitEffectPrefab = null;
			s_ItemCirclePrefab = null;
			s_TerrainEffectPrefab = null;
			s_DebuffPrefab = null;
			s_JoinArrayPrefab = null;
			s_HitHaloPrefab = null;
			s_CharacterTipsPrefab = null;
			s_DiePrefab = null;
			s_SoulPrefab = null;
			s_AppearAnimationPrefab = null;
		}

		/// <summary>
		/// Loads the prefabs.预设加载
		/// </summary>
		protected static void LoadPrefabs()
		{
			// Each group follows the same pattern: size a new array to its path table, then store
			// at index i whatever LoadResource returns for path i as a GameObject. Lookups by
			// index into the loaded arrays then match the path tables.
			s_PlayerAuraPrefab = new Object[ s_PlayerAuraPrefabFile.Length ];
			
			for( int i = 0; i < s_PlayerAuraPrefabFile.Length; i++ )
			{
				s_PlayerAuraPrefab[i] = Common.RezManager.instance.LoadResource( s_PlayerAuraPrefabFile[i], typeof( GameObject ) );
			}
			
			// 加载光环预设
			s_GuardAuraPrefab = new Object[ s_GuardAuraPrefabFile.Length ];
			
			// Both guard aura entries name the same path, so the same resource is requested twice
			// and both slots hold its result.
			for( int i = 0; i < s_GuardAuraPrefabFile.Length; i++ )
			{
				s_GuardAuraPrefab[i] = Common.RezManager.instance.LoadResource( s_GuardAuraPrefabFile[i], typeof( GameObject ) );
			}
			
			// 加载子弹预设
			s_BulletPrefab = new Object[ s_BulletPrefabFile.Length ];
			
			// Twenty bullet paths give twenty slots, indexed 0 to 19.
			for( int i = 0; i < s_BulletPrefabFile.Length; i++ )
			{
				s_BulletPrefab[i] = Common.RezManager.instance.LoadResource( s_BulletPrefabFile[i], typeof( GameObject ) );
			}
			
			// 加载攻击特效预设
			s_AttackEffectPrefab = new Object[ s_AttackEffectPrefabFile.Length ];
			
			// Attack effects fill 15 slots, in the order listed in s_AttackEffectPrefabFile.
			for( int i = 0; i < s_AttackEffectPrefabFile.Length; i++ )
			{
				s_AttackEffectPrefab[i] = Common.RezManager.instance.LoadResource( s_AttackEffectPrefabFile[i], typeof( GameObject ) );
			}
						
			// 加载击中特效预设
			s_HitEffectPrefab = new Object[ s_HitEffectPrefabFile.Length ];
			
			// Hit effects fill 21 slots, in path table order.
			for( int i = 0; i < s_HitEffectPrefabFile.Length; i++ )
			{
				s_HitEffectPrefab[i] = Common.RezManager.instance.LoadResource( s_HitEffectPrefabFile[i], typeof( GameObject ) );
			}
			
			// 加载物品范围预设
			s_ItemCirclePrefab = new Object[ s_ItemCirclePrefabFile.Length ];
			
			// The two item circle slots follow their paths in order.
			for( int i = 0; i < s_ItemCirclePrefabFile.Length; i++ )
			{
				s_ItemCirclePrefab[i] = Common.RezManager.instance.LoadResource( s_ItemCirclePrefabFile[i], typeof( GameObject ) );
			}
			
			// 加载环境特效预设
			s_TerrainEffectPrefab = new Object[ s_TerrainEffectPrefabFile.Length ];
			
			// The terrain table has a single path, so this array has one slot.
			for( int i = 0; i < s_TerrainEffectPrefabFile.Length; i++ )
			{
				s_TerrainEffectPrefab[i] = Common.RezManager.instance.LoadResource( s_TerrainEffectPrefabFile[i], typeof( GameObject ) );
			}
			
			// 加载状态特效预设
			s_DebuffPrefab = new Object[ s_DebuffPrefabFile.Length ];
			
			// Entries 1 and 2 share one path, as do entries 3 and 4, so those pairs hold the
			// result of the same resource request.
			for( int i = 0; i < s_DebuffPrefabFile.Length; i++ )
			{
				s_DebuffPrefab[i] = Common.RezManager.instance.LoadResource( s_DebuffPrefabFile[i], typeof( GameObject ) );
			}

			// 加载掉落宝箱特效预设
			s_JoinArrayPrefab = Common.RezManager.instance.LoadResource( "Z-Prefabs/fx/diaoluo", typeof( GameObject ) );
			
			// 加载状态图标预设	
			s_HitHaloPrefab = Common.RezManager.instance.LoadResource( "Z-Prefabs/item/xuanyun", typeof( GameObject ) );
			
			// 加载角色提示特效预设
			s_CharacterTipsPrefab = Common.RezManager.instance.LoadResource( "Z-Prefabs/item/HeroTips", typeof( GameObject ) );
			
			// 加载死亡特效预设
			s_DiePrefab = Common.RezManager.instance.LoadResource( "Z-Prefabs/fx/siwang", typeof( GameObject ) );
			
			// 加载灵魂特效预设
			s_SoulPrefab = Common.RezManager.instance.LoadResource( "Z-Prefabs/fx/linghun", typeof( GameObject ) );
			
			// 加载升级动画
			s_AppearAnimationPrefab = Common.RezManager.instance.LoadResource( s_AppearAnimation, typeof( GameObject ) );
		}
	}
}

/*
 * Shared game constants: item type ids, asset names and paths, and per-resource-group tables
 * indexed by the RescouresParameter values.
 */
namespace CommonRescource
{
    public class Context
    {
        public struct ItemType
        {
            public const int kChest = 0;
            public const int kHp = 1;
            public const int kExp = 2;
            public const int kAbsorb = 3;
            public const int kBoom = 4;
            public const int kIceBoom = 5;
            public const int kCoin = 6;
            public const int kShell = 7;
            public const int kAttack = 8;
            public const int kDefend = 9;
        };


        public struct AssetName
        {
            public const string kRezManager = "RezManager";
        };

        public struct AssetParameters
        {
            public const string kMainUI = "Atlas/_MainUI";
            public const string kFightUI = "Atlas/_FightingUI";
            public const string kPrepareUI = "Atlas/_Prepare";
            /// <summary>
            /// RezManager.LoadResource keeps only the last segment, so this path resolves to the
            /// same name as AssetName.kRezManager.
            /// </summary>
            public const string kRezManager = "Prefabs/RezManager";
            public const string kSoundManager = "Prefabs/SoundManager";
            public const string kPlayerData = "Prefabs/PlayerData";
            public const string kCommonAsset = "Prefabs/CommonAsset";
            public const string kComonRescources = "Prefabs/CommunalRescources";
            public const string kGameRescources = "Prefabs/GameResoures";

            /// <summary>
            /// Bare names without a folder, matching the last segments of kCommonAsset,
            /// kGameRescources, kPlayerData and kSoundManager.
            /// </summary>
            public const string nComonRescources = "CommonAsset";
            public const string nGameResoures = "GameResoures";
            public const string kPlayerDataName = "PlayerData";
            public const string nSoundManager = "SoundManager";
        };


        /// <summary>
        /// Indexes into ResName, ResCount and s_CommonAsset, so those three arrays must keep this
        /// order and a length of 7.
        /// </summary>
        public struct RescouresParameter
        {
            public const int kMainUI = 0;
            public const int kHunter = 1;
            public const int kMap = 2;
            public const int kSnakeUI = 3;
            public const int kItem = 4;
            public const int kShopItem = 5;
            public const int kPrepareUI = 6;
        };

        public struct SenceParameter
        {
            public const int kMainSence = 0;
            public const int kSnakeSence = 1;
        };



        /// <summary>
        /// Seven entries, one for each RescouresParameter value from kMainUI (0) to kPrepareUI (6).
        /// </summary>
        public static readonly string[] ResName = {
            "UIMain",
            "hunter",
            "BG",
            "UIFighting",
            "Item",
            "ShopItem",
            "UIPrepare"
        };
        /// <summary>
        /// Parallel to ResName: for example, index kItem (4) gives the name "Item", a count of 16
        /// and the asset group "Item".
        /// </summary>
        public static readonly int[] ResCount = {
            1,//"UIMain"
            14,//"hunter"
            1,//"BG"
            1,//"UIFighting"
            16,//"Item"
            8,//"ShopItem"
            1//"UIPrepare"
        };
        /// <summary>
        /// ShopItem shares the Item group, so two indices map to the same name.
        /// </summary>
        public static readonly string[] s_CommonAsset = {
            "MainUI",
            "Characters",
            "Map",
            "FightingUI",
            "Item",
            "Item",
            "PrepareUI"
        };

        /// <summary>
        /// Plain static fields rather than constants, so any code can change them at run time.
        /// </summary>
        public static int ItemNumber = 9;
        public static int AuraNumber = 4;
        public static int TotalStat = 5;
        public static readonly string s_AchievementPrefix = "icon_";
        public Context()
        {
        }

    }
}

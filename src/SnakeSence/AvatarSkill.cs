namespace SnakeSence
{
    /// <summary>
    /// 角色技能: a hero's (or monster's) attack, built from one row of SnakeAvatarSkills.dat
    /// (Context.g_AvatarSkills[skill id]; the id is AvatarAttributes column 8). The row's values,
    /// after the id:
    ///  0 flags         bit 1: no turning from Standby while launch is set; bit 2: death skill,
    ///                  excluded from the periodic attack and fired on death; bit 4: heal allies
    ///                  instead of attacking; bit 8: attack effect not rotated by facing.
    ///  1 attackPrefab  index into s_AttackEffectPrefabFile, 0..14; -1 = none, fire a bullet
    ///                  instead. Pool key is 0 + index.
    ///  2 bulletPrefab  index into s_BulletPrefabFile, 0..19; -1 = melee (damage via
    ///                  DoAttackAvatars). Pool key is 512 + index.
    ///  3 hitEffect     index into s_HitEffectPrefabFile, 0..20; -1 = none. Pool key is 256 + index.
    ///  4 bloodEffect   copied into AttackSystem.Data, never used.
    ///  5 hitSound      sound id; 0 = none; values below 10 become "s0"+id, else "s"+id.
    ///  6 launchSound   sound id, as hitSound.
    ///  7 terrainEffect index into s_TerrainEffectPrefabFile; only 0 (Pit) is valid; -1 = none.
    /// So a row holds 8 values (9 file columns with the id).
    /// </summary>
    public class AvatarSkill
    {
        protected struct Column
        {
            public const int kFlags = 0;
            public const int kAttackPrefab = 1;
            public const int kBulletPrefab = 2;
            public const int kHitEffect = 3;
            public const int kBloodEffect = 4;
            public const int kHitSound = 5;
            public const int kLaunchSound = 6;
            public const int kTerrainEffect = 7;
        }

        protected int m_nFlags;
        protected int m_nAttackPrefab;
        protected int m_nBulletPrefab;
        protected int m_nHitEffect;
        protected int m_nBloodEffect;
        protected int m_nHitSound;
        protected int m_nLaunchSound;
        protected int m_nTerrainEffect;
        protected bool m_bLaunch = false;      // 正在释放: set by DoAttack, cleared by OnFinishAttack

        protected AvatarSkill(int[] skillData)
        {
            m_nFlags = skillData[Column.kFlags];
            m_nAttackPrefab = skillData[Column.kAttackPrefab];
            m_nBulletPrefab = skillData[Column.kBulletPrefab];
            m_nHitEffect = skillData[Column.kHitEffect];
            m_nBloodEffect = skillData[Column.kBloodEffect];
            m_nHitSound = skillData[Column.kHitSound];
            m_nLaunchSound = skillData[Column.kLaunchSound];
            m_nTerrainEffect = skillData[Column.kTerrainEffect];
        }

        /// <summary>
        /// Null when the table holds no row for nSkill: the avatar then has no skill and never
        /// attacks (Avatar.Tick and OnAttackEnemy skip a null skill).
        /// </summary>
        public static AvatarSkill Create(Avatar owner, int nSkill)
        {
            if (Context.g_AvatarSkills == null || !Context.g_AvatarSkills.ContainsKey(nSkill))
            {
                return null;
            }
            return new AvatarSkill(Context.g_AvatarSkills[nSkill]);
        }

        public int flags
        {
            get { return m_nFlags; }
        }

        public int attackPrefab
        {
            get { return m_nAttackPrefab; }
        }

        public int bulletPrefab
        {
            get { return m_nBulletPrefab; }
        }

        public int hitEffect
        {
            get { return m_nHitEffect; }
        }

        public int bloodEffect
        {
            get { return m_nBloodEffect; }
        }

        public int hitSound
        {
            get { return m_nHitSound; }
        }

        public int launchSound
        {
            get { return m_nLaunchSound; }
        }

        public int terrainEffect
        {
            get { return m_nTerrainEffect; }
        }

        public bool launch
        {
            get { return m_bLaunch; }
            set { m_bLaunch = value; }
        }
    }
}

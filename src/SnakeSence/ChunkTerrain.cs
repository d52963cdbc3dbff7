using UnityEngine;
using System.Collections.Generic;

namespace SnakeSence
{
    /// <summary>
    /// 场景格子: the stage's grid of m_GridX x m_GridZ cells laid over a space (the field
    /// ChunkSpace.m_TerrainChunk of each space prefab). Cell (x, z) is centred at
    /// transform.position + m_Origin + (x * m_GridSize, 0, z * m_GridSize); grid x grows with world
    /// x (Right) and grid z with world z (Backward). A point belongs to the cell whose centre is
    /// nearest, so a unit reaches the next cell once it has moved half a cell, and the 0.2 drift
    /// test in Avatar.UpdateMove fires as it arrives on the next centre when m_GridSize is 0.2.
    /// The edges of the grid act as walls: lookups outside it give nothing.
    /// </summary>
    public class ChunkTerrain : MonoBehaviour
    {
        // An avatar's footprint as Avatar.Start sets it: one column to each side of its cell and
        // two rows toward higher z (Avatar.GetLocalGrids).
        protected const int kFootLeft = 1;
        protected const int kFootRight = 1;
        protected const int kFootBottom = 2;
        // HuntClient.CreatePlayerTeam puts the portal four rows above the player's born cell.
        protected const int kPortalRows = 4;
        // Random draws for a guard or stray-hero born cell before giving up.
        protected const int kBornTries = 32;

        /// <summary>
        /// One cell: its world position, whether it blocks, the player and guard avatars whose
        /// footprint covers it, the stray heroes standing on it and the player avatar that has
        /// claimed it as its next cell.
        /// </summary>
        public class Grid
        {
            protected ChunkTerrain m_Terrain;
            protected Vector3 m_vOffset;
            protected bool m_bObstacle;
            protected Avatar m_PlayerMutexHolder = null;
            protected List<Avatar> m_PlayerAvatar = new List<Avatar>();
            protected List<Avatar> m_GuardAvatar = new List<Avatar>();
            protected List<Avatar> m_AloneAvatar = new List<Avatar>();

            public Grid(ChunkTerrain terrain, Vector3 vOffset, bool bObstacle)
            {
                m_Terrain = terrain;
                m_vOffset = vOffset;
                m_bObstacle = bObstacle;
            }

            // 玩家 (PlayerAvatar.WriteInTerrain / WriteOutTerrain)
            public void AddPlayer(Avatar avatar)
            {
                if (avatar != null && !m_PlayerAvatar.Contains(avatar))
                {
                    m_PlayerAvatar.Add(avatar);
                }
            }

            public void RemovePlayer(Avatar avatar)
            {
                m_PlayerAvatar.Remove(avatar);
            }

            // 怪物 (GuardAvatar's WriteInTerrain / WriteOutTerrain)
            public void AddGuard(Avatar avatar)
            {
                if (avatar != null && !m_GuardAvatar.Contains(avatar))
                {
                    m_GuardAvatar.Add(avatar);
                }
            }

            public void RemoveGuard(Avatar avatar)
            {
                m_GuardAvatar.Remove(avatar);
            }

            // 孤立的角色: a stray hero waiting to be picked up
            public void AddAlone(Avatar avatar)
            {
                if (avatar != null && !m_AloneAvatar.Contains(avatar))
                {
                    m_AloneAvatar.Add(avatar);
                }
            }

            public void RemoveAlone(Avatar avatar)
            {
                m_AloneAvatar.Remove(avatar);
            }

            // Worked out from the terrain's transform on each read, so it follows the space if
            // the space is moved.
            public Vector3 position
            {
                get { return m_Terrain.transform.position + m_vOffset; }
            }

            public bool obstacle
            {
                get { return m_bObstacle; }
            }

            public Avatar playerMutexHolder
            {
                get { return m_PlayerMutexHolder; }
                set { m_PlayerMutexHolder = value; }
            }

            public List<Avatar> playerAvatar
            {
                get { return m_PlayerAvatar; }
            }

            public List<Avatar> guardAvatar
            {
                get { return m_GuardAvatar; }
            }

            public List<Avatar> aloneAvatar
            {
                get { return m_AloneAvatar; }
            }
        }

        // 布局 (set on the space prefab before its Start runs)
        public Vector3 m_Origin = Vector3.zero;     // centre of cell (0, 0), relative to transform.position
        public float m_GridSize = 0.2f;             // distance between neighbouring cell centres
        public int m_GridX = 64;                    // columns (x)
        public int m_GridZ = 64;                    // rows (z)
        public int[] m_Obstacles = new int[0];      // blocking cells, each as x + z * m_GridX

        // 出生
        public int m_MaxGuards = 6;                 // most guard teams on the field at once
        public int m_PlayerBornX = -1;              // player's born cell; -1 = the middle column
        public int m_PlayerBornZ = -1;              // -1 = the middle row
        public int[] m_GuardBornGrids = new int[0]; // cells guard teams may appear on (x + z * m_GridX); empty = any free cell
        public int m_BornDistance = 10;             // cells kept between a new guard team or stray hero and the player team

        protected Grid[] m_Grids = null;
        protected bool m_bLoading = true;
        protected List<Avatar> m_BornAvatars = new List<Avatar>();
        // Shared by every terrain, so a mark is never reused while avatars still carry it.
        protected static int s_nScanMark = 0;

        void Awake()
        {
            // A copy of a built terrain starts over with its own cells.
            m_Grids = null;
            m_bLoading = true;
        }

        void Start()
        {
            BuildGrids();
        }

        // 建立格子
        protected void BuildGrids()
        {
            m_bLoading = true;
            if (m_GridX < 0) m_GridX = 0;
            if (m_GridZ < 0) m_GridZ = 0;
            if (m_GridSize <= 0f) m_GridSize = 0.2f;

            int nCount = m_GridX * m_GridZ;
            bool[] obstacles = new bool[nCount];
            if (m_Obstacles != null)
            {
                for (int i = 0; i < m_Obstacles.Length; i++)
                {
                    if (m_Obstacles[i] >= 0 && m_Obstacles[i] < nCount)
                    {
                        obstacles[m_Obstacles[i]] = true;
                    }
                }
            }

            Grid[] grids = new Grid[nCount];
            for (int z = 0; z < m_GridZ; z++)
            {
                for (int x = 0; x < m_GridX; x++)
                {
                    int nIndex = z * m_GridX + x;
                    Vector3 vOffset = m_Origin + new Vector3(x * m_GridSize, 0f, z * m_GridSize);
                    grids[nIndex] = new Grid(this, vOffset, obstacles[nIndex]);
                }
            }
            m_Grids = grids;
            m_bLoading = false;
        }

        public bool isLoading
        {
            get { return m_bLoading; }
        }

        // 查找格子
        public Grid GetGrid(int nGridX, int nGridZ)
        {
            if (m_Grids == null || nGridX < 0 || nGridX >= m_GridX || nGridZ < 0 || nGridZ >= m_GridZ)
            {
                return null;
            }
            int nIndex = nGridZ * m_GridX + nGridX;
            return nIndex < m_Grids.Length ? m_Grids[nIndex] : null;
        }

        public Grid GetGrid(Transform trans)
        {
            if (trans == null)
            {
                return null;
            }
            Vector3 vPosition = trans.position;
            return GetGrid(GetGridX(vPosition), GetGridZ(vPosition));
        }

        // Not clamped: a point off the grid gives a column outside 0..m_GridX-1.
        public int GetGridX(Vector3 vPosition)
        {
            return Mathf.FloorToInt((vPosition.x - transform.position.x - m_Origin.x) / m_GridSize + 0.5f);
        }

        public int GetGridZ(Vector3 vPosition)
        {
            return Mathf.FloorToInt((vPosition.z - transform.position.z - m_Origin.z) / m_GridSize + 0.5f);
        }

        /// <summary>
        /// Appends the cells of the rectangle nGridX - nLeft .. nGridX + nRight by
        /// nGridZ - nTop .. nGridZ + nBottom, all bounds inclusive, so nBottom reaches toward
        /// higher z: (x, z, 1, 1, 0, 2) is an avatar's 3 x 3 footprint. Cells off the grid are left
        /// out, so a strip beyond the edge comes back empty.
        /// </summary>
        public void GetGrids(ref List<Grid> grids, int nGridX, int nGridZ, int nLeft, int nRight, int nTop, int nBottom)
        {
            if (grids == null)
            {
                grids = new List<Grid>();
            }
            for (int z = nGridZ - nTop; z <= nGridZ + nBottom; z++)
            {
                for (int x = nGridX - nLeft; x <= nGridX + nRight; x++)
                {
                    Grid grid = GetGrid(x, z);
                    if (grid != null)
                    {
                        grids.Add(grid);
                    }
                }
            }
        }

        // 范围内的怪物: columns minX..maxX-1, rows minZ..maxZ-1
        public void GetGuardAvatar(ref List<Avatar> avatars, int minX, int maxX, int minZ, int maxZ)
        {
            CollectAvatars(ref avatars, minX, maxX, minZ, maxZ, true);
        }

        // 范围内的玩家
        public void GetPlayerAvatar(ref List<Avatar> avatars, int minX, int maxX, int minZ, int maxZ)
        {
            CollectAvatars(ref avatars, minX, maxX, minZ, maxZ, false);
        }

        /// <summary>
        /// Appends each avatar once per call, although its footprint spans several cells: every
        /// call takes a new mark and stamps it on the avatars it adds (Avatar.scanMark). The list
        /// is not cleared, and an avatar already in it from an earlier call is added again.
        /// </summary>
        protected void CollectAvatars(ref List<Avatar> avatars, int minX, int maxX, int minZ, int maxZ, bool bGuard)
        {
            if (avatars == null)
            {
                avatars = new List<Avatar>();
            }
            if (m_Grids == null)
            {
                return;
            }
            if (minX < 0) minX = 0;
            if (minZ < 0) minZ = 0;
            if (maxX > m_GridX) maxX = m_GridX;
            if (maxZ > m_GridZ) maxZ = m_GridZ;

            if (s_nScanMark == int.MaxValue)
            {
                s_nScanMark = 0;
            }
            int nMark = ++s_nScanMark;
            for (int z = minZ; z < maxZ; z++)
            {
                for (int x = minX; x < maxX; x++)
                {
                    Grid grid = m_Grids[z * m_GridX + x];
                    List<Avatar> list = bGuard ? grid.guardAvatar : grid.playerAvatar;
                    for (int i = 0; i < list.Count; i++)
                    {
                        Avatar avatar = list[i];
                        if (avatar == null || avatar.scanMark == nMark)
                        {
                            continue;
                        }
                        avatar.scanMark = nMark;
                        avatars.Add(avatar);
                    }
                }
            }
        }

        /// <summary>
        /// 玩家出生点: the cell m_PlayerBornX, m_PlayerBornZ (the middle of the grid when -1), or
        /// the nearest cell to it where the team's footprint and one cell around it are on the
        /// grid, free of obstacles and avatars, and the portal row four cells above is on the
        /// grid. False when the grid is not built or no cell qualifies.
        /// </summary>
        public bool PlayerBornPoint(ref Vector3 vPosition)
        {
            if (m_Grids == null)
            {
                return false;
            }
            int nBornX = m_PlayerBornX >= 0 ? m_PlayerBornX : m_GridX / 2;
            int nBornZ = m_PlayerBornZ >= 0 ? m_PlayerBornZ : (m_GridZ - kFootBottom) / 2;
            int nMaxRing = Mathf.Max(m_GridX, m_GridZ);
            for (int nRing = 0; nRing <= nMaxRing; nRing++)
            {
                for (int z = nBornZ - nRing; z <= nBornZ + nRing; z++)
                {
                    for (int x = nBornX - nRing; x <= nBornX + nRing; x++)
                    {
                        // Only the border of the ring; the inside was tried before.
                        if (Mathf.Abs(x - nBornX) != nRing && Mathf.Abs(z - nBornZ) != nRing)
                        {
                            continue;
                        }
                        if (IsFreeArea(x, z, 1) && GetGrid(x, z + kPortalRows) != null)
                        {
                            vPosition = GetGrid(x, z).position;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 怪物出生点: a cell for a new guard team, drawn at random from m_GuardBornGrids (or from
        /// the whole grid when that is empty), whose footprint and one cell around it are on the
        /// grid, free of obstacles and avatars, and with no player avatar within m_BornDistance
        /// cells of the footprint. False when none is found; the caller tries again later.
        /// </summary>
        public bool GuardBornPoint(ref Vector3 vPosition)
        {
            if (m_Grids == null)
            {
                return false;
            }
            if (m_GuardBornGrids != null && m_GuardBornGrids.Length > 0)
            {
                int nStart = Random.Range(0, m_GuardBornGrids.Length);
                for (int i = 0; i < m_GuardBornGrids.Length; i++)
                {
                    int nIndex = m_GuardBornGrids[(nStart + i) % m_GuardBornGrids.Length];
                    if (nIndex < 0 || nIndex >= m_Grids.Length)
                    {
                        continue;
                    }
                    int x = nIndex % m_GridX;
                    int z = nIndex / m_GridX;
                    if (IsFreeArea(x, z, 1) && IsAwayFromPlayers(x, z))
                    {
                        vPosition = m_Grids[nIndex].position;
                        return true;
                    }
                }
                return false;
            }

            for (int i = 0; i < kBornTries; i++)
            {
                int x = Random.Range(kFootLeft + 1, m_GridX - kFootRight - 1);
                int z = Random.Range(1, m_GridZ - kFootBottom - 1);
                if (IsFreeArea(x, z, 1) && IsAwayFromPlayers(x, z))
                {
                    vPosition = GetGrid(x, z).position;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 孤立角色出生点: a random cell for a stray hero where a footprint fits free of obstacles
        /// and avatars, away from the player team like a guard team; failing that the first such
        /// cell at any distance, and failing that the middle of the grid.
        /// </summary>
        public Vector3 CharacterBornPoint()
        {
            if (m_Grids == null || m_Grids.Length == 0)
            {
                return transform.position + m_Origin;
            }
            for (int i = 0; i < kBornTries; i++)
            {
                int x = Random.Range(kFootLeft, m_GridX - kFootRight);
                int z = Random.Range(0, m_GridZ - kFootBottom);
                if (IsFreeArea(x, z, 0) && IsAwayFromPlayers(x, z))
                {
                    return GetGrid(x, z).position;
                }
            }
            for (int z = 0; z < m_GridZ; z++)
            {
                for (int x = 0; x < m_GridX; x++)
                {
                    if (IsFreeArea(x, z, 0))
                    {
                        return GetGrid(x, z).position;
                    }
                }
            }
            return GetGrid(m_GridX / 2, m_GridZ / 2).position;
        }

        // The footprint of a unit on (nGridX, nGridZ), widened by nMargin cells on every side, lies
        // on the grid with no obstacle and no player, guard or stray avatar on it.
        protected bool IsFreeArea(int nGridX, int nGridZ, int nMargin)
        {
            for (int z = nGridZ - nMargin; z <= nGridZ + kFootBottom + nMargin; z++)
            {
                for (int x = nGridX - kFootLeft - nMargin; x <= nGridX + kFootRight + nMargin; x++)
                {
                    Grid grid = GetGrid(x, z);
                    if (grid == null || grid.obstacle)
                    {
                        return false;
                    }
                    if (HasAvatar(grid.playerAvatar) || HasAvatar(grid.guardAvatar) || HasAvatar(grid.aloneAvatar))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        protected bool IsAwayFromPlayers(int nGridX, int nGridZ)
        {
            if (m_BornDistance <= 0)
            {
                return true;
            }
            m_BornAvatars.Clear();
            GetPlayerAvatar(ref m_BornAvatars,
                nGridX - kFootLeft - m_BornDistance, nGridX + kFootRight + m_BornDistance + 1,
                nGridZ - m_BornDistance, nGridZ + kFootBottom + m_BornDistance + 1);
            bool bAway = m_BornAvatars.Count == 0;
            m_BornAvatars.Clear();
            return bAway;
        }

        protected static bool HasAvatar(List<Avatar> avatars)
        {
            for (int i = 0; i < avatars.Count; i++)
            {
                if (avatars[i] != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

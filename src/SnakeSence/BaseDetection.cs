using UnityEngine;
using System.Collections.Generic;

namespace SnakeSence
{
    /// <summary>
    /// 探测: finds the avatars of the other side around its owner on the owner's terrain. bPlayer
    /// names the side that looks: true (a player) looks for guards, false (a guard) for players;
    /// Avatar.DoCure passes the opposite to find allies. Each type sets the cells it scans
    /// (ThreeDirection: three lanes).
    /// </summary>
    public abstract class BaseDetection
    {
        // AvatarAttributes column 1 holds the value.
        public enum Type
        {
            ThreeDirection = 1,     // 三方向: ahead and to both sides (ThreeDirection.cs)
        }

        protected Avatar m_Owner;
        protected List<Avatar> m_FindAvatars = new List<Avatar>();

        public BaseDetection(Type type, Avatar owner, int nParam0, int nParam1)
        {
            m_Owner = owner;
        }

        /// <summary>Builds the detector of the given type; null for a type with no detector.</summary>
        public static BaseDetection Create(Type type, Avatar owner, int nParam0, int nParam1)
        {
            switch (type)
            {
                case Type.ThreeDirection:
                    return new ThreeDirection(owner, nParam0, nParam1);
            }
            return null;
        }

        public abstract bool IsFindEnemy(bool bPlayer);

        /// <summary>
        /// Whether a living avatar of the other side stands in columns minX..maxX-1 and rows
        /// minZ..maxZ-1 of the owner's terrain.
        /// </summary>
        public bool IsFindEnemy(int minX, int maxX, int minZ, int maxZ, bool bPlayer)
        {
            if (m_Owner == null || m_Owner.terrain == null)
            {
                return false;
            }
            m_FindAvatars.Clear();
            if (bPlayer)
            {
                m_Owner.terrain.GetGuardAvatar(ref m_FindAvatars, minX, maxX, minZ, maxZ);
            }
            else
            {
                m_Owner.terrain.GetPlayerAvatar(ref m_FindAvatars, minX, maxX, minZ, maxZ);
            }
            bool bFind = false;
            for (int i = 0; i < m_FindAvatars.Count; i++)
            {
                if (m_FindAvatars[i].hp > 0f)
                {
                    bFind = true;
                    break;
                }
            }
            m_FindAvatars.Clear();
            return bFind;
        }

        /// <summary>
        /// Appends the avatars of the other side in the detector's range; the list is not cleared.
        /// </summary>
        public abstract void Scan(ref List<Avatar> avatars, bool bPlayer);
    }
}

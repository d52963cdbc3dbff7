/*
 * Detection that covers three straight grid strips around its owner, each 3 × nParam0 cells long.
 * One strip lies along the facing axis: Left toward lower x, Right toward higher x, Forward toward
 * lower z, Backward toward higher z. The other two run both ways along the perpendicular axis.
 * IsFindEnemy asks about the strips in turn and stops at the first hit, while Scan gathers avatars
 * from all three into the caller's list. Both do nothing without an owner or terrain, or for any
 * other direction.
 */
using UnityEngine;
using System.Collections.Generic;
using Common;

namespace SnakeSence
{
    /// <summary>
    /// nParam1 is used only by the base class.
    /// </summary>
    public class ThreeDirection : BaseDetection
    {
        /// <summary>
        /// Strip length in grid cells, three times nParam0; e.g. nParam0 of 2 gives 6.
        /// </summary>
        protected int m_nHorizontalGrid = 0;

        public ThreeDirection(Avatar owner, int nParam0, int nParam1) : base(Type.ThreeDirection, owner, nParam0, nParam1)
        {
            m_nHorizontalGrid = 3 * nParam0;
        }

        /// <summary>
        /// Checks the facing strip first, then the lower perpendicular strip, then the upper one.
        /// Returns true as soon as the box overload reports an enemy; bPlayer is passed on to pick
        /// the side.
        /// </summary>
        public override bool IsFindEnemy(bool bPlayer)
        {
            if (m_Owner != null && m_Owner.terrain != null)
            {
                switch (m_Owner.direction)
                {
                    // With the owner at grid (10, 5) and a length of 6, the boxes passed are x 4
                    // to 11 at z 5 to 6, then x 10 to 11 at z -1 to 6, then x 10 to 11 at z 5 to
                    // 11. How the bounds are treated is up to the overload.
                    case Common.Globe.Direction.Left:
                        int minX = m_Owner.gridX - m_nHorizontalGrid;
                        int maxX = m_Owner.gridX + 1;
                        int minZ = m_Owner.gridZ;
                        int maxZ = m_Owner.gridZ + 1;

                        // Strips toward the low end stop at the owner's coordinate plus one,
                        // strips toward the high end at the coordinate plus the length, so each
                        // perpendicular pair overlaps on the owner's cell.
                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;

                        // Perpendicular strips share the owner's column; the third box reassigns
                        // only minZ and maxZ, keeping minX and maxX from the second.
                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ - m_nHorizontalGrid;
                        maxZ = m_Owner.gridZ + 1;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;

                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + m_nHorizontalGrid;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;
                        break;
                    // Same as Left, except the first strip runs from the owner's x up to x plus
                    // the length, without the extra cell.
                    case Common.Globe.Direction.Right:
                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + m_nHorizontalGrid;
                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + 1;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;

                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ - m_nHorizontalGrid;
                        maxZ = m_Owner.gridZ + 1;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;

                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + m_nHorizontalGrid;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;
                        break;
                    // The facing strip is the owner's column toward lower z; the perpendicular
                    // pair runs along the owner's row toward lower, then higher, x.
                    case Common.Globe.Direction.Forward:
                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ - m_nHorizontalGrid;
                        maxZ = m_Owner.gridZ + 1;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;

                        minX = m_Owner.gridX - m_nHorizontalGrid;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + 1;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;

                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + m_nHorizontalGrid;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;
                        break;
                    // The facing strip runs from the owner's z toward higher z; the perpendicular
                    // pair is the same as for Forward.
                    case Common.Globe.Direction.Backward:
                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + m_nHorizontalGrid;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;

                        minX = m_Owner.gridX - m_nHorizontalGrid;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + 1;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;

                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + m_nHorizontalGrid;

                        if (IsFindEnemy(minX, maxX, minZ, maxZ, bPlayer)) return true;
                        break;
                }
            }

            // Reached when no strip reports an enemy, or when there is no owner or terrain.
            return false;
        }

        /// <summary>
        /// Uses the same three boxes in the same order as IsFindEnemy but queries all of them
        /// instead of stopping early, passing one list by reference to every terrain call.
        /// </summary>
        public override void Scan(ref List<Avatar> avatars, bool bPlayer)
        {
            if (m_Owner != null && m_Owner.terrain != null)
            {
                switch (m_Owner.direction)
                {
                    case Common.Globe.Direction.Left:
                        int minX = m_Owner.gridX - m_nHorizontalGrid;
                        int maxX = m_Owner.gridX + 1;
                        int minZ = m_Owner.gridZ;
                        int maxZ = m_Owner.gridZ + 1;

                        // Player-side owners collect guard avatars, others collect player avatars;
                        // the same choice repeats for every box below.
                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }

                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ - m_nHorizontalGrid;
                        maxZ = m_Owner.gridZ + 1;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }

                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + m_nHorizontalGrid;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        break;
                    // Facing strip from the owner's x up to x plus the length; the perpendicular
                    // pair matches Left.
                    case Common.Globe.Direction.Right:
                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + m_nHorizontalGrid;
                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + 1;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }

                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ - m_nHorizontalGrid;
                        maxZ = m_Owner.gridZ + 1;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }

                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + m_nHorizontalGrid;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        break;
                    // Facing strip toward lower z, then the row toward lower and higher x, as in
                    // IsFindEnemy.
                    case Common.Globe.Direction.Forward:
                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ - m_nHorizontalGrid;
                        maxZ = m_Owner.gridZ + 1;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }

                        minX = m_Owner.gridX - m_nHorizontalGrid;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + 1;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }

                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + m_nHorizontalGrid;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        break;
                    // Facing strip toward higher z, with the same row pair as Forward.
                    case Common.Globe.Direction.Backward:
                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + m_nHorizontalGrid;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }

                        minX = m_Owner.gridX - m_nHorizontalGrid;
                        maxX = m_Owner.gridX + 1;
                        minZ = m_Owner.gridZ;
                        maxZ = m_Owner.gridZ + 1;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }

                        minX = m_Owner.gridX;
                        maxX = m_Owner.gridX + m_nHorizontalGrid;

                        if (bPlayer)
                        {
                            m_Owner.terrain.GetGuardAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        else
                        {
                            m_Owner.terrain.GetPlayerAvatar(ref avatars, minX, maxX, minZ, maxZ);
                        }
                        break;
                }
            }
        }
    }
}

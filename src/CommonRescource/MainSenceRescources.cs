/*
 * Holds hunter and item object lists for the main scene, and sets no load flag itself.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CommonRescource
{
    public class MainSenceRescources : BaseSystem
    {
        public List<GameObject> m_HunterList = new List<GameObject>();

        public List<GameObject> m_ItemList = new List<GameObject>();
    }
}

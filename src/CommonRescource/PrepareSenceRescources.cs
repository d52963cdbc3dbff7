/*
 * Holds hunter objects and map textures for the prepare scene, and reports loading finished at its
 * first Start.
 */
using UnityEngine;
using System.Collections.Generic;


namespace CommonRescource
{
    public class PrepareSenceRescources : BaseSystem
    {
        public List<GameObject> m_HunterList = new List<GameObject>();

        public List<Texture> m_MapList = new List<Texture>();
        

        void Start()
        {
            m_LoadOver = true;
        }

    }
}

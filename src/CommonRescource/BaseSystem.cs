/*
 * Base for scene resource holders that report loading through isLoadOver.
 */
using UnityEngine;


namespace CommonRescource
{
    public class BaseSystem : MonoBehaviour
    {
        protected bool m_LoadOver;
        public bool isLoadOver
        {
            get { return m_LoadOver; }
        }
    }
}

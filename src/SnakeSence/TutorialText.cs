/*
 * On start, fills the UILabel on the same object with the first string of the g_GlobeInformation
 * entry selected in m_SelfText, leaving the label untouched when the label is missing or
 * m_SelfText is Unknown.
 */
using UnityEngine;

namespace SnakeSence
{
    public class TutorialText : MonoBehaviour
    {
        public Common.Globe.GlobeInformation m_SelfText = Common.Globe.GlobeInformation.Unknown;
        protected UILabel m_SelfLabel = null;

        // Use this for initialization
        void Start()
        {
            m_SelfLabel = GetComponent<UILabel>();
            if (m_SelfLabel != null && m_SelfText != Common.Globe.GlobeInformation.Unknown) {
                m_SelfLabel.text = Common.Globe.g_GlobeInformation[(int)m_SelfText][0];
            }
        }
    }
}

/*
 * Base for main-scene pages: Show moves the page to its parent's origin, Hide pushes it 1000 units
 * along z, and isLoading reports m_bLoading, which is set true on construction.
 */
namespace MainSence
{
    using UnityEngine;

    public class BasePage : MonoBehaviour
    {
        protected bool m_bLoading;

        public BasePage()
        {
            m_bLoading = true;
        }

        public virtual void Show()
        {
            transform.localPosition = Vector3.zero;
        }

        public virtual void Hide()
        {
            transform.localPosition = new Vector3(0f, 0f, 1000f);
        }

        public bool isLoading
        {
            get
            {
                return m_bLoading;
            }
        }
    }
}

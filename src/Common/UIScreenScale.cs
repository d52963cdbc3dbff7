/*
 * At Awake, shrinks the object when the default-aspect width at screen height is wider than the
 * screen; for example, a needed 1920 on a 1440-wide screen scales it by 0.75.
 */
using UnityEngine;

namespace Common {
    public class UIScreenScale : MonoBehaviour {
        void Awake() {
            float fHeightScale = Screen.height / Globe.s_fDefaultResolutionHeight;
            float fRealWidth = Globe.s_fDefaultResolutionWidth * fHeightScale;
            if (fRealWidth > Screen.width) {
                transform.localScale = transform.localScale * (Screen.width / fRealWidth);
            }
        }
    }
}

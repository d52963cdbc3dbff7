using UnityEngine;

namespace Common {
    public class UIScreenScale : MonoBehaviour {
        void Awake() {
            float fRealCutWidth = Screen.height / Globe.s_fDefaultResolutionHeight;
            float fRealWidth = Globe.s_fDefaultResolutionWidth * fRealCutWidth;
            if (fRealWidth > Screen.width) {
                transform.localScale = transform.localScale * (Screen.width / fRealWidth);
            }
        }
    }
}

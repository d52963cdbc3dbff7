/*
 * Localizes a UI element once at Start by appending Globe.s_LanguageCode to its sprite name. A
 * UIButton's normal sprite takes precedence, and in that case the UISprite is not touched.
 */
using UnityEngine;

namespace Common {
    public class UILanguageFont : MonoBehaviour {
        void Start() {
            UIButton button = GetComponent<UIButton>();

            if (button != null) {
                button.normalSprite = button.normalSprite + Globe.s_LanguageCode;
                return;
            }

            UISprite sprite = GetComponent<UISprite>();

            if (sprite != null) {
                sprite.spriteName = sprite.spriteName + Globe.s_LanguageCode;
            }
        }
    }
}

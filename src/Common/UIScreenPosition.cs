/*
 * At Awake, shifts the object left or right by half the width lost when the default layout is
 * fitted to the screen height.
 */
using UnityEngine;

namespace Common {
    public class UIScreenPosition : MonoBehaviour {
        public enum Direction { Right, Left }

        public Direction m_Direction;

        void Awake() {
            // For example, a 1920 x 1080 default on a 1440 x 1080 screen gives (1920 - 1440) / 2 =
            // 240.
            float fRealCutWidth = 0.5f * (Globe.s_fDefaultResolutionWidth - Screen.width * Globe.s_fDefaultResolutionHeight / Screen.height);
            Vector3 vLocalPosition = transform.localPosition;

            if (m_Direction == Direction.Left) {
                vLocalPosition.x -= fRealCutWidth;
            }
            else {
                vLocalPosition.x += fRealCutWidth;
            }

            transform.localPosition = vLocalPosition;
        }
    }
}

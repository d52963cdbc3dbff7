/*
 * Floats a number label over a point in the world. Show records the point, restarts the alpha
 * tween with the given duration and, on the first show only, the scale tween. Update then
 * re-projects that point through the main camera every frame while the label is shown. Hide stops
 * the tracking and sets both tweens to their end factor without playing them.
 */
using UnityEngine;

namespace SnakeSence {
    public class DropCoins : MonoBehaviour {
        public UILabel m_TextLabel;

        protected bool m_bShow;
        protected Vector3 m_vBasePosition;
        protected TweenAlpha m_TweenAlpha;
        protected TweenScale m_TweenScale;

        public DropCoins() {
            m_bShow = false;
        }

        // Use this for initialization
        void Start() {
            m_TweenAlpha = GetComponent<TweenAlpha>();
            m_TweenScale = GetComponent<TweenScale>();
        }

        // Update is called once per frame
        void Update() {
            // Viewport coordinates run from 0 to 1, with 0.5 at the screen centre. Subtracting 0.5
            // and scaling by the default resolution gives an offset from the centre of the UI; for
            // example, viewport x 0.75 with a width of 1280 gives 320.
            if( m_bShow && MainSence.instance.m_MainCamera != null ) {
                Vector3 viewport = MainSence.instance.m_MainCamera.WorldToViewportPoint( m_vBasePosition );
                float fx = ( viewport.x - 0.5f ) * Common.Globe.s_fDefaultResolutionWidth;
                float fy = ( viewport.y - 0.5f ) * Common.Globe.s_fDefaultResolutionHeight;
                viewport.Set( fx, fy, 0.0f );
                transform.localPosition = viewport;
            }
        }

        public void Show( Vector3 vPos, float fTime, int nCoins ) {
            // If the label is already shown, the scale is left where it is, and only the fade is
            // restarted and the text updated.
            if( !m_bShow ) {
                m_TweenScale.tweenFactor = 0.0f;
                m_TweenScale.PlayForward();
            }
            m_bShow = true;
            m_vBasePosition = vPos;

            m_TweenAlpha.tweenFactor = 0.0f;
            m_TweenAlpha.duration = fTime;
            m_TweenAlpha.PlayForward();

            if( m_TextLabel != null ) {
                m_TextLabel.text = "" + nCoins;
            }
        }

        public void Hide() {
            m_bShow = false;
            // Setting the factors without playing leaves both tweens at their end state. The next
            // Show resets them to 0.
            m_TweenScale.tweenFactor = 1.0f;
            m_TweenAlpha.tweenFactor = 1.0f;
        }

        public bool isShow {
            get {
                return m_bShow;
            }
        }
    }
}

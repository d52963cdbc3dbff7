/*
 * Keeps a percentage label floating over a point in the world. Show stores the point plus a fixed
 * offset, restarts the fade tween and sets the text, and Update then projects that point into UI
 * coordinates every frame. Hide only clears the flag, so the label stays where it was last placed.
 */
using UnityEngine;
using Common;

namespace SnakeSence
{
	public class BuffTips : MonoBehaviour
	{
		protected static Vector3 kOffset = new Vector3(0.6f, 0f, 0.6f);
		
		protected bool m_bShow;
		
		protected Vector3 m_vBasePosition;
		
		protected UILabel m_TextLabel;
		
		protected TweenAlpha m_TweenAlpha;
		
		protected TweenScale m_TweenScale;

		public BuffTips()
		{
		}
		
		private void Start()
		{
			this.m_TextLabel = base.GetComponent<UILabel>();
			this.m_TweenAlpha = base.GetComponent<TweenAlpha>();
			this.m_TweenScale = base.GetComponent<TweenScale>();
		}
		private void Update()
		{
			if (m_bShow)
			{
				Vector3 viewportPoint = MainSence.instance.m_MainCamera.WorldToViewportPoint(m_vBasePosition);
				// Centred viewport values map to 0, so the label is placed relative to the screen
				// centre: viewport x 0.75 gives a quarter of the default width to the right.
				float x = (viewportPoint.x - 0.5f) * Globe.s_fDefaultResolutionWidth;
				float y = (viewportPoint.y - 0.5f) * Globe.s_fDefaultResolutionHeight;
				viewportPoint.Set(x, y, 0f);
				transform.localPosition = viewportPoint;
			}
		}
		
		public void Show(Vector3 vPos, int nEffect)
		{
			// The scale tween restarts only on the hidden-to-shown change, so repeated Show calls
			// while visible refresh the text and fade without re-popping.
			if (!this.m_bShow && this.m_TweenScale != null)
			{
				this.m_TweenScale.tweenFactor = 0f;
				this.m_TweenScale.PlayForward();
			}
			this.m_bShow = true;
			this.m_vBasePosition = vPos + BuffTips.kOffset;
			if (this.m_TweenAlpha != null)
			{
				this.m_TweenAlpha.tweenFactor = 0f;
				this.m_TweenAlpha.PlayForward();
			}
			if (this.m_TextLabel != null)
			{
				// -1 shows "Max", and any other value is shown as a percentage, e.g. 15 becomes
				// "15%".
				this.m_TextLabel.text = ((nEffect == -1) ? "Max" : (string.Empty + nEffect + "%"));
			}
		}
		
		public void Hide()
		{
			this.m_bShow = false;
		}
		
		public bool isShow
		{
			get
			{
				return this.m_bShow;
			}
		}
	}
}

/*
 * Full-screen cover shown at launch; dismissing it either loads the tutorial scene or hands
 * control to RootSence.OnStart.
 */
using UnityEngine;

namespace MainSence
{
	public class StartPage : BasePage
	{
		public UITexture m_CoverTexture;
		public UITexture m_LogoTexture;
		// Use this for initialization
		void Start ()
		{
			UIRoot root = FindObjectOfType(typeof( UIRoot )) as UIRoot;
			if (root != null)
			{	
				// Converts screen pixels into UIRoot units so the cover fills the screen.
				// activeHeight 640 on a 1280x720 screen gives a factor of 0.889, height 640 and
				// width ceil(1137.8) = 1138.
				float fPixelSize    = (float)root.activeHeight / (float)Screen.height;
				int nHeight             = Mathf.CeilToInt(Screen.height * fPixelSize);
				int nWidth              = Mathf.CeilToInt(Screen.width  * fPixelSize);
				
				m_CoverTexture.width        = nWidth;
				m_CoverTexture.height       = nHeight;
				m_CoverTexture.mainTexture  = Common.RezManager.instance.LoadResource("Z-Texture/Cover", typeof(Texture2D)) as Texture;
			}
		}
		
		public override void Show()
		{
			GetComponent< UIPanel >().alpha = 1;
			transform.localPosition = Vector3.zero;
		}

		public override void Hide()
		{
			// Cleared first, so the back key stops quitting the app from this page.
			PlayerData.instance.m_bShowBegin = false;
			if ( !PlayerData.instance.completeTutorial )
			{
				Application.LoadLevel( Common.Globe.s_TutorialSence );
			}
			else
			{
				base.Hide();
				RootSence.instance.OnStart();

				if ( !PlayerData.instance.m_bShowBegin )
				{
					if ( SoundManager.Instance != null ) SoundManager.Instance.PlaySound( "s20" );
				}
			}
		}
	}
}

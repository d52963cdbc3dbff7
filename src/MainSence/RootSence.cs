/*
 * Runs the main menu scene. In Start it finds the page objects and the HUD labels, shows one page
 * at a time, and keeps the on-screen coin total and its floating +/- labels matched to PlayerData.
 * Other pages reach it through the static instance and call back into SwitchPage, PayCoin,
 * ShowStorePage and PlayUpgradeEffect. The store canvas is wired to PayCompleted and
 * HideStorePage, so closing the store returns to the page that was open before it. A coroutine
 * holds isLoading true until the character page has loaded and the start page has been shown or
 * dismissed.
 */
using UnityEngine;
using System.Collections;
using CommonRescource;
using Common;

namespace MainSence
{
	public class RootSence : MonoBehaviour
	{
        /// <summary>
        /// Unknown is 0, the default of m_CurrentPageKey before the first SwitchPage; the other
        /// keys start at 1 and each selects one page field in SwitchPage.
        /// </summary>
        public enum PageKey
        {
            Unknown,
            Character = 1,
            Upgrade,
            Aura,
            Shop,
            Options,
            Email,
            AchievementPage,
        }

		public const string kBackground = "BG_Map";

		/// <summary>
		/// Object names looked up with GameObject.Find in Start. The background and the two
		/// coin-label groups are null-checked; each of the others must exist in the scene or Start
		/// throws on the missing object.
		/// </summary>
		public const string kStartPage = "StartPage";
		public const string kCoinPage = "CoinPage";
		public const string kCharacterPage = "CharacterPage";
		public const string kUpgradePage = "UpgradePage";
		public const string kAuraPage = "AuraPage";
		public const string kShopPage = "ShopPage";
		public const string kOptionsPage = "OptionsPage";
        public const string kEmailPage = "EmailPage";
        public const string kAchievementPage = "AchievementPage";

		public const string kPlayerCoin = "PlayerCoin";
        public const string kGameCenterMessage = "GameCenterMessage";
		protected const string kIncCoins = "IncCoins";
		protected const string kDecCoins = "DecCoins";
		protected const string kUpgradeEffect = "UpgradeEffect";

        public AchievementTips      m_AchievementTips;

		protected bool              m_bLoading = true;
        protected PageKey           m_CurrentPageKey;
		/// <summary>
		/// Counter whose parity picks the animator state in PlayUpgradeEffect.
		/// </summary>
		protected int               m_nUpgradePlayCount = 0;
		/// <summary>
		/// Next slot to use in m_IncCoins and m_DecCoins; each wraps modulo its array length.
		/// </summary>
		protected int               m_nIncCoin = 0;
		protected int               m_nDecCoin = 0;
		/// <summary>
		/// Cached results of RequestPayInfo, read back through payAuraCount and payItemCount.
		/// </summary>
		protected int               m_nPayAuraCount = 0;
		protected int               m_nPayItemCount = 0;

		/// <summary>
		/// Page currently shown; ShowStorePage may set it to null, and m_CurrentPageKey is then
		/// what restores it.
		/// </summary>
		protected BasePage          m_CurrentPage;
		protected StartPage         m_StartPage;
		protected CharacterPage     m_CharacterPage;
		protected UpgradePage       m_UpgradePage;
		protected AuraPage          m_AuraPage;
		protected ShopPage          m_ShopPage;
		protected OptionsPage       m_OptionsPage;
        protected EmailPage         m_EmailPage;
        protected AchievementPage   m_AchievementPage;
		protected UIPanel           m_CoinPage;
		protected UILabel           m_PlayerCoin;
        protected UILabel           m_GameCenterMessage;
        protected TweenAlpha        m_GameCenterMessageAlpha;
		/// <summary>
		/// Pools of floating labels built from the children of IncCoins and DecCoins; cycling
		/// through them lets several gains or costs animate at the same time.
		/// </summary>
		protected UILabel[]         m_IncCoins;
		protected UILabel[]         m_DecCoins;
		protected Animator          m_UpgradeEffect;
		protected StoreCanvas       m_StoreCanvas;

		/// <summary>
		/// Set in Start and read by the other pages through instance; it is null until this Start
		/// has run.
		/// </summary>
		protected static RootSence  s_Instance = null;

		// Use this for initialization
		void Start ()
		{
			// Assigned first so that anything reaching RootSence.instance during the rest of Start
			// already sees this object.
			s_Instance                   = this;

			m_StartPage                  = GameObject.Find (kStartPage).GetComponent< StartPage > ();

			m_CharacterPage              = GameObject.Find (kCharacterPage).GetComponent< CharacterPage > ();
			m_UpgradePage                = GameObject.Find (kUpgradePage).GetComponent< UpgradePage > ();
			m_AuraPage                   = GameObject.Find (kAuraPage).GetComponent< AuraPage > ();
			m_ShopPage                   = GameObject.Find (kShopPage).GetComponent< ShopPage > ();
			m_OptionsPage                = GameObject.Find (kOptionsPage).GetComponent< OptionsPage > ();
            m_EmailPage                  = GameObject.Find (kEmailPage).GetComponent< EmailPage > ();
            m_AchievementPage            = GameObject.Find (kAchievementPage).GetComponent< AchievementPage > ();
			
			m_CoinPage                   = GameObject.Find (kCoinPage).GetComponent< UIPanel > ();
			m_PlayerCoin                 = GameObject.Find (kPlayerCoin).GetComponent< UILabel > ();
			m_PlayerCoin.text            = string.Empty + PlayerData.instance.coin;
            m_GameCenterMessage          = GameObject.Find (kGameCenterMessage).GetComponent< UILabel > ();
            m_GameCenterMessage.text     = Globe.g_GlobeInformation[ (int)Globe.GlobeInformation.ConnectGameCenter ][ 0 ];
            m_GameCenterMessageAlpha     = m_GameCenterMessage.GetComponent< TweenAlpha >();
			GameObject coins             = GameObject.Find (kIncCoins);
			// Each child label starts invisible; GetCoin and PayCoin make one visible and replay
			// its tweens. With 3 children the slots are used in the order 0, 1, 2, 0, and so on.
			if (coins != null && coins.transform.childCount != 0)
			{
				m_IncCoins                   = new UILabel[ coins.transform.childCount ];
				for (int i = 0; i < coins.transform.childCount; ++ i)
				{
					m_IncCoins[ i ]          = coins.transform.GetChild( i ).GetComponent< UILabel >();
					m_IncCoins[ i ].alpha    = 0;
				}
			}

			coins = GameObject.Find (kDecCoins);
			if (coins != null && coins.transform.childCount != 0)
			{
				m_DecCoins                   = new UILabel[ coins.transform.childCount ];
				for (int i = 0; i < coins.transform.childCount; ++ i)
				{
					m_DecCoins[ i ]          = coins.transform.GetChild( i ).GetComponent< UILabel >();
					m_DecCoins[ i ].alpha    = 0;
				}
			}

			// The upgrade effect is created once and reused. It is parented here at local z 1000
			// and scale 100, and PlayUpgradeEffect only moves it and plays a state.
			GameObject effectPrefab            = RezManager.instance.LoadResource("Z-Prefabs/item/UpgradeEffect", typeof(GameObject)) as GameObject;
			GameObject upgradeEffect           = Instantiate( effectPrefab ) as GameObject;
			upgradeEffect.transform.parent     = transform;
			upgradeEffect.transform.localPosition   = new Vector3( 0, 0, 1000 );
			upgradeEffect.transform.localScale      = new Vector3( 100, 100, 100 );
			m_UpgradeEffect                    = upgradeEffect.GetComponent< Animator >();

			m_StoreCanvas = GameObject.Find( Globe.s_StorePage ).GetComponent< StoreCanvas > ();
			// The store reports purchases through PayCompleted and reports its closing through
			// HideStorePage.
			m_StoreCanvas.m_PayCompleted = PayCompleted;
			m_StoreCanvas.m_HideEvent = HideStorePage;

			GameObject background              = GameObject.Find (kBackground);
			if (background != null)
			{
				background.renderer.material.mainTexture    = RezManager.instance.LoadResource("Z-Texture/BG6", typeof(Texture2D)) as Texture;
			}

			// Started by name; LoadResources below does the waiting.
			StartCoroutine ("LoadResources");

			if ( SoundManager.Instance != null )
			{	
				SoundManager.Instance.PlayMusic( "bg1" );	
			}
		}

		// Update is called once per frame
		void Update ()
		{
			if ( Input.GetKeyDown( KeyCode.Escape ) )
			{
				OnKeyCodeBack();
			}
		}

        /// <summary>
        /// Hides the current page, shows the requested one and records its key. For Unknown no page
        /// is shown: m_CurrentPage keeps pointing at the page just hidden, and the key becomes
        /// Unknown.
        /// </summary>
        public void SwitchPage(PageKey page)
        {
            if ( m_CurrentPage != null )
            {
                m_CurrentPage.Hide();
            }
            switch (page)
            {
                case PageKey.Character :
                    m_CharacterPage.Show();
                    m_CurrentPage = m_CharacterPage;
                    break;
                case PageKey.Upgrade :
                    // The upgrade page reads its selection during Show, so the selection is copied
                    // from the character page before Show.
                    m_UpgradePage.SelectCharacter( m_CharacterPage.selectCharacter );
                    m_UpgradePage.Show();
                    m_CurrentPage = m_UpgradePage;
                    break;
                case PageKey.Aura :
                    m_AuraPage.Show();
                    m_CurrentPage = m_AuraPage;
                    break;
				case PageKey.Shop :
					m_ShopPage.Show();
					m_CurrentPage = m_ShopPage;
					break;
                case PageKey.Options:
                    m_OptionsPage.Show();
                    m_CurrentPage = m_OptionsPage;
                    break;
                case PageKey.Email:
                    m_EmailPage.Show();
                    m_CurrentPage = m_EmailPage;
                    break;
                case PageKey.AchievementPage:
                    m_AchievementPage.Show();
                    m_CurrentPage = m_AchievementPage;
                    break;
            }
            m_CurrentPageKey = page;
        }

		/// <summary>
		/// nCoins is passed straight to StoreCanvas.Show. With a third-party shop the current page
		/// stays visible and assigned. Otherwise it is hidden and cleared, and m_CurrentPageKey is
		/// left unchanged for HideStorePage.
		/// </summary>
		public void ShowStorePage( int nCoins )
		{
			if (!Globe.s_bThirdPartyShop && m_CurrentPage != null)
			{
				m_CurrentPage.Hide();
				m_CurrentPage = null;
			}
			m_StoreCanvas.Show( nCoins );
			if ( SoundManager.Instance != null )
			{
				SoundManager.Instance.PlaySound( "s55" );
			}
		}

		/// <summary>
		/// Re-shows the page recorded before the store opened. If that page was never hidden
		/// (third-party shop), SwitchPage hides it and shows it again.
		/// </summary>
		public void HideStorePage()
		{
			SwitchPage( m_CurrentPageKey );
		}

		/// <summary>
		/// On success, compares the coin label with PlayerData.coin. Any difference is taken off
		/// and then re-added through GetCoin, so the gain is saved and shown as a floating label.
		/// Example: label 100 and coin 600 give nAdd 500; coin goes back to 100, and GetCoin(500)
		/// returns it to 600 and shows +500. If the label does not parse, only the label is
		/// rewritten.
		/// </summary>
		public void PayCompleted( int nResult )
		{
			if ( nResult == 0 )	//	success
			{
				int nCoin = 0;
				if ( int.TryParse ( m_PlayerCoin.text, out nCoin ) )
				{
					if ( nCoin != PlayerData.instance.coin )
					{
						int nAdd = PlayerData.instance.coin - nCoin;
						PlayerData.instance.coin -= nAdd;
						GetCoin( nAdd );
					}
				}
				m_PlayerCoin.text = string.Empty + PlayerData.instance.coin;
				if ( nResult == 0 && SoundManager.Instance != null )
				{
					SoundManager.Instance.PlaySound( "s63" );
				}
			}
		}

		/// <summary>
		/// Subtracts and saves first, then shows -nCoins on the next decrease label. Both tweens
		/// are reset to factor 0 before PlayForward, so a label still mid-animation restarts from
		/// the beginning. Mathf.Abs keeps a single minus sign if a negative amount is passed.
		/// </summary>
		public void PayCoin( int nCoins )
		{
			PlayerData.instance.coin -= nCoins;
			PlayerData.instance.SaveData();

			m_PlayerCoin.text = string.Empty + PlayerData.instance.coin;
			m_DecCoins[ m_nDecCoin ].alpha = 1f;
			m_DecCoins[ m_nDecCoin ].text = "-" + Mathf.Abs( nCoins );
			
			TweenAlpha ta = m_DecCoins[ m_nDecCoin ].GetComponent< TweenAlpha >();
			ta.tweenFactor = 0;
			ta.PlayForward();

			TweenPosition tp = m_DecCoins[ m_nDecCoin ].GetComponent< TweenPosition >();
			tp.tweenFactor = 0;
			tp.PlayForward();
			m_nDecCoin = ( m_nDecCoin + 1 ) % m_DecCoins.Length;
		}

		/// <summary>
		/// Mirrors PayCoin for gains: it adds, saves, updates the total and animates +nCoins on the
		/// next increase label.
		/// </summary>
		public void GetCoin( int nCoins )
		{
			PlayerData.instance.coin += nCoins;
			PlayerData.instance.SaveData();

			m_PlayerCoin.text = string.Empty + PlayerData.instance.coin;
			m_IncCoins[ m_nIncCoin ].alpha = 1f;
			m_IncCoins[ m_nIncCoin ].text = "+" + nCoins;
			
			TweenAlpha ta = m_IncCoins[ m_nIncCoin ].GetComponent< TweenAlpha >();
			ta.tweenFactor = 0;
			ta.PlayForward();

			TweenPosition tp = m_IncCoins[ m_nIncCoin ].GetComponent< TweenPosition >();
			tp.tweenFactor = 0;
			tp.PlayForward();
			m_nIncCoin = ( m_nIncCoin + 1 ) % m_IncCoins.Length;
		}

		/// <summary>
		/// Places the shared effect 0.42 units above the target. % binds tighter than +, so the
		/// state name alternates Idle1, Idle0, Idle1, and so on across calls.
		/// </summary>
		public void PlayUpgradeEffect( Transform trans )
		{
			m_UpgradeEffect.transform.position = trans.position + new Vector3( 0, 0.42f, 0 );
			m_UpgradeEffect.Play("Idle" + (++ m_nUpgradePlayCount) % 2 );
		}

		/// <summary>
		/// Takes a snapshot of how many aura and shop upgrades are affordable now; the two
		/// properties return this snapshot until the next call.
		/// </summary>
		public void RequestPayInfo()
		{
			m_nPayAuraCount = m_AuraPage.CalculatePayCount();
			m_nPayItemCount = m_ShopPage.CalculatePayCount();
		}

        public bool isLoading
        {
            get { return m_bLoading; }
        }

        public PageKey currentPage
        {
            get { return m_CurrentPageKey; }
        }

		public int payAuraCount
		{
			get { return m_nPayAuraCount; }
		}

		public int payItemCount
		{
			get { return m_nPayItemCount; }
		}

		public static RootSence instance
		{
			get
			{
				return s_Instance;
			}
		}

        /// <summary>
        /// Replays the Game Center message tween from its start on every call.
        /// </summary>
        public void UnconnectGameCenter()
        {
            m_GameCenterMessageAlpha.tweenFactor = 0;
            m_GameCenterMessageAlpha.PlayForward();
        }

		/// <summary>
		/// Reached from StartPage.Hide once the start page is dismissed. It reveals the coin panel,
		/// starts the achievement tips, reports a nonzero best score to leaderboard 0 and opens the
		/// character page.
		/// </summary>
		public void OnStart()
		{
			m_CoinPage.alpha = 1f;
            m_AchievementTips.isRunning = true;

			if ( PlayerData.instance.topScore != 0 )
			{
                PlatformInterface.ReportLeaderboard( 0, PlayerData.instance.topScore );
			}

			SwitchPage( PageKey.Character );
		}

		/// <summary>
		/// Does nothing when payments are disabled; otherwise opens the store with int.MaxValue as
		/// the amount.
		/// </summary>
		public void OnOpenStorePage()
		{
			if ( Globe.s_bPayEnabled )
			{
				ShowStorePage( int.MaxValue );
			}
		}

		public void OnRestore()
		{
			m_PlayerCoin.text = string.Empty + PlayerData.instance.coin;
		}

		/// <summary>
		/// Back key order: an open store is closed first. While the start page is still up, or on
		/// the character page, the app quits. Any other page returns to the character page. With
		/// key Unknown nothing happens.
		/// </summary>
		protected void OnKeyCodeBack()
		{
			if ( m_StoreCanvas.isShow )
			{
				m_StoreCanvas.TryHide();
			}
			else
			{
				if ( PlayerData.instance.m_bShowBegin )
				{
					PlatformInterface.ApplicationQuit();
				}
				else
				{
					switch ( m_CurrentPageKey )
					{
						case PageKey.Character :
							PlatformInterface.ApplicationQuit();
							break;
						case PageKey.Upgrade :
						case PageKey.Aura :
						case PageKey.Shop :
						case PageKey.Options :
						case PageKey.Email :
						case PageKey.AchievementPage :
							SwitchPage( PageKey.Character );
							if ( SoundManager.Instance != null )
							{
								SoundManager.Instance.PlaySound( "s56" );
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Skips one frame, then polls every frame until the character page stops loading. Only
		/// after that is the start page shown or dismissed; dismissing it leads into OnStart.
		/// isLoading turns false only at the end.
		/// </summary>
		IEnumerator LoadResources()
		{
			yield return 0;

			while( m_CharacterPage.isLoading )
			{
				yield return 0;
			}

			if ( PlayerData.instance.m_bShowBegin )
			{
				m_StartPage.Show ();
			}
			else
			{
				m_StartPage.Hide ();
			}

            m_bLoading = false;
		}

		public void test( string s )
		{
			Globe.printStack();
		}
	}
}

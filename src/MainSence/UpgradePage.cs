/*
 * Shows the selected character's upgrade screen: a live copy of its model, its per-level
 * descriptions, stars, experience bar and the coin price of the next level. The selection arrives
 * through SelectCharacter before Show. Show builds the model and the lock or aura objects, and
 * Hide destroys them, so they exist only while the page is visible. Level data is a chain of rows
 * in Globe.g_AvatarAttributes: the identity row is level 0, each kNextLevel entry names the next
 * row, and 0 marks the last level. Buying a level pays the rest of that level's kLevelExp through
 * RootSence.PayCoin and refreshes the display.
 */
using UnityEngine;
using CommonRescource;
using Common;

namespace MainSence
{
	public class UpgradePage : BasePage
	{
		/// <summary>
		/// Child names looked up under the UpgradeState object in Start.
		/// </summary>
		protected struct PropCtrls
		{
			public const string kDescription         = "Description";
			public const string kLevel               = "Level";
			public const string kMaxLevel            = "MaxLevel";
			public const string kExp                 = "Exp";
			public const string kCoin                = "Coin";
            public const string kStar                = "Star";
            public const string kLevelDescription    = "LevelDescription";
		}

		protected const string kBackButton          = "UpgradeBack";
		protected const string kUpgradeLevelUp      = "CharacterLevelUpBtn";
		protected const string kHeroLocal           = "HeroLocal";

		protected int               m_nSelectCharacter      = 0;			//	自动同步CharacterPage的选择
		/// <summary>
		/// Level recorded at the last selection or purchase; RefreshInfo compares it with the
		/// current level to flash the newly unlocked description.
		/// </summary>
		protected int               m_nCharacterLevel       = 0;
        public GameObject           m_CharacterLock;
		protected UIButton          m_LevelUpButton;
		protected Transform         m_HeroLocal;
		protected GameObject        m_UpgradeHero;			//	角色升级界面显示着的Hero
        /// <summary>
        /// Lock overlay copied from m_CharacterLock for a locked character; Hide destroys it.
        /// </summary>
        protected GameObject        m_LockEffect;
		protected UILabel           m_DescriptionLabel;
		protected UISprite          m_CharacterLevel;
		protected UISprite          m_MaxLevel;
		protected UISprite          m_CharacterExp;
		protected UILabel           m_UpgradeCoin;
        protected Transform         m_LevelStar;
        protected Transform         m_LevelDesc;

		// Use this for initialization
		void Start ()
		{
			m_LevelUpButton = GameObject.Find ( kUpgradeLevelUp ).GetComponent< UIButton >();
			m_HeroLocal     = transform.FindChild( kHeroLocal );
			m_UpgradeHero   = null;

			Transform upgradestate = GameObject.Find( "UpgradeState" ).transform;
			m_DescriptionLabel    = upgradestate.FindChild( PropCtrls.kDescription ).GetComponent< UILabel >();
			m_CharacterLevel      = upgradestate.FindChild( PropCtrls.kLevel ).GetComponent< UISprite >();
			m_MaxLevel            = upgradestate.FindChild( PropCtrls.kMaxLevel ).GetComponent< UISprite >();
			m_CharacterExp        = upgradestate.FindChild( PropCtrls.kExp ).GetComponent< UISprite >();
			m_UpgradeCoin         = upgradestate.FindChild( PropCtrls.kCoin ).GetComponent< UILabel >();
            m_LevelStar           = upgradestate.FindChild( PropCtrls.kStar );
            m_LevelDesc           = upgradestate.FindChild( PropCtrls.kLevelDescription );
		}
		
		/// <summary>
		/// Reads the identity row, not the current level's row, so the prefab, aura colour and
		/// description are those of level 0.
		/// </summary>
		public override void Show()
		{
			base.Show();

			//	整个过程同步
			PlayerData.HunterData data = PlayerData.instance.hunterData[ m_nSelectCharacter ];
			int nIdentity = data.identity;
			int[] charaAttribute = Globe.g_AvatarAttributes[ nIdentity ];

			//	初始化Hero
			GameObject prefab = RezManager.instance.LoadResource( "Z-Prefabs/avatar/Debut/Debut" + charaAttribute [ SnakeSence.PlayerAvatar.Parameter.kPrefab ], typeof( GameObject ) ) as GameObject;
			m_UpgradeHero = Instantiate( prefab ) as GameObject;
			m_UpgradeHero.transform.parent = m_HeroLocal;
			m_UpgradeHero.transform.localPosition = Vector3.zero;
			m_UpgradeHero.transform.localScale = new Vector3( 100, 100 , 100 );

			// block 1 marks a locked character: no purchase controls, a grey still model, and the
			// lock overlay if one is assigned.
			if ( data.block == 1 )
			{
				m_LevelUpButton.gameObject.SetActive( false );
				m_UpgradeCoin.alpha = 0;
				m_UpgradeHero.GetComponentInChildren<SpriteRenderer>().color = Color.gray;
                m_UpgradeHero.GetComponentInChildren< Animator >().enabled = false;

                if ( m_CharacterLock != null )
                {
                    m_LockEffect = Instantiate( m_CharacterLock ) as GameObject;
                    m_LockEffect.name = "Lock";
                    m_LockEffect.transform.parent = m_HeroLocal.transform;
                    m_LockEffect.transform.localPosition = Vector3.zero;
                    m_LockEffect.transform.localScale = Vector3.one;
                    m_LockEffect.GetComponent< UIPanel >().alpha = 1;
                }
			}
			else
			{
				// kBuffColor is read as 1-based here; a value of 1 selects entry 0 of
				// s_PlayerAuraPrefabFile.
				string prefabfile = SnakeSence.Context.s_PlayerAuraPrefabFile[ charaAttribute[ SnakeSence.PlayerAvatar.Parameter.kBuffColor ] - 1 ];
				GameObject auraprefab  = RezManager.instance.LoadResource( prefabfile, typeof(GameObject) ) as GameObject;
				GameObject aura = Instantiate( auraprefab ) as GameObject;
				aura.name = "aura";
				aura.transform.parent = m_UpgradeHero.transform;
				aura.transform.localPosition = Vector3.zero;
				aura.transform.localScale = Vector3.one;
				
				// Only in this branch, every object under this page, including the new model and
				// aura, is moved to the UI layer.
				foreach ( Transform child in transform.GetComponentsInChildren< Transform >() )
				{
					child.gameObject.layer = LayerMask.NameToLayer("UI");
				}
			}

            // Walks the level chain from level 0 and writes each following level's kUpgrade text
            // into successive LevelDescription children, so child i gets the text of level i+1. A
            // chain of three rows fills children 0 and 1, and the loop stops at the row with no
            // next level.
            for ( int i = 0; charaAttribute [SnakeSence.PlayerAvatar.Parameter.kNextLevel] != 0; ++ i )
            {
                Transform child = m_LevelDesc.GetChild( i );
                if ( child == null ) break;
                UILabel cl = child.GetComponent< UILabel >();
                nIdentity = charaAttribute[ SnakeSence.PlayerAvatar.Parameter.kNextLevel ];
                charaAttribute = Globe.g_AvatarAttributes[ nIdentity ];
                cl.text = Globe.g_CharacterInformation[ nIdentity ][ Globe.CharacterInformation.kUpgrade ];
            }
			m_DescriptionLabel.text = Globe.g_CharacterInformation[ data.identity ][ Globe.CharacterInformation.kDesc ];

			TweenScale ts = GetComponent< TweenScale >();
			ts.tweenFactor = 0;
			ts.PlayForward();
		}
		
		/// <summary>
		/// Destroys the objects that Show created, so the next Show starts with none.
		/// </summary>
		public override void Hide()
		{	
			base.Hide();

			if ( m_UpgradeHero != null )
			{
				Destroy( m_UpgradeHero );
				m_UpgradeHero = null;
			}
            if ( m_LockEffect != null )
            {
                Destroy( m_LockEffect );
                m_LockEffect = null;
            }
		}

		/// <summary>
		/// Also records the level at selection time, so no flash effect plays on the first refresh.
		/// </summary>
		public void SelectCharacter( int nSelect )
		{
			m_nSelectCharacter = nSelect;
			m_nCharacterLevel = PlayerData.instance.hunterData[ m_nSelectCharacter ].level;
			RefreshInfo();
		}

		public void OnButtonClick( GameObject btn )
		{
			// The default sound is 56; the level-up button uses 54.
			int nSound = 56;
			switch (btn.name)
			{
			case kBackButton :	//	返回主页
				RootSence.instance.SwitchPage( RootSence.PageKey.Character );
				break;
			case kUpgradeLevelUp :
				nSound = 54;
				UpgradeCharacter ();
				break;
			}
			
			if ( SoundManager.Instance != null ) SoundManager.Instance.PlaySound( "s" + nSound );
		}
		
		/// <summary>
		/// Follows kNextLevel data.level times to reach the current level's row. The price is that
		/// row's kLevelExp minus the experience already held, for example 300 - 120 = 180. When
		/// coins are short, the store opens with that price.
		/// </summary>
		protected void UpgradeCharacter()
		{
			//	将最终值更新到用户数据
			PlayerData.HunterData data = PlayerData.instance.hunterData[ m_nSelectCharacter ];
			if ( data.block == 1 )
			{
				return;
			}

			int[] attributes = Globe.g_AvatarAttributes[ data.identity ];
			for ( int i = 0; i < data.level; ++ i )
			{
				if ( attributes[ SnakeSence.PlayerAvatar.Parameter.kNextLevel ] == 0 ) break;

				attributes = Globe.g_AvatarAttributes[ attributes[ SnakeSence.PlayerAvatar.Parameter.kNextLevel ] ];
			}

			int payment    = attributes[ SnakeSence.PlayerAvatar.Parameter.kLevelExp ] - data.exp;
			if ( PlayerData.instance.coin < payment )
			{
				RootSence.instance.ShowStorePage( payment );
			}
			else
			{
				// RefreshInfo runs before m_nCharacterLevel is updated, so it still sees the old
				// level and flashes the description that was just unlocked.
				data.level    += 1;
				data.exp       = 0;
				RootSence.instance.PayCoin( payment );
				RootSence.instance.PlayUpgradeEffect( m_UpgradeHero.transform );
				RefreshInfo();
				m_nCharacterLevel = data.level;

				if ( SoundManager.Instance != null ) SoundManager.Instance.PlaySound( "s63" );
			}
		}

		/// <summary>
		/// Rebuilds the labels, bar, button and stars for the current level's row, found by the
		/// same walk as in UpgradeCharacter.
		/// </summary>
		protected void RefreshInfo()
		{
			PlayerData.HunterData data = PlayerData.instance.hunterData[ m_nSelectCharacter ];
			int nIdentity = data.identity;
			int[] charaAttribute = Globe.g_AvatarAttributes[ nIdentity ];
            for ( int i = 0; i < data.level; ++ i )
            {
                if ( charaAttribute[ SnakeSence.PlayerAvatar.Parameter.kNextLevel ] == 0 ) break;

                nIdentity = charaAttribute[ SnakeSence.PlayerAvatar.Parameter.kNextLevel ];
                charaAttribute = Globe.g_AvatarAttributes[ nIdentity ];
            }

			if ( charaAttribute [SnakeSence.PlayerAvatar.Parameter.kNextLevel] != 0 )
			{
				m_CharacterLevel.alpha   = 1;
				// Sprite names are numbers: level 0 uses 165 and level 2 uses 167.
				m_CharacterLevel.spriteName  = string.Empty + (164 + data.level + 1);
				m_MaxLevel.alpha         = 0;

				int exp = charaAttribute [SnakeSence.PlayerAvatar.Parameter.kLevelExp];
				int delta = exp - data.exp;
				m_UpgradeCoin.alpha = 1;
				m_UpgradeCoin.text = string.Empty + delta;
				// Equals data.exp / exp, capped at 1; 120 out of 300 fills 0.4.
				float fExpAmount = 1.0f - 1.0f * (exp - data.exp) / exp;
				m_CharacterExp.fillAmount = ( fExpAmount > 1.0f ) ? 1.0f : fExpAmount;
				m_LevelUpButton.gameObject.SetActive( true );

				// When coins are too few, the button stops pulsing and stays clickable only when
				// payments are on, in which case a click opens the store.
				if ( PlayerData.instance.coin < delta )
				{
					m_LevelUpButton.transform.localScale = Vector3.one;
					m_LevelUpButton.GetComponent<TweenScale>().enabled = false;
					if (!Globe.s_bPayEnabled)
					{
						m_LevelUpButton.isEnabled = false;
					}
					else
					{
						m_LevelUpButton.isEnabled = true;
					}
				}
				else
				{
					m_LevelUpButton.isEnabled = true;
					m_LevelUpButton.GetComponent<TweenScale>().enabled = true;
				}
			}
			else
			{
				// At the last level: the maximum badge, a full bar, no price or button, and the
				// hero achievement check with the final row's identity.
				m_CharacterLevel.alpha   = 0;
				m_MaxLevel.alpha         = 1;
				m_CharacterExp.fillAmount = 1;

				m_UpgradeCoin.alpha = 0;
				m_LevelUpButton.gameObject.SetActive( false );
				PlayerData.instance.CheckAchievement( Globe.AchievementType.kHeroLock, nIdentity, RootSence.instance.m_AchievementTips.AddNewAchievement, true );
			}

            // Shows the first data.level stars.
            for ( int i = 0; i < m_LevelStar.childCount; ++ i )
            {
                if ( i < data.level )
                {
                    m_LevelStar.GetChild( i ).gameObject.SetActive( true );
                }
                else
                {
                    m_LevelStar.GetChild( i ).gameObject.SetActive( false );
                }
            }

            // Descriptions of reached levels are opaque and the others sit at alpha 0.4. After a
            // purchase from level 1 to level 2, child 1 has i < 2 and equals the old level, so its
            // effect tween replays.
            for ( int i = 0; i < m_LevelDesc.childCount; ++ i )
            {
                UILabel cl = m_LevelDesc.GetChild( i ).GetComponent< UILabel >();
                if ( i < data.level )
                {
                    cl.alpha = 1f;
                    
                    if ( m_nCharacterLevel != data.level && m_nCharacterLevel == i )
                    {	//	启动更新效果
                        TweenAlpha ta = cl.transform.FindChild( "effect" ).GetComponent< TweenAlpha >();
                        ta.tweenFactor = 0;
                        ta.PlayForward();
                    }
                }
                else
                {
                    cl.alpha = 0.4f;
                }
            }
		}
	}
}

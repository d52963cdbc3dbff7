/*
 * Shows the item upgrade list and lets the player buy the next level of the selected item with
 * coins. An item's current row in Globe.g_ItemData and g_ItemInformation is its index * TotalStat
 * + level + 1. That row's kNextID names the row of the next level, whose kGold is the price; a
 * kNextID of 0 means the item is maxed. Purchases go through RootSence.PayCoin, or open the store
 * when coins are short.
 */
using UnityEngine;
using Common;
using CommonRescource;

namespace MainSence
{
	public class ShopPage : BasePage
	{
		protected const string kShopUpgrade = "ShopUpgrade";
		protected const string kBackButton = "ShopBack";

		protected UIButton m_UpgradeButton;

		// Use this for initialization
		void Start ()
		{
			m_UpgradeButton = GameObject.Find( kShopUpgrade ).GetComponent< UIButton >();
		}
		
		public override void Show()
		{
			base.Show();
			for ( int i = 0; i < PlayerData.instance.itemData.Count; ++ i )
			{
				RefreshInfo( i );
			}
		}
		
		public override void Hide()
		{
			base.Hide();
		}

		/// <summary>
		/// Counts the items whose next level exists and costs no more than the current coins.
		/// Example: item 1 at level 2 reads row TotalStat + 3, then takes the price from the row
		/// its kNextID points to.
		/// </summary>
		public int CalculatePayCount()
		{
			int nResult = 0;
			
			for ( int i = 0; i < PlayerData.instance.itemData.Count; ++ i )
			{
				PlayerData.ItemData item = PlayerData.instance.itemData[ i ];
				int[] attributes = Globe.g_ItemData[ i * CommonRescource.Context.TotalStat + item.level + 1 ];
				int upgrade = attributes[ SnakeSence.Context.ItemParameter.kNextID ];
				if ( upgrade != 0 )
				{
					attributes = Globe.g_ItemData[ upgrade ];
					if ( PlayerData.instance.coin >= attributes[ SnakeSence.Context.ItemParameter.kGold ] )
					{
						nResult ++;
					}
				}
			}
			
			return nResult;
		}

		/// <summary>
		/// Fills the grid entry at index nSelect, so the order of the ItemGrid children must match
		/// the order of itemData. attributes is switched to the next level's row, so the button
		/// check below compares coins with the next price.
		/// </summary>
		public void RefreshInfo( int nSelect )
		{
			PlayerData.ItemData item = PlayerData.instance.itemData[ nSelect ];
			Transform shop = GameObject.Find( "ItemGrid" ).transform.GetChild( nSelect );
			UILabel name = shop.FindChild( "Name" ).GetComponent< UILabel >();
			UILabel description = shop.FindChild( "Description" ).GetComponent< UILabel >();
			UILabel coin = shop.FindChild( "Coin" ).GetComponent< UILabel >();
			Transform level = shop.FindChild( "Level" ).GetComponent< Transform >();
			
			int id = nSelect * CommonRescource.Context.TotalStat + item.level + 1;
			name.text = Globe.g_ItemInformation[ id ][ Globe.ItemInformation.kName ];
			description.text = Globe.g_ItemInformation[ id ][ Globe.ItemInformation.kDesc ];
			int[] attributes = Globe.g_ItemData[ id ];
			
			int upgrade = attributes[ SnakeSence.Context.ItemParameter.kNextID ];
			if ( upgrade != 0 )
			{
				attributes = Globe.g_ItemData[ upgrade ];
				coin.text = string.Empty + attributes[ SnakeSence.Context.ItemParameter.kGold ];
			}
			else
			{
				// A maxed item shows Sell out and triggers the item achievement check for its
				// final row.
				coin.text = "Sell out";
				PlayerData.instance.CheckAchievement( Globe.AchievementType.kItem, id, RootSence.instance.m_AchievementTips.AddNewAchievement, true );
			}
			
			// Only the selected item drives the shared upgrade button. If the item is too
			// expensive, the button stops pulsing and stays enabled only when payments are on, in
			// which case a click opens the store. If it is affordable, the button is enabled and
			// pulses. If the item is maxed, the button is disabled.
			if ( PlayerData.instance.m_SelectItemIndex == nSelect )
			{
				if ( upgrade != 0 )
				{
					if ( PlayerData.instance.coin < attributes[ SnakeSence.Context.ItemParameter.kGold ] )
					{
						m_UpgradeButton.isEnabled = Globe.s_bPayEnabled;
						m_UpgradeButton.transform.localScale = Vector3.one;
						m_UpgradeButton.GetComponent< TweenScale >().enabled = false;
					}
					else
					{
						m_UpgradeButton.isEnabled = true;
						m_UpgradeButton.GetComponent< TweenScale >().enabled = true;
					}
				}
				else
				{
					m_UpgradeButton.isEnabled = false;
					m_UpgradeButton.transform.localScale = Vector3.one;
					m_UpgradeButton.GetComponent< TweenScale >().enabled = false;
				}
			}
			
			// Level pips start at child 1, and child i is active when i <= level; level 2 lights
			// children 1 and 2.
			for ( int i = 1; i < level.childCount; i ++ )
			{
				if ( i < item.level + 1 )
				{
					level.GetChild( i ).gameObject.SetActive( true );
				}
				else
				{
					level.GetChild( i ).gameObject.SetActive( false );
				}
			}
		}

		public void OnButtonClick( GameObject btn )
		{
			// 54 is the default click sound and 56 is used for back, giving the names s54 and s56.
			int nSound = 54;
			switch (btn.name)
			{
			case kShopUpgrade :
				UpgradeItem();
				break;
			case kBackButton :
				nSound = 56;
				RootSence.instance.SwitchPage( RootSence.PageKey.Character );
				break;
			}
			if ( SoundManager.Instance != null ) SoundManager.Instance.PlaySound( "s" + nSound );
		}

		/// <summary>
		/// The level is raised before PayCoin, so the SaveData call inside PayCoin runs after the
		/// change. RefreshInfo then shows the new level and the next price.
		/// </summary>
		protected void UpgradeItem()
		{
			int selectIndex = PlayerData.instance.m_SelectItemIndex;
			PlayerData.ItemData item = PlayerData.instance.itemData[ selectIndex ];
			int[] attributes = Globe.g_ItemData[ selectIndex * CommonRescource.Context.TotalStat + item.level + 1 ];
			if ( attributes[ SnakeSence.Context.ItemParameter.kNextID ] > 0 )
			{
				attributes = Globe.g_ItemData[ attributes[ SnakeSence.Context.ItemParameter.kNextID ] ];
				if ( PlayerData.instance.coin < attributes[ SnakeSence.Context.ItemParameter.kGold ] )
				{
					RootSence.instance.ShowStorePage( attributes[ SnakeSence.Context.ItemParameter.kGold ] );
				}
				else
				{
					int nCoin = attributes[ SnakeSence.Context.ItemParameter.kGold ];
					
					item.level += 1;

					RootSence.instance.PayCoin( nCoin );
					RefreshInfo( selectIndex );

					if ( SoundManager.Instance != null ) SoundManager.Instance.PlaySound( "s65" );
				}
			}
		}

		protected void SelectItem( int nSelect )
		{
			PlayerData.instance.m_SelectItemIndex = nSelect;
			RefreshInfo ( nSelect );
		}
	}
}

/*
 * Drives the in-game HUD. Start finds every widget by scene object name and starts LoadData, which
 * waits for MainSence's client shell and scene data. Once those are set, LateUpdate redraws the
 * combo, the four buff icons, the party count, the score and the kills until the game is over or
 * won. The coin label and the progress bar keep updating in every state. Numbers are drawn as
 * child sprites named by a base number plus each digit. LaunchPickUp, Msg_Bar and Msg_UIReset
 * drive the pick-up countdown, the mission banner tween and a reset of the combo and bar state.
 */
using UnityEngine;
using System.Collections;
using SnakeSence;
using SenceSystem;
using ItemSystem;

namespace SenceSystem
{
	using MainSence = SnakeSence.MainSence;
	/// <summary>
	/// 游戏场景控制。
	/// 具体游戏场景可从此类派生。
	/// </summary>
	public class SnakeSenceControl : SenceBase 
	{	
		protected struct ButtonParameter
		{
			public const string kReturn = "ReturnButton";
		}

		/// <summary>
		/// Object names that Start passes to GameObject.Find. Find returns only active objects, so
		/// each named object must exist and be active at Start, or the following GetComponent or
		/// transform access throws.
		/// </summary>
		protected struct StateParameter
		{
			public const string kBuffAttack = "BuffLevel_Attack";
			public const string kBuffAttackSpeed = "BuffLevel_AttackSpeed";
			public const string kBuffDefense = "BuffLevel_Def";
			public const string kBuffCure = "BuffLevel_Cure";
			public const string kStateCoin = "StateCoin";
			public const string kStateTime = "StateTime";
			public const string kStatePart = "StatePart";
			public const string kMissionDesc = "MissionDesc";
			public const string kGameProgress = "GameProgress";
			public const string kPickUpEffect = "PickUpEffect";
			public const string kScoreNums = "StateScore";
			public const string kNumKills = "NumKills";
			public const string kStateCombo = "StateCombo";
			public const string kComboFire = "ComboFire";
		}

		protected const int kBuffTweenRotate = 3;
		protected const int kBuffTweenAlpha = 4;

		protected UILabel m_CoinLabel;
		private UILabel m_PartyCount;
		private UISprite m_GameProgress;
		private UISprite m_PickUpEffect;

		protected Transform m_MissionDesc;
		protected Transform m_StateScore;
		protected Transform m_NumKills;
		private Transform m_Combo;
		private Transform m_ComboFire;

		private TweenScale m_ScoreScale;
		private TweenPosition m_MissionBar;

		protected int m_nComboKill;
		private string m_ComboStr;

		/// <summary>
		/// Last drawn score and kill totals. Both start at 0, and SetScore ignores values of 0 or
		/// less, so a total of 0 is never drawn.
		/// </summary>
		private int m_OldScore = 0;
		protected int m_nNumKills = 0;

		protected float m_fPickUpTime;

		/// <summary>
		/// Last level shown for each of attack, attack speed, defense and cure. Start seeds each to
		/// -1 so that the first UpdateBuff call differs from it, even for level 0.
		/// </summary>
		protected int[] m_BuffLevel;
		protected UISprite m_BuffAttack;
		protected UISprite m_BuffAttackSpeed;
		protected UISprite m_BuffDefense;
		protected UISprite m_BuffCure;

		public float m_MissionBarTime = 1.0f;
		public float m_MaxPickUpTime = 3.0f;

		private int m_MissionNum = 1;

		private SenceData m_SenceData;
		private IClientShell m_ClientShell;
		private MainSence mainSence;

		void Start()
		{
			m_BuffLevel = new int[4];

			for( int i = 0; i < m_BuffLevel.Length; i++ )
			{
				m_BuffLevel[i] = -1;
			}

			m_BuffAttack = UnityEngine.GameObject.Find( StateParameter.kBuffAttack ).GetComponent< UISprite >();
			m_BuffAttackSpeed = UnityEngine.GameObject.Find( StateParameter.kBuffAttackSpeed ).GetComponent< UISprite >();
			m_BuffDefense = UnityEngine.GameObject.Find( StateParameter.kBuffDefense ).GetComponent< UISprite >();
			m_BuffCure = UnityEngine.GameObject.Find( StateParameter.kBuffCure ).GetComponent< UISprite >();

			m_MissionDesc = GameObject.Find( StateParameter.kMissionDesc ).transform;
			m_StateScore = GameObject.Find( StateParameter.kScoreNums ).transform;
			m_NumKills = UnityEngine.GameObject.Find( StateParameter.kNumKills ).transform;
			m_Combo = UnityEngine.GameObject.Find( StateParameter.kStateCombo ).transform;
			m_ComboFire = UnityEngine.GameObject.Find( StateParameter.kComboFire ).transform;

			m_CoinLabel = GameObject.Find( StateParameter.kStateCoin ).GetComponent< UILabel >();
			m_PartyCount = GameObject.Find( StateParameter.kStatePart ).GetComponent< UILabel >();

			// The combo pop tween must sit on the combo root, and the banner slide tween on the
			// mission description object.
			m_ScoreScale = m_Combo.GetComponent< TweenScale >();
			m_MissionBar = m_MissionDesc.GetComponent< TweenPosition >();
			
			m_GameProgress = GameObject.Find( StateParameter.kGameProgress ).GetComponent< UISprite >();
			m_PickUpEffect = GameObject.Find( StateParameter.kPickUpEffect ).GetComponent< UISprite >();

			UIEventListener.Get( GameObject.Find( ButtonParameter.kReturn ) ).onClick = TouchEvent;
			
			StartCoroutine( LoadData() );
		}

		/// <summary>
		/// Waits one frame at a time until the MainSence instance, its client shell and its scene
		/// data all exist. LateUpdate does nothing until m_ClientShell is set here.
		/// </summary>
		protected override IEnumerator LoadData ()
		{
			while (MainSence.instance == null) 
			{
				yield return 0;
			}

			while (MainSence.instance.clientShell == null) 
			{
				yield return 0;
			}

			while (MainSence.instance.senceData == null) 
			{
				yield return 0;
			}

			m_SenceData = MainSence.instance.senceData;

			m_ClientShell = MainSence.instance.clientShell;

			mainSence = MainSence.instance;
		}

		private void Reset()
		{
			m_nComboKill = 0;
		}
		
		private void LateUpdate()
		{
			if( m_ClientShell != null )
			{
				// After game over or victory the combo, buff, score and kill displays freeze at
				// their last values, while the coin label and the progress bar below keep
				// updating.
				if( m_ClientShell.state != IClientShell.State.GameOver 
				   && m_ClientShell.state != IClientShell.State.GameVictory )
				{
					CalculateCombo();

					if( m_SenceData != null )
					{
						UpdateBuff( ref m_BuffLevel[ 0 ], m_SenceData.red, m_BuffAttack );
						UpdateBuff( ref m_BuffLevel[ 1 ], m_SenceData.yellow, m_BuffAttackSpeed );
						UpdateBuff( ref m_BuffLevel[ 2 ], m_SenceData.blue, m_BuffDefense );
						UpdateBuff( ref m_BuffLevel[ 3 ], m_SenceData.green, m_BuffCure );
					}
				
					CalculateState();
				}

				if( PlayerData.instance != null )
				{
					// 金币数量
					m_CoinLabel.text = "" + PlayerData.instance.coin;
				}

				CalculateGameProgress();
			}
		}

		/// <summary>
		/// Redraws one icon only when its level changes. The sprite needs at least five children: 0
		/// to 2 are pips, 3 shows only at BonusSystem.kMaxBuffLevel, and 4 holds the flash tween.
		/// For example, going from 1 to 2 shows pips 0 and 1, hides pip 2 and replays the flash,
		/// while going from 2 to 1 skips the flash. Level 0 hides the icon and leaves the child
		/// alphas untouched.
		/// </summary>
		protected void UpdateBuff( ref int nBuff, int nLevel, UISprite sprite )
		{
			if( nBuff != nLevel )
			{
				if( nLevel == 0 )
				{
					nBuff = nLevel;

					sprite.alpha = 0;
				}
				else
				{
					// 主buff图标控制
					UISprite level = null;
					sprite.alpha = 1;

					// buff1-buff3
					for( int i = 0; i < 3; i++ )
					{
						level = sprite.transform.GetChild( i ).GetComponent< UISprite >();
						level.alpha = i < nLevel ? 1 : 0;
					}

					// buff4
					level = sprite.transform.GetChild( 3 ).GetComponent< UISprite >();
					level.alpha = ( nLevel == ( BonusSystem.kMaxBuffLevel ) ) ? 1 : 0;

					// buff图标动画
					if( nLevel > nBuff )
					{
						TweenAlpha alpha = sprite.transform.GetChild( 4 ).GetComponent< TweenAlpha >();
						alpha.tweenFactor = 0;
						alpha.PlayForward();
					}

					nBuff = nLevel; 
				}
			}
		}

		protected override void TouchEvent( GameObject btn )
		{
			switch( btn.name )
			{
			case ButtonParameter.kReturn:
				MainSence.instance.ShowPauseCanvas();
				break;
			}
		}

		private void CalculateCombo()
		{
			// While the drop-coin display is missing nothing changes. When it exists but is
			// hidden, the combo and its fire effect are hidden as well.
			if( mainSence.snakeCanvas.m_DropCoins == null )
			{
				return;
			}

			if( !mainSence.snakeCanvas.m_DropCoins.isShow )
			{
				m_Combo.gameObject.SetActive( false );
				m_ComboFire.gameObject.SetActive( false );
				return;
			}

			// A combo of 1 or less is never shown. An unchanged count skips the redraw, so the pop
			// tween replays only when the count moves.
			if( mainSence.senceData.comboKill <= 1 || m_nComboKill == mainSence.senceData.comboKill )
			{
				return;
			}
			
			m_ScoreScale.ResetToBeginning();
			m_ScoreScale.enabled = true;

			m_Combo.gameObject.SetActive( true );
			m_ComboFire.gameObject.SetActive( true );
									
			m_nComboKill = mainSence.senceData.comboKill;
			
			// The shown number is one less than comboKill. For example, comboKill 12 gives "11",
			// and each digit d becomes sprite "18 + d", so both digits use "19". Extra children
			// are hidden, and digits beyond the child count are dropped.
			m_ComboStr = "" + ( m_nComboKill - 1 );
			GameObject digit = null;
			
			for( int i = 0; i < m_Combo.childCount; i++ )
			{
				digit = m_Combo.GetChild( i ).gameObject;
				
				if( i < m_ComboStr.Length )
				{
					digit.SetActive( true );
					digit.GetComponent< UISprite >().spriteName = "" + ( 18 + int.Parse( m_ComboStr.Substring( i, 1 ) ) );
				}
				else
				{
					digit.SetActive( false );
				}
			}
		}

		private void CalculateState()
		{
			m_PartyCount.text = "" + m_ClientShell.playerCount + "/" + PlayerData.instance.missionData.numCharacters;
			
			// Digits are redrawn only when a total changes. The score uses the layout with the
			// ones digit first from base 41, and the kills use the left-to-right layout from base
			// 200.
			if( m_OldScore != m_SenceData.totalScore )
			{
				m_OldScore = m_SenceData.totalScore;
				SetScore( m_StateScore, 41, m_OldScore );
			}
			
			if( m_nNumKills != m_SenceData.totalKills )
			{
				m_nNumKills = m_SenceData.totalKills;
				SetScore( m_NumKills, 200, m_nNumKills, true );
			}
		}
	
		/// <summary>
		/// Reads m_ClientShell and m_SenceData, so it needs LoadData to have finished. In any state
		/// other than Running or PickUp the bar is left as it is.
		/// </summary>
		public void CalculateGameProgress()
		{
			switch( m_ClientShell.state )
			{
			case IClientShell.State.Running:
				{
					// 进度条
					if( m_GameProgress != null )
					{
						// Multiplying by 1.0f forces float division, so 3 kills of 12 give 0.25
						// instead of 0.
						m_GameProgress.fillAmount = 1.0f * m_SenceData.killArray / m_ClientShell.clearanceArray;
					}
				}
				break;
			case IClientShell.State.PickUp:
				
				m_fPickUpTime -= Time.deltaTime;
				
				if( m_fPickUpTime <= 0 )
				{
					m_fPickUpTime = 0;
					
					m_ClientShell.DoGameVictory();
				}
				
				int nCount = 0;
				
				GameObject effectPool = GameObject.Find( "EffectPool" );
				
				if( effectPool != null && effectPool.GetComponent< GameItem >() )
				{
					nCount = effectPool.GetComponent< GameItem >().itemCount;
				}
				
				// With no pooled items and no lone characters left, the timer is cut to 0. This
				// comes after the victory check, so victory waits for the next PickUp frame.
				if( nCount == 0 && m_ClientShell.aloneCount == 0)
				{			
					m_fPickUpTime = 0;
				}
				
				m_GameProgress.fillAmount = m_fPickUpTime / m_MaxPickUpTime;
				break;
			}
		}

		private void Msg_Bar()
		{
			m_MissionNum = PlayerData.instance.missionData.missionNums;

			m_MissionBar.PlayForward();
			StartCoroutine( MissionBarUpdate() );
		}

		private void Msg_UIReset()
		{
			m_nComboKill = 0;
			m_ComboStr = "";
			m_Combo.gameObject.SetActive( false );
			m_ComboFire.gameObject.SetActive( false );

			m_MissionBar.transform.localPosition = m_MissionBar.from;

			if( m_GameProgress != null )
			{
				m_GameProgress.fillAmount = 0.0f;
			}
			
			if( m_PickUpEffect != null )
			{
				m_PickUpEffect.gameObject.SetActive( false );
			}
		}

		/// <summary>
		/// Starts the pick-up phase with a full bar, a visible effect and a full timer, which
		/// CalculateGameProgress counts down while the shell reports PickUp.
		/// </summary>
		protected void LaunchPickUp()
		{
			if( m_GameProgress != null )
			{
				m_GameProgress.fillAmount = 1.0f;
			}
			
			if( m_PickUpEffect != null )
			{
				m_PickUpEffect.gameObject.SetActive( true );
			}
			
			m_fPickUpTime = m_MaxPickUpTime;
		}

		private IEnumerator MissionBarUpdate()
		{
			SetScore( m_MissionDesc, 84, m_MissionNum, true );

			m_MissionBar.enabled = true;

			float _time = 0;

			while( _time < m_MissionBarTime )
			{
				_time += Time.deltaTime;
				yield return 0;
			}

			m_MissionBar.PlayReverse();
		}

		/// <summary>
		/// Writes num as sprites named nStart plus each digit, and leaves everything unchanged for
		/// values of 0 or less. With bReverse, the leading digit goes on child 0 and extra children
		/// are hidden, so 12 from base 200 on three children gives "201", "202" and a hidden child.
		/// Without it, the ones digit goes on child 0 and extra children show nStart, so 305 from
		/// base 41 on four children gives "46", "41", "44", "41".
		/// </summary>
		private void SetScore( Transform target, int nStart, int num, bool bReverse = false )
		{
			if( num > 0 )
			{
				string score = "" + num;
				int nRestart = 0;
				int nNumber = 0;

				if( bReverse )
				{
					for( int i = 0; i < target.childCount; i++ )
					{
						if( i < score.Length )
						{
							target.GetChild( i ).GetComponent< UISprite >().spriteName = "" + ( nStart + int.Parse( score.Substring( i , 1 ) ) );
							target.GetChild( i ).gameObject.SetActive( true );
						}
						else
						{
							target.GetChild( i ).gameObject.SetActive( false );
						}
					}
				}
				else
				{
					for( int i = 0; i < target.childCount; i++ )
					{
						if( nRestart < score.Length )
						{
							nNumber = nStart + int.Parse( score.Substring( score.Length - 1 - nRestart, 1 ) );
							target.GetChild( i ).GetComponent< UISprite >().spriteName = "" + nNumber;
						}
						else
						{
							target.GetChild( i ).GetComponent< UISprite >().spriteName = "" + nStart;
						}
						
						nRestart++;					
					}
				}
			}
		}
	}		
}

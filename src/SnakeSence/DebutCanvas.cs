/*
 * Runs the character-debut screen. Show spawns a model of the new character and, if given, the
 * next one, then starts the fade-in. OnAlphaFinish and OnScaleFinish both read m_bShow. While it
 * is shown, the end of the fade starts the main scale, and the end of the scale fills in the
 * labels. Hide (also reached through OnContinue) destroys the models and reverses both tweens, and
 * once the screen is hidden OnAlphaFinish reports game victory. m_TweenAlpha is fetched in Start,
 * so Show and Hide depend on Start having run.
 */
using System;
using UnityEngine;
using Common;

namespace SnakeSence
{
	public class DebutCanvas : MonoBehaviour
	{
		public TweenScale m_MainTweenScale;
		
		public Transform m_NewCharacter;
		
		public Transform m_NextCharacter;
		
		public UILabel m_CharacterName;
		
		public UILabel m_NextCharacterDesc;
		
		protected bool m_bShow;
		
		/// <summary>
		/// Index into Globe.g_AvatarAttributes and Globe.g_CharacterInformation. For the next
		/// character, 0 means none.
		/// </summary>
		protected int m_nDebutCharacter;
		
		protected int m_nNextDebutCharacter;
		
		protected GameObject m_DebutCharacter;
		
		protected GameObject m_NextDebutCharacter;
		
		protected TweenAlpha m_TweenAlpha;

		public DebutCanvas()
		{
			this.m_bShow = false;
		}
		
		private void Start()
		{
			this.m_TweenAlpha = base.GetComponent<TweenAlpha>();
		}
		
		private void Update()
		{
		}
		
		public void Show(int nDebut, int nNextDebut)
		{
			this.m_bShow = true;
			this.m_TweenAlpha.PlayForward();
			this.m_nDebutCharacter = nDebut;
			this.m_nNextDebutCharacter = nNextDebut;
			int[] attributeData = Globe.g_AvatarAttributes[this.m_nDebutCharacter];
			// Column kPrefab of the attribute row gives the number appended to the Debut prefab
			// path in CreateAvatar.
			this.m_DebutCharacter = this.CreateAvatar(attributeData[PlayerAvatar.Parameter.kPrefab]);
			if (this.m_DebutCharacter != null)
			{
				// Falls back to this object's transform when no slot is assigned, so the model
				// still appears under the canvas.
				this.m_DebutCharacter.transform.parent = ((this.m_NewCharacter != null) ? this.m_NewCharacter : base.transform);
				this.m_DebutCharacter.transform.localPosition = Vector3.zero;
				// The new character is drawn at 100 and the next one at 80, so the upcoming hero
				// looks smaller.
				this.m_DebutCharacter.transform.localScale = new Vector3(100f, 100f, 100f);
			}
			// 0 means there is no next character, so no second model is made and OnScaleFinish
			// hides the description.
			if (this.m_nNextDebutCharacter != 0)
			{
				attributeData = Globe.g_AvatarAttributes[this.m_nNextDebutCharacter];
				this.m_NextDebutCharacter = this.CreateAvatar(attributeData[PlayerAvatar.Parameter.kPrefab]);
				if (this.m_NextDebutCharacter != null)
				{
					this.m_NextDebutCharacter.transform.parent = ((this.m_NextCharacter != null) ? this.m_NextCharacter : base.transform);
					this.m_NextDebutCharacter.transform.localPosition = Vector3.zero;
					this.m_NextDebutCharacter.transform.localScale = new Vector3(80f, 80f, 80f);
				}
			}
			if (SoundManager.Instance != null)
			{
				SoundManager.Instance.PlaySound("s84");
			}
		}
		
		public void Hide()
		{
			this.m_bShow = false;
			if (this.m_DebutCharacter != null)
			{
				UnityEngine.Object.Destroy(this.m_DebutCharacter);
				this.m_DebutCharacter = null;
			}
			if (this.m_NextDebutCharacter != null)
			{
				UnityEngine.Object.Destroy(this.m_NextDebutCharacter);
				this.m_NextDebutCharacter = null;
			}
			this.m_TweenAlpha.PlayReverse();
			this.m_MainTweenScale.PlayReverse();
		}
		
		public void OnContinue()
		{
			this.Hide();
			if (SoundManager.Instance != null)
			{
				SoundManager.Instance.PlaySound("s85");
			}
		}
		
		public void OnAlphaFinish()
		{
			// m_bShow tells which way the fade just ran: true means it faded in, false means Hide
			// reversed it.
			if (this.m_bShow)
			{
				if (this.m_MainTweenScale != null)
				{
					this.m_MainTweenScale.PlayForward();
				}
			}
			else
			{
				// Victory is reported only after the fade-out, so the screen has finished closing
				// before the game moves on.
				MainSence.instance.clientShell.OnGameVictory();
			}
		}
		
		public void OnScaleFinish()
		{
			if (this.m_bShow)
			{
				// The name label stays untouched when the debut index is 0.
				if (this.m_nDebutCharacter != 0 && this.m_CharacterName != null)
				{
					this.m_CharacterName.text = Globe.g_CharacterInformation[this.m_nDebutCharacter][Globe.CharacterInformation.kName];
				}
				if (this.m_nNextDebutCharacter != 0)
				{
					if (this.m_NextCharacterDesc != null)
					{
						string sCharacterName = Globe.g_CharacterInformation[this.m_nNextDebutCharacter][Globe.CharacterInformation.kName];
						int[] attributeData = Globe.g_AvatarAttributes[this.m_nNextDebutCharacter];
						// Text and letter spacing follow the current language. Both Chinese
						// variants use spacing 5 and every other language uses 1, with the unlock
						// stage taken from column kAppear.
						if (Globe.s_CurrentLanguage == Globe.Language.Chinese)
						{
							this.m_NextCharacterDesc.text = "下一個英雄:" + sCharacterName + "\n將在第" + attributeData[PlayerAvatar.Parameter.kAppear] + "關解鎖";
							this.m_NextCharacterDesc.spacingX = 5;
						}
						else if (Globe.s_CurrentLanguage == Globe.Language.ChineseSimplified)
						{
							this.m_NextCharacterDesc.text = "下一个英雄:" + sCharacterName + "\n将在第" + attributeData[PlayerAvatar.Parameter.kAppear] + "关解锁";
							this.m_NextCharacterDesc.spacingX = 5;
						}
						else
						{
							this.m_NextCharacterDesc.text = "Next Hero:" + sCharacterName + "\nStage " + attributeData[PlayerAvatar.Parameter.kAppear] + " to unlock";
							this.m_NextCharacterDesc.spacingX = 1;
						}
						this.m_NextCharacterDesc.gameObject.SetActive(true);
					}
				}
				else if (this.m_NextCharacterDesc != null)
				{
					this.m_NextCharacterDesc.gameObject.SetActive(false);
				}
			}
		}
		
		protected GameObject CreateAvatar(int nPrefab)
		{
			// Builds the path from the prefab number, e.g. 3 gives
			// "Z-Prefabs/avatar/Debut/Debut3", and returns null when nothing loads there.
			UnityEngine.Object avatarPrefab = RezManager.instance.LoadResource("Z-Prefabs/avatar/Debut/Debut" + nPrefab, typeof(GameObject));
			if (avatarPrefab == null)
			{
				return null;
			}
			return (UnityEngine.Object.Instantiate(avatarPrefab) as GameObject);
		}
	}
}

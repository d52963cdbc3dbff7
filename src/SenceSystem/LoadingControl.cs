/*
 * Runs the startup scene. It spawns the resource manager, waits for a language to be set, and
 * loads the shared data tables one by one. It then spawns PlayerData and waits for its save to
 * load, brings unlocks and achievements in line with the saved progress, and opens the main scene.
 * Each wait polls one frame at a time, so the steps run strictly in order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SenceSystem
{
	public class LoadingControl : SenceBase 
	{
		/// <summary>
		/// Applied as Application.targetFrameRate in Start, before loading begins.
		/// </summary>
		public int		m_TargetFrame = 60;
		
		protected void Start()
		{
			Application.targetFrameRate = m_TargetFrame;
			
			StartCoroutine(LoadData());
		}
		
		protected void Update()
		{
			if (Input.GetKeyDown (KeyCode.Escape))
			{
				OnKeyCodeBack();
			}
		}
		
		protected override IEnumerator LoadData()
		{
			GameObject			gameResoures = null;
			string				globeInformation = string.Empty;
			string				characterInformation = string.Empty;
			string				auraInformation = string.Empty;
			string				itemInformation = string.Empty;
			string				achievementInformation = string.Empty;
			Dictionary<int, string[]> achievementData = new Dictionary<int, string[]>();

			gameResoures = (GameObject)Instantiate (Resources.Load ("Prefabs/RezManager"));
			gameResoures.name = "RezManager";
			
			// Polls until the RezManager instance exists and has finished loading.
			while(Common.RezManager.instance == null || Common.RezManager.instance.isLoading)
			{
				yield return 0;
			}

            Common.PlatformInterface.Startup();

            // Loops until something, such as SystemLanguage, replaces Unknown with a language.
            while (Common.Globe.s_CurrentLanguage == Common.Globe.Language.Unknown)
            {
                yield return 0;
            }

            // Simplified Chinese picks the _cn files and the _cs code; any other language, English
            // included, gets the _en files and an empty code.
            switch (Common.Globe.s_CurrentLanguage)
            {
                case Common.Globe.Language.ChineseSimplified:
                    {
                        Common.Globe.s_LanguageCode = "_cs";

                        globeInformation = "globe_information_cn.dat";
                        characterInformation = "character_information_cn.dat";
						auraInformation = "aura_information_cn.dat";
						itemInformation = "item_information_cn.dat";
						achievementInformation = "achievement_information_cn.dat";
                    }
                    break;
                default:
                    {
                        Common.Globe.s_LanguageCode = string.Empty;

                        globeInformation = "globe_information_en.dat";
                        characterInformation = "character_information_en.dat";
						auraInformation = "aura_information_en.dat";
						itemInformation = "item_information_en.dat";
						achievementInformation = "achievement_information_en.dat";
                    }
                    break;
            }

			Common.Globe.Create ();
			
			SnakeSence.Context.Create ();
			
			WWW assetData = new WWW(Common.Globe.kAssetsURL + "AvatarAttributes.dat");
			yield return assetData;
			Common.Globe.LoadData (assetData.bytes, ref Common.Globe.g_AvatarAttributes);
			assetData.Dispose();
			
			assetData = new WWW(Common.Globe.kAssetsURL + "ItemData.dat");
			yield return assetData;
			Common.Globe.LoadData (assetData.bytes, ref Common.Globe.g_ItemData);
			assetData.Dispose();
			
			assetData = new WWW(Common.Globe.kAssetsURL + "AuraData.dat");
			yield return assetData;
			Common.Globe.LoadData (assetData.bytes, ref Common.Globe.g_AuraData);
			assetData.Dispose();

            // Achievement values go into a local dictionary and reach LoadAchievementInfo only
            // after the localized achievement text has loaded.
            assetData = new WWW(Common.Globe.kAssetsURL + "AchievementData.dat");
            yield return assetData;
            Common.Globe.LoadData(assetData.bytes, ref achievementData);
            assetData.Dispose();

			assetData = new WWW(Common.Globe.kAssetsURL + globeInformation);
			yield return assetData;
			Common.Globe.LoadData (assetData.bytes, ref Common.Globe.g_GlobeInformation);
			assetData.Dispose();

			assetData = new WWW(Common.Globe.kAssetsURL + characterInformation);
			yield return assetData;
			Common.Globe.LoadData (assetData.bytes, ref Common.Globe.g_CharacterInformation);
			assetData.Dispose();
			
			assetData = new WWW(Common.Globe.kAssetsURL + auraInformation);
			yield return assetData;
			Common.Globe.LoadData (assetData.bytes, ref Common.Globe.g_AuraInformation);
			assetData.Dispose();

            assetData = new WWW(Common.Globe.kAssetsURL + itemInformation);
            yield return assetData;
            Common.Globe.LoadData(assetData.bytes, ref Common.Globe.g_ItemInformation);
            assetData.Dispose();

            assetData = new WWW(Common.Globe.kAssetsURL + achievementInformation);
            yield return assetData;
            Common.Globe.LoadData(assetData.bytes, ref Common.Globe.s_AchievementInformation);
            assetData.Dispose();
            Common.Globe.LoadAchievementInfo(achievementData);

			// PlayerData is spawned only once the tables exist, because its reset reads
			// g_AvatarAttributes and its load reads g_Achievements.
			gameResoures = (GameObject)Instantiate (Resources.Load ("Prefabs/PlayerData"));
            gameResoures.name = "PlayerData";

            while (PlayerData.instance == null || !PlayerData.instance.isLoadOver)
            {
                yield return 0;
            }

            CheckPlayerData();
			
			gameResoures = (GameObject)Instantiate (Resources.Load ("Prefabs/SoundManager"));
            gameResoures.name = "SoundManager";

            // Volumes default to 1.0 only when no setting is stored; existing values are kept.
            if (!PlayerPrefs.HasKey("MusicVolume"))
            {
                PlayerPrefs.SetFloat("MusicVolume", 1.0f);
            }

            if (!PlayerPrefs.HasKey("SoundVolume"))
            {
                PlayerPrefs.SetFloat("SoundVolume", 1.0f);
            }

            // Yields until the main scene has finished loading in the background.
            AsyncOperation async = Application.LoadLevelAsync(Common.Globe.s_MainSence);

            while (!async.isDone)
            {			
                yield return async;
            }
			
			yield return 0;
		}

	    /// <summary>
	    /// Platform message giving the language as an integer string; non-numeric text falls back
	    /// to English.
	    /// </summary>
	    public void SystemLanguage(string msg)
        {
            int     nLanguage = 0;

            if (int.TryParse(msg, out nLanguage))
            {
                Common.Globe.s_CurrentLanguage = (Common.Globe.Language)nLanguage;
            }
            else
            {
                Common.Globe.s_CurrentLanguage = Common.Globe.Language.English;
            }
        }

        /// <summary>
        /// Runs at every startup. Stage achievements are checked against maxMissionComplete. Any
        /// hunter whose kAppear value is at most that stage is opened, and each open hunter
        /// triggers the hero achievement whose value equals its identity. Example: with
        /// maxMissionComplete 4, kAppear 3 opens a hunter while kAppear 5 leaves its block. This
        /// method saves nothing.
        /// </summary>
        protected void CheckPlayerData()
        {
            PlayerData      data = PlayerData.instance;

            data.CheckAchievement(Common.Globe.AchievementType.kStage, data.maxMissionComplete, null);

            for (int i = 0; i < data.hunterData.Count; ++i)
            {
                int[]   attributes = Common.Globe.g_AvatarAttributes[data.hunterData[i].identity];
                
                if (data.maxMissionComplete >= attributes[SnakeSence.PlayerAvatar.Parameter.kAppear])
                {
                    PlayerData.instance.hunterData[i].block = 0;
                }

                if (data.hunterData[i].block == 0)
                {
                    data.CheckAchievement(Common.Globe.AchievementType.kHeroLock, PlayerData.instance.hunterData[i].identity, null, true);
                }
            }
        }

		/// <summary>
		/// Escape, which the Android back button also sends, quits through the platform layer.
		/// </summary>
		protected void OnKeyCodeBack()
		{
			Common.PlatformInterface.ApplicationQuit ();
		}
	}
}

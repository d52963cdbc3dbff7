/*
 * Drives the main menu end to end through Harness command strings: tap a named object, wait some
 * seconds, show the screen as text, or press back. It then checks both the text on screen and the
 * saved state in PlayerData.instance, StoreCanvas and SoundManager. Each test starts with
 * Harness.Menu and a coin sum, which the asserts treat as the starting balance on the character
 * page. The folder that Menu returns goes to Harness.Start to relaunch over the same save. Private
 * fields are read by name through Field, so renaming one breaks these tests only when they run,
 * not when they compile.
 */
using System.Collections.Generic;
using System.Reflection;
using Common;
using MainSence;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Looked up on every use, so after a reload or restart the asserts read whatever instance
        /// is current.
        /// </summary>
        static PlayerData Data { get { return PlayerData.instance; } }

        static string Show() { return Harness.Run("show"); }

        [Fact]
        public void StartScreenLeadsToTheCharacterPageOnceTheTutorialIsDone()
        {
            Harness.Menu(1000);
            Assert.Equal(RootSence.PageKey.Character, RootSence.instance.currentPage);
            Assert.Contains("character_name: Swordsman", Show());
        }

        [Fact]
        public void ChoosingAHeroShowsItsInformation()
        {
            Harness.Menu(1000);
            string screen = Harness.Run("tap Hero1", "show");
            Assert.Contains("character_name: Archer", screen);
            Assert.Contains("Attack: 15", screen);
            Assert.Contains("Defence: 80", screen);
            Assert.Contains("GetCoinsLabel: 120", screen);
            Assert.Contains("PlayButton", screen);
        }

        [Fact]
        public void UnlockingTakesTheBaseRowPriceOrOpensTheStoreForTheDifference()
        {
            Harness.Menu(1000);
            // Hero3 costs 500, so 1000 leaves 500 and its block flag drops to 0.
            Harness.Run("tap Hero3", "tap UnlcokCharacterBtn", "wait 1");
            Assert.Equal(0, Data.hunterData[3].block);
            Assert.Equal(500, Data.coin);
            Assert.Contains("PayCharacterCoins", Harness.Run("tap Hero4", "show"));
            // With 500 left, Hero4 stays locked and the store opens asking for 1500 more, which
            // puts Hero4's price at 2000.
            Harness.Run("tap UnlcokCharacterBtn", "wait 1");
            Assert.Equal(1, Data.hunterData[4].block);
            Assert.Equal(500, Data.coin);
            Assert.True(GameObject.Find(Globe.s_StorePage).GetComponent<StoreCanvas>().isShow);
            Assert.Equal(1500, Field<int>(GameObject.Find(Globe.s_StorePage).GetComponent<StoreCanvas>(), "m_nMinBuyCoins"));
        }

        [Fact]
        public void PlayGoesToThePrepareSceneUnlessTheHeroIsLocked()
        {
            Harness.Menu(1000);
            // A locked hero shows no PlayButton, so Run reports it had nothing to tap and the
            // scene does not change.
            Assert.Contains("nothing to tap: PlayButton", Harness.Run("tap Hero3", "tap PlayButton", "wait 0.2"));
            Assert.Equal("MainSence", Application.loadedLevelName);
            Harness.Run("tap Hero2", "tap PlayButton", "wait 0.2");
            Assert.Equal("PrepareSence", Application.loadedLevelName);
            // Choosing Hero2 leaves the single value 3 in the mission's list, so the stored value
            // is not the button's index.
            Assert.Equal(new[] { 3 }, Data.missionData.characterList.ToArray());
        }

        [Fact]
        public void UpgradePageRaisesTheHeroAlongItsChainToTheTop()
        {
            Harness.Menu(1000);
            Harness.Run("tap Hero0", "tap UpgradeCharacterBtn", "wait 0.5");
            Assert.Equal(RootSence.PageKey.Upgrade, RootSence.instance.currentPage);
            // The first level-up takes 100 (1000 to 900) and the second takes 200 (900 to 700).
            // After that the button is gone, so level 2 is this hero's top.
            Harness.Run("tap CharacterLevelUpBtn", "wait 0.5");
            Assert.Equal(1, Data.hunterData[0].level);
            Assert.Equal(900, Data.coin);
            Harness.Run("tap CharacterLevelUpBtn", "wait 0.5");
            Assert.Equal(2, Data.hunterData[0].level);
            Assert.Equal(700, Data.coin);
            Assert.DoesNotContain("CharacterLevelUpBtn", Show());
            Harness.Run("tap UpgradeBack");
            Assert.Contains("Attack: 30", Show());
        }

        [Fact]
        public void TheLastRunsExperienceLevelsTheHeroUp()
        {
            Harness.Menu(1000);
            // 130 experience buys one level, which leaves 30 over, so the first level costs 100.
            // Reloading the main scene is what lets the menu apply it.
            Data.missionData.totalExp = 130;
            Data.m_SelectIndex = 0;
            Application.LoadLevel(Globe.s_MainSence);
            Harness.Run("wait 1", "tap Hero0", "wait 3");
            Assert.Equal(1, Data.hunterData[0].level);
            Assert.Equal(30, Data.hunterData[0].exp);
            Assert.Equal(0, Data.missionData.totalExp);
        }

        [Fact]
        public void AurasRiseWithCoinsUntilTheirTopLevel()
        {
            Harness.Menu(5000);
            Harness.Run("tap AuraButton", "wait 0.5");
            // Five taps but only four levels: 200 + 400 + 800 + 1600 = 3000 leaves 2000, and the
            // fifth tap takes nothing once the label reads Sell out.
            for (int i = 0; i < 5; ++i) Harness.Run("tap AuraAtt");
            Assert.Equal(4, Data.auraData[0].level);
            Assert.Equal(5000 - 200 - 400 - 800 - 1600, Data.coin);
            Assert.Contains("AttPrice: Sell out", Show());
            Harness.Run("tap AuraAttSpeed");
            Assert.Equal(1, Data.auraData[1].level);
            Harness.Run("back");
            Assert.Contains("AuraPayLabel: 3", Show());
        }

        [Fact]
        public void ShopRaisesTheChosenItemUpToItsTop()
        {
            Harness.Menu(10000);
            Harness.Run("tap ShopButton", "wait 0.5", "tap Item2");
            // Six taps give four levels at 300 + 600 + 1200 + 2400 = 4500, so 5500 is left. Stored
            // level 4 is shown as Lv.5.
            for (int i = 0; i < 6; ++i) Harness.Run("tap ShopUpgrade");
            Assert.Equal(4, Data.itemData[2].level);
            Assert.Equal(10000 - 300 - 600 - 1200 - 2400, Data.coin);
            Assert.Contains("Experience Lv.5", Show());
        }

        [Fact]
        public void StoreAsksBillingWhichAnswersUnpaid()
        {
            Harness.Menu(1000);
            Harness.Run("tap CoinButton", "wait 0.5", "tap Button_Commodity0");
            // With no billing answer set, the store waits, then records result 1 and adds no
            // coins.
            Assert.Contains("Label: Waitting to pay!", Show());
            Harness.Run("wait 2");
            Assert.Equal(1000, Data.coin);
            Assert.Equal(1, Field<int>(GameObject.Find(Globe.s_StorePage).GetComponent<StoreCanvas>(), "m_nPayResult"));
        }

        [Theory]
        [InlineData(AndroidActivity.Billing.Paid, 0, 61000)]
        [InlineData(AndroidActivity.Billing.Cancelled, 2, 1000)]
        public void BillingAnswersReachTheStore(AndroidActivity.Billing answer, int result, int coins)
        {
            Harness.Menu(1000);
            // Set before the tap so the store gets this answer when it asks. Paid leaves result 0
            // and 60000 more coins, while Cancelled leaves result 2 and the balance as it was.
            AndroidActivity.billing = answer;
            Harness.Run("tap CoinButton", "wait 0.5", "tap Button_Commodity0", "wait 2");
            Assert.Equal(result, Field<int>(GameObject.Find(Globe.s_StorePage).GetComponent<StoreCanvas>(), "m_nPayResult"));
            Assert.Equal(coins, Data.coin);
            Assert.Contains("PlayerCoin: " + coins, Show());
        }

        [Fact]
        public void OptionsKeepTheVolumesAndRestoreResetsTheSave()
        {
            string folder = Harness.Menu(3000);
            Harness.Run("tap OptionsButton", "wait 0.5", "tap MusicSlider", "tap SoundSlider", "tap SoundSlider");
            // The music volume is checked on the live AudioSource and the sound volume on its
            // saved preference, so each route is covered.
            Assert.Equal(0.75f, Field<AudioSource>(SoundManager.Instance, "BGMusicAudio").volume);
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("SoundVolume"));
            // Restore undoes the Hero3 unlock and puts the coins back to 1000, even though the run
            // began with 3000.
            Harness.Run("tap OptionsBack", "wait 0.5", "tap Hero3", "tap UnlcokCharacterBtn", "tap OptionsButton", "tap OptionsRestore", "wait 0.5");
            Assert.Equal(1000, Data.coin);
            Assert.Equal(1, Data.hunterData[3].block);
            Assert.Contains("PlayerCoin: 1000", Show());
            // Relaunched over the same folder, the 75% music volume must come back from the save.
            // Tapping Cover gets past the start screen.
            Harness.Start(folder);
            Harness.Run("tap Cover", "wait 0.5", "tap OptionsButton");
            Assert.Contains("MusicVolume: 75%", Show());
            Harness.Run("tap OptionsTutorial", "wait 0.2");
            Assert.Equal(Globe.s_TutorialSence, Application.loadedLevelName);
        }

        /// <summary>
        /// Read again on each use, so after a scene load it reads the current
        /// SoundManager.Instance.
        /// </summary>
        static AudioSource Music { get { return Field<AudioSource>(SoundManager.Instance, "BGMusicAudio"); } }

        [Fact]
        public void MutingIsKeptOverARestartAndClearingTheSoundsSparesTheMusic()
        {
            // Music and sound left muted by an earlier run start muted.
            string folder = Harness.Menu(1000);
            // Written before the restart so that SoundManager reads them when it starts up.
            PlayerPrefs.SetInt("musicMute", 1);
            PlayerPrefs.SetInt("soundMute", 1);
            Harness.Start(folder);
            Harness.Run("tap Cover", "wait 0.5", "tap CoinButton", "wait 0.5");
            Assert.True(Music.mute);
            Assert.All(SoundManager.Instance.gameObject.GetComponents<AudioSource>(), s => Assert.True(s.mute));
            // Unmuted, they stay so after a restart.
            SoundManager.Instance.MuteMusic(false);
            SoundManager.Instance.MuteSound(false);
            Harness.Start(folder);
            Harness.Run("tap Cover", "wait 0.5", "tap CoinButton", "wait 0.5");
            Assert.All(SoundManager.Instance.gameObject.GetComponents<AudioSource>(), s => Assert.False(s.mute));
            // Clearing the sound sources keeps the music's and leaves no dead one in the pool.
            SoundManager.Instance.ClearClip();
            Harness.Run("back", "wait 0.5", "tap CoinButton", "wait 0.5");
            Application.LoadLevel(Globe.s_MainSence);
            Harness.Run("wait 1");
            // ClearClip and a reload of the main scene must leave the music source alive and no
            // missing entry in SoundAudios.
            Assert.True(Music != null);
            Assert.All(Field<List<AudioSource>>(SoundManager.Instance, "SoundAudios"), s => Assert.True(s != null));
        }

        [Fact]
        public void AnAchievedAchievementPaysItsCoinsOnce()
        {
            Harness.Menu(1000);
            Harness.Run("tap AchievementButton", "wait 0.5");
            // One of the 13 achievements is already met on a fresh save. Its GetButton pays 100
            // and then disappears, so a second tap finds nothing and pays nothing.
            Assert.Contains("ProgressText: Achievements: 01/13", Show());
            Harness.Run("tap GetButton", "wait 0.5");
            Assert.Equal(1100, Data.coin);
            Assert.Contains("nothing to tap: GetButton", Harness.Run("tap GetButton", "wait 0.5"));
            Assert.Equal(1100, Data.coin);
        }

        [Fact]
        public void BackKeyClosesTheStoreReturnsToTheCharacterPageAndQuits()
        {
            Harness.Menu(1000);
            Harness.Run("tap EmailButton", "wait 0.5");
            Assert.Equal(RootSence.PageKey.Email, RootSence.instance.currentPage);
            Harness.Run("tap EmailBack");
            Assert.Equal(RootSence.PageKey.Character, RootSence.instance.currentPage);
            Harness.Run("tap ShopButton", "back");
            Assert.Equal(RootSence.PageKey.Character, RootSence.instance.currentPage);
            // The back key first closes the open store and leaves the game running. Only the back
            // press after the game-centre message is asserted to request quitting.
            Harness.Run("tap CoinButton", "wait 0.5", "back", "wait 0.5");
            Assert.False(GameObject.Find(Globe.s_StorePage).GetComponent<StoreCanvas>().isShow);
            Assert.False(EnginePlayer.quitRequested);
            Assert.Contains("GameCenterMessage: Not signed in to the game centre.", Harness.Run("tap GooglePlayButton", "show"));
            Harness.Run("back");
            Assert.True(EnginePlayer.quitRequested);
        }

        static T Field<T>(object target, string name)
        {
            // GetField on the runtime type with these flags does not see private fields declared
            // in a base class. A wrong name therefore gives null and a NullReferenceException, and
            // a wrong T gives an InvalidCastException.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }
}

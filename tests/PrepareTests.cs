/*
 * Drives the prepare scene, reached from the menu's Play, through Harness commands and checks what
 * each choice costs. The on-screen State_Coin falls as hunters and buffs are picked, but
 * PlayerData.coin changes only when Button_Play loads the stage. Shortfalls open the store with
 * the missing sum.
 */
using Common;
using SenceSystem;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PrepareTests
    {
        static PlayerData Data { get { return PlayerData.instance; } }

        /// <summary>From the character page's Play into the prepare scene.</summary>
        static void Prepare(int coins)
        {
            // Always plays Hero0, so the team starts with that hero.
            Harness.Menu(coins);
            Harness.Run("tap Hero0", "tap PlayButton", "wait 0.2");
            Assert.Equal("PrepareSence", Application.loadedLevelName);
        }

        [Fact]
        public void PlayDeductsTheChoicesAndLoadsTheStageWithTheTeamAndBuffs()
        {
            Prepare(3000);
            Assert.Contains("State_Coin: 3000", Harness.Run("show"));
            Harness.Run("tap Button_AddHunter", "tap Button_Att", "tap Button_Def", "tap Button_Play");
            Assert.Equal("SnakeSence", Application.loadedLevelName);
            // Hunter 100, Att 500 and Def 1000 make 1600, and Att and Def land in slots 0 and 2 of
            // payBuff.
            Assert.Equal(3000 - 100 - 500 - 1000, Data.coin);
            Assert.Equal(2, Data.numPayBuff);
            PlayerData.MissionData mission = Data.missionData;
            Assert.Equal(2, mission.characterList.Count);
            Assert.Equal(1, mission.characterList[0]);
            Assert.Equal(2, mission.minCharacters);
            Assert.False(mission.isOneCharacter);
            Assert.Equal(new[] { true, false, true, false, false }, mission.payBuff);
        }

        [Fact]
        public void HunterAndBuffPricesRiseWithEachBought()
        {
            Prepare(5000);
            Harness.Run("tap Button_AddHunter", "tap Button_AddHunter");
            Assert.Contains("AddHeroCoin: 300", Harness.Run("show"));
            Harness.Run("tap Button_Att", "tap Button_Attspe", "tap Button_Hp");
            string screen = Harness.Run("show");
            // A second hunter costs 200 and the next is shown at 300. The buffs cost 500, 1000 and
            // 1500 in the order bought, and the next would cost 2000.
            Assert.Contains("State_Coin: " + (5000 - 100 - 200 - 500 - 1000 - 1500), screen);
            Assert.Contains("Buff_Coin_Speed: 2000", screen);
            // A bought buff tapped again is given back at its own price.
            Harness.Run("tap Button_Hp");
            Assert.Contains("State_Coin: " + (5000 - 100 - 200 - 500 - 1000), Harness.Run("show"));
            // Nothing is saved before Play, so the stored coins are still 5000.
            Assert.Equal(5000, Data.coin);
        }

        [Fact]
        public void TooFewCoinsOpenTheStoreAskingForTheDifference()
        {
            // The hunter takes 100 of 550, which leaves 450 against Att's 500, so the store asks
            // for 50 and Att stays unbought.
            Prepare(550);
            Harness.Run("tap Button_AddHunter", "tap Button_Att", "wait 0.5");
            StoreCanvas store = GameObject.Find(Globe.s_StorePage).GetComponent<StoreCanvas>();
            Assert.True(store.isShow);
            Assert.Equal(500 - 450, (int)typeof(StoreCanvas).GetField("m_nMinBuyCoins", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(store));
            Assert.False(Data.missionData.payBuff[0]);
        }

        [Fact]
        public void BackKeyClosesTheStoreThenReturnsToTheMenu()
        {
            Prepare(100);
            Harness.Run("tap Button_Att", "wait 0.5", "back", "wait 0.5");
            Assert.False(GameObject.Find(Globe.s_StorePage).GetComponent<StoreCanvas>().isShow);
            Harness.Run("back", "wait 0.2");
            Assert.Equal("MainSence", Application.loadedLevelName);
        }

        [Fact]
        public void ALaterMissionCostsItsNumberTimes250UpToTheBest()
        {
            Harness.Menu(2000);
            Data.maxMissionComplete = 2;
            // With two missions done, three taps reach mission 3, and Play takes 750 of 2000.
            Harness.Run("tap Hero0", "tap PlayButton", "wait 0.2", "tap Button_Mission", "tap Button_Mission", "tap Button_Mission", "tap Button_Play");
            Assert.Equal(3, Data.missionData.missionNums);
            Assert.Equal(2000 - 250 - 500, Data.coin);
        }
    }
}

/*
 * Tests that check how the game starts, saves and loads. Some tests start the game through Harness
 * and inspect the HunterData.dat file it writes. Others write that file by hand in each save
 * version and check what PlayerData reads back. The table loaders in Globe are fed byte arrays
 * built in memory. The achievement check is driven against a freshly started game.
 */
using System.Collections.Generic;
using System.IO;
using Common;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartSavesCoinsAndHuntersAndShowsTheStartScreen()
        {
            // Starting with no folder argument returns the folder the new game saves into; the
            // file is read from there below.
            string folder = Harness.Start();
            Assert.Contains("PlayerCoin: 1000", Harness.Run("show"));
            using (BinaryReader save = new BinaryReader(File.OpenRead(Path.Combine(folder, "HunterData.dat"))))
            {
                // On a first start the file holds the current version, a false flag and 1000
                // coins, in that order.
                Assert.Equal(PlayerData.kCurrentVersion, save.ReadInt32());
                Assert.False(save.ReadBoolean());
                Assert.Equal(1000, save.ReadInt32());
                // These two ints are skipped; the hunter count follows them.
                save.ReadInt32();
                save.ReadInt32();
                List<int> hunters = new List<int>();
                for (int count = save.ReadInt32(); count > 0; --count)
                {
                    hunters.Add(save.ReadInt32());
                    // Each hunter entry takes seven ints: its id, this block value and five more
                    // that are skipped at the end of the loop.
                    int block = save.ReadInt32();
                    // The expected block value is 0 when the hunter's first avatar attribute is 8,
                    // and 1 otherwise.
                    Assert.Equal(Globe.g_AvatarAttributes[hunters[hunters.Count - 1]][0] == 8 ? 0 : 1, block);
                    for (int i = 0; i < 5; ++i) save.ReadInt32();
                }
                List<int> expected = new List<int>();
                foreach (KeyValuePair<int, int[]> row in Globe.g_AvatarAttributes)
                {
                    // Every avatar row whose first attribute is not 7 must be saved, in the
                    // dictionary's enumeration order.
                    if (row.Value[0] != 7) expected.Add(row.Key);
                }
                Assert.Equal(expected, hunters);
            }
        }

        [Fact]
        public void SavedGameSurvivesARestart()
        {
            string folder = Harness.Start();
            PlayerData.instance.coin = 1234;
            PlayerData.instance.SaveData();
            // Starting again with the same folder reloads the file that SaveData just wrote, so
            // the changed coin count must come back.
            Harness.Start(folder);
            Assert.Equal(1234, PlayerData.instance.coin);
        }

        /// <summary>
        /// Builds the binary table layout that LoadData reads: a row count, a column count, then
        /// every value row by row as a 32-bit int.
        /// </summary>
        static byte[] IntTable(int columns, params int[][] rows)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(rows.Length);
            writer.Write(columns);
            foreach (int[] row in rows) foreach (int value in row) writer.Write(value);
            return stream.ToArray();
        }

        /// <summary>
        /// Same layout as IntTable, except BinaryWriter writes each cell as a length-prefixed
        /// string.
        /// </summary>
        static byte[] TextTable(int columns, params string[][] rows)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(rows.Length);
            writer.Write(columns);
            foreach (string[] row in rows) foreach (string value in row) writer.Write(value);
            return stream.ToArray();
        }

        [Fact]
        public void LoadDataKeepsTheFirstRowOfAnIdInBothForms()
        {
            Dictionary<int, int[]> numbers = new Dictionary<int, int[]>();
            // The first column is the id and the rest are values. Id 5 appears twice, so {5,9,9}
            // is dropped and 5 keeps [1,2], which leaves two entries.
            Globe.LoadData(IntTable(3, new[] { 5, 1, 2 }, new[] { 6, 3, 4 }, new[] { 5, 9, 9 }), ref numbers);
            Assert.Equal(new[] { 1, 2 }, numbers[5]);
            Assert.Equal(new[] { 3, 4 }, numbers[6]);
            Assert.Equal(2, numbers.Count);

            Dictionary<int, string[]> texts = new Dictionary<int, string[]>();
            Globe.LoadData(TextTable(2, new[] { "7", "first" }, new[] { "7", "second" }), ref texts);
            Assert.Equal(new[] { "first" }, texts[7]);
            // A text id that does not parse as a number throws FormatException.
            Assert.Throws<System.FormatException>(() => Globe.LoadData(TextTable(2, new[] { "x", "y" }), ref texts));
        }

        [Fact]
        public void LoadAchievementInfoGroupsRowsByType()
        {
            Globe.Create();
            // Columns are read by position: 0 is the type, 1 the value, 3 the icon, 6 the code and
            // 7 the coins. Rows are grouped under their type and keyed by their row id.
            Globe.LoadAchievementInfo(new Dictionary<int, string[]>
            {
                { 1, new[] { "2", "5", "10", "3", "wp", "ios", "a1", "100" } },
                { 2, new[] { "2", "8", "10", "4", "wp", "ios", "a2", "200" } },
                { 3, new[] { "7", "1", "10", "5", "wp", "ios", "a3", "300" } },
            });
            Assert.Equal(new[] { 1, 2 }, new List<int>(Globe.g_Achievements[2].Keys));
            Globe.AchievementInfo info = Globe.g_Achievements[7][3];
            Assert.Equal(1, info.value);
            Assert.Equal(300, info.coins);
            Assert.Equal(5, info.icon);
            Assert.Equal("a3", info.code);
        }

        /// <summary>A save file of that version: 2000 coins, hero 1 at level 1, achievements 7 and 99.</summary>
        static void WriteSave(string folder, int version)
        {
            // After the version come the flag, the coins, two zero ints, a hunter count of 1, one
            // seven-int hunter entry and thirteen item ints. Only the first item int is nonzero.
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(folder, "HunterData.dat"))))
            {
                writer.Write(version);
                writer.Write(true);
                writer.Write(2000);
                writer.Write(0);
                writer.Write(0);
                writer.Write(1);
                foreach (int value in new[] { 1, 0, 30, 0, 0, 12, 1 }) writer.Write(value);
                for (int i = 0; i < 13; ++i) writer.Write(i == 0 ? 2 : 0);
                // Version 100 stops before the counters and achievements.
                if (version == 100) return;
                writer.Write(3);
                writer.Write(4);
                writer.Write(2);
                foreach (int id in new[] { 7, 99 })
                {
                    writer.Write(id);
                    writer.Write(1);
                    // Only version 102 stores the extra bool for each achievement.
                    if (version == 102) writer.Write(true);
                }
            }
        }

        [Theory]
        [InlineData(100)]
        [InlineData(101)]
        [InlineData(102)]
        public void PlayerDataReadsEachSaveVersion(int version)
        {
            // A fresh folder named with a GUID keeps the saves of different versions from mixing.
            string folder = Path.Combine(Path.GetTempPath(), "snake-tests-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            WriteSave(folder, version);
            Harness.Start(folder);
            PlayerData data = PlayerData.instance;
            Assert.True(data.completeTutorial);
            Assert.Equal(2000, data.coin);
            Assert.Equal(1, data.hunterData[0].level);
            Assert.Equal(12, data.hunterData[0].killed);
            Assert.Equal(2, data.itemData[0].level);
            // A version 100 file has no counters, so both counts load as 0.
            Assert.Equal(version == 100 ? 0 : 3, data.numResurrection);
            Assert.Equal(version == 100 ? 0 : 4, data.numPayBuff);
            if (version != 100)
            {
                // The file lists achievement 99, but after loading it must not be present.
                Assert.False(data.achievementData.ContainsKey(99));
                Assert.Equal(1, data.achievementData[7].state);
                Assert.Equal(version == 102, data.achievementData[7].isGet);
            }
        }

        [Fact]
        public void CheckAchievementGrantsThresholdAndExactKindsOnce()
        {
            Harness.Start();
            PlayerData data = PlayerData.instance;
            List<int> granted = new List<int>();
            // A kill count of 19 grants nothing. At 25 achievement 3 is granted, and at 30 it is
            // not granted again.
            data.CheckAchievement(Globe.AchievementType.kKills, 19, granted.Add);
            Assert.Empty(granted);
            data.CheckAchievement(Globe.AchievementType.kKills, 25, granted.Add);
            data.CheckAchievement(Globe.AchievementType.kKills, 30, granted.Add);
            Assert.Equal(new[] { 3 }, granted);
            // Passing true checks HeroLock: a value of 5 grants achievement 8, and a value of 4
            // grants nothing more.
            data.CheckAchievement(Globe.AchievementType.kHeroLock, 5, granted.Add, true);
            data.CheckAchievement(Globe.AchievementType.kHeroLock, 4, granted.Add, true);
            Assert.Equal(new[] { 3, 8 }, granted);
        }
    }
}

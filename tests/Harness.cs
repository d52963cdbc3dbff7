using System;
using System.IO;
using System.Text;
using Host;

namespace Tests
{
    /// <summary>Starts the game as a player does, each run with its own save folder.</summary>
    public static class Harness
    {
        public static string Start(string saveFolder = null)
        {
            saveFolder = saveFolder ?? Path.Combine(Path.GetTempPath(), "snake-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(saveFolder);
            Game.Setup(saveFolder);
            Game.Start();
            Game.Wait(3);
            return saveFolder;
        }

        /// <summary>
        /// A saved game past the tutorial with that many coins, started and taken from the start
        /// screen to the character page.
        /// </summary>
        public static string Menu(int coins)
        {
            string saveFolder = Start();
            PlayerData.instance.completeTutorial = true;
            PlayerData.instance.coin = coins;
            PlayerData.instance.SaveData();
            Start(saveFolder);
            Run("tap Cover", "wait 1");
            return saveFolder;
        }

        /// <summary>Typed commands, one a line; returns what they print.</summary>
        public static string Run(params string[] commands)
        {
            StringBuilder output = new StringBuilder();
            foreach (string command in commands)
            {
                output.Append(Game.Run(command));
            }
            return output.ToString();
        }
    }
}

// The start: plays the engine player's part for the game's scripts on a console.
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Game.Setup(Environment.GetEnvironmentVariable("SNAKE_SAVE_DIR"));
            Game.Start();
            string line;
            while (!EnginePlayer.quitRequested && (line = Console.ReadLine()) != null)
            {
                Console.Write(Game.Run(line));
            }
            return 0;
        }
    }
}

// Stands in for the engine's scene files (not written): the set-up of each scene that the game
// loads by name, and the prefabs that Resources.Load serves.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        public const string kLoading = "Loading";

        public static void Register()
        {
            EnginePlayer.scenes[kLoading] = Loading;
            EnginePlayer.scenes["MainSence"] = Menu;
            Build.Prefab("Prefabs/RezManager", () => Build.Child<Common.RezManager>("RezManager", null).gameObject);
            Build.Prefab("Prefabs/PlayerData", () => Build.Child<PlayerData>("PlayerData", null).gameObject);
            Build.Prefab("Prefabs/SoundManager", () => Build.Child<SoundManager>("SoundManager", null).gameObject);
            MenuPrefabs();
            EnginePlayer.scenes["PrepareSence"] = Prepare;
            PreparePrefabs();
            EnginePlayer.scenes["SnakeSence"] = Stage;
            StagePrefabs();
            EnginePlayer.scenes["TutorialSence"] = Tutorial;
        }

        /// <summary>The first scene: the object whose LoadingControl loads the game.</summary>
        static void Loading()
        {
            Build.Child<SenceSystem.LoadingControl>("LoadingControl", null);
        }
    }
}

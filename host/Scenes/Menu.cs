// Stands in for the engine's "MainSence" scene file (not written).
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void Menu()
        {
        }

        static void MenuPrefabs()
        {
        }
    }
}

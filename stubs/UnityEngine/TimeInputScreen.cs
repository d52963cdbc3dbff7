// Stand-in for the Unity engine's Time, Input, KeyCode and Screen, fed by the host (not the engine; plain, runs the game's code on a console host).
using System.Collections.Generic;

namespace UnityEngine
{
    // Frames run at the host's fixed step; deltaTime is scaled by timeScale, the unscaled values are not.
    public static class Time
    {
        internal static double s_Time;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float time { get { return (float)s_Time; } }

        internal static void Advance(float step) {
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            s_Time += deltaTime;
        }

        internal static void Reset() {
            s_Time = 0.0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
        }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319 }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount { get; internal set; }

        // True during the one frame after the host pressed the key.
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

        internal static void Press(KeyCode key) { s_Pressed.Add(key); }

        internal static void BeginFrame() {
            s_Down.Clear();
            s_Down.UnionWith(s_Pressed);
            s_Pressed.Clear();
        }

        internal static void EndFrame() { s_Down.Clear(); }

        internal static void Clear() {
            s_Pressed.Clear();
            s_Down.Clear();
            mousePosition = Vector3.zero;
            touchCount = 0;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }
}

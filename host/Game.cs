// The engine player's part: scene set-ups, prefabs, a fixed frame step, typed commands and what
// the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Host
{
    public static class Game
    {
        public const float kStep = 1f / 30f;

        /// <summary>
        /// A blank engine with this program's scenes and prefabs; the saved game goes under
        /// saveFolder (the engine's default folder when null).
        /// </summary>
        public static void Setup(string saveFolder)
        {
            EnginePlayer.Reset();
            // Set before the game's tables are first touched: Globe keeps the URL made from it.
            Application.dataPath = AppContext.BaseDirectory.TrimEnd('/', '\\');
            Application.persistentDataPath = saveFolder;
            Screen.width = 960;
            Screen.height = 640;
            Scenes.Register();
        }

        public static void Start()
        {
            EnginePlayer.LoadFirstScene(Scenes.kLoading);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !EnginePlayer.quitRequested; ++i)
            {
                EnginePlayer.RunFrame(kStep);
            }
        }

        public static void Wait(float seconds)
        {
            Frames((int)Math.Round(seconds / kStep));
        }

        /// <summary>One typed command; returns what it prints.</summary>
        public static string Run(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return string.Empty;
            }
            string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (words[0])
            {
                case "tap":
                    return Tap(arg) ? string.Empty : "nothing to tap: " + arg + "\n";
                case "swipe":
                    return Swipe(arg) ? string.Empty : "swipe left|right|up|down\n";
                case "back":
                    EnginePlayer.PressKey(KeyCode.Escape);
                    Frames(1);
                    return string.Empty;
                case "wait":
                    float seconds;
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    {
                        return "wait SECONDS\n";
                    }
                    Wait(seconds);
                    return string.Empty;
                case "show":
                    return Show();
            }
            return "commands: tap NAME, swipe left|right|up|down, back, wait SECONDS, show\n";
        }

        /// <summary>
        /// Taps the shown object of that name as NGUI's camera would: it gets the OnClick message,
        /// unless it is a disabled button; an object that is not shown is not tapped.
        /// </summary>
        public static bool Tap(string name)
        {
            GameObject target = null;
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                if (t.name == name && IsShown(t))
                {
                    target = t.gameObject;
                }
            }
            if (target == null)
            {
                return false;
            }
            UIButton button = target.GetComponent<UIButton>();
            if (button == null || button.isEnabled)
            {
                target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            }
            Frames(1);
            return true;
        }

        /// <summary>A finger drag of 200 pixels across the middle of the screen.</summary>
        public static bool Swipe(string direction)
        {
            Vector3 delta;
            switch (direction)
            {
                case "left": delta = new Vector3(-200, 0, 0); break;
                case "right": delta = new Vector3(200, 0, 0); break;
                case "up": delta = new Vector3(0, 200, 0); break;
                case "down": delta = new Vector3(0, -200, 0); break;
                default: return false;
            }
            Vector3 start = new Vector3(Screen.width / 2, Screen.height / 2, 0);
            EnginePlayer.SetTouch(1, start);
            Frames(1);
            EnginePlayer.SetTouch(1, start + delta);
            Frames(1);
            EnginePlayer.SetTouch(0, start + delta);
            Frames(1);
            return true;
        }

        /// <summary>The loaded scene's name, then each shown label and sprite, and in a stage each avatar.</summary>
        public static string Show()
        {
            StringBuilder text = new StringBuilder("scene: " + Application.loadedLevelName + "\n");
            foreach (UIWidget widget in UnityEngine.Object.FindObjectsOfType<UIWidget>())
            {
                if (!IsShown(widget.transform) || widget.alpha <= 0f)
                {
                    continue;
                }
                UILabel label = widget as UILabel;
                UISprite sprite = widget as UISprite;
                if (label != null && label.text.Length > 0)
                {
                    text.Append("  " + widget.name + ": " + label.text.Replace("\n", " ") + "\n");
                }
                else if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName))
                {
                    text.Append("  " + widget.name + ": " + sprite.spriteName + "\n");
                }
            }
            // In a stage: each hunter and monster, where it stands on the grid; one with no terrain
            // yet (a stray hero) by the terrain of the space it stands on.
            foreach (SnakeSence.Avatar avatar in UnityEngine.Object.FindObjectsOfType<SnakeSence.Avatar>())
            {
                SnakeSence.ChunkTerrain terrain = avatar.terrain ?? SnakeSence.MainSence.instance.space.m_TerrainChunk;
                Vector3 at = avatar.transform.position;
                text.Append("  " + avatar.name.Replace("(Clone)", "") + ": hp " + Math.Ceiling(avatar.hp) + " at "
                    + terrain.GetGridX(at) + "," + terrain.GetGridZ(at) + " " + avatar.direction + "\n");
            }
            return text.ToString();
        }

        /// <summary>
        /// Active, with no panel above it faded out, and not pushed off the camera the way menu
        /// pages hide (z = 1000).
        /// </summary>
        public static bool IsShown(Transform t)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return false;
            }
            for (Transform p = t; p != null; p = p.parent)
            {
                UIPanel panel = p.GetComponent<UIPanel>();
                if (p.localPosition.z >= 1000f || (panel != null && panel.alpha <= 0f))
                {
                    return false;
                }
            }
            return true;
        }
    }
}

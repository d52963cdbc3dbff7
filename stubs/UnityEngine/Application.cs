// Stand-in for the Unity engine's Application (scene loading, paths), PlayerPrefs, WWW, Resources and AssetBundle (not the engine; plain, runs the game's code on a console host).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Application
    {
        static string s_DataPath = AppContext.BaseDirectory.TrimEnd('/', '\\');
        static string s_PersistentDataPath;

        public static int targetFrameRate { get; set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";

        // The folder beside the program (the game reads "jar:file://" + dataPath + "!/assets/NAME").
        public static string dataPath { get { return s_DataPath; } set { s_DataPath = value; } }

        // Created when asked for; defaults to a folder under the user's local application data.
        public static string persistentDataPath {
            get {
                if (string.IsNullOrEmpty(s_PersistentDataPath)) {
                    string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
                    s_PersistentDataPath = Path.Combine(root, "SnakeHunters");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        // At the end of the frame: the old scene's objects go (but DontDestroyOnLoad ones) and
        // the set-up in EnginePlayer.scenes runs.
        public static void LoadLevel(string name) { LoadLevelAsync(name); }

        public static AsyncOperation LoadLevelAsync(string levelName) {
            if (levelName == null || !EnginePlayer.scenes.ContainsKey(levelName))
                throw new ArgumentException("Scene '" + levelName + "' is not in EnginePlayer.scenes.");
            Engine.pendingLevel = levelName;
            Engine.pendingLevelOp = new AsyncOperation();
            return Engine.pendingLevelOp;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    // Kept in PlayerPrefs.txt under persistentDataPath, one "key<TAB>i|f|s<TAB>value" a line.
    public static class PlayerPrefs
    {
        static Dictionary<string, KeyValuePair<char, string>> s_Values;
        static string s_File;

        internal static void Forget() { s_Values = null; s_File = null; }

        static Dictionary<string, KeyValuePair<char, string>> Values {
            get {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (s_Values != null && file == s_File) return s_Values;
                s_File = file;
                s_Values = new Dictionary<string, KeyValuePair<char, string>>();
                if (File.Exists(file)) {
                    foreach (string line in File.ReadAllLines(file, Encoding.UTF8)) {
                        string[] parts = line.Split('\t');
                        if (parts.Length == 3 && parts[1].Length == 1) s_Values[parts[0]] = new KeyValuePair<char, string>(parts[1][0], parts[2]);
                    }
                }
                return s_Values;
            }
        }

        static void Set(string key, char kind, string value) {
            Values[key] = new KeyValuePair<char, string>(kind, value);
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, KeyValuePair<char, string>> e in s_Values)
                text.Append(e.Key).Append('\t').Append(e.Value.Key).Append('\t').Append(e.Value.Value).Append('\n');
            File.WriteAllText(s_File, text.ToString(), Encoding.UTF8);
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static int GetInt(string key, int defaultValue) {
            KeyValuePair<char, string> v;
            int result;
            if (Values.TryGetValue(key, out v) && v.Key == 'i' && int.TryParse(v.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) return result;
            return defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static float GetFloat(string key, float defaultValue) {
            KeyValuePair<char, string> v;
            float result;
            if (Values.TryGetValue(key, out v) && v.Key == 'f' && float.TryParse(v.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) return result;
            return defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
    }

    // Reads local files at once: "file://PATH" and "jar:file://A!/B" (the file A/B).
    public sealed class WWW
    {
        public readonly byte[] bytes = new byte[0];
        public readonly string error;

        public WWW(string url) {
            string path = null;
            if (url.StartsWith("jar:file://", StringComparison.Ordinal)) {
                string rest = url.Substring("jar:file://".Length);
                int bang = rest.IndexOf("!/", StringComparison.Ordinal);
                path = bang < 0 ? rest : Path.Combine(rest.Substring(0, bang), rest.Substring(bang + 2));
            } else if (url.StartsWith("file://", StringComparison.Ordinal)) {
                path = url.Substring("file://".Length);
            }
            if (path == null) { error = "Unsupported URL: " + url; return; }
            try {
                bytes = File.ReadAllBytes(path);
            } catch (Exception e) {
                error = "Couldn't open file " + path + ": " + e.Message;
            }
        }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public bool isDone { get { return true; } }
        public void Dispose() { }
    }

    public static class Resources
    {
        // The prefab that the host registered under that path, else null.
        public static Object Load(string path) {
            Object found;
            return path != null && EnginePlayer.prefabs.TryGetValue(path, out found) ? found : null;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }

    // Its bytes are its table of contents: UTF-8 asset names, one a line.
    public sealed class AssetBundle : Object
    {
        readonly HashSet<string> m_Names = new HashSet<string>(StringComparer.Ordinal);
        readonly Dictionary<string, Object> m_Blanks = new Dictionary<string, Object>();

        AssetBundle() { }

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) {
            AssetBundle bundle = new AssetBundle();
            if (binary != null)
                foreach (string line in Encoding.UTF8.GetString(binary).Split('\n')) {
                    string name = line.Trim().TrimStart('\uFEFF');
                    if (name.Length > 0) bundle.m_Names.Add(name);
                }
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            request.assetBundle = bundle;
            request.isDone = true;
            return request;
        }

        // A registered prefab; else for a listed name a blank of the asked type (the art is missing); else null.
        public Object Load(string name, Type type) {
            Object found;
            if (name != null && EnginePlayer.prefabs.TryGetValue(name, out found) && (type == null || type.IsInstanceOfType(found))) return found;
            if (name == null || !m_Names.Contains(name)) return null;
            if (type == null || type == typeof(Object)) type = typeof(GameObject);
            string key = name + "|" + type.FullName;
            if (m_Blanks.TryGetValue(key, out found)) return found;
            if (type == typeof(GameObject)) {
                found = EnginePlayer.BuildAsset(() => new GameObject(name));
            } else {
                if (type == typeof(Texture)) type = typeof(Texture2D);
                if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract || typeof(Component).IsAssignableFrom(type)) return null;
                found = (Object)Activator.CreateInstance(type, true);
                found.name = name;
            }
            m_Blanks[key] = found;
            return found;
        }
    }
}

// Stands in for the Unity engine: time, input, screen, player prefs, the application, the log and
// the layer names.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)Scene.time;
        // Inside FixedUpdate this is the fixed step.
        public static float deltaTime => Scene.inFixed ? fixedDeltaTime : Scene.deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, LeftArrow, RightArrow, UpArrow, DownArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift, RightShift, LeftControl, RightControl, Mouse0, Mouse1, Mouse2
    }

    // Answers what the host set through Host.
    public static class Input
    {
        // Keys, buttons and mouse buttons by name: held now, down this frame, down next frame,
        // and released after the next frame.
        internal static HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(),
            nextDown = new HashSet<string>(), once = new HashSet<string>(), releaseAfter = new HashSet<string>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static string[] joysticks = new string[0];

        internal static void Set(string key, bool on, bool justOnce = false)
        {
            if (on && (!held.Contains(key) || justOnce)) nextDown.Add(key);
            if (on) held.Add(key); else held.Remove(key);
            if (justOnce) once.Add(key);
        }
        internal static void BeginFrame()
        {
            down = nextDown;
            nextDown = new HashSet<string>();
            releaseAfter = once;
            once = new HashSet<string>();
        }
        internal static void EndFrame()
        {
            foreach (string k in releaseAfter) if (!nextDown.Contains(k)) held.Remove(k);
            down.Clear();
        }
        internal static void Reset()
        {
            held.Clear(); down.Clear(); nextDown.Clear(); once.Clear(); releaseAfter.Clear(); axes.Clear();
            joysticks = new string[0];
            mousePosition = Vector3.zero;
        }

        public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0;
        public static bool GetButton(string name) => held.Contains("button " + name);
        public static bool GetKey(KeyCode key) => held.Contains("key " + key);
        public static bool GetKeyDown(KeyCode key) => down.Contains("key " + key);
        public static bool GetMouseButton(int button) => held.Contains("mouse " + button);
        public static bool anyKeyDown => down.Count > 0;
        public static string[] GetJoystickNames() => joysticks;
        // Pixels from the bottom left; Host.Click moves it to the clicked point.
        public static Vector3 mousePosition { get; internal set; }
    }

    public static class Screen
    {
        // Set by the host (Host.SetScreenSize).
        public static int width { get; internal set; } = 1680;
        public static int height { get; internal set; } = 1050;
        public static bool showCursor { get; set; } = true;
    }

    // Kept in memory only.
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    public static class Application
    {
        static string data;
        // A folder the host sets; by default a fresh empty temporary folder.
        public static string dataPath { get => data ??= NewTempFolder(); set => data = value; }
        public static bool isPlaying => true;
        public static string loadedLevelName { get; internal set; } = "";

        // During a frame the level loads once the frame's passes are done, as Unity loads at the
        // end of the frame; outside a frame it loads at once.
        public static void LoadLevel(string name)
        {
            if (Scene.inFrame) Scene.pendingLevel = name;
            else Scene.Load(name);
        }

        public static void OpenURL(string url) => Host.OpenedUrl = url;

        internal static string NewTempFolder()
        {
            // One folder per process, emptied on each reset.
            string path = Path.Combine(Path.GetTempPath(), "unity-stand-in-" + Environment.ProcessId);
            if (Directory.Exists(path)) Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int i) => new LayerMask { value = i };

        static string[] names;
        // The 32 layer names of ProjectSettings/TagManager.asset, found from the working
        // directory upwards.
        static string[] Names()
        {
            if (names != null) return names;
            var list = new List<string>();
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                string file = Path.Combine(dir.FullName, "ProjectSettings", "TagManager.asset");
                if (!File.Exists(file)) continue;
                bool inLayers = false;
                foreach (string line in File.ReadAllLines(file))
                {
                    string l = line.Trim();
                    if (l == "layers:") { inLayers = true; continue; }
                    if (!inLayers) continue;
                    if (!l.StartsWith("-")) break;
                    list.Add(l.Substring(1).Trim());
                }
                break;
            }
            return names = list.ToArray();
        }

        public static int NameToLayer(string layerName)
        {
            int i = Array.IndexOf(Names(), layerName);
            return string.IsNullOrEmpty(layerName) ? -1 : i;
        }
    }
}

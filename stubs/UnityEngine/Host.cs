// Stands in for the Unity engine's player loop: the host's entry to build scenes, run frames,
// feed input and read what was drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        // The surface wheels stand on.
        public static Collider Ground;
        // What the last OnGUI pass drew.
        public static List<GUIRecord> Drawn = new List<GUIRecord>();
        // The last address given to Application.OpenURL.
        public static string OpenedUrl;
        // Called after each physics step, for the host to deliver the contacts it holds.
        public static Action PhysicsStep;

        // Destroys every object (kept ones too) and puts every engine state back to its start.
        public static void Reset()
        {
            Scene.Reset();
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            Input.Reset();
            SetScreenSize(1680, 1050);
            Screen.showCursor = true;
            PlayerPrefs.DeleteAll();
            Drawn.Clear();
            GUI.Reset();
            Ground = null;
            AudioListener.volume = 1;
            Random.Reset();
            Application.loadedLevelName = "";
            Application.dataPath = Application.NewTempFolder();
            OpenedUrl = null;
            PhysicsStep = null;
        }

        public static void RegisterScene(string name, Action build) => Scene.scenes[name] = build;
        public static void LoadScene(string name) => Application.LoadLevel(name);

        public static void RunFrames(int count, float frameTime = 0.02f)
        {
            for (int i = 0; i < count; i++) Scene.Frame(frameTime);
        }

        // Whole frames covering the given seconds of unscaled frame time.
        public static void RunSeconds(float seconds, float frameTime = 0.02f) =>
            RunFrames((int)Math.Ceiling(seconds / frameTime - 1e-4), frameTime);

        public static void SetScreenSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        public static void SetAxis(string name, float value) => Input.axes[name] = value;
        public static void SetButton(string name, bool held) => Input.Set("button " + name, held);
        // Down and held during the next frame only.
        public static void PressKey(KeyCode key) => Input.Set("key " + key, true, true);
        public static void SetMouseButton(int button, bool held) => Input.Set("mouse " + button, held);
        public static void SetJoystickNames(params string[] names) => Input.joysticks = names;

        // In screen pixels from the top left: the first GUI.Button over the point in the next
        // OnGUI pass returns true.
        public static void Click(float x, float y)
        {
            GUI.click = new Vector2(x, y);
            Input.mousePosition = new Vector3(x, Screen.height - y, 0);
        }

        // Calls the message on every enabled behaviour of an active target.
        public static void SendCollision(GameObject target, string message, Collision c) => Send(target, message, c);
        public static void SendTrigger(GameObject target, string message, Collider other) => Send(target, message, other);

        static void Send(GameObject target, string message, object arg)
        {
            if (!target || !target.activeInHierarchy) return;
            foreach (Component c in target.components.ToArray())
                if (c.live && !c.destroyed) Messages.Send(c, message, arg);
        }
    }
}

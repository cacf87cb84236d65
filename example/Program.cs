/*
 * Drives the game without a player. Run resets the host and its own records, builds the managers,
 * registers the scene builders and loads the first scene. It then passes each non-blank line of
 * input that is not a comment to Apply, which turns the line into host calls and advances frames
 * through Step. Step does the engine's work around each frame, runs the frame, collects sounds and
 * HUD messages through Watch, and prints a Report each simulated second. If no line was given,
 * DefaultRun drives the player's car round Scenes.Loop until the race finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: plays the engine's part. It builds the scene named by its first argument (the
/// controller warning by default), runs frames and applies the lines of standard input in order:
///   &lt;seconds&gt; &lt;throttle&gt; &lt;steering&gt; [handbrake]   hold those inputs for that long
///   key &lt;name&gt; | click &lt;button text&gt;                 press a key, click a GUI button
///   hit &lt;layer&gt; &lt;mph&gt; &lt;degrees&gt; [left|right] [seconds]  a collision to the player's car (0 head-on),
///                                                    held for its seconds if given
///   track &lt;TimeOfDay&gt; &lt;Visibility&gt; &lt;Weather&gt;       the track's conditions
///   screen &lt;width&gt; &lt;height&gt; | pref &lt;name&gt; &lt;integer&gt; | joystick &lt;name&gt;
///                                                    the screen, a saved setting, a controller
///   start &lt;RaceType&gt; | menu | scene &lt;name&gt;
/// With no input it drives a default run that finishes a quick race. Once a second and at the end
/// it prints what the game shows.
/// </summary>
public static class Program
{
    /// <summary>
    /// Each stepped frame advances the simulated clock by this much, so one simulated second is 50
    /// frames.
    /// </summary>
    const float FrameTime = 0.02f;

    /// <summary>
    /// clock counts simulated seconds since Run began. nextReport is the clock value at which Step
    /// prints the next report, and it moves on by one second after each report.
    /// </summary>
    static float clock, nextReport;
    /// <summary>
    /// Clip names collected between reports; Print empties the list after showing it.
    /// </summary>
    static readonly List<string> soundsStarted = new List<string>();
    /// <summary>
    /// HUD message texts collected between reports, emptied by Print in the same way.
    /// </summary>
    static readonly List<string> messages = new List<string>();
    /// <summary>
    /// Maps each source to the clip it was last seen playing. A sound counts as started when its
    /// source begins playing again after stopping, or when its clip changes.
    /// </summary>
    static readonly Dictionary<AudioSource, AudioClip> playing = new Dictionary<AudioSource, AudioClip>();
    /// <summary>
    /// Holds the (trigger, car body) pairs that overlap now. Enter is sent only when a pair is
    /// added and Exit only when it is removed, so each crossing sends one of each.
    /// </summary>
    static readonly HashSet<(Collider, Collider)> inside = new HashSet<(Collider, Collider)>();
    /// <summary>
    /// The last write time seen for each file under the data folder, which NewFiles compares
    /// against.
    /// </summary>
    static readonly Dictionary<string, DateTime> files = new Dictionary<string, DateTime>();
    /// <summary>
    /// The message object from the previous frame, compared by reference so that a message is
    /// logged once for as long as it stays up.
    /// </summary>
    static object lastMessage;
    /// <summary>
    /// Reflection handle on the HUD manager's non-public CurrentMessage instance field, which Watch
    /// reads every frame.
    /// </summary>
    static readonly System.Reflection.FieldInfo currentMessage = typeof(GI_RaceGUIManager).GetField("CurrentMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    /// <summary>
    /// Standard input is read only when it is redirected; an interactive console gets an empty
    /// reader, so the default run plays.
    /// </summary>
    public static void Main(string[] args) => Run(args, Console.IsInputRedirected ? Console.In : TextReader.Null);

    public static void Run(string[] args, TextReader input)
    {
        // Run can be called more than once, so the host and every static record are reset before
        // anything is built.
        Host.Reset();
        Application.dataPath = Path.Combine(Directory.GetCurrentDirectory(), "data");
        Directory.CreateDirectory(Application.dataPath);
        clock = 0;
        nextReport = 1;
        soundsStarted.Clear();
        messages.Clear();
        playing.Clear();
        inside.Clear();
        files.Clear();
        lastMessage = null;
        // Records the files that already exist, with the result discarded, so that the first
        // report lists only files written during the run.
        NewFiles();

        // The persistent managers exist before the first scene loads, because the scene builders
        // and Clip look them up.
        Scenes.BuildManagers();
        Scenes.Register();
        Host.LoadScene(args.Length > 0 ? args[0] : Scenes.ControllerWarning);

        bool any = false;
        string line;
        // number counts every line, blank and comment lines included, so an error names the line's
        // true position in the input.
        for (int number = 1; (line = input.ReadLine()) != null; number++)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            // Set by any command line, even one that fails, so input made only of bad lines still
            // skips the default run.
            any = true;
            string error = Apply(line);
            if (error != null)
                Console.WriteLine("line {0}: {1}; skipped: {2}", number, error, line);
        }
        if (!any)
            DefaultRun();
        Report();
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same under any system locale.
    /// </summary>
    static bool Number(string text, out float value) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    // The whole frames that cover the given seconds.
    static int Frames(float seconds) => Mathf.CeilToInt(seconds / FrameTime - 1e-4f);

    // Applies one line; returns what is wrong with it, or null.
    static string Apply(string line)
    {
        // A null separator splits on any whitespace. The trimmed line is non-empty here, so
        // words[0] always exists. rest keeps everything after the command word, spaces included,
        // so key names, button texts and scene names can hold spaces.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(words[0].Length).Trim();
        float seconds;
        switch (words[0])
        {
            case "key":
                KeyCode key;
                if (!Enum.TryParse(rest, true, out key))
                    return "no key named \"" + rest + "\"";
                // The press is followed by one frame so the game can read it.
                Host.PressKey(key);
                Step(1);
                return null;
            case "click":
                // Looks among the records drawn in the last frame for a button whose text matches
                // exactly; the click lands at its centre.
                GUIRecord button = Host.Drawn.Find(r => r.Kind == "Button" && r.Text == rest);
                if (button == null)
                    return "no button \"" + rest + "\" on screen";
                Host.Click(button.Rect.x + button.Rect.width / 2, button.Rect.y + button.Rect.height / 2);
                Step(1);
                return null;
            case "hit":
                return Hit(words);
            case "track":
                GI_RaceTrackManager_TimeOfDay time;
                GI_RaceTrackManager_Visibility visibility;
                GI_RaceTrackManager_Weather weather;
                // All three enum names are matched without regard to case.
                if (words.Length != 4 || !Enum.TryParse(words[1], true, out time) || !Enum.TryParse(words[2], true, out visibility) || !Enum.TryParse(words[3], true, out weather))
                    return "expected track <TimeOfDay> <Visibility> <Weather>";
                if (GI_RaceTrackManager.Instance == null)
                    return "no track in this scene";
                GI_RaceTrackManager.Instance.TimeOfDay = time;
                GI_RaceTrackManager.Instance.Visibility = visibility;
                GI_RaceTrackManager.Instance.Weather = weather;
                Step(1);
                return null;
            case "screen":
                int width, height;
                if (words.Length != 3 || !int.TryParse(words[1], out width) || !int.TryParse(words[2], out height) || width <= 0 || height <= 0)
                    return "expected screen <width> <height>";
                Host.SetScreenSize(width, height);
                Step(1);
                return null;
            case "pref":
                int value;
                // The name is every word between "pref" and the last word, so "pref Audio Volume
                // 5" sets "Audio Volume" to 5.
                if (words.Length < 3 || !int.TryParse(words[words.Length - 1], out value))
                    return "expected pref <name> <integer>";
                PlayerPrefs.SetInt(string.Join(" ", words, 1, words.Length - 2), value);
                Step(1);
                return null;
            case "joystick":
                if (rest.Length == 0)
                    return "expected joystick <name>";
                // The new name is added to the joystick names already present rather than
                // replacing them.
                Host.SetJoystickNames(Input.GetJoystickNames().Append(rest).ToArray());
                Step(1);
                return null;
            case "start":
                GI_GameManager_RaceType type;
                if (!Enum.TryParse(rest, true, out type))
                    return "no race type \"" + rest + "\"";
                GI_GameManager.Instance.StartRace(type);
                Step(1);
                return null;
            case "menu":
                GI_GameManager.Instance.ShowMainMenu();
                Step(1);
                return null;
            case "scene":
                if (rest.Length == 0)
                    return "expected scene <name>";
                Host.LoadScene(rest);
                Step(1);
                return null;
        }
        // Any line that is not a named command must start with its duration in seconds.
        if (!Number(words[0], out seconds))
            return "unknown command \"" + words[0] + "\"";
        float throttle, steering;
        // The line needs three or four words, and a fourth word must be exactly "handbrake".
        if (words.Length < 3 || words.Length > 4 || !Number(words[1], out throttle) || !Number(words[2], out steering) || (words.Length == 4 && words[3] != "handbrake"))
            return "expected <seconds> <throttle> <steering> [handbrake]";
        // Throttle goes to the "Vertical" axis, steering to "Horizontal" and handbrake to the
        // "Jump" button. They are held for the whole span and then released, so the next line
        // starts from neutral. For example, "1.5 1 0" holds full throttle for 75 frames.
        Host.SetAxis("Vertical", throttle);
        Host.SetAxis("Horizontal", steering);
        Host.SetButton("Jump", words.Length == 4);
        Step(Frames(seconds));
        Host.SetAxis("Vertical", 0);
        Host.SetAxis("Horizontal", 0);
        Host.SetButton("Jump", false);
        return null;
    }

    // hit <layer> <mph> <degrees> [left|right] [seconds]: the layer's name may hold spaces.
    static string Hit(string[] words)
    {
        // end is trimmed from the right as the optional seconds and side are taken off, leaving
        // layer, mph and degrees before it.
        int end = words.Length;
        float mph, degrees, seconds = 0;
        // A last number after a side, or after two other numbers, is how long the contact lasts.
        bool held = end > 4 && Number(words[end - 1], out seconds) && (words[end - 2] == "left" || words[end - 2] == "right" || Number(words[end - 3], out mph));
        if (held)
            end--;
        // The side word is optional; without it the angle is measured toward the right.
        bool left = words[end - 1] == "left";
        if (left || words[end - 1] == "right")
            end--;
        // After trimming, at least "hit", one layer word, mph and degrees must remain, and a held
        // contact needs a positive duration.
        if (end < 4 || !Number(words[end - 2], out mph) || !Number(words[end - 1], out degrees) || (held && seconds <= 0))
            return "expected hit <layer> <mph> <degrees> [left|right] [seconds]";
        // Words from index 1 up to the mph word are joined back into the layer name.
        string layerName = string.Join(" ", words, 1, end - 3);
        int layer = LayerMask.NameToLayer(layerName);
        if (layer < 0)
            return "no layer named \"" + layerName + "\"";
        Car player = Scenes.PlayerCar();
        if (player == null)
            return "no player car in this scene";
        // The object that hits is the first solid collider on that layer whose rigidbody is not
        // the player's own.
        Collider other = UnityEngine.Object.FindObjectsOfType<Collider>().FirstOrDefault(c => c.gameObject.layer == layer && !c.isTrigger && c.attachedRigidbody != player.rigidbody);
        if (other == null)
            return "nothing on the " + layerName + " layer in this scene";

        // The side of the car that is hit, turned from the front; the contact is on the body's edge.
        float angle = (left ? -degrees : degrees) * Mathf.Deg2Rad;
        // A unit vector in the car's own frame. 0° points to the front (+z), 90° to the right
        // (+x), and "left" mirrors the angle.
        Vector3 side = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
        // Scales the vector out to the body's half-width 0.9 or half-length 2.2, whichever face it
        // reaches first. At 0° the reach is 2.2, at 90° it is 0.9, and at 45° it is min(1.27,
        // 3.11) = 1.27. The 1e-4 floor avoids dividing by zero.
        float reach = Mathf.Min(0.9f / Mathf.Max(Mathf.Abs(side.x), 1e-4f), 2.2f / Mathf.Max(Mathf.Abs(side.z), 1e-4f));
        // The contact is rebuilt on each call, so a held contact follows the car as it moves and
        // turns.
        Func<Collision> contact = () =>
        {
            Vector3 direction = player.transform.TransformDirection(side);
            Vector3 point = player.transform.TransformPoint(side * reach + new Vector3(0, 0.5f, 0));
            // The relative velocity points along the hit direction with the speed in mph converted
            // by GI_Math.MPSTOMPH; the contact normal points the opposite way.
            return new Collision(other, direction * (mph / GI_Math.MPSTOMPH), new ContactPoint(point, -direction));
        };
        // Enter is sent at once, before any frame runs.
        Host.SendCollision(player.gameObject, "OnCollisionEnter", contact());
        // A held contact goes on touching the car: the engine sends OnCollisionStay each physics step.
        if (held)
            Host.PhysicsStep = () => Host.SendCollision(player.gameObject, "OnCollisionStay", contact());
        // A hit that is not held lasts a single frame. The hook is cleared afterwards so later
        // steps send no Stay.
        Step(held ? Frames(seconds) : 1);
        Host.PhysicsStep = null;
        return null;
    }

    /// <summary>
    /// Only box colliders are tested; any other collider never contains the point.
    /// </summary>
    static bool Inside(Collider box, Vector3 point)
    {
        BoxCollider b = box as BoxCollider;
        if (b == null)
            return false;
        // The point is moved into the box's local space, so the object's scale counts toward the
        // size. The Off Road strip, with scale (10, 1, 400) at x = -20, contains world x from -25
        // to -15.
        Vector3 local = b.transform.InverseTransformPoint(point) - b.center;
        return Mathf.Abs(local.x) <= b.size.x / 2 && Mathf.Abs(local.y) <= b.size.y / 2 && Mathf.Abs(local.z) <= b.size.z / 2;
    }

    // The engine's part around each frame: the ground under the player's car, trigger volumes
    // entered and left by the cars' bodies, then the frame; then what it started.
    static void Step(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            // The player is looked up every frame because a scene change replaces the cars.
            Car player = Scenes.PlayerCar();
            if (player != null)
                Host.Ground = Inside(Scenes.OffRoad, player.transform.position + Vector3.up * 0.5f) ? Scenes.OffRoad : Scenes.Road;
            Collider[] triggers = UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.isTrigger).ToArray();
            foreach (Car car in UnityEngine.Object.FindObjectsOfType<Car>())
            {
                // The body is the first box collider that is a direct child of the car, which
                // skips colliders nested deeper. Only its centre point is tested against each
                // trigger, not its extent.
                Collider body = car.GetComponentsInChildren<BoxCollider>().FirstOrDefault(c => c.transform.parent == car.transform);
                if (body == null)
                    continue;
                foreach (Collider trigger in triggers)
                {
                    bool now = Inside(trigger, body.transform.position);
                    if (now && inside.Add((trigger, body)))
                        Host.SendTrigger(trigger.gameObject, "OnTriggerEnter", body);
                    else if (!now && inside.Remove((trigger, body)))
                        Host.SendTrigger(trigger.gameObject, "OnTriggerExit", body);
                }
            }

            // The scene name is taken before the frame so a load during the frame can be detected.
            string scene = Application.loadedLevelName;
            Host.RunFrames(1, FrameTime);
            // A scene loaded at the end of the frame has drawn nothing yet.
            if (Application.loadedLevelName != scene)
                Host.Drawn.Clear();
            clock += FrameTime;
            Watch();
            // The 1e-4 slack absorbs rounding in the summed 0.02 steps, so a report falls on frame
            // 50, 100 and so on.
            if (clock >= nextReport - 1e-4f)
            {
                Report();
                nextReport += 1;
            }
        }
    }

    // Sounds that began (each named once a report) and HUD messages that came up during the frame.
    static void Watch()
    {
        // A sound is named at most once per report, even if several sources start the same clip.
        foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
        {
            AudioClip clip;
            if (!source.isPlaying)
                playing.Remove(source);
            else if (!playing.TryGetValue(source, out clip) || clip != source.clip)
            {
                playing[source] = source.clip;
                if (!soundsStarted.Contains(source.clip.name))
                    soundsStarted.Add(source.clip.name);
            }
        }
        GI_RaceGUIManager hud = UnityEngine.Object.FindObjectOfType<GI_RaceGUIManager>();
        // With no HUD in the scene, the message counts as null, so the first message in the next
        // race is logged again.
        object message = hud == null ? null : currentMessage.GetValue(hud);
        if (message != null && message != lastMessage)
            messages.Add(((GI_GUIMessageInfo)message).TheMessage);
        lastMessage = message;
    }

    static List<string> NewFiles()
    {
        List<string> written = new List<string>();
        // The search covers the data folder and all its subfolders. A file is listed when it is
        // new or its write time changed, with its path given relative to the working directory.
        foreach (string file in Directory.GetFiles(Application.dataPath, "*", SearchOption.AllDirectories))
        {
            DateTime time = File.GetLastWriteTimeUtc(file);
            DateTime seen;
            if (!files.TryGetValue(file, out seen) || seen != time)
                written.Add(Path.GetRelativePath(Directory.GetCurrentDirectory(), file));
            files[file] = time;
        }
        return written;
    }

    static void Report()
    {
        // The first line always shows the clock and the scene; the lines after it appear only when
        // there is something to show.
        Console.WriteLine("t={0:0.00}s {1}", clock, Application.loadedLevelName);
        Car player = Scenes.PlayerCar();
        GI_RaceTrackManager track = GI_RaceTrackManager.Instance;
        // Car details need both a player car and a track manager in the scene.
        if (player != null && track != null)
        {
            float steering, engine, braking;
            player.GetHealth(out steering, out engine, out braking);
            // The competitor record is found through the driver controller's TrackManagerID.
            GI_RaceTrackManager_CompetitorInfo info = track.GetCompetitorInfo(player.GetComponent<GI_RaceDriverAbstractController>().TrackManagerID);
            Console.WriteLine("  {0:0.0} mph, heading {11:0}°, gear {1}, {2:0} rpm; health: steering {3:0.#}, engine {4:0.#}, braking {5:0.#}; lap {6}/{7}, position {8}/{9}, countdown {10}",
                player.GetCurrentMPH(), player.GetCurrentGear(), player.GetCurrentRPM(), steering, engine, braking,
                info.GetLap(), track.GetTotalLaps(), info.GetPosition(), track.Competitors.Count, track.GetRaceCountdown(), player.transform.eulerAngles.y);
        }
        GI_RaceCamera_Base camera = GI_RaceCameraManager.Instance == null ? null : GI_RaceCameraManager.Instance.GetActiveCamera();
        if (camera != null)
            Console.WriteLine("  camera: {0}", camera.name);
        // Newlines are flattened and repeated texts dropped, so each text appears once.
        IEnumerable<string> texts = Host.Drawn.Where(r => !string.IsNullOrEmpty(r.Text)).Select(r => r.Text.Replace("\n", " ")).Distinct();
        if (texts.Any())
            Console.WriteLine("  HUD: {0}", string.Join(" | ", texts));
        IEnumerable<string> pictures = Host.Drawn.Where(r => r.Texture != null).Select(r => r.Texture.name).Distinct();
        if (pictures.Any())
            Console.WriteLine("  pictures: {0}", string.Join(", ", pictures));
        // Each Print empties its list, so the next report shows only what came after this one.
        Print("messages", messages);
        Print("sounds started", soundsStarted);
        Print("files written", NewFiles());
    }

    static void Print(string title, List<string> items)
    {
        if (items.Count > 0)
            Console.WriteLine("  {0}: {1}", title, string.Join(", ", items));
        items.Clear();
    }

    // The player's default run: the controller warning plays out into the menu, a quick race
    // starts, and the host steers the player's car round the waypoints until it finishes.
    static void DefaultRun()
    {
        // Waits up to 20 simulated seconds for the controller warning to move on by itself.
        while (Application.loadedLevelName == Scenes.ControllerWarning && clock < 20)
            Step(1);
        GI_GameManager_RaceType type = GI_GameManager.Instance.RaceType;
        // Without a track, or in a race type other than Race or QuickRace, it waits one second (50
        // frames) and starts a quick race.
        if (GI_RaceTrackManager.Instance == null || (type != GI_GameManager_RaceType.Race && type != GI_GameManager_RaceType.QuickRace))
        {
            Step(50);
            Apply("start QuickRace");
        }
        GI_RaceTrackManager track = GI_RaceTrackManager.Instance;
        Car player = Scenes.PlayerCar();
        // The target starts at waypoint 1 because the car starts near waypoint 0.
        int target = 1;
        // Drives until the race gives the player a final position, or until 600 simulated seconds
        // pass.
        while (player != null && track.GetCompetitorInfo(player.GetComponent<GI_RaceDriverAbstractController>().TrackManagerID).GetFinalPosition() == 0 && clock < 600)
        {
            Vector3 to = Scenes.Loop[target] - player.transform.position;
            to.y = 0;
            // Within 15 m of the target, it moves on to the next waypoint, wrapping after the
            // last.
            if (to.magnitude < 15)
                target = (target + 1) % Scenes.Loop.Length;
            Vector3 forward = player.transform.forward;
            // The signed angle to the target in the ground plane, positive to the right. Facing +z
            // with the target at +x, the cross term is 1 and the dot is 0, giving 90°.
            float angle = Mathf.Atan2(forward.z * to.x - forward.x * to.z, forward.x * to.x + forward.z * to.z) * Mathf.Rad2Deg;
            // Throttle drops to 0.3 while the target is more than 30° off the nose.
            Host.SetAxis("Vertical", Mathf.Abs(angle) > 30 ? 0.3f : 1);
            // Full lock at 20° off; 10° gives 0.5.
            Host.SetAxis("Horizontal", Mathf.Clamp(angle / 20, -1, 1));
            Step(1);
        }
        Host.SetAxis("Vertical", 0);
        Host.SetAxis("Horizontal", 0);
        // After the controls are released, 100 frames (2 s) let the finish play out before the
        // last report.
        Step(100);
    }
}

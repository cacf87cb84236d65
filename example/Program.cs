using System;
using UnityEngine;

/// <summary>
/// The start: plays the host's part through the game's scenes (controller warning, main menu, the
/// cinematic default scene, a quick race with a crash, the pause menu and the finish, its replay,
/// and the closing credits) and prints what the game did.
/// </summary>
public static class Program
{
    static void Section(string title)
    {
        Console.WriteLine();
        Console.WriteLine("== " + title + " ==");
    }

    static void Say(string format, params object[] args)
    {
        Console.WriteLine("  " + string.Format(format, args));
    }

    static void PrintDrawn(string filter)
    {
        foreach (GUIRecord record in Host.Drawn)
            if (record.Text != null && record.Text.Length > 0 && (filter == null || record.Text.Contains(filter)))
                Say("{0} \"{1}\" at {2}", record.Kind, record.Text.Replace("\n", " "), record.Rect);
    }

    static void ClickButton(string text)
    {
        GUIRecord button = Host.Drawn.Find(r => r.Kind == "Button" && r.Text == text);
        Host.Click(button.Rect.x + 5, button.Rect.y + 5);
        Host.RunFrames(1);
    }

    static AudioSource Sound(Car car, string clip)
    {
        foreach (AudioSource source in car.GetComponentsInChildren<AudioSource>())
            if (source.clip != null && source.clip.name == clip)
                return source;
        return null;
    }

    static Car PlayerCar()
    {
        foreach (Car car in UnityEngine.Object.FindObjectsOfType<Car>())
            if (car.HasFocus())
                return car;
        return null;
    }

    public static void Main()
    {
        Host.Reset();
        Scenes.Register();

        Section("Aerodynamics");
        GameObject body = new GameObject("Drag Body");
        body.AddComponent<Rigidbody>().velocity = new Vector3(0, 0, 10);
        body.AddComponent<AerodynamicResistance>();
        GameObject winged = new GameObject("Winged Body");
        winged.AddComponent<Rigidbody>().velocity = new Vector3(0, 0, 20);
        new GameObject("Wing").AddComponent<Wing>().transform.parent = winged.transform;
        // The scripts add their forces in Update; the next physics step applies them.
        Host.RunFrames(2);
        Say("drag body at 10 m/s forward (unit mass): velocity after one 0.02 s step of drag {0}", body.GetComponent<Rigidbody>().velocity);
        Say("winged body at 20 m/s: velocity after one step of downforce {0}", winged.GetComponent<Rigidbody>().velocity);

        Section("Controller warning");
        Host.LoadScene(Scenes.ControllerWarning);
        Material fade = UnityEngine.Object.FindObjectOfType<GI_SceneManager_ControllerWarning>().FadeOutMaterial;
        for (int second = 1; Application.loadedLevelName == Scenes.ControllerWarning && second < 12; second++)
        {
            Host.RunSeconds(1);
            if (Application.loadedLevelName == Scenes.ControllerWarning)
                Say("t={0}s fade alpha {1:0.00}", second, fade.GetColor("_Color").a);
        }
        Say("loaded scene: {0}", Application.loadedLevelName);

        Section("Main menu at 1920x1080");
        Host.SetScreenSize(1920, 1080);
        Host.RunFrames(1);
        Say("cursor shown: {0}", Screen.showCursor);
        foreach (GUIRecord record in Host.Drawn)
            Say("{0} {1} at {2}", record.Kind, record.Texture != null ? record.Texture.name : "", record.Rect);
        Host.SetScreenSize(1680, 1050);

        Section("Default scene (cinematic)");
        Host.LoadScene(Scenes.Default);
        GI_GameManager game = GI_GameManager.Instance;
        GI_AudioManager audio = GI_AudioManager.Instance;
        Say("race type {0}, race GUI {1}, start sequence {2}", game.RaceType, game.RenderRaceGUI, game.PlayStartSequence);
        Say("track volumes: music {0}, scene {1}, track1 {2}", audio.GetTrackVolume(GI_AudioTrack.Music), audio.GetTrackVolume(GI_AudioTrack.Scene), audio.GetTrackVolume(GI_AudioTrack.Track1));
        string lastCamera = null;
        for (int frame = 0; frame < 400; frame++)
        {
            Host.RunFrames(1);
            GI_RaceCamera_Base active = GI_RaceCameraManager.Instance.GetActiveCamera();
            if (active != null && active.name != lastCamera)
            {
                lastCamera = active.name;
                Say("t={0:0.00}s camera: {1}", Time.time, lastCamera);
            }
            if (frame == 150)
            {
                AudioSource music = audio.GetComponent<AudioSource>();
                Say("t={0:0.00}s music \"{1}\" playing {2}, looping {3}, volume {4:0.00}", Time.time, music.clip.name, music.isPlaying, music.loop, music.volume);
            }
        }

        Section("Quick race");
        game.StartRace(GI_GameManager_RaceType.QuickRace);
        Host.RunFrames(1);
        GI_RaceTrackManager track = GI_RaceTrackManager.Instance;
        Car player = PlayerCar();
        GI_RaceDriverAbstractController driver = player.GetComponent<GI_RaceDriverAbstractController>();
        Say("scene {0}, race type {1}, race GUI {2}, {3} competitors", Application.loadedLevelName, game.RaceType, game.RenderRaceGUI, track.Competitors.Count);
        GI_RaceCamera_Base view = GI_RaceCameraManager.Instance.GetActiveCamera();
        Say("camera {0}: screen fade {1:0.00}, bloom threshold {2}, tonemapping exposure {3}", view.name, GI_RaceCameraManager.Instance.GetScreenFade(), view.GetComponent<BloomAndLensFlares>().bloomThreshhold, view.GetComponent<Tonemapping>().exposureAdjustment);
        Host.SetAxis("Vertical", 1);
        for (int second = 0; second < 4; second++)
        {
            Say("countdown {0}, gear status {1}, speed {2:0.0} mph", track.GetRaceCountdown(), driver.GetGearStatus(), player.GetCurrentMPH());
            PrintDrawn("POS");
            Host.RunSeconds(1);
        }
        for (int second = 0; second < 5; second++)
        {
            Host.RunSeconds(1);
            Say("after GO +{0}s: {1:0.0} mph, gear {2}, {3:0} rpm, lap {4}, position {5}", second + 1, player.GetCurrentMPH(), player.GetCurrentGear(), player.GetCurrentRPM(), track.GetCompetitorInfo(driver.TrackManagerID).GetLap(), track.GetCompetitorInfo(driver.TrackManagerID).GetPosition());
        }
        Host.SetAxis("Vertical", 0);

        Section("Sliding sideways");
        Skidmarks skids = UnityEngine.Object.FindObjectOfType<Skidmarks>();
        ParticleEmitter smoke = skids.GetComponentInChildren<ParticleEmitter>();
        for (int frame = 0; frame < 25; frame++)
        {
            player.rigidbody.velocity = player.transform.right * 20f;
            Host.RunFrames(1);
        }
        Say("skid marks laid: {0}, smoke particles: {1}, skid sound playing: {2}", skids.MarkCount, smoke.EmittedCount, Sound(player, "Skid").isPlaying);
        player.rigidbody.velocity = Vector3.zero;

        Section("Night and braking");
        track.TimeOfDay = GI_RaceTrackManager_TimeOfDay.Night;
        Host.RunFrames(1);
        Say("night: {0} lights on the player's car", player.GetComponentsInChildren<Light>().Length);
        Material brakeLights = player.RearLightModels[0].renderer.materials[0];
        player.rigidbody.velocity = player.transform.forward * 10f;
        Host.SetAxis("Vertical", -1);
        Host.RunFrames(2);
        Say("braking: brake light intensity {0}", brakeLights.GetFloat("_Intensity"));
        Host.SetAxis("Vertical", 0);
        Host.RunSeconds(1.1f);
        Say("a second later: brake light intensity {0}", brakeLights.GetFloat("_Intensity"));
        track.TimeOfDay = GI_RaceTrackManager_TimeOfDay.Day;
        Host.RunFrames(1);
        Say("day: {0} lights on the player's car", player.GetComponentsInChildren<Light>().Length);

        Section("Trigger camera");
        GI_RaceCamera_Trigger corner = GI_RaceCameraManager.Instance.CameraTriggers[0];
        Collider carBody = player.GetComponentInChildren<BoxCollider>();
        Host.SendTrigger(corner.gameObject, "OnTriggerEnter", carBody);
        Host.RunFrames(1);
        Say("player enters the corner volume: camera {0}", GI_RaceCameraManager.Instance.GetActiveCamera().name);
        Host.SendTrigger(corner.gameObject, "OnTriggerExit", carBody);
        Host.RunFrames(1);
        Say("player leaves it: camera {0}", GI_RaceCameraManager.Instance.GetActiveCamera().name);

        Section("Crash into the barrier");
        Vector3 front = player.transform.TransformPoint(new Vector3(0, 0.5f, 2.2f));
        Host.SendCollision(player.gameObject, "OnCollisionEnter", new Collision(Scenes.Barrier, player.transform.forward * 25f, new ContactPoint(front, -player.transform.forward)));
        Host.RunFrames(1);
        float steering, engine, braking;
        player.GetHealth(out steering, out engine, out braking);
        Say("health: steering {0:0.0}, engine {1:0.0}, braking {2:0.0}", steering, engine, braking);
        foreach (GameObject model in player.FrontBodyModels)
            Say("{0} active {1}", model.name, model.activeSelf);
        Say("sparks emitted: {0}", UnityEngine.Object.FindObjectOfType<CrashParticleManager>().GetComponentInChildren<ParticleEmitter>().EmittedCount);
        Say("big crash sound playing: {0}", Sound(player, "Big Crash").isPlaying);
        PrintDrawn("damage");

        Section("Pause menu");
        Host.PressKey(KeyCode.Escape);
        Host.RunFrames(1);
        Say("time scale {0}, greyscale view: {1}", Time.timeScale, GI_RaceCameraManager.Instance.GetActiveCamera().GetComponent<GrayscaleEffect>() != null);
        foreach (GUIRecord record in Host.Drawn)
            if (record.Kind == "Button" && record.Text.Length > 0)
                Say("button \"{0}\" at {1}", record.Text, record.Rect);
        ClickButton("Continue Racing");
        Say("clicked Continue Racing: time scale {0}", Time.timeScale);

        Section("Racing to the finish");
        // The host steers the player's car round the loop.
        GI_RaceTrackManager_CompetitorInfo info = track.GetCompetitorInfo(driver.TrackManagerID);
        float distance = info.GetTotalDistance();
        int lastLap = info.GetLap();
        while (info.GetFinalPosition() == 0 && Time.time < 200)
        {
            distance += 60f * 0.02f;
            Vector3 position, heading;
            Scenes.PointOnLoop(distance, out position, out heading);
            player.transform.position = position;
            player.transform.rotation = Quaternion.LookRotation(heading);
            player.rigidbody.velocity = heading * 60f;
            Host.RunFrames(1);
            info = track.GetCompetitorInfo(driver.TrackManagerID);
            if (info.GetLap() != lastLap)
            {
                lastLap = info.GetLap();
                Say("lap {0} begins; best lap {1}", lastLap, GI_StringUtility.FormatTime(info.GetBestLapTime()));
            }
        }
        Host.RunFrames(2);
        PrintDrawn(null);
        Say("replay saved: {0}", System.IO.File.Exists(Application.dataPath + "/Replays/replaytmp.rdat"));
        Host.PressKey(KeyCode.Escape);
        Host.RunFrames(1);
        ClickButton("Quit game");
        Say("Quit game: loaded scene {0}", Application.loadedLevelName);

        Section("Replay");
        game.StartRace(GI_GameManager_RaceType.Replay);
        Host.RunFrames(1);
        player = PlayerCar();
        for (int second = 0; Time.timeScale > 0 && second < 60; second += 5)
        {
            Say("replay t={0}s: player car at {1}", second, player.transform.position);
            Host.RunSeconds(5);
        }
        Say("replay ended: time scale {0}, master volume {1}", Time.timeScale, AudioListener.volume);

        Section("Closing credits");
        Time.timeScale = 1;
        AudioListener.volume = 1;
        Host.LoadScene(Scenes.ClosingCredits);
        Host.RunSeconds(4);
        AudioSource song = audio.GetComponent<AudioSource>();
        Say("music \"{0}\" volume {1:0.00}; track volumes: music {2}, scene {3}, track1 {4}", song.clip.name, song.volume, audio.GetTrackVolume(GI_AudioTrack.Music), audio.GetTrackVolume(GI_AudioTrack.Scene), audio.GetTrackVolume(GI_AudioTrack.Track1));
    }
}

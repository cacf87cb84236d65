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
        PrintDrawn("damage");

        Section("Pause menu");
        Host.PressKey(KeyCode.Escape);
        Host.RunFrames(1);
        Say("time scale {0}", Time.timeScale);
        foreach (GUIRecord record in Host.Drawn)
            if (record.Kind == "Button" && record.Text.Length > 0)
                Say("button \"{0}\" at {1}", record.Text, record.Rect);
        GUIRecord resume = Host.Drawn.Find(r => r.Text == "Continue Racing");
        Host.Click(resume.Rect.x + 5, resume.Rect.y + 5);
        Host.RunFrames(1);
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

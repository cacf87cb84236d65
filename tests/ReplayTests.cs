/*
 * Tests for the racing replay system drive a race through the Game and Host helpers, let the
 * finish save the replay file, then read that file back to check keys, events, playback, seeking
 * and the compressed format. Record fills the shared statics Pose, steps and contact, and the
 * assertions read them, so every test that uses them must call Record first. Reader builds a
 * play-mode system and loads the saved file. Events reaches the private event list by reflection.
 * The Fields overloads flatten a key or an event into an array, so that one Assert.Equal compares
 * whole records.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using RT = GI_GameManager_RaceType;

public class ReplayTests
{
    /// <summary>
    /// The fixed step the crash's events are recorded on. With one key every 4 steps, key k holds
    /// step 4k+4, so key 39 holds step 160.
    /// </summary>
    const int Crash = 160;
    // The player's position at each fixed step of the recorded drive, and the fixed steps run.
    static readonly Dictionary<int, Vector3> Pose = new Dictionary<int, Vector3>();
    /// <summary>
    /// Record leaves this at the last step stored in Pose. Tests that also run the finishing frame
    /// add one to it, and key counts are derived from it as steps / 4.
    /// </summary>
    static int steps;
    /// <summary>
    /// The world point 2.2 ahead and 0.5 above the player's origin at the moment of the crash. It
    /// is kept so the particle event and the spark emitter can be compared against it.
    /// </summary>
    static Vector3 contact;

    /// <summary>
    /// The finish writes the replay here and Reader loads it from here. The wrong-tag test
    /// overwrites the same path with its own bytes.
    /// </summary>
    static string FilePath => Application.dataPath + "/Replays/replaytmp.rdat";

    // A one-lap QuickRace: a head-on crash at 56 mph lands on fixed step 160, then the player is moved round the loop, standing still at each step, to the finish.
    static Car Record()
    {
        Game.StartRace(RT.QuickRace);
        // One lap, so that driving round the loop reaches the finish and ends the while loop
        // below.
        Game.Track.TotalLaps = 1;
        Car p = Game.Player;
        Pose.Clear();
        // Runs 158 frames and sets steps to 159, so the collision sent next falls on step 160,
        // which is the frame the event assertions expect.
        Host.RunFrames(Crash - 2);
        steps = Crash - 1;
        contact = p.transform.TransformPoint(new Vector3(0, 0.5f, 2.2f));
        // A barrier hit with relative velocity 25 along the car's forward axis and a contact
        // normal pointing back, so it counts as head-on. Its 25 sets the crash sound volume to 25
        // * MPSTOMPH / 100.
        Host.SendCollision(p.gameObject, "OnCollisionEnter", new Collision(Scenes.Barrier, p.transform.forward * 25f, new ContactPoint(contact, -p.transform.forward)));
        // The loop stops once the race reports a final position. d starts at 10 and moves 4 along
        // the loop each step.
        for (float d = 10; Game.Info(p).GetFinalPosition() == 0; )
        {
            Scenes.PointOnLoop(d += 4, out Vector3 pos, out Vector3 dir);
            // The first pass stores Pose[160], the crash step. Each following step stores one more
            // pose, so Pose[4k+4] is what key k should hold.
            p.transform.position = Pose[++steps] = pos;
            p.transform.rotation = Quaternion.LookRotation(dir);
            // Zeroing the velocity keeps physics from moving the car off the pose before the frame
            // runs.
            p.rigidbody.velocity = Vector3.zero;
            Host.RunFrames(1);
        }
        return p;
    }

    static GI_RacingReplaySystem Reader()
    {
        // This system is given no competitors, so it only reads the keys and events from the file.
        GI_RacingReplaySystem r = new GI_RacingReplaySystem();
        r.Initialize(GI_ReplaySystem_Mode.Play);
        r.LoadCompressed();
        return r;
    }

    static List<GI_ReplayEventKey> Events(GI_RacingReplaySystem r) =>
        (List<GI_ReplayEventKey>)typeof(GI_RacingReplaySystem).GetField("_eventStream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(r);

    static object[] Fields(GI_ReplayStreamKey k) =>
        new object[] { k.Frame, k.Position, k.Velocity, k.Rotation, k.Steering, k.Throttle, k.HandBrake, k.EngineRPM };

    static object[] Fields(GI_ReplayEventKey e) =>
        new object[] { e.Type, e.StreamIndex, e.Frame, (e as GI_ReplayEvent_CrashParticles)?.CollisionPos, (e as GI_ReplayEvent_CrashParticles)?.Strength, (e as GI_ReplayEvent_CrashSound)?.Volume };

    /// <summary>
    /// Index 0 of each model list is the undamaged model. The crash is expected to leave front
    /// model 2 and door model 1 active.
    /// </summary>
    static void AssertDamage(Car p, int front, int side)
    {
        Assert.True(p.FrontBodyModels[front].activeSelf);
        Assert.True(p.LeftDoorModels[side].activeSelf);
        Assert.True(p.RightDoorModels[side].activeSelf);
    }

    // The finish saves the file a frame later; one key per car every 4 steps, the crash's events at its step.
    [Fact]
    public void RaceWithCrashSavesReplayAtFinish()
    {
        Car p = Record();
        // Record returns on the finishing frame: the save has started and its message is drawn,
        // but the file is not written yet.
        Assert.True(Game.Track.ReplaySaveInProgress);
        Assert.Contains(Host.Drawn, d => d.Text == "Processing Replay Data");
        Assert.False(File.Exists(FilePath));
        // One more frame writes the file, and steps counts that frame.
        Host.RunFrames(1);
        steps++;
        Assert.False(Game.Track.ReplaySaveInProgress);
        Assert.True(File.Exists(FilePath));

        GI_RacingReplaySystem r = Reader();
        r.LoadCompressed(); // a second load replaces the first, events too
        int id = Game.Info(p).GetGameManagerID();
        // Key k holds step 4k+4, so the last key sits at or before steps. For example, steps = 310
        // gives 77 keys, the last at step 308, and GetKey one past the end returns null.
        Assert.Equal(steps / 4, r.GetFrameCount());
        for (int s = 0; s < 2; s++)
        {
            for (int k = 0; k < steps / 4; k++)
                Assert.Equal(4 * k + 4, r.GetKey(s, k).Frame);
            Assert.Null(r.GetKey(s, steps / 4));
        }
        // From key 39 (step 160) onward the player was placed by Record, so each key matches Pose.
        // Earlier keys come from the game's own driving.
        for (int k = Crash / 4 - 1; k < steps / 4; k++)
            Assert.Equal(Pose[4 * k + 4], r.GetKey(id, k).Position);
        // The other car's stream (1 - id) ends with the car at (4, 0, 10).
        Assert.Equal(new Vector3(4, 0, 10), r.GetKey(1 - id, steps / 4 - 1).Position);

        List<GI_ReplayEventKey> events = Events(r);
        Assert.Equal(new[] { GI_Replay_EventType.BigCrashSound, GI_Replay_EventType.CrashParticles, GI_Replay_EventType.FrontBodyDamage, GI_Replay_EventType.FrontBodyDamage, GI_Replay_EventType.LeftBodyDamage, GI_Replay_EventType.RightBodyDamage }, events.Select(e => e.Type));
        // All six events carry the crash step and the player's stream index.
        Assert.All(events, e => Assert.Equal(new object[] { Crash, id }, new object[] { e.Frame, e.StreamIndex }));
        Assert.Equal(25f * GI_Math.MPSTOMPH / 100f, ((GI_ReplayEvent_CrashSound)events[0]).Volume, 4);
        Assert.Equal(contact, ((GI_ReplayEvent_CrashParticles)events[1]).CollisionPos);
        Assert.Equal(1000f, ((GI_ReplayEvent_CrashParticles)events[1]).Strength);
    }

    // A Replay moves the cars between the keys (step 302 is 2/4 from key 75 to key 76), fires the crash once at its step and stops the game at the end.
    [Fact]
    public void ReplayPlaysTheRecordedRace()
    {
        Record();
        Host.RunFrames(1);
        // steps was not incremented here, so the finishing frame is added back before dividing by
        // 4.
        int keys = (steps + 1) / 4;
        GI_GameManager.Instance.StartRace(RT.Replay);
        Host.RunFrames(1);
        Car p = Game.Player;
        // One frame after StartRace with RaceType Replay, every car is in Playback mode.
        Assert.All(Object.FindObjectsOfType<Car>(), c => Assert.Equal(GI_CarMode.Playback, c.GetCarMode()));
        ParticleEmitter sparks = Object.FindObjectOfType<CrashParticleManager>().GetComponentInChildren<ParticleEmitter>();
        AudioSource bang = p.GetComponentsInChildren<AudioSource>().First(a => a.clip != null && a.clip.name == "Big Crash");

        // 158 frames stop just before the crash step: no damage, no sparks and no sound yet.
        Host.RunFrames(Crash - 2);
        AssertDamage(p, 0, 0);
        Assert.Equal(0, sparks.EmittedCount);
        Assert.False(bang.isPlaying);
        // The crash step applies both damage events, emits 50 sparks at the contact point and
        // plays Big Crash at the recorded volume scaled by Track1's volume.
        Host.RunFrames(1);
        AssertDamage(p, 2, 1);
        Assert.Equal(50, sparks.EmittedCount);
        Assert.Equal(contact, sparks.transform.position);
        Assert.True(bang.isPlaying);
        Assert.Equal(25f * GI_Math.MPSTOMPH / 100f * GI_AudioManager.Instance.GetTrackVolume(GI_AudioTrack.Track1), bang.volume, 4);

        // 142 more frames reach step 302. There the car is halfway between the keys holding steps
        // 304 and 308, and one frame later it is three quarters of the way.
        Host.RunFrames(302 - Crash);
        AssertDamage(p, 2, 1);
        Assert.Equal(Vector3.Lerp(Pose[304], Pose[308], 0.5f), p.transform.position);
        Host.RunFrames(1);
        Assert.Equal(Vector3.Lerp(Pose[304], Pose[308], 0.75f), p.transform.position);

        // Runs up to one frame before the end of the last key. Only the next frame stops time and
        // silences the listener.
        Host.RunFrames(4 * keys - 1 - 303);
        Assert.Equal(1f, Time.timeScale);
        Host.RunFrames(1);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(0f, AudioListener.volume);
    }

    // Seeking puts the cars at the target key; forward applies the crash's damage only past its step, back to it undoes
    // it, and back to a later key keeps it, once, through the next step.
    [Fact]
    public void SeekAppliesAndUndoesDamage()
    {
        Car rec = Record();
        Host.RunFrames(1);
        steps++;
        int id = Game.Info(rec).GetGameManagerID();
        GI_GameManager.Instance.StartRace(RT.Replay);
        Host.RunFrames(1);
        Car p = Game.Player;
        // A separate reader is bound to the replay track's competitors, so its seeks move the
        // scene's cars.
        GI_RacingReplaySystem r = Reader();
        foreach (GI_RaceTrackManager_Competitor c in Game.Track.Competitors)
            r.RegisterCompetitor(c);
        r.InitializeStreams();

        Assert.Equal(0, r.GetCurrentFrame());
        Assert.Equal(steps / 4, r.GetFrameCount());
        Assert.Equal(Pose[308], r.GetKey(id, 76).Position);
        // Seeking to key 40 leaves the cars undamaged, key 41 applies the crash, and going back to
        // 40 undoes it.
        r.SeekToFrame(Crash / 4);
        Assert.Equal(Crash / 4, r.GetCurrentFrame());
        AssertDamage(p, 0, 0);
        r.SeekToFrame(Crash / 4 + 1);
        AssertDamage(p, 2, 1);
        r.SeekToFrame(Crash / 4);
        AssertDamage(p, 0, 0);
        // Key 60 holds step 4*60+4 = 244, which is Crash + 84.
        r.SeekToFrame(Crash / 4 + 20);
        AssertDamage(p, 2, 1);
        Assert.Equal(Pose[Crash + 84], p.transform.position);
        // Seeking back to 50 is still past the crash, and one Advance from there must not apply
        // the damage a second time.
        r.SeekToFrame(Crash / 4 + 10);
        r.Advance();
        AssertDamage(p, 2, 1);
        r.SeekToFrame(2);
        Assert.Equal(2, r.GetCurrentFrame());
        AssertDamage(p, 0, 0);
    }

    // Every key field, every event kind, the sample rate and the track conditions survive the compressed file.
    [Fact]
    public void CompressedFileRoundTrip()
    {
        Game.StartRace(RT.QuickRace);
        GI_RaceTrackManager t = Game.Track;
        // A horizontal axis of -0.5, a vertical axis of 0.75 and Jump give the keys non-zero
        // steering and throttle values and a set HandBrake.
        Host.SetAxis("Horizontal", -0.5f);
        Host.SetAxis("Vertical", 0.75f);
        Host.SetButton("Jump", true);
        Host.RunFrames(1);
        Car p = Game.Player;
        p.transform.position = new Vector3(1, 2, 3);
        p.transform.rotation = Quaternion.Euler(10, 30, 50);
        p.rigidbody.velocity = new Vector3(4, 5, 6);

        GI_RacingReplaySystem rec = new GI_RacingReplaySystem();
        // The rate is set before Initialize because the bounds test shows it is ignored
        // afterwards.
        rec.SetSampleFrequency(3);
        rec.Initialize(GI_ReplaySystem_Mode.Record);
        foreach (GI_RaceTrackManager_Competitor c in t.Competitors)
            rec.RegisterCompetitor(c);
        rec.InitializeStreams();
        GI_ReplayEventKey[] sent =
        {
            new GI_ReplayEvent_BodyDamage(GI_Replay_EventType.FrontBodyDamage, 0),
            new GI_ReplayEvent_BodyDamage(GI_Replay_EventType.RearBodyDamage, 1),
            new GI_ReplayEvent_BodyDamage(GI_Replay_EventType.LeftBodyDamage, 0),
            new GI_ReplayEvent_BodyDamage(GI_Replay_EventType.RightBodyDamage, 1),
            new GI_ReplayEvent_CrashParticles(GI_Replay_EventType.CrashParticles, 1, new Vector3(7, 8, 9), 123f),
            new GI_ReplayEvent_CrashSound(GI_Replay_EventType.SmallCrashSound, 0, 0.25f),
            new GI_ReplayEvent_CrashSound(GI_Replay_EventType.BigCrashSound, 1, 0.5f),
        };
        // Seven Advance calls at rate 3 leave three keys, the third at frame 6, with one event of
        // each kind.
        foreach (GI_ReplayEventKey e in sent)
        {
            rec.RegisterEvent(e);
            rec.Advance();
        }
        // The conditions are set only around SaveCompressed and reset afterwards, so the values
        // checked at the end can only have come from the file.
        t.Weather = GI_RaceTrackManager_Weather.Wet;
        t.Visibility = GI_RaceTrackManager_Visibility.HeavyFog;
        t.TimeOfDay = GI_RaceTrackManager_TimeOfDay.Night;
        rec.SaveCompressed();
        t.Weather = GI_RaceTrackManager_Weather.Dry;
        t.Visibility = GI_RaceTrackManager_Visibility.Clear;
        t.TimeOfDay = GI_RaceTrackManager_TimeOfDay.Day;

        GI_RacingReplaySystem r = Reader();
        Assert.Equal(3, r.GetSampleFrequency());
        Assert.Equal(3, r.GetFrameCount());
        Assert.Equal(6, r.GetKey(0, 2).Frame);
        for (int s = 0; s < 2; s++)
            for (int k = 0; k < 3; k++)
                Assert.Equal(Fields(rec.GetKey(s, k)), Fields(r.GetKey(s, k)));
        Assert.True(r.GetKey(Game.Info(p).GetGameManagerID(), 0).HandBrake);
        Assert.Equal(sent.Select(Fields), Events(r).Select(Fields));
        Assert.Equal(new object[] { GI_RaceTrackManager_Weather.Wet, GI_RaceTrackManager_Visibility.HeavyFog, GI_RaceTrackManager_TimeOfDay.Night }, new object[] { t.Weather, t.Visibility, t.TimeOfDay });
    }

    // The rate takes 1 to 10 only, and only before Initialize.
    [Fact]
    public void SampleFrequencyBounds()
    {
        Game.Reset();
        GI_RacingReplaySystem r = new GI_RacingReplaySystem();
        // 0 and 11 are out of range and leave the default of 5 in place. 1 and 10 are accepted.
        r.SetSampleFrequency(0);
        r.SetSampleFrequency(11);
        Assert.Equal(5, r.GetSampleFrequency());
        r.SetSampleFrequency(1);
        Assert.Equal(1, r.GetSampleFrequency());
        r.SetSampleFrequency(10);
        Assert.Equal(10, r.GetSampleFrequency());
        // After Initialize, 4 is ignored and the rate stays at 10.
        r.Initialize(GI_ReplaySystem_Mode.Record);
        r.SetSampleFrequency(4);
        Assert.Equal(10, r.GetSampleFrequency());
    }

    // A file with the wrong tag, or none, leaves the track's conditions and cars as the scene set them.
    [Fact]
    public void WrongTagOrMissingFileLeavesTrack()
    {
        Game.Reset();
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        using (BinaryWriter w = new BinaryWriter(File.Create(FilePath)))
        {
            // The tag string differs from the one the loader accepts. The rest mimics a header
            // followed by names and two zero counts.
            w.Write("GI Racing Replay File v1.1");
            w.Write(5);
            foreach (string s in new[] { "Track", "Wet", "HeavyFog", "Night", "Player", "Car" })
                w.Write(s);
            w.Write(0);
            w.Write(0);
        }
        foreach (string file in new[] { "replaytmp.rdat", "missing.rdat" })
        {
            GI_GameManager.Instance.replayFile = file;
            GI_GameManager.Instance.StartRace(RT.Replay);
            Host.RunFrames(1);
            GI_RaceTrackManager t = Game.Track;
            // For both the wrong-tag file and the missing file, the scene defaults stay in place:
            // Dry, Normal, Day, and the player at (0, 0, 10).
            Assert.Equal(new object[] { GI_RaceTrackManager_Weather.Dry, GI_RaceTrackManager_Visibility.Normal, GI_RaceTrackManager_TimeOfDay.Day }, new object[] { t.Weather, t.Visibility, t.TimeOfDay });
            Assert.Equal(new Vector3(0, 0, 10), Game.Player.transform.position);
        }
    }
}

using System.Linq;
using UnityEngine;
using Xunit;
using RT = GI_GameManager_RaceType;
using TOD = GI_RaceTrackManager_TimeOfDay;
using Vis = GI_RaceTrackManager_Visibility;
using Wx = GI_RaceTrackManager_Weather;

public class CameraTests
{
    static GI_RaceCameraManager M => GI_RaceCameraManager.Instance;
    static GI_RaceCamera_Base Active => M.GetActiveCamera();
    static Car Rival => UnityEngine.Object.FindObjectsOfType<Car>().First(c => c != Game.Player);
    static Collider Body(Car car) => car.GetComponentInChildren<BoxCollider>();
    static void Send(GameObject to, string msg, Car car) => Host.SendTrigger(to, msg, Body(car));
    static void Trigger(int i, string msg, Car car) { Send(M.CameraTriggers[i].gameObject, msg, car); Host.RunFrames(1); }
    static void Near(float want, float got, float tol = 1e-3f) => Assert.InRange(got, want - tol, want + tol);
    static bool Mirror() => Host.Drawn.Any(d => d.Texture?.name == "Rear View Mirror");

    class MirrorProbe : MonoBehaviour
    {
        public Renderer[] Hidden;
        public int Shown;
        void OnPreRender()
        {
            Renderer[] all = Game.Player.GetComponentsInChildren<Renderer>();
            Hidden = all.Where(r => !r.enabled).ToArray();
            Shown = all.Length - Hidden.Length;
        }
    }

    // The race view takes the player's position, eases 15·dt of the way to its rotation and snaps when time stops.
    [Fact]
    public void RaceViewFollowsPlayerAndEasesToItsRotation()
    {
        Game.StartRace(RT.Race);
        Assert.Same(M.RaceCamera, Active);
        Transform car = Game.Player.transform, cam = Active.transform;
        car.position = new Vector3(5, 0, 20);
        car.rotation = Quaternion.Euler(0, 90, 0);
        Host.RunFrames(1);
        Near(0, (cam.position - car.position).magnitude);
        Near(27, cam.eulerAngles.y, 0.1f);
        Time.timeScale = 0;
        Host.RunFrames(1);
        Near(90, cam.eulerAngles.y, 0.01f);
    }

    // Each dolly travels at Speed, hands on inside StopDistance; a queued trigger camera waits for that, then the sequence goes on.
    [Fact]
    public void StartSequenceHandsOnCameraByCameraToRaceView()
    {
        Game.Load(Scenes.Default);
        GI_RaceCamera_Base[] seq = M.StartSequenceCameras;
        Assert.Same(seq[0], Active);
        Vector3 goal = Game.Player.transform.position + new Vector3(0, 2, 8), start = new Vector3(-10, 3, 60);
        Near(Vector3.Distance(goal, start) - 0.4f, Vector3.Distance(goal, seq[0].transform.position));
        Host.RunSeconds(1.9f);
        Trigger(0, "OnTriggerEnter", Game.Player);
        Assert.Same(seq[0], Active);
        Host.RunSeconds(0.2f);
        Assert.Same(M.TriggerCameras[0], Active);
        Assert.InRange(Vector3.Distance(goal, seq[0].transform.position), 2, 3);
        Trigger(0, "OnTriggerExit", Game.Player);
        Assert.Same(seq[1], Active);
        Host.RunSeconds(1.6f);
        Assert.Same(M.RaceCamera, Active);
        seq[0].gameObject.SetActive(true);
        Assert.Equal(start, seq[0].transform.position);
    }

    // The player's body entering a volume brings its camera (facing the car, no mirror), leaving expires it; a rival does nothing.
    [Fact]
    public void TriggerVolumeSwitchesCameraForThePlayerOnly()
    {
        Game.Reset();
        PlayerPrefs.SetInt("Mirror Quality", 1);
        GI_GameManager.Instance.StartRace(RT.Race);
        Host.RunFrames(1);
        Assert.True(Mirror());
        Trigger(0, "OnTriggerEnter", Rival);
        Assert.Same(M.RaceCamera, Active);
        Trigger(0, "OnTriggerEnter", Game.Player);
        GI_RaceCamera_Base corner = M.TriggerCameras[0];
        Assert.Same(corner, Active);
        Assert.False(Mirror());
        Vector3 toCar = (Game.Player.transform.position - corner.transform.position).normalized;
        Near(1, Vector3.Dot(toCar, corner.transform.forward));
        Trigger(0, "OnTriggerExit", Rival);
        Assert.Same(corner, Active);
        Trigger(0, "OnTriggerExit", Game.Player);
        Assert.Same(M.RaceCamera, Active);
    }

    // Expired entries are skipped, a queued camera follows an expired one, the race view returns at the end.
    [Fact]
    public void QueueSkipsExpiredAndReturnsToRaceView()
    {
        Game.StartRace(RT.Race);
        Car p = Game.Player;
        Send(M.CameraTriggers[0].gameObject, "OnTriggerEnter", p);
        Send(M.CameraTriggers[1].gameObject, "OnTriggerEnter", p);
        Trigger(0, "OnTriggerExit", p);
        Assert.Same(M.TriggerCameras[1], Active);
        Trigger(0, "OnTriggerEnter", p);
        Assert.Same(M.TriggerCameras[1], Active);
        Trigger(1, "OnTriggerExit", p);
        Assert.Same(M.TriggerCameras[0], Active);
        Trigger(0, "OnTriggerExit", p);
        Assert.Same(M.RaceCamera, Active);
    }

    // The orbit camera circles the car at Offset and Height and rises while another car stays in its trigger.
    [Fact]
    public void OrbitCameraCirclesAndRisesForOthers()
    {
        Game.StartRace(RT.Race);
        Trigger(1, "OnTriggerEnter", Game.Player);
        GI_RaceCamera_Base orbit = M.TriggerCameras[1];
        Assert.Same(orbit, Active);
        Host.RunSeconds(1);
        Vector3 off = orbit.transform.position - Game.Player.transform.position;
        Near(2.03f, off.y);
        Near(3.73f, new Vector3(off.x, 0, off.z).magnitude);
        Near(30.6f, Mathf.Atan2(-off.x, -off.z) * Mathf.Rad2Deg, 0.1f);
        Send(orbit.gameObject, "OnTriggerStay", Game.Player);
        Host.RunSeconds(1);
        Near(2.03f, orbit.transform.position.y);
        Send(orbit.gameObject, "OnTriggerStay", Rival);
        Host.RunSeconds(1);
        Near(2.697f, orbit.transform.position.y, 0.05f);
    }

    // The replay's wow camera (time kept running: an empty replay stops it) pitches only on drag, within limits; the wheel zooms within limits.
    [Fact]
    public void WowCameraDragsAndZoomsWithinLimits()
    {
        Game.Reset();
        GI_GameManager.Instance.StartRace(RT.Replay);
        GI_GameManager.Instance.RaceType = RT.Race;
        Host.RunFrames(1);
        Transform t = Assert.IsType<GI_RaceCamera_WowCamera>(Active).transform;
        Host.SetAxis("Mouse Y", -5);
        Host.RunFrames(1);
        Near(12, t.eulerAngles.x);
        Host.SetMouseButton(0, true);
        Host.RunFrames(1);
        Near(19.2f, t.eulerAngles.x);
        Host.RunFrames(1);
        Near(24, t.eulerAngles.x);
        Host.SetAxis("Mouse ScrollWheel", -5);
        Host.RunSeconds(3);
        Near(22, Vector3.Distance(t.position, Active.Target.position + Vector3.up * 4), 0.01f);
        Host.SetAxis("Mouse ScrollWheel", 5);
        Host.RunSeconds(3);
        Near(3, Vector3.Distance(t.position, Active.Target.position + Vector3.up * 4), 0.01f);
    }

    // Activation applies the track's conditions: LateDay+Clear wet/dry, fog threshold, night exposure.
    [Fact]
    public void TrackConditionsSetBloomAndTonemapping()
    {
        Game.Reset();
        GI_GameManager.Instance.StartRace(RT.Race);
        Game.Track.TimeOfDay = TOD.LateDay;
        Game.Track.Visibility = Vis.Clear;
        Game.Track.Weather = Wx.Wet;
        Host.RunFrames(1);
        GI_RaceCamera_Base cam = Active;
        BloomAndLensFlares bloom = cam.GetComponent<BloomAndLensFlares>();
        Tonemapping tone = cam.GetComponent<Tonemapping>();
        Assert.True(!bloom.enabled && tone.enabled && tone.type == Tonemapping.TonemapperType.Hable);
        Near(1.43f, tone.exposureAdjustment);
        cam.SetTrackConditions(TOD.LateDay, Vis.Clear, Wx.Dry, null);
        Assert.True(bloom.enabled && !tone.enabled && bloom.bloomBlurIterations == 1);
        Near(0.38f, bloom.bloomThreshhold);
        cam.SetTrackConditions(TOD.Night, Vis.HeavyFog, Wx.Dry, null);
        Assert.True(bloom.enabled && tone.enabled && bloom.bloomBlurIterations == 2);
        Near(0.5f, bloom.bloomThreshhold);
        Near(0.75f, tone.exposureAdjustment);
        cam.SetTrackConditions(TOD.Day, Vis.Normal, Wx.Wet, null);
        Near(5, bloom.bloomThreshhold);
        Near(2, tone.exposureAdjustment);
    }

    // The weather rides 17 units above the active camera, led ahead along its travel.
    [Fact]
    public void WeatherRidesAboveTheActiveCamera()
    {
        Game.StartRace(RT.Race);
        Transform w = Game.Track.WeatherTransform, car = Game.Player.transform, cam = Active.transform;
        Host.RunSeconds(0.5f);
        Assert.Equal(cam.position + Vector3.up * 17, w.position);
        for (int i = 0; i < 20; i++) { car.position += new Vector3(0, 0, 0.1f); Host.RunFrames(1); }
        Near(cam.position.x, w.position.x);
        Near(cam.position.y + 17, w.position.y);
        // sampled over a quarter second: about 0.25 s of travel × 48 ahead.
        Assert.InRange(w.position.z - cam.position.z, 50, 70);
        Trigger(0, "OnTriggerEnter", Game.Player);
        Host.RunFrames(1);
        Assert.Equal(new Vector3(-8, 23, 290), w.position);
    }

    // Escape greys the view with the Grayscale shader, Escape again clears it; the fade eases from 1 to 0 in a second, drawn without error.
    [Fact]
    public void PauseGreysTheViewAndFadeEasesOut()
    {
        string log = Game.Logged(() =>
        {
            Game.StartRace(RT.Race);
            Near(0.98f, M.GetScreenFade());
            Host.RunSeconds(0.5f);
            Near(0.48f, M.GetScreenFade());
            Host.RunSeconds(0.5f);
            Assert.Equal(0, M.GetScreenFade());
            Host.PressKey(KeyCode.Escape);
            Host.RunFrames(1);
            Assert.Equal("Hidden/Grayscale Effect", Active.GetComponent<GrayscaleEffect>().shader.name);
            Host.PressKey(KeyCode.Escape);
            Host.RunFrames(1);
            Assert.False(Active.GetComponent<GrayscaleEffect>());
        });
        Assert.DoesNotContain("Error", log);
    }

    // While the mirror renders none of the player's active renderers show, also a model a damage step brings in.
    [Fact]
    public void RearViewMirrorLeavesOutThePlayersCar()
    {
        Game.StartRace(RT.Race);
        MirrorProbe probe = M.gameObject.AddComponent<MirrorProbe>();
        Car p = Game.Player;
        Host.RunFrames(1);
        Assert.True(probe.Shown == 0 && probe.Hidden.Length > 0);
        Renderer front1 = p.FrontBodyModels[1].renderer;
        p.ApplyFrontBodyDamage();
        Host.RunFrames(1);
        Assert.True(probe.Shown == 0 && front1.enabled);
        Assert.Contains(front1, probe.Hidden);
    }
}

/*
 * Builds each scene of the game from objects and components. Register maps scene names to builders
 * that Host.LoadScene calls. Every builder starts with BuildManagers and then adds the objects its
 * scene needs. The track scenes share BuildTrackObjects, which lays out ground and barrier
 * colliders, the HUD, a track manager whose waypoints are the Loop corners, particles, two cars
 * and the cameras. Most objects stay inactive until their fields are filled, so their components
 * wake with the fields already set. Program reads back Loop, PlayerCar and the collider fields.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The host's part: builds each scene of the game from its objects and settings, as the engine
/// would load them, and registers the builders under the scene names the game loads.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These names are the keys under which Register stores the builders.
    /// </summary>
    public const string ControllerWarning = "ControllerWarning";
    public const string MainMenu = "MainMenu";
    public const string Default = "Default";
    public const string ClosingCredits = "ClosingCredits";
    public const string Track = "Track";

    // The names and lengths of the clips the game plays (the art is missing: blank placeholder clips).
    static readonly (string, float)[] ClipNames =
    {
        ("Game Music 1", 120), ("GI Racing Song", 120), ("Race Countdown 3", 1), ("Race Countdown 2", 1), ("Race Countdown 1", 1), ("Race Countdown 0", 1),
        ("Skid", 1), ("Off Road", 1), ("Metal Screech", 1), ("Kerb Hit", 0.5f), ("Warning Lights", 1), ("Big Crash", 2), ("Small Crash", 1),
    };

    public static void Register()
    {
        // Each builder runs when Host.LoadScene is given its name.
        Host.RegisterScene(ControllerWarning, BuildControllerWarning);
        Host.RegisterScene(MainMenu, BuildMainMenu);
        Host.RegisterScene(Default, BuildDefault);
        Host.RegisterScene(ClosingCredits, BuildClosingCredits);
        Host.RegisterScene(Track, BuildTrack);
    }

    static AudioClip Clip(string name)
    {
        // Looks up a clip by name among the audio manager's clips, so the managers must exist
        // first; it gives null when no clip matches.
        return System.Array.Find(GI_AudioManager.Instance.Clips, clip => clip.name == name);
    }

    // The persistent managers live in every scene; the copy a later scene brings removes itself.
    public static void BuildManagers()
    {
        new GameObject("Game Manager").AddComponent<GI_GameManager>();
        GameObject audio = new GameObject("Audio Manager");
        // The audio object stays inactive until its Clips are filled, so the manager wakes with
        // them.
        audio.SetActive(false);
        GI_AudioManager audioManager = audio.AddComponent<GI_AudioManager>();
        List<AudioClip> clips = new List<AudioClip>();
        foreach ((string name, float seconds) in ClipNames)
            clips.Add(AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false));
        audioManager.Clips = clips.ToArray();
        audio.SetActive(true);
    }

    public static void BuildControllerWarning()
    {
        BuildManagers();
        GameObject warning = new GameObject("Controller Warning");
        warning.SetActive(false);
        // The material is set while the object is inactive, so the warning's component has it when
        // it wakes.
        warning.AddComponent<GI_SceneManager_ControllerWarning>().FadeOutMaterial = new Material(Shader.Find("Unlit/Transparent"));
        warning.SetActive(true);
    }

    public static void BuildMainMenu()
    {
        BuildManagers();
        GI_QuickRaceGUIManager menu = new GameObject("Quick Race GUI").AddComponent<GI_QuickRaceGUIManager>();
        menu.FitMode = GI_GUIResultsFitMode.Offset;
        // The texture's name is what Report lists among the pictures drawn.
        menu.BackgroundTexture = new Texture2D(1920, 1280);
        menu.BackgroundTexture.name = "Menu Background";
    }

    public static void BuildDefault()
    {
        BuildManagers();
        // The Default scene is the track with a scene manager added.
        new GameObject("Scene Manager").AddComponent<GI_SceneManager_Default>();
        BuildTrackObjects();
    }

    public static void BuildClosingCredits()
    {
        BuildManagers();
        // The closing credits use the same track with their own scene manager.
        new GameObject("Scene Manager").AddComponent<GI_SceneManager_ClosingCredits>();
        BuildTrackObjects();
    }

    public static void BuildTrack()
    {
        // The plain track scene has no scene manager of its own.
        BuildManagers();
        BuildTrackObjects();
    }

    /// <summary>
    /// The default box collider is one unit in size, so the object's scale sets the collider's size
    /// in the world.
    /// </summary>
    static GameObject Solid(string name, string layer, Vector3 position, Vector3 size)
    {
        GameObject solid = new GameObject(name);
        solid.layer = LayerMask.NameToLayer(layer);
        solid.transform.position = position;
        solid.transform.localScale = size;
        solid.AddComponent<BoxCollider>();
        return solid;
    }

    /// <summary>
    /// A 4 × 4 texture whose name shows in reports when the HUD draws it.
    /// </summary>
    static Texture2D Blank(string name)
    {
        Texture2D texture = new Texture2D(4, 4);
        texture.name = name;
        return texture;
    }

    // A 100 x 300 loop raced clockwise from the start line at the origin, heading along +z.
    public static readonly Vector3[] Loop =
    {
        new Vector3(0, 0, 0), new Vector3(0, 0, 300), new Vector3(100, 0, 300), new Vector3(100, 0, 0),
    };

    // The point and heading at a distance along the loop, for the host to move a car round it.
    public static void PointOnLoop(float distance, out Vector3 position, out Vector3 heading)
    {
        // Walks the corners in order, wrapping after the last, and subtracts each segment's length
        // until the distance falls within one. A distance of 350 leaves 50 after the 300 m first
        // side, giving (50, 0, 300) heading +x. Distances beyond the 800 m lap go round again.
        for (int i = 0; ; i = (i + 1) % Loop.Length)
        {
            Vector3 a = Loop[i], b = Loop[(i + 1) % Loop.Length];
            float length = (b - a).magnitude;
            if (distance <= length)
            {
                heading = (b - a).normalized;
                position = a + heading * distance;
                return;
            }
            distance -= length;
        }
    }

    // The player's car: the one the track manager gave focus.
    public static Car PlayerCar() => Object.FindObjectsOfType<Car>().FirstOrDefault(car => car.HasFocus());

    // The barrier, kerb and off-road strip of the last track built, for the host's collisions.
    public static Collider Barrier, Kerb, OffRoad, Road;

    static void BuildTrackObjects()
    {
        // A 400 × 400 road at the origin covers the whole loop; the host treats it as the ground
        // until the car enters the strip.
        Road = Solid("Road", "Road", Vector3.zero, new Vector3(400, 1, 400)).GetComponent<Collider>();
        Host.Ground = Road;
        // The off-road strip spans x from -25 to -15 along z from -200 to 200, to the left of the
        // first straight.
        OffRoad = Solid("Off Road", "OffRoad", new Vector3(-20, 0, 0), new Vector3(10, 1, 400)).GetComponent<Collider>();
        // A thin barrier at x = -5 runs along the first straight from z 0 to 300, on the layer
        // that "hit Track Barriers ..." finds.
        Barrier = Solid("Armco", "Track Barriers", new Vector3(-5, 0.5f, 150), new Vector3(0.2f, 1, 300)).GetComponent<Collider>();
        // A low kerb at x = -3 runs along the same stretch.
        Kerb = Solid("Kerb", "Kerb", new Vector3(-3, 0, 150), new Vector3(1, 0.1f, 300)).GetComponent<Collider>();

        // The HUD, the track, the sparks and the skid marks come before the cars, which read them
        // when they wake.
        GameObject gui = new GameObject("Race GUI");
        // The HUD stays inactive until its textures and skins are set and the track manager
        // exists.
        gui.SetActive(false);
        GI_RaceGUIManager hud = gui.AddComponent<GI_RaceGUIManager>();
        hud.HeaderGraphic = Blank("Header");
        hud.ChequeredFlag = Blank("Chequered Flag");
        hud.CountdownTexture = Blank("Countdown");
        hud.RearViewMirror = Blank("Rear View Mirror");
        hud.SpeedoLOW = Blank("Speedo LOW"); hud.SpeedoMED = Blank("Speedo MED"); hud.SpeedoHIGH = Blank("Speedo HIGH");
        hud.SpeedoNeedleLOW = Blank("Needle LOW"); hud.SpeedoNeedleMED = Blank("Needle MED"); hud.SpeedoNeedleHIGH = Blank("Needle HIGH");
        // The HUD's skins hold the 13 custom text styles it draws with.
        hud.RaceSkin = hud.SeldeliaGamesSkin = new GUISkin();
        // Exactly 13 styles are created, one new GUIStyle each; the skin object is shared by both
        // skin fields.
        hud.RaceSkin.customStyles = new GUIStyle[13];
        for (int i = 0; i < 13; i++)
            hud.RaceSkin.customStyles[i] = new GUIStyle();
        hud.SpeedoGaugesLOW = Blank("Gauges LOW"); hud.SpeedoGaugesMED = Blank("Gauges MED"); hud.SpeedoGaugesHIGH = Blank("Gauges HIGH");

        GameObject track = new GameObject("Track Manager");
        track.SetActive(false);
        GI_RaceTrackManager trackManager = track.AddComponent<GI_RaceTrackManager>();
        trackManager.RaceGUIManager = hud;
        // A race runs three laps.
        trackManager.TotalLaps = 3;
        trackManager.WeatherTransform = new GameObject("Weather").transform;
        // One waypoint sits at each Loop corner, in loop order.
        trackManager.Waypoints = new Transform[Loop.Length];
        for (int i = 0; i < Loop.Length; i++)
        {
            trackManager.Waypoints[i] = new GameObject("Waypoint " + i).transform;
            trackManager.Waypoints[i].position = Loop[i];
        }
        track.SetActive(true);
        gui.SetActive(true);

        GameObject sparks = new GameObject("Crash Particles");
        GameObject sparkEmitter = new GameObject("Sparks");
        sparkEmitter.transform.parent = sparks.transform;
        // The spark emitter is a child of the object that carries the crash particle manager.
        sparkEmitter.AddComponent<ParticleEmitter>();
        sparks.AddComponent<CrashParticleManager>();

        GameObject skids = new GameObject("Skidmarks");
        skids.AddComponent<Skidmarks>();
        GameObject smoke = new GameObject("Smoke");
        smoke.transform.parent = skids.transform;
        // The smoke emitter is a child of the skid marks object, with emission, size and energy
        // each fixed to a single value.
        ParticleEmitter smokeEmitter = smoke.AddComponent<ParticleEmitter>();
        smokeEmitter.minEmission = smokeEmitter.maxEmission = 10;
        smokeEmitter.minSize = smokeEmitter.maxSize = 1;
        smokeEmitter.minEnergy = smokeEmitter.maxEnergy = 2;

        // The two cars start side by side, 10 m up the first straight. PlayerCar picks out the
        // player by focus, not by name.
        BuildCar("Player Car", new Vector3(0, 0, 10));
        BuildCar("Rival Car", new Vector3(4, 0, 10));

        // The cameras come last so the trigger volumes and race cameras exist when the manager is
        // given its lists.
        BuildCameras();
    }

    static GameObject Part(string name, Transform parent, Vector3 localPosition, Vector3 scale, bool withRenderer)
    {
        GameObject part = new GameObject(name);
        // Every part is on the "Car" layer, and a part with a renderer gets one material using the
        // "Car Paint" shader.
        part.layer = LayerMask.NameToLayer("Car");
        part.transform.parent = parent;
        part.transform.localPosition = localPosition;
        part.transform.localScale = scale;
        if (withRenderer)
            part.AddComponent<MeshRenderer>().materials = new Material[] { new Material(Shader.Find("Car Paint")) };
        return part;
    }

    static GameObject[] Models(string name, Transform parent, int count)
    {
        GameObject[] models = new GameObject[count];
        // All models of a set sit at the car's origin, named by set and index, such as "Front 0".
        for (int i = 0; i < count; i++)
            models[i] = Part(name + " " + i, parent, Vector3.zero, Vector3.one, true);
        return models;
    }

    static Transform Wheel(string name, Transform car, Vector3 localPosition)
    {
        // The wheel itself is a pivot with no renderer; the tire under it carries the renderer.
        Transform wheel = Part(name, car, localPosition, Vector3.one, false).transform;
        // The tire is the wheel's first child; its height (0.8) makes a 0.4 wheel radius.
        Part(name + " Tire", wheel, Vector3.zero, new Vector3(0.3f, 0.8f, 0.8f), true);
        return wheel;
    }

    // A car as its prefab holds it: body, wheels, damage models, lights, sounds and a driver.
    public static GameObject BuildCar(string name, Vector3 position)
    {
        GameObject car = new GameObject(name);
        // The car stays inactive until all of its components are filled in, and it is activated at
        // the end.
        car.SetActive(false);
        car.layer = LayerMask.NameToLayer("Car");
        car.transform.position = position;
        Transform t = car.transform;

        car.AddComponent<Rigidbody>().mass = 1200;
        car.AddComponent<GI_RaceDriverController>();
        SoundController sound = car.AddComponent<SoundController>();
        sound.SkidSound = Clip("Skid");
        sound.OffRoadSound = Clip("Off Road");
        sound.MetalScreechSound = Clip("Metal Screech");
        sound.KerbHitSound = Clip("Kerb Hit");
        sound.WarningLightsSound = Clip("Warning Lights");
        sound.BigCrashSound = Clip("Big Crash");
        sound.SmallCrashSound = Clip("Small Crash");

        Car carScript = car.AddComponent<Car>();
        // The wheels sit 1.6 m apart across and 2.6 m apart along the car, at a height of 0.4 m,
        // equal to the wheel radius.
        carScript.frontWheels = new Transform[] { Wheel("Wheel FL", t, new Vector3(-0.8f, 0.4f, 1.3f)), Wheel("Wheel FR", t, new Vector3(0.8f, 0.4f, 1.3f)) };
        carScript.rearWheels = new Transform[] { Wheel("Wheel RL", t, new Vector3(-0.8f, 0.4f, -1.3f)), Wheel("Wheel RR", t, new Vector3(0.8f, 0.4f, -1.3f)) };
        // The curve's keys run from 1000 to 7000 on the horizontal axis and peak at 400 at 3000.
        carScript.EngineTorqueCurve = new AnimationCurve(new Keyframe(1000, 300), new Keyframe(3000, 400), new Keyframe(5000, 350), new Keyframe(7000, 250));
        // Each body panel has three damage models; the head lights have one and the rear lights
        // two.
        carScript.FrontBodyModels = Models("Front", t, 3);
        carScript.RearBodyModels = Models("Rear", t, 3);
        carScript.LeftDoorModels = Models("Left Door", t, 3);
        carScript.RightDoorModels = Models("Right Door", t, 3);
        carScript.FrontLightModels = Models("Head Lights", t, 1);
        carScript.RearLightModels = Models("Rear Lights", t, 2);
        CarHeadLightInfo head = new CarHeadLightInfo();
        head.Type = LightType.Spot;
        // The head light sits at the front edge of the 4.4 m body, and the brake light at the rear
        // edge.
        head.LocalPosition = new Vector3(0, 0.6f, 2.2f);
        carScript.HeadLightList.Add(head);
        CarBrakeLightInfo brake = new CarBrakeLightInfo();
        brake.LocalPosition = new Vector3(0, 0.6f, -2.2f);
        carScript.BrakeLightList.Add(brake);
        car.AddComponent<CrashController>();
        car.AddComponent<AerodynamicResistance>();
        // The wing is a part without a renderer, above and behind the car's centre.
        Part("Wing", t, new Vector3(0, 1.2f, -2), Vector3.one, false).AddComponent<Wing>();

        // The body's collider is a direct child of the car, as the trigger cameras expect.
        Part("Body", t, new Vector3(0, 0.7f, 0), new Vector3(1.8f, 1, 4.4f), false).AddComponent<BoxCollider>();
        car.SetActive(true);
        return car;
    }

    static T Camera<T>(string name, Vector3 position, bool withEffects) where T : GI_RaceCamera_Base
    {
        // The camera object is left inactive here, with its components added.
        GameObject cam = new GameObject(name);
        cam.SetActive(false);
        cam.transform.position = position;
        cam.AddComponent<Camera>();
        if (withEffects)
        {
            cam.AddComponent<BloomAndLensFlares>();
            cam.AddComponent<Tonemapping>();
        }
        return cam.AddComponent<T>();
    }

    static GI_RaceCamera_Trigger TriggerVolume(string name, Vector3 position)
    {
        GameObject volume = new GameObject(name);
        volume.transform.position = position;
        // A 30 × 5 × 20 trigger box; Program's Step sends enter and exit when a car body's centre
        // crosses it.
        volume.transform.localScale = new Vector3(30, 5, 20);
        volume.AddComponent<BoxCollider>().isTrigger = true;
        return volume.AddComponent<GI_RaceCamera_Trigger>();
    }

    static void BuildCameras()
    {
        GI_RaceCamera_SmoothMount raceView = Camera<GI_RaceCamera_SmoothMount>("Main Camera", Vector3.zero, true);
        // The race view shows gauges, race stats and the mirror, and it culls by layer distance.
        raceView.ShowGauges = raceView.ShowRaceStats = raceView.ShowMirror = true;
        raceView.gameObject.AddComponent<MainCam_LayerCullDistance>();

        // Two dolly cameras form the start sequence, one ahead of the grid and one behind it; only
        // the first looks at its target.
        GI_RaceCamera_DollyCam dolly1 = Camera<GI_RaceCamera_DollyCam>("Start Dolly 1", new Vector3(-10, 3, 60), true);
        dolly1.FocusControl = true;
        dolly1.Speed = 20;
        dolly1.LookAtTarget = true;
        dolly1.TargetOffset = new Vector3(0, 2, 8);
        GI_RaceCamera_DollyCam dolly2 = Camera<GI_RaceCamera_DollyCam>("Start Dolly 2", new Vector3(10, 3, -30), true);
        dolly2.FocusControl = true;
        dolly2.Speed = 20;
        dolly2.TargetOffset = new Vector3(0, 2, -8);

        GI_RaceCamera_StaticCam corner = Camera<GI_RaceCamera_StaticCam>("Corner Camera", new Vector3(-8, 6, 290), true);
        GI_RaceCamera_CarOrbit orbit = Camera<GI_RaceCamera_CarOrbit>("Orbit Camera", Vector3.zero, true);
        orbit.OrbitSpeed = 30;
        // The orbit camera carries its own trigger sphere.
        orbit.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        GI_RaceCamera_WowCamera wow = Camera<GI_RaceCamera_WowCamera>("Replay Camera", Vector3.zero, true);

        // The mirror camera holds the camera manager, which hides the player's car while it renders.
        GameObject mirror = new GameObject("Rear View Camera");
        // The mirror object stays inactive so the camera manager wakes with its lists already set.
        mirror.SetActive(false);
        mirror.AddComponent<Camera>();
        mirror.AddComponent<RearViewCam_LayerCullDistance>();
        GI_RaceCameraManager manager = mirror.AddComponent<GI_RaceCameraManager>();
        // In a replay, the replay camera takes the race camera's place.
        bool replay = GI_GameManager.Instance != null && GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.Replay;
        manager.RaceCamera = replay ? (GI_RaceCamera_Base)wow : raceView;
        manager.StartSequenceCameras = new GI_RaceCamera_Base[] { dolly1, dolly2 };
        manager.TriggerCameras = new GI_RaceCamera_Base[] { corner, orbit };
        // The trigger volumes are centred on x = 0 at z = 280 and z = 150, so they span the first
        // straight where the cars drive.
        manager.CameraTriggers = new GI_RaceCamera_Trigger[] { TriggerVolume("Corner Trigger", new Vector3(0, 0, 280)), TriggerVolume("Pit Trigger", new Vector3(0, 0, 150)) };
        mirror.SetActive(true);
    }
}

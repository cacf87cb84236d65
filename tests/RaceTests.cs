/*
 * Each test starts a race through the Game helpers and feeds input, screen size and clicks to
 * Host. It advances time with RunFrames or RunSeconds, then checks the game's state and the
 * records in Host.Drawn, which the helpers at the top filter by text, texture name, kind and
 * position. Put and Drive move cars straight to a distance along the loop, so the lap and place
 * tests skip real driving. A test that needs a fresh start calls Game.Reset and
 * GI_GameManager.Instance.StartRace, or calls Game.StartRace again.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using RT = GI_GameManager_RaceType;

public class RaceTests
{
    static GI_RaceTrackManager T => Game.Track;
    /// <summary>
    /// First throws if no car has that name.
    /// </summary>
    static Car Rival => Object.FindObjectsOfType<Car>().First(c => c.name == "Rival Car");
    static bool Drawn(string text) => Host.Drawn.Any(r => r.Text == text);
    static int Tex(string name) => Host.Drawn.Count(r => r.Texture != null && r.Texture.name == name);
    static WheelCollider[] Wheels(Car c) => c.GetComponentsInChildren<WheelCollider>();
    static int Sounds(string name) => Object.FindObjectsOfType<AudioSource>().Count(s => s.name == name);
    // The standings window's rows (place labels, or place and name with names).
    static string[] Rows(bool names = false) => Host.Drawn.Where(r => r.Kind == "Label" && r.Rect.y > 125 && r.Rect.y < 300 && (r.Rect.x == 1280 || names && r.Rect.x == 1330)).Select(r => r.Text).ToArray();

    /// <summary>
    /// The velocity is cleared so the car is not carried on by its old speed.
    /// </summary>
    static void Put(Car c, float d)
    {
        Scenes.PointOnLoop(d, out Vector3 p, out Vector3 h);
        c.transform.position = p;
        c.transform.rotation = Quaternion.LookRotation(h);
        c.rigidbody.velocity = Vector3.zero;
    }

    // Moves the cars together along the loop to a distance, 300 m a frame.
    static void Drive(float from, float to, params Car[] cars)
    {
        for (float d = from; d < to;)
        {
            d = Mathf.Min(d + 300, to);
            foreach (Car c in cars) Put(c, d);
            Host.RunFrames(1);
        }
    }

    static void Click(string button)
    {
        Rect r = Host.Drawn.First(d => d.Kind == "Button" && d.Text == button).Rect;
        Host.Click(r.x + 5, r.y + 5);
        Host.RunFrames(1);
    }

    [Fact] // Held until GO, then accelerates, shifts up and down, steers less at speed (not with a wheel), brakes, handbrake locks and brakes the rear tires.
    public void DriveACar()
    {
        Game.StartRace(RT.QuickRace);
        Car car = Game.Player;
        Assert.True(car.GetCarMode() == GI_CarMode.Player && Rival.GetCarMode() == GI_CarMode.Game);
        // After 2.5 s of full throttle, still in the countdown, the gear is Neutral and the car
        // has not moved.
        Host.SetAxis("Vertical", 1);
        Host.RunSeconds(2.5f);
        Assert.Equal(GI_RaceDriverController_GearStatus.Neutral, car.GetGearStatus());
        Assert.Equal(0, car.GetCurrentMPH());
        Host.RunSeconds(0.6f);
        Host.SetAxis("Horizontal", 1);
        Host.RunFrames(1);
        float slowAngle = Wheels(car)[0].steerAngle, slowMph = car.GetCurrentMPH();
        Host.SetAxis("Horizontal", 0);
        Assert.True(slowAngle > 28);

        float rpm = 0;
        // rpm keeps the last reading taken in gear 0, so the check after the loop shows the shift
        // came as the rpm crossed autoRPMChangeUp[0]; Time.time < 20 ends the loop if no shift
        // comes.
        while (car.GetCurrentGear() == 0 && Time.time < 20) { rpm = car.GetCurrentRPM(); Host.RunFrames(1); }
        Assert.Equal(1, car.GetCurrentGear());
        Assert.True(rpm <= car.autoRPMChangeUp[0] && car.GetCurrentRPM() > car.autoRPMChangeUp[0]);
        Assert.True(car.GetCurrentMPH() > slowMph + 20);
        Host.SetAxis("Horizontal", 1);
        Host.RunFrames(1);
        // At the higher speed the steer angle lies between minimumTurn and 5 degrees below the
        // slow-speed angle.
        Assert.InRange(Wheels(car)[0].steerAngle, car.minimumTurn, slowAngle - 5);
        Host.SetAxis("Horizontal", 0);

        Host.SetAxis("Vertical", 0);
        Host.RunFrames(2);
        Assert.Equal(0, car.GetCurrentGear());
        Assert.True(car.GetCurrentMPH() > 5);

        float mph = car.GetCurrentMPH();
        Host.SetAxis("Vertical", -1);
        Host.RunFrames(1);
        // One frame of full reverse puts at least brakeTorque on every wheel and takes at least
        // 0.5 mph off.
        Assert.All(Wheels(car), w => Assert.True(w.brakeTorque >= car.brakeTorque));
        Assert.InRange(car.GetCurrentMPH(), 0, mph - 0.5f);

        Host.SetAxis("Vertical", 1);
        Host.SetButton("Jump", true);
        // GetChild(0) of a wheel holder is the model that turns; with the handbrake held, the rear
        // one keeps its angle while the front one turns, and every wheel after the front ones
        // carries handbrakeTorque.
        Transform rear = car.rearWheels[0].GetChild(0), front = car.frontWheels[0].GetChild(0);
        Vector3 rearTurn = rear.localEulerAngles, frontTurn = front.localEulerAngles;
        Host.RunFrames(3);
        Assert.True(rear.localEulerAngles == rearTurn);
        Assert.False(front.localEulerAngles == frontTurn);
        Assert.All(Wheels(car).Skip(car.frontWheels.Length), w => Assert.Equal(car.handbrakeTorque, w.brakeTorque));

        // Coasting in gear from 30 m/s, drag and rolling resistance take about 1 m/s in a second.
        Host.SetButton("Jump", false);
        Host.SetAxis("Vertical", 0);
        car.rigidbody.velocity = car.transform.forward * 30;
        Host.RunSeconds(1);
        Assert.InRange(car.rigidbody.velocity.magnitude, 28, 29.5f);

        // Braked to a stop, full throttle moves the car off again, back and then forward.
        Host.SetAxis("Vertical", -1);
        Host.RunSeconds(5);
        Assert.True(car.GetCurrentMPH() < -1);
        Host.SetAxis("Vertical", 1);
        Host.RunSeconds(3);
        Assert.True(car.GetCurrentMPH() > 1);

        Game.Reset();
        // With a racing wheel among the joysticks, steering is not cut with speed, so the maximum
        // and minimum turn match.
        Host.SetJoystickNames("Pad", "Racing Wheel");
        GI_GameManager.Instance.StartRace(RT.QuickRace);
        Host.RunFrames(1);
        Assert.Equal(Game.Player.maximumTurn, Game.Player.minimumTurn);
    }

    [Fact] // In the air the wheels hang and do not steer; fast off-road the player's car is held back and bounced.
    public void CarInTheAirAndOffRoad()
    {
        Game.StartRace(RT.QuickRace);
        Game.ToGo();
        Car car = Game.Player, rival = Rival;
        // Lifted 5 m, the player's front wheel does not steer and hangs suspensionRange below its
        // collider, while the rival on the ground steers and keeps its wheel at the collider.
        car.transform.position += Vector3.up * 5;
        Host.SetAxis("Horizontal", 1);
        Host.RunFrames(1);
        Assert.Equal(0, Wheels(car)[0].steerAngle);
        Assert.True(Wheels(rival)[0].steerAngle > 0);
        Assert.Equal(Wheels(car)[0].transform.position.y - car.suspensionRange, car.frontWheels[0].position.y, 3);
        Assert.Equal(Wheels(rival)[0].transform.position.y, rival.frontWheels[0].position.y, 3);

        Host.SetAxis("Horizontal", 0);
        car.transform.position -= Vector3.up * 5;
        // Off-road at 50 m/s the player's car is pushed up and falls behind the rival, which stays
        // level, and its Off Road sound plays.
        Host.Ground = Scenes.OffRoad;
        car.rigidbody.velocity = rival.rigidbody.velocity = Vector3.forward * 50;
        Host.RunFrames(2);
        Assert.True(car.rigidbody.velocity.y > 0);
        Assert.Equal(0, rival.rigidbody.velocity.y);
        Assert.True(car.rigidbody.velocity.z < rival.rigidbody.velocity.z - 0.5f);
        Assert.Contains(car.GetComponentsInChildren<AudioSource>(), s => s.clip.name == "Off Road" && s.isPlaying);
        car.rigidbody.velocity = Vector3.forward * 30;
        Host.RunFrames(1);
        float y = car.rigidbody.velocity.y;
        Host.RunFrames(2);
        Assert.True(car.rigidbody.velocity.y <= y);

        // Each frame holds back by its share: three quarter-step frames before the physics step give 3 × 0.005 s × 40000 N / 1200 kg.
        car.transform.position = new Vector3(0, 0, 10);
        car.rigidbody.velocity = rival.rigidbody.velocity = Vector3.forward * 50;
        Host.RunFrames(4, 0.005f);
        Assert.Equal(0.5f, rival.rigidbody.velocity.z - car.rigidbody.velocity.z, 2);

        // A car in the air with no track manager in the scene and no sound controller runs without error.
        Game.Reset();
        // The private MySoundController is cleared by reflection; Game.Logged must return an empty
        // string for the two frames.
        Car loose = Scenes.BuildCar("Loose Car", Vector3.up * 5).GetComponent<Car>();
        typeof(Car).GetField("MySoundController", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(loose, null);
        Assert.Equal("", Game.Logged(() => Host.RunFrames(2)));
    }

    [Fact] // Lap, times, place, standings, countdown with one sound per value, message queue, mirror and speedo sizes.
    public void RaceHud()
    {
        Game.StartRace(RT.QuickRace);
        // The countdown is drawn once, and each countdown value adds one sound source of its own
        // name.
        Assert.Equal(1, Tex("Countdown"));
        Host.RunSeconds(0.5f);
        Assert.Equal(1, Sounds("Race Countdown 3"));
        Host.RunSeconds(0.6f);
        Assert.Equal(1, Sounds("Race Countdown 2"));
        Assert.True(Drawn("LAP 1 / 3") && Drawn("Best Time : 0:00.000") && Drawn("Lap Time : 0:00.000") && Drawn("POS 1 / 2"));
        Assert.Equal(new[] { "1", "Player", "2", "Rival Car" }, Rows(true));
        Assert.Equal(0, Tex("Rear View Mirror"));
        // 0.5 + 0.6 + 3 = 4.1 s in, the countdown is gone and the lap clock reads 1.120 s.
        Host.RunSeconds(3);
        Assert.Equal(0, Tex("Countdown"));
        Assert.True(Drawn("Lap Time : 0:01.120"));

        GI_RaceDriverAbstractController mine = Game.Driver(Game.Player), theirs = Game.Driver(Rival);
        // The player's message shows; the rival's ordinary one is not shown while it lasts, a
        // High-priority one shows at once, and the rival's appears only after 1.1 s more.
        mine.DispatchGUIMessage("mine", 1);
        Host.RunFrames(1);
        Assert.True(Drawn("mine"));
        theirs.DispatchGUIMessage("theirs", 1);
        Host.RunFrames(1);
        Assert.True(Drawn("mine") && !Drawn("theirs"));
        T.RaceGUIManager.EnqueueMessage(new GI_GUIMessageInfo { TheController = theirs, TheMessage = "urgent", TheDuration = 1 }, GI_GUIMessagePriority.High);
        Host.RunFrames(1);
        Assert.True(Drawn("urgent"));
        Host.RunSeconds(1.1f);
        Assert.True(Drawn("theirs"));

        // 1680 wide still picks MED, so 1681 is the first HIGH width; each frame draws one speedo,
        // one needle and three gauges.
        foreach (var (w, size) in new[] { (1024, "LOW"), (1680, "MED"), (1681, "HIGH") })
        {
            Host.SetScreenSize(w, 1050);
            Host.RunFrames(1);
            Assert.True(Tex("Speedo " + size) == 1 && Tex("Needle " + size) == 1 && Tex("Gauges " + size) == 3);
        }

        Game.Reset();
        // With Mirror Quality set to 1 before the start, the mirror is drawn; with the default it
        // was not.
        PlayerPrefs.SetInt("Mirror Quality", 1);
        GI_GameManager.Instance.StartRace(RT.QuickRace);
        Host.RunFrames(1);
        Assert.Equal(1, Tex("Rear View Mirror"));
    }

    [Fact] // Escape pauses; Continue, Reset Car, Retire, Restart and Quit work; the logo opens the maker's site.
    public void PauseMenu()
    {
        Game.StartRace(RT.QuickRace);
        Game.ToGo();
        Car car = Game.Player;
        // The click near the bottom-left corner hits the logo.
        Host.Click(10, 1040);
        Host.RunFrames(1);
        Assert.Equal("http://www.seldeliagames.com/", Host.OpenedUrl);

        GI_RaceCamera_Base cam = GI_RaceCameraManager.Instance.GetActiveCamera();
        // Escape toggles the pause: time stops, the pause text shows and the active camera gets a
        // GrayscaleEffect, and a second Escape undoes all three.
        Host.PressKey(KeyCode.Escape);
        Host.RunFrames(1);
        Assert.True(Time.timeScale == 0 && Drawn("Race Paused") && cam.GetComponent<GrayscaleEffect>());
        Host.PressKey(KeyCode.Escape);
        Host.RunFrames(1);
        Assert.True(Time.timeScale == 1 && !cam.GetComponent<GrayscaleEffect>());
        Host.PressKey(KeyCode.Escape);
        Host.RunFrames(1);
        Click("Continue Racing");
        Assert.Equal(1, Time.timeScale);

        // From 350 m, turned and moving, Reset Car puts the car on Scenes.Loop[1] facing +x at
        // rest, with time running.
        Put(car, 350);
        car.transform.rotation = Quaternion.identity;
        car.rigidbody.velocity = Vector3.one;
        Host.RunFrames(1);
        Host.PressKey(KeyCode.Escape);
        Host.RunFrames(1);
        Click("Reset Car");
        Assert.True(car.transform.position == Scenes.Loop[1] && car.transform.forward == Vector3.right && car.rigidbody.velocity == Vector3.zero);
        Assert.Equal(1, Time.timeScale);

        Host.PressKey(KeyCode.Escape);
        Host.RunFrames(1);
        Click("Retire from Racing");
        Assert.Equal(GI_RaceTrackManager_CompetitorStatus.Retired, Game.Info(car).GetStatus());
        Assert.False(Game.Driver(car).IsActive());

        GI_RaceTrackManager old = T;
        // Restart builds a new track manager with the countdown back at 3 and keeps the race type.
        Click("Restart Racing");
        Assert.True(T != old && T.GetRaceCountdown() == 3 && Time.timeScale == 1);
        Assert.Equal(RT.QuickRace, GI_GameManager.Instance.RaceType);

        Game.StartRace(RT.Qualify);
        Game.ToGo();
        Host.PressKey(KeyCode.Escape);
        Host.RunFrames(1);
        Click("Retire from Qualifying");
        Assert.Equal(GI_RaceTrackManager_CompetitorStatus.Retired, Game.Info(Game.Player).GetStatus());
        Click("Quit game");
        Assert.True(Application.loadedLevelName == Scenes.MainMenu && Time.timeScale == 1);
    }

    [Fact] // Night or fog builds the lights, day and normal removes them, braking lights the brake lights for a second.
    public void CarLights()
    {
        Game.StartRace(RT.QuickRace);
        Car car = Game.Player;
        string[] Lights() => car.GetComponentsInChildren<Light>().Select(l => l.name).ToArray();
        // Read through materials, so this is the renderer's own copy, the same object on every
        // later read.
        Material brake = car.RearLightModels[0].renderer.materials[0];
        Assert.Empty(Lights());
        T.TimeOfDay = GI_RaceTrackManager_TimeOfDay.Night;
        Host.RunFrames(1);
        Assert.Equal(new[] { "Head Light", "Brake Light" }, Lights());
        T.TimeOfDay = GI_RaceTrackManager_TimeOfDay.Day;
        T.Visibility = GI_RaceTrackManager_Visibility.HeavyFog;
        Host.RunFrames(1);
        Assert.Equal(new[] { "Head Light", "Brake Light" }, Lights());
        Assert.Equal(8, brake.GetFloat("_Intensity"));
        T.Visibility = GI_RaceTrackManager_Visibility.Normal;
        Host.RunFrames(1);
        Assert.Empty(Lights());
        Assert.Equal(0, brake.GetFloat("_Intensity"));

        // One frame of braking sets the brake light to 50, which holds at 0.9 s and is back to 0
        // by 1.1 s.
        Host.SetAxis("Vertical", -1);
        Host.RunFrames(1);
        Host.SetAxis("Vertical", 0);
        Assert.Equal(50, brake.GetFloat("_Intensity"));
        Host.RunSeconds(0.9f);
        Assert.Equal(50, brake.GetFloat("_Intensity"));
        Host.RunSeconds(0.2f);
        Assert.Equal(0, brake.GetFloat("_Intensity"));
    }

    [Fact] // Laps: crossing the line starts the next lap once, backing over it does not count, best lap keeps the shortest; finish clamps the HUD.
    public void LapWrapAndBestLap()
    {
        Game.StartRace(RT.QuickRace);
        Game.ToGo();
        Car car = Game.Player;
        var info = Game.Info(car);
        Assert.Equal(2400, T.GetRaceLength());
        Assert.True(info.GetLap() == 1 && float.IsPositiveInfinity(info.GetBestLapTime()));
        Drive(10, 790, car);
        Host.RunSeconds(1);
        float lap1 = info.GetCurrentLapTime();
        // The single frame to 805 crosses the line, so the best lap is lap1 plus that frame's 0.02
        // s and the new lap clock starts near 0.
        Drive(790, 805, car);
        Assert.Equal(2, info.GetLap());
        Assert.Equal(lap1 + 0.02f, info.GetBestLapTime(), 3);
        Assert.Equal(805, info.GetTotalDistance(), 2);
        Assert.InRange(info.GetCurrentLapTime(), 0, 0.001f);
        // Backing to 795 lowers the total distance, and driving over the line again does not
        // advance the lap.
        Put(car, 795);
        Host.RunFrames(1);
        Assert.Equal(795, info.GetTotalDistance(), 2);
        Drive(795, 805, car);
        Assert.Equal(2, info.GetLap());

        Drive(805, 1605, car);
        float lap2 = info.GetBestLapTime();
        Assert.True(info.GetLap() == 3 && lap2 < lap1);
        Host.RunSeconds(1);
        // The third crossing finishes: lap reads 4 but the HUD stays at LAP 3 / 3, and the lap
        // slowed by the extra second leaves lap2 as best.
        Drive(1605, 2405, car);
        Host.RunFrames(1);
        Assert.Equal(lap2, info.GetBestLapTime());
        Assert.True(info.GetLap() == 4 && Drawn("LAP 3 / 3"));
        Assert.Equal(GI_RaceTrackManager_CompetitorStatus.Finished, info.GetStatus());
    }

    [Fact] // Places: by distance, finishers first in finishing order, retired last; finish message by place; ids out of range give nothing.
    public void PlacesWithFinishedAndRetired()
    {
        Game.Reset();
        GI_GameManager.Instance.StartRace(RT.QuickRace);
        Car c = Scenes.BuildCar("Car C", new Vector3(8, 0, 10)).GetComponent<Car>();
        Car d = Scenes.BuildCar("Car D", new Vector3(12, 0, 10)).GetComponent<Car>();
        Host.RunFrames(1);
        Game.ToGo();
        Car player = Game.Player, rival = Rival;
        Put(rival, 300);
        Host.RunFrames(1);
        Assert.True(Game.Info(rival).GetPosition() == 1 && Game.Info(player).GetPosition() == 2);
        var status = GI_RaceTrackManager_CompetitorStatus.Invalid;
        Assert.Equal("Rival Car", T.GetCompetitorNameByPosition(1, ref status));
        Assert.Equal(GI_RaceTrackManager_CompetitorStatus.Racing, status);
        // With four cars the ids run 0 to 3, so 4 and -1 give null, and place 5 gives an empty
        // name with status Invalid.
        Assert.Equal("", T.GetCompetitorNameByPosition(5, ref status));
        Assert.Equal(GI_RaceTrackManager_CompetitorStatus.Invalid, status);
        Assert.Null(T.GetCompetitorInfo(4));
        Assert.Null(T.GetCompetitorInfo(-1));

        // A retired car drops to last place, 4, and its row shows -R- instead of a number.
        T.RetireFromRace(Game.Driver(rival).TrackManagerID);
        Host.RunFrames(1);
        Assert.True(Game.Info(rival).GetPosition() == 4 && Game.Info(player).GetPosition() == 1);
        Assert.Equal("-R-", Rows()[3]);

        // D ends further on than C but crosses later, so final places follow finishing order, and
        // the unfinished player has 0.
        Drive(10, 2405, c);
        Drive(10, 2390, d);
        Drive(2390, 2420, d);
        Assert.True(Game.Info(c).GetFinalPosition() == 1 && Game.Info(d).GetFinalPosition() == 2);
        Assert.True(Game.Info(d).GetTotalDistance() > Game.Info(c).GetTotalDistance());
        Assert.Equal(0, Game.Info(player).GetFinalPosition());
        Drive(10, 2405, player);
        Host.RunFrames(1);
        Assert.Equal(3, Game.Info(player).GetFinalPosition());
        Assert.True(Drawn("Congratulations\n3rd"));
        Assert.Equal(new[] { "1", "2", "3", "-R-" }, Rows());
    }

    [Fact] // Qualifying: places go by best lap; no lap yet is behind; the rows show best times.
    public void QualifyingOrder()
    {
        Game.StartRace(RT.Qualify);
        Game.ToGo();
        Car player = Game.Player, rival = Rival;
        // Only the rival has a best lap, so the player, with none, is behind it.
        Drive(10, 810, rival);
        Assert.True(Game.Info(rival).GetPosition() == 1 && Game.Info(player).GetPosition() == 2);
        Host.RunSeconds(1);
        // The player's first lap, slowed by the extra second, leaves it second; its lap from 800
        // to 1600 is quick enough to lead.
        Drive(10, 1200, player);
        Assert.True(Game.Info(player).GetBestLapTime() > Game.Info(rival).GetBestLapTime());
        Assert.Equal(2, Game.Info(player).GetPosition());
        Assert.Contains(GI_StringUtility.FormatTime(Game.Info(rival).GetBestLapTime()), Rows(true));
        Drive(1200, 1610, player);
        Assert.Equal(1, Game.Info(player).GetPosition());
        Assert.Equal(new[] { "1", GI_StringUtility.FormatTime(Game.Info(player).GetBestLapTime()), "2", GI_StringUtility.FormatTime(Game.Info(rival).GetBestLapTime()) }, Rows(true));
    }

    [Fact] // The standings show five rows round the player, shifted at either end of an eight-car field; last place gets "You placed".
    public void StandingsWindowAtBothEnds()
    {
        Game.Reset();
        GI_GameManager.Instance.StartRace(RT.QuickRace);
        // Six cars at z 20 to 70 and the rival at 90 make eight; before GO the player is last, so
        // the window shows the five rows ending at 8.
        Car[] others = Enumerable.Range(0, 6).Select(i => Scenes.BuildCar("Car " + i, new Vector3(0, 0, 20 + 10 * i)).GetComponent<Car>()).Append(Rival).ToArray();
        Rival.transform.position = new Vector3(0, 0, 90);
        Host.RunFrames(1);
        Assert.Equal(8, T.Competitors.Count);
        Assert.Equal(new[] { "4", "5", "6", "7", "8" }, Rows());
        Game.ToGo();
        // Moved to 200 m the player leads and the window shifts to rows 1 to 5.
        Put(Game.Player, 200);
        Host.RunFrames(1);
        Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Rows());
        Drive(100, 2410, others);
        Drive(200, 2410, Game.Player);
        Host.RunFrames(1);
        Assert.Equal(8, Game.Info(Game.Player).GetFinalPosition());
        Assert.True(Drawn("You placed\n8th"));
    }

    [Fact] // Countdown 3, 2, 1, 0 then -1 with the gear held until GO; -1 from the start in Cinematic and Replay.
    public void CountdownValues()
    {
        Game.StartRace(RT.Race);
        var driver = Game.Driver(Game.Player);
        // The countdown falls by one each second to 0, then holds at -1; the gear is Neutral only
        // while it is above 0.
        foreach (int n in new[] { 3, 2, 1, 0, -1, -1 })
        {
            Assert.Equal(n, T.GetRaceCountdown());
            Assert.Equal(n > 0 ? GI_RaceDriverController_GearStatus.Neutral : GI_RaceDriverController_GearStatus.Engaged, driver.GetGearStatus());
            Host.RunSeconds(1);
        }
        foreach (RT type in new[] { RT.Cinematic, RT.Replay })
        {
            Game.StartRace(type);
            Assert.Equal(-1, T.GetRaceCountdown());
            Assert.Equal(GI_RaceDriverController_GearStatus.Engaged, Game.Driver(Game.Player).GetGearStatus());
        }
    }

    [Fact] // Ordinal suffixes and minutes:seconds.milliseconds.
    public void OrdinalsAndTimes()
    {
        // 11, 12, 13 and 111 take th although they end in 1, 2 or 3, while 101 takes st.
        Assert.Equal("1st 2nd 3rd 4th 11th 12th 13th 21st 22nd 23rd 101st 111th",
            string.Join(" ", new[] { 1, 2, 3, 4, 11, 12, 13, 21, 22, 23, 101, 111 }.Select(GI_StringUtility.FormatPosition)));
        Assert.Equal("1:23.456", GI_StringUtility.FormatTime(83.456f));
        Assert.Equal("0:05.000", GI_StringUtility.FormatTime(5));
        // 59.9996 s rounds up to a whole minute, so the millisecond rounding carries into the
        // minutes.
        Assert.Equal("1:00.000", GI_StringUtility.FormatTime(59.9996f));
        Assert.Equal("10:00.000", GI_StringUtility.FormatTime(600));
    }
}

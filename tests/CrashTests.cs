using System.Linq;
using UnityEngine;
using Xunit;

public class CrashTests
{
    const float K = GI_Math.MPSTOMPH, D = Mathf.Deg2Rad;
    const string Warn = " has sustained some serious damage!";

    static Car Go() { Game.StartRace(GI_GameManager_RaceType.QuickRace); Game.ToGo(); return Game.Player; }
    static Car Rival => Object.FindObjectsOfType<Car>().First(c => c != Game.Player);
    static ParticleEmitter Sparks => CrashParticleManager.Instance.GetComponentInChildren<ParticleEmitter>();
    static bool Playing(Car c, string clip) => c.GetComponentsInChildren<AudioSource>().First(s => s.clip.name == clip).isPlaying;
    static float Health(Car c) => c.SteeringHealth + c.EngineHealth + c.BrakingHealth;

    // A hit deg degrees round from dead ahead (positive to the right) at v m/s.
    static void Hit(Car car, Collider with, float deg, float v, string msg = "OnCollisionEnter")
    {
        Vector3 dir = car.transform.TransformDirection(new Vector3(Mathf.Sin(deg * D), 0, Mathf.Cos(deg * D)));
        Host.SendCollision(car.gameObject, msg, new Collision(with, dir * v, new ContactPoint(car.transform.position + dir * 2, -dir)));
    }

    // A barrier hit from the side at deg that takes the given steering health (Z/2·0.3).
    static void Side(Car car, float deg, float damage) => Hit(car, Scenes.Barrier, deg, damage / .3f * 2 / (K * Mathf.Abs(Mathf.Cos(deg * D))));

    static int Shown(GameObject[] models)
    {
        Assert.Single(models, m => m.activeSelf);
        return System.Array.FindIndex(models, m => m.activeSelf);
    }

    // From rest under throttle: the car stands for the stalled seconds and moves within the next moving seconds.
    static void Stalls(Car car, float stalled, float moving, float throttle = 1)
    {
        Host.SetAxis("Vertical", throttle);
        Host.RunSeconds(stalled);
        Assert.True(car.rigidbody.velocity.magnitude < .01f);
        Host.RunSeconds(moving);
        Assert.True(car.rigidbody.velocity.magnitude > .1f);
        Host.SetAxis("Vertical", 0);
    }

    static void Drive(Car car, Vector3 v, int frames)
    {
        for (int i = 0; i < frames; i++) { car.rigidbody.velocity = v; Host.RunFrames(1); }
    }

    // How many 7-second HUD messages of the car's warning show in the given time.
    static int Warnings(Car car, float seconds)
    {
        string text = Game.Info(car).GetDriverName() + Warn;
        int n = 0;
        for (int i = 0; i < seconds / .02f; i++) { Host.RunFrames(1); if (Host.Drawn.Exists(r => r.Text == text)) n++; }
        return Mathf.RoundToInt(n * .02f / 7.04f);
    }

    [Fact] // A head-on barrier hit over 40 mph wears the engine by Z·0.3, crumples the front twice and both sides
    public void HardHeadOnHitCrumplesTheCar()
    {
        Car car = Go();
        int sparks = Sparks.EmittedCount;
        Hit(car, Scenes.Barrier, 0, 25);
        Assert.Equal(100 - 25 * K * .3f, car.EngineHealth, 3);
        Assert.Equal(100, car.BrakingHealth);
        Assert.True(Playing(car, "Big Crash"));
        Assert.Equal(sparks + 50, Sparks.EmittedCount);
        Assert.Equal(2, Shown(car.FrontBodyModels));
        Assert.Equal(1, Shown(car.LeftDoorModels));
        Assert.Equal(1, Shown(car.RightDoorModels));
        Assert.Equal(0, Shown(car.RearBodyModels));
        Stalls(car, 1.9f, .3f);
    }

    [Fact] // Head-on speed bands: under 10 mph no wear, under 20 the small crash and a one-second stall, 20-40 one front step
    public void HeadOnSpeedBands()
    {
        Car car = Go();
        int sparks = Sparks.EmittedCount;
        Hit(car, Scenes.Barrier, 0, 4);
        Assert.Equal(300, Health(car));
        Assert.True(Playing(car, "Small Crash"));
        Assert.Equal(sparks + 10, Sparks.EmittedCount);
        Stalls(car, .9f, .3f);
        Hit(car, Scenes.Barrier, 0, 6);
        Assert.Equal(100 - 6 * K * .3f, car.EngineHealth, 3);
        Assert.Equal(0, Shown(car.FrontBodyModels));
        Assert.False(Playing(car, "Big Crash"));
        Hit(car, Scenes.Barrier, 0, 12);
        Assert.True(Playing(car, "Big Crash"));
        Assert.Equal(1, Shown(car.FrontBodyModels));
        Assert.Equal(0, Shown(car.LeftDoorModels));
    }

    [Fact] // Angle bands at their edges: 59° front (angled engine and brake wear), 61° and 119° side, 121° rear
    public void AngleBandEdges()
    {
        Car car = Go();
        float z = 25 * K * Mathf.Cos(59 * D), s = 25 * K * Mathf.Cos(61 * D) / 2 * .3f;
        Hit(car, Scenes.Barrier, 59, 25);
        Assert.Equal(100 - z * .3f * Mathf.Cos(59 * D) * .3f, car.EngineHealth, 2);
        Assert.Equal(100 - z * .3f * 59 / 60, car.BrakingHealth, 2);
        Assert.Equal(100, car.SteeringHealth);
        Assert.Equal(1, Shown(car.FrontBodyModels));
        float braking = car.BrakingHealth;
        Hit(car, Scenes.Barrier, -61, 25);
        Assert.Equal(100 - s, car.SteeringHealth, 2);
        Assert.Equal(braking - s / 4, car.BrakingHealth, 2);
        Hit(car, Scenes.Barrier, 119, 25);
        Assert.Equal(100 - 2 * s, car.SteeringHealth, 2);
        Assert.Equal(0, Shown(car.RearBodyModels));
        Hit(car, Scenes.Barrier, 121, 25);
        Assert.Equal(100 - 2 * s, car.SteeringHealth, 2);
        Assert.Equal(1, Shown(car.RearBodyModels));
        Assert.Equal(1, Shown(car.FrontBodyModels));
    }

    [Fact] // Side hits: a barrier screeches and stalls half a second; another car blends X and Z by how far its heading crosses ours
    public void SideHits()
    {
        Car car = Go(), rival = Rival;
        Hit(car, Scenes.Barrier, 90, 30);
        Assert.Equal(300, Health(car));
        Assert.True(Playing(car, "Metal Screech"));
        Stalls(car, .4f, .3f);
        rival.transform.rotation = Quaternion.Euler(0, 60, 0);
        Hit(car, rival.GetComponentInChildren<BoxCollider>(), 70, 20);
        float damage = (20 * K * Mathf.Sin(70 * D) * .5f + 20 * K * Mathf.Cos(70 * D) * .5f) * .3f;
        Assert.Equal(100 - damage, car.SteeringHealth, 2);
        Assert.Equal(100 - damage / 4, car.BrakingHealth, 2);
    }

    [Fact] // A side's total steps its body damage once past its marker by over 30: 31 steps, the next needs over 61
    public void SideDamageMarkerSteps()
    {
        Car car = Go();
        Side(car, -70, 29.9f);
        Assert.Equal(0, Shown(car.LeftDoorModels));
        Side(car, -70, 1.1f);
        Assert.Equal(1, Shown(car.LeftDoorModels));
        Side(car, -70, 29.8f);
        Assert.Equal(1, Shown(car.LeftDoorModels));
        Side(car, -70, .4f);
        Assert.Equal(2, Shown(car.LeftDoorModels));
        Assert.Equal(0, Shown(car.RightDoorModels));
    }

    [Fact] // A kerb only sounds for the focused car; the road, a hit without contacts and a non-player car's entry do nothing
    public void IgnoredCollisions()
    {
        Car car = Go(), rival = Rival;
        int sparks = Sparks.EmittedCount;
        Hit(rival, Scenes.Kerb, 0, 30);
        Assert.False(Playing(rival, "Kerb Hit"));
        Hit(car, Scenes.Kerb, 0, 30);
        Assert.True(Playing(car, "Kerb Hit"));
        Hit(car, Scenes.Road, 0, 30);
        Host.SendCollision(car.gameObject, "OnCollisionEnter", new Collision(Scenes.Barrier, Vector3.forward * 30));
        Hit(rival, Scenes.Barrier, 0, 30);
        Assert.Equal(sparks, Sparks.EmittedCount);
        Assert.Equal(600, Health(car) + Health(rival));
        Assert.Equal(0, Shown(car.FrontBodyModels) + Shown(rival.FrontBodyModels));
    }

    [Fact] // Scraping a side above 10 m/s screeches and wears 0.01·0.3 a step, on any car; slower or head-on scraping does nothing
    public void ScrapingWears()
    {
        Car car = Go(), rival = Rival;
        car.rigidbody.velocity = Vector3.forward * 9;
        Hit(car, Scenes.Barrier, -90, 9, "OnCollisionStay");
        Assert.False(Playing(car, "Metal Screech"));
        car.rigidbody.velocity = rival.rigidbody.velocity = Vector3.forward * 11;
        Hit(car, Scenes.Barrier, -90, 11, "OnCollisionStay");
        Hit(car, Scenes.Barrier, -90, 11, "OnCollisionStay");
        Hit(car, Scenes.Barrier, 0, 11, "OnCollisionStay");
        Hit(rival, Scenes.Barrier, 90, 11, "OnCollisionStay");
        Assert.True(Playing(car, "Metal Screech"));
        Assert.Equal(100 - .006f, car.SteeringHealth, 4);
        Assert.Equal(100 - .006f, car.BrakingHealth, 4);
        Assert.Equal(100, car.EngineHealth);
        Assert.Equal(100 - .003f, rival.SteeringHealth, 4);
    }

    [Fact] // A side hit taking steering below 85 shows the warning on the HUD with the warning lights; health stops at 0
    public void DamageWarnings()
    {
        Car car = Go();
        Side(car, -61, 20);
        Host.RunFrames(1);
        Assert.Contains(Host.Drawn, r => r.Text == "Player" + Warn);
        Assert.True(Playing(car, "Warning Lights"));
        Side(car, 61, 500);
        Assert.Equal(0, car.SteeringHealth);
        Assert.Equal(0, car.BrakingHealth);
        Assert.Equal(1, Shown(car.RightDoorModels));
    }

    [Fact] // Warnings come once per crossing of 75/30 (engine, braking) or 85/65 (steering), one for a hit crossing both; lights only when focused
    public void WarningThresholds()
    {
        Go();
        Car rival = Rival;
        rival.ApplyEngineDamage(80);
        Assert.False(Playing(rival, "Warning Lights"));
        Assert.Equal(1, Warnings(rival, 15));
        rival.ApplyEngineDamage(10);
        rival.ApplyBrakingDamage(24);
        rival.ApplySteeringDamage(15);
        rival.ApplySteeringDamage(20);
        Assert.Equal(1, Warnings(rival, 15));
        rival.ApplyBrakingDamage(2);
        rival.ApplySteeringDamage(.1f);
        rival.ApplyBrakingDamage(44);
        rival.ApplyBrakingDamage(.1f);
        Assert.Equal(3, Warnings(rival, 29));
    }

    [Fact] // Body damage: one model per side at its index, saturating, undone step by step; a rear step stalls two seconds and moves the brake lights
    public void BodyDamageModels()
    {
        Car car = Go();
        car.ApplyRearBodyDamage();
        Stalls(car, 1.9f, .3f, -1);
        Assert.Equal(50, car.RearLightModels[1].renderer.materials[0].GetFloat("_Intensity"));
        Assert.Equal(0, car.RearLightModels[0].renderer.materials[0].GetFloat("_Intensity"));
        for (int i = 0; i < 3; i++) car.ApplyFrontBodyDamage();
        Assert.Equal(2, Shown(car.FrontBodyModels));
        car.UndoFrontBodyDamage();
        Assert.Equal(1, Shown(car.FrontBodyModels));
        car.UndoFrontBodyDamage();
        car.UndoFrontBodyDamage();
        Assert.Equal(0, Shown(car.FrontBodyModels));
        Assert.Equal(1, Shown(car.RearBodyModels));
    }

    [Fact] // Sliding sideways over 15 m/s lays linked skid strips and smoke; a strip ends when the slide stops or the car leaves the ground
    public void SlideLaysSkidMarks()
    {
        Car car = Go();
        Skidmarks skids = Object.FindObjectOfType<Skidmarks>();
        Drive(car, Vector3.right * 20, 7);
        int n = skids.MarkCount;
        Assert.Equal(16, n);
        for (int i = 0; i < n; i++) Assert.Equal(i < 4 ? -1 : i - 4, skids.GetMark(i).lastIndex);
        Assert.True(skids.GetComponentInChildren<ParticleEmitter>().EmittedCount > 16);
        Drive(car, Vector3.zero, 3);
        Drive(car, Vector3.right * 20, 1);
        Assert.Equal(-1, skids.GetMark(n).lastIndex);
        car.transform.position += Vector3.up * 5;
        Drive(car, Vector3.right * 20, 3);
        Assert.Equal(n + 4, skids.MarkCount);
        car.transform.position -= Vector3.up * 5;
        Drive(car, Vector3.right * 20, 1);
        Assert.Equal(-1, skids.GetMark(n + 4).lastIndex);
    }

    [Fact] // Wheel slip marks every wheel; the handbrake at speed marks the rear wheels only
    public void SlipAndHandbrakeLayMarks()
    {
        Car car = Go();
        Skidmarks skids = Object.FindObjectOfType<Skidmarks>();
        Drive(car, Vector3.forward * 20, 1);
        Assert.Equal(4, skids.MarkCount);
        Drive(car, Vector3.forward * 20, 3);
        Assert.Equal(4, skids.MarkCount);
        Host.SetButton("Jump", true);
        Drive(car, Vector3.forward * 20, 1);
        Assert.Equal(6, skids.MarkCount);
        Assert.True(car.transform.InverseTransformPoint(skids.GetMark(4).pos).z < 0);
        Assert.True(car.transform.InverseTransformPoint(skids.GetMark(5).pos).z < 0);
    }
}

using System;
using System.IO;
using UnityEngine;
using Xunit;

// The tests share the engine stand-in's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game's scenes through the example's scene builders, as the program joins them.
/// </summary>
static class Game
{
    // A fresh engine with the game's scenes registered and the persistent managers built.
    public static void Reset()
    {
        Host.Reset();
        Scenes.Register();
        Scenes.BuildManagers();
    }

    // Loads a scene and runs its first frame.
    public static void Load(string scene)
    {
        Reset();
        Host.LoadScene(scene);
        Host.RunFrames(1);
    }

    // Starts a race of the given type on the track, as the menu does, and runs its first frame.
    public static void StartRace(GI_GameManager_RaceType type)
    {
        Reset();
        GI_GameManager.Instance.StartRace(type);
        Host.RunFrames(1);
    }

    public static GI_RaceTrackManager Track => GI_RaceTrackManager.Instance;

    // The player's car: the one the track manager gave focus.
    public static Car Player => Scenes.PlayerCar();

    public static GI_RaceDriverAbstractController Driver(Car car) => car.GetComponent<GI_RaceDriverAbstractController>();

    public static GI_RaceTrackManager_CompetitorInfo Info(Car car) => Track.GetCompetitorInfo(Driver(car).TrackManagerID);

    // Runs past the countdown to just after GO.
    public static void ToGo() => Host.RunSeconds(3.1f);

    // Runs the steps and returns what they wrote to the console (the engine logs errors there).
    public static string Logged(Action run)
    {
        TextWriter was = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { run(); }
        finally { Console.SetOut(was); }
        return log.ToString();
    }
}

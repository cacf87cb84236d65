using System.IO;
using Xunit;

/// <summary>
/// The start as a user runs it: lines on standard input, reports on standard output.
/// </summary>
public class ExampleTests
{
    static string Run(string input, params string[] args) => Game.Logged(() => Program.Run(args, new StringReader(input)));

    // Each command reaches the game; bad lines are reported with their number and skipped. The
    // saved mirror setting and the wheel take effect in the race that starts after them.
    [Fact]
    public void LinesDriveTheGameAndBadOnesAreSkipped()
    {
        string output = Run(string.Join("\n",
            "pref Mirror Quality 2", "joystick Racing Wheel", "screen 1024 768", "start QuickRace", "3 0 0",
            "screen 1920 1080", "4 0.5 0", "6 0.06 0", "hit Track Barriers 28 90 left 2", "hit Track Barriers 56 0", "1 0.06 1",
            "track Night HeavyFog Wet", "key Escape", "1 0 0", "click Quit game",
            "jump 3", "2 full 0", "hit Nowhere 10 0", "click Fly",
            "screen wide 768", "pref Mirror Quality high", "joystick", "hit Track Barriers 28 90 left 0"), "MainMenu");
        Assert.Contains("pictures: Countdown, Rear View Mirror, Speedo LOW", output);
        Assert.Contains("pictures: Rear View Mirror, Speedo HIGH", output);
        // The wheel keeps the full turn at speed (132° without it).
        Assert.Contains("heading 175°", output);
        // The held scrape wears the steering and brakes; the side hit alone leaves them whole.
        Assert.Contains("steering 99.9, engine 100, braking 99.9", output);
        Assert.Contains("countdown 1", output);
        Assert.Contains("Race Countdown 3", output);
        Assert.Contains("camera: Orbit Camera", output);
        Assert.Contains("engine 83.2", output);
        Assert.Contains("messages: Player has taken some damage!", output);
        Assert.Contains("HUD: Race Paused | Continue Racing", output);
        Assert.Matches(@"s MainMenu\s*$", output);
        Assert.Contains("line 16: unknown command \"jump\"; skipped: jump 3", output);
        Assert.Contains("line 17: expected <seconds> <throttle> <steering> [handbrake]; skipped: 2 full 0", output);
        Assert.Contains("line 18: no layer named \"Nowhere\"", output);
        Assert.Contains("line 19: no button \"Fly\" on screen", output);
        Assert.Contains("line 20: expected screen <width> <height>", output);
        Assert.Contains("line 21: expected pref <name> <integer>", output);
        Assert.Contains("line 22: expected joystick <name>", output);
        Assert.Contains("line 23: expected hit <layer> <mph> <degrees> [left|right] [seconds]", output);
    }

    // With no input the controller warning leads to the menu, and the host drives a quick race to
    // the finish, which saves the replay.
    [Fact]
    public void NoInputRunsTheDefaultRaceToTheFinish()
    {
        string output = Run("");
        Assert.Contains("t=10.00s MainMenu", output);
        Assert.Contains("Congratulations 1st", output);
        Assert.Contains("files written: data" + Path.DirectorySeparatorChar + "Replays" + Path.DirectorySeparatorChar + "replaytmp.rdat", output);
    }
}

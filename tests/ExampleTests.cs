using System;
using System.IO;
using Xunit;

/// <summary>
/// The start as a user runs it: lines on standard input, reports on standard output.
/// </summary>
public class ExampleTests
{
    static string Run(string input, params string[] args)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { Program.Run(args, new StringReader(input)); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    // Each command reaches the game; bad lines are reported with their number and skipped.
    [Fact]
    public void LinesDriveTheGameAndBadOnesAreSkipped()
    {
        string output = Run(string.Join("\n",
            "start QuickRace", "3 0 0", "12 1 0", "hit Track Barriers 56 0", "1 0 0",
            "track Night HeavyFog Wet", "key Escape", "1 0 0", "click Quit game",
            "jump 3", "2 full 0", "hit Nowhere 10 0", "click Fly"), "MainMenu");
        Assert.Contains("countdown 1", output);
        Assert.Contains("Race Countdown 3", output);
        Assert.Contains("camera: Orbit Camera", output);
        Assert.Contains("engine 83.2", output);
        Assert.Contains("messages: Player has taken some damage!", output);
        Assert.Contains("HUD: Race Paused | Continue Racing", output);
        Assert.Matches(@"s MainMenu\s*$", output);
        Assert.Contains("line 10: unknown command \"jump\"; skipped: jump 3", output);
        Assert.Contains("line 11: expected <seconds> <throttle> <steering> [handbrake]; skipped: 2 full 0", output);
        Assert.Contains("line 12: no layer named \"Nowhere\"", output);
        Assert.Contains("line 13: no button \"Fly\" on screen", output);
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

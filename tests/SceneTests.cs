/*
 * Scene and audio tests load scenes through Game and Host, advance frames or seconds, and check
 * the game manager's race flags, the audio manager's tracks and sources, and what the GUI draws.
 * Music is the audio manager's own AudioSource. Src finds a car's child source by clip name, and
 * OneShot finds a spawned one-shot by object name, returning null once it is removed. Cinematic
 * bundles the checks shared by the cinematic scenes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SceneTests
{
    static GI_GameManager GM => GI_GameManager.Instance;
    static GI_AudioManager Audio => GI_AudioManager.Instance;
    static AudioSource Music => Audio.GetComponent<AudioSource>();
    static AudioSource Src(Car car, string clip) => car.GetComponentsInChildren<AudioSource>().First(s => s.clip.name == clip);
    static AudioSource OneShot(string name) => Object.FindObjectsOfType<AudioSource>().FirstOrDefault(s => s.name == name);
    /// <summary>
    /// The alpha of the warning's fade overlay. The tests expect about 0.5 midway through a fade
    /// and 0 while the warning is held fully shown.
    /// </summary>
    static float Alpha() => Object.FindObjectOfType<GI_SceneManager_ControllerWarning>().FadeOutMaterial.GetColor("_Color").a;
    /// <summary>
    /// Single throws unless exactly one drawn rect has a texture.
    /// </summary>
    static Rect Background() => Host.Drawn.Single(r => r.Texture != null).Rect;

    static void Cinematic(string song, float scene)
    {
        Assert.Equal(GI_GameManager_RaceType.Cinematic, GM.RaceType);
        Assert.False(GM.RenderRaceGUI);
        Assert.True(GM.PlayStartSequence);
        Assert.DoesNotContain(Host.Drawn, r => r.Text != null && r.Text.StartsWith("POS"));
        // In a cinematic, Music is at full volume, Scene is at the given level and Track1 is
        // muted.
        Assert.Equal(1f, Audio.GetTrackVolume(GI_AudioTrack.Music));
        Assert.Equal(scene, Audio.GetTrackVolume(GI_AudioTrack.Scene));
        Assert.Equal(0f, Audio.GetTrackVolume(GI_AudioTrack.Track1));
        Assert.Equal(song, Music.clip.name);
        Assert.True(Music.loop && Music.isPlaying);
    }

    // Fade in, hold until a key (or 5 s), fade out, then the main menu.
    [Fact]
    public void ControllerWarningFadesHoldsAndOpensMainMenu()
    {
        Game.Load(Scenes.ControllerWarning);
        // Fading in takes about 2 seconds: about 0.5 at 1 s and 0 by 3 s.
        Host.RunSeconds(1);
        Assert.InRange(Alpha(), 0.4f, 0.6f);
        Host.RunSeconds(2);
        Assert.Equal(0f, Alpha());
        // A key press starts the fade out, and the main menu loads about 2 seconds later.
        Host.PressKey(KeyCode.Space);
        Host.RunSeconds(1);
        Assert.InRange(Alpha(), 0.4f, 0.6f);
        Assert.Equal(Scenes.ControllerWarning, Application.loadedLevelName);
        Host.RunSeconds(1.1f);
        Assert.Equal(Scenes.MainMenu, Application.loadedLevelName);

        Game.Load(Scenes.ControllerWarning);
        // With no key pressed, the hold lasts about 5 seconds: the alpha is still 0 at 6.8 s and
        // the menu has loaded by 9.1 s.
        Host.RunSeconds(6.8f);
        Assert.Equal(0f, Alpha());
        Host.RunSeconds(2.3f);
        Assert.Equal(Scenes.MainMenu, Application.loadedLevelName);
    }

    // The menu shows the cursor and fits its background to the width.
    [Fact]
    public void MainMenuShowsCursorAndFitsBackground()
    {
        Game.Load(Scenes.MainMenu);
        Host.SetScreenSize(1920, 1080);
        Screen.showCursor = false;
        Host.RunFrames(1);
        Assert.True(Screen.showCursor);
        // Fit to width on 1920x1080 scales the background to 1920x1280 and centres it, so (1080 -
        // 1280) / 2 = -100 is cut from the top and the bottom. Stretch fills the screen exactly.
        Assert.Equal(new Rect(0, -100, 1920, 1280), Background());
        Object.FindObjectOfType<GI_QuickRaceGUIManager>().FitMode = GI_GUIResultsFitMode.Stretch;
        Host.RunFrames(1);
        Assert.Equal(new Rect(0, 0, 1920, 1080), Background());
    }

    // Cinematic setup, looping music fading in over 3 s to the Music volume.
    [Fact]
    public void DefaultSceneIsCinematicWithMusicFadingIn()
    {
        Game.Load(Scenes.Default);
        Cinematic("Game Music 1", 1f);
        // Music starts near 0, is about 0.5 at 1.5 s and reaches the Music volume of 1 after the 3
        // s fade.
        Assert.InRange(Music.volume, 0f, 0.05f);
        Host.RunSeconds(1.5f);
        Assert.InRange(Music.volume, 0.45f, 0.55f);
        Host.RunSeconds(1.6f);
        Assert.Equal(1f, Music.volume);
    }

    // Same cinematic setup, its own song, only Music audible.
    [Fact]
    public void ClosingCreditsPlayTheSongWithOnlyMusicAudible()
    {
        Game.Load(Scenes.ClosingCredits);
        Cinematic("GI Racing Song", 0f);
    }

    // Countdown on Scene, car sounds on Track1, at their volumes.
    [Fact]
    public void RaceSoundsPlayOnTheirTracks()
    {
        Game.Reset();
        // Scene is set to 0.5 and Track1 to 0.8 before the race, so each sound's expected volume
        // shows which track scales it.
        Audio.SetTrackVolume(GI_AudioTrack.Scene, 0.5f);
        Audio.SetTrackVolume(GI_AudioTrack.Track1, 0.8f);
        GM.StartRace(GI_GameManager_RaceType.QuickRace);
        Host.RunFrames(1);
        // The countdown plays Race Countdown 3 down to 0, one a second, each at the Scene volume.
        for (int n = 3; n >= 0; n--)
        {
            Assert.Equal(0.5f, OneShot("Race Countdown " + n).volume);
            Host.RunSeconds(1);
        }
        Car player = Game.Player;
        Car rival = Object.FindObjectsOfType<Car>().First(c => c != player);

        // Sliding sideways at 10 plays Skid at the Track1 volume.
        player.rigidbody.velocity = player.transform.right * 10;
        Host.RunFrames(1);
        Assert.True(Src(player, "Skid").isPlaying);
        Assert.Equal(0.8f, Src(player, "Skid").volume);

        player.rigidbody.velocity = player.transform.forward * 20;
        Host.Ground = Scenes.OffRoad;
        Host.RunFrames(1);
        Assert.True(Src(player, "Off Road").isPlaying);
        // On off-road ground at 20, the sound plays at 0.65 times Track1, that is 0.52.
        Assert.Equal(0.65f * 0.8f, Src(player, "Off Road").volume, 4);
        Host.Ground = Scenes.Road;

        Vector3 side = player.transform.right;
        Host.SendCollision(player.gameObject, "OnCollisionEnter", new Collision(Scenes.Barrier, side * 10, new ContactPoint(player.transform.position + side, side)));
        Assert.True(Src(player, "Metal Screech").isPlaying);
        // A side hit at 10 sets the screech volume to (10 * MPSTOMPH / 200 * 0.33 + 0.1) * 0.8,
        // and the screech has stopped within 0.5 s.
        Assert.Equal((10 * GI_Math.MPSTOMPH / 200 * 0.33f + 0.1f) * 0.8f, Src(player, "Metal Screech").volume, 4);
        Host.RunSeconds(0.5f);
        Assert.False(Src(player, "Metal Screech").isPlaying);

        Vector3 fwd = player.transform.forward, front = player.transform.position + fwd * 2;
        // A head-on hit at 5 plays Small Crash without warning lights. At 40 it plays Big Crash
        // and turns the warning lights on, both volumes being speed * MPSTOMPH / 100 * 0.8.
        Host.SendCollision(player.gameObject, "OnCollisionEnter", new Collision(Scenes.Barrier, fwd * 5, new ContactPoint(front, -fwd)));
        Assert.True(Src(player, "Small Crash").isPlaying);
        Assert.Equal(5 * GI_Math.MPSTOMPH / 100 * 0.8f, Src(player, "Small Crash").volume, 4);
        Assert.False(Src(player, "Warning Lights").isPlaying);
        Host.SendCollision(player.gameObject, "OnCollisionEnter", new Collision(Scenes.Barrier, fwd * 40, new ContactPoint(front, -fwd)));
        Assert.True(Src(player, "Big Crash").isPlaying);
        Assert.Equal(40 * GI_Math.MPSTOMPH / 100 * 0.8f, Src(player, "Big Crash").volume, 4);
        Assert.True(Src(player, "Warning Lights").isPlaying);
        // Engine damage of 30 on the rival does not start its warning lights.
        rival.ApplyEngineDamage(30);
        Assert.False(Src(rival, "Warning Lights").isPlaying);

        // A kerb hit on the rival plays nothing, while the same hit on the player plays Kerb Hit
        // at the Track1 volume.
        Host.SendCollision(rival.gameObject, "OnCollisionEnter", new Collision(Scenes.Kerb, fwd * 5, new ContactPoint(front, Vector3.up)));
        Assert.False(Src(rival, "Kerb Hit").isPlaying);
        Host.SendCollision(player.gameObject, "OnCollisionEnter", new Collision(Scenes.Kerb, fwd * 5, new ContactPoint(front, Vector3.up)));
        Assert.True(Src(player, "Kerb Hit").isPlaying);
        Assert.Equal(0.8f, Src(player, "Kerb Hit").volume);
    }

    // StartRace from the main menu loads the track with the HUD; Quit game returns to the menu.
    [Fact]
    public void StartRaceFromMenuAndQuitFromPauseMenu()
    {
        // Loading Default first creates the managers, which then carry over into the main menu.
        Game.Load(Scenes.Default);
        Host.LoadScene(Scenes.MainMenu);
        Host.RunFrames(1);
        GM.StartRace(GI_GameManager_RaceType.QuickRace);
        Host.RunFrames(1);
        Assert.Equal(Scenes.Track, Application.loadedLevelName);
        Assert.Equal(GI_GameManager_RaceType.QuickRace, GM.RaceType);
        Assert.True(GM.RenderRaceGUI);
        // A QuickRace shows the race HUD, including "POS 1 / 2", and skips the start sequence.
        Assert.False(GM.PlayStartSequence);
        Assert.Contains(Host.Drawn, r => r.Text == "POS 1 / 2");
        Host.PressKey(KeyCode.Escape);
        Host.RunFrames(1);
        Rect quit = Host.Drawn.Single(r => r.Text == "Quit game").Rect;
        // Clicking 5 pixels inside the Quit game rect of the pause menu opened by Escape returns
        // to the main menu.
        Host.Click(quit.x + 5, quit.y + 5);
        Host.RunFrames(1);
        Assert.Equal(Scenes.MainMenu, Application.loadedLevelName);
    }

    // Rules: track volume applies at once to music and one-shots; fade to the Music volume; unknown names play nothing.
    [Fact]
    public void AudioRules()
    {
        Game.Load(Scenes.Default);
        Audio.PlayMusic("GI Racing Song", 2, false);
        Assert.Equal("GI Racing Song", Music.clip.name);
        Assert.False(Music.loop);
        Host.RunSeconds(1);
        // Lowering the volume to 0.5 halfway through a 2-second fade puts the music at about 0.25,
        // halfway to the new target. The fade then ends at 0.5.
        Audio.SetTrackVolume(GI_AudioTrack.Music, 0.5f);
        Assert.InRange(Music.volume, 0.22f, 0.28f);
        Host.RunSeconds(1.1f);
        Assert.Equal(0.5f, Music.volume);
        // Once the fade is over, a new Music volume applies at once.
        Audio.SetTrackVolume(GI_AudioTrack.Music, 0.2f);
        Assert.Equal(0.2f, Music.volume);

        Audio.Play("Race Countdown 1", new Vector3(1, 2, 3), 0.8f, GI_AudioTrack.Scene);
        AudioSource shot = OneShot("Race Countdown 1");
        Assert.Equal(new Vector3(1, 2, 3), shot.transform.position);
        Assert.Equal(0.8f, shot.volume);
        // The one-shot at 0.8 on Scene drops to 0.4 when Scene is set to 0.5. The Track1 change
        // leaves it alone, and the one-shot is gone 1.1 s later.
        Audio.SetTrackVolume(GI_AudioTrack.Scene, 0.5f);
        Audio.SetTrackVolume(GI_AudioTrack.Track1, 0.1f);
        Assert.Equal(0.4f, shot.volume);
        Host.RunSeconds(1.1f);
        Assert.Null(OneShot("Race Countdown 1"));

        int sources = Object.FindObjectsOfType<AudioSource>().Length;
        // Unknown names create no source and leave the current music and its volume unchanged.
        Audio.PlayMusic("No Such Song", 1, true);
        Audio.Play("No Such Sound", Vector3.zero, 1, GI_AudioTrack.Scene);
        Assert.Equal(sources, Object.FindObjectsOfType<AudioSource>().Length);
        Assert.Equal("GI Racing Song", Music.clip.name);
        Assert.Equal(0.2f, Music.volume);
    }

    // Rule: the managers survive a scene load; the copies the next scene brings remove themselves.
    [Fact]
    public void ManagersSurviveSceneLoad()
    {
        Game.Load(Scenes.MainMenu);
        GI_GameManager game = GM;
        GI_AudioManager audio = Audio;
        // After the scene load, the same manager instances remain and only one of each exists,
        // while Default's own song starts.
        Host.LoadScene(Scenes.Default);
        Host.RunFrames(1);
        Assert.Same(game, GM);
        Assert.Same(audio, Audio);
        Assert.Single(Object.FindObjectsOfType<GI_GameManager>());
        Assert.Single(Object.FindObjectsOfType<GI_AudioManager>());
        Assert.Equal("Game Music 1", Music.clip.name);
    }

    // Rule: a kerb hit while the kerb sound plays starts no second one.
    [Fact]
    public void KerbHitWhilePlayingStartsNoSecondSound()
    {
        Game.StartRace(GI_GameManager_RaceType.QuickRace);
        Car player = Game.Player;
        AudioSource kerb = Src(player, "Kerb Hit");
        Collision hit = new Collision(Scenes.Kerb, Vector3.zero, new ContactPoint(player.transform.position, Vector3.up));
        // A second hit 0.3 s into the kerb sound is ignored, so the sound has ended by 0.6 s. Only
        // a hit after that starts it again.
        Host.SendCollision(player.gameObject, "OnCollisionEnter", hit);
        Host.RunSeconds(0.3f);
        Host.SendCollision(player.gameObject, "OnCollisionEnter", hit);
        Host.RunSeconds(0.3f);
        Assert.False(kerb.isPlaying);
        Host.SendCollision(player.gameObject, "OnCollisionEnter", hit);
        Assert.True(kerb.isPlaying);
    }
}

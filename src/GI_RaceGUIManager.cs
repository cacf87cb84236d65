/*
 * Draws the race heads-up display with Unity's immediate-mode GUI on every OnGUI pass. It shows
 * lap, time and position labels, a window of up to five standings rows, the start countdown, a
 * finish banner, the rear-view mirror, queued on-screen messages and a speedometer with damage
 * lights. Its data comes from the track manager's competitor info for the actor passed to SetActor
 * and from that actor's Car component, so nothing is drawn until SetActor has run. Most of the
 * layout is authored for a 1680x1050 canvas and scaled through GUI.matrix, while the speedometer
 * is drawn afterwards in raw pixels. While the race is paused, the same pass draws a pause menu
 * instead, and its buttons call back into the track and game managers.
 */
using UnityEngine;
using System.Collections.Generic;

public class GI_RaceGUIManager : MonoBehaviour
{
    /// <summary>
    /// Fetched from the singleton in Awake; OnGUI draws nothing while this is missing.
    /// </summary>
    private GI_RaceTrackManager TrackManager = null;
    private GI_GameManager GameManager = null;
    /// <summary>
    /// The driver whose lap, position and speed are shown. It also decides which incoming messages
    /// bypass the queue in EnqueueMessage.
    /// </summary>
    private GI_RaceDriverAbstractController Actor = null;
    /// <summary>
    /// Taken from the actor in SetActor and read only for the engine, brake and steering health
    /// lights.
    /// </summary>
    private Car TheCar = null;
    /// <summary>
    /// Smoothed speed carried between calls; only the medium-resolution needle uses it, and the
    /// other two read the live speed directly.
    /// </summary>
    private float Speed;

    /// <summary>
    /// Its customStyles are addressed by index all through OnGUI, so every index used (0 to 12)
    /// must exist in the skin and keep its role: 0/1 and 2/3 are main/shadow text pairs, and 4, 5,
    /// 9 and 11 colour the standings rows.
    /// </summary>
    public GUISkin RaceSkin = null;
    /// <summary>
    /// Used only for the corner button, which is drawn with empty content, so its whole look comes
    /// from this skin.
    /// </summary>
    public GUISkin SeldeliaGamesSkin = null;
    public Texture2D HeaderGraphic = null;

    public Texture2D ChequeredFlag = null;
    /// <summary>
    /// The LOW, MED and HIGH sets are chosen by screen width at the end of OnGUI; the needle
    /// textures are drawn over the full dial rect and rotated about the dial pivot.
    /// </summary>
    public Texture2D SpeedoLOW = null;
    public Texture2D SpeedoMED = null;
    public Texture2D SpeedoHIGH = null;
    public Texture2D SpeedoNeedleLOW = null;
    public Texture2D SpeedoNeedleMED = null;
    public Texture2D SpeedoNeedleHIGH = null;
    /// <summary>
    /// Light atlases sampled through the *_TexRect UV rects below, one atlas per resolution.
    /// </summary>
    public Texture2D SpeedoGaugesLOW = null;
    public Texture2D SpeedoGaugesMED = null;
    public Texture2D SpeedoGaugesHIGH = null;
    public Texture2D RearViewMirror = null;

    /// <summary>
    /// A 2x2 atlas whose quarters are picked by Countdown_TexRectArray; leaving it null switches
    /// the countdown display and its sounds off.
    /// </summary>
    public Texture2D CountdownTexture = null;
    /// <summary>
    /// Last countdown value whose sound was played. It starts at -1 so the first visible value (3)
    /// triggers its sound.
    /// </summary>
    private int CurrentCountdown = -1;
    /// <summary>
    /// Copied from the game manager in Awake; when false, OnGUI returns before drawing anything.
    /// </summary>
    private bool RenderGUI = true;

    private bool RacePaused = false;
    private bool ShowGauges = false;
    private bool ShowRaceStats = false;
    private bool ShowMirror = false;

    /// <summary>
    /// Read from player preferences in Awake; the mirror texture is drawn only when this is not
    /// OFF.
    /// </summary>
    private GI_MirrorQuality MirrorQuality = GI_MirrorQuality.OFF;

    /// <summary>
    /// Messages waiting their turn. One is taken when no message is current, and TheDuration gives
    /// how long each one stays up.
    /// </summary>
    private Queue<GI_GUIMessageInfo> Messages = new Queue<GI_GUIMessageInfo>();
    private GI_GUIMessageInfo CurrentMessage = null;

    /// <summary>
    /// Seconds since the current message became current. The exact value 0 is the signal for OnGUI
    /// to measure the message size.
    /// </summary>
    private float MessageTimer = 0.0f;
    /// <summary>
    /// Pixel size of the current message text as measured by style 4, used to centre its label
    /// horizontally.
    /// </summary>
    private Vector3 MessageSize = Vector2.zero;

    /// <summary>
    /// Indexed directly by the countdown value 0 to 3. Each UV rect is half the texture wide and
    /// high, so it selects one quarter of the atlas.
    /// </summary>
    private Rect[] Countdown_TexRectArray = new Rect[]
    {
        new Rect(0.5f, 0.0f, 0.5f, 0.5f),   //GO!
        new Rect(0.0f, 0.0f, 0.5f, 0.5f),   //1
        new Rect(0.5f, 0.5f, 0.5f, 0.5f),   //3
        new Rect(0.0f, 0.5f, 0.5f, 0.5f)    //2
    };

    #region SCREEN RECTS
    /*** LOW RESOLUTION ***/
    //gauge lights
    private Rect EngineLight_ScreenRect_LOW = new Rect(50, 95, 28, 28);
    /// <summary>
    /// The light rects are in pixels relative to the speedometer group, because they are drawn
    /// between BeginGroup and EndGroup in the matching DisplaySpeedo method.
    /// </summary>
    private Rect BrakingLight_ScreenRect_LOW = new Rect(81, 112, 28, 28);
    private Rect SteeringLight_ScreenRect_LOW = new Rect(108, 95, 28, 28);

    /*** MEDIUM RESOLUTION ***/
    //gauge lights
    private Rect EngineLight_ScreenRect_MED = new Rect(74, 135, 34, 34);
    private Rect BrakingLight_ScreenRect_MED = new Rect(110, 155, 34, 34);
    private Rect SteeringLight_ScreenRect_MED = new Rect(146, 135, 34, 34);

    /*** HIGH RESOLUTION ***/
    //gauge lights
    private Rect EngineLight_ScreenRect_HIGH = new Rect(76, 145, 42, 42);
    private Rect BrakingLight_ScreenRect_HIGH = new Rect(124, 170, 42, 42);
    private Rect SteeringLight_ScreenRect_HIGH = new Rect(167, 145, 42, 42);

    /*** SHARED RECTS ***/
    //uv rects for gauge lights
    private Rect EngineLight_TexRect_RED = new Rect(0.0f, 0.0f, 0.3f, 0.3f);
    /// <summary>
    /// The UV column (0, 0.35 or 0.7) picks the engine, brake or steering light, and the row (0,
    /// 0.363 or 0.67) picks its colour. Each cell is 0.3 of the atlas wide and high.
    /// </summary>
    private Rect EngineLight_TexRect_AMBER = new Rect(0.0f, 0.67f, 0.3f, 0.3f);
    private Rect EngineLight_TexRect_GREEN = new Rect(0.0f, 0.363f, 0.3f, 0.3f);

    private Rect BrakingLight_TexRect_RED = new Rect(0.35f, 0.0f, 0.3f, 0.3f);
    private Rect BrakingLight_TexRect_AMBER = new Rect(0.35f, 0.67f, 0.3f, 0.3f);
    private Rect BrakingLight_TexRect_GREEN = new Rect(0.35f, 0.363f, 0.3f, 0.3f);
    
    private Rect SteeringLight_TexRect_RED = new Rect(0.7f, 0.0f, 0.3f, 0.3f);
    private Rect SteeringLight_TexRect_AMBER = new Rect(0.7f, 0.67f, 0.3f, 0.3f);
    private Rect SteeringLight_TexRect_GREEN = new Rect(0.7f, 0.363f, 0.3f, 0.3f);

    /*** ALL RESOLUTIONS ***/
    //gui rects
    private Rect FinishPosition_ScreenRect = new Rect(586, 497, 512, 256);
    /// <summary>
    /// Both rects are on the 1680x1050 canvas and centred on its middle column: 584 + 512/2 = 840.
    /// </summary>
    private Rect ChequeredFlag_ScreenRect = new Rect(584, 269, 512, 256);

    /// <summary>
    /// Child rects are relative to the group. Each shadow rect sits 2 to 4 pixels down and right of
    /// its label, so the shadow shows behind the text.
    /// </summary>
    private Rect Group1_ScreenRect = new Rect(10, 10, 600, 220);
    private Rect CurrentLapShadow_ScreenRect = new Rect(4, 4, 600, 40);
    private Rect CurrentLap_ScreenRect = new Rect(0, 0, 600, 40);
    private Rect BestTimeShadow_ScreenRect = new Rect(2, 92, 600, 40);
    private Rect BestTime_ScreenRect = new Rect(0, 90, 600, 40);
    private Rect LapTimeShadow_ScreenRect = new Rect(2, 152, 600, 40);
    private Rect LapTime_ScreenRect = new Rect(0, 150, 600, 40);

    /// <summary>
    /// The group spans x 1070 to 1670 on the 1680-wide canvas, so its right-aligned text ends near
    /// the right edge.
    /// </summary>
    private Rect Group2_ScreenRect = new Rect(1070, 10, 600, 200);
    private Rect PositionShadow_ScreenRect = new Rect(4, 4, 600, 40);
    private Rect Position_ScreenRect = new Rect(0, 0, 600, 40);

    private Rect ReplayShadow_ScreenRect = new Rect(13, 13, 100, 100);
    private Rect Replay_ScreenRect = new Rect(10, 10, 100, 100);

    private Rect PressC_ScreenRect = new Rect(20, 130, 320, 20);

    private Rect ReplayFile_ScreenRect = new Rect(220, 940, 1000, 30);
    private Rect ReplaySave_ScreenRect = new Rect(1100, 940, 150, 30);
    private Rect SavingReplay_ScreenRect = new Rect(620, 440, 1000, 30);

    /// <summary>
    /// Centred on the canvas: 540 + 600/2 = 840.
    /// </summary>
    private Rect RearViewMirror_ScreenRect = new Rect(540, 10, 600, 214);
    /// <summary>
    /// Holds the standings rows at 30 units each; five rows fit in its 175 height.
    /// </summary>
    private Rect Group3_ScreenRect = new Rect(1270, 125, 350, 175);
    #endregion

    #region UNITY_METHODS
    /// <summary>
    /// Resets message and pause state and loads per-player settings; the actor is supplied later
    /// through SetActor.
    /// </summary>
    void Awake()
    {
        TrackManager = GI_RaceTrackManager.Instance;
        GameManager = GI_GameManager.Instance;

        CurrentMessage = null;
        MessageTimer = 0.0f;
        MessageSize = Vector2.zero;
        Messages.Clear();

        RacePaused = false;

        // A missing key reads as 0, which is cast straight to the enum.
        MirrorQuality = (GI_MirrorQuality)PlayerPrefs.GetInt("Mirror Quality", 0);
        if (GameManager != null)
        {
            RenderGUI = GameManager.RenderRaceGUI;
        }
    }

    /// <summary>
    /// Messages with Normal priority that come from another controller wait in the FIFO queue. Any
    /// other priority, or any message from the player's own actor, replaces the current message at
    /// once and restarts its timer.
    /// </summary>
    public void EnqueueMessage(GI_GUIMessageInfo messageInfo, GI_GUIMessagePriority priority = GI_GUIMessagePriority.Normal)
    {
        if (messageInfo != null)
        {
            if (priority == GI_GUIMessagePriority.Normal && messageInfo.TheController != Actor)
            {
                Messages.Enqueue(messageInfo);
            }
            else
            {
                // The message being replaced is dropped, not put back in the queue.
                CurrentMessage = messageInfo;
                MessageTimer = 0.0f;
            }
        }
    }

    //call this function to enable/disable the different layouts when the scene starts
    public void SetGUILayout(bool showGauges, bool showRaceStats, bool showMirror)
    {
        ShowGauges = showGauges;
        ShowRaceStats = showRaceStats;
        ShowMirror = showMirror;
    }

    /// <summary>
    /// actor must not be null, since GetComponent is called on it. Its Car component is cached for
    /// the health lights.
    /// </summary>
    public void SetActor(GI_RaceDriverAbstractController actor)
    {
        Actor = actor;
        TheCar = actor.GetComponent<Car>();
    }

    /// <summary>
    /// Only switches OnGUI to the pause menu; the game's time and simulation are not touched here.
    /// </summary>
    public void Pause(bool pause)
    {
        RacePaused = pause;
    }
    #endregion

    #region GUI
    void OnGUI()
    {
        // Nothing is drawn until SetActor has supplied an actor that has a Car, and RenderGUI is
        // also respected.
        if (!Actor || !TheCar || !TrackManager || !RenderGUI) 
        {
            return;
        }

        // With every layout off and no pause, the pass also skips the message bookkeeping below,
        // so message timers stand still.
        if (!ShowGauges && !ShowMirror && !ShowRaceStats && !RacePaused)
        {
            return;
        }

        //Seldelia Games button
        GUI.skin = SeldeliaGamesSkin;
        // Placed in raw screen pixels at the bottom-left, because the scaling matrix has not been
        // applied yet.
        if (GUI.Button(new Rect(-4, Screen.height - 38, 200, 40), new GUIContent(string.Empty)))
        {
            Application.OpenURL("http://www.seldeliagames.com/");
        }

        GUI.skin = RaceSkin;

        // The player's competitor entry is looked up by the actor's track-manager ID. Later, the
        // standings loop reuses this variable for other entries.
        GI_RaceTrackManager_CompetitorInfo driverInfo = TrackManager.GetCompetitorInfo(Actor.TrackManagerID);
        if (driverInfo == null)
        {
            Debug.Log("GUI Error: Driver Info could not be fetched from the Track Manager. Track Manager returned null!");
            return;
        }

        // Maps the 1680x1050 design canvas onto the real screen. At 1280x800, for example, both
        // ratios are about 0.762, so a rect at x 1070 lands near pixel 815.
        float widthRatio = Screen.width / 1680.0f;
        float heightRatio = Screen.height / 1050.0f;

        Matrix4x4 oldValue = GUI.matrix;
        // Every return path below restores oldValue, so the unscaled speedometer and later GUI
        // code are not affected.
        GUI.matrix = Matrix4x4.TRS(new Vector3(0.0f, 0.0f, 0), Quaternion.identity, new Vector3(widthRatio, heightRatio, 1.0f));

        // While a replay is being saved, only this notice is drawn, with the shadow label first
        // and the main label offset 5 units up and left.
        if (TrackManager.ReplaySaveInProgress)
        {
            GUI.Label(new Rect(305, 455, 1000, 100), "Processing Replay Data", GUI.skin.customStyles[3]);
            GUI.Label(new Rect(300, 450, 1000, 100), "Processing Replay Data", GUI.skin.customStyles[2]);
            GUI.Label(new Rect(570, 550, 590, 20), "Please Wait while replay data is saved to a temporary file", GUI.skin.customStyles[4]);
            GUI.matrix = oldValue;
            return;
        }

        // Falls back to Race when there is no game manager.
        GI_GameManager_RaceType raceType = GI_GameManager_RaceType.Race;
        if (GameManager != null)
        {
            raceType = GameManager.RaceType;
        }

        // The pause menu replaces the whole HUD for this pass.
        if (RacePaused)
        {

            if (HeaderGraphic != null)
            {
                GUI.DrawTexture(new Rect(0, 0, 1680, 351), HeaderGraphic);
            }

            Rect groupScreenRect = new Rect(640, 425, 400, 420);
            GUI.Box(groupScreenRect, "Race Paused");
            GUI.BeginGroup(groupScreenRect);

            string raceString;
            if (raceType == GI_GameManager_RaceType.Qualify)
            {
                raceString = "Qualifying";
            }
            else
            {
                raceString = "Racing";
            }

            // The buttons sit 60 units apart inside the 400x420 group, and the labels read
            // "Qualifying" or "Racing" depending on the race type.
            if (GUI.Button(new Rect(40, 90, 320, 40), "Continue " + raceString))
            {
                TrackManager.PauseRace(false);
            }

            if (GUI.Button(new Rect(40, 150, 320, 40), "Reset Car"))
            {
                // Resets the player's car and then resumes the race in one click.
                TrackManager.ResetCar(Actor.TrackManagerID);
                TrackManager.PauseRace(false);
            }

            if (GUI.Button(new Rect(40, 210, 320, 40), "Retire from " + raceString))
            {
                // QuickRace and Race retire the player's competitor by ID, Qualify retires from
                // qualifying, and any other race type does nothing.
                switch (raceType)
                {
                    case GI_GameManager_RaceType.QuickRace:
                    case GI_GameManager_RaceType.Race:
                        TrackManager.RetireFromRace(Actor.TrackManagerID);
                        break;

                    case GI_GameManager_RaceType.Qualify:
                        TrackManager.RetireFromQualifying();
                        break;

                    default:
                        break;
                }
            }

            if (GUI.Button(new Rect(40, 270, 320, 40), "Restart " + raceString))
            {
                if (GameManager)
                {
                    // Restarts with the game manager's current race type.
                    GameManager.StartRace(GameManager.RaceType);
                }
            }

            if (GUI.Button(new Rect(40, 330, 320, 40), "Quit game"))
            {
                if (GameManager)
                {
                    GameManager.ShowMainMenu();
                }
            }
            GUI.EndGroup();


            GUI.matrix = oldValue;
            return;
        }


        // After the final lap the lap counter can pass the total. For example, lap 4 of 3 is shown
        // as "LAP 3 / 3".
        int currentLap = driverInfo.GetLap();
        int totalLaps = TrackManager.GetTotalLaps();
        if (currentLap > totalLaps)
        {
            currentLap = totalLaps;
        }

        float bestLapTime = driverInfo.GetBestLapTime();
        // Positive infinity marks "no lap completed yet" and is shown as a zero time.
        string bestLapTimeString = GI_StringUtility.FormatTime((bestLapTime != float.PositiveInfinity) ? bestLapTime : 0.0f);

        string lapTimeString = GI_StringUtility.FormatTime(driverInfo.GetCurrentLapTime());
        int currentPosition = driverInfo.GetPosition();
        int finalPosition = driverInfo.GetFinalPosition();

        string distanceString, totalDistanceString;
        // Distance is shown only in non-qualifying sessions, and only when a game manager exists;
        // otherwise both fields read "---".
        if (GameManager == null || GameManager.RaceType == GI_GameManager_RaceType.Qualify)
        {
            distanceString = "---";
            totalDistanceString = "---";
        }
        else
        {
            // The driver's distance and the race length are scaled by the same factor and
            // formatted to two decimals, so the two figures are directly comparable.
            distanceString = string.Format("{0:0.00}", (driverInfo.GetTotalDistance() * 0.0006213712f));
            totalDistanceString = string.Format("{0:0.00}", (TrackManager.GetRaceLength() * 0.0006213712f));
        }
        // The result has the form "1.23 \ 4.56", with a single backslash, because the doubled one
        // is a C# escape.
        string distanceGauge = distanceString + " \\ " + totalDistanceString;

        // The total shown in "POS x / y" is the number of entries in the track manager's
        // competitor list.
        int totalPosition = TrackManager.Competitors.Count;

        /*** RACE STATS (LAP AND POSITION) ***/
        if (ShowRaceStats)
        {
            GUI.BeginGroup(Group1_ScreenRect);
            #region LEFT SIDE
            //there is a problem with the hdr layer, so we render a shadow label manually
            GUI.skin.customStyles[2].alignment = TextAnchor.UpperLeft;
            // These assignments change the shared skin styles in place, so each group must set the
            // alignment it needs before drawing. The right side sets UpperRight below, and that
            // value persists into the next pass until this line resets it.
            GUI.skin.customStyles[3].alignment = TextAnchor.UpperLeft;

            // Each shadow label is drawn first so the main label paints over it.
            GUI.Label(CurrentLapShadow_ScreenRect, "LAP " + currentLap + " / " + totalLaps, GUI.skin.customStyles[3]);
            GUI.Label(CurrentLap_ScreenRect, "LAP " + currentLap + " / " + totalLaps, GUI.skin.customStyles[2]);
            GUI.Label(BestTimeShadow_ScreenRect, "Best Time : " + bestLapTimeString, GUI.skin.customStyles[1]);
            GUI.Label(BestTime_ScreenRect, "Best Time : " + bestLapTimeString, GUI.skin.customStyles[0]);
            GUI.Label(LapTimeShadow_ScreenRect, "Lap Time : " + lapTimeString, GUI.skin.customStyles[1]);
            GUI.Label(LapTime_ScreenRect, "Lap Time : " + lapTimeString, GUI.skin.customStyles[0]);
            GUI.EndGroup();
            #endregion

            #region RIGHT SIDE
            GUI.BeginGroup(Group2_ScreenRect);
            //there is a problem with the hdr layer, so we render a shadow label manually
            GUI.skin.customStyles[2].alignment = TextAnchor.UpperRight;
            GUI.skin.customStyles[3].alignment = TextAnchor.UpperRight;

            GUI.Label(PositionShadow_ScreenRect, "POS " + currentPosition + " / " + totalPosition, GUI.skin.customStyles[3]);
            GUI.Label(Position_ScreenRect, "POS " + currentPosition + " / " + totalPosition, GUI.skin.customStyles[2]);
            GUI.EndGroup();
            #endregion
        }

        /*** COUNTDOWN ***/
        if (CountdownTexture != null)
        {
            // Only the values 0 to 3 are displayed; any value outside that range hides the
            // countdown.
            int currentTimer = TrackManager.GetRaceCountdown();
            
            //We have countdown
            if (currentTimer > -1 && currentTimer < 4)
            {
                GUI.DrawTextureWithTexCoords(new Rect(584, 269, 512, 512), CountdownTexture, Countdown_TexRectArray[Mathf.Max(0, currentTimer)]);
                // The sound plays once per change of value rather than on every GUI pass. The clip
                // name is built from the number, for example "Race Countdown 2".
                if (CurrentCountdown != currentTimer)
                {
                    CurrentCountdown = currentTimer;
                    if (GI_AudioManager.Instance)
                    {
                        GI_AudioManager.Instance.Play("Race Countdown " + currentTimer, Vector3.zero, 1.0f, GI_AudioTrack.Scene);
                    }
                }
            }
        }

        /*** REAR VIEW MIRROR ***/
        if (ShowMirror)
        {
            // The mirror image is drawn only when the mirror layout is on and the saved quality is
            // not OFF.
            if (MirrorQuality != GI_MirrorQuality.OFF)
            {
                GUI.DrawTexture(RearViewMirror_ScreenRect, RearViewMirror);
            }
        }

        /*** FINISHED RACE ***/
        if (finalPosition > 0)
        {
            // A non-zero final position means the player has finished.
            if (ChequeredFlag)
            {
                GUI.DrawTexture(ChequeredFlag_ScreenRect, ChequeredFlag);
            }
            // The message depends on the place: 1 to 3 gets "Congratulations", 4 to 6 gets "Well
            // Done", 7 to 10 gets "You placed", and every other value gets "OUCH!".
            switch (finalPosition)
            {
                case 1:
                case 2:
                case 3:
                    GUI.Label(FinishPosition_ScreenRect, "Congratulations\n" + GI_StringUtility.FormatPosition(finalPosition), GUI.skin.customStyles[12]);
                    break;

                case 4:
                case 5:
                case 6:
                    GUI.Label(FinishPosition_ScreenRect, "Well Done\n" + GI_StringUtility.FormatPosition(finalPosition), GUI.skin.customStyles[12]);
                    break;

                case 7:
                case 8:
                case 9:
                case 10:
                    GUI.Label(FinishPosition_ScreenRect, "You placed\n" + GI_StringUtility.FormatPosition(finalPosition), GUI.skin.customStyles[12]);
                    break;

                default:
                    GUI.Label(FinishPosition_ScreenRect, "OUCH! You placed\n" + GI_StringUtility.FormatPosition(finalPosition), GUI.skin.customStyles[12]);
                    break;
            }
        }

        /*** RACE RESULTS ***/
        if (ShowRaceStats)
        {
            GUI.Box(Group3_ScreenRect, string.Empty);
            GUI.BeginGroup(Group3_ScreenRect);

            // The window is centred on the player and shifted at the ends so it still spans five
            // positions. With 8 competitors, 1st shows 1 to 5 (max 3 is raised by 2), 5th shows 3
            // to 7, and 8th shows 4 to 8 (min 6 is lowered by 2). With fewer competitors the
            // bounds can fall outside 1 to totalPosition.
            int displayIndexMin = Mathf.Max((currentPosition - 2), 1);
            int displayIndexMax = Mathf.Min((currentPosition + 2), totalPosition);

            if (currentPosition - displayIndexMin < 2)
            {
                displayIndexMax += 2 - (currentPosition - displayIndexMin);
            }
            else if (displayIndexMax - currentPosition < 2)
            {
                displayIndexMin -= 2 - (displayIndexMax - currentPosition);
            }

            int displayGridIndex = 0;
            for (int pos = displayIndexMin; pos <= displayIndexMax; pos++)
            {
                GI_RaceTrackManager_CompetitorStatus status = GI_RaceTrackManager_CompetitorStatus.Invalid;
                // Returns the name and fills status through the ref argument; status starts as
                // Invalid.
                string driverName = TrackManager.GetCompetitorNameByPosition(pos, ref status);

                // Looks up the entry by index pos - 1. A row is drawn only when this returns
                // non-null, which filters out window positions that have no entry.
                driverInfo = TrackManager.GetCompetitorInfo(pos - 1);
                if (driverInfo != null)
                {
                    // The player's row uses orange style 5 for its text, and other rows use cyan
                    // style 4.
                    if (pos == currentPosition)//player
                    {
                        if (raceType != GI_GameManager_RaceType.Qualify)
                        {
                            if (status == GI_RaceTrackManager_CompetitorStatus.Racing)
                            {
                                // Racing and Finished rows show the position number, retired rows
                                // show "-R-", and any other status shows no number, only the name.
                                GUI.Label(new Rect(10, (displayGridIndex * 30) + 7, 40, 28), pos.ToString(), GUI.skin.customStyles[9]);
                            }
                            else if (status == GI_RaceTrackManager_CompetitorStatus.Retired)
                            {
                                GUI.Label(new Rect(10, (displayGridIndex * 30) + 7, 40, 28), "-R-", GUI.skin.customStyles[9]);
                            }
                            else if (status == GI_RaceTrackManager_CompetitorStatus.Finished)
                            {
                                GUI.Label(new Rect(10, (displayGridIndex * 30) + 7, 40, 28), pos.ToString(), GUI.skin.customStyles[11]);//green text
                            }
                            GUI.Label(new Rect(60, (displayGridIndex * 30) + 10, 280, 25), driverName, GUI.skin.customStyles[5]);//orange text
                        }
                        else
                        {
                            GUI.Label(new Rect(10, (displayGridIndex * 30) + 7, 40, 28), pos.ToString(), GUI.skin.customStyles[9]);
                            // In qualifying the player's row shows the best-lap string prepared
                            // above, where the infinity sentinel has been turned into zero.
                            GUI.Label(new Rect(60, (displayGridIndex * 30) + 10, 280, 25), bestLapTimeString, GUI.skin.customStyles[5]);//orange text
                        }
                    }
                    else//nonplayer
                    {
                        if (raceType != GI_GameManager_RaceType.Qualify)
                        {
                            if (status == GI_RaceTrackManager_CompetitorStatus.Racing)
                            {
                                GUI.Label(new Rect(10, (displayGridIndex * 30) + 7, 40, 28), pos.ToString(), GUI.skin.customStyles[9]);
                            }
                            else if (status == GI_RaceTrackManager_CompetitorStatus.Retired)
                            {
                                GUI.Label(new Rect(10, (displayGridIndex * 30) + 7, 40, 28), "-R-", GUI.skin.customStyles[9]);
                            }
                            else if (status == GI_RaceTrackManager_CompetitorStatus.Finished)
                            {
                                GUI.Label(new Rect(10, (displayGridIndex * 30) + 7, 40, 28), pos.ToString(), GUI.skin.customStyles[11]);//green text
                            }
                            GUI.Label(new Rect(60, (displayGridIndex * 30) + 10, 280, 25), driverName, GUI.skin.customStyles[4]);//cyan text
                        }
                        else
                        {
                            // Other drivers' best laps are formatted directly, with no check for
                            // the infinity sentinel.
                            string bestTime = GI_StringUtility.FormatTime(driverInfo.GetBestLapTime());
                            GUI.Label(new Rect(10, (displayGridIndex * 30) + 7, 40, 28), pos.ToString(), GUI.skin.customStyles[9]);
                            GUI.Label(new Rect(60, (displayGridIndex * 30) + 10, 280, 25), bestTime, GUI.skin.customStyles[4]);//cyan text
                        }
                    }

                    // Only drawn rows advance the grid, so skipped positions leave no gap and each
                    // row sits 30 units below the last.
                    displayGridIndex++;
                }
            }

            GUI.EndGroup();
        }

        /*** ON-SCREEN MESSAGES ***/
        if (CurrentMessage != null)
        {
            // Centred on the canvas middle, x 840, using the size measured in an earlier pass.
            GUI.Label(new Rect(840 - (MessageSize.x / 2.0f), 234, MessageSize.x, MessageSize.y), new GUIContent(CurrentMessage.TheMessage), GUI.skin.customStyles[4]);
        }

        // The matrix is restored before the message bookkeeping and the unscaled speedometer.
        GUI.matrix = oldValue;

        if (CurrentMessage != null)
        {
            // The size is measured on the first pass after a message becomes current, while its
            // timer is still exactly zero.
            if (MessageTimer == 0.0f)
            {
                MessageSize = GUI.skin.customStyles[4].CalcSize(new GUIContent(CurrentMessage.TheMessage));
            }
            else if (MessageTimer > CurrentMessage.TheDuration)
            {
                CurrentMessage = null;
            }
        }

        // deltaTime is added on every OnGUI pass that reaches this point.
        MessageTimer += Time.deltaTime;

        // A queued message is promoted in the same pass in which the previous one expired.
        if (CurrentMessage == null && Messages.Count > 0)
        {
            CurrentMessage = Messages.Dequeue();
            MessageTimer = 0.0f;
        }


        // The speedometer is drawn last, in raw screen pixels.
        if (!ShowGauges) return;

        /*** LOW RESOLUTION ***/
        if (Screen.width <= 1024)
        {
            // Chosen by raw screen width: up to 1024 uses LOW, up to 1680 uses MED, and anything
            // wider uses HIGH. For example, a width of 1280 gets the medium dial.
            DisplaySpeedo_LowRes(distanceGauge);
        }

        /*** MEDIUM RESOLUTION ***/
        else if (Screen.width <= 1680)
        {
            DisplaySpeedo_MedRes(distanceGauge);
        }

        /*** HIGH RESOLUTION ***/
        else
        {
            DisplaySpeedo_HiRes(distanceGauge);
        }


    }

    private void DisplaySpeedo_LowRes(string distanceGauge)
    {
        /*** SPEEDO GAUGES ***/
        Vector2 graphicSize = new Vector2(188.0f, 171.0f);
        // The dial is anchored to the bottom-right corner. On a 1024x768 screen the centre is
        // (908, 672), the group rect starts at (814, 586.5) with size 188x171, and the needle
        // pivots at (908, 679.5).
        Vector2 graphicCenter = new Vector2(Screen.width - 116.0f, Screen.height - 96.0f);
        Rect groupRect = new Rect(graphicCenter.x - (graphicSize.x * 0.5f), graphicCenter.y - (graphicSize.y * 0.5f), graphicSize.x, graphicSize.y);
        Vector2 speedNeedlePivot = new Vector2(groupRect.xMin + (groupRect.width * 0.5f), groupRect.yMin + 93);

        GUI.DrawTexture(groupRect, SpeedoLOW);
        GUI.BeginGroup(groupRect, string.Empty);

        //distance gauge
        GUI.Label(new Rect(54, 63, 78, 13), distanceGauge, GUI.skin.customStyles[7]);

        float steeringHealth, brakingHealth, engineHealth;
        // The out arguments go in the order steering, engine, braking, which differs from the
        // declaration order on the line above.
        TheCar.GetHealth(out steeringHealth, out engineHealth, out brakingHealth);

        //engine
        if (engineHealth < 30.0f)
        {
            // Health below 30 shows red, below 75 shows amber, and anything else shows green. For
            // example, 29.9 is red, 30 is amber and 75 is green. The brake and steering lights
            // below use the same thresholds.
            GUI.DrawTextureWithTexCoords(EngineLight_ScreenRect_LOW, SpeedoGaugesLOW, EngineLight_TexRect_RED);
        }
        else if (engineHealth < 75.0f)
        {
            GUI.DrawTextureWithTexCoords(EngineLight_ScreenRect_LOW, SpeedoGaugesLOW, EngineLight_TexRect_AMBER);
        }
        else
        {
            GUI.DrawTextureWithTexCoords(EngineLight_ScreenRect_LOW, SpeedoGaugesLOW, EngineLight_TexRect_GREEN);
        }

        //brakes
        if (brakingHealth < 30.0f)
        {
            GUI.DrawTextureWithTexCoords(BrakingLight_ScreenRect_LOW, SpeedoGaugesLOW, BrakingLight_TexRect_RED);
        }
        else if (brakingHealth < 75.0f)
        {
            GUI.DrawTextureWithTexCoords(BrakingLight_ScreenRect_LOW, SpeedoGaugesLOW, BrakingLight_TexRect_AMBER);
        }
        else
        {
            GUI.DrawTextureWithTexCoords(BrakingLight_ScreenRect_LOW, SpeedoGaugesLOW, BrakingLight_TexRect_GREEN);
        }

        //steering
        if (steeringHealth < 30.0f)
        {
            GUI.DrawTextureWithTexCoords(SteeringLight_ScreenRect_LOW, SpeedoGaugesLOW, SteeringLight_TexRect_RED);
        }
        else if (steeringHealth < 75.0f)
        {
            GUI.DrawTextureWithTexCoords(SteeringLight_ScreenRect_LOW, SpeedoGaugesLOW, SteeringLight_TexRect_AMBER);
        }
        else
        {
            GUI.DrawTextureWithTexCoords(SteeringLight_ScreenRect_LOW, SpeedoGaugesLOW, SteeringLight_TexRect_GREEN);
        }
        GUI.EndGroup();

        //draw speedo needle
        Matrix4x4 oldValue = GUI.matrix;

        // The needle turns 273 degrees at 190 mph, in proportion and without a clamp: 95 mph gives
        // 136.5 degrees, and speeds above 190 turn it past the end of the scale.
        GUIUtility.RotateAroundPivot(273.0f * (Mathf.Abs(Actor.GetCurrentMPH()) / 190.0f), speedNeedlePivot);
        GUI.DrawTexture(groupRect, SpeedoNeedleLOW);

        // Undoes the rotation so later GUI drawing is not rotated.
        GUI.matrix = oldValue;
    }

    private void DisplaySpeedo_MedRes(string distanceGauge)
    {
        /*** SPEEDO GAUGES ***/
        Vector2 graphicSize = new Vector2(253.0f, 230.0f);
        // The same layout as the low-resolution dial, scaled for the 253x230 graphic, with the
        // needle pivot 125 pixels below the top of the group.
        Vector2 graphicCenter = new Vector2(Screen.width - 155.0f, Screen.height - 130.0f);
        Rect groupRect = new Rect(graphicCenter.x - (graphicSize.x * 0.5f), graphicCenter.y - (graphicSize.y * 0.5f), graphicSize.x, graphicSize.y);
        Vector2 speedNeedlePivot = new Vector2(groupRect.xMin + (groupRect.width * 0.5f), groupRect.yMin + 125);

        GUI.DrawTexture(groupRect, SpeedoMED);
        GUI.BeginGroup(groupRect, string.Empty);

        //distance gauge
        GUI.Label(new Rect(87, 89, 78, 13), distanceGauge, GUI.skin.customStyles[6]);

        float steeringHealth, brakingHealth, engineHealth;
        TheCar.GetHealth(out steeringHealth, out engineHealth, out brakingHealth);

        //engine
        if (engineHealth < 30.0f)
        {
            GUI.DrawTextureWithTexCoords(EngineLight_ScreenRect_MED, SpeedoGaugesMED, EngineLight_TexRect_RED);
        }
        else if (engineHealth < 75.0f)
        {
            GUI.DrawTextureWithTexCoords(EngineLight_ScreenRect_MED, SpeedoGaugesMED, EngineLight_TexRect_AMBER);
        }
        else
        {
            GUI.DrawTextureWithTexCoords(EngineLight_ScreenRect_MED, SpeedoGaugesMED, EngineLight_TexRect_GREEN);
        }

        //brakes
        if (brakingHealth < 30.0f)
        {
            GUI.DrawTextureWithTexCoords(BrakingLight_ScreenRect_MED, SpeedoGaugesMED, BrakingLight_TexRect_RED);
        }
        else if (brakingHealth < 75.0f)
        {
            GUI.DrawTextureWithTexCoords(BrakingLight_ScreenRect_MED, SpeedoGaugesMED, BrakingLight_TexRect_AMBER);
        }
        else
        {
            GUI.DrawTextureWithTexCoords(BrakingLight_ScreenRect_MED, SpeedoGaugesMED, BrakingLight_TexRect_GREEN);
        }

        //steering
        if (steeringHealth < 30.0f)
        {
            GUI.DrawTextureWithTexCoords(SteeringLight_ScreenRect_MED, SpeedoGaugesMED, SteeringLight_TexRect_RED);
        }
        else if (steeringHealth < 75.0f)
        {
            GUI.DrawTextureWithTexCoords(SteeringLight_ScreenRect_MED, SpeedoGaugesMED, SteeringLight_TexRect_AMBER);
        }
        else
        {
            GUI.DrawTextureWithTexCoords(SteeringLight_ScreenRect_MED, SpeedoGaugesMED, SteeringLight_TexRect_GREEN);
        }
        GUI.EndGroup();

        // Moves the needle speed 1% of the way toward the live speed on each call. For example,
        // from 0 toward 100 it becomes 1.0 after one call, so the needle lags behind sudden
        // changes.
        Speed = Mathf.Lerp(Speed, Mathf.Abs(Actor.GetCurrentMPH()), 0.01f);
        //draw speedo needle
        Matrix4x4 oldValue = GUI.matrix;

        // Uses the smoothed speed, unlike the low and high variants, which read the live speed.
        GUIUtility.RotateAroundPivot(273.0f * (Speed / 190.0f), speedNeedlePivot);
        GUI.DrawTexture(groupRect, SpeedoNeedleMED);

        GUI.matrix = oldValue;
    }

    private void DisplaySpeedo_HiRes(string distanceGauge)
    {
        /*** SPEEDO GAUGES ***/
        Vector2 graphicSize = new Vector2(289.0f, 263.0f);
        // The same layout again for the 289x263 graphic, with the needle pivot 142 pixels below
        // the top of the group.
        Vector2 graphicCenter = new Vector2(Screen.width - 170.0f, Screen.height - 145.0f);
        Rect groupRect = new Rect(graphicCenter.x - (graphicSize.x * 0.5f), graphicCenter.y - (graphicSize.y * 0.5f), graphicSize.x, graphicSize.y);
        Vector2 speedNeedlePivot = new Vector2(groupRect.xMin + (groupRect.width * 0.5f), groupRect.yMin + 142);

        GUI.DrawTexture(groupRect, SpeedoHIGH);
        GUI.BeginGroup(groupRect, string.Empty);

        //distance gauge
        GUI.Label(new Rect(106, 102, 78, 13), distanceGauge, GUI.skin.customStyles[8]);

        float steeringHealth, brakingHealth, engineHealth;
        TheCar.GetHealth(out steeringHealth, out engineHealth, out brakingHealth);

        //engine
        if (engineHealth < 30.0f)
        {
            GUI.DrawTextureWithTexCoords(EngineLight_ScreenRect_HIGH, SpeedoGaugesHIGH, EngineLight_TexRect_RED);
        }
        else if (engineHealth < 75.0f)
        {
            GUI.DrawTextureWithTexCoords(EngineLight_ScreenRect_HIGH, SpeedoGaugesHIGH, EngineLight_TexRect_AMBER);
        }
        else
        {
            GUI.DrawTextureWithTexCoords(EngineLight_ScreenRect_HIGH, SpeedoGaugesHIGH, EngineLight_TexRect_GREEN);
        }

        //brakes
        if (brakingHealth < 30.0f)
        {
            GUI.DrawTextureWithTexCoords(BrakingLight_ScreenRect_HIGH, SpeedoGaugesHIGH, BrakingLight_TexRect_RED);
        }
        else if (brakingHealth < 75.0f)
        {
            GUI.DrawTextureWithTexCoords(BrakingLight_ScreenRect_HIGH, SpeedoGaugesHIGH, BrakingLight_TexRect_AMBER);
        }
        else
        {
            GUI.DrawTextureWithTexCoords(BrakingLight_ScreenRect_HIGH, SpeedoGaugesHIGH, BrakingLight_TexRect_GREEN);
        }

        //steering
        if (steeringHealth < 30.0f)
        {
            GUI.DrawTextureWithTexCoords(SteeringLight_ScreenRect_HIGH, SpeedoGaugesHIGH, SteeringLight_TexRect_RED);
        }
        else if (steeringHealth < 75.0f)
        {
            GUI.DrawTextureWithTexCoords(SteeringLight_ScreenRect_HIGH, SpeedoGaugesHIGH, SteeringLight_TexRect_AMBER);
        }
        else
        {
            GUI.DrawTextureWithTexCoords(SteeringLight_ScreenRect_HIGH, SpeedoGaugesHIGH, SteeringLight_TexRect_GREEN);
        }
        GUI.EndGroup();

        //draw speedo needle
        Matrix4x4 oldValue = GUI.matrix;

        // Reads the live speed with the same 273-degree-per-190-mph scale as the low-resolution
        // dial.
        GUIUtility.RotateAroundPivot(273.0f * (Mathf.Abs(Actor.GetCurrentMPH()) / 190.0f), speedNeedlePivot);
        GUI.DrawTexture(groupRect, SpeedoNeedleHIGH);

        GUI.matrix = oldValue;
    }
    #endregion
}

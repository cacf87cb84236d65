using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs the race on one track: the field of competitors kept in place order, the countdown, laps
/// on a closed loop of waypoints, pause, resets and retirements, the track conditions and the
/// replay system. One per track scene.
/// </summary>
public class GI_RaceTrackManager : MonoBehaviour {
	public static GI_RaceTrackManager Instance;
	
	public GI_RaceGUIManager RaceGUIManager;
	//the player's competitor, as an index into the scene's driver controllers.
	public int PlayerCompetitor = 0;
	//the track as a closed loop in racing order; passing the first waypoint starts a lap.
	public Transform[] Waypoints;
	public int TotalLaps = 3;
	
	public GI_RaceTrackManager_TimeOfDay TimeOfDay = GI_RaceTrackManager_TimeOfDay.Day;
	public GI_RaceTrackManager_Visibility Visibility = GI_RaceTrackManager_Visibility.Normal;
	public GI_RaceTrackManager_Weather Weather = GI_RaceTrackManager_Weather.Dry;
	public float TrackSlipModifier = 1.0f;
	public Transform WeatherTransform;
	
	//kept in place order; a controller's TrackManagerID is its index here.
	public List<GI_RaceTrackManager_Competitor> Competitors = new List<GI_RaceTrackManager_Competitor>();
	
	//true while the replay of a finished race is written out.
	public bool ReplaySaveInProgress = false;
	
	private GI_RacingReplaySystem ReplaySystem = new GI_RacingReplaySystem();
	private GI_RaceTrackManager_Competitor Player;
	
	//distance along the loop at each waypoint; the last entry is the loop length.
	private float[] WaypointDistance = new float[0];
	private float LoopLength;
	
	//fixed steps since Start; counted so the countdown seconds fall on exact steps.
	private int RaceSteps;
	//the race clock at GO.
	private float RaceStartTime;
	private int FinishedCount;
	private bool RacePaused;
	
	private const int CountdownSeconds = 3;
	
	void Awake() {
		Instance = this;
	}
	
	void OnDestroy() {
		if(Instance == this)
			Instance = null;
		
		//leaving a paused race (restart or quit) must not leave the game stopped.
		if(RacePaused)
			Time.timeScale = 1.0f;
	}
	
	void Start() {
		GI_GameManager_RaceType raceType = GetRaceType();
		RaceStartTime = IsCountedRace(raceType) ? CountdownSeconds : 0.0f;
		MeasureTrack();
		
		GI_RaceDriverAbstractController[] controllers = Object.FindObjectsOfType<GI_RaceDriverAbstractController>();
		for(int i = 0; i < controllers.Length; i++) {
			GI_RaceTrackManager_Competitor competitor = new GI_RaceTrackManager_Competitor();
			competitor.GameManagerID = i;
			competitor.Controller = controllers[i];
			competitor.CarScript = controllers[i].GetComponent<Car>();
			
			GI_RaceTrackManager_CompetitorInfo info = new GI_RaceTrackManager_CompetitorInfo();
			info.GameManagerID = i;
			info.DriverName = competitor.CarScript.gameObject.name;
			info.LapStartTime = RaceStartTime;
			info.Position = i + 1;
			competitor.Info = info;
			
			if(LoopLength > 0.0f) {
				Locate(info, competitor.CarScript.transform.position);
				//a car on the grid behind the start line crosses it at the start of lap 1.
				if(info.Progress > LoopLength * 0.5f)
					info.LineCrossings = -1;
				info.TotalDistance = info.LineCrossings * LoopLength + info.Progress;
			}
			
			controllers[i].TrackManagerID = i;
			Competitors.Add(competitor);
		}
		
		if(PlayerCompetitor >= 0 && PlayerCompetitor < Competitors.Count) {
			Player = Competitors[PlayerCompetitor];
			if(GI_GameManager.Instance != null)
				Player.Info.DriverName = GI_GameManager.Instance.GetPlayerName();
			
			Player.CarScript.SetCarMode(GI_CarMode.Player);
			Player.CarScript.SetFocus(true);
			if(RaceGUIManager != null)
				RaceGUIManager.SetActor(Player.Controller);
		}
		
		//Cinematic and Qualify races record nothing, by the replay system's own checks.
		if(raceType == GI_GameManager_RaceType.Replay) {
			ReplaySystem.Initialize(GI_ReplaySystem_Mode.Play);
			ReplaySystem.LoadCompressed();
		} else {
			ReplaySystem.Initialize(GI_ReplaySystem_Mode.Record);
		}
		
		foreach(GI_RaceTrackManager_Competitor competitor in Competitors)
			ReplaySystem.RegisterCompetitor(competitor);
		ReplaySystem.InitializeStreams();
		
		if(raceType == GI_GameManager_RaceType.Replay) {
			foreach(GI_RaceTrackManager_Competitor competitor in Competitors)
				competitor.CarScript.SetCarMode(GI_CarMode.Playback);
		}
	}
	
	void FixedUpdate() {
		ReplaySystem.Advance();
		RaceSteps++;
		
		foreach(GI_RaceTrackManager_Competitor competitor in Competitors)
			UpdateCompetitor(competitor);
		
		SortCompetitors();
	}
	
	void Update() {
		//Escape is the player's only way into the pause menu.
		if(IsCountedRace(GetRaceType()) && Input.GetKeyDown(KeyCode.Escape))
			PauseRace(!RacePaused);
	}
	
	#region RACE STATE
	//3, 2, 1 a second each, 0 (GO) for a second, then -1; -1 throughout in Cinematic and Replay.
	public int GetRaceCountdown() {
		if(!IsCountedRace(GetRaceType()))
			return -1;
		
		int countdown = CountdownSeconds - Mathf.FloorToInt(RaceClock());
		return (countdown < 0) ? -1 : countdown;
	}
	
	public int GetTotalLaps() {
		return TotalLaps;
	}
	
	public float GetRaceLength() {
		return TotalLaps * LoopLength;
	}
	
	//null for an id out of range (and for every id before Start has listed the field).
	public GI_RaceTrackManager_CompetitorInfo GetCompetitorInfo(int id) {
		if(id < 0 || id >= Competitors.Count)
			return null;
		
		return Competitors[id].Info;
	}
	
	//status Invalid and no name when nobody holds that place.
	public string GetCompetitorNameByPosition(int position, ref GI_RaceTrackManager_CompetitorStatus status) {
		GI_RaceTrackManager_CompetitorInfo info = GetCompetitorInfo(position - 1);
		if(info == null) {
			status = GI_RaceTrackManager_CompetitorStatus.Invalid;
			return string.Empty;
		}
		
		status = info.GetStatus();
		return info.GetDriverName();
	}
	#endregion
	
	#region RACE CONTROL
	public void PauseRace(bool pause) {
		Time.timeScale = pause ? 0.0f : 1.0f;
		
		if(RaceGUIManager != null)
			RaceGUIManager.Pause(pause);
		
		//the camera adds an effect on each pause and removes it on each resume, so tell it only of changes.
		if(pause != RacePaused && GI_RaceCameraManager.Instance != null) {
			GI_RaceCamera_Base activeCamera = GI_RaceCameraManager.Instance.GetActiveCamera();
			if(activeCamera != null)
				activeCamera.Pause(pause);
		}
		
		RacePaused = pause;
	}
	
	//puts the car back at the last waypoint it passed, facing the next one, stopped.
	public void ResetCar(int id) {
		if(id < 0 || id >= Competitors.Count || LoopLength <= 0.0f)
			return;
		
		GI_RaceTrackManager_Competitor competitor = Competitors[id];
		Vector3 position = Waypoints[competitor.Info.Segment].position;
		Vector3 next = Waypoints[(competitor.Info.Segment + 1) % Waypoints.Length].position;
		
		Transform carTransform = competitor.CarScript.transform;
		carTransform.position = position;
		carTransform.rotation = Quaternion.LookRotation(next - position);
		
		Rigidbody body = competitor.CarScript.rigidbody;
		if(body != null) {
			body.velocity = Vector3.zero;
			body.angularVelocity = Vector3.zero;
		}
	}
	
	public void RetireFromRace(int id) {
		if(id < 0 || id >= Competitors.Count)
			return;
		
		GI_RaceTrackManager_CompetitorInfo info = Competitors[id].Info;
		if(info.Status != GI_RaceTrackManager_CompetitorStatus.Racing)
			return;
		
		//the controller reads the status, so it is inactive from here on.
		info.Status = GI_RaceTrackManager_CompetitorStatus.Retired;
		SortCompetitors();
	}
	
	public void RetireFromQualifying() {
		if(Player != null)
			RetireFromRace(Player.Controller.TrackManagerID);
	}
	#endregion
	
	#region REPLAY
	public void RegisterReplayEvent(GI_ReplayEventKey key) {
		ReplaySystem.RegisterEvent(key);
	}
	
	public bool IsReplayPlaybackPaused() {
		return ReplaySystem.isPaused;
	}
	
	//the flag stays up for a frame first so the HUD can show its notice.
	private IEnumerator SaveReplay() {
		ReplaySaveInProgress = true;
		yield return null;
		ReplaySystem.SaveCompressed();
		ReplaySaveInProgress = false;
	}
	#endregion
	
	#region LAPS AND PLACES
	private float RaceClock() {
		return RaceSteps * Time.fixedDeltaTime;
	}
	
	private void MeasureTrack() {
		int count = (Waypoints != null) ? Waypoints.Length : 0;
		WaypointDistance = new float[count + 1];
		for(int i = 0; i < count; i++)
			WaypointDistance[i + 1] = WaypointDistance[i] + Vector3.Distance(Waypoints[i].position, Waypoints[(i + 1) % count].position);
		
		LoopLength = (count > 1) ? WaypointDistance[count] : 0.0f;
	}
	
	//progress is the distance along the loop to the car's projection on the nearest segment.
	private void Locate(GI_RaceTrackManager_CompetitorInfo info, Vector3 position) {
		float nearest = float.MaxValue;
		for(int i = 0; i < Waypoints.Length; i++) {
			Vector3 start = Waypoints[i].position;
			Vector3 segment = Waypoints[(i + 1) % Waypoints.Length].position - start;
			float length = WaypointDistance[i + 1] - WaypointDistance[i];
			float along = (length > 0.0f) ? Mathf.Clamp01(Vector3.Dot(position - start, segment) / (length * length)) : 0.0f;
			float distance = (start + segment * along - position).sqrMagnitude;
			if(distance < nearest) {
				nearest = distance;
				info.Segment = i;
				info.Progress = WaypointDistance[i] + along * length;
			}
		}
	}
	
	private void UpdateCompetitor(GI_RaceTrackManager_Competitor competitor) {
		GI_RaceTrackManager_CompetitorInfo info = competitor.Info;
		if(info.Status != GI_RaceTrackManager_CompetitorStatus.Racing)
			return;
		
		float clock = RaceClock();
		info.CurrentLapTime = Mathf.Max(0.0f, clock - info.LapStartTime);
		if(LoopLength <= 0.0f)
			return;
		
		//a jump of over half the loop means the car went over the start line.
		float previous = info.Progress;
		Locate(info, competitor.CarScript.transform.position);
		if(info.Progress - previous < -LoopLength * 0.5f)
			info.LineCrossings++;
		else if(info.Progress - previous > LoopLength * 0.5f)
			info.LineCrossings--;
		
		info.TotalDistance = info.LineCrossings * LoopLength + info.Progress;
		
		if(info.LineCrossings > info.LapsCompleted) {
			info.LapsCompleted = info.LineCrossings;
			info.BestLapTime = Mathf.Min(info.BestLapTime, clock - info.LapStartTime);
			info.LapStartTime = clock;
			info.CurrentLapTime = 0.0f;
			
			if(info.LapsCompleted >= TotalLaps) {
				info.Status = GI_RaceTrackManager_CompetitorStatus.Finished;
				info.FinishOrder = ++FinishedCount;
				
				GI_GameManager_RaceType raceType = GetRaceType();
				if(competitor == Player && (raceType == GI_GameManager_RaceType.Race || raceType == GI_GameManager_RaceType.QuickRace))
					StartCoroutine(SaveReplay());
			}
		}
	}
	
	//places: finished first in finishing order, then by distance, retired last; in Qualify by best lap.
	private void SortCompetitors() {
		Competitors.Sort(ComparePlaces);
		for(int i = 0; i < Competitors.Count; i++) {
			GI_RaceTrackManager_CompetitorInfo info = Competitors[i].Info;
			Competitors[i].Controller.TrackManagerID = i;
			info.Position = i + 1;
			if(info.Status == GI_RaceTrackManager_CompetitorStatus.Finished && info.FinalPosition == 0)
				info.FinalPosition = info.Position;
		}
	}
	
	private int ComparePlaces(GI_RaceTrackManager_Competitor a, GI_RaceTrackManager_Competitor b) {
		int order;
		if(GetRaceType() == GI_GameManager_RaceType.Qualify) {
			order = a.Info.BestLapTime.CompareTo(b.Info.BestLapTime);
		} else {
			order = StatusRank(a.Info.Status).CompareTo(StatusRank(b.Info.Status));
			if(order == 0 && a.Info.Status == GI_RaceTrackManager_CompetitorStatus.Finished)
				order = a.Info.FinishOrder.CompareTo(b.Info.FinishOrder);
			else if(order == 0)
				order = b.Info.TotalDistance.CompareTo(a.Info.TotalDistance);
		}
		
		//ties keep their places.
		return (order != 0) ? order : a.Info.Position.CompareTo(b.Info.Position);
	}
	
	private static int StatusRank(GI_RaceTrackManager_CompetitorStatus status) {
		if(status == GI_RaceTrackManager_CompetitorStatus.Finished)
			return 0;
		return (status == GI_RaceTrackManager_CompetitorStatus.Retired) ? 2 : 1;
	}
	
	//with no game manager the track runs as a Race.
	private static GI_GameManager_RaceType GetRaceType() {
		return (GI_GameManager.Instance != null) ? GI_GameManager.Instance.RaceType : GI_GameManager_RaceType.Race;
	}
	
	//Race, QuickRace and Qualify have a countdown and a pause menu.
	private static bool IsCountedRace(GI_GameManager_RaceType raceType) {
		return raceType == GI_GameManager_RaceType.Race || raceType == GI_GameManager_RaceType.QuickRace || raceType == GI_GameManager_RaceType.Qualify;
	}
	#endregion
}

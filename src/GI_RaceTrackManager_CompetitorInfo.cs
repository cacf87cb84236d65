using UnityEngine;

//one competitor's race so far; the track manager keeps it up to date every fixed step.
public class GI_RaceTrackManager_CompetitorInfo {
	internal string DriverName = string.Empty;
	internal int GameManagerID;
	internal GI_RaceTrackManager_CompetitorStatus Status = GI_RaceTrackManager_CompetitorStatus.Racing;
	
	//times over the start line going forward, less the times back over it.
	internal int LineCrossings;
	//the most LineCrossings reached, so a lap counts only once.
	internal int LapsCompleted;
	//the waypoint last passed and the distance along the loop from the first one.
	internal int Segment;
	internal float Progress;
	internal float TotalDistance;
	
	internal float LapStartTime;
	internal float CurrentLapTime;
	internal float BestLapTime = float.PositiveInfinity;
	
	internal int Position;
	internal int FinalPosition;
	internal int FinishOrder;
	
	public string GetDriverName() {
		return DriverName;
	}
	
	public int GetGameManagerID() {
		return GameManagerID;
	}
	
	public GI_RaceTrackManager_CompetitorStatus GetStatus() {
		return Status;
	}
	
	//starts at 1 and passes the total laps once finished.
	public int GetLap() {
		return LapsCompleted + 1;
	}
	
	//PositiveInfinity until a lap is completed.
	public float GetBestLapTime() {
		return BestLapTime;
	}
	
	public float GetCurrentLapTime() {
		return CurrentLapTime;
	}
	
	public int GetPosition() {
		return Position;
	}
	
	//the place it finished in, 0 until then.
	public int GetFinalPosition() {
		return FinalPosition;
	}
	
	public float GetTotalDistance() {
		return TotalDistance;
	}
}

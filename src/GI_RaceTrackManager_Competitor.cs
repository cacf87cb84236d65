using UnityEngine;

//one car in the race, as the track manager and the replay system know it.
public class GI_RaceTrackManager_Competitor {
	//fixed at the start (scene order); the replay streams are indexed by it.
	public int GameManagerID;
	public Car CarScript;
	public GI_RaceDriverAbstractController Controller;
	public GI_RaceTrackManager_CompetitorInfo Info;
}

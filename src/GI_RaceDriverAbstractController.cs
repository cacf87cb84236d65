using UnityEngine;

/// <summary>
/// The driver of one car: where the track manager lists it, its messages, its gear state and the
/// inputs the car reads every fixed step.
/// </summary>
public abstract class GI_RaceDriverAbstractController : MonoBehaviour {
	//this driver's index in the track manager's competitor list, which is kept in place order.
	public int TrackManagerID;
	
	public void DispatchGUIMessage(string text, float seconds) {
		GI_RaceTrackManager trackManager = GI_RaceTrackManager.Instance;
		if(trackManager == null || trackManager.RaceGUIManager == null)
			return;
		
		GI_GUIMessageInfo message = new GI_GUIMessageInfo();
		message.TheController = this;
		message.TheMessage = text;
		message.TheDuration = seconds;
		trackManager.RaceGUIManager.EnqueueMessage(message, GI_GUIMessagePriority.Normal);
	}
	
	//false once retired; active while the track manager has not listed it yet.
	public bool IsActive() {
		GI_RaceTrackManager trackManager = GI_RaceTrackManager.Instance;
		if(trackManager == null)
			return true;
		
		GI_RaceTrackManager_CompetitorInfo info = trackManager.GetCompetitorInfo(TrackManagerID);
		return info == null || info.GetStatus() != GI_RaceTrackManager_CompetitorStatus.Retired;
	}
	
	//Neutral while the countdown shows 3, 2 or 1; Engaged from GO on.
	public GI_RaceDriverController_GearStatus GetGearStatus() {
		GI_RaceTrackManager trackManager = GI_RaceTrackManager.Instance;
		if(trackManager != null && trackManager.GetRaceCountdown() > 0)
			return GI_RaceDriverController_GearStatus.Neutral;
		
		return GI_RaceDriverController_GearStatus.Engaged;
	}
	
	public float GetCurrentMPH() {
		return GetComponent<Car>().GetCurrentMPH();
	}
	
	//-1..1, negative brakes and reverses.
	public abstract float GetThrottle();
	
	//-1 (left) .. 1 (right).
	public abstract float GetSteering();
	
	//the handbrake.
	public abstract bool IsBraking();
}

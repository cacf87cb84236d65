using UnityEngine;

/// <summary>
/// Trigger volume that queues one camera when a collider of the target car enters, and reports
/// itself expired when that car leaves.
/// </summary>
public class GI_RaceCamera_Trigger : MonoBehaviour {
	private Transform Target = null; // we use this as a double-check to make sure the AI did not trigger the camera. Do not assign in the inspector
	private GI_RaceCameraManager CameraManager;
	private Collider Triggerer = null; // who triggered the camera? Only the target can see this camera
	private int CameraID = -1; // the camera we'll be asking to load
	
	// set the camera from which this camera was index was created
	public void SetCameraID( int i ){ CameraID = i; }
	public int GetCameraID( int i ){ return CameraID; }
	
	// set the camera manager of this helper for enqueuing purposes
	public void SetCameraManager( GI_RaceCameraManager manager ){ CameraManager = manager; }
	public GI_RaceCameraManager GetCameraManager(){ return CameraManager; }
	
	// set the target transform this camera helper was created for
	public void SetTarget( Transform go ){ Target = go; }
	public Transform GetTarget(){ return Target; }
	
	/// <summary>
	/// True whenever no car is inside, including before the first entry and after Expire.
	/// </summary>
	public bool HasExpired(){ return Triggerer == null; } // used to determine active status
	public void Expire(){ Triggerer = null; } // forces this camera trigger to expire, for making sure our camera gets reset manually if the trigger was not naturally broken
	
	// auto-enqueue this camera is we trigger it
	void OnTriggerEnter( Collider other ){
		// Only one triggerer at a time; entering again while occupied queues nothing.
		if( Target == null || CameraID == -1 || CameraManager == null || Triggerer != null ){ return; } // false alarm, already in use
		// Only colliders whose direct parent is Target count.
		if( other.transform.parent != Target ){ return; } // not one of our cars, should use hitbox tags instead
		// ok, transmit us to the camera list
		GI_RaceCamera_QueueEntry camQueue = new GI_RaceCamera_QueueEntry();
		camQueue.CameraType = GI_RaceCamera_CameraType.Trigger;
		camQueue.CameraIndex = CameraID;
		CameraManager.EnqueueCamera( camQueue );
		Triggerer = other; // store so we can figure out who tripped us up
	}
	
	// drop out of line if our trigger condition breaks
	void OnTriggerExit( Collider other ){
		if( Target == null || CameraID == -1 || CameraManager == null || Triggerer == null ){ return; } // false alarm, already in use
		if( other.transform.parent != Target ){ return; } // not one of our cars, should use hitbox tags instead
		// Clearing Triggerer lets the next entry queue the camera again.
		Triggerer = null; // empty trigger, forces this camera to loop back around eventually
	}
}

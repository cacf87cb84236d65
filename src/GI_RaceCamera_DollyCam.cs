using UnityEngine;

/// <summary>
/// Travels from its placed position toward an offset point on the target at Speed, and hands focus
/// off once within StopDistance.
/// </summary>
public class GI_RaceCamera_DollyCam : GI_RaceCamera_Base {
	public float Speed = 4.0f; // distance per second the camera travels
	public float StopDistance = 3.0f; // this is the override distance before the camera becomes stationary
	public Vector3 TargetOffset = Vector3.zero; // move the target point around slightly
	
	// if this is true then the camera turns to look toward the Target while it travels
	public bool LookAtTarget = false;
	
	private Vector3 ResetPosition = Vector3.zero; // used for this reset function
	private Quaternion ResetRotation = Quaternion.identity;
	
	protected override void Awake()
	{
		base.Awake ();
		// The scene placement is stored once and restored on every enable, so each activation
		// starts the run from the same point.
		ResetPosition = new Vector3( MyTransform.position.x, MyTransform.position.y, MyTransform.position.z );
		ResetRotation = new Quaternion( MyTransform.rotation.x, MyTransform.rotation.y, MyTransform.rotation.z, MyTransform.rotation.w );
	}
	
	protected override void OnEnable(){
		// need to reset the camera preposition so that it can be used repeatedly with intersertion logic
		base.OnEnable ();
		ResetCamera();
	}
	
	void ResetCamera()
	{
		MyTransform.position = ResetPosition;
		MyTransform.rotation = ResetRotation;
	}
	
	void LateUpdate(){
		if( Target == null ){
			return;
		}
		
		// calculate desired location
		Vector3 OffsetDirection = Target.TransformDirection( TargetOffset );
		Vector3 DesiredPos = Target.position + OffsetDirection;
		Vector3 camDirection = DesiredPos - MyTransform.position;
		float Distance = camDirection.magnitude;
		// move at speed
		float frameMove = Speed*Time.deltaTime;
		// At 4 units/s and 0.02 s per frame the move is 0.08 units; clamping to the remaining
		// distance prevents overshoot.
		if( frameMove > Distance ){
			frameMove = Distance; // stop at the target position
		}
		
		MyTransform.position += camDirection.normalized * frameMove;
		
		// Uses the distance before this frame's move; the handoff request repeats every frame
		// while inside StopDistance.
		if( Distance < StopDistance ){
			// we've reached the desired distance, hand off
			SurrenderFocus();
		}
		
		// orient the camera to look toward the target
		if( LookAtTarget ){
			Quaternion qTemp;
			qTemp = new Quaternion();
			qTemp.SetLookRotation( Target.position - MyTransform.position );
			MyTransform.rotation = qTemp;
		}
	}
}

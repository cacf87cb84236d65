using UnityEngine;

/// <summary>
/// Circles the target at a fixed offset and height, lifting higher while something other than the
/// target's own colliders is inside its trigger.
/// </summary>
public class GI_RaceCamera_CarOrbit : GI_RaceCamera_Base {
	public float InitialAngle; // starting rotation (degrees)
	public float OrbitSpeed; // degrees per second the camera rotates around
	public float Offset = 3.73f; // distance from target car
	public float Height = 2.03f; // distance from target car on height axis
	
	public float CarCollisionHeight = 4.0f;
	
	// we're going to be processing the desired rotation (actual angle), look at target, and current position each frame
	private float OrbitAngle;
	private float HeightTimer; // our time marker for the height predicates
	
	bool TriggerClear = true;
	
	void Start(){
		// set initial position and direction
		OrbitAngle = InitialAngle;
		// Starting at 300 makes the height lerp begin at the plain Height.
		HeightTimer = 300;
		
		// test for assigned transform
		if( Target == null ){
			Debug.Log("Auto Orbit Camera Error: A Target Game Object must be assigned.");
		}
	}
	
	void LateUpdate(){
		if( Target == null ){
			return;
		}
		
		// The wrap below runs at most once per frame, which holds while OrbitSpeed*deltaTime stays
		// under 360.
		OrbitAngle += OrbitSpeed * Time.deltaTime;
		// adjust extreme angles
		if( OrbitAngle > 360.0f ){
			OrbitAngle -= 360.0f;
		}else if( OrbitAngle < 0.0f ){
			OrbitAngle += 360.0f;
		}
		
		float CurHeight;
		// HeightTimer/300 goes from 0 to 1 over 300 physics steps (6 s at a 0.02 s fixed step),
		// rising to Height + CarCollisionHeight after a hit and coming back down once clear.
		if( TriggerClear ){
			CurHeight = Mathf.Lerp( Height + CarCollisionHeight, Height, Mathf.Clamp01(HeightTimer/300.0f) );
		}else{
			CurHeight = Mathf.Lerp( Height, Height + CarCollisionHeight, Mathf.Clamp01(HeightTimer/300.0f) );
		}
		
		// position the camera directly behind the car using given values
		Vector3 cameraPosition = Target.TransformDirection( new Vector3( 0.0f, CurHeight, -Offset ) );
		// The position is rebuilt behind the car every frame, so OrbitAngle acts as an absolute
		// angle, not a per-frame increment.
		MyTransform.position = Target.position + cameraPosition;
		
		// rotate once around the target in the Y axis (side steering)
		MyTransform.RotateAround( Target.position, Vector3.up, OrbitAngle );
		
		// orient the camera to look toward the target
		Quaternion qTemp;
		qTemp = new Quaternion();
		qTemp.SetLookRotation( Target.position - MyTransform.position );
		MyTransform.rotation = qTemp;
	}
	
	void FixedUpdate(){
		// to avoid bash angles, the height in abruptly changed, we'll use lerp to smooth it back into position using a time count-up
		HeightTimer++;
		// Counted from the hit that raised it, not the last contact; if the collider is still
		// there, OnTriggerStay raises the camera again.
		if( HeightTimer > 300 && !TriggerClear ){
			TriggerClear = true;
			HeightTimer = 0;
		}
	}
	
	void OnTriggerStay( Collider other ){
		// Colliders parented directly to the target car never raise the camera.
		if( other.transform.parent == Target ){
			return;
		}
		
		if( TriggerClear ){
			TriggerClear = false;
			HeightTimer = 0;
		}
	}
}

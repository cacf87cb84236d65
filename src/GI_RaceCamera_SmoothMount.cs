using UnityEngine;

public class GI_RaceCamera_SmoothMount : GI_RaceCamera_Base {
	public float RotationalDamping = 15.0f;
	public bool ResetOnEnable = true;
	
	// Use this for initialization
	void Start()
	{
		if( Target != null ){
			MyTransform.position = Target.position;// position obtained at runtime, safe to use transform
		}
	}
	
	protected override void OnEnable(){
		base.OnEnable ();
		if( Target != null && ResetOnEnable ){
			MyTransform.position = Target.position;// position obtained at runtime, safe to use transform
			MyTransform.rotation = Target.rotation;// position obtained at runtime, safe to use transform
		}
	}
	
	protected override void Update(){
		base.Update ();
		if( Target != null ){
			// The slerp covers RotationalDamping*deltaTime of the gap, 15*0.02 = 0.3 per frame.
			// With time stopped deltaTime is 0 and the slerp would never move, so it snaps
			// instead.
			if( Time.timeScale != 0 ){
				MyTransform.rotation = Quaternion.Slerp( MyTransform.rotation, Target.rotation, RotationalDamping * Time.deltaTime );
			}else{
				MyTransform.rotation = Target.rotation; // don't smooth this, it makes the game unplayable
			}
		}
	}
	
	void LateUpdate(){
		// popsition (not rotation) refactored to LateUpdate for syncing this camera with the others
		if(Target){
			MyTransform.position = Target.position;
		}
	}
}

/*
 * Leaves the camera where it stands and, when TrackTarget is set, turns it every late frame to
 * face Target.
 */
using UnityEngine;

public class GI_RaceCamera_StaticCam : GI_RaceCamera_Base {
	public bool TrackTarget = true;
	
	void LateUpdate(){
		// follow target no matter what
		if(!Target){
			return;
		}
		
		if( TrackTarget ){
			Quaternion qTemp;
			qTemp = new Quaternion();
			qTemp.SetLookRotation( Target.position - MyTransform.position );
			MyTransform.rotation = qTemp;
		}
	}
}

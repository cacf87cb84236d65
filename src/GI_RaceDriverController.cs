using UnityEngine;

//the player's driver, read from the input axes and buttons.
public class GI_RaceDriverController : GI_RaceDriverAbstractController {
	public override float GetThrottle() {
		return Input.GetAxis("Vertical");
	}
	
	public override float GetSteering() {
		return Input.GetAxis("Horizontal");
	}
	
	public override bool IsBraking() {
		return Input.GetButton("Jump");
	}
	
	//true when a connected joystick is a steering wheel.
	public bool IsUsingWheel() {
		string[] joysticks = Input.GetJoystickNames();
		if(joysticks == null)
			return false;
		
		foreach(string joystick in joysticks) {
			if(joystick != null && joystick.ToLower().Contains("wheel"))
				return true;
		}
		return false;
	}
}

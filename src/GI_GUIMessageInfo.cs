using UnityEngine;

//holds a message to show on screen.
public class GI_GUIMessageInfo {
	//the controller the message belongs to.
	public GI_RaceDriverAbstractController TheController;
	
	//the text of the message.
	public string TheMessage;
	
	//how long to show it for.
	public float TheDuration;
}

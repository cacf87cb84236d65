using UnityEngine;

/* GI_QuickRaceGUIManager
 * Same as GI_RaceGUIManager, manages all GUI elements relevant to the QuickRace(main menu) scene.
 */
[ExecuteInEditMode]
public class GI_QuickRaceGUIManager : MonoBehaviour {
	//public variables.
	
	//Holds which fit mode this GUInterface is using.
	public GI_GUIResultsFitMode FitMode;
	
	//The reference skin we'll use for GUI elements.
	public GUISkin MySkin;
	
	//Holds our background texture.
	public Texture2D BackgroundTexture;
	
	//Used for offsetting GUI elements.
	float Offset;
	
	//Main gui function, displays and performs its functions accordingly.
	void OnGUI() {
		
		// Set on every OnGUI call so the cursor stays visible.
		Screen.showCursor=true;
		
		GUI.skin=MySkin;
		
		float TempHeightRef=Screen.height;
		
		if(FitMode==GI_GUIResultsFitMode.Offset) {
			// Offset mode keeps a 1920x1280 (3:2) frame at full width; a 1920x1080 screen gives a
			// height of 1280 and an offset of -100.
			TempHeightRef=1280*((float)Screen.width/1920);
			// Centers the frame vertically; the offset goes negative when the frame is taller than
			// the screen, cropping top and bottom.
			Offset=(Screen.height-TempHeightRef)/2;
		} else {
			TempHeightRef=Screen.height;
			Offset=0;
		}
		
		///if we have a background texture
		if(BackgroundTexture) {
			//draw it
			Rect BackgroundRect=new Rect(0,Offset,Screen.width,TempHeightRef);
			GUI.DrawTexture(BackgroundRect,BackgroundTexture);
		}
	}
}

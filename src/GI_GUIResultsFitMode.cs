//how a GUI fits its background to the screen.
public enum GI_GUIResultsFitMode {
	Offset,	//a 3:2 frame at full width, centred vertically
	Stretch	//the whole screen
}

//the kinds of camera that can be queued on the camera manager.
public enum GI_RaceCamera_CameraType {
	Trigger
}

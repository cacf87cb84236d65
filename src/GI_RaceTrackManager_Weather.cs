//the state of the track surface.
public enum GI_RaceTrackManager_Weather {
	Dry,
	Wet
}

//the light the track is raced in.
public enum GI_RaceTrackManager_TimeOfDay {
	Day,
	LateDay,
	Night
}

//how far one sees on the track.
public enum GI_RaceTrackManager_Visibility {
	Normal,
	Clear,
	LightFog,
	HeavyFog
}

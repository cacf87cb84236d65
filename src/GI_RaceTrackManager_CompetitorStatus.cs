//where a competitor stands in the race; Invalid names no competitor at all.
public enum GI_RaceTrackManager_CompetitorStatus {
	Invalid,
	Racing,
	Retired,
	Finished
}

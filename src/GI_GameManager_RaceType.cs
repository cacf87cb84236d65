//the kinds of race the game manager can start.
public enum GI_GameManager_RaceType {
	Cinematic,
	Race,
	QuickRace,
	Qualify,
	Replay
}

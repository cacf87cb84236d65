//Game: a car of the field, Player: the player's car, Playback: moved by the replay.
public enum GI_CarMode {
	Game,
	Player,
	Playback
}

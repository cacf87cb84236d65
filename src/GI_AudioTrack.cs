//the mixer tracks the audio manager keeps a volume for.
public enum GI_AudioTrack {
	Music,
	Scene,
	Track1
}

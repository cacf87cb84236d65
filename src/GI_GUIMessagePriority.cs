//a High message replaces the one on screen at once, a Normal one about another driver waits its turn.
public enum GI_GUIMessagePriority {
	Normal,
	High
}

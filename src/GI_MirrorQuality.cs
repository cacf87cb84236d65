//the "Mirror Quality" preference; OFF (0) hides the rear view mirror.
public enum GI_MirrorQuality {
	OFF,
	Low,
	Medium,
	High
}

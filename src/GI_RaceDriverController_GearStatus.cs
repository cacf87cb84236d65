//Neutral holds the car still (the countdown), Engaged lets it drive.
public enum GI_RaceDriverController_GearStatus {
	Neutral,
	Engaged
}

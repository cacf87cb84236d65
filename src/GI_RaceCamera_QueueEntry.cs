//a camera waiting in the camera manager's queue.
public class GI_RaceCamera_QueueEntry {
	public GI_RaceCamera_CameraType CameraType;
	public int CameraIndex;
}

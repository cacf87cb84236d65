using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs the scene's race cameras, one active at a time: the start sequence first when the game
/// manager asks for it, then the race view, with trigger cameras taking over while their trigger
/// holds. Sits on the rear-view mirror camera, which leaves out the focused car's own renderers.
/// </summary>
public class GI_RaceCameraManager : MonoBehaviour {
	public static GI_RaceCameraManager Instance;
	
	public GI_RaceCamera_Base RaceCamera;
	public GI_RaceCamera_Base[] StartSequenceCameras = new GI_RaceCamera_Base[0];
	public GI_RaceCamera_Base[] TriggerCameras = new GI_RaceCamera_Base[0];
	//the trigger volume of each trigger camera, same index.
	public GI_RaceCamera_Trigger[] CameraTriggers = new GI_RaceCamera_Trigger[0];
	
	//seconds the screen takes to fade in from black.
	public float FadeTime = 1.0f;
	
	private Queue<GI_RaceCamera_QueueEntry> CameraQueue = new Queue<GI_RaceCamera_QueueEntry>();
	private GI_RaceCamera_Base ActiveCamera;
	private int ActiveTrigger = -1;
	private int SequenceIndex = -1;
	private bool SequenceRunning;
	private float StartTime;
	private Transform PlayerCar;
	private List<Renderer> MirrorRenderers = new List<Renderer>();
	
	void Awake() {
		Instance = this;
		StartTime = Time.time;
	}
	
	void OnDestroy() {
		if(Instance == this)
			Instance = null;
	}
	
	void Start() {
		PlayerCar = FindFocusedCar();
		
		for(int i = 0; i < CameraTriggers.Length; i++) {
			CameraTriggers[i].SetCameraID(i);
			CameraTriggers[i].SetCameraManager(this);
			CameraTriggers[i].SetTarget(PlayerCar);
		}
		
		SetActive(RaceCamera, false);
		foreach(GI_RaceCamera_Base cam in StartSequenceCameras)
			SetActive(cam, false);
		foreach(GI_RaceCamera_Base cam in TriggerCameras)
			SetActive(cam, false);
		
		SequenceRunning = GI_GameManager.Instance != null && GI_GameManager.Instance.PlayStartSequence;
		NextCamera();
		RefreshRearViewMirrorRenderers();
	}
	
	void Update() {
		// a queued trigger camera takes over the race view, and an expired one gives way.
		if(ActiveCamera == RaceCamera && CameraQueue.Count > 0)
			NextCamera();
		else if(ActiveTrigger >= 0 && CameraTriggers[ActiveTrigger].HasExpired())
			NextCamera();
	}
	
	private static void SetActive(GI_RaceCamera_Base cam, bool active) {
		if(cam)
			cam.gameObject.SetActive(active);
	}
	
	private static Transform FindFocusedCar() {
		foreach(Car car in FindObjectsOfType<Car>()) {
			if(car.HasFocus())
				return car.transform;
		}
		return null;
	}
	
	public void EnqueueCamera(GI_RaceCamera_QueueEntry entry) {
		CameraQueue.Enqueue(entry);
	}
	
	//activates the next queued trigger camera still triggered, else the next start sequence camera, else the race view.
	public void NextCamera() {
		while(CameraQueue.Count > 0) {
			GI_RaceCamera_QueueEntry entry = CameraQueue.Dequeue();
			if(entry.CameraType == GI_RaceCamera_CameraType.Trigger && !CameraTriggers[entry.CameraIndex].HasExpired()) {
				ActiveTrigger = entry.CameraIndex;
				Activate(TriggerCameras[entry.CameraIndex]);
				return;
			}
		}
		ActiveTrigger = -1;
		
		if(SequenceRunning) {
			SequenceIndex++;
			if(SequenceIndex < StartSequenceCameras.Length) {
				Activate(StartSequenceCameras[SequenceIndex]);
				return;
			}
			SequenceRunning = false;
		}
		
		Activate(RaceCamera);
	}
	
	private void Activate(GI_RaceCamera_Base cam) {
		if(cam == ActiveCamera)
			return;
		
		SetActive(ActiveCamera, false);
		ActiveCamera = cam;
		if(!cam)
			return;
		
		cam.SetCameraManager(this);
		if(cam.TargetOverrideInRaceMode && PlayerCar)
			cam.Target = PlayerCar;
		
		GI_RaceTrackManager track = GI_RaceTrackManager.Instance;
		if(track) {
			cam.SetTrackConditions(track.TimeOfDay, track.Visibility, track.Weather, track.WeatherTransform);
			if(track.RaceGUIManager)
				track.RaceGUIManager.SetGUILayout(cam.ShowGauges, cam.ShowRaceStats, cam.ShowMirror);
		}
		
		cam.gameObject.SetActive(true);
	}
	
	public GI_RaceCamera_Base GetActiveCamera() {
		return ActiveCamera;
	}
	
	public float GetScreenFade() {
		return Mathf.Clamp01(1.0f - (Time.time - StartTime) / FadeTime);
	}
	
	//collects the focused car's active renderers again, after a damage model has changed.
	public void RefreshRearViewMirrorRenderers() {
		MirrorRenderers.Clear();
		Transform car = FindFocusedCar();
		if(car)
			MirrorRenderers.AddRange(car.GetComponentsInChildren<Renderer>());
	}
	
	void OnPreRender() {
		foreach(Renderer r in MirrorRenderers)
			r.enabled = false;
	}
	
	void OnPostRender() {
		foreach(Renderer r in MirrorRenderers)
			r.enabled = true;
	}
}

using UnityEngine;

/// <summary>
/// Persistent game state: the race type, the player's choices and the scene flow between the main
/// menu and the race tracks. Kept across scene loads; a second copy removes itself.
/// </summary>
public class GI_GameManager : MonoBehaviour {
	public static GI_GameManager Instance;
	
	public bool RenderRaceGUI = true;
	public bool PlayStartSequence = false;
	public GI_GameManager_RaceType RaceType = GI_GameManager_RaceType.Race;
	
	//the replay file to play, found under Application.dataPath/Replays; a race saves to this name.
	public string replayFile = "replaytmp.rdat";
	
	//the scene holding GI_QuickRaceGUIManager.
	public string MainMenuScene = "MainMenu";
	//the track scene of each race, indexed by CurrentRaceIndex.
	public string[] RaceScenes = new string[] { "Track" };
	public int CurrentRaceIndex = 0;
	
	public string PlayerName = "Player";
	public string[] PlayerPrefabNames = new string[] { "Car" };
	public int CurrentPlayerPrefabIndex = 0;
	
	void Awake() {
		if(Instance != null && Instance != this) {
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	void OnDestroy() {
		if(Instance == this)
			Instance = null;
	}
	
	public void ShowMainMenu() {
		Application.LoadLevel(MainMenuScene);
	}
	
	//the cinematic scenes turn the race GUI off and the start sequence on, a race turns them back.
	public void StartRace(GI_GameManager_RaceType type) {
		RaceType = type;
		RenderRaceGUI = true;
		PlayStartSequence = false;
		Application.LoadLevel(RaceScenes[GetCurrentRaceIndex()]);
	}
	
	public string GetPlayerName() {
		return PlayerName;
	}
	
	public string GetPlayerPrefabName(int i) {
		return PlayerPrefabNames[i];
	}
	
	public int GetCurrentPlayerPrefabIndex() {
		return CurrentPlayerPrefabIndex;
	}
	
	public int GetCurrentRaceIndex() {
		return CurrentRaceIndex;
	}
}

using UnityEngine;

/// <summary>
/// Entry point for the default scene
/// </summary>
public class GI_SceneManager_Default : MonoBehaviour
{
    private GI_GameManager GameManager;
    private GI_AudioManager AudioManager;

    void Awake()
    {
        GameManager = GI_GameManager.Instance;
        AudioManager = GI_AudioManager.Instance;

		// Cinematic mode with the race GUI hidden, so this scene uses the start sequence instead
		// of race play.
		if(GameManager != null)
		{
			// enter into cut-scene mode
			GameManager.RenderRaceGUI = false;
			GameManager.PlayStartSequence = true;
			GameManager.RaceType = GI_GameManager_RaceType.Cinematic;
		}
		
		if(AudioManager != null)
		{
			AudioManager.SetTrackVolume(GI_AudioTrack.Music, 1f);
			// Unlike the closing credits, scene ambience stays at full volume here.
			AudioManager.SetTrackVolume(GI_AudioTrack.Scene, 1f);
			AudioManager.SetTrackVolume(GI_AudioTrack.Track1, 0f); // no engine noise here, just the lovely music!
			
			AudioManager.PlayMusic("Game Music 1", 3f, true);
		}
    }
}// end GI_SceneManager_Default.

using UnityEngine;

/// <summary>
/// Entry point for the closing credits scene
/// </summary>
public class GI_SceneManager_ClosingCredits : MonoBehaviour
{
    private GI_GameManager GameManager;
    private GI_AudioManager AudioManager;

    void Awake()
    {
        GameManager = GI_GameManager.Instance;
        AudioManager = GI_AudioManager.Instance;

		if(GameManager != null)
		{
			// enter into cut-scene mode
			GameManager.RenderRaceGUI = false;
			// Same cinematic setup as the default scene. Only the mixer levels and the song
			// differ.
			GameManager.PlayStartSequence = true;
			GameManager.RaceType = GI_GameManager_RaceType.Cinematic;
		}
		
		if(AudioManager != null)
		{
			AudioManager.SetTrackVolume(GI_AudioTrack.Music, 1f);
			// Scene and Track1 are muted so only the music track is heard during the credits.
			AudioManager.SetTrackVolume(GI_AudioTrack.Scene, 0f); // no environment noise here
			AudioManager.SetTrackVolume(GI_AudioTrack.Track1, 0f); // no engine noise either
			
			// The 3 and the true flag match the default scene's call.
			AudioManager.PlayMusic("GI Racing Song", 3f, true);
		}
    }
}//end GI_SceneManager_ClosingCredits.

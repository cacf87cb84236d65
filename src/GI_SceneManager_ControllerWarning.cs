using UnityEngine;
using System.Collections;

/// <summary>
/// Entry point for the controller warning scene
/// </summary>
public class GI_SceneManager_ControllerWarning : MonoBehaviour 
{
    public Material FadeOutMaterial;

	// Use this for initialization
	void Start () 
	{
		// Starting fully opaque black hides the first frame before the fade-in coroutine runs.
		if(FadeOutMaterial != null)
			FadeOutMaterial.SetColor("_Color", new Color(0, 0, 0, 1));
		
		StartCoroutine(ShowMessage());
    }// end GI_SceneManager_ControllerWarning::Start.

	/// <summary>
	/// Runs in order: fade in for fadeTime, hold for up to displayTime, fade out for fadeTime, then
	/// open the main menu. A key press only shortens the hold.
	/// </summary>
	IEnumerator ShowMessage()
	{
		float fadeTime = 2f;
		float displayTime = 5f;
		
		// slowly fade into the program
		float timer = 0f;	
		while(timer < fadeTime)
        {            
            // Uses scaled time, so with a time scale of 0 the timer never grows and the sequence
            // never ends.
            timer += Time.deltaTime;

            if(FadeOutMaterial != null)
                FadeOutMaterial.SetColor("_Color", new Color(0, 0, 0, 1f - Mathf.Clamp01(timer / fadeTime) ));
            
            yield return null;
        }
        
        // display the message until duration is up or until they press a key
        timer = 0f;
        while(timer < displayTime)
        {            
            if( Input.anyKeyDown )
                break;
            
            timer += Time.deltaTime;
            
            yield return null;
        }
        
        // slowly fade into the program
		timer = 0f;	
		while(timer < fadeTime)
        {            
            timer += Time.deltaTime;

            if(FadeOutMaterial != null)
                FadeOutMaterial.SetColor("_Color", new Color(0, 0, 0, Mathf.Clamp01(timer / fadeTime)));
            
            yield return null;
        }
        
        if(GI_GameManager.Instance != null)
        {
            // Called only after the fade-out finishes, so the screen is black when the menu loads.
            GI_GameManager.Instance.ShowMainMenu();
        }
	}//end GI_ControllerWarning::ShowMessage.
	
}// end GI_SceneManager_ControllerWarning.

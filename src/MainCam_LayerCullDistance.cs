using UnityEngine;

public class MainCam_LayerCullDistance : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Indexed by layer number; an entry of 0 keeps the camera's far clip plane for that layer.
		float[] layers = new float[32];
		
		layers[17] = 200; // Props
		layers[19] = 200; // Signs
		
		camera.layerCullDistances = layers;
	}
}

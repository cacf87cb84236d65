using UnityEngine;

public class RearViewCam_LayerCullDistance : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Indexed by layer number; 0 keeps the far clip plane, so only the listed layers are
		// culled closer.
		float[] layers = new float[32];
		
		layers[8] = 200; // Vehicles
		layers[17] = 50; // Props
		layers[18] = 30; // Armco
		layers[19] = 20; // Signs
		
		camera.layerCullDistances = layers;
	}
}

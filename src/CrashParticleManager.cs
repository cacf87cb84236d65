using UnityEngine;

/// <summary>
/// Scene singleton that throws sparks from its particle emitter where a car hits something, more
/// for a harder hit.
/// </summary>
public class CrashParticleManager : MonoBehaviour {
	public static CrashParticleManager Instance;
	
	//sparks per unit of hit strength: a big crash (1000) gives 50.
	public float ParticlesPerStrength = 0.05f;
	
	private ParticleEmitter Sparks;
	
	void Awake() {
		Instance = this;
		Sparks = GetComponentInChildren<ParticleEmitter>();
	}
	
	void OnDestroy() {
		if(Instance == this)
			Instance = null;
	}
	
	public void AddCollision(Vector3 point, float strength) {
		if(Sparks == null)
			return;
		
		Sparks.transform.position = point;
		Sparks.Emit(Mathf.CeilToInt(strength * ParticlesPerStrength));
	}
}

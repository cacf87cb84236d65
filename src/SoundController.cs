using UnityEngine;
using System.Collections;

/// <summary>
/// The sounds of one car, all on the Track1 mixer track: skid, off-road rumble and metal screech
/// loops, and the warning lights, crash and kerb sounds.
/// </summary>
public class SoundController : MonoBehaviour {
	public AudioClip SkidSound;
	public AudioClip OffRoadSound;
	public AudioClip MetalScreechSound;
	public AudioClip KerbHitSound;
	public AudioClip WarningLightsSound;
	public AudioClip BigCrashSound;
	public AudioClip SmallCrashSound;
	
	private AudioSource SkidSource;
	private AudioSource OffRoadSource;
	private AudioSource MetalScreechSource;
	private AudioSource KerbHitSource;
	private AudioSource WarningLightsSource;
	private AudioSource BigCrashSource;
	private AudioSource SmallCrashSource;
	
	void Awake() {
		SkidSource = AddSource(SkidSound, true);
		OffRoadSource = AddSource(OffRoadSound, true);
		MetalScreechSource = AddSource(MetalScreechSound, true);
		KerbHitSource = AddSource(KerbHitSound, false);
		WarningLightsSource = AddSource(WarningLightsSound, false);
		BigCrashSource = AddSource(BigCrashSound, false);
		SmallCrashSource = AddSource(SmallCrashSound, false);
	}
	
	private AudioSource AddSource(AudioClip clip, bool loop) {
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.loop = loop;
		source.playOnAwake = false;
		return source;
	}
	
	private float TrackVolume() {
		if(GI_AudioManager.Instance != null)
			return GI_AudioManager.Instance.GetTrackVolume(GI_AudioTrack.Track1);
		return 1.0f;
	}
	
	//switches a looping sound on at the given volume, or off.
	private void SetLoop(AudioSource source, bool on, float volume) {
		if(source.clip == null)
			return;
		
		if(on) {
			source.volume = volume * TrackVolume();
			if(!source.isPlaying)
				source.Play();
		} else if(source.isPlaying) {
			source.Stop();
		}
	}
	
	private void PlayOnce(AudioSource source, float volume) {
		if(source.clip == null)
			return;
		
		source.volume = volume * TrackVolume();
		source.Play();
	}
	
	public void Skid(bool on, float volume) {
		SetLoop(SkidSource, on, volume);
	}
	
	public void PlayOffRoad(bool on, float volume) {
		SetLoop(OffRoadSource, on, volume);
	}
	
	public void PlayMetalScreech(bool on, float volume) {
		SetLoop(MetalScreechSource, on, volume);
	}
	
	public void PlayWarningLights() {
		PlayOnce(WarningLightsSource, 1.0f);
	}
	
	public void PlayBigCrash(float volume) {
		PlayOnce(BigCrashSource, volume);
	}
	
	public void PlaySmallCrash(float volume) {
		PlayOnce(SmallCrashSource, volume);
	}
	
	//plays the kerb sound and waits for it to end; a hit while it plays starts nothing.
	public IEnumerator PlayKerbHit() {
		if(KerbHitSource.clip == null || KerbHitSource.isPlaying)
			yield break;
		
		PlayOnce(KerbHitSource, 1.0f);
		while(KerbHitSource.isPlaying)
			yield return null;
	}
}

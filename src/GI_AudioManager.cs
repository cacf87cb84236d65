using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Persistent audio player: music with a fade-in and one-shot sounds, each on a mixer track whose
/// volume applies at once to what plays on it. Clips are found by name in Clips.
/// </summary>
public class GI_AudioManager : MonoBehaviour {
	public static GI_AudioManager Instance;
	
	//the clips the game plays, found by name.
	public AudioClip[] Clips = new AudioClip[0];
	
	private float[] TrackVolumes = new float[] { 1.0f, 1.0f, 1.0f };
	
	private AudioSource MusicSource;
	private float MusicFade = 1.0f;
	
	//one-shots still playing, so a track volume change reaches them.
	private class PlayingSound {
		public AudioSource Source;
		public float Volume;
		public GI_AudioTrack Track;
	}
	private List<PlayingSound> Sounds = new List<PlayingSound>();
	
	void Awake() {
		if(Instance != null && Instance != this) {
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
		MusicSource = gameObject.AddComponent<AudioSource>();
	}
	
	void OnDestroy() {
		if(Instance == this)
			Instance = null;
	}
	
	public float GetTrackVolume(GI_AudioTrack track) {
		return TrackVolumes[(int)track];
	}
	
	public void SetTrackVolume(GI_AudioTrack track, float volume) {
		TrackVolumes[(int)track] = volume;
		
		if(track == GI_AudioTrack.Music && MusicSource != null)
			MusicSource.volume = MusicFade * volume;
		
		Sounds.RemoveAll(s => !s.Source);
		foreach(PlayingSound sound in Sounds) {
			if(sound.Track == track)
				sound.Source.volume = sound.Volume * volume;
		}
	}
	
	public void SetMasterVolume(float volume) {
		AudioListener.volume = volume;
	}
	
	private AudioClip FindClip(string name) {
		foreach(AudioClip clip in Clips) {
			if(clip != null && clip.name == name)
				return clip;
		}
		Debug.Log("Audio Manager: no clip named " + name);
		return null;
	}
	
	//plays the named clip as music, fading in from silence over fadeTime seconds.
	public void PlayMusic(string name, float fadeTime, bool loop) {
		AudioClip clip = FindClip(name);
		if(clip == null)
			return;
		
		StopAllCoroutines();
		MusicSource.Stop();
		MusicSource.clip = clip;
		MusicSource.loop = loop;
		MusicFade = 0.0f;
		MusicSource.volume = 0.0f;
		MusicSource.Play();
		StartCoroutine(FadeInMusic(fadeTime));
	}
	
	private IEnumerator FadeInMusic(float fadeTime) {
		float timer = 0.0f;
		while(timer < fadeTime) {
			timer += Time.deltaTime;
			MusicFade = Mathf.Clamp01(timer / fadeTime);
			MusicSource.volume = MusicFade * GetTrackVolume(GI_AudioTrack.Music);
			yield return null;
		}
		MusicFade = 1.0f;
		MusicSource.volume = GetTrackVolume(GI_AudioTrack.Music);
	}
	
	//plays the named clip once at a position; its object is gone when the clip ends.
	public void Play(string name, Vector3 position, float volume, GI_AudioTrack track) {
		AudioClip clip = FindClip(name);
		if(clip == null)
			return;
		
		GameObject soundObject = new GameObject(name);
		soundObject.transform.position = position;
		AudioSource source = soundObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume * GetTrackVolume(track);
		source.Play();
		Destroy(soundObject, clip.length);
		
		PlayingSound sound = new PlayingSound();
		sound.Source = source;
		sound.Volume = volume;
		sound.Track = track;
		Sounds.Add(sound);
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

using ICSharpCode.SharpZipLib.BZip2;

// Denote as event types.
// WheelDrift not included, can get the information generically from this object
public enum GI_Replay_EventType
{
	FrontBodyDamage,
	RearBodyDamage,
	LeftBodyDamage,
	RightBodyDamage,
	CrashParticles,
	SmallCrashSound,
	BigCrashSound
};

// Simple racing replay system.
public enum GI_ReplaySystem_Mode
{
	Play ,
	Record 
} // end GI_ReplaySystem_Mode.

/// <summary>
/// Key for a replay stream.
/// </summary>
public class GI_ReplayStreamKey
{
	/// <summary>
	/// Number of the Advance call this key was taken on, not its index in the stream; with the
	/// default frequency of 5, keys fall on frames 4, 8, 12 and so on.
	/// </summary>
	public int Frame;

	public Vector3 Position;
	public Vector3 Velocity;
	public Quaternion Rotation;

	public float Steering;
	public float Throttle;
	public bool HandBrake;
	public float EngineRPM;
	
} // end GI_ReplayStreamKey.

/// <summary>
/// Key for a replay event key.
/// </summary>
public class GI_ReplayEventKey
{
	public GI_Replay_EventType Type = GI_Replay_EventType.FrontBodyDamage;
	/// <summary>
	/// Defaults of -1 mark an event not yet stamped; Advance sets Frame when it moves the key out
	/// of the pending list.
	/// </summary>
	public int StreamIndex = -1;
	public int Frame = -1;
	public GI_ReplayEventKey(GI_Replay_EventType type, int streamIndex)
	{
		Type = type;
		StreamIndex = streamIndex;
	} // end GI_ReplayEventKey.
	
} // end GI_ReplayEventKey.

public class GI_ReplayEvent_BodyDamage : GI_ReplayEventKey
{
	public GI_ReplayEvent_BodyDamage(GI_Replay_EventType type, int streamIndex) : base (type, streamIndex)
	{
	} // end GI_ReplayEvent_BodyDamage.	
}

public class GI_ReplayEvent_CrashParticles : GI_ReplayEventKey
{
	public Vector3 CollisionPos;
	public float Strength;
	
	public GI_ReplayEvent_CrashParticles(GI_Replay_EventType type, int streamIndex, Vector3 colPos, float strength) : base (type, streamIndex)
	{
		CollisionPos = colPos;
		Strength = strength;
	} // end GI_ReplayEvent_CrashParticles.
	
} // end GI_ReplayEvent_CrashParticles.

public class GI_ReplayEvent_CrashSound : GI_ReplayEventKey
{
	public float Volume;
	
	public GI_ReplayEvent_CrashSound(GI_Replay_EventType type, int streamIndex, float volume) : base (type, streamIndex)
	{
		Volume = volume;
	} // end GI_ReplayEvent_CrashSound.	
} // end GI_ReplayEvent_CrashSound.	

public class GI_RacingReplaySystem
{	
	private CrashParticleManager MyCrashParticleManager;
	
	// a list of a lists, each list being a key stream
	private List<List<GI_ReplayStreamKey>> _replayStreams = new List<List<GI_ReplayStreamKey>>();
	// our list of events
	private List<GI_ReplayEventKey> _eventStream = new List<GI_ReplayEventKey>();
	// our list of pending events (collision magnitude must be computed first)
	private List<GI_ReplayEventKey> _pendingEvents = new List<GI_ReplayEventKey>();

	/// <summary>
	/// Counts every Advance call, sampled or not; event keys are stamped with this value and
	/// compared against it on playback.
	/// </summary>
	private int _frameNumber;
	private int _frameCounter;
	/// <summary>
	/// Index of the key being played in each stream; interpolation blends this key with the next
	/// one.
	/// </summary>
	private int _playHead;
	/// <summary>
	/// Index into _eventStream of the next event to fire; it moves forward during play and backward
	/// when seeking back.
	/// </summary>
	private int _eventHead;
	private int _totalFrameCount;
	private bool _isPaused;	
	private bool _initialized;
	
	// a list of references to the competitors, necessary when applying replay events and streams
	private List<GI_RaceTrackManager_Competitor> _competitors = new List<GI_RaceTrackManager_Competitor>();
	
	private GI_ReplaySystem_Mode _mode = GI_ReplaySystem_Mode.Record; // open for changes
	
	/// <summary>
	/// Advance takes a sample every (_sampleFrequency - 1) calls, so the default of 5 records one
	/// key every 4 frames.
	/// </summary>
	private int _sampleFrequency = 5; // open for changes
	
	// constructor
	public GI_RacingReplaySystem(){}
	
	public bool isPaused
	{
		get
		{
			if(_mode == GI_ReplaySystem_Mode.Play)
				return _isPaused;
			
			// can't be paused if we're recording :p
			return false;
		}
	}
	
	/// <summary>
	/// Runs only once per instance; a second call returns false and leaves the mode and counters as
	/// they were.
	/// </summary>
	public bool Initialize(GI_ReplaySystem_Mode m)
	{
		if(_initialized)
			return false;
		
		_mode = m;
			
		_totalFrameCount = 0;
		_playHead = 0;	
		_eventHead = 0;
		_frameCounter = 0;
		_frameNumber = 0;
		_initialized = true;
		
		MyCrashParticleManager = CrashParticleManager.Instance;
		
		return true;
	}// end GI_RacingReplaySystem::Initialize.
	
	/// <summary>
	/// Pauses the whole game through Time.timeScale and mutes master audio, not only the replay.
	/// </summary>
	public void Stop()
	{		
		_isPaused = true;
		
		Time.timeScale = 0f;
		
		if(GI_AudioManager.Instance != null)
		{
			GI_AudioManager.Instance.SetMasterVolume( 0f );	
		}
	}//end GI_RacingReplaySystem::Stop.
	
	public void Play()
	{
		_isPaused = false;
		
		Time.timeScale = 1f;
		
		if(GI_AudioManager.Instance != null)
		{
			GI_AudioManager.Instance.SetMasterVolume( 1f );	
		}		
	}//end GI_RacingReplaySystem::Play.
	
	/// <summary>
	/// Has effect only before Initialize and only in Record mode, and only for 1 to 10; any other
	/// call is ignored. Saved files carry their own rate, which LoadCompressed applies.
	/// </summary>
	public void SetSampleFrequency(int rate)
	{
		if(_initialized == true || _mode != GI_ReplaySystem_Mode.Record)
			return;
		
		if(rate < 1 || rate > 10)
			return;
		
		_sampleFrequency = rate;
	}//end GI_ReplaySystem::SetSampleFrequency.
	
	public int GetSampleFrequency()
	{
		return _sampleFrequency;
	}//end GI_ReplaySystem::GetSampleFrequency.

	// associate a competitor with this replay system
	public void RegisterCompetitor(GI_RaceTrackManager_Competitor competitor)
	{
		// In Record mode each competitor gets an empty stream at the same moment. Playback streams
		// come from LoadCompressed, so Play mode only keeps the reference.
		if(_mode == GI_ReplaySystem_Mode.Record)
		{
			_competitors.Add(competitor);
			_replayStreams.Add(new List<GI_ReplayStreamKey>());
		}
		else if(_mode == GI_ReplaySystem_Mode.Play)
			_competitors.Add(competitor);
	}// end GI_ReplaySystem::RegisterCompetitor.
	
	// called after all the competitors have registered themselves, configures internal competitor record for replay use.
	public void InitializeStreams()
	{	
		// Sorting by GameManagerID makes list positions match stream indices, because streams are
		// looked up by GameManagerID and damage events use StreamIndex as a list position.
		_competitors.Sort(
			delegate(GI_RaceTrackManager_Competitor c1, GI_RaceTrackManager_Competitor c2)
			{
				return c1.GameManagerID.CompareTo(c2.GameManagerID);
			});
		
		// best guess I can do to obtain correct audio state
		if(_mode == GI_ReplaySystem_Mode.Play)
		{
			// Seeking away and back applies key 0 as a paused state, so the cars start in their
			// recorded pose. SeekToFrame returns early when the frame equals _playHead, so seeking
			// straight to 0 would do nothing.
			SeekToFrame(1);
			SeekToFrame(0);
		}
	}// end GI_RacingReplaySystem::InitializeStreams.
	
	// adds a key to our pending events list. Pending events can be handled
	// after running replay so that we can get the correct speed and magnitude for events like collision particles
	public void RegisterEvent(GI_ReplayEventKey key)
	{
		_pendingEvents.Add(key);		
	}// end GI_RacingReplaySystem::RegisterEvent.
	
	public void Advance() 
	{
		if(!Application.isPlaying || GI_GameManager.Instance == null || GI_RaceTrackManager.Instance == null)
			return;
		
		GI_GameManager gm = GI_GameManager.Instance;

		_frameNumber++;
		
		List<GI_ReplayStreamKey> stream = null;
		
		// in recording mode we're polling from our competitors
		if(_mode == GI_ReplaySystem_Mode.Record 
			&& (gm.RaceType == GI_GameManager_RaceType.Race || gm.RaceType == GI_GameManager_RaceType.QuickRace))
		{
			_frameCounter++;
			// Fires when the counter reaches rate - 1. With rate 5 the counter runs 1, 2, 3, 4 and
			// then resets, giving one key every 4 Advance calls.
			if(_frameCounter >= _sampleFrequency-1)
			{
				// save a frame, we don't want duplicates for interpolation reasons
				_frameCounter = 0;
				
				_totalFrameCount++;

				for(int i = 0; i < _competitors.Count; i++)
				{
					GI_RaceTrackManager_Competitor comp = _competitors[i];
					
					// if this competitor isn't an AI or human being, don't bother
					if(comp == null || comp.GameManagerID >= _replayStreams.Count || comp.CarScript == null || comp.Controller == null)
						continue;
					
					stream = _replayStreams[comp.GameManagerID];
					
					GI_ReplayStreamKey key = new GI_ReplayStreamKey();
					
					key.Frame = _frameNumber;
					key.Position = comp.CarScript.GetPosition();
					key.Rotation = comp.CarScript.GetRotation();
					key.Velocity = comp.CarScript.GetVelocity();
					
					key.Steering = comp.Controller.GetSteering();
					key.Throttle = comp.Controller.GetThrottle();
					key.HandBrake = comp.Controller.IsBraking();
					key.EngineRPM = comp.CarScript.GetCurrentRPM();
					
					stream.Add(key);
				}
			}
			
			// copy over the pending event list and clear, save the current framecount with the event keys
			foreach(GI_ReplayEventKey key in _pendingEvents)
			{
				// Events are stamped with the raw frame number on every call, not only on sampled
				// ones, so their timing is finer than the position keys.
				key.Frame = _frameNumber;
				_eventStream.Add(key);
			}				
			
			_pendingEvents.Clear();
		}
		else if(_mode == GI_ReplaySystem_Mode.Play && isPaused == false && gm.RaceType == GI_GameManager_RaceType.Replay)
		{
			_frameCounter++;
			
			// in play mode we're setting states on our vehicles. Interpolates between frames to smooth out
			// gameplay at the expense of accuracy.
			if(_frameCounter >= _sampleFrequency-1)
			{
				_playHead++;
				
				_frameCounter = 0;
			}
						
			for(int i =0; i < _competitors.Count; i++)
			{
				GI_RaceTrackManager_Competitor comp = _competitors[i];
				
				// if this competitor isn't an AI or human being, don't bother
				if(comp == null || comp.GameManagerID >= _replayStreams.Count || comp.CarScript == null)
					continue;
				
				stream = _replayStreams[comp.GameManagerID];
				
				// Both indices are clamped to the last key, so a short stream holds its final
				// pose. An empty stream makes the index -1, which would throw.
				GI_ReplayStreamKey keyA = stream[Mathf.Min(_playHead, stream.Count-1)];
				GI_ReplayStreamKey keyB = stream[Mathf.Min(_playHead+1, stream.Count-1)];
				// The playhead steps every (rate - 1) calls, so the blend divides by that too (at least
				// 1, as rates 1 and 2 both step on every call). With rate 5 it runs 0, 1/4, 2/4, 3/4.
				float lerpStep = (float)_frameCounter / Mathf.Max(_sampleFrequency-1, 1);
				
				if(keyA != null && keyB != null)
				{
					comp.CarScript.SetStateFromKey( 
						Vector3.Lerp(keyA.Position, keyB.Position, lerpStep),
						Vector3.Lerp(keyA.Velocity, keyB.Velocity, lerpStep),
						Quaternion.Slerp(keyA.Rotation, keyB.Rotation, lerpStep),
						new Vector3( Mathf.Lerp(keyA.Steering, keyB.Steering, lerpStep),
						Mathf.Lerp(keyA.Throttle, keyB.Throttle, lerpStep),
						Mathf.Lerp(keyA.EngineRPM, keyB.EngineRPM, lerpStep)),
						keyA.HandBrake,
						false);
				}
					
			}// end foreach
			
			// ok, now handle events for this particlar frame
			
			if(_eventHead < 0)
				_eventHead = 0;
			
			// Fires each event whose frame has been reached, then stops at the first future one.
			// Events must be in frame order, which recording order and the file keep.
			for(int i = _eventHead; i < _eventStream.Count; i++)
			{
				_eventHead = i;
				GI_ReplayEventKey key = _eventStream[i];
				
				if(key.Frame > _frameNumber)
					break;
				
				// Damage events index straight into _competitors, so an out-of-range or null slot
				// is skipped rather than allowed to throw.
				if(IsBodyDamage(key.Type) && !IsCompetitorIndex(key.StreamIndex))
					continue;
				
				switch(key.Type)
				{
					case GI_Replay_EventType.FrontBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.ApplyFrontBodyDamage();
						break;
					}
					
					case GI_Replay_EventType.RearBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.ApplyRearBodyDamage();
						break;
					}
					
					case GI_Replay_EventType.LeftBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.ApplyLeftBodyDamage();
						break;	
					}
					
					case GI_Replay_EventType.RightBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.ApplyRightBodyDamage();
						break;	
					}
					
					case GI_Replay_EventType.CrashParticles:
					{
						GI_ReplayEvent_CrashParticles ckey = (GI_ReplayEvent_CrashParticles )key;
						
						if(MyCrashParticleManager != null)
							MyCrashParticleManager.AddCollision(ckey.CollisionPos, ckey.Strength);
						
						break;	
					}
					
					case GI_Replay_EventType.SmallCrashSound:
					case GI_Replay_EventType.BigCrashSound:
					{
						GI_ReplayEvent_CrashSound skey = (GI_ReplayEvent_CrashSound )key;
						
						// Sound events are matched by GameManagerID, not list position, and only
						// the first competitor with a sound controller plays the sound.
						if(skey.StreamIndex >= 0 && key.StreamIndex < _competitors.Count)
						{
							for(int k = 0; k < _competitors.Count; k++)
							{
								GI_RaceTrackManager_Competitor comp = _competitors[k];
								
								if(comp == null || comp.GameManagerID != skey.StreamIndex)
									continue;
								
								SoundController soundController = comp.CarScript.GetSoundController();
								
								if(soundController != null)
								{
									if(skey.Type == GI_Replay_EventType.BigCrashSound)
										soundController.PlayBigCrash(skey.Volume);
									else
										soundController.PlaySmallCrash(skey.Volume);

									break;
								}
							}
						}
						
						break;	
					}
				} // end switch
				
				// This event has fired; the head moves on to the next.
				_eventHead = i + 1;
			} // end for
			
		}// end else
		
		// if we reach the end of the replay then stop the simulation.
		if(_playHead >= _totalFrameCount && _mode == GI_ReplaySystem_Mode.Play)
		{
			Stop();	
		}
		
	} // end GI_ReplaySystem::Advance.
	
	public void SeekToFrame(int frame)
	{
		// nothing to do, return
		if(frame == _playHead)
			return;
		
		int oldPlayHead = _playHead;
		
		_playHead = frame;
		// Changes the key index back to a raw frame number. With rate 5, key 10 maps to frame 40.
		_frameNumber = frame * (_sampleFrequency-1);
		
		// I'm sorry these next two if statements are such an abomination
		// General idea here is that we are navigating to a frame and in turn
		// want to perform that frames keys in sequence. To do this we must perform
		// every sequential frame we've moved from old to new head, which can be from 
		// a negative index to a positive and what not.
		if(oldPlayHead != _playHead)
		{
			// Walks one key at a time in either direction and sets each car's state at every step,
			// the target's included, so the pose that remains is the target's.
			int step = oldPlayHead;		
			
			while(step != _playHead)
			{			
				if(step < _playHead)
					step++;
				else if(step > _playHead)
					step--;
				
				for(int i =0; i < _competitors.Count; i++)
				{
					GI_RaceTrackManager_Competitor comp = _competitors[i];
					
					if(comp == null || comp.GameManagerID >= _replayStreams.Count || comp.CarScript == null)
						continue;
					
					List<GI_ReplayStreamKey> stream = _replayStreams[comp.GameManagerID];
					
					GI_ReplayStreamKey keyA = stream[Mathf.Min(step, stream.Count-1)];
										
					if(keyA != null)
					{
						comp.CarScript.SetStateFromKey( 
							keyA.Position, keyA.Velocity, keyA.Rotation,
						new Vector3( keyA.Steering, keyA.Throttle,keyA.EngineRPM),
						keyA.HandBrake,
						true);
						
						// seek this frequency step amount
		                comp.CarScript.SetPausedDeltaTime((Mathf.Abs(_playHead - oldPlayHead) * _sampleFrequency) * Time.fixedDeltaTime); 
					}
						
				}// end foreach
			}
		}
			
		// Seeking forward applies damage for events before the new frame. Seeking back undoes
		// damage for events at or after it, so the car's damage state matches the target.
		if(_playHead > oldPlayHead)
		{
			if(_eventHead < 0)
				_eventHead = 0;
			
			while(_eventHead < _eventStream.Count)
			{
				GI_ReplayEventKey key = _eventStream[_eventHead];
								
				if(key.Frame >= _frameNumber)
					break;
				
				if(IsCompetitorIndex(key.StreamIndex))
				switch(key.Type)
				{
					case GI_Replay_EventType.FrontBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.ApplyFrontBodyDamage();
						break;
					}
					
					case GI_Replay_EventType.RearBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.ApplyRearBodyDamage();
						break;
					}
					
					case GI_Replay_EventType.LeftBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.ApplyLeftBodyDamage();
						break;	
					}
					
					case GI_Replay_EventType.RightBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.ApplyRightBodyDamage();
						break;	
					}
				} // end switch
				
				_eventHead++;
			}// end while
			
		}
		else
		{
			// The backward walk starts from the last fired event, the one before the head. With
			// none fired the head becomes -1 and the loop does not run.
			_eventHead = Mathf.Min(_eventHead, _eventStream.Count) - 1;

			while(_eventHead >= 0)
			{
				GI_ReplayEventKey key = _eventStream[_eventHead];
				
				if(key.Frame < (frame * (_sampleFrequency-1)))
					break;
				
				if(IsCompetitorIndex(key.StreamIndex))
				switch(key.Type)
				{
					case GI_Replay_EventType.FrontBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.UndoFrontBodyDamage();
						break;
					}
					
					case GI_Replay_EventType.RearBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.UndoRearBodyDamage();
						break;
					}
					
					case GI_Replay_EventType.LeftBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.UndoLeftBodyDamage();
						break;	
					}
					
					case GI_Replay_EventType.RightBodyDamage:
					{
						_competitors[key.StreamIndex].CarScript.UndoRightBodyDamage();
						break;
					}
				}
				
				_eventHead--;
			}// end while
			
			// The head is left on the first event undone, the next to fire.
			_eventHead++;
		}
	} // end GI_ReplaySystem::SeekToFrame.
	
	private static bool IsBodyDamage(GI_Replay_EventType type)
	{
		return type == GI_Replay_EventType.FrontBodyDamage
			|| type == GI_Replay_EventType.RearBodyDamage
			|| type == GI_Replay_EventType.LeftBodyDamage
			|| type == GI_Replay_EventType.RightBodyDamage;
	}
	
	private bool IsCompetitorIndex(int index)
	{
		return index >= 0 && index < _competitors.Count && _competitors[index] != null;
	}
	
	/// <summary>
	/// Returns fewer than count bytes when the stream ends early, and the stream must supply at
	/// least count bytes to fill the buffer. Chunks of 4096 bytes keep the buffer size fixed
	/// whatever size the header claims.
	/// </summary>
	private static byte[] ReadUpTo(Stream source, int count)
	{
		using (MemoryStream result = new MemoryStream())
		{
			byte[] chunk = new byte[4096];
			int remaining = count;
			while(remaining > 0)
			{
				int read = source.Read(chunk, 0, Math.Min(chunk.Length, remaining));
				if(read <= 0)
					break;
				result.Write(chunk, 0, read);
				remaining -= read;
			}
			return result.ToArray();
		}
	}
	
	
	// the current frame
	public int GetCurrentFrame()
	{
		return _playHead;	
	} // end GI_ReplaySystem::GetCurrentFrame
	
	// total number of frames for this replay
	public int GetFrameCount()
	{
		return _totalFrameCount;
	}// end GI_ReplaySystem::GetFrameCount.
	

	// simple accessor, used by our visualizer to see a key stream
	public GI_ReplayStreamKey GetKey(int streamNo, int keyIndex)
	{
		if(streamNo < 0 || streamNo >= _replayStreams.Count)
			return null;
		
		List<GI_ReplayStreamKey> stream = _replayStreams[streamNo];
			
		if(stream == null)
				return null;
			
		if(keyIndex < 0 || keyIndex >= stream.Count)
			return null;
		
		return stream[keyIndex];
	}// end GI_ReplaySystem::GetKey.

	/// <summary>
	/// Header order must match SaveCompressed exactly: tag, rate, level, weather, visibility, time
	/// of day, player name, prefab, race index, payload size, then the BZip2 payload. A wrong tag
	/// or negative size returns with the streams already cleared.
	/// </summary>
	public void LoadCompressed()
	{
		if(GI_GameManager.Instance == null
			|| GI_RaceTrackManager.Instance == null )
			return;

		string filename = Application.dataPath + "/Replays/" + GI_GameManager.Instance.replayFile;

		if(!File.Exists(filename))
			return;
		
		if(_replayStreams != null)
		{
			for(int i = 0; i < _replayStreams.Count; i++)
			{
				List<GI_ReplayStreamKey> stream = _replayStreams[i];
				
				if(stream != null)
					stream.Clear();
			}
			
			_replayStreams.Clear();
		}
		
		// serialize into memory then write into our list of lists
		_totalFrameCount = 0;
		_eventStream.Clear();
		_eventHead = 0;

		int uncompressedSize;
		byte[] uncompressedBuff;

		using (FileStream zStream = new FileStream(filename, FileMode.Open)) {
			using (BinaryReader zReader = new BinaryReader(zStream)) {

				string licenseCheck = zReader.ReadString();
				if(!licenseCheck.Equals("GI Racing Replay File v1.0"))
					return;
				
				// Replaces any rate set by SetSampleFrequency, so playback timing always follows
				// the file.
				_sampleFrequency = zReader.ReadInt32();

				// ignore this for now except to assign the weather to our game
				string currentLevel = zReader.ReadString();
				string currentWeather =	zReader.ReadString();
				string currentVisibility =	zReader.ReadString();
				string currentTimeOfDay =	zReader.ReadString();
				string currentPlayerName =	zReader.ReadString();
				string currentPlayerPrefab = zReader.ReadString();
				int currentRaceIndex = zReader.ReadInt32();
				
				// Names not listed here leave the track manager's current setting unchanged.
				switch(currentWeather)
				{
					case "Dry":
						GI_RaceTrackManager.Instance.Weather = GI_RaceTrackManager_Weather.Dry;
					break;
					
					case "Wet":
						GI_RaceTrackManager.Instance.Weather = GI_RaceTrackManager_Weather.Wet;
					break;
				}
				
				switch(currentVisibility)
				{
					case "Clear":
						GI_RaceTrackManager.Instance.Visibility = GI_RaceTrackManager_Visibility.Clear;
					break;
					
					case "LightFog":
						GI_RaceTrackManager.Instance.Visibility = GI_RaceTrackManager_Visibility.LightFog;
					break;
					
					case "HeavyFog":
						GI_RaceTrackManager.Instance.Visibility = GI_RaceTrackManager_Visibility.HeavyFog;
					break;
				}
				
				switch(currentTimeOfDay)
				{
					case "Day":
							GI_RaceTrackManager.Instance.TimeOfDay = GI_RaceTrackManager_TimeOfDay.Day;
							break;
					case "Night":
							GI_RaceTrackManager.Instance.TimeOfDay = GI_RaceTrackManager_TimeOfDay.Night;
							break;
				}
				
				uncompressedSize = zReader.ReadInt32();
				if(uncompressedSize < 0)
					return;
				
				using (BZip2InputStream bzStream = new BZip2InputStream(zStream)) {
					uncompressedBuff = ReadUpTo(bzStream, uncompressedSize);
				}
			}
		}

		using (MemoryStream dStream = new MemoryStream(uncompressedBuff)) {
			using (BinaryReader dReader = new BinaryReader(dStream)) {
				
				int size = dReader.ReadInt32();
				
				for(int i = 0; i < size; i++)
				{
					// add a stream to our list
					List<GI_ReplayStreamKey> stream = new List<GI_ReplayStreamKey>();
					
					int streamSize = dReader.ReadInt32();
					if(streamSize > _totalFrameCount)
						_totalFrameCount = streamSize;
					
					for(int j = 0; j < streamSize; j++)
					{
						GI_ReplayStreamKey streamKey = new GI_ReplayStreamKey();
						
						streamKey.Frame = dReader.ReadInt32();
						
						streamKey.Position = new Vector3(dReader.ReadSingle(), dReader.ReadSingle(), dReader.ReadSingle());
						
						streamKey.Velocity = new Vector3(dReader.ReadSingle(), dReader.ReadSingle(), dReader.ReadSingle());
						
						streamKey.Rotation = new Quaternion(dReader.ReadSingle(), dReader.ReadSingle(), dReader.ReadSingle(), dReader.ReadSingle());
						streamKey.Steering = dReader.ReadSingle();
						streamKey.Throttle = dReader.ReadSingle();
						streamKey.HandBrake = dReader.ReadBoolean();
						streamKey.EngineRPM = dReader.ReadSingle();
						
						stream.Add(streamKey);
					}
					
					_replayStreams.Add(stream);
				}
				
				// now gather our event stream, start by reading the size
				int eSize = dReader.ReadInt32();
				
				for(int i = 0; i <eSize; i++)
				{
					GI_Replay_EventType type = (GI_Replay_EventType)dReader.ReadInt32();
					int streamIndex = dReader.ReadInt32();
					int frameIndex = dReader.ReadInt32();
					// Unknown event types are skipped without reading a payload, so any bytes that
					// follow would be misread.
					switch(type)
					{
						case GI_Replay_EventType.RearBodyDamage:
						case GI_Replay_EventType.FrontBodyDamage:
						case GI_Replay_EventType.LeftBodyDamage:
						case GI_Replay_EventType.RightBodyDamage:
						{
							GI_ReplayEventKey evt = new GI_ReplayEventKey(type, streamIndex);
							evt.Frame = frameIndex;
							_eventStream.Add(evt);
							break;
						}
						
						// these ones have extra info we need to read in
						case GI_Replay_EventType.CrashParticles:
						{
							Vector3 colPos = new Vector3();
							colPos.x = dReader.ReadSingle();
							colPos.y = dReader.ReadSingle();
							colPos.z = dReader.ReadSingle();
							float strength = dReader.ReadSingle();
							GI_ReplayEvent_CrashParticles evt = new GI_ReplayEvent_CrashParticles(type, streamIndex, colPos, strength);
							evt.Frame = frameIndex;
							_eventStream.Add(evt);
							break;
						}
						
						case GI_Replay_EventType.SmallCrashSound:
						case GI_Replay_EventType.BigCrashSound:
						{
							float volume = dReader.ReadSingle();
							GI_ReplayEvent_CrashSound evt = new GI_ReplayEvent_CrashSound(type, streamIndex, volume);
							evt.Frame = frameIndex;
							_eventStream.Add(evt);
							break;
						}
					}						
				}
			}
		}
	}
	
	/// <summary>
	/// Always writes to the same fixed file name, so each save replaces the last one.
	/// </summary>
	public void SaveCompressed()
	{
		if(GI_RaceTrackManager.Instance == null
			|| GI_GameManager.Instance == null)
			return;
		
		GI_GameManager gm = GI_GameManager.Instance;
		
		string filenamestart = Application.dataPath + "/Replays";
		bool replayFolderPresent = Directory.Exists(filenamestart);
		
		if( !replayFolderPresent)
		{
			Directory.CreateDirectory(filenamestart);
		}

		string filename = Application.dataPath + "/Replays/replaytmp.rdat";
				
		using (MemoryStream dStream = new MemoryStream()) {
			using (BinaryWriter dWriter = new BinaryWriter(dStream)) {
				
				dWriter.Write(_replayStreams.Count);
				
				for(int i = 0; i < _replayStreams.Count; i++)
				{
					List<GI_ReplayStreamKey> stream = _replayStreams[i];
					
					if(stream != null)
					{
						// A null stream writes no count at all, which shifts the stream layout
						// LoadCompressed expects.
						dWriter.Write(_replayStreams[i].Count);
						
						foreach(GI_ReplayStreamKey streamKey in stream)
						{
							dWriter.Write(streamKey.Frame);
							
							dWriter.Write(streamKey.Position.x);
							dWriter.Write(streamKey.Position.y);
							dWriter.Write(streamKey.Position.z);
							
							dWriter.Write(streamKey.Velocity.x);
							dWriter.Write(streamKey.Velocity.y);
							dWriter.Write(streamKey.Velocity.z);
							
							dWriter.Write(streamKey.Rotation.x);
							dWriter.Write(streamKey.Rotation.y);
							dWriter.Write(streamKey.Rotation.z);
							dWriter.Write(streamKey.Rotation.w);
							
							dWriter.Write(streamKey.Steering);
							dWriter.Write(streamKey.Throttle);
							dWriter.Write(streamKey.HandBrake);
							dWriter.Write(streamKey.EngineRPM);
						}// end foreach
					}// end if
				}// end for
				
				// write out our event stream size, then loop and write out all the damaged events, which are the same format as a key
				dWriter.Write(_eventStream.Count);
				foreach(GI_ReplayEventKey evt in _eventStream)
				{
					dWriter.Write((int)evt.Type);
					dWriter.Write(evt.StreamIndex);
					dWriter.Write(evt.Frame);
					
					
					// these ones have extra info we need to bleed out
					switch(evt.Type)
					{
						case GI_Replay_EventType.CrashParticles:
						{
							GI_ReplayEvent_CrashParticles ckey = (GI_ReplayEvent_CrashParticles)evt;
							
							dWriter.Write(ckey.CollisionPos.x);
							dWriter.Write(ckey.CollisionPos.y);
							dWriter.Write(ckey.CollisionPos.z);
							dWriter.Write(ckey.Strength);							
							break;
						}
						
						case GI_Replay_EventType.SmallCrashSound:
						case GI_Replay_EventType.BigCrashSound:
						{
							GI_ReplayEvent_CrashSound ckey = (GI_ReplayEvent_CrashSound)evt;
							
							dWriter.Write(ckey.Volume);			
							break;	
						}
					}					
				}
				
				using (FileStream zStream = new FileStream(filename, FileMode.Create)) {
					using (BinaryWriter zWriter = new BinaryWriter(zStream)) {

						// we will always be able to get our sample frequency before decompressing, useful for playback
						zWriter.Write("GI Racing Replay File v1.0");
						zWriter.Write(_sampleFrequency);
						
						// serialize game settings into this file so we have a whole exported racing state
						zWriter.Write(Application.loadedLevelName);
						zWriter.Write(GI_RaceTrackManager.Instance.Weather.ToString());
						zWriter.Write(GI_RaceTrackManager.Instance.Visibility.ToString());
						zWriter.Write(GI_RaceTrackManager.Instance.TimeOfDay.ToString());
						
						zWriter.Write(gm.GetPlayerName());
						zWriter.Write(gm.GetPlayerPrefabName( gm.GetCurrentPlayerPrefabIndex() ));
						zWriter.Write(gm.GetCurrentRaceIndex());
						
						// GetBuffer returns the MemoryStream's whole capacity, which can be longer
						// than the bytes written. The extra bytes are saved too, and loading reads
						// up to that size.
						zWriter.Write(dStream.GetBuffer().Length);

						using (BZip2OutputStream bzStream = new BZip2OutputStream(zStream)) {
						    bzStream.Write(dStream.GetBuffer(), 0, dStream.GetBuffer().Length);
						}
					}
				}
			}
		}
	}// end GI_RacingReplaySystem::SaveCompressed.
	
} // end GI_RacingReplaySystem.

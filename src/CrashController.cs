using System;
using UnityEngine;

/// <summary>
/// Crash handling for one car: sorts each barrier or car hit into front, rear or side by angle,
/// then applies damage, sound, particles and replay events. RequireComponent makes sure the
/// Rigidbody and Car fetched in Awake are present.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Car))]
public class CrashController : MonoBehaviour
{
	//this script handles all player crash stuff.
	//it recieves collision info messages from the body of the car
	//it takes this info and passes it to the engine, brake controller and deformator(!) for the car

	float CrumpleSpeed = 20.0f; //speed that the bodyshop will count as a 'crumple'

	/// <summary>
	/// Side body damage is stepped. Each side's running total must pass its marker by more than
	/// SideDamageStep before one body-damage call, and then the marker moves up to the total.
	/// Example: marker 0, total 31 gives one call and the marker becomes 31; the next call needs
	/// more than 61.
	/// </summary>
	float AccumulatedLeftDamage;
	float AccumulatedRightDamage;
	float MinDamageThreshold = 10.0f;
	float SpeedDamageRatio = 0.3f;
	float LeftDamageMarker;
	float RightDamageMarker;
	float SideDamageStep = 30.0f;

	//cached components
	Transform MyTransform;
	Rigidbody MyRigidBody;
	Car MyCar;
	SoundController MySoundController;
	CrashParticleManager MyCrashParticleManager;

	/// <summary>
	/// Reset to 0 whenever a scrape screech plays. Once it passes 0.4 s, Update plays the quiet
	/// screech every frame until the next scrape resets it.
	/// </summary>
	float ScreechTimer;

	/// <summary>
	/// NameToLayer returns -1 for a layer name missing from the project, so that layer then never
	/// matches.
	/// </summary>
	int KerbLayer;
	int BarrierLayer;
	int RoadLayer;
	int CarLayer;

	void Awake()
	{
		//cache a load of stuff
		MySoundController = GetComponent<SoundController>();
		MyCar = GetComponent<Car>();
		MyRigidBody = GetComponent<Rigidbody>();
		MyTransform = GetComponent<Transform>();
		// Read once here; if the singleton is not yet set at Awake, this stays null, hence the
		// null checks before each use.
		MyCrashParticleManager = CrashParticleManager.Instance;
		KerbLayer = LayerMask.NameToLayer("Kerb");
		BarrierLayer = LayerMask.NameToLayer("Track Barriers");
		RoadLayer = LayerMask.NameToLayer("Road");
		CarLayer = LayerMask.NameToLayer("Car");
	}

	void Update()
	{
		//keep tyre screech playing for a moment
		if( MySoundController != null )
		{
			ScreechTimer += Time.deltaTime;
			if (ScreechTimer > 0.4f)
			{
				MySoundController.PlayMetalScreech(false, 0.0f); //play a quieter screech just to bridge the gap
			}
		}
	}

	void OnCollisionEnter(Collision collInfo)
	{
		if (enabled) //the isdead script sets this to off
		{
			// contacts[0] is read throughout, so hits with no contacts must be skipped.
			if (collInfo.contacts.Length > 0 && collInfo.gameObject.layer != RoadLayer) //dont crash into the road
			{
				// Kerb sounds play only for the focused car and cause no damage.
				if ( collInfo.gameObject.layer == KerbLayer && MyCar.HasFocus() ) //special handling for kerbs
				{
					StartCoroutine( MySoundController.PlayKerbHit() );
				}

				else if(collInfo.gameObject.layer == BarrierLayer || collInfo.gameObject.layer == CarLayer ) //only bother if we hit a barrier or a car
				{
					// Impact damage on entry is applied only to player-mode cars.
					if( MyCar.GetCarMode() == GI_CarMode.Player )
					{
						float ImpactMagnitude = collInfo.relativeVelocity.magnitude; //this is the actual speed we were doing when we hit the guardrails, in metres/sec.
						float ImpactSpeedMPH = ImpactMagnitude * GI_Math.MPSTOMPH; //convert to miles per hour (duh).
						Vector3 ContactLocalPosition = MyTransform.InverseTransformPoint( collInfo.contacts[0].point ); //where on the car did we hit...
						Vector3 ContactNormal = collInfo.contacts[0].normal;
						ContactNormal.Normalize(); //get a normalised impact normal for dot product and so on
						// Impact speed projected onto the car's forward and right axes, unsigned,
						// in mph. A purely frontal normal puts all of it in Z and none in X.
						float ImpactMagnitudeZ = Mathf.Abs(Vector3.Dot(ContactNormal * collInfo.relativeVelocity.magnitude, transform.forward)) * GI_Math.MPSTOMPH;
						float ImpactMagnitudeX = Mathf.Abs(Vector3.Dot(ContactNormal * collInfo.relativeVelocity.magnitude, transform.right)) * GI_Math.MPSTOMPH;
						// Reaches full volume at 100 mph along Z.
						float ScreechVolume = Mathf.Clamp01( ImpactMagnitudeZ / 100.0f ); //this is the volume for the squeal (Z-axis) of the impact.
						// Not clamped. 0 mph gives 0.1 and 200 mph gives 0.43.
						float ScratchVolume = ImpactSpeedMPH / 200.0f * 0.33f + 0.1f; //this is the volume for the scratching (X-axis) of the impact.
						// Cosine of the impact angle: 1 is head-on, 0 is side-on, -1 is from
						// behind.
						float ImpactAngle = Vector3.Dot( -ContactNormal, MyTransform.forward );
						float ImpactDeg = Mathf.Acos( ImpactAngle ) * Mathf.Rad2Deg; //0 degrees = head on collision
						//crash damage depends on the impact angle:
						//under 60 degrees hits the front, over 120 degrees hits the rear, anything between is a side hit.
						if( ImpactDeg < 60.0f )
						{
							// Scales with the cosine, so head-on does full damage and 60° does
							// half. Example: Z 40 mph head-on gives 40*0.3*1 = 12; at 50° it gives
							// about 7.7, then 2.3 after the extra 0.3 cut.
							float EngineDamage = ImpactMagnitudeZ * SpeedDamageRatio * ImpactAngle;
							if (ImpactDeg > 40.0f)
							{
								EngineDamage *= SpeedDamageRatio;
							}
							// Grows with angle instead: 0 head-on, the full Z*0.3 at 60°. Example:
							// Z 40 mph at 30° gives 6.
							float BrakingDamage = ImpactMagnitudeZ * SpeedDamageRatio * (ImpactDeg / 60.0f);
							//worsen engine/brake controller only on a hard enough impact
							if( ImpactMagnitudeZ > MinDamageThreshold ) //minimum impact to damage the engine and brakes
							{
								MyCar.ApplyEngineDamage( EngineDamage );
								MyCar.ApplyBrakingDamage( BrakingDamage );
							}
							//crumple the front end on a hard impact
							if( ImpactMagnitudeZ > CrumpleSpeed )
							{
								//crumple the car right up
								if( MySoundController != null )
								{
									MySoundController.PlayBigCrash(ScreechVolume);
								}
								if( MyCrashParticleManager != null )
								{
									// The replay events below carry the same point and amount, so
									// playback shows the same particles.
									MyCrashParticleManager.AddCollision (collInfo.contacts[0].point, 1000.0f);
								}
								if( GI_GameManager.Instance != null )
								{
									// Replay events are recorded only in Race and QuickRace.
									if ( GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.Race || GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.QuickRace ) 
									{
										if (GI_RaceTrackManager.Instance != null )
										{
											GI_RaceTrackManager.Instance.RegisterReplayEvent(new GI_ReplayEvent_CrashSound(GI_Replay_EventType.BigCrashSound, MyCar.GetReplayStream(), ScreechVolume));
											GI_RaceTrackManager.Instance.RegisterReplayEvent(new GI_ReplayEvent_CrashParticles(GI_Replay_EventType.CrashParticles, MyCar.GetReplayStream(), collInfo.contacts[0].point, 1000.0f));
										}
									}
								}
								MyCar.ApplyFrontBodyDamage();
								// Above 40 mph along Z the front takes a second hit and both sides
								// are damaged too.
								if( ImpactMagnitudeZ > CrumpleSpeed * 2.0f ) //hurt both sides if the crash was really hard
								{
									MyCar.ApplyFrontBodyDamage();
									MyCar.ApplyLeftBodyDamage();
									MyCar.ApplyRightBodyDamage();
								}
							}
							else
							{
								if( MyCrashParticleManager != null )
								{
									MyCrashParticleManager.AddCollision (collInfo.contacts[0].point, 200.0f);
								}
								if( MySoundController != null )
								{
									MySoundController.PlaySmallCrash(ScreechVolume);
								}
								if( GI_GameManager.Instance != null )
								{
									if ( GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.Race || GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.QuickRace ) 
									{
										if (GI_RaceTrackManager.Instance != null )
										{
											GI_RaceTrackManager.Instance.RegisterReplayEvent(new GI_ReplayEvent_CrashSound(GI_Replay_EventType.SmallCrashSound, MyCar.GetReplayStream(), ScreechVolume));
											GI_RaceTrackManager.Instance.RegisterReplayEvent(new GI_ReplayEvent_CrashParticles(GI_Replay_EventType.CrashParticles, MyCar.GetReplayStream(), collInfo.contacts[0].point, 200.0f));
										}
									}
								}
								//dont hurt the car if it's just a little bump, but stall the motor.
								MyCar.Stall(1.0f);
							}
						}
						else if( ImpactDeg > 120.0f )
						{
							if( ImpactMagnitudeZ > CrumpleSpeed )
							{
								if( MySoundController != null )
								{
									MySoundController.PlayBigCrash(ScreechVolume);
								}
								MyCar.ApplyRearBodyDamage();
								if( MyCrashParticleManager != null )
								{
									MyCrashParticleManager.AddCollision (collInfo.contacts[0].point, 1000.0f);
								}
								if( GI_GameManager.Instance != null )
								{
									if ( GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.Race || GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.QuickRace ) 
									{
										if (GI_RaceTrackManager.Instance != null )
										{
											GI_RaceTrackManager.Instance.RegisterReplayEvent(new GI_ReplayEvent_CrashSound(GI_Replay_EventType.BigCrashSound, MyCar.GetReplayStream(), ScreechVolume));
											GI_RaceTrackManager.Instance.RegisterReplayEvent(new GI_ReplayEvent_CrashParticles(GI_Replay_EventType.CrashParticles, MyCar.GetReplayStream(), collInfo.contacts[0].point, 1000.0f));
										}
									}
								}
								//crash worse if the crash is really bad
								if( ImpactMagnitudeZ > CrumpleSpeed * 2.0f )
								{
									MyCar.ApplyRearBodyDamage();
								}
							}
							else
							{
								if( MySoundController != null )
								{
									MySoundController.PlaySmallCrash(ScreechVolume);
								}
								if (GI_RaceTrackManager.Instance != null )
								{
									GI_RaceTrackManager.Instance.RegisterReplayEvent(new GI_ReplayEvent_CrashSound(GI_Replay_EventType.SmallCrashSound, MyCar.GetReplayStream(), ScreechVolume));
								}
							}
						}
						else
						{

							// Side hits, 60° to 120°. Damage stays 0 for any other layer.
							float ImpactDamage = 0.0f;
							if( collInfo.gameObject.layer == BarrierLayer ) //scraping along a barrier
							{
								// Example: Z 20 mph against a barrier gives 20/2*0.3 = 3.
								ImpactDamage = ImpactMagnitudeZ / 2.0f * SpeedDamageRatio;
								MyCar.Stall(0.5f);
							}
							else if (collInfo.gameObject.layer == CarLayer )
							{
								// 1 when the two cars are parallel or opposite, 0 when
								// perpendicular. The damage blends the X impact (crossing cars)
								// with the Z impact (cars running alongside).
								float ScratchAmount = Mathf.Abs( Vector3.Dot( MyTransform.forward, collInfo.transform.forward ) );
								ImpactDamage = ImpactMagnitudeX * (1.0f - ScratchAmount) * SpeedDamageRatio;
								ImpactDamage += ImpactMagnitudeZ * ScratchAmount * SpeedDamageRatio;
							}
							//both cases: substract steering directly and a lot (and maybe some brakings) according to what damage should be dealt
							MyCar.ApplySteeringDamage( ImpactDamage );
							// Brakes take a quarter of the steering damage.
							MyCar.ApplyBrakingDamage( ImpactDamage * 0.25f );
							if( MySoundController != null ) //make the scratchy noisies
							{
								MySoundController.PlayMetalScreech(true, ScratchVolume);
								ScreechTimer = 0.0f;
							}
							// Negative local x is the car's left side.
							if( ContactLocalPosition.x < 0.0f )
							{
								AccumulatedLeftDamage += ImpactDamage;
								if( AccumulatedLeftDamage - SideDamageStep > LeftDamageMarker )
								{
									//mangle the left
									MyCar.ApplyLeftBodyDamage();
									LeftDamageMarker = AccumulatedLeftDamage;
									if( MyCrashParticleManager != null )
									{
										MyCrashParticleManager.AddCollision (collInfo.contacts[0].point, 130.0f);
									}
									if (GI_RaceTrackManager.Instance != null )
									{
										GI_RaceTrackManager.Instance.RegisterReplayEvent(new GI_ReplayEvent_CrashParticles(GI_Replay_EventType.CrashParticles, MyCar.GetReplayStream(), collInfo.contacts[0].point, 130.0f));
									}
								}
							}
							else
							{
								AccumulatedRightDamage += ImpactDamage;
								if( AccumulatedRightDamage - SideDamageStep > RightDamageMarker )
								{
									//mangle the right
									MyCar.ApplyRightBodyDamage();
									RightDamageMarker = AccumulatedRightDamage;
									if( MyCrashParticleManager != null )
									{
										MyCrashParticleManager.AddCollision (collInfo.contacts[0].point, 130.0f);
									}
									if (GI_RaceTrackManager.Instance != null )
									{
										GI_RaceTrackManager.Instance.RegisterReplayEvent(new GI_ReplayEvent_CrashParticles(GI_Replay_EventType.CrashParticles, MyCar.GetReplayStream(), collInfo.contacts[0].point, 130.0f));
									}
								}
							}
						} //end of head-on check
					}
				}
			}
		} //end of is-this-thing-on check
	}

	/// <summary>
	/// Runs every physics step while touching. Unlike entry it is not limited to player mode, but
	/// Playback cars get only the sound and no damage.
	/// </summary>
	void OnCollisionStay(Collision collInfo)
	{
		if (enabled) //the isdead script sets this to off
		{
			if (collInfo.contacts.Length > 0 && collInfo.gameObject.layer != RoadLayer) //dont crash into the road
			{
				if (collInfo.gameObject.layer == BarrierLayer || collInfo.gameObject.layer == CarLayer) //only bother if we hit a barrier or a car
				{
					//compute almost the same crap
					//but we need the damage to related to how long we have been sliding or scraping  there, not the magnitude of the impact.
					//get the angle of impact first:
					float ImpactMagnitude = collInfo.relativeVelocity.magnitude; //this is the actual speed we were doing when we hit the guardrails, in metres/sec.
					float ImpactSpeedMPH = ImpactMagnitude * GI_Math.MPSTOMPH; //convert to miles per hour (duh).
					Vector3 ContactLocalPosition = MyTransform.InverseTransformPoint( collInfo.contacts[0].point ); //where on the car did we hit...
					Vector3 ContactNormal = collInfo.contacts[0].normal;
					ContactNormal.Normalize(); //get a normalised impact normal for dot product and so on
					float ScratchVolume = ImpactSpeedMPH / 200.0f * 0.33f + 0.1f; //this is the volume for the scratching (X-axis) of the impact.
					float ImpactAngle = Vector3.Dot( -ContactNormal, MyTransform.forward );
					float ImpactDeg = Mathf.Acos( ImpactAngle ) * Mathf.Rad2Deg; //0 degrees = head on collision
					// Only side contact counts. Front and rear contact is left to
					// OnCollisionEnter.
					if( ImpactDeg >= 60.0f && ImpactDeg <= 120.0f )
					{
						//being hit in the guts
						if( MyRigidBody.velocity.magnitude > 10.0f ) //at least 10 m/s for crash purposes
						{
							if( MySoundController != null ) //make the scratchy noisies
							{
								MySoundController.PlayMetalScreech(true, ScratchVolume);
								ScreechTimer = 0.0f;
							}
							//small damage because OnCollisionStay is called every physics frame
							if(MyCar.GetCarMode() != GI_CarMode.Playback)
							{
								// 0.003 per step, so one side needs over 10,000 steps of contact
								// to pass a 30 step.
								float ImpactDamage = 0.01f * SpeedDamageRatio;
								MyCar.ApplySteeringDamage( ImpactDamage );
								MyCar.ApplyBrakingDamage( ImpactDamage );
								if( ContactLocalPosition.x < 0.0f )
								{
									AccumulatedLeftDamage += ImpactDamage;
									if( AccumulatedLeftDamage - SideDamageStep > LeftDamageMarker )
									{
										//mangle the left
										MyCar.ApplyLeftBodyDamage();
										LeftDamageMarker = AccumulatedLeftDamage;
									}
								}
								else
								{
									AccumulatedRightDamage += ImpactDamage;
									if( AccumulatedRightDamage - SideDamageStep > RightDamageMarker )
									{
										//mangle the right
										MyCar.ApplyRightBodyDamage();
										RightDamageMarker = AccumulatedRightDamage;
									}
								}
							}
						}
					}

				}
			}
		} //end of is-this-thing-on check
	}
}

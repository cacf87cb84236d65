using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared behaviour for race cameras: focus handoff, carrying the weather emitter with the view,
/// pause greyscale, screen fade and per-track post effects. Derived classes that override Awake or
/// OnEnable must call the base version, since MyTransform is assigned here and read there.
/// </summary>
public class GI_RaceCamera_Base : MonoBehaviour {
	private GI_RaceCameraManager CameraManager = null; // cached camera manager
	
	private BloomAndLensFlares BloomScript; // cached reference to the Bloom script
	private Tonemapping ToneMappingScript; // cached reference to the Tone Mapping script
	
	public Transform Target;
	
	public bool TargetOverrideInRaceMode = true;
	
	public bool FocusControl = false; // should this camera give up focus once the conditions that trigger it are met?
	
	public bool ShowMirror = false; // show the mirror overlay only in specific cameras if this is enabled
	public bool ShowGauges = true; // show the gauge overlay only in specific cameras if this is enabled
	public bool ShowRaceStats = false; // show the race stats overlay briefly upon activation if this is enabled
	
	protected Transform MyTransform; // caling transform saves us some CPU, otherwise this will have to be run up the dependancy chain each frame
	
	public void SetCameraManager(GI_RaceCameraManager manager){ CameraManager = manager; }
	public GI_RaceCameraManager GetCameraManager(){ return CameraManager; }
	
	protected virtual void Awake(){
		MyTransform = this.transform;
		
		// lookahead steering cam / weather emitter setup
		LookaheadLength = 0.0f;
		PrevPos = MyTransform.position;
		SpeedTimer = 0.0f;
		OffsetVector = Vector3.zero;
		
		if( BloomScript == null ){ BloomScript = this.GetComponent<BloomAndLensFlares>(); }
		if( ToneMappingScript == null ){ ToneMappingScript = this.GetComponent<Tonemapping>(); }
	}
	
	protected virtual void OnEnable(){
		// lookahead steering cam / weather emitter setup
		LookaheadLength = 0.0f;
		// Lookahead state is cleared on every enable so a PrevPos left from before the camera was
		// switched off cannot throw the weather far off in one jump.
		PrevPos = MyTransform.position;
		SpeedTimer = 0.0f;
		OffsetVector = Vector3.zero;
	}
	
	public void SurrenderFocus(){
		// activates next camera in chain on request
		// FocusControl only determines who can call this function
		if( FocusControl && CameraManager != null ){
			CameraManager.NextCamera();
		}
	}
	
	// *** weather emitter ***
	// we give the camera the ability to move the sky and attached particle weather emitters
	// be sure that your sky has a GI_Weather object attached which wraps an emitter
	// for the best effect, make sure that the emitter has a large local scale (100) and is positioned in the upper central part of the sky object
	// for this behavior to function, we also need a reference to GI_RaceTrackManager_Main so we can make sure the sky is visible
	Transform WeatherTransform;
	public void SetWeatherSystem(Transform t){ WeatherTransform = t; }
	
	// looker ahead
	// this should capture the camera's desired direction and apply it further out
	// we actually must capture some sample frames so that we know which direction we're headed
	// consider only 0.25 - 0.5 second time frame
	float LookaheadLength;
	Vector3 PrevPos = Vector3.zero;
	float SpeedSampleFrequency = 0.25f; // the sample frequency of the camera velocity
	float SpeedTimer;
	Vector3 OffsetVector = Vector3.zero;
	float ProjectionScale = 12.0f; // this is the distance from the top of the sky box that we would like to project objects
	protected virtual void Update(){
		// With no weather system set, there is nothing to move.
		if( WeatherTransform == null ){ return; }
		
		SpeedTimer += Time.deltaTime;
		
		// The displacement since PrevPos is scaled by (1/0.25)*12 = 48, so a 0.5 unit move leads
		// the weather 24 units ahead along the direction of travel. A frequency at or below 0.01
		// never samples.
		if( SpeedTimer > SpeedSampleFrequency && SpeedSampleFrequency > 0.01f ){
			OffsetVector = MyTransform.position - PrevPos;
			LookaheadLength = OffsetVector.magnitude * (1.0f / SpeedSampleFrequency) * ProjectionScale;
			PrevPos = MyTransform.position;
			SpeedTimer = 0.0f;
			OffsetVector = (OffsetVector.normalized * LookaheadLength);
		}
		
		// The emitter sits 17 units above the camera, shifted by the lookahead.
		WeatherTransform.position = new Vector3( MyTransform.position.x, MyTransform.position.y + 17.0f, MyTransform.position.z ) + OffsetVector;
	}
	
	public virtual void Pause( bool pause ){
		// Each Pause(true) adds a component and each Pause(false) removes one, so calls should
		// alternate.
		if( pause ){
			GrayscaleEffect g = this.gameObject.AddComponent<GrayscaleEffect>();
			g.shader = Shader.Find( "Hidden/Grayscale Effect" );
			g.enabled = true;
		}else{
			GrayscaleEffect g = this.gameObject.GetComponent<GrayscaleEffect>();
			if( g ){
				Destroy( g );
			}
		}
	}
	
	// this is our framewide fade-to-black shader code
	private Material FadeMaterial;
	void OnPostRender(){
		// Runs after the camera renders, so the quad covers the finished frame; a fade of zero
		// draws nothing.
		if( CameraManager != null && CameraManager.GetScreenFade() != 0.0f ){ // module can be used without the manager
			// Built once and reused; the alpha of _Color carries the fade amount.
			if( !FadeMaterial ){ FadeMaterial = new Material("Shader \"Hidden/CameraFade\" {Properties { _Color (\"Main Color\", Color) = (1,1,1,0) }SubShader {    Pass {        ZTest Always Cull Off ZWrite Off \t\t Blend SrcAlpha OneMinusSrcAlpha \t\t ColorMask RGB         Color [_Color]    }}}"); } // yes, this is hidden in code, but basic enough that there is little harm
			FadeMaterial.SetColor( "_Color", new Color(0.0f, 0.0f, 0.0f, CameraManager.GetScreenFade()) );
			
			GL.PushMatrix();
			// Ortho space runs 0..1, so the quad below fills the whole screen.
			GL.LoadOrtho();
			for (var i = 0; i < FadeMaterial.passCount; ++i) {
			    FadeMaterial.SetPass(i);
			    GL.Begin(GL.QUADS);
			    GL.Vertex3( 0, 0, 0.1f);
			    GL.Vertex3( 1, 0, 0.1f);
			    GL.Vertex3( 1, 1, 0.1f);
			    GL.Vertex3( 0, 1, 0.1f);
			    GL.End();
			}
			GL.PopMatrix();
		}
	}
	
	
	// ******************** Weather / TimeOfDay Modifiers ********************
	// sets briests / bloom for race cameras (each derived from base) based upon broad race track settings
	// we cache references to components so we don't then have to re-call them - hopefully,
	// doing it this way avoids any conflicts between cameras so newly active cameras aren't messing
	// up the post processing of the previous cameras
	public virtual void SetTrackConditions( GI_RaceTrackManager_TimeOfDay tOD, GI_RaceTrackManager_Visibility vis, GI_RaceTrackManager_Weather weather, Transform weatherSystem ){
		// A null weatherSystem stops Update from moving anything.
		WeatherTransform = weatherSystem; // for use with internal code to move weather around
		
		// Fetched again in case this runs before Awake, as on a camera that has not been active
		// yet.
		if( !BloomScript ){ BloomScript = this.GetComponent<BloomAndLensFlares>(); }
		if( !ToneMappingScript ){ ToneMappingScript = this.GetComponent<Tonemapping>(); }
		
		// LateDay and Clear only: wet turns bloom off and uses Hable tonemapping at 1.43, dry
		// turns bloom on and tonemapping off. Every other combination runs both effects.
		if( tOD == GI_RaceTrackManager_TimeOfDay.LateDay && vis == GI_RaceTrackManager_Visibility.Clear ){
			if( weather == GI_RaceTrackManager_Weather.Wet ){
				if( BloomScript && BloomScript.enabled ){
					BloomScript.enabled = false;
				}
				
				if( ToneMappingScript ){
					if( !ToneMappingScript.enabled ){
						ToneMappingScript.enabled = true;
					}
					ToneMappingScript.type = Tonemapping.TonemapperType.Hable;
					ToneMappingScript.exposureAdjustment = 1.43f;
				}
			}else{
				if( BloomScript ){
					if( !BloomScript.enabled ){
						BloomScript.enabled = true;
					}
					BloomScript.screenBlendMode = BloomScreenBlendMode.Add;
					BloomScript.hdr = HDRBloomMode.On;
					BloomScript.sepBlurSpread = 1.0f;
					BloomScript.useSrcAlphaAsMask = 0.38f;
					BloomScript.bloomIntensity = 0.9f;
					BloomScript.bloomThreshhold = 0.38f;
					BloomScript.bloomBlurIterations = 1;
					BloomScript.lensflares = false;
				}
				if( ToneMappingScript && ToneMappingScript.enabled ){
					ToneMappingScript.enabled = false;
				}
			}
		}else{
			if( BloomScript ){
				if( !BloomScript.enabled ){
					BloomScript.enabled = false;
				}
				BloomScript.enabled = true;
				BloomScript.screenBlendMode = BloomScreenBlendMode.Add;
				BloomScript.hdr = HDRBloomMode.On;
				BloomScript.sepBlurSpread = 0.7f;
				BloomScript.useSrcAlphaAsMask = 0;
				BloomScript.bloomIntensity = 0.9f;
				// Fog lowers the bloom threshold from 5.0 to 0.5, so far more of the image blooms.
				if( vis == GI_RaceTrackManager_Visibility.LightFog || vis == GI_RaceTrackManager_Visibility.HeavyFog ){
					BloomScript.bloomThreshhold = 0.5f;
				}else{
					BloomScript.bloomThreshhold = 5.0f;
				}
				BloomScript.bloomBlurIterations = 2;
				BloomScript.lensflares = false;
			}
			
			if( ToneMappingScript ){
				if( !ToneMappingScript.enabled ){
					ToneMappingScript.enabled = true;
				}
				// Both branches use Hable; only the exposure differs, 0.75 at night and 2.0
				// otherwise.
				if( tOD == GI_RaceTrackManager_TimeOfDay.Night ){
					ToneMappingScript.type = Tonemapping.TonemapperType.Hable;
					ToneMappingScript.exposureAdjustment = 0.75f;
				}else{
					ToneMappingScript.type = Tonemapping.TonemapperType.Hable;
					ToneMappingScript.exposureAdjustment = 2.0f;
				}
			}
		}
	}
}

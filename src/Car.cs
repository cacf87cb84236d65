using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Drives one car: wheel colliders, automatic gearbox, drag, brakes, damage models, lights, skid
/// marks and replay state.
/// </summary>
public class Car : MonoBehaviour {

	// Install Note: If one side's wheel turns the opposite way on a model, simply try making the same side shared wheels negative on both front and back.
	public Transform[] frontWheels;     // The wheel meshes for the front wheels
	public Transform[] rearWheels;      // The wheel meshes for the rear wheels

	// Default wheel friction curves (Run SetupWheelFrictionCurve() again to modify based on consistent changes. OR make your own system for changing wheel slip over time.)
	private WheelFrictionCurve forwardsWFC;	// Default acceleration wheel friction curve
	private WheelFrictionCurve sidewaysWFC;	// Default turning wheel friction curve
	private WheelFrictionCurve brakeWFC;	// Default braking wheel friction curve
	private WheelFrictionCurve handbrakeWFC;// Rear Wheel braking friction curve
	private WheelFrictionCurve handbrakeFWFC; // Front wheel "turn while braking" friction curve

	// Wheel array (List of all mesh wheel info combined to work as a unit)
	private Wheel[] wheels;                     // Array of all the wheels
	private float wheelCount;					// Number of wheels on the vehicle

	// Physics variables
	public AnimationCurve EngineTorqueCurve; 	// Engine torque in Newton-Meters (tweak to taste).
	private float throttle;						// Current amount of throttle
	private float steer;                        // Current amount of steering
	private bool handbrake;						// Current braking

	private float gearChange = 0;				// Cooldown between occasional automatic gear-swaps
    private int launchHelper = 0;               // Helps the car shift out of 1st gear while launching. Once it hits 3, the car stops helping itself.

	public Transform centerOfMass;				// Represents where the car is balanced (moved down as needed to make the car more "sticky")

	// Drivetrain variables
	private int currentGear;					// Currently selected gear
	
	public GameObject[] RearBodyModels;
	public GameObject[] FrontBodyModels;
	public GameObject[] LeftDoorModels;
	public GameObject[] RightDoorModels;
	
	public GameObject[] FrontLightModels;
	public GameObject[] RearLightModels;

	// Effects variables
	private Skidmarks skidmarks;                // Skidmarks onject to enhance visual appearance of vehicle on the track
	private ParticleEmitter skidSmoke;          // Particle smoke emitted from decaying rubber on the track

	private float[] skidmarkTime;				// Time on the tire for an applicable marking
    private bool isSlipping;                    // Track when our car slips so we can keep the tires from smoking

	private SoundController MySoundController;
	private Rigidbody MyRigidBody;
	private Transform MyTransform;

	private GI_RaceDriverAbstractController InputController;
	private GI_RaceTrackManager TrackManager;

	private bool canSteer = false;
	private bool canDrive = false;

	private int RearDamageIndex;			
	private int	FrontDamageIndex;			
	private int LeftDamageIndex;			
	private int RightDamageIndex;
    
    private float wheelRadius = 0.4f;				// Wheel radius for mesh warping (don't touch. This is synced with the mesh)
	public float suspensionRange = 0.2f;			// Suspension length before compressing (don't touch. This is synced with the mesh)
	public float suspensionDamper = 500.0f;    		// Affects travel speed of suspension states / compression
	public float suspensionSpringFront = 18500.0f; 	// Stiffness of the front wheel suspenion
	public float suspensionSpringRear = 9250.0f;    // Stiffness of the rear wheel suspension
	public float SlipFactor=0.7f;					// Multiplies wheel friction values. Choose between 0 and 1, where 1 is perfect grip.
    public int maximumTurn = 30;					// Wheel angle at low speeds (where vehicle rotation is desirable)
    public int minimumTurn = 12;					// Wheel angle at higher speeds (where vehicle stability is desirable)

	public float transmissionEfficiency = 0.7f;
    public float[] gearRatios = {2.3f, 1.78f, 1.3f, 1.0f, 0.74f, 0.5f};	// Gear test ratios
	public float[] gearThrottleLimiting = {0.2f, 0.2f, 0.2f, 1, 1, 1};		// Engine power Limiting in specific gears	
	public float[] autoRPMChangeUp = {3000, 3000, 3000, 3000, 4500};	// RPM for up-shifting gears
    public float diffRatio = 3.42f;         // Final drive ratio

	public float frontalArea = 2; 		    // Frontal area of the equivalent section of the body of your car - compared with a sphere for drag.
	public float sideAreaMultiplier = 3;	// Area of the side of your car, relative to its frontal area.
	public float coefDrag = 0.25f;          // Coefficient of drag. Measured relative to air density
	public float coefRollingResistance = 0.01f;     // Tires rolling resistance
	public float coefEngineBraking = 0.54f;         // Engine braking coefficient
	public float brakeTorque = 1000f;       // Top strength of vehicle brakes in Newton-Meters

	public float handbrakeTorque = 20000f;  // Top strength of parking brake in Newton-Meters

	// Speed checks
	public float topSpeed = 180;            // Top speed measured in Miles Per Hour
	private float rpm = 1000f;              // Engine current RPM
	
	public float SteeringHealth = 100.0f;
	public float EngineHealth = 100.0f;
	public float BrakingHealth = 100.0f;

    public Color BrakeLightsMaterial_VMColor = Color.red;
    public Color HeadLightsMaterial_VMColor = Color.white;

    public List<CarHeadLightInfo> HeadLightList = new List<CarHeadLightInfo>();
    public List<CarBrakeLightInfo> BrakeLightList = new List<CarBrakeLightInfo>();

    private Material BrakeLightsMaterial;
    private Material HeadLightsMaterial;

    private float BrakeLightsMaterial_OffIntensity = 8.0f;

    private bool BrakeLightsOn;
    private List<GameObject> LightGameObjects = new List<GameObject>();

    private GI_RaceTrackManager_TimeOfDay TimeOfDay;
    private GI_RaceTrackManager_Visibility Visibility;

    private GI_RaceDriverController_GearStatus gearStatus;
    
    private bool ThrottleDisabled = false;
	private bool Focus = false;

    private GI_CarMode carMode = GI_CarMode.Game;

    private float deltaTimeOverride = 0;
    #region NON TOUCHABLE - SPEED VARIATION VALUES
    private float sidewaysStiffnessOverride = -1f;
    #endregion

	/// <summary>
	/// Pairs a generated WheelCollider with its wheel mesh and keeps per-wheel skid and smoke
	/// state.
	/// </summary>
	private class Wheel {
		public WheelCollider collider;              // Holds wheel collider attached to the wheel (Don't touch, synced in the game-code with the mesh)
		public Transform wheelGraphic;              // Current position of the wheel graphic    
		public Transform tireGraphic;		// Wheel transform wich graphically holds the tires (like rims)
		public bool frontWheel;                     // Holds if the wheel is attached to the front/rear axles
		public bool rearWheel;
		public int lastSkidmark = -1;                     // Index to most recent skidmark for combining

		public Vector3 lastEmitPosition = Vector3.zero;   // Last position where smoke was emitted
		/// <summary>
		/// Initialized when the Wheel is created during Start.
		/// </summary>
		public float lastEmitTime = Time.time;            // Last time that smoke was emitted

		public Vector3 wheelVelo = Vector3.zero;		// Wheel rim spin velocity
		public Vector3 groundSpeed = Vector3.zero;      // Ground spin speed
	}
	
    #region VEHICLE SETUP - STARTUP, WHEEL COLLIDER SETUP & DEFAULTS

	// Perform global variable initialization and set default controller
	void Awake(){
		InputController = this.GetComponent<GI_RaceDriverAbstractController>();	
		MySoundController = this.GetComponent<SoundController>();
		
		TrackManager = GI_RaceTrackManager.Instance;
		MyRigidBody = this.rigidbody;
		MyTransform = this.transform;

        // The car starts as if in daylight, and Visibility keeps its default value. Update builds
        // the light objects on the first frame in which the track's settings differ.
        TimeOfDay = GI_RaceTrackManager_TimeOfDay.Day;

	}
	
	// Perform startup tasks
	void Start () {
		// This is an exact type match, so subclasses of GI_RaceDriverController are not detected.
		// With a steering wheel, minimumTurn equals maximumTurn and the turn angle no longer
		// shrinks with speed.
		if(this.InputController.GetType() == typeof(GI_RaceDriverController))
		{
			if(((GI_RaceDriverController)this.InputController).IsUsingWheel())
			{
				this.minimumTurn = this.maximumTurn;
			}			
		}

		// Wheel colliders
		this.wheels = new Wheel[this.frontWheels.Length + this.rearWheels.Length];
		this.SetupWheelColliders();				// Locate all of our wheeled wheels

		// Center of mass offset to lower the vehicle-sim center of gravity
		this.SetupCenterOfMass();

		// R&D Speed Calculations
		this.topSpeed = Convert_Miles_Per_Hour_To_Meters_Per_Second(this.topSpeed);

		// Skid marks and smoke
		this.SetUpSkidmarks();

		this.SetupBodyDamage(true);
	
		if( this.RearLightModels.Length > 0 && this.RearLightModels[0] != null && this.RearLightModels[0].renderer != null )
		{
			// Only the first model's first material drives the brake lights. renderer.materials
			// gives this renderer its own copies, so the changes affect only this car.
			this.BrakeLightsMaterial = this.RearLightModels[0].renderer.materials[0];
				
			this.BrakeLightsMaterial.SetFloat("_Intensity",0); // turn lights off
			this.BrakeLightsMaterial.SetColor("_VMColor",Color.black);
		}
	
		if( this.FrontLightModels.Length > 0 && this.FrontLightModels[0] != null && this.FrontLightModels[0].renderer != null )
		{
			this.HeadLightsMaterial = this.FrontLightModels[0].renderer.materials[0];
				
			this.HeadLightsMaterial.SetFloat("_Intensity",0); // turn lights off
			this.HeadLightsMaterial.SetColor("_VMColor",Color.black);
		}
		
		this.LightGameObjects.Clear();

	}

    private void ConstructLights()
    {
        // Rebuilding first tears down the existing lights, so repeated calls don't stack light
        // objects.
        if( LightGameObjects.Count > 0 )
            DestructLights();

        foreach(CarHeadLightInfo info in HeadLightList)
        {
            GameObject lightObject = new GameObject("Head Light");
            lightObject.transform.parent = MyTransform;
            lightObject.transform.localPosition = info.LocalPosition;
            lightObject.transform.localRotation = Quaternion.identity;
            lightObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);

            Light myLightComponent = lightObject.AddComponent<Light>();

            myLightComponent.type = info.Type;
            myLightComponent.color = info.LightColor;

            // Intensity is chosen only here. Update rebuilds the lights whenever time of day or
            // visibility changes, so the value follows those changes.
            if( TimeOfDay == GI_RaceTrackManager_TimeOfDay.Day )
            {
                myLightComponent.intensity = info.DayIntensity;
            }
            else
            {
                myLightComponent.intensity = info.NightIntensity;
            }

            myLightComponent.spotAngle = info.SpotAngle;
            myLightComponent.range = info.Range;

            myLightComponent.flare = info.HeadLightFlare;

            myLightComponent.renderMode = info.lightRenderMode;

            myLightComponent.cullingMask = info.myLayerMask;

            info.Light = myLightComponent;

            LightGameObjects.Add(lightObject);
        }

        foreach(CarBrakeLightInfo info in BrakeLightList)
        {
            GameObject lightObject = new GameObject("Brake Light");
            lightObject.transform.parent = MyTransform;
            lightObject.transform.localPosition = info.LocalPosition;
            lightObject.transform.localRotation = Quaternion.identity;
            lightObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
            
            Light myLightComponent = lightObject.AddComponent<Light>();

            myLightComponent.type = info.Type;
            myLightComponent.color = info.LightColor;

            myLightComponent.intensity = info.OffIntensity;
            myLightComponent.range = info.OffRange;

            myLightComponent.flare = info.BrakeFlare;
            myLightComponent.renderMode = LightRenderMode.ForceVertex;

            myLightComponent.cullingMask = info.myLayerMask;

            info.Light = myLightComponent;

            LightGameObjects.Add(lightObject);
        }

        if( BrakeLightsMaterial != null )
        {
            // The half-bright tail-light state. BrakeLightsTimer raises this to full colour and
            // intensity 50 while braking.
            BrakeLightsMaterial.SetFloat("_Intensity",BrakeLightsMaterial_OffIntensity); // turn lights on
            BrakeLightsMaterial.SetColor("_VMColor", BrakeLightsMaterial_VMColor/2.0f);
        }

        if( HeadLightsMaterial != null )
        {
            HeadLightsMaterial.SetFloat("_Intensity",50.0f); // turn lights on
            HeadLightsMaterial.SetColor("_VMColor", HeadLightsMaterial_VMColor);
        }
    }

    private void DestructLights()
    {
        foreach(GameObject lightObject in LightGameObjects)
        {
            GameObject.Destroy(lightObject);
        }

        LightGameObjects.Clear();

        foreach(CarHeadLightInfo infoSet in HeadLightList)
        {
            // Cleared so that BrakeLightsTimer skips lights that have been destroyed.
            infoSet.Light = null;
        }

        foreach(CarBrakeLightInfo infoSet in BrakeLightList)
        {
            infoSet.Light = null;
        }

        if( BrakeLightsMaterial != null )
        {
            BrakeLightsMaterial.SetFloat("_Intensity",0); // turn lights off
            BrakeLightsMaterial.SetColor("_VMColor",Color.black);
        }

        if( HeadLightsMaterial != null )
        {
            HeadLightsMaterial.SetFloat("_Intensity",0); // turn lights off
            HeadLightsMaterial.SetColor("_VMColor",Color.black);
        }
    }

	public void GetHealth( out float steeringHealth, out float engineHealth, out float brakingHealth )
	{
		steeringHealth = this.SteeringHealth;
		brakingHealth = this.BrakingHealth;
		engineHealth = this.EngineHealth;
	}

	public void ApplySteeringDamage( float amount )
    {
		this.SteeringWarningLightCheck(amount,this.SteeringHealth);
		// Health never goes below zero.
		this.SteeringHealth = Mathf.Max(this.SteeringHealth-amount,0.0f);
	}
	
	public void ApplyEngineDamage( float amount )
    {
		this.WarningLightCheck(amount,this.EngineHealth);
		this.EngineHealth = Mathf.Max(this.EngineHealth-amount,0.0f);
	}

	public void ApplyBrakingDamage( float amount )
    {
		this.WarningLightCheck(amount,this.BrakingHealth);
		this.BrakingHealth = Mathf.Max(this.BrakingHealth-amount,0.0f);
	}

	// Check whether the damage takes the health below 75 or 30.  If one of those breakpoints is crossed,
	// send a GUI message describing the damage taken and, if this car has focus, play the warning lights sound.
	private void WarningLightCheck(float damage, float health)
	{		
		float damagedHealth = health-damage;
		// Called with the health before damage, so only a crossing of 75 or 30 raises the warning.
		// Example: 80 minus 10 crosses 75. 80 minus 60 crosses both thresholds but sends only one
		// message.
		if( ((damagedHealth < 30.0f && health >= 30.0f) ||
		    (damagedHealth < 75.0f && health >= 75.0f)) ) {
			
			if( this.TrackManager != null && this.InputController != null )
			{
				string MessageForUser = this.TrackManager.GetCompetitorInfo(this.InputController.TrackManagerID).GetDriverName()+" has sustained some serious damage!";
	            this.InputController.DispatchGUIMessage(MessageForUser, 7.0f);
	        }
            
            if(this.MySoundController && Focus)
            {
                this.MySoundController.PlayWarningLights();
            }
		}
	}

	// Check the damage required to reduce the health to 65% and 85%.  If those breakpoints are crossed
	// send a GUI message describing the damage taken.
	private void SteeringWarningLightCheck(float damage, float health)
	{		
		if( this.TrackManager == null )
			return;
		
		float damagedHealth = health-damage;
		// Same check as WarningLightCheck, with steering thresholds of 85 and 65.
		if( ((damagedHealth < 65.0f && health >= 65.0f) ||
		    (damagedHealth < 85.0f && health >= 85.0f)) ) {
			
			string MessageForUser = this.TrackManager.GetCompetitorInfo(this.InputController.TrackManagerID).GetDriverName()+" has sustained some serious damage!";
            this.InputController.DispatchGUIMessage(MessageForUser, 7.0f);
	        
            if(this.MySoundController != null && Focus)
            {
                this.MySoundController.PlayWarningLights();
            }
		}
	}
		
	public void SetupBodyDamage(bool ResetDamage)
	{
		if( ResetDamage )
			this.RearDamageIndex = this.FrontDamageIndex= this.LeftDamageIndex= this.RightDamageIndex= 0;
		
		this.SetFrontDamageModel();
		this.SetRearDamageModel();
		this.SetLeftDamageModel();
		this.SetRightDamageModel();
	}

	private void SetFrontDamageModel()
	{			
		for(int i=0;i<this.FrontBodyModels.Length;i++)
		{
			// Exactly one model per side is active: the one at the current damage index.
			if( this.FrontBodyModels[i] )
				this.FrontBodyModels[i].SetActive(i == this.FrontDamageIndex);	
			if( GI_RaceCameraManager.Instance != null ) //refresh the rear view renderers to process any deactivated renderers
				GI_RaceCameraManager.Instance.RefreshRearViewMirrorRenderers();
		}
	}
	
	private void SetRearDamageModel()
	{
		for(int i=0;i<this.RearBodyModels.Length;i++)
		{
			if( this.RearBodyModels[i] )
				this.RearBodyModels[i].SetActive(i == this.RearDamageIndex);	
			if( GI_RaceCameraManager.Instance != null ) //refresh the rear view renderers to process any deactivated renderers
				GI_RaceCameraManager.Instance.RefreshRearViewMirrorRenderers();
		}
	}
	
	private void SetLeftDamageModel()
	{
		for(int i=0;i<this.LeftDoorModels.Length;i++)
		{
			if( this.LeftDoorModels[i] )
				this.LeftDoorModels[i].SetActive(i == this.LeftDamageIndex);	
			if( GI_RaceCameraManager.Instance != null ) //refresh the rear view renderers to process any deactivated renderers
				GI_RaceCameraManager.Instance.RefreshRearViewMirrorRenderers();
		}
	}
	
	private void SetRightDamageModel()
	{
		for(int i=0;i<this.RightDoorModels.Length;i++)
		{
			if( this.RightDoorModels[i] )
				this.RightDoorModels[i].SetActive(i == this.RightDamageIndex);	
			if( GI_RaceCameraManager.Instance != null ) //refresh the rear view renderers to process any deactivated renderers
				GI_RaceCameraManager.Instance.RefreshRearViewMirrorRenderers();
		}
	}
	
	public void ApplyFrontBodyDamage()
	{
		StartCoroutine(StallThrottle(2));
		
		if( this.TrackManager != null && this.InputController != null )
		{
			string MessageForUser = this.TrackManager.GetCompetitorInfo(this.InputController.TrackManagerID).GetDriverName()+" has some severe front body damage!";
            this.InputController.DispatchGUIMessage(MessageForUser, 7.0f);
        }

		// The stall and message above happen even when the last damage model is already showing.
		// The index saturates at the last model.
		if( this.FrontDamageIndex >= this.FrontBodyModels.Length-1 )
			return;

		this.FrontDamageIndex++;

		//register replay event
		if(GI_GameManager.Instance != null)
		{
			// Damage is recorded for replay only in Race and QuickRace, and never during playback,
			// so replaying a hit does not record it again.
			if(GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.Race || GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.QuickRace)
			{
                if(this.carMode != GI_CarMode.Playback && TrackManager != null && InputController != null)
                    TrackManager.RegisterReplayEvent(new GI_ReplayEvent_BodyDamage(GI_Replay_EventType.FrontBodyDamage,TrackManager.GetCompetitorInfo(InputController.TrackManagerID).GetGameManagerID()));
			}
		}
		
		this.SetFrontDamageModel();
    }

	public void UndoFrontBodyDamage()
	{
		// Undo only steps the model back. It stalls nothing, sends no message and records no
		// replay event.
		if( this.FrontDamageIndex <= 0 )
			return;

		FrontDamageIndex--;
		
		this.SetFrontDamageModel();
    }
	
	
	public void ApplyRearBodyDamage()
	{
		StartCoroutine(StallThrottle(2));

		if( this.TrackManager != null && this.InputController != null )
		{
			string MessageForUser = this.TrackManager.GetCompetitorInfo(this.InputController.TrackManagerID).GetDriverName()+" has some severe rear body damage!";
            this.InputController.DispatchGUIMessage(MessageForUser, 7.0f);
        }
		
		if( this.RearDamageIndex >= this.RearBodyModels.Length-1 )
			return;
		
		this.RearDamageIndex++;
		
        // 0 and 1 are the only models with light transforms
        if( this.RearDamageIndex < 2 )
        {
            // Switches the brake lights to the new rear model's material and sets it to match the
            // current time of day and visibility.
            this.BrakeLightsMaterial = this.RearLightModels[this.RearDamageIndex].renderer.materials[0];
            
            if( this.BrakeLightsMaterial != null )
            {
                if( TimeOfDay == GI_RaceTrackManager_TimeOfDay.Day && Visibility == GI_RaceTrackManager_Visibility.Normal )
                {
		            this.BrakeLightsMaterial.SetFloat("_Intensity",0); // turn lights off
		            this.BrakeLightsMaterial.SetColor("_VMColor",Color.black);
                }
                else
                {
                    this.BrakeLightsMaterial.SetFloat("_Intensity",BrakeLightsMaterial_OffIntensity); // turn lights on
		            this.BrakeLightsMaterial.SetColor("_VMColor", BrakeLightsMaterial_VMColor/2.0f);
                }
	        }
        }
		
		//register replay event
		if(GI_GameManager.Instance != null)
		{
			if(GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.Race || GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.QuickRace)
			{
                if(this.carMode != GI_CarMode.Playback && TrackManager != null && InputController != null)
                    TrackManager.RegisterReplayEvent(new GI_ReplayEvent_BodyDamage(GI_Replay_EventType.RearBodyDamage,TrackManager.GetCompetitorInfo(InputController.TrackManagerID).GetGameManagerID()));
			}
		}		
		this.SetRearDamageModel();
	}

	public void UndoRearBodyDamage()
	{
		if( this.RearDamageIndex <= 0 )
			return;

		RearDamageIndex--;
		
		// 0 and 1 are the only models with light transforms
        if( this.RearDamageIndex < 2 )
        {
            this.BrakeLightsMaterial = this.RearLightModels[this.RearDamageIndex].renderer.materials[0];
            
            if( this.BrakeLightsMaterial != null )
            {
                if( TimeOfDay == GI_RaceTrackManager_TimeOfDay.Day && Visibility == GI_RaceTrackManager_Visibility.Normal )
                {
		            this.BrakeLightsMaterial.SetFloat("_Intensity",0); // turn lights off
		            this.BrakeLightsMaterial.SetColor("_VMColor",Color.black);
                }
                else
                {
                    this.BrakeLightsMaterial.SetFloat("_Intensity",BrakeLightsMaterial_OffIntensity); // turn lights on
		            this.BrakeLightsMaterial.SetColor("_VMColor", BrakeLightsMaterial_VMColor/2.0f);
                }
	        }
        }

		this.SetRearDamageModel();
	}
	
	public void ApplyLeftBodyDamage()
	{
		if( this.TrackManager != null && this.InputController != null )
		{
			string MessageForUser = this.TrackManager.GetCompetitorInfo(this.InputController.TrackManagerID).GetDriverName()+" has taken some damage!";
            this.InputController.DispatchGUIMessage(MessageForUser, 7.0f);
        }
		
		if( this.LeftDamageIndex >= this.LeftDoorModels.Length-1 )
			return;

		this.LeftDamageIndex++;
		
		//register replay event
		if(GI_GameManager.Instance != null)
		{
			if(GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.Race || GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.QuickRace)
			{
                if(this.carMode != GI_CarMode.Playback && TrackManager != null && InputController != null)
                    TrackManager.RegisterReplayEvent(new GI_ReplayEvent_BodyDamage(GI_Replay_EventType.LeftBodyDamage,TrackManager.GetCompetitorInfo(InputController.TrackManagerID).GetGameManagerID()));
			}
		}
		
		this.SetLeftDamageModel();
	}

	public void UndoLeftBodyDamage()
	{
		if( this.LeftDamageIndex <= 0 )
			return;

		LeftDamageIndex--;
		
		this.SetLeftDamageModel();
	}
	
	public void ApplyRightBodyDamage()
	{
		if( this.TrackManager != null && this.InputController != null )
		{
			string MessageForUser = this.TrackManager.GetCompetitorInfo(this.InputController.TrackManagerID).GetDriverName()+" has taken some damage!";
            this.InputController.DispatchGUIMessage(MessageForUser, 7.0f);
        }
		
		if( this.RightDamageIndex >= this.RightDoorModels.Length-1 )
			return;
		
		this.RightDamageIndex++;
		
		//register replay event
		if(GI_GameManager.Instance != null)
		{
			if(GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.Race || GI_GameManager.Instance.RaceType == GI_GameManager_RaceType.QuickRace)
			{				
                if(this.carMode != GI_CarMode.Playback && TrackManager != null && InputController != null)
                    TrackManager.RegisterReplayEvent(new GI_ReplayEvent_BodyDamage(GI_Replay_EventType.RightBodyDamage,TrackManager.GetCompetitorInfo(InputController.TrackManagerID).GetGameManagerID()));
			}
		}
		
		this.SetRightDamageModel();
	}

	public void UndoRightBodyDamage()
	{
		if( this.RightDamageIndex <= 0 )
			return;

		RightDamageIndex--;
		
		this.SetRightDamageModel();
	}


	public void SetSidewaysStiffnessOverride( float stiffnessOverride )
    {
		this.sidewaysStiffnessOverride = stiffnessOverride;
	}
    #endregion
	
    #region VEHICLE FUNCTION; PHYSICS WORK

	// Update is called once per frame
	void Update () {
        if(this.TrackManager != null )
        {
            GI_RaceTrackManager_TimeOfDay _timeOfDay = TrackManager.TimeOfDay;
            GI_RaceTrackManager_Visibility _visibility = TrackManager.Visibility;

            if( _timeOfDay != TimeOfDay || _visibility != Visibility )
            {
                TimeOfDay = _timeOfDay;
                Visibility = _visibility;

                if(_timeOfDay == GI_RaceTrackManager_TimeOfDay.Day && _visibility == GI_RaceTrackManager_Visibility.Normal)
                    DestructLights();
                else
                    ConstructLights();
            }
        }

        Vector3 relVel = MyTransform.InverseTransformDirection(MyRigidBody.velocity);
		this.UpdateWheelGraphics(relVel);
	}
	
	void FixedUpdate()
    {
        Vector3 relVel = MyTransform.InverseTransformDirection(MyRigidBody.velocity);

        this.GetInput(relVel);        

        // Neutral, or an inactive controller, pins the car in place by zeroing its velocity every
        // fixed step.
        if( gearStatus == GI_RaceDriverController_GearStatus.Neutral || !InputController.IsActive() )
        {
			MyRigidBody.velocity = new Vector3(0.0f,0.0f,0.0f);
		}
        else
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed time step.
            gearChange -= Time.deltaTime;

            if(this.carMode != GI_CarMode.Playback)
            {
                this.UpdateFriction(relVel);
                this.ApplyResistanceForces(relVel);

                if( !ThrottleDisabled && gearChange <= 0 )
                {
                    this.ApplyMotorTorque();
                }

                this.ApplyBrakeTorque(relVel);
                this.CalculateRPM(relVel);
            }

            this.UpdateGear(relVel);
        }

        this.CalculateState();

        // In playback, friction, torque, RPM and steering are not simulated. Pose, throttle, steer
        // and rpm arrive through SetStateFromKey instead.
        if(this.carMode != GI_CarMode.Playback)
            this.ApplySteering(canSteer, relVel);
    }

	// Update the friction curves to account for inertia.
	private void UpdateFriction(Vector3 relativeVelocity){
        float trackSlipModifier = 1.0f;

        if(this.TrackManager != null )
            trackSlipModifier = TrackManager.TrackSlipModifier;

        // Under 1 mph a very stiff sideways curve stops the car creeping sideways. brakeWFC keeps
        // its last stiffness in this case.
        if( Mathf.Abs(this.GetCurrentMPH()) < 1.0f ) // very low speed - essentially stopped or coming to a stop
        {
            sidewaysWFC.stiffness = 20;
        }
        else //moving fast ...
        {
            // -1 means no override is set.
            if(this.sidewaysStiffnessOverride != -1f)	// May change when in water of grass or stopped
            {
                this.sidewaysWFC.stiffness = this.sidewaysStiffnessOverride;
            }
            else
            {
                this.sidewaysWFC.stiffness = this.SlipFactor * trackSlipModifier;	// Adjusts wheel slip based on handling mode         
		    }

		    this.brakeWFC.stiffness = trackSlipModifier * this.SlipFactor;
	    }

		if(relativeVelocity.z > 0){
			// Calculate a "softness" when shifting into higher gears
            float softnessMultiplier = Mathf.Clamp01((this.currentGear + 1f) / this.gearRatios.Length);
			forwardsWFC.stiffness = Mathf.Clamp(Mathf.Lerp(0, 1, softnessMultiplier), .6f, 1); 
		}

		// Loop through all our wheel values and apply
		foreach (Wheel wheel in this.wheels) {
			// Use special values provided for when handbraking. 
            if(handbrake && wheel.rearWheel)
            {
                // ApplyBrakeTorque runs after this in the same step and leaves these wheels as set here.
                wheel.collider.brakeTorque = this.handbrakeTorque;
                wheel.collider.sidewaysFriction = handbrakeWFC;
            }
            else if(handbrake && wheel.frontWheel)
            {
                wheel.collider.sidewaysFriction = handbrakeFWFC;
            }
            else
            {
                wheel.collider.sidewaysFriction = sidewaysWFC;
            }

			// Set Friction values for driving or idle states (FX Acceleration)
			if(Mathf.Sign(this.throttle) == Mathf.Sign(relativeVelocity.z)){
				wheel.collider.forwardFriction = forwardsWFC;
			} else {
				wheel.collider.forwardFriction = brakeWFC;
			}
		}
		
		// The override lasts one fixed step only, so a caller must set it again every step to keep
		// it in force. -1 is the "no override" value, so an override of exactly -1 cannot be
		// requested.
		this.sidewaysStiffnessOverride = -1;
    }

	// Apply pretend drag to the car rb to give ita  nice top speed and recreate "terminal velocity"
	// drag = 0.5 * coefficient of drag * wind speed squared * frontal area
	private void ApplyResistanceForces( Vector3 relVel ){

		Vector3 dragVec = new Vector3(
			-relVel.x * Mathf.Abs(relVel.x),
			-relVel.y * Mathf.Abs(relVel.y),
			-relVel.z * Mathf.Abs(relVel.z)
			);	
		
		// 1.2041 is the density of air in kg/m^3. With the defaults, 0.5 * 0.25 * 2 * 1.2041 =
		// 0.301. At 30 m/s forward that gives 0.301 * 900 = 271 N.
		float dragConst = 0.5f * this.coefDrag * this.frontalArea * 1.2041f;
		
		dragVec.x = dragVec.x * (dragConst * this.sideAreaMultiplier);
		dragVec.z = dragVec.z * dragConst;
		dragVec.y = dragVec.y * (dragConst * this.sideAreaMultiplier);
        	
		// Applied rolling resistance FX last, because it's returning a Vector3.
		float rollingConst = this.coefRollingResistance * 9.81f;

		Vector3 rollingResistanceVec = -Mathf.Sign(relVel.z)
                * MyTransform.forward
                * (rollingConst * MyRigidBody.mass);
		
		// Below 0.0981 m/s (0.01 * 9.81) rolling resistance is dropped. Mathf.Sign(0) is 1, so a
		// car at rest would otherwise be pushed backwards.
		if(Mathf.Abs(relVel.z) < rollingConst){
			rollingResistanceVec *= 0;
		}
		
		// Apply final force values to rigidbody
		if( gearStatus == GI_RaceDriverController_GearStatus.Engaged )
        {
            // Apply air drag
			MyRigidBody.AddForce(MyTransform.TransformDirection(dragVec), ForceMode.Force);
			
			// Apply wheel friction
			if(this.canDrive)
				MyRigidBody.AddForce(rollingResistanceVec, ForceMode.Force);
		}
	}

	// Apply motor torque (FX AUTOACCELERATE)
	private void ApplyMotorTorque(){
		float motorTorque;
		// Set propper wheel spin rate limits where the calculations don't return a good result
		float wheelSpinRate = Mathf.Abs(this.rpm); 

		// The torque curve is never sampled below 2500 rpm, and during a gear-change cooldown it
		// is sampled at exactly 2500.
		if(wheelSpinRate < 2500 || gearChange > 0) {
			wheelSpinRate = 2500;
		}
		// Get the engine power at the calculated wheelSpinRate (RPM) and apply gear acceleration limits if needed		
		float enginePower = EngineTorqueCurve.Evaluate(wheelSpinRate);
		float gearPowerLimit = this.gearThrottleLimiting[this.currentGear];	

		// If our car is in first gear but has only been sifted up a few times on the current launch,
		// slow the acceleration so the player doesn't tear up the track.
		if( this.launchHelper < 3 ) {
			gearPowerLimit = 0.5f;
		}

		// enginePower is the value gathered from Engine torque curve, then applied limits based on RPM and acceleration limits of current gear.
        // Next the throttle (throttle setting between -1 and 1) is multiplied by the values to give us a true Newton Meters value. Still
		// not the actuall effect of what is applied to the wheels yet. It's just a target value. (The curve values directly map Newton-Meters forclarity)
		float reportedTorque = enginePower * this.throttle * gearPowerLimit;

		// After computing Newton Meters from the engine, we need to translate it into actual effect on the street.
		// To do that we apply the values to the wheels. Transmission Efficiency, Gear Ratios then
		// Differential ratio are all factored into the equation.
		motorTorque = reportedTorque * this.gearRatios[this.currentGear] * this.diffRatio * this.transmissionEfficiency;

		foreach(Wheel wheel in this.wheels){
			wheel.collider.motorTorque = motorTorque;
		}
	}

	// Apply brake torque to each wheel when the throttle works against the direction of travel
	private void ApplyBrakeTorque( Vector3 relVel ){
		// low velocity: no brake holds the car, so it can pull away either way
		bool stopped = Mathf.Abs(relVel.z) < 0.01;

		foreach (Wheel wheel in this.wheels){
			// The handbrake holds the rear wheels.
			if(handbrake && wheel.rearWheel) continue;
			// Stop the brake if need be. 
			if(stopped || Mathf.Sign(this.throttle) == Mathf.Sign(relVel.z)){
				wheel.collider.brakeTorque = 0;
			} else {
				// Example: throttle -0.5 at 3000 rpm gives 1000 * 0.5 + 0.54 * 50 = 527 Nm.
				wheel.collider.brakeTorque = this.brakeTorque * Mathf.Abs(this.throttle) + this.coefEngineBraking * (this.rpm / 60);
			}
		}
	}

	private void CalculateRPM(Vector3 relVel){

		float avg = 0; 
		float radius = 0;

		foreach(Wheel wheel in this.wheels){
			// Only the first wheel is read before the break, so every wheel is assumed to spin at
			// the same rate. Example: 400 wheel rpm in first gear gives 400 * 2.3 * 3.42 = 3146
			// engine rpm.
			avg = wheel.collider.rpm; // All wheels spin at the same rate
			
			// We presume the engine power is directly transfered to the wheels (no clutch modelling)
			this.rpm = avg * this.gearRatios[this.currentGear] * this.diffRatio;
			
			// grab the radius. Mesh synced with physics (1-in to 1-mesh-unit: replaces the *2 * PI /60)
			radius = wheel.collider.radius;
			break;
		}

		// Spinning too fast
		float projVel = avg * 2 * Mathf.PI * radius/60;

		if( Mathf.Abs(projVel - relVel.z) > 1f ){
			this.isSlipping = true;
		} else {
			this.isSlipping = false;
		}
	}

    #endregion

    #region VEHICLE SETUP FUNCTION; WHEELCOLLIDER SETUP & WHEEL LOCATION

	// Setup all of the wheels (State, Wheel Collider, spring, damper, wheelMesh, & beginning state)
	private void SetupWheelColliders() {
		SetupWheelFrictionCurve();

		// Loop through all of our front wheels, setup the wheel collider, and set the wheel graphic
		int i = 0;
		foreach(Transform wheelTransform in this.frontWheels){
			this.wheels [i] = SetupWheel(wheelTransform, true, "Car");
			i++;
		}

		// Loop through all of our rear wheels, setup the wheel collider, and set the wheel graphic
		foreach(Transform wheelTransform in this.rearWheels){
			this.wheels [i] = SetupWheel(wheelTransform, false, "Car");
			i++;
		}
	}

	// Setup wheel friction curves
	private void SetupWheelFrictionCurve(){
		forwardsWFC = new WheelFrictionCurve();
		forwardsWFC.extremumSlip = 1.0f;
		forwardsWFC.extremumValue = 5000.0f;
		forwardsWFC.asymptoteSlip = 2.0f;
        forwardsWFC.asymptoteValue = 3000.0f;
        forwardsWFC.stiffness = 0.4f;

		sidewaysWFC = new WheelFrictionCurve();
		sidewaysWFC.extremumSlip = 1.0f;
		sidewaysWFC.extremumValue = 300.0f; // Cornering grip
		sidewaysWFC.asymptoteSlip = 2.0f;
		sidewaysWFC.asymptoteValue = 150.0f;
		sidewaysWFC.stiffness = 0.1f;

		brakeWFC = new WheelFrictionCurve();
		brakeWFC.extremumSlip = 1.0f;
		brakeWFC.extremumValue = 350.0f;
		brakeWFC.asymptoteSlip = 2.0f;
		brakeWFC.asymptoteValue = 150.0f; // Braking
		brakeWFC.stiffness = 0.1f;

        handbrakeFWFC = new WheelFrictionCurve();
        handbrakeFWFC.extremumSlip = 1.0f;
        handbrakeFWFC.extremumValue = 350.0f;
        handbrakeFWFC.asymptoteSlip = 2.0f;
        handbrakeFWFC.asymptoteValue = 150.0f;
        handbrakeFWFC.stiffness = 0.1f;

        handbrakeWFC = new WheelFrictionCurve();
        handbrakeWFC.extremumSlip = 1.0f;
        handbrakeWFC.extremumValue = 350.0f;
        handbrakeWFC.asymptoteSlip = 2.0f;
        handbrakeWFC.asymptoteValue = 150.0f;
        handbrakeWFC.stiffness = 0.02f;
	}

	// Setup wheel collider and joints
	private Wheel SetupWheel(Transform wheelTransform, bool isFrontWheel, string objectLayer){
		GameObject wheelObject = new GameObject(wheelTransform.name + " Collider");

		wheelObject.transform.position = wheelTransform.position; // Reset the wheel position reference for the generated wheel collider wheel object
		wheelObject.transform.parent = transform; // The wheel objects are a child of this vehicle's main body.
		wheelObject.transform.rotation = wheelTransform.rotation; // Sets the rotatoin of the wheel collider to equal that of the graphical wheel as starup
		
		// The layer named by objectLayer must exist in the project.
		int desiredLayer = LayerMask.NameToLayer(objectLayer);		
		wheelObject.layer = desiredLayer;

		WheelCollider wheelCollider = wheelObject.AddComponent(typeof(WheelCollider)) as WheelCollider; // Add and Cache WheelCollider

		wheelCollider.suspensionDistance = this.suspensionRange; // Say how far the wheel should be able to extend when the suspension is uncompressed
		JointSpring jointSpring = wheelCollider.suspensionSpring;
        // Apply different string settings for the front or rear wheels (given how you sit in car visual-center to wheel)
        if (isFrontWheel)
            jointSpring.spring = this.suspensionSpringFront;
        else
            jointSpring.spring = this.suspensionSpringRear;
        jointSpring.damper = this.suspensionDamper;
        wheelCollider.suspensionSpring = jointSpring;
		wheelCollider.mass = 3.2f; // Give the wheels a bit of mass for rigidbody interaction.
				
		wheelCollider.sidewaysFriction = sidewaysWFC; // Set friction curves for wheel when added
		wheelCollider.forwardFriction = forwardsWFC;
		
		Wheel w = new Wheel();
		w.collider = wheelCollider; // Cache WheelCollider
		w.wheelGraphic = wheelTransform; // Cache wheelMesh transform
		// GetComponentsInChildren includes the wheel itself at index 0, so index 1 is its first
		// child in hierarchy order. Each wheel needs at least one child with a renderer.
		w.tireGraphic = wheelTransform.GetComponentsInChildren<Transform>()[1];
		// Radius is half the renderer's world-space height, so model scale is included.
		// wheelRadius ends up holding the value from the last wheel set up.
		this.wheelRadius = w.tireGraphic.renderer.bounds.size.y / 2;
		w.collider.radius = this.wheelRadius;
		
		if(isFrontWheel){
			w.frontWheel = true;
			
			wheelObject = new GameObject(wheelTransform.name + " Steer Column"); // The "steer column" is the place where th wheel graphic sits on the body.
			wheelObject.transform.position = wheelTransform.position;
			wheelObject.transform.rotation = wheelTransform.rotation;
			wheelObject.transform.parent = transform;
			
			// Reparented so that UpdateWheelGraphics can steer the graphic by rotating this
			// column.
			wheelTransform.parent = wheelObject.transform; // Our wheel graphic is a child of the steer column.
		} else {
			w.rearWheel = true;
			// The rear wheels don't need a steer column (They don't turn with the steering)
		}
		
		
		return w;
	}

	// Lower center of gravity by a little
	private void SetupCenterOfMass(){
		if(centerOfMass != null){
			MyRigidBody.centerOfMass = centerOfMass.localPosition; // Shifts the car's center of gravity to where the engineer wanted it: The small empty "center of gravity" in the base of the car model. (You can customize this value per vehicle)
		}
	}

	// Find any skidmark manager object in the scene and its smoke emitter.
	private void SetUpSkidmarks() {
		if(FindObjectOfType(typeof(Skidmarks))){
			this.skidmarks = (Skidmarks)FindObjectOfType(typeof(Skidmarks));
			this.skidSmoke = this.skidmarks.GetComponentInChildren<ParticleEmitter>();
		}

		// Indexed by wheel position in UpdateWheelGraphics, so the car can have at most four
		// wheels.
		this.skidmarkTime = new float[4];

		for(int i = 0; i <= 3; ++i){
			this.skidmarkTime[i] = 0; // Start all with a zero timer value
		}
	}

    #endregion

    //Input
    #region VEHICLE FUNCTION UI INPUT
	private void GetInput(Vector3 relativeVelocity){	
		if (this.InputController == null)
			return;
						
		if(this.carMode != GI_CarMode.Playback)
		{
			// Damage reduces steering, braking and engine response
			float steeringHandlingModifier = Mathf.Clamp((this.SteeringHealth/100.0f),0.5f,1.0f);
			float brakingHandlingModifier = Mathf.Clamp((this.BrakingHealth/100.0f),0.1f,1.0f);
			float enginePowerModifier = Mathf.Clamp((this.EngineHealth/100.0f),0.03f,1.0f);

			throttle = this.InputController.GetThrottle();

            // Throttle matching the direction of travel is scaled by engine health; throttle
            // against it is braking and is scaled by braking health. Mathf.Sign(0) is 1, so zero
            // speed counts as forward.
            if( HaveTheSameSign(throttle,relativeVelocity.z) )
			{
                throttle *= enginePowerModifier;
			}
			else
			{
                throttle *= brakingHandlingModifier;
			}

            steer = this.InputController.GetSteering() * steeringHandlingModifier;
            handbrake = this.InputController.IsBraking();
		}

        gearStatus = this.InputController.GetGearStatus();
		
        // The threshold applies after damage scaling. At BrakingHealth 10, full reverse input
        // gives only -0.1 and does not light the brakes.
        if( this.throttle < -0.15f && this.BrakeLightsOn == false )
        {
			StartCoroutine(BrakeLightsTimer());
        }
	}
	
	public void Stall(float Secs)
	{
		StartCoroutine(StallThrottle(Secs));
	}

	private IEnumerator StallThrottle(float secs)
	{
		this.ThrottleDisabled = true;		
		yield return new WaitForSeconds(secs);		
		this.ThrottleDisabled = false;		
	}

	private IEnumerator BrakeLightsTimer()
	{
		// Without a brake-light material the coroutine ends at once and BrakeLightsOn stays false.
		if( this.BrakeLightsMaterial != null )
		{
			this.BrakeLightsOn = true;
			this.BrakeLightsMaterial.SetFloat("_Intensity",50.0f);
			this.BrakeLightsMaterial.SetColor("_VMColor", BrakeLightsMaterial_VMColor);

            foreach(CarBrakeLightInfo lightInfo in BrakeLightList)
            {
                if( lightInfo.Light != null )
                {
                    lightInfo.Light.range = lightInfo.OnRange;
                    lightInfo.Light.intensity = lightInfo.OnIntensity;
                }
            }

			yield return new WaitForSeconds(1);
			
			// After the one-second flash, the lights drop back to the state that matches the time
			// of day and visibility at that moment.
			if( TimeOfDay == GI_RaceTrackManager_TimeOfDay.Day && Visibility == GI_RaceTrackManager_Visibility.Normal ) //during the if statement time is still passing
			{
				this.BrakeLightsMaterial.SetFloat("_Intensity",0);
				this.BrakeLightsMaterial.SetColor("_VMColor",Color.black);
			}
			else
			{
				this.BrakeLightsMaterial.SetFloat("_Intensity",BrakeLightsMaterial_OffIntensity); // turn lights on
		        this.BrakeLightsMaterial.SetColor("_VMColor", BrakeLightsMaterial_VMColor/2.0f);
			}

            foreach(CarBrakeLightInfo lightInfo in BrakeLightList)
            {
                if( lightInfo.Light != null )
                {
                    lightInfo.Light.range = lightInfo.OffRange;
                    lightInfo.Light.intensity = lightInfo.OffIntensity;
                }
            }

			this.BrakeLightsOn = false;
		}
	}
    #endregion

    #region VEHICLE FUNCTION; GFX UPDATE
	// Update the wheel graphics
	private void UpdateWheelGraphics( Vector3 relativeVelocity){

		WheelCollider curWheelCollider = null;
		WheelHit CorrWheelHit;
		int i = -1;
		int groundedWheels = 0;
		int offRoadWheels = 0;

		// Check only if we are drifting (sideways velocity of the car is breaking the static friction coefficent)
		float carLocalRightVel = Mathf.Abs(Vector3.Dot(MyTransform.right, MyRigidBody.velocity));
                
        if(MySoundController != null)
        {
            // Sideways speed above 7 m/s starts the skid sound even if no skid mark is drawn.
            if(carLocalRightVel > 7 || (this.isSlipping && this.canDrive) )
            {
                MySoundController.Skid(true,1.0f);
            }
            MySoundController.PlayOffRoad(false, 0f);
        }

		foreach (Wheel curWheel in wheels){

			i++; // Record what wheel we are on (check Wheel class)
			CorrWheelHit = new WheelHit();

			curWheelCollider = curWheel.collider; // Cache the wheel collider.
            
            if(curWheelCollider.GetGroundHit(out CorrWheelHit))
            {
                groundedWheels++;
                // OffRoad Layer Check
                if (Focus && CorrWheelHit.collider.gameObject.layer == LayerMask.NameToLayer("OffRoad"))
                {
                    if (relativeVelocity.magnitude > 2)
                    {
                        if (this.MySoundController != null)
                        {
                            MySoundController.PlayOffRoad(true, Mathf.Clamp((1.0f - (relativeVelocity.magnitude / topSpeed)), 0.45f, 0.65f));
                        }
                        
                        offRoadWheels++;
                    }
                }

                // Move the wheel graphic to the position of the wheel collider
                curWheel.wheelGraphic.position = (curWheelCollider.transform.position);

                // Get velocity and ground slip vector
                curWheel.wheelVelo = MyRigidBody.GetPointVelocity(CorrWheelHit.point);
                curWheel.groundSpeed = curWheel.wheelGraphic.InverseTransformDirection(curWheel.wheelVelo);

                // Add skidmarks
                if (skidmarks) //re-allow skidmarks on all wheels
                {
                    // Timing
                    if(this.skidmarkTime[i] < 0.02f && curWheel.lastSkidmark != -1){
                        this.skidmarkTime[i] += Time.deltaTime;
                    }else{
						// Clear out values and draw Skidmark
                        float distDiff = this.skidmarkTime[i] == 0 ? Time.deltaTime : this.skidmarkTime[i];
                        this.skidmarkTime[i] = 0;
                        
                        float handbrakeSlipMultiplier = 0;
                        if (this.handbrake && curWheel.rearWheel)
                        {
                            // Example: a rear wheel moving at 20 m/s under handbrake adds 6 to the
                            // mark strength.
                            handbrakeSlipMultiplier = curWheel.wheelVelo.magnitude * 0.3f;
                        }
                         
                        // Sideways wheel speed beyond 15 m/s counts as a drift. Example: 18 m/s
                        // leaves 3, which adds 0.3 to the mark strength.
                        float groundVelDeltaX =  Mathf.Abs(curWheel.groundSpeed.x) - 15;
						// Can make skidmarks when enough velocity in sideways directions to count as a drift
                        if((groundVelDeltaX) > 0 || handbrakeSlipMultiplier > 0 || isSlipping)
						{
                            Vector3 velocity = MyTransform.TransformDirection(this.skidSmoke.localVelocity) + this.skidSmoke.worldVelocity;

							if( curWheel.lastSkidmark != -1)
							{
								float particleEmitCountMin = Random.Range(this.skidSmoke.minEmission, this.skidSmoke.maxEmission);
								// Emission rate times time gives a running particle count.
								// Example: rate 10, last emit at 1.00 s and now 1.25 s gives 10
								// and 12.5, so emitCount is 13 - 10 = 3 and the loop emits four
								// particles. InverseLerp clamps each one's position to lie between
								// the last emit point and the hit point.
								float particleTime0 = curWheel.lastEmitTime * particleEmitCountMin;
								float particleTime1 = Time.time * particleEmitCountMin;
								int emitCount = Mathf.CeilToInt(particleTime1) - Mathf.CeilToInt(particleTime0);
								int firstEmitTime = Mathf.CeilToInt(particleTime0);

								// The bound is inclusive, so one more particle is emitted than
								// emitCount.
								for(int e=0;e<=emitCount;e++)
								{
									float particleEmitTime = Mathf.InverseLerp(particleTime0, particleTime1, firstEmitTime + e);
									this.skidSmoke.Emit(Vector3.Lerp(curWheel.lastEmitPosition,CorrWheelHit.point,particleEmitTime) + new Vector3(Random.Range(-0.1f,0.1f), Random.Range(-0.1f,0.1f), Random.Range(-0.1f,0.1f)), velocity + curWheel.wheelVelo * .05f, Random.Range(this.skidSmoke.minSize, this.skidSmoke.maxSize), Random.Range(this.skidSmoke.minEnergy,this.skidSmoke.maxEnergy), Color.white);
								}
							}
							else
							{
                                this.skidSmoke.Emit(CorrWheelHit.point + new Vector3(Random.Range(-0.1f,0.1f), Random.Range(-0.1f,0.1f), Random.Range(-0.1f,0.1f)), velocity + curWheel.wheelVelo * .05f, Random.Range(this.skidSmoke.minSize, this.skidSmoke.maxSize), Random.Range(this.skidSmoke.minEnergy,this.skidSmoke.maxEnergy), Color.white);
							}
							
							curWheel.lastEmitPosition = CorrWheelHit.point;
							curWheel.lastEmitTime = Time.time;

                            // Skidmark creation
							curWheel.lastSkidmark = skidmarks.AddSkidMark(CorrWheelHit.point+ (this.MyRigidBody.velocity*distDiff), CorrWheelHit.normal, ((groundVelDeltaX * (0.1f)) + handbrakeSlipMultiplier)*(Mathf.Clamp01(CorrWheelHit.force/curWheelCollider.suspensionSpring.spring)), curWheel.lastSkidmark);
                            if (MySoundController != null)
                            {
                                MySoundController.Skid(true, 1.0f);
                            }
						} else if(carLocalRightVel <= 7 && !isSlipping) { // We stopped drifting, no point in further iterating.
							curWheel.lastSkidmark = -1;
                            if (MySoundController != null)
                            {
                                MySoundController.Skid(false, 0f);
                            }
						}
					}
				}
			} else {
				// Put the mesh into a fully suspended (extended) state. The suspension range is the max unextended distance wise, so we subtract from there from the position of the wheel up.
                curWheel.wheelGraphic.position = (curWheelCollider.transform.position) - curWheelCollider.transform.up * suspensionRange;
				
				if(skidmarks) // make sure the skidmark manager is still listening
				{
					curWheel.lastSkidmark = -1; //nothing to attach the skidmark to, make sure we get a new track
                    if (MySoundController != null && !isSlipping)
                    {
                        MySoundController.Skid(false, 0f);
                    }
				}
				
			}

			// Also make sure to rotate the front wheels for steering
			if(curWheel.frontWheel){
				Vector3 localEuler = curWheel.wheelGraphic.parent.localEulerAngles;
                // The graphic always turns by maximumTurn * steer. The collider angle comes from
                // EvaluateSpeedToTurn, so at speed the mesh shows more lock than the physics
                // applies.
                localEuler.y = this.steer * maximumTurn;
				curWheel.wheelGraphic.parent.localEulerAngles = localEuler;
			}
				
			// Make the wheels "physically" rotate
			// (This is actually fake rotation. We just rotate the graphic without regards to where the wheel is facing.
			// The physics side of things is hiden behind the graphics and is often of a different angle than the appearance/mesh of the wheel.)
			if(curWheel.frontWheel || (curWheel.rearWheel && !this.handbrake)){ 			
				if(this.TrackManager == null || !this.TrackManager.IsReplayPlaybackPaused())
                    curWheel.tireGraphic.Rotate(Vector3.right, curWheel.collider.rpm * 2 * Mathf.PI/60 *  Time.deltaTime * 360/2/Mathf.PI);
                else
                    curWheel.tireGraphic.Rotate(Vector3.right * 1400 * (this.GetCurrentMPS() / this.topSpeed) * deltaTimeOverride);
			}
		}
        
        #region OffRoad_SlipMotion
        if(groundedWheels < 1 && MySoundController != null)
        {
            MySoundController.Skid(false, 0f);
        }

        if(groundedWheels == 0)
        {
            isSlipping = false; // custom control for off-ground drift sound
        }
        else if(offRoadWheels > 0 && relativeVelocity.magnitude > 40)
        {
            // offRoadWheels counts grounded wheels on the OffRoad layer above 2 m/s, and only while
            // focused. Above 40 m/s (about 89 mph) each such wheel adds 10000 N of
            // backward force and a random upward force of up to 18000 N.
            // This runs once a frame, so each frame gives its share of the force as an impulse.
            MyRigidBody.AddRelativeForce(-Vector3.forward * (10000 * offRoadWheels) * Time.deltaTime, ForceMode.Impulse);
            MyRigidBody.AddRelativeForce(Vector3.up * (Random.Range(0, (18000 * offRoadWheels))) * Time.deltaTime, ForceMode.Impulse);
        }
        #endregion
		
		// Reset the time delta
		deltaTimeOverride = 0;
	}

    #endregion

    #region VEHICLE FUNCTION; FAKE TRANSMISSION FX
	// Shift into the next gear. Since we want a more arcade style here, the drive train FX are mostly a result of
	// Giving a car CPU-like powers to make realtime / instant driving decisions.
	private void UpdateGear(Vector3 relativeVelocity){
		// Built in desicion support decisions.
		if(this.GetCurrentMPH() < 5 || relativeVelocity.z < 0){
			// Slow or not moving forward: set the car into first gear
			this.currentGear = 0;

			// Don't need to keep running the check though. We are done here.
			return; 
		}

		// there in order for us to allow for the gearchange cooldown
		if(this.gearChange > 0) return;

		// Gear up
		if (this.currentGear < this.autoRPMChangeUp.Length && this.rpm > this.autoRPMChangeUp [this.currentGear] && this.throttle > 0) {
			this.currentGear++;
			// Counts shifts in both directions, so a downshift also uses up the launch help.
			this.launchHelper++;
			// 0.02 s cooldown. It blocks further shifts, and FixedUpdate skips motor torque until
			// it runs out.
			this.gearChange = 0.02f;
		} else if (this.currentGear > 0) { // Gear down
			// Downshifts below 2500 rpm only off throttle, and below 1000 rpm regardless of
			// throttle.
			if ((this.rpm < 2500 && this.throttle <= 0) || this.rpm < 1000) {
				this.currentGear--;
				this.launchHelper++;
				this.gearChange = 0.02f;
			}
		}
	}

    #endregion

    #region VEHICLE FUNCTION; STATE FUNCTION

	private void CalculateState(){
		this.canDrive = false;
		this.canSteer = false;

		foreach(Wheel wheel in this.wheels){
			// canSteer needs a grounded front wheel, while any grounded wheel sets canDrive.
			if(wheel.collider.isGrounded){
				this.canDrive = true;
				if(wheel.frontWheel) this.canSteer = true;
			}
		}
	}

	private void ApplySteering(bool canSteer, Vector3 relativeVelocity){ 
				
		// Don't let the body spin instantly. If two cars hit and one is spinning super fast then we want there to be a more logical deceleration.
		this.MyRigidBody.angularDrag = Mathf.Abs(relativeVelocity.z) / 5;
		
		if(!HaveTheSameSign(this.throttle, relativeVelocity.z)){
			this.MyRigidBody.angularDrag = 0;
		}
		
		if (canSteer && gearStatus == GI_RaceDriverController_GearStatus.Engaged) {
            float wheelAngle = this.EvaluateSpeedToTurn(this.MyRigidBody.velocity.magnitude);	// Get the adjusted wheelangle based on the speed
						
			// Inputs smaller than 0.01 are treated as centred.
			if(Mathf.Abs(steer) < .01f){steer = 0;}

			foreach(Wheel wheel in wheels){
				if(wheel.frontWheel){
					wheel.collider.steerAngle = wheelAngle * steer; // Set rotation simulation values to match driver input
				}
				else{
					wheel.collider.steerAngle = 0.0f; // Keeps the back wheel unrotated to be safe
				}
			}
		}
	}
	
    #endregion

    #region VEHICLE SETUP; UTILITIES FUNCTIONS

	public float GetCurrentMPH(){
		// GI_Math.MPSTOMPH (2.236936) converts m/s to mph, so 10 m/s is 22.4 mph. The speed is
		// signed and negative when reversing.
		return Vector3.Dot(MyRigidBody.velocity, MyTransform.forward) * GI_Math.MPSTOMPH; // Detect MPH without extra overhead of an object
	}
	
	public float GetCurrentMPS(){
		return Vector3.Dot(MyRigidBody.velocity, MyTransform.forward); // Forward speed in meters per second
	}
	
	public float GetTopSpeed(){
		return this.topSpeed;
	}

	public Vector3 GetPosition(){
		return this.MyRigidBody.position;
	}

	public Vector3 GetVelocity(){
		return this.MyRigidBody.velocity;
	}

	public Quaternion GetRotation(){
		return this.MyRigidBody.rotation;
	}

    public void SetPausedDeltaTime( float time )
    {
        deltaTimeOverride = time;
    }

    public void SetStateFromKey( Vector3 pos, Vector3 vel, Quaternion rot, Vector3 control, bool brake, bool freezeFrame = false)
	{
        // freezeFrame writes the transform so the pose shows at once. Otherwise the rigidbody is
        // moved and physics applies it.
        if (freezeFrame)
        {
            MyTransform.position = pos;
            MyTransform.rotation = rot;
        }
        else
        {
            MyRigidBody.position = pos;
            MyRigidBody.rotation = rot;
        }
        MyRigidBody.velocity = vel;                
		// The control vector packs steer in x, throttle in y and rpm in z.
		this.steer = control.x;
		this.throttle = control.y;
		this.handbrake = brake;
		this.rpm = control.z;
	}
	

	// Calculation in this file all operated by meters per second, so if you have a population vehicle value in miles per hour you 
	// should convert it to meters per second.
	private float Convert_Miles_Per_Hour_To_Meters_Per_Second(float value){
		return (value * 0.44704f);
	}
	
	// Converted values back to miles from meters for non standard units
	private float Convert_Meters_Per_Second_To_Miles_Per_Hour(float value){
		return value * 2.23693629f;
	}

	// Returns whether both values have the same sign
	private bool HaveTheSameSign(float first, float second){
		if(Mathf.Sign(first) == Mathf.Sign(second)){
			return true;
		}else {
			return false;
		}
	}

	// Determine wheel angle by speed to turn
	private float EvaluateSpeedToTurn(float speed){
		// If it's over half the top speed then we return the minimum value
		if(speed > this.topSpeed / 2){
			return this.minimumTurn;
		} else {
			// Blend linearly from the maximum to the minimum angle as the car speeds up
			float factor = 1 - (speed / (this.topSpeed / 2));
			return this.minimumTurn + factor * (this.maximumTurn - this.minimumTurn);
		}
	}

	// Used by outside methods to call up the values this class stores.
	public void SetFocus(bool focus){
		this.Focus = focus;
	}
	
	public bool HasFocus()
	{
		return this.Focus;
	}
	
	public float GetCurrentRPM(){
		return this.rpm;
	}
	
	public int GetCurrentGear(){
		return this.currentGear;
	}
	
	public float GetCurrentThrottle()
	{
		return this.throttle;
	}

    public GI_RaceDriverController_GearStatus GetGearStatus()
    {
        return this.gearStatus;
    }

    public void SetCarMode( GI_CarMode mode )
    {
        this.carMode = mode;
        // Interpolation is switched on for every mode, not only playback.
        this.MyRigidBody.interpolation = RigidbodyInterpolation.Interpolate;
    }

    public GI_CarMode GetCarMode()
    {
        return this.carMode;
    }

    public int GetReplayStream()
    {
        if( this.TrackManager != null && this.InputController != null )
        {
            return this.TrackManager.GetCompetitorInfo(this.InputController.TrackManagerID).GetGameManagerID();
        }

        // -1 means no track manager or input controller is available.
        return -1;
    }

    public SoundController GetSoundController()
    {
        return this.MySoundController;
    }
    #endregion

}

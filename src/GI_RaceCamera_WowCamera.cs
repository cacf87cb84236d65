using UnityEngine;

/// <summary>
/// Orbits behind Target with mouse drag and scroll zoom. Target must be set before the first
/// LateUpdate.
/// </summary>
public class GI_RaceCamera_WowCamera : GI_RaceCamera_Base
{	
	public float targetHeight = 4.0f;		// the height we want the camera to be above the target
    public float distance = 18.0f;			// the initial default distance from the camera to the target
    public float maxDistance = 22.0f;		// the maximum distance the camera is allowed to be from the target
    public float minDistance = 3.0f;		// the minimum distance the camera is allowed to be from the target

    public float xSpeed = 250.0f;		// the speed the camera orbits horizontally around the target
    public float ySpeed = 120.0f;			// the speed the camera orbits vertically around the target

    public int yMinLimit = 20;			// the minimum vertical angle the camera has to the target (in degrees)
    public int yMaxLimit = 40;			// the maximum vertical angle the camera has to the target (in degrees)

    /// <summary>
    /// The zoom step is scaled by the current distance: scroll 0.1 over 0.02 s at rate 20 with 18
    /// units moves 0.72 units.
    /// </summary>
    public int zoomRate = 20;			// the rate at which the camera is allowed to zoom in and out

    public float rotationDampening = 1.0f;	// the damping of the horizontal movement of the camera (i.e. how quickly it moves)
    public float zoomDampening = 5.0f;		// the damping of the camera zoom

    /// <summary>
    /// Pitch is y times this value: y clamped to 30 gives 18 degrees.
    /// </summary>
    public float lookAtHeight = 0.6f;		// scales the vertical orbit angle applied to the camera

    private float x;
    private float y;
    private float currentDistance;
    private float desiredDistance;
    private float correctedDistance;
	
	void Start()
    {
        Vector3 angles = transform.eulerAngles;
        x = angles.y;
        y = angles.x;
        currentDistance = distance;
        desiredDistance = distance;
        correctedDistance = distance;
        // Make the rigid body not change rotation
        if (rigidbody)
            rigidbody.freezeRotation = true;
    }
	
   /// <summary>
   /// The position is taken back along the view direction by the distance, then raised by
   /// targetHeight.
   /// </summary>
   void LateUpdate()
    {
        // ORBIT
        if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
        {
            // dampen movement based on damping value
            x += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
            // Mouse axes are scaled by a fixed 0.02 on top of xSpeed and ySpeed.
            y -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
        }

        // Calculate rotation angles
        float actualTargetAngle = Target.eulerAngles.y;
        // Yaw eases from the camera's heading, turned by any drag, toward the target's: at
        // rotationDampening 1 and 0.02 s, 2% of the gap per frame.
        // lerp towards desired target points
        x = Mathf.LerpAngle(x, actualTargetAngle, rotationDampening * Time.deltaTime);

        // clamp values in order to respect min and max angles
        y = ClampAngle(y, yMinLimit, yMaxLimit);

        // set new rotation based on new angles
        Quaternion rotation = Quaternion.Euler(y * lookAtHeight, x, 0);

        // ZOOM
        // adjust desired distance according to user input
        desiredDistance -= Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * zoomRate * Mathf.Abs(desiredDistance);

        // clamp values to allowed range
        desiredDistance = Mathf.Clamp(desiredDistance, minDistance, maxDistance);

        // limit zoom to collision checker
        correctedDistance = desiredDistance;

        // calculate position based on new rotation as a vector
        Vector3 position = Target.position - (rotation * Vector3.forward * desiredDistance + new Vector3(0, -targetHeight, 0));

        // Distance eases by zoomDampening*deltaTime of the gap, 10% per frame at 5 and 0.02 s.
        bool safe = false;

        // bounce zoom alpha to 'ease in' to position
        // ease zoom to desired distance
        if (!safe || correctedDistance > currentDistance)
            currentDistance = Mathf.Lerp(currentDistance, correctedDistance, Time.deltaTime * zoomDampening);
        else
            currentDistance = correctedDistance;

        // recalculate position here based on bounce/zoom distance values
        position = Target.position - (rotation * Vector3.forward * currentDistance + new Vector3(0, -targetHeight, 0));

        // finally set rotation and position of camera
        transform.rotation = rotation;
        transform.position = position;
    }
	
	
	// ** Limit Rotation around axis
    static float ClampAngle(float angle, float min, float max)
    {
        // Wraps at most once, then clamps to the limits.
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }

}

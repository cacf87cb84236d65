/*
 * Applies drag that grows with squared speed along each local axis, every physics step.
 */
using UnityEngine;

public class AerodynamicResistance : MonoBehaviour {
	public Vector3 coefficients = new Vector3(3, 4, 0.5f);
	
	void FixedUpdate() {
		Vector3 localVelocity = transform.InverseTransformDirection(rigidbody.velocity);
		Vector3 localVelocityAbs = new Vector3(Mathf.Abs(localVelocity.x), Mathf.Abs(localVelocity.y), Mathf.Abs(localVelocity.z));
		// Velocity times its absolute value keeps the sign, so a local x speed of 2 with
		// coefficient 3 gives a force of -24.
		Vector3 rel = Vector3.Scale(Vector3.Scale(localVelocity, localVelocityAbs), -2.0f * coefficients);
		rigidbody.AddForce(transform.TransformDirection(rel));
	}
}

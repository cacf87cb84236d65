/*
 * Pushes the nearest rigidbody up the hierarchy along this object's up axis, with a force that
 * scales with squared speed.
 */
using UnityEngine;

public class Wing : MonoBehaviour {
	public float liftCoefficient = -0.5f;
	
	//target rigidbody
	Rigidbody body;
	
	void Start() {
		Transform current = transform;
		while ((current != null) && (current.rigidbody == null))  // find a parent with a rigidbody
			current = current.parent;
		
		if (current != null) {
			body = current.rigidbody;
		}
	}
	
	void FixedUpdate() {
		if (body != null) {
			// With the default -0.5 at 10 m/s, power is -50, a push along -up.
			float power = liftCoefficient * body.velocity.sqrMagnitude;
			body.AddForceAtPosition(power * transform.up, transform.position);
		}
	}
}

// Stands in for the Unity engine: rigidbodies, colliders, wheel colliders and the physics step.
// No gravity and no collision detection; the host delivers collision and trigger messages.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Bodies sum forces and impulses through AddForce; Step turns them into velocity, lets Drive
    /// apply the grounded wheels found by WheelsOf, moves and turns each body, then clears the
    /// sums, so anything added between steps acts in one step only.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        /// <summary>
        /// drag and angularDrag are never applied here, whereas Unity slows a body by them every
        /// physics step.
        /// </summary>
        public float mass = 1, drag, angularDrag = 0.05f;
        public Vector3 velocity, angularVelocity, centerOfMass;
        public RigidbodyInterpolation interpolation;
        public bool freezeRotation, isKinematic;
        internal Vector3 force, impulse; // summed as accelerations (per second) and velocity changes

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: force += f / mass; break;
                case ForceMode.Acceleration: force += f; break;
                case ForceMode.Impulse: impulse += f / mass; break;
                case ForceMode.VelocityChange: impulse += f; break;
            }
        }
        public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(f), mode);
        /// <summary>
        /// The position is ignored, so no torque arises; Unity also turns the body about its centre
        /// of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 f, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(f, mode);

        public Vector3 GetPointVelocity(Vector3 p) =>
            velocity + Vector3.Cross(angularVelocity, p - transform.TransformPoint(centerOfMass));
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.rigidbody != null) return t.rigidbody;
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public struct JointSpring
    {
        public float spring, damper;
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
    }

    public struct WheelHit
    {
        public Vector3 point, normal;
        public float force;
        public Collider collider;
    }

    public class WheelCollider : Collider
    {
        public float radius = 0.5f, suspensionDistance = 0.3f, mass = 1;
        public JointSpring suspensionSpring;
        public WheelFrictionCurve forwardFriction, sidewaysFriction;
        public float motorTorque, brakeTorque, steerAngle;
        public float rpm { get; internal set; }

        // Grounded when the bottom of the extended wheel reaches the ground's height.
        public bool isGrounded
        {
            get
            {
                Collider g = Host.Ground;
                return g && g.gameObject.activeInHierarchy && enabled && gameObject.activeInHierarchy
                    && transform.position.y - radius - suspensionDistance <= g.transform.position.y + 1e-3f;
            }
        }

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit();
            if (!isGrounded) return false;
            Rigidbody body = attachedRigidbody;
            int wheels = body == null ? 1 : Physics.WheelsOf(body).Count;
            hit.point = transform.position - transform.up * radius;
            hit.normal = Host.Ground.transform.up;
            hit.collider = Host.Ground;
            // The load is a fixed even share of the body's weight, where Unity takes it from the
            // suspension.
            hit.force = (body == null ? 1 : body.mass) * 9.81f / wheels;
            return true;
        }
    }

    public class Collision
    {
        public Collision(Collider collider, Vector3 relativeVelocity, params ContactPoint[] contacts)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts;
        }
        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        public ContactPoint[] contacts { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public struct ContactPoint
    {
        public ContactPoint(Vector3 point, Vector3 normal) { this.point = point; this.normal = normal; }
        public Vector3 point { get; }
        public Vector3 normal { get; }
    }

    internal static class Physics
    {
        internal static List<WheelCollider> WheelsOf(Rigidbody body) =>
            Scene.comps.OfType<WheelCollider>().Where(w => w.enabled && w.gameObject.activeInHierarchy && w.attachedRigidbody == body).ToList();

        internal static void Step(float dt)
        {
            foreach (Rigidbody body in Scene.comps.OfType<Rigidbody>().ToArray())
            {
                if (body.destroyed || !body.gameObject.activeInHierarchy) continue;
                if (!body.isKinematic)
                {
                    body.velocity += body.force * dt + body.impulse;
                    Drive(body, dt);
                    body.position += body.velocity * dt;
                    if (!body.freezeRotation && body.angularVelocity.sqrMagnitude > 0)
                        body.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * dt * Mathf.Rad2Deg, body.angularVelocity) * body.rotation;
                }
                body.force = body.impulse = Vector3.zero;
            }
        }

        // The grounded wheels hold up, push, brake and steer their body.
        static void Drive(Rigidbody body, float dt)
        {
            // Suspension spring, friction curves and wheel mass go unused here; Unity drives its
            // wheels through them.
            List<WheelCollider> all = WheelsOf(body);
            List<WheelCollider> grounded = all.Where(w => w.isGrounded).ToList();
            if (grounded.Count == 0) return;
            // The ground holds up a body standing on it.
            if (body.velocity.y < 0) body.velocity.y = 0;
            Transform t = body.transform;
            Vector3 fwd = t.forward;

            float push = 0, hold = 0;
            foreach (WheelCollider w in grounded)
            {
                push += w.motorTorque / w.radius;
                // A locked wheel holds no more than the grip of its share of the body's weight.
                hold += Mathf.Min(w.brakeTorque / w.radius, body.mass * 9.81f / all.Count);
            }
            body.velocity += fwd * (push / body.mass * dt);
            float v = Vector3.Dot(body.velocity, fwd);
            float brake = hold / body.mass * dt;
            body.velocity -= fwd * (Mathf.Abs(v) <= brake ? v : Mathf.Sign(v) * brake);

            float[] z = all.Select(w => t.InverseTransformPoint(w.transform.position).z).ToArray();
            float wheelbase = z.Max() - z.Min();
            if (wheelbase < 0.1f) wheelbase = 2.5f;
            var front = grounded.Where(w => t.InverseTransformPoint(w.transform.position).z > 0).ToList();
            v = Vector3.Dot(body.velocity, fwd);
            if (front.Count > 0)
            {
                float steer = front.Average(w => w.steerAngle);
                float yaw = v * Mathf.Tan(steer * Mathf.Deg2Rad) / wheelbase * dt * Mathf.Rad2Deg;
                Quaternion q = Quaternion.AngleAxis(yaw, t.up);
                t.rotation = q * t.rotation;
                body.velocity = q * body.velocity;
            }
            foreach (WheelCollider w in grounded) w.rpm = v / (2 * Mathf.PI * w.radius) * 60;
        }
    }
}

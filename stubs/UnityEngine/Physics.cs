// Stand-in for Unity's Rigidbody, WheelCollider and WheelHit. There is no physics engine: what one
// would report (wheel rpm, ground contact, slip, body velocity) is set by the host, and the forces
// a script adds in a step are kept for it to read.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 centerOfMass;
        public Vector3 velocity;

        /// <summary>The forces added since this step began, with where they act.</summary>
        public readonly List<(Vector3 force, Vector3 position)> forces = new List<(Vector3, Vector3)>();

        public void AddForceAtPosition(Vector3 force, Vector3 position) => forces.Add((force, position));
    }

    public struct WheelHit
    {
        public Vector3 point;
        public float forwardSlip;
        public float sidewaysSlip;
    }

    public class WheelCollider : Component
    {
        public float radius = 0.5f;
        public float suspensionDistance = 0.3f;
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;

        // Reported by the host in place of a physics engine.
        public float rpm;
        public bool isGrounded;
        public WheelHit groundHit;

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = isGrounded ? groundHit : default;
            return isGrounded;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
        }
    }
}

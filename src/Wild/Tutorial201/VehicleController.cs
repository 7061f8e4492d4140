/*
 * Runs a front- or all-wheel-drive car on four WheelColliders, with throttle but no steering. Each
 * physics step moves the Rigidbody's centre of mass to a marker object, turns the Vertical axis
 * into motor torque and copies each collider's pose onto its wheel mesh. Update holds a handbrake
 * on all four wheels while Space is down. WheelConfiguration pairs each collider with the mesh
 * Transform it moves, and every method reads all eight references without checking them.
 */
using UnityEngine;

namespace Wild.Tutorial201
{
        public class VehicleController : MonoBehaviour
        {
            private Rigidbody vehicleRigidbody;
        
            [Header("车轮配置")]
            [SerializeField] private WheelConfiguration wheelConfig;
            [SerializeField] private bool enableAllWheelDrive = false;
            [SerializeField] private GameObject centerOfMassObject;
        
            [Header("驱动系统")]
            [SerializeField] private float motorForce = 50f;
            /// <summary>
            /// Applied in full as brakeTorque on each of the four wheels, not split between them.
            /// </summary>
            [SerializeField] private float brakeForce = 50f;

            private void Start()
            {
                InitializeComponents();
            }

            private void InitializeComponents()
            {
                vehicleRigidbody = GetComponent<Rigidbody>();
            }
        
            private void FixedUpdate()
            {
                UpdateCenterOfMass();
                var input = GetInput();
                UpdateVehicleState(input);
                UpdateWheelVisuals();
            }

            private void Update()
            {
                // Runs once per rendered frame. The brakeTorque it sets stays on the colliders
                // until the next call, so every physics step in between sees it. Motor torque from
                // FixedUpdate is still applied alongside it.
                HandBraking();
            }

            private void HandBraking()
            {
                if (Input.GetKey(KeyCode.Space))
                {
                    wheelConfig.frontLeft.brakeTorque = brakeForce;
                    wheelConfig.frontRight.brakeTorque = brakeForce;
                    wheelConfig.rearLeft.brakeTorque = brakeForce;
                    wheelConfig.rearRight.brakeTorque = brakeForce;
                }
                else
                {
                    wheelConfig.frontLeft.brakeTorque = 0;
                    wheelConfig.frontRight.brakeTorque = 0;
                    wheelConfig.rearLeft.brakeTorque = 0;
                    wheelConfig.rearRight.brakeTorque = 0;
                }
            }

            private void UpdateCenterOfMass()
            {
                if (centerOfMassObject)
                {
                    // Converted to local space because Rigidbody.centerOfMass is relative to the
                    // body. It is reassigned every step, so moving the marker at runtime moves the
                    // centre of mass; with no marker the Rigidbody's own value is kept.
                    vehicleRigidbody.centerOfMass = transform.InverseTransformPoint(centerOfMassObject.transform.position);
                }
            }
        
            private Vector2 GetInput()
            {
                // Only x carries data. With the axis in -1..1 and motorForce 50 it ranges from -50
                // to 50, and the sign gives the direction.
                return new Vector2(Input.GetAxis("Vertical") * motorForce, 0);
            }
        
            private void UpdateVehicleState(Vector2 input)
            {
                ApplyDriveForce(input.x);
            }

            private void ApplyDriveForce(float throttle)
            {
                // Full throttle gives 50 * 5 = 250 torque on each driven wheel.
                float torque = throttle * 5;

                if (enableAllWheelDrive)
                {
                    ApplyTorqueToAllWheels(torque);
                }
                else
                {
                    ApplyTorqueToFrontWheels(torque);
                }
            }
        
            private void ApplyTorqueToAllWheels(float torque)
            {
                wheelConfig.frontLeft.motorTorque = torque;
                wheelConfig.frontRight.motorTorque = torque;
                wheelConfig.rearLeft.motorTorque = torque;
                wheelConfig.rearRight.motorTorque = torque;
            }
        
            private void ApplyTorqueToFrontWheels(float torque)
            {
                wheelConfig.frontLeft.motorTorque = torque;
                wheelConfig.frontRight.motorTorque = torque;
                // Rear torque is zeroed rather than left alone, so turning enableAllWheelDrive off
                // at runtime leaves no stale torque on the rear wheels.
                wheelConfig.rearLeft.motorTorque = 0;
                wheelConfig.rearRight.motorTorque = 0;
            }

            private void UpdateWheelVisuals()
            {
                UpdateWheelPose(wheelConfig.frontLeft, wheelConfig.frontLeftTransform);
                UpdateWheelPose(wheelConfig.frontRight, wheelConfig.frontRightTransform);
                UpdateWheelPose(wheelConfig.rearLeft, wheelConfig.rearLeftTransform);
                UpdateWheelPose(wheelConfig.rearRight, wheelConfig.rearRightTransform);
            }

            private void UpdateWheelPose(WheelCollider collider, Transform transform, bool flip = false)
            {
                // GetWorldPose returns the wheel's world-space position and rotation, including
                // suspension travel and spin.
                collider.GetWorldPose(out Vector3 position, out Quaternion rotation);
            
                if (flip)
                {
                    // Adds a 180° turn about the wheel's local Y axis.
                    rotation *= Quaternion.Euler(0, 180, 0);
                }

                // Here transform is the parameter, the wheel mesh, not this component's own
                // Transform.
                transform.position = position;
                transform.rotation = rotation;
            }
        
        
            /// <summary>
            /// Serializable so Unity shows and saves this private nested class in the Inspector.
            /// </summary>
            [System.Serializable]
            private class WheelConfiguration
            {
                public WheelCollider frontLeft;
                public WheelCollider frontRight;
                public WheelCollider rearLeft;
                public WheelCollider rearRight;
            
                public Transform frontLeftTransform;
                public Transform frontRightTransform;
                public Transform rearLeftTransform;
                public Transform rearRightTransform;
            }
    }
}

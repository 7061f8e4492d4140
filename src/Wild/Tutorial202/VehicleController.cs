/*
 * Extends the same wheel-collider car with front-wheel steering. FixedUpdate reads both axes and
 * drives the front or all wheels from the Vertical axis. It turns the two front colliders toward
 * an angle from the Horizontal axis, which is cut down with speed, then rate-limited and smoothed
 * across steps through currentSteerAngle. Update holds the handbrake while Space is down. In play
 * mode OnDrawGizmos draws the line between the axle centres and each front wheel's steered
 * heading.
 */
using UnityEngine;

namespace Wild.Tutorial202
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
        [SerializeField] private float brakeForce = 50f;
        
        [Header("转向系统")]
        [SerializeField] private float maxSteerAngle = 30f;
        /// <summary>
        /// Caps how far the target may move from the current angle in one physics step, steerSpeed
        /// * fixedDeltaTime: 10 * 0.02 = 0.2° with a 0.02 s step.
        /// </summary>
        [SerializeField] private float steerSpeed = 10f;
        
        /// <summary>
        /// Lerp fraction per step is fixedDeltaTime * steerSmoothness, 0.2 at the defaults, so each
        /// step covers a fifth of the remaining gap. Lerp clamps the fraction to 1, so very large
        /// values become a direct jump.
        /// </summary>
        [SerializeField] private float steerSmoothness = 10f;
        [SerializeField] private bool useSpeedSensitiveSteering = true;
        /// <summary>
        /// Fraction cut from the steer target at 100 km/h and above: 0.5 halves it, and lower
        /// speeds cut proportionally less.
        /// </summary>
        [SerializeField] private float speedSteerRatio = 0.5f;
        [SerializeField] private float wheelBase = 2.5f;
        [SerializeField] private float trackWidth = 1.5f;
        
        /// <summary>
        /// Steer angle in degrees carried between physics steps. Both the rate limit and the
        /// smoothing start from it, and it is the only steering state kept.
        /// </summary>
        private float currentSteerAngle;
        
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
                vehicleRigidbody.centerOfMass = transform.InverseTransformPoint(centerOfMassObject.transform.position);
            }
        }

        private Vector2 GetInput()
        {
            float throttle = Input.GetAxis("Vertical") * motorForce;
            // In degrees: full right gives +30 and full left -30 with the default maxSteerAngle.
            float steering = Input.GetAxis("Horizontal") * maxSteerAngle;
            
            return new Vector2(throttle, steering);
        }
        
        private void UpdateVehicleState(Vector2 input)
        {
            ApplyDriveForce(input.x);
            ApplySteering(input.y);
        }

        private void ApplyDriveForce(float throttle)
        {
            //前进是正数，后退是负数
            // Axis -1..1 times motorForce 50 times 5 gives up to ±250 per driven wheel; all-wheel
            // drive puts that same value on all four.
            float torque = throttle *5;
            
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
            wheelConfig.rearLeft.motorTorque = 0;
            wheelConfig.rearRight.motorTorque = 0;
        }

        private void ApplySteering(float steerInput)
        {
            float targetSteer = CalculateTargetSteerAngle(steerInput);
            // Smoothing runs on top of the limit in CalculateTargetSteerAngle. With the defaults
            // the target sits at most 0.2° away, and Lerp covers 20% of that, so the wheels turn
            // at most 0.04° per step.
            currentSteerAngle = Mathf.Lerp(currentSteerAngle, targetSteer, 
                Time.fixedDeltaTime * steerSmoothness);
            wheelConfig.frontLeft.steerAngle = currentSteerAngle;
            wheelConfig.frontRight.steerAngle = currentSteerAngle;
        }

        private float CalculateTargetSteerAngle(float steerInput)
        {
            float targetAngle = steerInput;
            
            if (useSpeedSensitiveSteering)
            {
                float speed = CalculateSpeed(wheelConfig.frontLeft);
                // Speed comes from the front-left wheel in km/h. At 50 km/h the factor is 1 - 0.5
                // * 0.5 = 0.75, which turns a 30° request into 22.5°. A negative speed while
                // rolling backward clamps to 0 and leaves the full angle.
                float speedFactor = 1 - Mathf.Clamp01(speed / 100f) * speedSteerRatio;
                targetAngle *= speedFactor;
            }
            
            // Steps from the current angle rather than from zero, so the returned target is never
            // more than one step's allowance away.
            return Mathf.MoveTowards(currentSteerAngle, targetAngle, 
                steerSpeed * Time.fixedDeltaTime);
        }
        

        private float CalculateSpeed(WheelCollider wheel)
        {
            // With radius in metres, rpm * 2π * radius is metres per minute; *60 gives metres per
            // hour and /1000 gives km/h. For example, radius 0.35 at 500 rpm gives about 66 km/h.
            // The sign follows rpm, so reversing gives a negative value.
            return wheel.radius * wheel.rpm * Mathf.PI * 2 * 60 / 1000f;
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
            collider.GetWorldPose(out Vector3 position, out Quaternion rotation);
            
            if (flip)
            {
                rotation *= Quaternion.Euler(0, 180, 0);
            }

            transform.position = position;
            transform.rotation = rotation;
        }

        private void OnDrawGizmos()
        {
            if (!Application.isPlaying) return;
            
            Vector3 frontCenter = (wheelConfig.frontLeft.transform.position + 
                                 wheelConfig.frontRight.transform.position) / 2;
            Vector3 rearCenter = (wheelConfig.rearLeft.transform.position + 
                                wheelConfig.rearRight.transform.position) / 2;
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(rearCenter, frontCenter);
            
            Gizmos.color = Color.red;
            float angleLeft = wheelConfig.frontLeft.steerAngle * Mathf.Deg2Rad;
            float angleRight = wheelConfig.frontRight.steerAngle * Mathf.Deg2Rad;
            
            // Rotates the unit vector (sin a, 0, cos a) by the car's rotation, not the wheel's. 0°
            // points along the car's forward axis, and 30° gives (0.5, 0, 0.87) before rotation.
            Vector3 leftSteerDir = transform.rotation * new Vector3(Mathf.Sin(angleLeft), 0, Mathf.Cos(angleLeft));
            Vector3 rightSteerDir = transform.rotation * new Vector3(Mathf.Sin(angleRight), 0, Mathf.Cos(angleRight));
            
            // Rays are one unit long, so they show direction only, not magnitude.
            Gizmos.DrawRay(wheelConfig.frontLeft.transform.position, leftSteerDir);
            Gizmos.DrawRay(wheelConfig.frontRight.transform.position, rightSteerDir);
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

/*
 * Drives a four-wheeled vehicle through Unity WheelColliders from keyboard and axis input. Each
 * physics tick reads the rear-left wheel's spin to get speed and engine RPM, shifts gear, then
 * pushes drive torque and smoothed Ackermann steering into the colliders. It also copies each
 * collider's pose onto its wheel mesh. The per-frame Update separately sets handbrake torque and
 * toggles all-wheel drive, and both loops share the wheel configuration and the drive flag.
 */
using UnityEngine;


namespace CookieTruck 
{
    public class VehicleControllerCookie : MonoBehaviour 
    {
        /// <summary>
        /// Fetched once in Start; UpdateCenterOfMass overwrites its centerOfMass every physics
        /// tick, so this must be set before the first FixedUpdate.
        /// </summary>
        private Rigidbody vehicleRigidbody;
        private Wild.EngineSound engineSound;


        [Header("车轮配置")]
        [SerializeField] private WheelConfiguration wheelConfig;
        /// <summary>
        /// Flipped by the Q key at runtime and read each tick by ApplyDriveForce to choose
        /// four-wheel or rear-only torque.
        /// </summary>
        [SerializeField] private bool enableAllWheelDrive全轮驱动 = false;
        [SerializeField] private GameObject centerOfMassObject载具质心;


        [Header("驱动系统")]
        [SerializeField] private float motorForce动力 = 50f;
        [SerializeField] private float brakeForce刹车 = 50f;
        [SerializeField] private float shiftThreshold换挡转速 = 5000f;


        [Header("变速箱系统")]
        [SerializeField] private float[] gearRatios;
        [SerializeField] private float gearRatioReverse;
        /// <summary>
        /// One-based gear number: gear 1 uses gearRatios[0].
        /// </summary>
        [SerializeField] private int currentGear当前档位 = 1;
        [SerializeField] private const float STOP_SPEED_THRESHOLD = 1f;


        [Header("转向系统")]
        [SerializeField] private float maxSteerAngle最大转向角 = 30f;
        [SerializeField] private float steerSpeed转向速度 = 10f;
        [SerializeField] private float steerSmoothness转向平滑度 = 10f;
        [SerializeField] private bool useSpeedSensitiveSteering根据速度调整转向角度 = true;
        [SerializeField] private float speedSteerRatio速度对转向角度的影响程度 = 0.5f;
        [SerializeField] public float wheelBase轴距 = 2.5f;
        [SerializeField] private float trackWidth轮距 = 1.5f;


        [SerializeField] private float currentSpeed当前车速;
        [SerializeField] private float currentRPM当前转速;
        [SerializeField] public float currentSteerAngle;


        [System.Serializable]
        private class WheelConfiguration 
        {
            public WheelCollider frontLeft左前, frontRight右前, rearLeft左后, rearRight右后;
            public Transform frontLeft左前Transform, frontRight右前Transform, rearLeft左后Transform, rearRight右后Transform;
        }

        private void Start()
        {
           InitializeComponents();
        }

        private void InitializeComponents()
        {
            vehicleRigidbody = GetComponent<Rigidbody>();
            engineSound =  GetComponent<Wild.EngineSound>() ;
        }


    
        /// <summary>
        /// Order matters: the mass centre is refreshed before forces are applied, and speed and RPM
        /// are read before the gear changes and torque is set, so this tick's torque already uses
        /// any new gear.
        /// </summary>
        private void FixedUpdate()
        {
            UpdateCenterOfMass();
            Vector2 input = GetInput();
            
            UpdateVehicleState(input);
            UpdateWheelVisuals();
        }

        /// <summary>
        /// Latches true the first time speed exceeds 0.1 and is never cleared here, so
        /// GetStartMoving reports whether the vehicle has ever moved.
        /// </summary>
        private bool hasStartedMoving;
        private bool isBraking;
        public bool GetStartMoving()
        {
            return hasStartedMoving;
        }
        public float GetRPM()
        {
            return currentRPM当前转速;
        }

        public bool GetBraking()
        {
           return isBraking;
        }

        /// <summary>
        /// Key handling runs once per rendered frame, where GetKeyDown reports each Q press on
        /// exactly one frame.
        /// </summary>
        private void Update()
        {
            HandBraking();
            ChangeAllWheelDrive();

        }

        private void ChangeAllWheelDrive()
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                enableAllWheelDrive全轮驱动 = !enableAllWheelDrive全轮驱动;
                if (enableAllWheelDrive全轮驱动)
                {
                    Debug.Log("全轮驱动已启用");
                }
                else
                {
                    Debug.Log("全轮驱动已禁用");
                }
            }

        }

        /// <summary>
        /// The only place brake torque is written: holding Space sets brakeForce on all four wheels
        /// each frame, and releasing writes zero back, so no braking torque lingers.
        /// </summary>
        private void HandBraking()
        {
            // 检测手刹输入
            if (Input.GetKey(KeyCode.Space))
            {
                wheelConfig. frontLeft左前.brakeTorque = brakeForce刹车;
                wheelConfig. frontRight右前.brakeTorque = brakeForce刹车;
                wheelConfig. rearLeft左后.brakeTorque = brakeForce刹车;
                wheelConfig. rearRight右后.brakeTorque = brakeForce刹车;
                isBraking = true;
            }
            else
            {
                wheelConfig. frontLeft左前.brakeTorque = 0;
                wheelConfig. frontRight右前.brakeTorque = 0;
                wheelConfig. rearLeft左后.brakeTorque = 0;
                wheelConfig. rearRight右后.brakeTorque = 0;
                isBraking = false;
            }
        }

        private void UpdateCenterOfMass()
        {
            if (centerOfMassObject载具质心)
            {
                // Rigidbody.centerOfMass is in local space, so the marker's world position is
                // converted into this transform's space; without a marker the rigidbody keeps
                // whatever centre it already has.
                vehicleRigidbody.centerOfMass = transform.InverseTransformPoint(centerOfMassObject载具质心.transform.position);
            }
        }

        private Vector2 GetInput()
        {
            // x carries throttle already scaled to torque, e.g. axis 0.5 with motorForce 50 gives
            // 25, and y carries the target steer angle in degrees.
            float throttle = Input.GetAxis("Vertical") * motorForce动力;
            float targetSteerAngle = Input.GetAxis("Horizontal") * maxSteerAngle最大转向角;
            return new Vector2(throttle, targetSteerAngle);
        }

        private void UpdateVehicleState(Vector2 input)
        {
            // Speed and RPM both come from the rear-left wheel alone, so its slip or lift shows up
            // in gear choice.
            currentSpeed当前车速 = CalculateSpeed(wheelConfig. rearLeft左后);
            currentRPM当前转速 = CalculateRPM(wheelConfig. rearLeft左后);

            UpdateGear(currentSpeed当前车速, currentRPM当前转速);
            ApplyDriveForce(input.x);
            ApplySteering(input.y);

            if (!hasStartedMoving &&currentSpeed当前车速 > 0.1f)
            {
                hasStartedMoving = true;
            }

           

        }

        /// <summary>
        /// This runs every physics tick, so each call shifts by at most one gear. The downshift
        /// branch fires once the truck has come to rest, below the stop speed.
        /// </summary>
        private void UpdateGear(float speed, float rpm)
        {
            // 升档逻辑
            if (rpm > shiftThreshold换挡转速 && currentGear当前档位 < gearRatios.Length)
            {
                currentGear当前档位++;
                
            }
            // 降档逻辑
            else if (speed < STOP_SPEED_THRESHOLD  && currentGear当前档位 > 1)
            {
                currentGear当前档位--;
            }
        }

        private void ApplyDriveForce(float throttle)
        {
            float adjustedTorque = 0;
            // Zero throttle takes the reverse branch but still yields zero torque; negative
            // throttle times gearRatioReverse produces reverse drive.
            if (throttle > 0)
            {
                adjustedTorque = throttle * gearRatios[Mathf.Clamp(currentGear当前档位-1, 0, gearRatios.Length -1)];
            }
            else
            {
                adjustedTorque = throttle  * gearRatioReverse;
            }
            
            if (enableAllWheelDrive全轮驱动)
            {
                // Each wheel gets the full torque, so for the same input all-wheel drive delivers
                // four times the per-wheel value in total versus two times in rear drive.
                ApplyTorqueToAllWheels(adjustedTorque);
            }
            else
            {
                ApplyTorqueToRearWheels(adjustedTorque);
            }
        }

        private void ApplyTorqueToAllWheels(float torque)
        {
            wheelConfig. frontLeft左前.motorTorque = torque;
            wheelConfig. frontRight右前.motorTorque = torque;
            wheelConfig. rearLeft左后.motorTorque = torque;
            wheelConfig. rearRight右后.motorTorque = torque;
        }

        private void ApplyTorqueToRearWheels(float torque)
        {
            // Front torque is cleared explicitly so switching off all-wheel drive does not leave
            // the last front torque applied.
            wheelConfig. frontLeft左前.motorTorque = 0;
            wheelConfig. frontRight右前.motorTorque = 0;
            wheelConfig. rearLeft左后.motorTorque = torque;
            wheelConfig. rearRight右后.motorTorque = torque;
        }

        private void ApplySteering(float steerInput)
        {
            float targetSteerAngle = CalculateTargetSteerAngle(steerInput);
            // Second smoothing stage: the MoveTowards result is lerped again with t =
            // fixedDeltaTime × smoothness, e.g. 0.02 × 10 = 0.2 of the remaining gap per tick.
            currentSteerAngle = Mathf.Lerp(currentSteerAngle, targetSteerAngle, Time.fixedDeltaTime * steerSmoothness转向平滑度);

            // 阿克曼转向几何计算
            var (rotAngleL, rotAngleR) = CalculateAckermanAngles(currentSteerAngle);
            
    

            wheelConfig.frontLeft左前.steerAngle = rotAngleL;
            wheelConfig.frontRight右前.steerAngle = rotAngleR;
        }

        private float CalculateTargetSteerAngle(float steerInput)
        {
            float targetAngle = steerInput;
            if (useSpeedSensitiveSteering根据速度调整转向角度)
            {
                float speed = CalculateSpeed(wheelConfig.frontLeft左前);
                // Speed is measured at the front-left wheel; at 50 the factor is 1 − 0.5 × 0.5 =
                // 0.75, so a 30° request becomes 22.5°, and from 100 upward the factor holds at
                // 0.5.
                float adjustmentFactor = 1f - Mathf.Clamp01(speed / 100f) * speedSteerRatio速度对转向角度的影响程度;
                targetAngle *= adjustmentFactor;
            }
            // Rate limit: with steerSpeed 10 and a 0.02 s step the angle moves at most 0.2° per
            // tick toward the target.
            return Mathf.MoveTowards(currentSteerAngle, targetAngle, steerSpeed转向速度 * Time.fixedDeltaTime);


        }

        private (float, float) CalculateAckermanAngles(float steerAngle)
        {
            // A zero angle would make Tan zero and the turn radius infinite, so straight ahead
            // returns both wheels at zero directly.
            if (Mathf.Approximately(steerAngle, 0)) return (0, 0);

            float radian = Mathf.Deg2Rad * Mathf.Abs(steerAngle);
            // Turn radius of the axle midpoint: 30° with wheelbase 2.5 gives 2.5 / 0.577 ≈ 4.33.
            float R = wheelBase轴距 / Mathf.Tan(radian);

            // The inner wheel sits half a track closer to the turn centre: with track 1.5, inner =
            // atan(2.5 / 3.58) ≈ 34.9° and outer = atan(2.5 / 5.08) ≈ 26.2°.
            float innerAngle = Mathf.Rad2Deg * Mathf.Atan(wheelBase轴距 / (R - trackWidth轮距/2));
            float outerAngle = Mathf.Rad2Deg * Mathf.Atan(wheelBase轴距 / (R + trackWidth轮距/2));

            // A positive angle makes the right wheel the inner one, so left gets the outer angle;
            // for a negative angle both are negated with the left wheel inner.
            return steerAngle > 0 ? (outerAngle, innerAngle) : (-innerAngle, -outerAngle);
        }

        private float CalculateSpeed(WheelCollider wheel)
        {
            // Converts wheel rpm to km/h when radius is in metres: circumference × revolutions per
            // minute × 60 minutes ÷ 1000, e.g. radius 0.5 at 100 rpm gives ≈ 18.85.
            return 2 * Mathf.PI * wheel.radius * wheel.rpm * 60 / 1000;
        }

        private float CalculateRPM(WheelCollider wheel)
        {
            // Engine RPM = wheel rpm × current gear ratio × 4, e.g. 300 × 3 × 4 = 3600, which
            // UpdateGear compares against shiftThreshold.
            const float differentialRatio = 4f;
            return wheel.rpm * gearRatios[Mathf.Clamp(currentGear当前档位- 1, 0, gearRatios.Length -1)] * differentialRatio;
        }

        private void UpdateWheelVisuals()
        {
            UpdateWheelPose(wheelConfig.frontLeft左前, wheelConfig.frontLeft左前Transform);
            UpdateWheelPose(wheelConfig.frontRight右前, wheelConfig.frontRight右前Transform);
            UpdateWheelPose(wheelConfig.rearLeft左后, wheelConfig.rearLeft左后Transform);
            UpdateWheelPose(wheelConfig.rearRight右后, wheelConfig.rearRight右后Transform);
        }

        private void UpdateWheelPose(WheelCollider collider, Transform transform, bool flip = false)
        {
            // GetWorldPose includes suspension travel, steering and wheel spin, so the mesh
            // follows the simulated wheel exactly; flip adds a 180° yaw.
            collider.GetWorldPose(out Vector3 pos, out Quaternion rot);
            if (flip) rot *= Quaternion.Euler(0, 180, 0);
            
            transform.position = pos;
            transform.rotation = rot;
        }

        private void OnDrawGizmos()
        {
            // Wheel colliders and steer angles are only meaningful while playing, so nothing is
            // drawn in edit mode.
            if (!Application.isPlaying) return;

            // 绘制前后轴中心连线
            Vector3 frontAxleCenter = (wheelConfig.frontLeft左前.transform.position + wheelConfig.frontRight右前.transform.position)/2;
            Vector3 rearAxleCenter = (wheelConfig.rearLeft左后.transform.position + wheelConfig.rearRight右后.transform.position)/2;
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(rearAxleCenter, frontAxleCenter);

            // 绘制转向方向
            Gizmos.color = Color.red;
            float leftRad = wheelConfig.frontLeft左前.steerAngle * Mathf.Deg2Rad;
            float rightRad = wheelConfig.frontRight右前.steerAngle * Mathf.Deg2Rad;
            
            // Rotates the local heading (sin, 0, cos) of each steer angle by the body rotation,
            // giving a one-unit ray for each front wheel.
            Vector3 leftDir = transform.rotation * new Vector3(Mathf.Sin(leftRad), 0, Mathf.Cos(leftRad));
            Vector3 rightDir = transform.rotation * new Vector3(Mathf.Sin(rightRad), 0, Mathf.Cos(rightRad));
            

            Gizmos.DrawRay(wheelConfig.frontLeft左前.transform.position, leftDir);
            Gizmos.DrawRay(wheelConfig.frontRight右前.transform.position, rightDir);
        }
    }
}   

/*
 * Drives a four-wheel vehicle built on Unity WheelColliders from the Vertical and Horizontal input
 * axes. Each physics step does the following in order: it tracks an optional centre-of-mass
 * marker, reads input, derives speed and engine RPM from the front-left wheel, shifts gear, sets
 * motor torque on the front or all wheels, and sets Ackermann-split steer angles on the front
 * pair. It then copies each collider's pose onto its wheel mesh. The hand brake runs separately in
 * Update from the Space key and writes brake torque to all four wheels. currentGear and
 * currentSteerAngle carry over between steps, so each step's shift and steering start from the
 * previous result.
 */
using System;
using UnityEngine;

namespace Wild.Tutorial302
{
    /// <summary>
    /// 车辆控制器，模拟真实车辆的运动学特性
    /// 包含：驱动系统、转向系统、变速箱、悬挂系统等仿真模块
    /// </summary>
    public class VehicleController : MonoBehaviour
    {
        /// <summary>
        /// Fetched in Start through InitializeComponents; Start runs before the first FixedUpdate,
        /// so UpdateCenterOfMass finds it set.
        /// </summary>
        private Rigidbody vehicleRigidbody;
        
        [Header("车轮配置")]
        [SerializeField] private WheelConfiguration wheelConfig;
        /// <summary>
        /// When false, only the front pair receives motor torque and the rear pair is written zero;
        /// when true, all four wheels get the same torque.
        /// </summary>
        [SerializeField] private bool enableAllWheelDrive;
        /// <summary>
        /// Optional marker whose world position is converted into the body's local space every
        /// physics step, so moving it at runtime moves the centre of mass.
        /// </summary>
        [SerializeField] private GameObject centerOfMassObject;
        
        // region 驱动系统
        [Header("驱动系统")]
        [SerializeField] private float motorForce = 50f;
        /// <summary>
        /// Written straight into brakeTorque of all four colliders while Space is held.
        /// </summary>
        [SerializeField] private float brakeForce = 50f;
        // endregion

        // region 转向系统
        [Header("转向系统")]
        [SerializeField] private float maxSteerAngle = 30f;
        /// <summary>
        /// Cap on how far the steer target may move, in degrees per second; at a 0.02 s fixed step
        /// and the default 10, that is 0.2° per step.
        /// </summary>
        [SerializeField] private float steerSpeed = 10f;
        /// <summary>
        /// Per-second Lerp factor: each step the applied angle covers fixedDeltaTime ×
        /// steerSmoothness of the remaining gap, 0.2 with the defaults at 0.02 s.
        /// </summary>
        [SerializeField] private float steerSmoothness = 10f;
        [SerializeField] private bool useSpeedSensitiveSteering = true;
        /// <summary>
        /// Fraction of steering removed at 100 km/h and above; 0.5 halves the angle there, and 0
        /// leaves the angle unchanged at any speed.
        /// </summary>
        [SerializeField] private float speedSteerRatio = 0.5f;
        /// <summary>
        /// Axle distance in metres, used only by the Ackermann split to turn one steer angle into a
        /// turn radius and two wheel angles.
        /// </summary>
        [SerializeField] private float wheelBase = 2.5f;
        /// <summary>
        /// Spacing of the front wheels in metres; the inner and outer wheels sit half of this
        /// inside and outside the turn radius.
        /// </summary>
        [SerializeField] private float trackWidth = 1.5f;
        /// <summary>
        /// Smoothed steer angle in degrees carried between physics steps; positive values steer
        /// right.
        /// </summary>
        private float currentSteerAngle;
        // endregion

        // region 变速箱系统
        [Header("变速箱系统")]
        [SerializeField] private float[] gearRatios;
        /// <summary>
        /// Compared against the computed engine RPM; while RPM stays above it, the gearbox moves up
        /// one gear per physics step until the last ratio.
        /// </summary>
        [SerializeField] private float shiftThreshold = 5000f;
        /// <summary>
        /// Multiplies any throttle at or below zero, so its sign decides which way negative input
        /// drives the wheels.
        /// </summary>
        [SerializeField] private float gearRatioReverse;
        /// <summary>
        /// One-based index into gearRatios; every read of a ratio clamps it to the array bounds.
        /// </summary>
        private int currentGear = 1;
        /// <summary>
        /// UpdateGear compares this with speed in km/h as returned by CalculateSpeed.
        /// </summary>
        private const float STOP_SPEED_THRESHOLD = 1f; // 低于1km/h视为静止
        // endregion

        private float currentSpeed;
        /// <summary>
        /// Engine RPM derived from the front-left wheel each step; UpdateGear reads it for
        /// upshifts.
        /// </summary>
        private float currentRPM;

        #region Unity生命周期方法
        private void Start()
        {
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            vehicleRigidbody = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// The centre of mass is set before any torque so this step's forces act on the current
        /// mass layout, and wheel meshes are posed last so they show the angles just written.
        /// </summary>
        private void FixedUpdate()
        {
            UpdateCenterOfMass();
            
            // 获取输入
            Vector2 input = GetInput();
            
            // 更新车辆状态
            UpdateVehicleState(input);
            
            // 更新视觉效果
            UpdateWheelVisuals();
        }

        private void Update() {
            HandBraking();
        }
        
        /// <summary>
        /// Runs once per rendered frame, not per physics step; brakeTorque stays on the colliders
        /// until the next frame rewrites it, so every physics step in between uses the last value.
        /// </summary>
        private void HandBraking() {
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
        #endregion
        
        #region 物理模拟核心
        /// <summary>
        /// 更新重心位置
        /// </summary>
        private void UpdateCenterOfMass()
        {
            // Without a marker, the Rigidbody keeps whatever centre of mass it already has.
            if (centerOfMassObject)
            {
                vehicleRigidbody.centerOfMass = 
                    transform.InverseTransformPoint(centerOfMassObject.transform.position);
            }
        }

        
        #region 输入控制
        /// <summary>
        /// Returns throttle in x, already scaled by motorForce (axis 1 gives 50), and target steer
        /// in degrees in y (axis −1 gives −30).
        /// </summary>
        private Vector2 GetInput()
        {
            float throttle = Input.GetAxis("Vertical") * motorForce;
            float steer = Input.GetAxis("Horizontal") * maxSteerAngle;
            return new Vector2(throttle, steer);
        }
        #endregion
        
        #region 变速箱系统
        /// <summary>
        /// Moves at most one gear per call, and the upshift test is checked first. Downshifts
        /// happen only below 1 km/h, so a stopped vehicle in gear 3 needs two physics steps to
        /// reach gear 1.
        /// </summary>
        private void UpdateGear(float speed, float rpm)
        {
            // 升档逻辑（RPM阈值）
            if (rpm > shiftThreshold && currentGear < gearRatios.Length)
            {
                currentGear++;
            }
            // 降档逻辑（速度低于阈值时）
            else if (speed < STOP_SPEED_THRESHOLD && currentGear > 1)
            {
                currentGear--;
            }
        }

        /// <summary>
        /// 更新车辆核心状态
        /// </summary>
        private void UpdateVehicleState(Vector2 input)
        {
            // 更新状态
            currentSpeed = CalculateSpeed(wheelConfig.frontLeft);
            currentRPM = CalculateRPM(wheelConfig.frontLeft);
            
            // Speed and RPM are read before new torque is written, so the shift decision uses the
            // wheel state from the previous simulation step.
            UpdateGear(currentSpeed, currentRPM);
            ApplyDriveForce(input.x);
            ApplySteering(input.y);
        }

        /// <summary>
        /// 应用驱动力
        /// </summary>
        private void ApplyDriveForce(float throttle)
        {
            float motor = 0f;

            // Zero throttle falls into the reverse branch but still yields zero torque. Example:
            // axis 1 × motorForce 50 × a first-gear ratio of 3 gives 150 per driven wheel.
            if (throttle > 0)
            {
                motor = throttle * gearRatios[Mathf.Clamp(currentGear - 1, 0, gearRatios.Length - 1)];
            }
            else
            {
                motor = throttle * gearRatioReverse;
            }

            if (enableAllWheelDrive)
            {
                ApplyTorqueToAllWheels(motor);
            }
            else
            {
                ApplyTorqueToFrontWheels(motor);
            }
        }

        private void ApplyTorqueToAllWheels(float torque)
        {
            wheelConfig.frontLeft.motorTorque = torque;
            wheelConfig.frontRight.motorTorque = torque;
            wheelConfig.rearLeft.motorTorque = torque;
            wheelConfig.rearRight.motorTorque = torque;
        }

        /// <summary>
        /// The rear wheels get zero motor torque every step, so switching enableAllWheelDrive off
        /// at runtime releases them on the next step.
        /// </summary>
        private void ApplyTorqueToFrontWheels(float torque)
        {
            wheelConfig.frontLeft.motorTorque = torque;
            wheelConfig.frontRight.motorTorque = torque;
            wheelConfig.rearLeft.motorTorque = 0;
            wheelConfig.rearRight.motorTorque = 0;
        }
        #endregion

        #region 转向系统
        /// <summary>
        /// 处理车辆转向逻辑，包含速度敏感型和阿克曼转向
        /// </summary>
        private void ApplySteering(float steerInput)
        {
            // 速度敏感型方向盘偏转
            float targetAngle = CalculateTargetSteerAngle(steerInput);
            
            // 平滑插值
            currentSteerAngle = Mathf.Lerp(
                currentSteerAngle, 
                targetAngle, 
                Time.fixedDeltaTime * steerSmoothness
            );
            
            // 计算内外侧轮胎角度（阿克曼转向）
            var (leftAngle, rightAngle) = CalculateAckermanAngles(currentSteerAngle);
            // Logs both applied angles on every physics step.
            Debug.Log($"L{leftAngle}, R{rightAngle}");
            // Each front wheel gets its own angle from the Ackermann split; the rear wheels are
            // never steered.
            wheelConfig.frontLeft.steerAngle = leftAngle;
            wheelConfig.frontRight.steerAngle = rightAngle;
        }

        /// <summary>
        /// 计算目标转向角（速度感应）
        /// </summary>
        private float CalculateTargetSteerAngle(float steerInput)
        {
            float angle = steerInput;
            
            // Example: at 50 km/h with ratio 0.5 the factor is 1 − 0.5 × 0.5 = 0.75, so a 30°
            // input becomes 22.5°. In reverse the speed is negative, Clamp01 makes it 0, and the
            // input is not reduced.
            if (useSpeedSensitiveSteering)
            {
                float speed = CalculateSpeed(wheelConfig.frontLeft);
                float speedFactor = 1 - Mathf.Clamp01(speed / 100f) * speedSteerRatio;
                angle *= speedFactor;
            }
            
            // Rate-limits from the current smoothed angle, and ApplySteering then Lerps toward
            // this already limited value. From 0 toward 30° with the defaults, this returns 0.2°
            // and the Lerp applies 0.04°.
            return Mathf.MoveTowards(
                currentSteerAngle,
                angle,
                steerSpeed * Time.fixedDeltaTime
            );
        }

        /// <summary>
        /// 阿克曼转向几何计算
        /// </summary>
        private (float left, float right) CalculateAckermanAngles(float steerAngle)
        {
            // A zero angle would give an infinite turn radius, so straight ahead returns zero for
            // both wheels.
            if (Mathf.Approximately(steerAngle, 0))
            {
                return (0, 0);
            }
            
            float absAngle = Mathf.Deg2Rad * Mathf.Abs(steerAngle);
            // Example: 30° with wheelBase 2.5 gives 2.5 / tan 30° ≈ 4.33 m.
            float turnRadius = wheelBase / Mathf.Tan(absAngle);
        
            if (steerAngle > 0) // 右转
            {
                // With that 4.33 m radius and track 1.5, the inner wheel sits at 3.58 m and steers
                // atan(2.5 / 3.58) ≈ 34.9°. The outer wheel sits at 5.08 m and steers about 26.2°.
                float innerAngle = Mathf.Rad2Deg * Mathf.Atan(wheelBase / (turnRadius - trackWidth/2));
                float outerAngle = Mathf.Rad2Deg * Mathf.Atan(wheelBase / (turnRadius + trackWidth/2));
                // The inner angle goes to the right wheel, the inner one in a right turn.
                return (outerAngle, innerAngle);
            }
            else // 左转
            {
                float innerAngle = Mathf.Rad2Deg * Mathf.Atan(wheelBase / (turnRadius - trackWidth/2));
                float outerAngle = Mathf.Rad2Deg * Mathf.Atan(wheelBase / (turnRadius + trackWidth/2));
                // For a left turn both angles are negated, and the larger inner angle goes to the
                // left wheel.
                return (-innerAngle, -outerAngle);
            }
        }
        #endregion

        /// <summary>
        /// Signed speed in km/h: circumference 2πr metres × rpm gives metres per minute, × 60 per
        /// hour, and / 1000 km/h. A 0.35 m wheel at 500 rpm gives about 66 km/h.
        /// </summary>
        private float CalculateSpeed(WheelCollider wheel)
        {
            return 2 * Mathf.PI * wheel.radius * wheel.rpm * 60 / 1000;
        }

        private float CalculateRPM(WheelCollider wheel)
        {
            const float wheelFinalDriveRatio = 4;
            // Wheel rpm × gear ratio × 4. gearRatios must hold at least one entry.
            return wheel.rpm * gearRatios[Mathf.Clamp(currentGear - 1, 0, gearRatios.Length - 1)] * wheelFinalDriveRatio;
        }
        
        #endregion

        #region 视觉效果
        /// <summary>
        /// Each mesh takes the pose its collider reports for this step, after steering has been
        /// written.
        /// </summary>
        private void UpdateWheelVisuals()
        {
            UpdateWheelPose(wheelConfig.frontLeft, wheelConfig.frontLeftTransform);
            UpdateWheelPose(wheelConfig.frontRight, wheelConfig.frontRightTransform);
            UpdateWheelPose(wheelConfig.rearLeft, wheelConfig.rearLeftTransform);
            UpdateWheelPose(wheelConfig.rearRight, wheelConfig.rearRightTransform);
        }

        /// <summary>
        /// All four calls here use the default flip of false, and inside this method transform
        /// refers to the parameter, not the vehicle's own Transform.
        /// </summary>
        private void UpdateWheelPose(WheelCollider collider, Transform transform, bool flip = false)
        {
            collider.GetWorldPose(out Vector3 pos, out Quaternion rot);
            if (flip) rot *= Quaternion.Euler(0, 180, 0);
            
            transform.position = pos;
            transform.rotation = rot;
        }
        #endregion

        #region 调试辅助
        /// <summary>
        /// Draws only while playing: a blue line from the rear-axle midpoint to the front-axle
        /// midpoint, and a one-unit red ray from each front wheel along its current steer angle.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (!Application.isPlaying) return;
            
            // 绘制转向几何
            Vector3 frontAxle = (wheelConfig.frontLeft.transform.position + 
                                wheelConfig.frontRight.transform.position)/2;
            Vector3 rearAxle = (wheelConfig.rearLeft.transform.position + 
                               wheelConfig.rearRight.transform.position)/2;
            
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(rearAxle, frontAxle);
            
            Gizmos.color = Color.red;
            float angle = wheelConfig.frontLeft.steerAngle * Mathf.Deg2Rad;
            // The directions are in the body's frame and turn with its yaw.
            Vector3 directionLeft = transform.rotation * new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
            angle = wheelConfig.frontRight.steerAngle * Mathf.Deg2Rad;
            Vector3 directionRight = transform.rotation * new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
            
            Gizmos.DrawRay(wheelConfig.frontLeft.transform.position, directionLeft);
            Gizmos.DrawRay(wheelConfig.frontRight.transform.position, directionRight);
        }
        #endregion

        #region 数据结构
        /// <summary>
        /// Serializable so the Inspector can fill in the four colliders that carry the physics and
        /// the four Transforms that only display the wheel meshes.
        /// </summary>
        [Serializable]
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
        #endregion
    }
}

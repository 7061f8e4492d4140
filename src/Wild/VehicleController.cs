/*
 * Drives a four-wheel WheelCollider vehicle from the Vertical and Horizontal axes, adding
 * automatic braking, per-axle anti-roll forces and per-wheel dust effects. Each physics step runs
 * in this order: centre of mass, input, speed and RPM from the front-left wheel, gear shift, drive
 * torque, brake, steering, anti-roll for each axle, wheel mesh poses, then dust. Braking is
 * automatic: whenever throttle input is near zero, all four wheels get brakeForce, and
 * IsWheelBraking later reads that brake torque when choosing dust. hasStartedMoving, currentRPM
 * and isBraking are exposed through getters; VehicleParticles reads the first two to drive the
 * exhaust.
 */
using System;
using UnityEngine;

namespace Wild
{
    /// <summary>
    /// 车辆控制器，模拟真实车辆的运动学特性
    /// 包含：驱动系统、转向系统、变速箱、悬挂系统等仿真模块
    /// </summary>
    public class VehicleController : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; anti-roll forces are applied to it, and UpdateEffects reads its velocity.
        /// </summary>
        private Rigidbody vehicleRigidbody;
        private EngineSound engineSound;
        
        [Header("车轮配置")]
        [SerializeField] private WheelConfiguration wheelConfig;
        /// <summary>
        /// False gives front-wheel drive with rear motor torque written zero each step; true sends
        /// the same torque to all four wheels.
        /// </summary>
        [SerializeField] private bool enableAllWheelDrive;
        /// <summary>
        /// Optional marker tracked every physics step; its world position becomes the Rigidbody's
        /// local centre of mass.
        /// </summary>
        [SerializeField] private GameObject centerOfMassObject;
        
        // region 驱动系统
        [Header("驱动系统")]
        [SerializeField] private float motorForce = 50f;
        /// <summary>
        /// Applied to all four wheels whenever throttle input is near zero, so releasing the key
        /// always brakes.
        /// </summary>
        [SerializeField] private float brakeForce = 500f;
        // endregion

        // region 转向系统
        [Header("转向系统")]
        [SerializeField] private float maxSteerAngle = 30f;
        /// <summary>
        /// Maximum change of the steer target in degrees per second, applied through MoveTowards.
        /// </summary>
        [SerializeField] private float steerSpeed = 10f;
        /// <summary>
        /// Lerp fraction per second; with a 0.02 s step and 10, each step covers 20 % of the gap to
        /// the target.
        /// </summary>
        [SerializeField] private float steerSmoothness = 10f;
        [SerializeField] private bool useSpeedSensitiveSteering = true;
        /// <summary>
        /// Steering reduction reached at 100 km/h and held above it.
        /// </summary>
        [SerializeField] private float speedSteerRatio = 0.5f;
        /// <summary>
        /// Used only in CalculateAckermanAngles, together with trackWidth, in metres.
        /// </summary>
        [SerializeField] private float wheelBase = 2.5f;
        [SerializeField] private float trackWidth = 1.5f;
        /// <summary>
        /// Smoothed angle in degrees kept between steps; positive means a right turn.
        /// </summary>
        private float currentSteerAngle;
        // endregion

        // region 变速箱系统
        [Header("变速箱系统")]
        [SerializeField] private float[] gearRatios;
        /// <summary>
        /// Upshift limit on the RPM computed by CalculateRPM, one gear per physics step.
        /// </summary>
        [SerializeField] private float shiftThreshold = 5000f;
        /// <summary>
        /// Scales any throttle at or below zero.
        /// </summary>
        [SerializeField] private float gearRatioReverse;
        /// <summary>
        /// One-based; reads of gearRatios clamp it into range.
        /// </summary>
        private int currentGear = 1;
        private const float STOP_SPEED_THRESHOLD = 1f; // 低于1km/h视为静止
        // endregion

        // region 防侧翻系统
        [Header("防侧翻")]
        [SerializeField] private float antiRollPower = 5000f;
        // endregion

        // region 粒子特效
        [Header("粒子特效")]
        [SerializeField] private ParticleEffects particleEffects;
        // endregion

        private bool hasStartedMoving = false; // 车辆是否已开始移动
        /// <summary>
        /// Signed km/h of the front-left wheel, refreshed at the start of UpdateVehicleState.
        /// </summary>
        private float currentSpeed;
        private float currentRPM;
        /// <summary>
        /// Holds the last ApplyAutoBrake decision and is exposed through GetBraking.
        /// </summary>
        private bool isBraking;

        #region Unity生命周期方法
        private void Start()
        {
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            vehicleRigidbody = GetComponent<Rigidbody>();
            engineSound = GetComponent<EngineSound>();
        }

        private void Update()
        {
        }

        /// <summary>
        /// Centre of mass is set before any forces, and meshes and dust follow the physics inputs
        /// so they reflect the values written in this step.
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
            UpdateEffects();
        }
        #endregion

        #region 属性
        /// <summary>
        /// 车辆是否已开始移动
        /// </summary>
        public bool GetStartMoving() => hasStartedMoving;
        /// <summary>
        /// Engine RPM from the last physics step; negative while the front-left wheel spins
        /// backwards.
        /// </summary>
        public float GetRPM() => currentRPM;
        public bool GetBraking() => isBraking;
        #endregion

        #region 输入控制
        /// <summary>
        /// x holds throttle scaled by motorForce and y holds the target steer in degrees, e.g. full
        /// right gives 30.
        /// </summary>
        private Vector2 GetInput()
        {
            float throttle = Input.GetAxis("Vertical") * motorForce;
            float steer = Input.GetAxis("Horizontal") * maxSteerAngle;
            return new Vector2(throttle, steer);
        }
        #endregion
        
        #region 物理模拟核心
        /// <summary>
        /// 更新重心位置
        /// </summary>
        private void UpdateCenterOfMass()
        {
            // With no marker assigned, the Rigidbody's existing centre of mass is left alone.
            if (centerOfMassObject)
            {
                vehicleRigidbody.centerOfMass = 
                    transform.InverseTransformPoint(centerOfMassObject.transform.position);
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
            
            // Uses speed and RPM read before this step's torque is set, so the shift reflects the
            // previous simulation step.
            UpdateGear(currentSpeed, currentRPM);
            ApplyDriveForce(input.x);
            // Runs after ApplyDriveForce; both write all four wheels every step, so neither torque
            // lingers from an earlier step.
            ApplyAutoBrake(input.x);
            ApplySteering(input.y);
            // Each axle is balanced independently, front pair first, then rear pair.
            ApplyAntiRoll(wheelConfig.frontLeft, wheelConfig.frontRight);
            ApplyAntiRoll(wheelConfig.rearLeft, wheelConfig.rearRight);

            // Latched once: set when forward speed passes 0.1 km/h and never cleared, so driving
            // in reverse alone (negative speed) does not set it.
            if (!hasStartedMoving && currentSpeed > 0.1f)
            {
                hasStartedMoving = true;
            }
        }

        private float CalculateSpeed(WheelCollider wheel)
        {
            // Example: a 0.4 m wheel at 300 rpm gives 2π × 0.4 × 300 × 60 / 1000 ≈ 45.2 km/h;
            // backward spin gives a negative result.
            return 2 * Mathf.PI * wheel.radius * wheel.rpm * 60 / 1000;
        }

        private float CalculateRPM(WheelCollider wheel)
        {
            const float wheelFinalDriveRatio = 4;
            // Engine RPM = wheel rpm × gear ratio × final drive 4, e.g. 500 × 3 × 4 = 6000.
            // gearRatios must hold at least one entry for this index to be valid.
            return wheel.rpm * gearRatios[Mathf.Clamp(currentGear - 1, 0, gearRatios.Length - 1)] * wheelFinalDriveRatio;
        }

        #region 动力系统
        /// <summary>
        /// At most one gear per call, and the upshift test wins. The downshift needs speed below 1
        /// km/h, so while moving the gear only climbs.
        /// </summary>
        private void UpdateGear(float speed, float rpm)
        {
            if (rpm > shiftThreshold && currentGear < gearRatios.Length)
            {
                currentGear++;
            }
            else if (speed < STOP_SPEED_THRESHOLD && currentGear > 1)
            {
                currentGear--;
            }
        }

        /// <summary>
        /// 应用驱动力
        /// </summary>
        private void ApplyDriveForce(float throttle)
        {
            float motor = 0f;

            // Example: throttle 50 in gear 2 with a ratio of 2 gives 100 per driven wheel; zero
            // throttle takes the reverse branch and still gives 0.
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
        /// Front-wheel drive; zeroing the rear each step keeps them free if the drive mode changes
        /// at runtime.
        /// </summary>
        private void ApplyTorqueToFrontWheels(float torque)
        {
            wheelConfig.frontLeft.motorTorque = torque;
            wheelConfig.frontRight.motorTorque = torque;
            wheelConfig.rearLeft.motorTorque = 0;
            wheelConfig.rearRight.motorTorque = 0;
        }

        private void ApplyAutoBrake(float throttle)
        {
            // throttle is already scaled by motorForce, so with 50 the 0.05 cut-off means an axis
            // value below 0.001. Inside that band, any small motor torque from ApplyDriveForce
            // acts together with full brake.
            if (Mathf.Abs(throttle) < 0.05f)
            {
                wheelConfig.frontLeft.brakeTorque = brakeForce;
                wheelConfig.frontRight.brakeTorque = brakeForce;
                wheelConfig.rearLeft.brakeTorque = brakeForce;
                wheelConfig.rearRight.brakeTorque = brakeForce;
                isBraking = true;
            }
            else
            {
                wheelConfig.frontLeft.brakeTorque = 0f;
                wheelConfig.frontRight.brakeTorque = 0f;
                wheelConfig.rearLeft.brakeTorque = 0f;
                wheelConfig.rearRight.brakeTorque = 0f;
                isBraking = false;
            }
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
            // Left and right receive different angles from the Ackermann split; the rear wheels
            // are not steered.
            wheelConfig.frontLeft.steerAngle = leftAngle;
            wheelConfig.frontRight.steerAngle = rightAngle;
        }

        /// <summary>
        /// 计算目标转向角（速度感应）
        /// </summary>
        private float CalculateTargetSteerAngle(float steerInput)
        {
            float angle = steerInput;
            
            if (useSpeedSensitiveSteering)
            {
                float speed = CalculateSpeed(wheelConfig.frontLeft);
                // Example: at 80 km/h with ratio 0.5 the factor is 1 − 0.8 × 0.5 = 0.6, so 30°
                // becomes 18°. Negative speed in reverse clamps to 0 and leaves the angle
                // unchanged.
                float speedFactor = 1 - Mathf.Clamp01(speed / 100f) * speedSteerRatio;
                angle *= speedFactor;
            }
            
            // Limits the target to steerSpeed × Δt away from the current angle; ApplySteering then
            // Lerps toward this limited value, so both stages slow the response.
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
            // Straight ahead would make the radius infinite, so zero is returned for both wheels.
            if (Mathf.Approximately(steerAngle, 0))
            {
                return (0f, 0f);
            }
            
            float absAngle = Mathf.Deg2Rad * Mathf.Abs(steerAngle);
            // Example: 20° with wheelBase 2.5 gives 2.5 / tan 20° ≈ 6.87 m.
            float turnRadius = wheelBase / Mathf.Tan(absAngle);
        
            if (steerAngle > 0) // 右转
            {
                // With track 1.5, the inner wheel sits at 6.12 m and steers about 22.2°, and the
                // outer wheel sits at 7.62 m and steers about 18.2°.
                float innerAngle = Mathf.Rad2Deg * Mathf.Atan(wheelBase / (turnRadius - trackWidth/2));
                float outerAngle = Mathf.Rad2Deg * Mathf.Atan(wheelBase / (turnRadius + trackWidth/2));
                // The inner (R − track/2) angle goes to the right wheel, which is the inner one in
                // a right turn.
                return (outerAngle, innerAngle);
            }
            else // 左转
            {
                float innerAngle = Mathf.Rad2Deg * Mathf.Atan(wheelBase / (turnRadius - trackWidth/2));
                float outerAngle = Mathf.Rad2Deg * Mathf.Atan(wheelBase / (turnRadius + trackWidth/2));
                // For a left turn the angles are negated, and the larger inner angle goes to the
                // left wheel.
                return (-innerAngle, -outerAngle);
            }
        }
        #endregion

        /// <summary>
        /// Compares the suspension travel of the two wheels on one axle and pushes them with equal
        /// and opposite forces along each wheel's up axis, scaled by antiRollPower.
        /// </summary>
        private void ApplyAntiRoll(WheelCollider leftWheel, WheelCollider rightWheel)
        {
            var hasLeftWheel = false;
            var hasRightWheel = false;
            
            // 获取左右轮的接地点
            WheelHit hit;
            // A wheel off the ground counts as fully extended (1.0), though it receives no force
            // below.
            var leftTravel = 1.0f;
            var rightTravel = 1.0f;
            var antiRollForce = 0f;
            // The same hit variable is reused; each contact point is consumed before the next
            // query overwrites it.
            hasLeftWheel = leftWheel.GetGroundHit(out hit);
            if (hasLeftWheel)
            {
                leftTravel = CalculateSuspensionTravel(leftWheel, hit.point);
            }
            
            hasRightWheel = rightWheel.GetGroundHit(out hit);
            if (hasRightWheel)
            {
                rightTravel = CalculateSuspensionTravel(rightWheel, hit.point);
            }

            // Example: left travel 0.8, right travel 0.3 and power 5000 give 2500; the left side
            // is pushed down and the right side up by 2500 each.
            antiRollForce = (leftTravel - rightTravel) * antiRollPower;
            
            // 应用反侧倾力矩
            if (hasLeftWheel)
            {
                // A positive antiRollForce points this force down at the more extended left wheel.
                vehicleRigidbody.AddForceAtPosition(
                    leftWheel.transform.up * -antiRollForce,
                    leftWheel.transform.position
                );
            }

            if (hasRightWheel)
            {
                // The same magnitude with the opposite sign lifts the right wheel's side.
                vehicleRigidbody.AddForceAtPosition(
                    rightWheel.transform.up * antiRollForce, 
                    rightWheel.transform.position
                );
            }
        }
        
        /// <summary>
        /// Returns 0 when the contact is one radius below the collider's transform (full
        /// compression) and 1 at full suspensionDistance. Example: radius 0.4, distance 0.3 and a
        /// hit at local y −0.55 give 0.5.
        /// </summary>
        private float CalculateSuspensionTravel(WheelCollider wheel, Vector3 position)
        {
            // 将世界坐标转换到悬挂局部空间
            var localPoint = wheel.transform.InverseTransformPoint(position);
        
            // 计算悬挂压缩量（归一化到0-1范围）
            return (-localPoint.y - wheel.radius) / wheel.suspensionDistance;
        }
        
        #endregion

        /// <summary>
        /// 更新车轮效果
        /// </summary>
        private void UpdateEffects()
        {
            // Uses Rigidbody velocity in world units per second, not the km/h of currentSpeed, so
            // 0.1 here is a much smaller threshold.
            bool isMoving = vehicleRigidbody.velocity.magnitude > 0.1f;
            CheckWheelsStatus(isMoving);
        }
        
        /// <summary>
        /// 检查车轮状态
        /// </summary>
        private bool CheckWheelsStatus(bool isMoving)
        {
            // |= evaluates every call, so each wheel's dust is started or stopped even after an
            // earlier wheel returned true.
            bool hasDust = UpdateWheelDust(wheelConfig.frontLeft, particleEffects.frontLeftDust, isMoving);
            hasDust |= UpdateWheelDust(wheelConfig.frontRight, particleEffects.frontRightDust, isMoving);
            hasDust |= UpdateWheelDust(wheelConfig.rearLeft, particleEffects.rearLeftDust, isMoving);
            hasDust |= UpdateWheelDust(wheelConfig.rearRight, particleEffects.rearRightDust, isMoving);
            return hasDust;
        }

        /// <summary>
        /// 打滑、漂移或抱死时播放该车轮的扬尘，否则停止
        /// </summary>
        private bool UpdateWheelDust(WheelCollider wheel, ParticleSystem dust, bool isMoving)
        {
            // Checks stop at the first true result; the braking test also needs the body to be
            // moving.
            bool kicksDust = IsWheelSlipping(wheel) || IsWheelDrifting(wheel) || IsWheelBraking(wheel, isMoving);
            // Play and Stop are called only on a change of state, so a running system is not
            // restarted each physics step.
            if (kicksDust && !dust.isPlaying) dust.Play();
            else if (!kicksDust && dust.isPlaying) dust.Stop();
            return kicksDust;
        }
        // endregion

        // region 辅助方法
        private bool IsWheelSlipping(WheelCollider wheel)
        {
            // Sideways slip above 0.1 counts; a wheel without ground contact never counts.
            if (wheel.GetGroundHit(out WheelHit hit))
            {
                // 侧向滑移超过阈值判定为打滑
                return Mathf.Abs(hit.sidewaysSlip) > 0.1f;
            }
            return false;
        }

        private bool IsWheelDrifting(WheelCollider wheel)
        {
            // Forward slip above 0.1 counts, with its own ground query separate from
            // IsWheelSlipping.
            if (wheel.GetGroundHit(out WheelHit hit))
            {
                // 纵向滑移超过阈值判定为漂移
                return Mathf.Abs(hit.forwardSlip) > 0.1f;
            }
            return false;
        }

        /// <summary>
        /// A grounded wheel under 1 rpm with brake torque while the body still moves counts as
        /// braking. Because ApplyAutoBrake brakes when throttle is released, coasting to a locked
        /// wheel triggers it.
        /// </summary>
        private bool IsWheelBraking(WheelCollider wheel, bool isMoving)
        {
            // 轮胎接地且转速低于阈值且施加制动时
            return wheel.isGrounded && 
                   Mathf.Abs(wheel.rpm) < STOP_SPEED_THRESHOLD &&
                   wheel.brakeTorque > 0 &&
                   isMoving;
        }

        #region 视觉效果
        /// <summary>
        /// Runs after all forces and steering are written, so the meshes follow this step's
        /// collider poses.
        /// </summary>
        private void UpdateWheelVisuals()
        {
            UpdateWheelPose(wheelConfig.frontLeft, wheelConfig.frontLeftTransform);
            UpdateWheelPose(wheelConfig.frontRight, wheelConfig.frontRightTransform);
            UpdateWheelPose(wheelConfig.rearLeft, wheelConfig.rearLeftTransform);
            UpdateWheelPose(wheelConfig.rearRight, wheelConfig.rearRightTransform);
        }

        /// <summary>
        /// Every call here leaves flip false; inside this method transform means the parameter, not
        /// the vehicle's Transform.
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
        /// Draws only in play mode: a blue line between the axle midpoints and a red unit ray from
        /// each front wheel along its steer angle, built in the body's frame.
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
            // The rays are built from the steer angle in the body's frame, so they turn with it.
            Vector3 directionLeft = transform.rotation * new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
            angle = wheelConfig.frontRight.steerAngle * Mathf.Deg2Rad;
            Vector3 directionRight = transform.rotation * new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
            
            Gizmos.DrawRay(wheelConfig.frontLeft.transform.position, directionLeft);
            Gizmos.DrawRay(wheelConfig.frontRight.transform.position, directionRight);
        }
        #endregion

        #region 数据结构
        /// <summary>
        /// Serializable so the Inspector can fill the four colliders used for physics and the four
        /// Transforms that show the meshes.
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

        /// <summary>
        /// UpdateWheelDust reads isPlaying on each slot directly, so all four need a ParticleSystem
        /// assigned.
        /// </summary>
        [Serializable]
        private class ParticleEffects {
            public ParticleSystem frontLeftDust;
            public ParticleSystem frontRightDust;
            public ParticleSystem rearLeftDust;
            public ParticleSystem rearRightDust;
        }
        #endregion
    }
}

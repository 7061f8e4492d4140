/*
 * Scales exhaust particle emission with engine RPM read from the VehicleController on the same
 * GameObject. Awake silences the exhaust; once the vehicle has first moved forward, every frame
 * maps the RPM between idleRPM and maxRPM onto a multiplier between the idle and max values.
 */
using UnityEngine;

namespace Wild
{
    public class VehicleParticles : MonoBehaviour
    {
        public ParticleSystem exhaustParticleSystem; // 排气筒粒子系统
        public float idleRPM = 800f;                 // 怠速转速
        public float maxRPM = 4000f;                 // 最大转速阈值
        public float emissionMultiplierIdle = 1f;    // 怠速发射率乘数
        public float emissionMultiplierMax = 5f;     // 全速发射率乘数

        private VehicleController vehicleController;
        
        void Awake()
        {
            vehicleController = GetComponent<VehicleController>();
            var emission = exhaustParticleSystem.emission;
            // Stays zero until GetStartMoving turns true; after that the multiplier never drops
            // below emissionMultiplierIdle.
            emission.rateOverTimeMultiplier = 0;
        }

        void Update()
        {
            if (vehicleController.GetStartMoving())
            {
                AdjustExhaustEmission(vehicleController.GetRPM());
            }
        }

        /// <summary>
        /// Example: 2400 RPM gives (2400 − 800) / 3200 = 0.5, so the multiplier is 3. RPM at or
        /// below idle, including negative RPM in reverse, gives 1.
        /// </summary>
        void AdjustExhaustEmission(float currentRPM)
        {
            // 基于RPM范围动态计算发射率
            float emission = Mathf.Lerp(
                emissionMultiplierIdle,
                emissionMultiplierMax,
                Mathf.Clamp01((currentRPM - idleRPM) / (maxRPM - idleRPM))  // 使用可调的RPM阈值
            );

            // 应用到粒子系统
            var emissionModule = exhaustParticleSystem.emission;
            emissionModule.rateOverTimeMultiplier = emission;
        }
    }
}

/*
 * Drives engine audio from a VehicleController on the same object. Once the controller reports the
 * vehicle has started moving, a start clip plays one time and, half a second later, the main
 * engine sound begins. Each frame the main sound's pitch eases toward a value mapped linearly from
 * the controller's RPM.
 */
using System.Collections;
using UnityEngine;

namespace Wild {

    public class EngineSound : MonoBehaviour {
        public AudioSource engineMainAudio;
        public AudioSource engineStartAudio;
        public float maxRPM = 7000f;
        public float minPitch = 0.5f;
        public float maxPitch = 2f;

        private VehicleController vehicleController;
        private bool isPlaying = false;

        void Awake()
        {
            vehicleController = GetComponent<VehicleController>();
        }

        void Start()
        {
            if (vehicleController)
            {
                StartCoroutine(InitializeEngineSound());
            }
        }

        void Update()
        {
            if (vehicleController == null) {
                return;
            }

            if(vehicleController.GetStartMoving() == true)
            {
                PlayStartAudio();
            }
            

            float currentRPM = vehicleController.GetRPM();
            float newPitch = CalculatePitch(currentRPM);

            // Lerping by deltaTime moves the pitch only a fraction of the way each frame, so
            // sudden RPM changes glide rather than jump.
            engineMainAudio.pitch = Mathf.Lerp(engineMainAudio.pitch, newPitch, Time.deltaTime);
        }
        private void PlayStartAudio()
        {
            if (!isPlaying)
            {
                engineStartAudio.Play();
                isPlaying = true; // 确保只播放一次
            }
        }
        private float CalculatePitch(float rpm)
        {
            // InverseLerp clamps RPM to 0..maxRPM; with the defaults, 3500 RPM gives 0.5 and a
            // pitch of 1.25.
            return Mathf.Lerp(minPitch, maxPitch, Mathf.InverseLerp(0f, maxRPM, rpm));
        }
        IEnumerator InitializeEngineSound()
        {
            while (vehicleController.GetStartMoving() == false) 
                yield return null;
            yield return new WaitForSeconds(0.5f);
            engineMainAudio.Play();
        }
    }
}

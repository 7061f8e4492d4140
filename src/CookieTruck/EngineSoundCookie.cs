/*
 * Drives the engine audio from a VehicleControllerCookie on the same GameObject. Awake looks the
 * controller up, and Start runs the startup coroutine only if it was found. The coroutine plays
 * the main sound half a second after GetStartMoving first reports true. Update plays the start
 * sound once and eases the main sound's pitch toward a value mapped from GetRPM.
 */
using System.Collections;
using UnityEngine;

namespace CookieTruck
{
    public class EngineSoundCookie : MonoBehaviour
    {
        public AudioSource engineMainAudio; 
        public AudioSource engineStartAudio;
        public float maxRPM = 7000f;         
        public float minPitch = 0.5f;   
        public float maxPitch = 2.0f;
        private VehicleControllerCookie vehicleControllerCookie;
        /// <summary>
        /// Set once the start sound has played and never cleared here, so the start sound plays at
        /// most once per component.
        /// </summary>
        private bool isPlaying;

        void Awake()
        {
            vehicleControllerCookie = GetComponent<VehicleControllerCookie>();
        }

        void Start()
        {
            if (vehicleControllerCookie)
            {
                StartCoroutine(this.InitializeEngineSound());
            }
        }

        void Update()
        {
            if(vehicleControllerCookie == null) return;
            
            if (vehicleControllerCookie.GetStartMoving())
            {
                PlayStartAudio(); 
            }
            
            float currentRPM = vehicleControllerCookie.GetRPM();
            float targetPitch = CalculatePitch(currentRPM);
            // Lerp with t = deltaTime closes only part of the gap each frame (about 1/60 at 60
            // fps), so the pitch glides rather than jumps.
            engineMainAudio.pitch = Mathf.Lerp(engineMainAudio.pitch, targetPitch, Time.deltaTime);
        }
        
        private void PlayStartAudio()
        {
            if (!isPlaying)
            {
                engineStartAudio.Play();
                isPlaying = true;
            }
        }
        
        private float CalculatePitch(float rpm)
        {
            // InverseLerp clamps to 0..1, so rpm 3500 gives 0.5 and pitch 1.25 with the defaults,
            // and any rpm at or above maxRPM gives maxPitch.
            return Mathf.Lerp(minPitch, maxPitch, Mathf.InverseLerp(0, maxRPM, rpm));
        }

        private IEnumerator InitializeEngineSound()
        {
            // Polls once per frame; if the flag never turns true, the main sound never starts.
            while (!vehicleControllerCookie.GetStartMoving())
            {
                yield return null;
            }
            
            yield return new WaitForSeconds(0.5f);
            engineMainAudio.Play();
        }
    }
}

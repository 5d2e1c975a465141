/*
 * Plays footstep sounds with random pitch and volume at the dinosaur's position when PlayStepSound
 * is called, and roars from Update at random intervals.
 */
using Utils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Bus
{
    public class Dinosaur : MonoBehaviour
    {
        [SerializeField] private AudioSource stepSound;
        [SerializeField] private float stepMinPitch;
        [SerializeField] private float stepMaxPitch;
        /// <summary>
        /// The step volume is captured once in Start so each randomization centers on the original
        /// volume instead of drifting from the last one.
        /// </summary>
        private float _defaultStepVolume;
        [SerializeField] private float stepVolumeRange;
        
        [SerializeField] private AudioSource roarSound;
        [SerializeField] private float roatMinInterval;
        [SerializeField] private float roatMaxInterval;
        private float _nextRoarTime;

        private void Start()
        {
            _defaultStepVolume = stepSound.volume;
            _nextRoarTime = Time.time + Random.Range(roatMinInterval, roatMaxInterval);
        }

        public void PlayStepSound()
        {
            StaticUtils.RandomizeAudioPitch(stepSound, stepMinPitch, stepMaxPitch);
            StaticUtils.RandomizeAudioVolume(stepSound, _defaultStepVolume, stepVolumeRange);
            // Plays the step clip as a one-shot at the current position with the randomized
            // volume; the step AudioSource itself is not played.
            AudioSource.PlayClipAtPoint(stepSound.clip, transform.position, stepSound.volume);
        }

        private void Update()
        {
            // After each roar the next one is scheduled a random roatMinInterval–roatMaxInterval
            // seconds later.
            if (Time.time >= _nextRoarTime)
            {
                roarSound.Play();
                _nextRoarTime = Time.time + Random.Range(roatMinInterval, roatMaxInterval);
            }
        }
    }
}

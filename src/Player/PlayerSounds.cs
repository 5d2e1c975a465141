/*
 * Plays the player's footstep and leg-kick sounds. Start caches each source's starting volume, so
 * later changes are always based on those defaults rather than on the previous play.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Player
{
    public class PlayerSounds : MonoBehaviour
    {
        [Header("Step Sounds")]
        [SerializeField] private AudioSource stepSound;
        private float _defaultStepVolume;

        [SerializeField] private float minPitch;
        [SerializeField] private float maxPitch;
        [SerializeField] private float volumeRange;

        [Header("Leg Attack Sounds")]
        [SerializeField] private AudioSource legAttackSound;
        private float _defaultLegAttackVolume;
        
        [SerializeField] private float legHasHitPitch;
        [SerializeField] private float legHasNotHitPitch;
        
        [SerializeField] private float legHasHitVolumeMultiplier;

        private void Start()
        {
            // These cached volumes must be read before any play changes the sources.
            _defaultStepVolume = stepSound.volume;
            _defaultLegAttackVolume = legAttackSound.volume;
        }

        public void PlayStepSound()
        {
            StaticUtils.RandomizeAudioPitch(stepSound, minPitch, maxPitch);
            // Volume is randomized from the cached default, not the current volume, so repeated
            // steps do not drift louder or quieter.
            StaticUtils.RandomizeAudioVolume(stepSound, _defaultStepVolume, volumeRange);
            stepSound.Play();
        }

        public void PlayLegAttackSound(bool hasHit)
        {
            // A hit uses its own pitch and scales the default volume by legHasHitVolumeMultiplier.
            // For example, 0.8 × 1.5 gives 1.2.
            if (hasHit)
            {
                legAttackSound.pitch = legHasHitPitch;
                legAttackSound.volume = _defaultLegAttackVolume * legHasHitVolumeMultiplier;
            }
            else
            {
                legAttackSound.pitch = legHasNotHitPitch;
                // A miss restores the default volume, undoing a previous hit's multiplier.
                legAttackSound.volume = _defaultLegAttackVolume;
            }
            legAttackSound.Play();
        }
    }
}

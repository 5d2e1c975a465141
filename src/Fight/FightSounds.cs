/*
 * Wraps ten scene AudioSources, one per fight cue, so FightController can trigger each cue through
 * a named method.
 */
using UnityEngine;

namespace Fight
{
    public class FightSounds : MonoBehaviour
    {
        [SerializeField]
        private AudioSource startDefaultSound;
        
        [SerializeField]
        private AudioSource startBlockSound;
        
        [SerializeField]
        private AudioSource startPunchSound;
        
        [SerializeField]
        private AudioSource impactSound;
        
        [SerializeField]
        private AudioSource blockSound;
        
        [SerializeField]
        private AudioSource getHitSound;
        
        [SerializeField]
        private AudioSource stunnedSound;
        
        [SerializeField]
        private AudioSource successfulActionSound;
        
        [SerializeField]
        private AudioSource missedActionSound;
        
        [SerializeField]
        private AudioSource idealActionSound;

        /// <summary>
        /// The start, impact, block, hit and stunned cues call Play directly, which restarts a
        /// source that is already playing.
        /// </summary>
        public void PlayStartDefaultSound()
        {
            startDefaultSound.Play();
        }

        public void PlayStartBlockSound()
        {
            startBlockSound.Play();
        }

        public void PlayStartPunchSound()
        {
            startPunchSound.Play();
        }

        public void PlayImpactSound()
        {
            impactSound.Play();
        }

        public void PlayBlockSound()
        {
            blockSound.Play();
        }

        public void PlayGetHitSound()
        {
            getHitSound.Play();
        }

        public void PlayStunnedSound()
        {
            stunnedSound.Play();
        }

        /// <summary>
        /// The successful, missed and ideal cues return early while their clip is still playing, so
        /// repeated calls within one clip do not restart it. For example, DetermineAction calls the
        /// ideal cue once per judged note, and two ideal block notes give one sound.
        /// </summary>
        public void PlaySuccessfulActionSound()
        {
            if (successfulActionSound.isPlaying) return;
            successfulActionSound.Play();
        }

        public void PlayMissedActionSound()
        {
            if (missedActionSound.isPlaying) return;
            missedActionSound.Play();
        }

        public void PlayIdealActionSound()
        {
            if (idealActionSound.isPlaying) return;
            idealActionSound.Play();
        }
    }
}

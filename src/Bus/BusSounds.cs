using System.Collections;
using UnityEngine;

namespace Bus
{
    /// <summary>
    /// Engine, shake and stop-announcement sounds of the bus. The engine runs an idle loop while
    /// stopped and a ride loop while moving, with a start or brake sound at each change.
    /// </summary>
    public class BusSounds : MonoBehaviour
    {
        [SerializeField] private AudioSource idleLoop;
        [SerializeField] private AudioSource rideLoop;
        [SerializeField] private AudioSource startRideSound;
        [SerializeField] private AudioSource endRideSound;
        [SerializeField] private AudioSource shakeSound;
        [SerializeField] private float fadeDuration = 1f;

        [SerializeField] private AudioSource stopAnnouncer;
        /// <summary>
        /// The "next stop" phrase played before the name of the next stop.
        /// </summary>
        [SerializeField] private AudioClip nextStopClip;

        private AudioClip[] _stopsAudios;
        private float _rideVolume = -1f;
        private float _idleVolume = -1f;

        public IEnumerator StartRide()
        {
            RememberVolumes();
            startRideSound.Play();
            if (!rideLoop.isPlaying)
                rideLoop.Play();
            yield return Crossfade(idleLoop, _idleVolume, rideLoop, _rideVolume);
        }

        public IEnumerator EndRide()
        {
            RememberVolumes();
            endRideSound.Play();
            if (!idleLoop.isPlaying)
                idleLoop.Play();
            yield return Crossfade(rideLoop, _rideVolume, idleLoop, _idleVolume);
        }

        public void SetStopsAudios(AudioClip[] audios)
        {
            _stopsAudios = audios;
        }

        /// <summary>
        /// Announces a stop; indices without a clip stay silent.
        /// </summary>
        public void PlayStopAudio(int stopIndex)
        {
            var clip = GetStopClip(stopIndex);
            if (clip == null)
                return;
            stopAnnouncer.clip = clip;
            stopAnnouncer.Play();
        }

        public IEnumerator PlayNextStopSound(int stopIndex, float delay)
        {
            yield return new WaitForSeconds(delay);
            var clip = GetStopClip(stopIndex);
            if (clip == null)
                yield break;

            if (nextStopClip != null)
            {
                stopAnnouncer.clip = nextStopClip;
                stopAnnouncer.Play();
                yield return new WaitForSeconds(nextStopClip.length);
            }
            stopAnnouncer.clip = clip;
            stopAnnouncer.Play();
        }

        public void PlayShakeSound() => shakeSound.Play();

        private AudioClip GetStopClip(int stopIndex) =>
            _stopsAudios != null && stopIndex >= 0 && stopIndex < _stopsAudios.Length ? _stopsAudios[stopIndex] : null;

        // The loops' inspector volumes are the targets of the fades.
        private void RememberVolumes()
        {
            if (_rideVolume >= 0f)
                return;
            _rideVolume = rideLoop.volume;
            _idleVolume = idleLoop.volume;
        }

        private IEnumerator Crossfade(AudioSource from, float fromVolume, AudioSource to, float toVolume)
        {
            float startFrom = from.volume;
            float startTo = to.volume;
            for (float t = 0f; t < fadeDuration; t += Time.deltaTime)
            {
                float k = t / fadeDuration;
                from.volume = Mathf.Lerp(startFrom, 0f, k);
                to.volume = Mathf.Lerp(startTo, toVolume, k);
                yield return null;
            }
            from.volume = 0f;
            from.Stop();
            to.volume = toVolume;
        }
    }
}

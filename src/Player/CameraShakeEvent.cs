/*
 * Declares a serializable UnityEvent that passes camera shake settings, so a method with
 * ShakeCamera's signature can listen to it, together with the argument class holding duration,
 * amplitude and frequency.
 */
using System;
using UnityEngine.Events;

namespace Player
{
    [Serializable]
    public class CameraShakeEvent : UnityEvent<CameraShakeEventArgs>
    {
    }

    [Serializable]
    public class CameraShakeEventArgs : EventArgs
    {
        public float Duration;
        public float Amplitude;
        public float Frequency;

        public CameraShakeEventArgs(float duration, float amplitude, float frequency)
        {
            Duration = duration;
            Amplitude = amplitude;
            Frequency = frequency;
        }

        /// <summary>
        /// Copies all three values into a new instance.
        /// </summary>
        public CameraShakeEventArgs(CameraShakeEventArgs args)
        {
            Duration = args.Duration;
            Amplitude = args.Amplitude;
            Frequency = args.Frequency;
        }
    }
}

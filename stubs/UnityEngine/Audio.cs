// Stand-in for UnityEngine's audio (Unity engine): AudioSource, AudioClip and the
// UnityEngine.Audio mixer. No sound is made; a source's playing state and time follow the engine
// clock (Time.unscaledTime) and the clip length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] private bool _playing, _paused;
        [NonSerialized] private float _startClock, _offset;

        /// <summary>Every clip started through PlayOneShot/PlayClipAtPoint, for the host to inspect.</summary>
        public static readonly List<AudioClip> OneShots = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        /// <summary>Set from the scene (scripts don't touch it); a looping source keeps playing.</summary>
        public bool loop { get; set; }

        private float Elapsed => _paused ? _offset : _offset + (Time.unscaledTime - _startClock) * pitch;

        /// <summary>Playing until the clip's end (never ends when looping); a source without a clip does not play.</summary>
        public bool isPlaying => _playing && !_paused && clip != null && (loop || Elapsed < clip.length);

        public float time
        {
            get
            {
                if (!_playing) return _offset;
                float t = Elapsed;
                if (clip != null && clip.length > 0f) t = loop ? t % clip.length : Mathf.Min(t, clip.length);
                return t;
            }
            set { _offset = value; _startClock = Time.unscaledTime; }
        }

        /// <summary>Starts from the beginning; a paused source resumes where it was paused.</summary>
        public void Play()
        {
            if (!(_playing && _paused)) _offset = 0f;
            _playing = true;
            _paused = false;
            _startClock = Time.unscaledTime;
        }
        public void Stop() { _playing = false; _paused = false; _offset = 0f; }
        public void Pause() { if (_playing && !_paused) { _offset = Elapsed; _paused = true; } }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => OneShots.Add(clip);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) => OneShots.Add(clip);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.CurrentSnapshot = this; }
    }

    /// <summary>Keeps exposed parameters by name.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        public AudioMixerSnapshot CurrentSnapshot { get; internal set; }
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}

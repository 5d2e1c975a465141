/*
 * Bus radio that the player can switch on and off, playing music in one of three ways. With
 * justLoop the track just plays. In default mode one track is jumped each frame between a main, a
 * calm and a controller section by time markers. In fade mode a calm and a tense track play
 * together and are crossfaded. Controller manager events, subscribed in Start, ask for the
 * controller music to begin or end, and other code can lower the music for a while or stop and
 * resume it.
 */
using System.Collections;
using Controllers;
using UnityEngine;
using Utils;

namespace Bus.Radio
{
    public class Radio : MonoBehaviour, IInteractable
    {
        [SerializeField] private ControllerManagerSocket controllerManagerSocket;
        [SerializeField] private AudioSource music;
        [SerializeField] private AudioSource calmPart;
        [SerializeField] private AudioSource tensePart;
        [SerializeField] private bool initiallyPlaying;
        private bool _isPlaying;
        [SerializeField] private AudioSource switchSound;
        [SerializeField] private bool justLoop;

        [SerializeField] private bool fadeMode;
        [SerializeField] private float fadeTime;

        [SerializeField] private float mainLoopStartTime;
        [SerializeField] private float mainLoopEndTime;
        [SerializeField] private float calmLoopStartTime;
        [SerializeField] private float calmLoopEndTime;
        [SerializeField] private float controllerLoopStartTime;
        [SerializeField] private float controllerLoopEndTime;

        /// <summary>
        /// Request flags are set by controller events, and Update acts on them only at section
        /// ends, so the music switches on a section boundary.
        /// </summary>
        private bool _prepareControllerLoop;
        private bool _unprepareControllerLoop;
        private bool _controllerLoopPlaying;

        private float _regularVolume;
        private float _quietVolume;

        public bool IsInteractable => true;
        public int InteractCost => 0;
        public bool IsHold => false;
        public float HoldTime => 0;

        void Start()
        {
            _isPlaying = initiallyPlaying;

            // Without a controller manager no events are subscribed, so the controller music is
            // reached only through direct calls to PrepareControllerLoop.
            if (controllerManagerSocket.Instance != null)
            {
                controllerManagerSocket.Instance.OnNextStopBecomeForController += PrepareControllerLoop;
                controllerManagerSocket.Instance.OnControllerRemoved += UnprepareControllerLoop;
                controllerManagerSocket.Instance.OnControllerStartLeavingBus += UnprepareControllerLoop;
                // A controller entering the bus cancels a pending request to leave the controller
                // music.
                controllerManagerSocket.Instance.OnControllerEnteredBus += () => { _unprepareControllerLoop = false; };
            }

            if (!fadeMode)
            {
                _regularVolume = music.volume;
                // Quiet level used by MakeMusicQuietForTime, e.g. a volume of 0.65 becomes 0.2.
                _quietVolume = music.volume / 3.25f;
            }
            else
            {
                // In fade mode the calm part's starting volume is taken as the full level for both
                // parts.
                _regularVolume = calmPart.volume;
                _quietVolume = calmPart.volume / 3.25f;
            }

            StartCoroutine(StartWithDelay());
        }

        private IEnumerator StartWithDelay()
        {
            // Music starts or stops a tenth of a second after Start rather than at once.
            yield return new WaitForSeconds(0.1f);

            if (initiallyPlaying)
            {
                if (!fadeMode)
                {
                    music.Play();
                }
                else
                {
                    calmPart.Play();
                    tensePart.Play();
                }
            }
            else
            {
                if (!fadeMode)
                {
                    music.Stop();
                }
                else
                {
                    calmPart.Stop();
                    tensePart.Stop();
                }
            }
        }

        public void Interact(GameObject interactor)
        {
            switchSound.Play();
            if (_isPlaying)
            {
                if (!fadeMode)
                {
                    music.Pause();
                }
                else
                {
                    calmPart.Pause();
                    tensePart.Pause();
                }
                
                _isPlaying = false;
                return;
            }

            if (!fadeMode)
            {
                music.Play();
            }
            else
            {
                calmPart.Play();
                tensePart.Play();
            }
            
            _isPlaying = true;
        }
        
        private bool _mainLoopPlaying = true;
        
        void Update()
        {
            // Section jumping applies only to the single-track default mode.
            if (justLoop) return;
            if (fadeMode) return;

            if (music.isPlaying)
            {
                if (!_controllerLoopPlaying)
                {
                    // At the end of either the main or the calm section, a pending controller
                    // request jumps to the controller section instead of the usual next section.
                    if ((music.time >= mainLoopEndTime && _mainLoopPlaying) ||
                        music.time >= calmLoopEndTime)
                    {
                        if (_prepareControllerLoop)
                        {
                            music.time = controllerLoopStartTime;
                            _controllerLoopPlaying = true;
                        }
                    }

                    // Without a request, the main section hands over to the calm section and the
                    // calm section back to the main one, giving a main, calm, main cycle.
                    if (music.time >= mainLoopEndTime && _mainLoopPlaying && !_prepareControllerLoop)
                    {
                        _mainLoopPlaying = false;
                        music.time = calmLoopStartTime;
                    }

                    if (music.time >= calmLoopEndTime && !_prepareControllerLoop)
                    {
                        music.time = mainLoopStartTime;
                        _mainLoopPlaying = true;
                    }
                }
                else
                {
                    // The controller section repeats until an unprepare request arrives; playback
                    // then returns to the main section and both request flags clear.
                    if (music.time >= controllerLoopEndTime)
                    {
                        if (_unprepareControllerLoop)
                        {
                            music.time = mainLoopStartTime;
                            _mainLoopPlaying = true;
                            _controllerLoopPlaying = false;
                            _unprepareControllerLoop = false;
                            _prepareControllerLoop = false;
                        }
                        else
                        {
                            music.time = controllerLoopStartTime;
                        }
                    }
                }
            }
        }

        public void PrepareControllerLoop()
        {
            if (!fadeMode)
            {
                _prepareControllerLoop = true;
            }
            else
            {
                StartCoroutine(FadeCalmAndTenseParts(true));
            }
        }

        public void UnprepareControllerLoop()
        {
            // Both the removal and the start-of-leaving events call this, and the flag makes the
            // second call do nothing in default mode; in fade mode the flag is never set, so each
            // call starts another fade.
            if (_unprepareControllerLoop)
            {
                return;
            }

            if (!fadeMode)
            {
                _unprepareControllerLoop = true;
            }
            else
            {
                StartCoroutine(FadeCalmAndTenseParts(false));
            }
        }

        private IEnumerator FadeCalmAndTenseParts(bool calmToTense)
        {
            if (calmToTense)
            {
                // Both fades run together over fadeTime; the coroutine waits only on the second.
                StartCoroutine(StaticUtils.GraduallyChangeAudioVolume(calmPart, 0, fadeTime));
                yield return StartCoroutine(
                    StaticUtils.GraduallyChangeAudioVolume(tensePart, _regularVolume, fadeTime));
            }
            else
            {
                StartCoroutine(StaticUtils.GraduallyChangeAudioVolume(tensePart, 0, fadeTime));
                yield return StartCoroutine(
                    StaticUtils.GraduallyChangeAudioVolume(calmPart, _regularVolume, fadeTime));
            }
        }

        public IEnumerator MakeMusicQuietForTime(float time)
        {
            if (!fadeMode)
            {
                // Fades down over one second, holds for the given time, then starts a 1.5 second
                // fade back without waiting for it.
                yield return StartCoroutine(StaticUtils.GraduallyChangeAudioVolume(music, _quietVolume, 1));
                yield return new WaitForSeconds(time);
                StartCoroutine(StaticUtils.GraduallyChangeAudioVolume(music, _regularVolume, 1.5f));
            }
            else
            {
                // The audible part is the one lowered: calm, unless its volume is zero.
                if (calmPart.volume != 0)
                {
                    yield return StartCoroutine(
                        StaticUtils.GraduallyChangeAudioVolume(calmPart, _quietVolume, 1));
                    yield return new WaitForSeconds(time);
                    StartCoroutine(
                        StaticUtils.GraduallyChangeAudioVolume(calmPart, _regularVolume, 1.5f));
                }
                else
                {
                    yield return StartCoroutine(
                        StaticUtils.GraduallyChangeAudioVolume(tensePart, _quietVolume, 1));
                    yield return new WaitForSeconds(time);
                    StartCoroutine(
                        StaticUtils.GraduallyChangeAudioVolume(tensePart, _regularVolume, 1.5f));
                }
            }
        }

        public void StopMusicTemp() => music.Stop();

        public void PlayMusicTemp()
        {
            // Resumes only if the player left the radio switched on.
            if (_isPlaying)
            {
                music.Play();
            }
        }
    }
}

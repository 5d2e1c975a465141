/*
 * Runs the bus. It holds the bus speed, which comes from balance values, and handles stops: the
 * stop coroutine opens the doors, counts the stop, waits for a timer or for a controller to board,
 * then starts moving and closes the doors. Outside the hub, Update schedules random shakes that
 * hit passengers and briefly slow the bus, and breaks windows at random times. Underwater windows
 * raise a water surface, which swaps the post-processing profile and audio snapshot, times
 * drowning up to game end, and slows passengers. Night levels turn on four light levers and
 * forward their events as one event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Balance;
using Bus.Doors;
using Bus.Night;
using Bus.Windows;
using Controllers;
using GameEnd;
using Menus;
using Passengers;
using Player;
using Stats;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Utils;
using Random = UnityEngine.Random;

namespace Bus
{
    /// <summary>
    /// Managers are reached through the socket fields' Instance property; the balance socket
    /// supplies every speed, interval and water rate used here.
    /// </summary>
    public class BusUnit : MonoBehaviour
    {
        [SerializeField] private BalanceManagerSocket balanceManagerSocket;
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private ControllerManagerSocket controllerManagerSocket;
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private GameEndManagerSocket gameEndManagerSocket;

        /// <summary>
        /// Set from BusSpeed in Start and rewritten by IncreaseSpeed, DecreaseSpeed and ResetSpeed;
        /// in the hub Start returns before setting it, so it stays 0.
        /// </summary>
        private float _speed;
        /// <summary>
        /// Remembers an active IncreaseSpeed so that ResetSpeed(false) after a shake returns to the
        /// boosted speed instead of the base speed.
        /// </summary>
        private bool _isSpeedIncreased;

        /// <summary>
        /// Multiplier in IncreaseSpeed and default divisor in DecreaseSpeed; with BusSpeed 10 and
        /// multiplier 2, boosted speed is 20 and slowed speed is 5.
        /// </summary>
        [SerializeField] private float speedMultiplier;
        
        /// <summary>
        /// When true, Stop and StartMoving neither open nor close the doors.
        /// </summary>
        [SerializeField] private bool manuallyControlDoors;
        /// <summary>
        /// StopAndWaitAtBusStop waits until this is false before calling StartMoving, so setting it
        /// holds the bus at the stop.
        /// </summary>
        private bool _movingForbidden;

        [SerializeField] private BusDoor[] doors;
        [SerializeField] private BreakableWindow[] windows;

        /// <summary>
        /// Seconds to wait at a stop when StopAndWaitAtBusStop is given the default -1.
        /// </summary>
        [SerializeField] private float stopTime;
        private bool _isStopped;

        [SerializeField] private Transform[] entrancesLocations;

        [SerializeField] private bool isNight;

        [SerializeField] private LightLever lever1;
        [SerializeField] private LightLever lever2;
        [SerializeField] private LightLever lever3;
        [SerializeField] private LightLever lever4;
        
        [SerializeField] private BusSounds soundsController;
        /// <summary>
        /// Handler that PlayStopAudios adds to OnStartMoving; StartMoving removes it right after
        /// invoking it, so it fires on one departure only.
        /// </summary>
        private Action _nextStopSoundAction;

        [SerializeField] private CameraShakeEventArgs busShakeCameraEventArgs;
        public CameraShakeEvent OnRandomShake;
        /// <summary>
        /// Absolute Time.time of the next shake; Update pushes it forward while the bus is stopped.
        /// </summary>
        private float _nextShakeTime;

        [SerializeField] private bool enableRandomShakes;
        private float _nextWindowBreakTime;

        [SerializeField] private bool enableBreakableWindows;

        [SerializeField] private bool enableSpaceWindows;
        [SerializeField] private bool enableUnderwaterWindows;

        [SerializeField] private GameObject waterSurface;
        /// <summary>
        /// Local Y of the water captured in Start; it is both the lower clamp bound and the level
        /// at which the surface is hidden.
        /// </summary>
        private float _waterSurfaceInitialY;
        [SerializeField] private float maxWaterSurfaceY;

        [SerializeField] private float minWaterSlowdownModifier;
        [SerializeField] private float passengersWaterModifierUpdateInterval;
        /// <summary>
        /// Time.time after which passengers next receive the water slowdown value.
        /// </summary>
        private float _passengersWaterModifierUpdateTimer;

        [SerializeField] private float underwaterProfileThreshold;
        
        [SerializeField] private float maxUnderwaterTime;
        /// <summary>
        /// Reset to 0 whenever the player surfaces, unlike _timePlayerSpentUnderwater, which only
        /// accumulates.
        /// </summary>
        private float _underwaterTimer;
        private bool _isPlayerUnderwater;
        [SerializeField] private Image drowningImage;
        /// <summary>
        /// Read from the drowning image's Y scale in Start and used as the image's full-size scale.
        /// </summary>
        private float _maxDrowningImageScale;
        [SerializeField] private float minDrowningImageScale;
        [SerializeField] private AudioSource drowningSound;

        private bool _pausedStopCoroutine;
        
        [SerializeField] private bool isHub;
        [SerializeField] private GameObject textSigns;
        [SerializeField] private MeshRenderer[] playerBarriersRenderers;
        [SerializeField] private bool renderPlayerBarriers;

        [SerializeField] private Volume globalVolume;
        [SerializeField] private VolumeProfile underwaterProfile;
        [SerializeField] private VolumeProfile regularProfile;
        
        [SerializeField] private AudioMixerSnapshot underwaterSnapshot;
        [SerializeField] private AudioMixerSnapshot regularSnapshot;

        private bool _playerInBus;
        private float _timePlayerSpentUnderwater;

        /// <summary>
        /// 1 means no slowdown; it is lerped toward minWaterSlowdownModifier as the water rises.
        /// </summary>
        private float _waterSlowdownModifier = 1f;

        public float Speed => _speed;
        
        public bool MovingForbidden { set => _movingForbidden = value; }

        public BusDoor[] Doors => doors;
        public bool AnyDoorOpen => Array.Exists(doors, door => door.IsOpen);
        public bool IsStopped => _isStopped;
        public Transform[] EntrancesLocations => entrancesLocations;
        public event Action OnStop;
        public event Action OnStartMoving;
        
        /// <summary>
        /// True only when all four levers are off.
        /// </summary>
        public bool AllLightsTurnedOff => !lever1.IsTurnedOn && !lever2.IsTurnedOn && !lever3.IsTurnedOn && !lever4.IsTurnedOn;
        public event Action OnAnyLightTurnedOn;

        public bool EnableRandomShakes { set => enableRandomShakes = value; }
        public bool EnableBreakableWindows { set => enableBreakableWindows = value; }
        public bool EnableSpaceWindows { set => enableSpaceWindows = value; }
        public bool EnableUnderwaterWindows { set => enableUnderwaterWindows = value; }

        /// <summary>
        /// False when no water surface is assigned.
        /// </summary>
        public bool WaterSurfaceActive => waterSurface != null && waterSurface.activeSelf;
        public float WaterSlowdownModifier => _waterSlowdownModifier;

        public bool PlayerInBus { get => _playerInBus; set => _playerInBus = value; }

        private void Start()
        {
            if (isNight)
            {
                ActivateLightLevers(1);
                ActivateLightLevers(2);
                ActivateLightLevers(3);
                ActivateLightLevers(4);

                // Each lever's turn-on event is forwarded through OnAnyLightTurnedOn so listeners
                // subscribe once instead of four times.
                lever1.OnTurnedOn += () => OnAnyLightTurnedOn?.Invoke();
                lever2.OnTurnedOn += () => OnAnyLightTurnedOn?.Invoke();
                lever3.OnTurnedOn += () => OnAnyLightTurnedOn?.Invoke();
                lever4.OnTurnedOn += () => OnAnyLightTurnedOn?.Invoke();
            }
            else
            {
                // Regular day levels hide the night attributes, while the hub only disables their
                // colliders.
                if (!isHub)
                {
                    passengersManagerSocket.Instance.HideNightBusAttributes();
                }
                else
                {
                    passengersManagerSocket.Instance.TurnOffNightBusAttributesColliders();
                }
            }

            if (renderPlayerBarriers && playerBarriersRenderers != null && playerBarriersRenderers.Length > 0)
            {
                foreach (MeshRenderer playerBarriersRenderer in playerBarriersRenderers)
                {
                    playerBarriersRenderer.enabled = true;
                }
            }
            else
            {
                foreach (MeshRenderer playerBarriersRenderer in playerBarriersRenderers)
                {
                    if (playerBarriersRenderer != null)
                    {
                        playerBarriersRenderer.enabled = false;
                    }
                }
            }

            // The hub never sets speed or shake and window timers, and Update also returns early
            // there.
            if (isHub)
            {
                return;
            }
            
            // First shake deadline; with a 20–40 s interval at Time.time 5, it lands between 25
            // and 45.
            _nextShakeTime = Time.time + Random.Range(balanceManagerSocket.Instance.BusRandomShakeMinInterval, balanceManagerSocket.Instance.BusRandomShakeMaxInterval);
            _nextWindowBreakTime = Time.time + Random.Range(balanceManagerSocket.Instance.BusWindowBreakMinInterval, balanceManagerSocket.Instance.BusWindowBreakMaxInterval);

            _speed = balanceManagerSocket.Instance.BusSpeed;

            if (waterSurface != null)
            {
                _waterSurfaceInitialY = waterSurface.transform.localPosition.y;

                // Read inside the water check, so only levels with a water surface need a drowning
                // image.
                _maxDrowningImageScale = drowningImage.transform.localScale.y;
            }
        }
        
        /// <summary>
        /// Lowers the water by force units per second, clamped to the same range ManageWaterSurface
        /// uses; force 0.5 at 60 fps lowers it about 0.0083 per frame against the rise from broken
        /// windows.
        /// </summary>
        public void PumpWater(float force)
        {
            float newPosY = waterSurface.transform.localPosition.y - force * Time.deltaTime;

            waterSurface.transform.localPosition = new Vector3(waterSurface.transform.localPosition.x, 
                Mathf.Clamp(newPosY, _waterSurfaceInitialY, maxWaterSurfaceY), 
                waterSurface.transform.localPosition.z);
        }

        /// <summary>
        /// Passing -1 for time selects stopTime. Without a controller, it stops, waits until no
        /// controller is aboard, counts the stop, then counts down; with one, it waits for that
        /// controller to board. Either way it waits until moving is allowed, starts moving, and
        /// finally unsubscribes actionsToRemove from both events.
        /// </summary>
        public IEnumerator StopAndWaitAtBusStop(float time = -1, bool addController = false,
            params Action[] actionsToRemove)
        {
            float timeToWait = time == -1 ? stopTime : time;
            
            Stop();
        
            if (!addController)
            {
                yield return new WaitUntil(() => controllerManagerSocket.Instance.ControllerInBus == null);
            }
        
            // Stats are optional; the stop count is incremented only when a stats manager exists.
            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.StopsVisited++;
            }
        
            if (addController)
            {
                yield return new WaitUntil(() => controllerManagerSocket.Instance.ControllerInBus.IsInBus);
            }
            else
            {
                // Counts down in whole seconds while the value is at least 0, so stopTime 3 waits
                // four seconds (3, 2, 1, 0, then -1 exits).
                while (timeToWait >= 0)
                {
                    // Holds the countdown frame by frame while paused.
                    while (_pausedStopCoroutine)
                    {
                        yield return null;
                    }
                    
                    yield return new WaitForSeconds(1);
                    
                    // A second during which a pause began is not subtracted, so paused time never
                    // shortens the stop.
                    if (!_pausedStopCoroutine)
                    {
                        timeToWait -= 1;
                    }
                }
            }
        
            yield return new WaitUntil(() => !_movingForbidden);
        
            StartMoving();
        
            // Callers pass handlers they subscribed for this stop only; removing them here keeps
            // them from firing at later stops.
            foreach (Action action in actionsToRemove)
            {
                OnStop -= action;
                OnStartMoving -= action;
            }
        }

        /// <summary>
        /// byController also hides the text signs.
        /// </summary>
        public void OpenDoors(bool byController = false)
        {
            foreach (BusDoor busDoor in doors)
            {
                busDoor.Open();
            }
            
            if (byController)
            {
                textSigns.SetActive(false);
            }
        }

        public void CloseDoors(bool throughRestrictions = false, bool byController = false)
        {
            foreach (BusDoor busDoor in doors)
            {
                busDoor.Close(throughRestrictions);
            }
            
            // Signs reappear one second after a controller closes the doors.
            if (byController)
            {
                StartCoroutine(SetActiveTextSignsWithDelay(1f));
            }
        }

        private IEnumerator SetActiveTextSignsWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            textSigns.SetActive(true);
        }

        /// <summary>
        /// Sets CantBeOpened on every door; UnblockAllDoors clears it.
        /// </summary>
        public void BlockAllDoors()
        {
            foreach (BusDoor busDoor in doors)
            {
                busDoor.CantBeOpened = true;
            }
        }
        
        public void UnblockAllDoors()
        {
            foreach (BusDoor busDoor in doors)
            {
                busDoor.CantBeOpened = false;
            }
        }

        /// <summary>
        /// After the delay it only starts the end-of-ride sound; stopping the bus is left to Stop.
        /// </summary>
        public IEnumerator PrepareToStop(float delay)
        {
            yield return new WaitForSeconds(delay);
            StartCoroutine(soundsController.EndRide());
        }

        /// <summary>
        /// byController only marks the bus stopped, without touching doors or raising OnStop.
        /// </summary>
        public void Stop(bool byController = false)
        {
            _isStopped = true;
            
            if (byController)
            {
                return;
            }

            // With automatic doors, opening them and marking them AtBusStop happen together;
            // StartMoving clears the flag.
            if (!manuallyControlDoors)
            {
                OpenDoors();
                
                foreach (BusDoor busDoor in doors)
                {
                    busDoor.AtBusStop = true;
                }
            }
            
            OnStop!();
        }

        /// <summary>
        /// Marks the bus stopped without opening doors or raising OnStop.
        /// </summary>
        public void InitialStop()
        {
            _isStopped = true;
        }

        /// <summary>
        /// AtBusStop is cleared on every door even when doors are manual, then the doors close, the
        /// ride sound starts, and departure listeners run.
        /// </summary>
        public void StartMoving()
        {
            foreach (BusDoor busDoor in doors)
            {
                busDoor.AtBusStop = false;
            }

            _isStopped = false;
            
            if (!manuallyControlDoors)
            {
                CloseDoors();
            }
            
            StartCoroutine(soundsController.StartRide());
            
            OnStartMoving!();
            OnStartMoving -= _nextStopSoundAction;
            _nextStopSoundAction = null;
        }

        /// <summary>
        /// Accepts 1 to 4; any other index throws ArgumentOutOfRangeException.
        /// </summary>
        private void ActivateLightLevers(int index)
        {
            LightLever lever = index switch
            {
                1 => lever1,
                2 => lever2,
                3 => lever3,
                4 => lever4,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            lever.TurnOn();
        }
        
        public void DeactivateLightLevers(int index)
        {
            LightLever lever = index switch
            {
                1 => lever1,
                2 => lever2,
                3 => lever3,
                4 => lever4,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            lever.TurnOff();
        }

        public void SetStopsAudios(AudioClip[] audios)
        {
            soundsController.SetStopsAudios(audios);
        }
        
        /// <summary>
        /// Plays the current stop's audio now and queues the next stop's sound, with a 0.5 s delay,
        /// for the next departure only.
        /// </summary>
        public void PlayStopAudios(int nextStopIndex, int currentStopIndex)
        {
            soundsController.PlayStopAudio(currentStopIndex);
            _nextStopSoundAction = () =>
            {
                StartCoroutine(soundsController.PlayNextStopSound(nextStopIndex, 0.5f));
            };
            OnStartMoving += _nextStopSoundAction;
        }
        
        public void IncreaseSpeed()
        {
            _speed = balanceManagerSocket.Instance.BusSpeed * speedMultiplier;
            _isSpeedIncreased = true;
        }

        /// <summary>
        /// -1 selects speedMultiplier; BusSpeed 10 with factor 4 gives 2.5. The boost flag is left
        /// unchanged so ResetSpeed(false) can restore the boost.
        /// </summary>
        public void DecreaseSpeed(float speedDecreaseFactor = -1)
        {
            if (speedDecreaseFactor == -1)
            {
                speedDecreaseFactor = speedMultiplier;
            }

            _speed = balanceManagerSocket.Instance.BusSpeed / speedDecreaseFactor;
        }

        /// <summary>
        /// true returns to base speed and clears the boost; false restores the boosted speed if a
        /// boost was active, otherwise the base speed.
        /// </summary>
        public void ResetSpeed(bool toRegular = true)
        {
            if (toRegular)
            {
                _speed = balanceManagerSocket.Instance.BusSpeed;
                _isSpeedIncreased = false;
            }
            else
            {
                if (_isSpeedIncreased)
                {
                    _speed = balanceManagerSocket.Instance.BusSpeed * speedMultiplier;
                }
                else
                {
                    _speed = balanceManagerSocket.Instance.BusSpeed;
                    _isSpeedIncreased = false;
                }
            }
        }
        
        /// <summary>
        /// Read by the countdown in StopAndWaitAtBusStop; ResumeStopCoroutine lets it continue.
        /// </summary>
        public void PauseStopCoroutine()
        {
            _pausedStopCoroutine = true;
        }
        
        public void ResumeStopCoroutine()
        {
            _pausedStopCoroutine = false;
        }

        /// <summary>
        /// In the hub, the achievement is requested every frame while the player is outside and all
        /// doors are closed.
        /// </summary>
        private void Update()
        {
            if (isHub)
            {
                if (!_playerInBus && !AnyDoorOpen)
                {
                    SteamManager.Instance.UnlockAchievement("ACH_LOCKED_OUT_OF_TROLLEYBUS_HUB");
                }

                return;
            }
            
            if (enableRandomShakes)
            {
                // Time spent stopped is added to the deadline, so it does not count toward the
                // next shake.
                if (_isStopped)
                {
                    _nextShakeTime += Time.deltaTime;
                    return;
                }
            
                // A shake fires the camera event and sound, reschedules itself, knocks out a share
                // of the passengers, and slows the bus for the shake's duration.
                if (Time.time > _nextShakeTime)
                {
                    OnRandomShake.Invoke(busShakeCameraEventArgs);
                    soundsController.PlayShakeSound();
                    _nextShakeTime = Time.time + Random.Range(balanceManagerSocket.Instance.BusRandomShakeMinInterval, balanceManagerSocket.Instance.BusRandomShakeMaxInterval);
                    passengersManagerSocket.Instance.HitPartOfPassengers(
                        balanceManagerSocket.Instance.BusRandomShakePassengersPercentageHit, 
                        balanceManagerSocket.Instance.BusRandomShakePassengersKnockoutTime);
                    StartCoroutine(DecreaseAndResetSpeedAfterTime(busShakeCameraEventArgs.Duration));
                }
            }

            if (enableBreakableWindows)
            {
                if (Time.time > _nextWindowBreakTime)
                {
                    // Only unbroken windows are candidates; once all are broken, the break timer
                    // is not rescheduled and is rechecked every frame.
                    List<BreakableWindow> unbrokenWindows = windows.ToList().Where(window  => !window.IsBroken).ToList();

                    if (unbrokenWindows.Count > 0)
                    {
                        int randomWindowIndex = Random.Range(0, unbrokenWindows.Count);

                        // With both kinds enabled it is a coin flip; with one kind enabled, that
                        // kind is used; with neither, the window keeps its current IsUnderwater
                        // value.
                        if (enableSpaceWindows && enableUnderwaterWindows)
                        {
                            unbrokenWindows[randomWindowIndex].IsUnderwater = Random.value > 0.5f;
                        }
                        else if (enableSpaceWindows)
                        {
                            unbrokenWindows[randomWindowIndex].IsUnderwater = false;
                        }
                        else if (enableUnderwaterWindows)
                        {
                            unbrokenWindows[randomWindowIndex].IsUnderwater = true;
                        }

                        unbrokenWindows[randomWindowIndex].BreakWindow();

                        _nextWindowBreakTime = Time.time + Random.Range(balanceManagerSocket.Instance.BusWindowBreakMinInterval, balanceManagerSocket.Instance.BusWindowBreakMaxInterval);
                    }
                }
                
                // Counts broken windows that are not underwater every frame and requests the
                // achievement at 7 or more.
                if (windows.ToList().Where(w => w.IsBroken && !w.IsUnderwater).ToList().Count >= 7)
                {
                    SteamManager.Instance.UnlockAchievement("ACH_SPACE_7_BROKEN_WINDOWS");
                }

                // Water is only managed while breakable windows are enabled.
                ManageWaterSurface();
            }
        }

        /// <summary>
        /// Water rises by WaterSpeedPerWindow per underwater broken window (0.1 and 3 windows give
        /// 0.3 units/s), otherwise drains at WaterGoAwaySpeed, and is clamped between the initial
        /// and maximum Y. The level then drives the underwater effects, the drowning timer, the
        /// surface visibility, and the passenger slowdown.
        /// </summary>
        private void ManageWaterSurface()
        {
            if (waterSurface == null)
            {
                return;
            }

            int brokenWindowCount = windows.Count(window => window.IsBroken && window.IsUnderwater);
            
            float newPosY = _waterSurfaceInitialY;

            if (brokenWindowCount > 0)
            {
                float waterSpeed = balanceManagerSocket.Instance.WaterSpeedPerWindow * brokenWindowCount;

                newPosY = waterSurface.transform.localPosition.y + waterSpeed * Time.deltaTime;
            }
            else
            {
                newPosY = waterSurface.transform.localPosition.y - balanceManagerSocket.Instance.WaterGoAwaySpeed * Time.deltaTime;
            }

            waterSurface.transform.localPosition = new Vector3(waterSurface.transform.localPosition.x, 
                Mathf.Clamp(newPosY, _waterSurfaceInitialY, maxWaterSurfaceY), 
                waterSurface.transform.localPosition.z);

            // The profile and snapshot are swapped only when they change, so the snapshot is not
            // reapplied every frame.
            if (waterSurface.transform.localPosition.y >= underwaterProfileThreshold)
            {
                if (globalVolume.profile != underwaterProfile)
                {
                    globalVolume.profile = underwaterProfile;
                    PauseMenu.ChangeAudioSnapshot(underwaterSnapshot);
                    _isPlayerUnderwater = true;
                    drowningImage.enabled = true;
                }
            }
            else
            {
                if (globalVolume.profile != regularProfile)
                {
                    globalVolume.profile = regularProfile;
                    PauseMenu.ChangeAudioSnapshot(regularSnapshot);
                    _isPlayerUnderwater = false;
                }
            }

            if (_isPlayerUnderwater)
            {
                _underwaterTimer += Time.deltaTime;
                _timePlayerSpentUnderwater += Time.deltaTime;

                if (drowningImage)
                {
                    // The image shrinks as the timer grows; with maxUnderwaterTime 20, the scale
                    // is halfway between max and min at 10 s.
                    float scale = Mathf.Lerp(_maxDrowningImageScale, minDrowningImageScale, _underwaterTimer / maxUnderwaterTime);
                    drowningImage.transform.localScale = new Vector3(scale, scale, scale);
                }

                // The drowning sound starts after 70% of the limit, which is 14 s of a 20 s limit,
                // unless the game has already ended.
                if (_underwaterTimer > maxUnderwaterTime * 0.7f && !drowningSound.isPlaying && !GameEndManager.IsGameEnd)
                {
                    drowningSound.Play();
                }
                
                if (_underwaterTimer >= maxUnderwaterTime)
                {
                    gameEndManagerSocket.Instance.EndGame(false, false);
                    SteamManager.Instance.UnlockAchievement("ACH_DROWN");
                }

                // 300 s is cumulative across dives because this total is never reset.
                if (_timePlayerSpentUnderwater >= 300f)
                {
                    SteamManager.Instance.UnlockAchievement("ACH_SPEND_5_MINUTES_UNDERWATER");
                }
            }
            else
            {
                _underwaterTimer = 0;

                if (drowningImage)
                {
                    drowningImage.transform.localScale = new Vector3(_maxDrowningImageScale, _maxDrowningImageScale, _maxDrowningImageScale);
                    drowningImage.enabled = false;
                }
                
                if (drowningSound.isPlaying)
                {
                    drowningSound.Stop();
                }
            }

            // The clamp lets the water settle exactly on the initial Y, where the surface is
            // hidden; it is shown again as soon as it rises above that level.
            if (waterSurface.activeSelf && waterSurface.transform.localPosition.y == _waterSurfaceInitialY)
            {
                waterSurface.SetActive(false);
            }
            else if (!waterSurface.activeSelf && waterSurface.transform.localPosition.y > _waterSurfaceInitialY)
            {
                waterSurface.SetActive(true);
            }

            // t runs from 0 at the initial level to 1 at the maximum; with a minimum of 0.4, water
            // halfway up gives a modifier of 0.7.
            float t = Mathf.InverseLerp(_waterSurfaceInitialY, maxWaterSurfaceY, waterSurface.transform.localPosition.y);
            _waterSlowdownModifier = Mathf.Lerp(1f, minWaterSlowdownModifier, t);

            // Passengers are updated at most once per interval, and only while the modifier
            // differs from 1.
            if (_waterSlowdownModifier != 1f && Time.time > _passengersWaterModifierUpdateTimer)
            {
                _passengersWaterModifierUpdateTimer = Time.time + passengersWaterModifierUpdateInterval;
                
                foreach (Passenger passenger in passengersManagerSocket.Instance.PassengersInBus)
                {
                    passenger.ChangeWaterSlowdownModifier(_waterSlowdownModifier);
                }
            }
        }
        
        /// <summary>
        /// Slows by the default factor, then ResetSpeed(false) restores any boost that was active
        /// before the shake.
        /// </summary>
        private IEnumerator DecreaseAndResetSpeedAfterTime(float time)
        {
            DecreaseSpeed();
            yield return new WaitForSeconds(time);
            ResetSpeed(false);
        }
    }
}

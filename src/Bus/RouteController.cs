/*
 * Moves the bus along a spline track and runs the stop-to-stop game loop around it. Each
 * LateUpdate advances a normalised track position by the bus speed. Reaching a stop fires
 * `busController.OnStop` → `IncrementStop` → `OnIncrementStop`, and `Start` subscribes the
 * per-stop work to that event in a fixed order: thresholds, penalties, sudden rules, endless
 * counters and achievement stats. Between stops, `Update` compares average passenger discontent
 * with two moving thresholds to book a controller or a shopkeeper at the next stop. A third
 * threshold from the balance manager triggers the dinosaur attack, and leaving the last stop after
 * a full loop ends the game. The stop indices and the `_nextStop*` flags are shared by all of
 * these paths.
 */
using Balance;
using Routes.Assessment;
using Bus.Stops;
using Controllers;
using Endless;
using GameEnd;
using System;
using System.Collections;
using Handing.Dialogue;
using Handing.Shop;
using Money;
using Passengers;
using Player;
using Shopkeepers;
using SuddenRules;
using UnityEngine;
using UnityEngine.Splines;
using Tickets;

namespace Bus
{
    /// <summary>
    /// Non-endless routes use the inspector `busStops` array and `route` data. Endless mode looks
    /// stops up by `Index` through the endless manager instead.
    /// </summary>
    public class RouteController : MonoBehaviour
    {
        [SerializeField] BusUnit busController;
        [SerializeField] PassengersManagerSocket passengersManagerSocket;
        [SerializeField] ControllerManagerSocket controllerManagerSocket;
        [SerializeField] ShopkeeperManagerSocket shopkeeperManagerSocket;
        [SerializeField] BalanceManagerSocket balanceManagerSocket;
        [SerializeField] GameEndManagerSocket gameEndManagerSocket;
        [SerializeField] SuddenRulesManagerSocket suddenRulesManagerSocket;
        [SerializeField] MoneyManagerSocket moneyManagerSocket;
        [SerializeField] AssessmentManagerSocket assessmentManagerSocket;
        [SerializeField] EndlessManagerSocket endlessManagerSocket;
        [SerializeField] SplineContainer track;
        [SerializeField] BusStop[] busStops;
        [SerializeField] Routes.Route route;
        [SerializeField] bool isTutorial;
        [SerializeField] bool isEndless;
        [SerializeField] Routes.Routebar routebar;
        [SerializeField] Routes.Routebar shortRoutebar;
        /// <summary>
        /// Start at 0 with `_currentStopIndex` at -1. Code that must wait for the first real stop
        /// checks for -1.
        /// </summary>
        int _nextStopIndex;
        int _currentStopIndex;
        [SerializeField] Transform bottomPoint;
        /// <summary>
        /// Offset from the bottom point to the bus origin, in world space when `Start` measures it.
        /// It is later applied through `TransformVector`, so it follows the bus rotation.
        /// </summary>
        Vector3 _floorOffset;
        [SerializeField] float sideOffset;
        Vector3 _totalOffset;
        [SerializeField] float initialDistancePercentage;
        /// <summary>
        /// Position along the spline as a fraction of its length: 0 at the start, wrapped back to 0
        /// once it reaches 1.
        /// </summary>
        float _distancePercentage;
        /// <summary>
        /// Track fraction covered since the last stop in endless mode. `ManageEndlessIncrementStop`
        /// resets it and it drives `shortRoutebar` progress.
        /// </summary>
        float _endlessDistanceCounter;
        /// <summary>
        /// Set once the track position has wrapped past 1. From then on, reaching
        /// `routebar.RouteOffset` ends a non-endless route.
        /// </summary>
        bool _madeLoop;
        bool _startRoutebarProgress;
        float _splineLength;
        /// <summary>
        /// Share of the way from one stop to the next that must be covered before `Update` may book
        /// an NPC.
        /// </summary>
        [SerializeField] float startConsideringNPCFraction;
        float _startConsideringNPCPercentage;

        /// <summary>
        /// Keeps `SetNotifyIcon` to one start per stop. It is reset by an `OnIncrementStop` handler
        /// on story routes and by `ManageEndlessIncrementStop` in endless mode.
        /// </summary>
        bool _notifyIconSet;
        /// <summary>
        /// `_nextStopController` and `_nextStopShopkeeper` say what was booked for the stop being
        /// approached. `UpdateNPCThresholds` reads them on arrival and then clears them.
        /// `_prevStopShopkeeper` blocks a shopkeeper at two stops in a row.
        /// </summary>
        bool _nextStopController;
        bool _nextStopShopkeeper;
        bool _prevStopShopkeeper;

        /// <summary>
        /// Number of opening stops with no NPC decisions. Thresholds are first shown when
        /// `_currentStopIndex` equals this value.
        /// </summary>
        [SerializeField] int stopsWithoutNPCs;

        /// <summary>
        /// A controller is booked when average discontent rises above
        /// `_controllerDiscontentThreshold`. A shopkeeper is booked when it falls below
        /// `_shopkeeperDiscontentThreshold`. Both move within their lower/upper bounds after each
        /// stop.
        /// </summary>
        [SerializeField] float controllerInitialDiscontentThreshold;
        [SerializeField] float controllerLowerDiscontentThreshold;
        [SerializeField] float controllerUpperDiscontentThreshold;
        [SerializeField] float controllerDiscontentThresholdDecrement;
        float _controllerDiscontentThreshold;

        [SerializeField] float shopkeeperInitialDiscontentThreshold;
        [SerializeField] float shopkeeperLowerDiscontentThreshold;
        [SerializeField] float shopkeeperUpperDiscontentThreshold;
        [SerializeField] float shopkeeperDiscontentThresholdIncrement;
        float _shopkeeperDiscontentThreshold;

        [SerializeField] bool hasDinosaur = false;
        [SerializeField] GameObject dinosaur;
        [SerializeField] Animator dinosaurAnimator = default;
        /// <summary>
        /// Local z positions for the dinosaur. Low discontent maps to the farthest position and the
        /// dinosaur threshold maps to the nearest.
        /// </summary>
        [SerializeField] float nearestDinosaurPosition;
        [SerializeField] float farthestDinosaurPosition;
        [SerializeField] float dinosaurMoveAnimationDuration;
        private bool _dinosaurAnimationPlaying = false;
        private bool _dinosaurAppearAnimationPlaying = false;
        Coroutine _dinosaurMoveAnimationCoroutine;
        [SerializeField] float dinosaurRoar1Delay = 0.0f;
        [SerializeField] float dinosaurStartRunningDelay = 0.0f;
        [SerializeField] float dinosaurEndGameDelay = 0.0f;
        [SerializeField]
        AudioSource dinosaurRoar1Sound;
        [SerializeField]
        AudioSource dinosaurGroundShakeSound;
        [SerializeField]
        AudioSource dinosaurRoar2Sound;
        [SerializeField]
        AudioSource dinosaurStompSound;
        [SerializeField]
        AudioSource dinosaurDestructionSound;

        [SerializeField] CameraShakeEventArgs dinosaurShakeCameraEventArgs1;
        [SerializeField] CameraShakeEventArgs dinosaurShakeCameraEventArgs2;
        public CameraShakeEvent OnDinosaurShakeCamera;

        bool _claimingNightWithoutLight;

        public BusStop[] BusStops { get => busStops; }
        public int CurrentStopIndex => _currentStopIndex;

        /// <summary>
        /// Arguments are the next stop index, that stop's name (null in endless mode or without a
        /// route) and the current stop index. Handlers run in subscription order.
        /// </summary>
        public event Action<int, string, int> OnIncrementStop;
        public event Action OnNextStopBecomeForController;
        /// <summary>
        /// Turning the dinosaur on through this setter also plays its appear sequence straight
        /// away.
        /// </summary>
        public bool HasDinosaur { set { hasDinosaur = value; StartCoroutine(PlayDinosaurAppearAnimation()); } }

        void Awake()
        {
            // Awake runs before Start, so the routebar has its route before any Start logic
            // touches it.
            routebar.Route = route;
        }

        void Start()
        {
            _distancePercentage = initialDistancePercentage;
            _controllerDiscontentThreshold = controllerInitialDiscontentThreshold;
            _shopkeeperDiscontentThreshold = shopkeeperInitialDiscontentThreshold;

            _floorOffset = transform.position - bottomPoint.position;
            _splineLength = track.CalculateLength();
            _totalOffset = _floorOffset + new Vector3(sideOffset, 0, 0);

            // Before the first stop, current is -1 and next is 0. `IncrementStop` moves them to 0
            // and 1.
            _currentStopIndex = -1;
            _nextStopIndex = 0;

            busController.OnStop += IncrementStop;
            busController.OnAnyLightTurnedOn += () =>
                {
                    // Any light switched on after the first stop cancels the night-without-light
                    // achievement claim set by the handler further down.
                    if(_currentStopIndex != -1)
                    {
                        _claimingNightWithoutLight = false;
                    }
                };

            // These are subscribed after `IncrementStop`, so stop handlers run before the run
            // animation is turned off.
            busController.OnStop += () => dinosaurAnimator.SetBool("IsRunning", false);
            busController.OnStartMoving += () => dinosaurAnimator.SetBool("IsRunning", true);

            if(isEndless)
            {
                routebar.IsDisabled = true;
                routebar.gameObject.SetActive(false);

                shortRoutebar.IsDisabled = false;
                shortRoutebar.gameObject.SetActive(true);
            }
            else
            {
                routebar.IsDisabled = false;
                routebar.gameObject.SetActive(true);

                shortRoutebar.IsDisabled = true;
                shortRoutebar.gameObject.SetActive(false);
            }

            if (route != null && !isTutorial && !isEndless)
            {
                busController.SetStopsAudios(route.BusStopsAudios);

                // Stop audio and the notify-icon reset are subscribed before the initial
                // `OnIncrementStop` call below, so they also run for that call. They exist only on
                // story routes (not tutorial, not endless).
                OnIncrementStop += (nextStopIndex, _, currentStopIndex) =>
                {
                    busController.PlayStopAudios(nextStopIndex, currentStopIndex);
                };
                OnIncrementStop += (_, _, _) => _notifyIconSet = false;

                for (int i = 0; i < busStops.Length; i++)
                {
                    busStops[i].SetName(route.BusStopsNames[i]);
                }
            }
            else
            {
                for (int i = 0; i < busStops.Length; i++)
                {
                    busStops[i].HideNameSign();
                }
            }

            // Clears the routebar alert when a controller or shopkeeper leaves, for both bar
            // variants.
            controllerManagerSocket.Instance.OnControllerRemoved += routebar.StopAlertAnimation;
            shopkeeperManagerSocket.Instance.OnShopkeeperRemoved += routebar.StopAlertAnimation;
            controllerManagerSocket.Instance.OnControllerRemoved += shortRoutebar.StopAlertAnimation;
            shopkeeperManagerSocket.Instance.OnShopkeeperRemoved += shortRoutebar.StopAlertAnimation;

            // Waits until the stop index equals `stopsWithoutNPCs`, then pushes the starting
            // thresholds once.
            StartCoroutine(SetThresholds());

            // Announces stop 0 as next, with current index -1. The route-dependent handlers below
            // are not subscribed yet, so none of them run for this call.
            OnIncrementStop?.Invoke(_nextStopIndex, route?.BusStopsNames[_nextStopIndex], _currentStopIndex);

            if (route != null)
            {
                OnIncrementStop += (_, _, _) =>
                {
                    // The claim starts only if the first stop is reached at night with every light
                    // off. A light switched on later clears it.
                    if (assessmentManagerSocket.Instance.IsNight && _currentStopIndex == 0 && busController.AllLightsTurnedOff)
                    {
                        _claimingNightWithoutLight = true;
                    }
                };

                OnIncrementStop += (_, _, _) =>
                {
                    if (isEndless)
                    {
                        endlessManagerSocket.Instance.SetStopsSurvived(_currentStopIndex + 1);
                    }
                };

                OnIncrementStop += (_, _, _) =>
                {
                    if (isEndless)
                    {
                        // Endless mode only: resets the per-stop distance and updates
                        // `shortRoutebar` once the bus moves again.
                        StartCoroutine(ManageEndlessIncrementStop());
                    }
                };

                OnIncrementStop += (_, _, _) =>
                {
                    balanceManagerSocket.Instance.IncreaseAllChances();
                };

                OnIncrementStop += (_, _, _) =>
                {
                    if (isEndless && _currentStopIndex > stopsWithoutNPCs)
                    {
                        balanceManagerSocket.Instance.IncreaseEndlessStuff();
                    }
                };

                OnIncrementStop += (_, _, currentStopIndex) =>
                {
                    // Fires every `SuddenRulesFrequency` stops; with a frequency of 3 that is
                    // stops 3, 6, 9… It is skipped at the final index of a story route and when a
                    // controller is already aboard.
                    if (currentStopIndex > 0 && currentStopIndex % route.SuddenRulesFrequency == 0)
                    {
                        if (isEndless || currentStopIndex < busStops.Length - 1)
                        {
                            if (controllerManagerSocket.Instance.ControllerInBus == null)
                            {
                                StartCoroutine(ApplySuddenRuleWhenBusMoves());
                            }
                        }
                    }
                };

                // `UpdateNPCThresholds` must run before `CalculateStartConsideringNPCPercentage`,
                // and this subscription order ensures that. It also clears the booking flags that
                // `Update` checks.
                OnIncrementStop += (_, _, _) =>
                {
                    UpdateNPCThresholds();
                };

                OnIncrementStop += (_, _, _) =>
                {
                    CalculateStartConsideringNPCPercentage();
                };

                OnIncrementStop += (_, _, _) =>
                {
                    busController.ResetSpeed(true);
                };

                OnIncrementStop += (_, _, _) =>
                {
                    moneyManagerSocket.Instance.DeductRuleViolatorsPenalty();
                };

                OnIncrementStop += (_, _, _) =>
                {
                    assessmentManagerSocket.Instance.DeductRuleViolatorsPenalty();
                };

                OnIncrementStop += (_, _, currentStopIndex) =>
                {
                    if (currentStopIndex > 0)
                    {
                        StartCoroutine(assessmentManagerSocket.Instance.ShowPeriodicAssessmentBarAfterTime(0.1f));
                    }
                };

                OnIncrementStop += (_, _, _) =>
                {
                    SteamManager.Instance.IncreaseStat("STOPS_VISITED", 1);
                };
            }

            // Move the bus to start
            Vector3 position = track.EvaluatePosition(_distancePercentage);
            // Places the bus on the spline at the start fraction, shifted by the floor and side
            // offsets rotated into the bus frame.
            transform.position = position + transform.TransformVector(_totalOffset);

            // Faces the bus along the track by sampling a point 0.001 further along the spline.
            Vector3 direction = (Vector3)track.EvaluatePosition(_distancePercentage + 0.001f) - position;
            transform.rotation = Quaternion.LookRotation(direction, transform.up);
        }

        IEnumerator ApplySuddenRuleWhenBusMoves()
        {
            // A rule is only prepared once the bus has left the stop.
            yield return new WaitUntil(() => !busController.IsStopped);
            suddenRulesManagerSocket.Instance.PrepareApplyRandomRule();
        }

        IEnumerator SetThresholds()
        {
            // Polls every frame. Indices move in steps of one, so this fires on the first arrival
            // at that stop.
            yield return new WaitUntil(() => _currentStopIndex == stopsWithoutNPCs);

            passengersManagerSocket.Instance.SetThresholdsOnDiscontentBar(
                _controllerDiscontentThreshold,
                _shopkeeperDiscontentThreshold,
                balanceManagerSocket.Instance.DinosaurDiscontentThreshold);
        }

        /// <summary>
        /// Moves the dinosaur closer as discontent rises. It is ignored while the dinosaur is off
        /// or hidden, while either dinosaur sequence runs, and while the bus is stopped.
        /// </summary>
        public void TrySetDinosaurPosition(float averageDiscontent)
        {
            // Ignore if dino is not active
            if (!hasDinosaur) return;
            if (_dinosaurAnimationPlaying) return;
            if (_dinosaurAppearAnimationPlaying) return;
            if (!gameObject.activeInHierarchy) return;
            if (!dinosaur.activeSelf) return;

            if (busController.IsStopped && !_dinosaurAnimationPlaying)
                return;

            // Stop last move animation if running
            if (_dinosaurMoveAnimationCoroutine != null)
                StopCoroutine(_dinosaurMoveAnimationCoroutine);

            // Calculate new position
            float percent = Mathf.InverseLerp(
                0.0f,
                balanceManagerSocket.Instance.DinosaurDiscontentThreshold,
                averageDiscontent);

            _dinosaurMoveAnimationCoroutine = StartCoroutine(SetDinosaurPositionSmoothly(
                Mathf.Lerp(farthestDinosaurPosition,
                nearestDinosaurPosition,
                percent)));
        }

        /// <summary>
        /// Glides the local z from its current value to the target over
        /// `dinosaurMoveAnimationDuration`, keeping x and y.
        /// </summary>
        IEnumerator SetDinosaurPositionSmoothly(float targetPosition)
        {
            // Start position
            float startPosition = dinosaur.transform.localPosition.z;

            // Animate position
            float startTime = Time.time;
            // With duration 1 and 0.5s elapsed, t = 0.5, so the dinosaur is halfway. A zero
            // duration skips the loop and the final assignment snaps it.
            while (Time.time < startTime + dinosaurMoveAnimationDuration)
            {
                float t = (Time.time - startTime) / dinosaurMoveAnimationDuration;
                dinosaur.transform.localPosition = new Vector3(
                    dinosaur.transform.localPosition.x,
                    dinosaur.transform.localPosition.y,
                    Mathf.Lerp(startPosition, targetPosition, t));
                yield return null;
            }

            // Set position just to be sure
            dinosaur.transform.localPosition = new Vector3(
                dinosaur.transform.localPosition.x,
                dinosaur.transform.localPosition.y,
                targetPosition);
        }

        IEnumerator ManageEndlessIncrementStop()
        {
            // Reset at the stop so the short routebar counts distance from this stop onward.
            _endlessDistanceCounter = 0.0f;

            yield return new WaitUntil(() => !busController.IsStopped);

            // Passes both indices shifted by one to the short routebar.
            shortRoutebar.SetStopsIndeces(_currentStopIndex + 1, _nextStopIndex + 1);
            // A next index that is a multiple of `BusStopsPerSide` (0, 4, 8… with 4 per side) uses
            // the corner chunk length; every other index uses the straight one.
            if (_nextStopIndex % endlessManagerSocket.Instance.BusStopsPerSide == 0)
            {
                shortRoutebar.SetCornerChunkMaxValue();
            }
            else
            {
                shortRoutebar.SetStraightChunkMaxValue();
            }
            shortRoutebar.ResetShortRouteIcon();
            _notifyIconSet = false;
        }

        /// <summary>
        /// LateUpdate runs after all Update calls, so the bus moves with the speed set during this
        /// frame.
        /// </summary>
        void LateUpdate()
        {
            if (busController.IsStopped)
            {
                return;
            }

            // Speed is in track units per second, so dividing by the spline length gives a
            // fraction. Speed 10, dt 0.02 and length 500 add 0.0004.
            _distancePercentage += busController.Speed * Time.deltaTime / _splineLength;
            _endlessDistanceCounter += busController.Speed * Time.deltaTime / _splineLength;

            // Move the bus
            Vector3 position = track.EvaluatePosition(_distancePercentage);
            transform.position = position + transform.TransformVector(_totalOffset);

            if (!isEndless)
            {
                // The route bar starts tracking only once the bus passes the route's own offset on
                // the spline.
                if (!_startRoutebarProgress && _distancePercentage - routebar.RouteOffset >= 0)
                {
                    _startRoutebarProgress = true;
                }

                // After one wrap, reaching the offset again means the loop is complete. The bus is
                // stopped, the end sequence starts, and this frame's rotation and bar updates are
                // skipped.
                if (_madeLoop && _distancePercentage >= routebar.RouteOffset)
                {
                    busController.InitialStop();
                    StartCoroutine(SetGameEnd());
                    return;
                }
            }

            // Check for end of track
            if (_distancePercentage >= 1f)
            {
                // Any overshoot past 1 is dropped rather than carried into the next lap.
                _distancePercentage = 0;
                _madeLoop = true;
            }

            Vector3 direction = (Vector3)track.EvaluatePosition(_distancePercentage + 0.001f) - position;

            transform.rotation = Quaternion.LookRotation(direction, transform.up);

            if (_startRoutebarProgress)
            {
                routebar.UpdateProgress(_distancePercentage);
            }

            // The short bar updates only after the first stop.
            if (_currentStopIndex >= 0)
            {
                shortRoutebar.UpdateProgress(_endlessDistanceCounter);
            }
        }

        /// <summary>
        /// Decides each frame whether the next stop gets a controller or a shopkeeper. The checks
        /// run in order and each early return blocks everything below it.
        /// </summary>
        void Update()
        {
            // Don't do anything before first stop iterated
            if (_currentStopIndex == -1 || _nextStopIndex == -1)
            {
                return;
            }

            if (_currentStopIndex < stopsWithoutNPCs)
            {
                return;
            }

            // Play dino animation if threshold limit reached
            if(hasDinosaur && !_dinosaurAnimationPlaying &&
                passengersManagerSocket.Instance.AverageDiscontent > balanceManagerSocket.Instance.DinosaurDiscontentThreshold)
            {
                StartCoroutine(PlayDinosaurAnimation());
                return;
            }

            // At most one booking per stop segment; the flags are cleared on arrival.
            if (_nextStopController || _nextStopShopkeeper)
            {
                return;
            }

            // Do nothing unless above consider percentage (to get with some delay)
            if (_distancePercentage < _startConsideringNPCPercentage)
            {
                return;
            }

            if (!isEndless && busStops[_nextStopIndex].SpawnedNPCs)
            {
                return;
            }

            if (isEndless && endlessManagerSocket.Instance.BusStops.Find(bs => bs.Index == _nextStopIndex).SpawnedNPCs)
            {
                return;
            }

            if (route == null)
            {
                return;
            }

            if (isTutorial)
            {
                return;
            }

            // Story routes force their ending: the last stop always gets a max-level controller
            // and the stop before it always gets a shopkeeper.
            if (!isEndless)
            {
                if (_nextStopIndex == busStops.Length - 1)
                {
                    MakeNextStopForController(true);
                    if (!_notifyIconSet)
                    {
                        StartCoroutine(SetNotifyIcon());
                        _notifyIconSet = true;
                    }
                    return;
                }

                if (_nextStopIndex == busStops.Length - 2)
                {
                    AddShopkeeperAtNextStop();
                    if (!_notifyIconSet)
                    {
                        StartCoroutine(SetNotifyIcon());
                        _notifyIconSet = true;
                    }
                    return;
                }
            }

            // Needs discontent above the controller threshold and no controller already aboard.
            if (!_nextStopShopkeeper && controllerManagerSocket.Instance.ControllerInBus == null && passengersManagerSocket.Instance.AverageDiscontent > _controllerDiscontentThreshold)
            {
                MakeNextStopForController();
                if (!_notifyIconSet)
                {
                    StartCoroutine(SetNotifyIcon());
                    _notifyIconSet = true;
                }
                return;
            }

            // Needs discontent below the shopkeeper threshold, no shopkeeper or controller aboard,
            // and no shopkeeper at the previous stop.
            if (!_nextStopController && !_prevStopShopkeeper && shopkeeperManagerSocket.Instance.ShopkeeperInBus == null && controllerManagerSocket.Instance.ControllerInBus == null && passengersManagerSocket.Instance.AverageDiscontent < _shopkeeperDiscontentThreshold)
            {
                AddShopkeeperAtNextStop();
                if (!_notifyIconSet)
                {
                    StartCoroutine(SetNotifyIcon());
                    _notifyIconSet = true;
                }
                return;
            }
        }

        /// <summary>
        /// Endless indices grow without limit. On a story route both indices wrap to 0: with 5
        /// stops, (current 3, next 4) becomes (4, 0) and then (0, 1).
        /// </summary>
        void IncrementStop()
        {
            if (isEndless)
            {
                _nextStopIndex++;
                _currentStopIndex++;
            }
            else
            {
                if (_nextStopIndex + 1 < busStops.Length)
                {
                    _nextStopIndex++;
                }
                else
                {
                    _nextStopIndex = 0;
                }

                if (_currentStopIndex + 1 < busStops.Length)
                {
                    _currentStopIndex++;
                }
                else
                {
                    _currentStopIndex = 0;
                }
            }

            // Endless stops send no name. `route?.` makes the name null when there is no route.
            OnIncrementStop?.Invoke(_nextStopIndex, isEndless ? null : route?.BusStopsNames[_nextStopIndex], _currentStopIndex);
        }

        /// <summary>
        /// The sound plays at once, but the icon waits until the bar's GameObject is active.
        /// `_nextStopIndex` is read after the wait, so the icon uses the index current at that
        /// moment.
        /// </summary>
        IEnumerator SetNotifyIcon()
        {
            if (!isEndless)
            {
                // If both flags are set, the controller takes precedence.
                if (_nextStopController)
                {
                    routebar.PlayControllerNotificationSound();
                }
                else if (_nextStopShopkeeper)
                {
                    routebar.PlayShopkeeperNotificationSound();
                }
            }
            else
            {
                if (_nextStopController)
                {
                    shortRoutebar.PlayControllerNotificationSound();
                }
                else if (_nextStopShopkeeper)
                {
                    shortRoutebar.PlayShopkeeperNotificationSound();
                }
            }

            if (!isEndless)
            {
                yield return new WaitUntil(() => routebar.gameObject.activeSelf);
            }
            else
            {
                yield return new WaitUntil(() => shortRoutebar.gameObject.activeSelf);
            }

            if (!isEndless)
            {
                if (_nextStopController)
                {
                    routebar.SetControllerIcon(_nextStopIndex);
                }
                else if (_nextStopShopkeeper)
                {
                    routebar.SetShopkeeperIcon(_nextStopIndex);
                }
            }
            else
            {
                if (_nextStopController)
                {
                    shortRoutebar.SetControllerIcon(_nextStopIndex);
                }
                else if (_nextStopShopkeeper)
                {
                    shortRoutebar.SetShopkeeperIcon(_nextStopIndex);
                }
            }
        }

        /// <summary>
        /// `maxLevel` is passed through to the stop's `AddController`. It is true only for the
        /// forced final stop.
        /// </summary>
        public void MakeNextStopForController(bool maxLevel = false)
        {
            if (isEndless)
            {
                // Endless stops are found by their `Index`, not their position in the list.
                endlessManagerSocket.Instance.BusStops.Find(bs => bs.Index == _nextStopIndex).AddController(maxLevel);
            }
            else
            {
                busStops[_nextStopIndex].AddController(maxLevel);
            }
            // The flag stops `Update` from booking anything else for this segment.
            _nextStopController = true;
            OnNextStopBecomeForController?.Invoke();
        }

        public void AddShopkeeperAtNextStop()
        {
            if (isEndless)
            {
                endlessManagerSocket.Instance.BusStops.Find(bs => bs.Index == _nextStopIndex).AddShopkeeper();
            }
            else
            {
                busStops[_nextStopIndex].AddShopkeeper();
            }
            _nextStopShopkeeper = true;
        }

        /// <summary>
        /// Computes the track fraction at which `Update` begins considering NPCs for the coming
        /// stop. It does nothing before the first stop or during the NPC-free opening.
        /// </summary>
        void CalculateStartConsideringNPCPercentage()
        {
            if (_currentStopIndex == -1 || _nextStopIndex == -1)
            {
                return;
            }

            if (_currentStopIndex < stopsWithoutNPCs)
            {
                return;
            }

            if (isEndless)
            {
                // Endless mode: current position plus a share of the next chunk's length. With a
                // straight chunk of 0.1 and a fraction of 0.3, the point is 0.03 past this stop.
                _startConsideringNPCPercentage = _distancePercentage + (_nextStopIndex % endlessManagerSocket.Instance.BusStopsPerSide == 0 ? endlessManagerSocket.Instance.CornerChunkDistance : endlessManagerSocket.Instance.StraightChunkDistance) * startConsideringNPCFraction;
            }
            else
            {
                // This is the point at `startConsideringNPCFraction` of the way from the current
                // stop to the next. With stops at 0.2 and 0.4 and a fraction of 0.25, it is 0.4 −
                // 0.2 × 0.75 = 0.25.
                _startConsideringNPCPercentage = route.BusStopsPercentages[_nextStopIndex] - (route.BusStopsPercentages[_nextStopIndex] - route.BusStopsPercentages[_currentStopIndex]) * (1f - startConsideringNPCFraction);
            }
        }

        /// <summary>
        /// Runs on arrival at each stop. It uses the booking flags of the stop just reached to move
        /// both thresholds, then clears the flags and animates the new values onto the discontent
        /// bar.
        /// </summary>
        void UpdateNPCThresholds()
        {
            if (_currentStopIndex == stopsWithoutNPCs)
            {
                passengersManagerSocket.Instance.ShowDiscontentThresholds();
                if (hasDinosaur) StartCoroutine(PlayDinosaurAppearAnimation());
            }

            // Thresholds are hidden once the next stop is the forced shopkeeper stop.
            if (_nextStopIndex == busStops.Length - 2)
            {
                passengersManagerSocket.Instance.HideDiscontentThresholds(true);
            }

            if (_currentStopIndex < stopsWithoutNPCs + 1)
            {
                return;
            }

            if (_prevStopShopkeeper)
            {
                _prevStopShopkeeper = false;
            }

            // Example with controller 50 (step 5, range 30–70) and shopkeeper 20 (step 3, range
            // 10–40). After a controller stop: controller 70, shopkeeper 26, since it is raised
            // here and again below. After a plain stop: 45 and 23.
            if (_nextStopController)
            {
                _shopkeeperDiscontentThreshold = Mathf.Clamp(_shopkeeperDiscontentThreshold + shopkeeperDiscontentThresholdIncrement, shopkeeperLowerDiscontentThreshold, shopkeeperUpperDiscontentThreshold);
                _controllerDiscontentThreshold = controllerUpperDiscontentThreshold;
            }
            else
            {
                _controllerDiscontentThreshold = Mathf.Clamp(_controllerDiscontentThreshold - controllerDiscontentThresholdDecrement, controllerLowerDiscontentThreshold, controllerUpperDiscontentThreshold);
            }

            // After a shopkeeper stop (with the same starting values), the controller threshold
            // drops twice, 50 → 45 → 40, and the shopkeeper threshold resets to its lower bound of
            // 10.
            if (_nextStopShopkeeper)
            {
                _shopkeeperDiscontentThreshold = shopkeeperLowerDiscontentThreshold;
                _controllerDiscontentThreshold = Mathf.Clamp(_controllerDiscontentThreshold - controllerDiscontentThresholdDecrement, controllerLowerDiscontentThreshold, controllerUpperDiscontentThreshold);

                _prevStopShopkeeper = true;
            }
            else
            {
                _shopkeeperDiscontentThreshold = Mathf.Clamp(_shopkeeperDiscontentThreshold + shopkeeperDiscontentThresholdIncrement, shopkeeperLowerDiscontentThreshold, shopkeeperUpperDiscontentThreshold);
            }

            _nextStopController = false;
            _nextStopShopkeeper = false;

            passengersManagerSocket.Instance.SetThresholdsOnDiscontentBar(
                _controllerDiscontentThreshold,
                _shopkeeperDiscontentThreshold,
                balanceManagerSocket.Instance.DinosaurDiscontentThreshold,
                true); // animated
        }

        /// <summary>
        /// By default this does nothing while the bus is stopped. Pass false to speed it up anyway.
        /// </summary>
        public void IncreaseBusSpeed(bool ignoreWhenStopped = true)
        {
            if (ignoreWhenStopped && busController.IsStopped)
            {
                return;
            }

            busController.IncreaseSpeed();
        }

        public void DecreaseBusSpeed(float speedDecreaseFactor)
        {
            busController.DecreaseSpeed(speedDecreaseFactor);
        }

        IEnumerator SetGameEnd()
        {
            // The end waits until no controller is aboard, then grants end-of-route achievements
            // before the win.
            yield return new WaitUntil(() => controllerManagerSocket.Instance.ControllerInBus == null);

            // `FindObjectOfType` with true also searches inactive objects.
            if(UnityEngine.Object.FindObjectOfType<TicketRoll>(true).Amount == 0)
            {
                SteamManager.Instance.UnlockAchievement("ACH_END_ROUTE_NO_TICKETS");
            }

            if(passengersManagerSocket.Instance.PassengersServedOnRoute == 0)
            {
                SteamManager.Instance.UnlockAchievement("ACH_FINISH_ROUTE_NO_SERVING");
            }

            if(!UnityEngine.Object.FindObjectOfType<DialogueController>(true).GaveChange)
            {
                SteamManager.Instance.UnlockAchievement("ACH_FINISH_ROUTE_NO_CHANGE");
            }

            if(!UnityEngine.Object.FindObjectOfType<ShopController>(true).BoughtAnything)
            {
                SteamManager.Instance.UnlockAchievement("ACH_FINISH_ROUTE_NO_BUYING");
            }

            if(_claimingNightWithoutLight)
            {
                SteamManager.Instance.UnlockAchievement("ACH_COMPLETE_NIGHT_NO_LIGHT");
            }

            gameEndManagerSocket.Instance.EndGame(isWon: true);
        }

        public void PauseStopCoroutine()
        {
            busController.PauseStopCoroutine();
        }

        public void ResumeStopCoroutine()
        {
            busController.ResumeStopCoroutine();
        }

        /// <summary>
        /// Attack sequence: the bus stops and cannot move, the ground shakes, the dinosaur roars,
        /// runs and stomps, and then the game ends. `_dinosaurAnimationPlaying` is never cleared in
        /// this class, so `Update` starts this at most once.
        /// </summary>
        public IEnumerator PlayDinosaurAnimation()
        {
            dinosaurAnimator.applyRootMotion = false;
            busController.InitialStop();
            busController.MovingForbidden = true;
            _dinosaurAnimationPlaying = true;

            // Ground shake sound here
            dinosaurGroundShakeSound.Play();
            OnDinosaurShakeCamera?.Invoke(dinosaurShakeCameraEventArgs1);
            dinosaurAnimator.SetTrigger("Attack");
            yield return new WaitForSeconds(dinosaurRoar1Delay);

            // Ground Roar
            dinosaurRoar1Sound.Play();
            yield return new WaitForSeconds(dinosaurStartRunningDelay);

            // Start running sound here
            dinosaurRoar2Sound.Play();

            // Stomp sound here
            dinosaurStompSound.Play();
            OnDinosaurShakeCamera?.Invoke(dinosaurShakeCameraEventArgs2);

            yield return new WaitForSeconds(dinosaurEndGameDelay);

            // Endless runs end through the endless path; story routes end as lost.
            if (isEndless)
            {
                gameEndManagerSocket.Instance.EndEndless();
            }
            else
            {
                gameEndManagerSocket.Instance.EndGame(isWon: false);
            }

            SteamManager.Instance.UnlockAchievement("ACH_LOST_BY_DINOSAUR");

            // Destruction sound here
            dinosaurDestructionSound.Play();
        }

        /// <summary>
        /// Shows the dinosaur with the shake and first roar. The flag blocks position updates until
        /// both delays have passed.
        /// </summary>
        public IEnumerator PlayDinosaurAppearAnimation()
        {
            _dinosaurAppearAnimationPlaying = true;

            dinosaur.SetActive(true);

            // Ground shake sound here + camera shake
            dinosaurGroundShakeSound.Play();
            OnDinosaurShakeCamera?.Invoke(dinosaurShakeCameraEventArgs1);
            yield return new WaitForSeconds(dinosaurRoar1Delay);

            // Ground Roar
            dinosaurRoar1Sound.Play();
            yield return new WaitForSeconds(dinosaurStartRunningDelay);

            _dinosaurAppearAnimationPlaying = false;
        }
    }
}

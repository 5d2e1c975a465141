/*
 * Runs a timed button fight against the active passenger while this component is enabled. Update
 * spawns punch or block notes into left and right lanes and slides them along; after a short
 * settle timer on the two punch inputs it passes the held buttons to DetermineAction, which judges
 * them against the notes flagged active and sets success, combo and damage. Events from the
 * animations controller then apply that damage, give the passenger a chance to block and clear the
 * success flag. The passenger's attacks cost the player health and end in a stun at zero. OnEnable
 * builds the fight state and OnDisable tears down UI, notes and passenger subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handing.Shop.SellableItems.FightUpgrade;
using Menus;
using Passengers;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;

namespace Fight
{
    public class FightController : MonoBehaviour
    {
        #region Initialization

        [Header("Hierarchy References")]

        [SerializeField]
        private PassengersManagerSocket passengersManagerSocket;
        
        [SerializeField]
        private GameObject fightingUI;

        [SerializeField]
        private FightAnimations animationsController;

        [Header("Data References")]
        [SerializeField]
        private FightLevelStrategy fightLevelStrategy;
        [SerializeField]
        private SellableFightUpgradeFactory sellableFightUpgradeFactory;

        [Header("Controls")]
        [SerializeField]
        private GameObject controlsUI;

        private float _currentDamage;

        private Passenger _activePassenger;
        private PassengerFight _activePassengerFightController;

        
        /// <summary>
        /// timeToDetermineAction is the settle window in seconds: every change in either punch
        /// button restarts it, so pressing both buttons within it reads as one two-button block.
        /// </summary>
        [Header("Mechanics")]
        
        [SerializeField]
        private float timeToDetermineAction;
        /// <summary>
        /// Counts down from timeToDetermineAction while _decrementTimer is set; DetermineAction
        /// fires when it reaches zero.
        /// </summary>
        private float _determineActionTimer;
        
        /// <summary>
        /// Button states from the previous frame, compared in Update to detect a press or release;
        /// OnDisable resets them to false.
        /// </summary>
        private bool _prevBtn1;
        private bool _prevBtn2;
        private bool _decrementTimer;
        
        [SerializeField] private Healthbar opponentHealthbar;

        /// <summary>
        /// Live notes in spawn order; Update drops entries Unity has destroyed and DetermineAction
        /// removes notes once they are judged.
        /// </summary>
        private List<FightActionUI> fightActionUIs = new List<FightActionUI>();

        /// <summary>
        /// Reads the action the animations controller is playing; DetermineAction ignores input
        /// until this is back to Default.
        /// </summary>
        private FightActionType _currentFightActionType => animationsController.CurrentFightActionType;

        public FightLevelStrategy FightLevelStrategy => fightLevelStrategy;

        /// <summary>
        /// Optional.
        /// </summary>
        private Action<FightActionType> OnActionDetermined;

        #region UI

        
        [Header("UI References")]
        
        [FormerlySerializedAs("soundController")] [SerializeField]
        private FightSounds soundsController;
        
        /// <summary>
        /// lostStunTime is how long StunTemporarily holds the stunned state before restoring the
        /// regular one.
        /// </summary>
        [Header("Stunning")]
        
        [SerializeField]
        private float lostStunTime;
        
        [SerializeField]
        private CameraShakeEventArgs stunShakeEventArgs;
        public CameraShakeEvent OnStunShake;
        
        [SerializeField]
        private Image damagedImage;
        /// <summary>
        /// stunnedAnimationDuration bounds PlayStunImageAnimation, which fades between
        /// stunnedMinOpacity and stunnedMaxOpacity, one full up-and-down pulse per
        /// stunnedImageTickDuration.
        /// </summary>
        [SerializeField]
        private float stunnedAnimationDuration;
        [SerializeField]
        private float stunnedMinOpacity;
        [SerializeField]
        private float stunnedMaxOpacity;
        [SerializeField]
        private float stunnedImageTickDuration;

        /// <summary>
        /// _health is refilled from the strategy's MaxHealth on every enable and drops by one per
        /// unblocked passenger attack.
        /// </summary>
        [Header("Health")]
        private int _health;
        /// <summary>
        /// _infiniteHealth skips the decrement, but the health text is still re-rendered.
        /// </summary>
        private bool _infiniteHealth;
        
        [SerializeField]
        private TMP_Text healthTMP;

        [SerializeField]
        private GameObject healthLabel;

        [Header("Input")]
        
        [SerializeField]
        private InputActionReference leftPunchControl;
        
        [SerializeField]
        private InputActionReference rightPunchControl;
        
        [SerializeField]
        private InputActionReference cancelInteractionAction;

        [SerializeField]
        private PauseMenu pauseMenu;

        /// <summary>
        /// initialActionsSpeed resets _actionsSpeed on every enable; Update then accelerates it up
        /// to maxActionsSpeed.
        /// </summary>
        [Header("Fight Action Spawn")]
        [SerializeField]
        private float initialActionsSpeed;
        [SerializeField]
        private float maxActionsSpeed;

        private float _actionsSpeed;

        /// <summary>
        /// The acceleration is copied into _actionsAcceleration only in Awake and by
        /// UnsetNoActionsAcceleration, so the no-acceleration upgrade stays in effect across
        /// fights.
        /// </summary>
        [SerializeField]
        private float initialActionsAcceleration;
        private float _actionsAcceleration;

        /// <summary>
        /// actionsSpawnRate is the interval in seconds between spawns, not a frequency.
        /// </summary>
        [SerializeField]
        private float actionsSpawnRate;
        private float _lastActionSpawnTime;

        /// <summary>
        /// Streak caps used by the spawn choice in Update: maxBlocksInARow blocks force a punch,
        /// and maxPunchesInARow punches force a block.
        /// </summary>
        [SerializeField]
        private int maxBlocksInARow;
        private int _blocksInARow;
        [SerializeField]
        private int maxPunchesInARow;
        private int _punchesInARow;

        /// <summary>
        /// Counts consecutive successful single-button punches and also multiplies damage once per
        /// count.
        /// </summary>
        private int _comboCounter;
        
        [SerializeField]
        private TMP_Text comboTMP;
        
        private Animator _comboAnimator;

        [SerializeField]
        private GameObject fightActionUIPrefab;

        [SerializeField]
        private Transform leftFightActionUILocation;
        [SerializeField]
        private Transform rightFightActionUILocation;

        #endregion

        /// <summary>
        /// OnEnable reads MaxHealth and MinChargedDamage from the strategy, so a strategy set while
        /// enabled only fully applies at the next enable.
        /// </summary>
        public void SetFightLevelStrategy(FightLevelStrategy strategy)
        {
            fightLevelStrategy = strategy;
        }

        #endregion

        #region MonoBehaviours

        /// <summary>
        /// Awake runs once, so the acceleration set here is not reset by later enables.
        /// </summary>
        private void Awake()
        {
            sellableFightUpgradeFactory.FightController = this;
            _actionsAcceleration = initialActionsAcceleration;
        }

        /// <summary>
        /// Start runs once, after the first OnEnable, so these animation and cancel subscriptions
        /// are made a single time and persist across re-enables, unlike the passenger ones.
        /// </summary>
        private void Start()
        {
            cancelInteractionAction.action.performed += CancelInteraction;
            _determineActionTimer = timeToDetermineAction;
            animationsController.OnAnimationImpact += HandleAttack;
            animationsController.OnActionAnimationEnd += EndAction;
            animationsController.OnResetIsSuccessful += ResetIsSuccessful;
            animationsController.OnAttackAnimationApproaching += TryNotifyPassengerAboutAttack;
            _comboAnimator = comboTMP.GetComponent<Animator>();
        }

        
        /// <summary>
        /// Re-runs on every enable and builds the fight against whichever passenger the manager
        /// currently reports as active.
        /// </summary>
        private void OnEnable()
        {
            Cursor.lockState = CursorLockMode.Confined;
            fightingUI.SetActive(true);
            healthLabel.SetActive(true);
            _health = fightLevelStrategy.MaxHealth;
            RenderHealth();
            
            _activePassenger = passengersManagerSocket.Instance.GetActivePassenger();
            
            if (_activePassenger == null) // When pressed on entering a fight scene not while near the passenger (that is bugged)
            {
                // Without a passenger the manager switches back to the regular state, and the
                // method returns before any passenger subscription, damage setup or note reset.
                passengersManagerSocket.Instance.ActivateRegularState(true);
                return; 
            }
            
            opponentHealthbar.SetName(_activePassenger.FullName);
            
            _activePassengerFightController = _activePassenger.GetComponent<PassengerFight>();
            _activePassengerFightController.SetAggressive();
            _activePassengerFightController.StartFightingStage();
            // Passenger events are subscribed on every enable. OnTakeDamage and OnAttack are
            // unsubscribed in OnDisable.
            _activePassengerFightController.OnAttack += TryGetHit;
            opponentHealthbar.Initialize(_activePassengerFightController.MaxHealth,
                _activePassengerFightController.Health);
            _activePassengerFightController.OnTakeDamage += UpdateOpponentHealthSlider;
            // Damage starts at the minimum charge and is overwritten by DetermineAction on a
            // successful punch.
            _currentDamage = fightLevelStrategy.MinChargedDamage;
            

            animationsController.enabled = true;
            _isSuccessful = false;
            animationsController.ChangeActionType(FightActionType.Default);
            OnActionDetermined?.Invoke(FightActionType.Default);
            soundsController.PlayStartDefaultSound();
            // Backdating the last spawn time by one interval lets the spawn check in Update pass
            // as soon as Time.time moves past the enable time.
            _lastActionSpawnTime = Time.time - actionsSpawnRate;

            // Decrementing and then incrementing leaves i at 0, so each pass destroys and removes
            // the first note until the list is empty.
            for (int i = 0; i < fightActionUIs.Count; i--, i++) // We destroy and remove instead of simply clearing to play the animation
            {
                Destroy(fightActionUIs[i]);
                fightActionUIs.Remove(fightActionUIs[i]);
            }
            
            fightActionUIs.Clear();
            
            // Rest game state

            _comboCounter = 0;
            // Streak counters restart so the in-a-row caps count from zero, and note speed returns
            // to its initial value.
            _blocksInARow = 0;
            _punchesInARow = 0;
            _actionsSpeed = initialActionsSpeed;
        }
        private void Update()
        {
            // While paused, input timing, spawning and note movement all stop.
            if(PauseMenu.IsPaused) return;
            
            // Any press or release of either button restarts the settle timer; with a 0.1s window,
            // pressing left at 0.00s and right at 0.05s restarts it at 0.05s, so DetermineAction
            // runs near 0.15s with both held and reads a block.
            if (_prevBtn1 != leftPunchControl.action.IsPressed() || _prevBtn2 != rightPunchControl.action.IsPressed())
            {
                _decrementTimer = true;
                _determineActionTimer = timeToDetermineAction;
            }

            if (_decrementTimer)
            {
                _determineActionTimer -= Time.deltaTime;
            }

            // Releasing both buttons also reaches this point and is judged as no input, which
            // leaves the action at Default.
            if (_determineActionTimer <= 0 && _decrementTimer)
            {
                _determineActionTimer = 0;
                DetermineAction(leftPunchControl.action.IsPressed(), rightPunchControl.action.IsPressed());
                _decrementTimer = false;
            }

            _prevBtn1 = leftPunchControl.action.IsPressed();
            _prevBtn2 = rightPunchControl.action.IsPressed();
            
            // Bar Mechanics
            
            if (_lastActionSpawnTime + actionsSpawnRate < Time.time) // Spawn an action if needed
            {
                _lastActionSpawnTime = Time.time;
                // A punch is chosen on a coin flip or once blocks reach maxBlocksInARow, but only
                // while the punch streak is below maxPunchesInARow; with maxPunchesInARow at 3,
                // the spawn after three punches is always a block.
                if ((UnityEngine.Random.value < .5f || _blocksInARow >= maxBlocksInARow) && _punchesInARow < maxPunchesInARow)
                { // Definitely punch
                    FightActionUI spawnedNote;
                    // A second coin flip picks the lane, and the note's punch side matches that
                    // lane.
                    if (UnityEngine.Random.value < .5f)
                    {
                        spawnedNote = Instantiate(fightActionUIPrefab.gameObject, leftFightActionUILocation.position, Quaternion.identity, leftFightActionUILocation).GetComponent<FightActionUI>(); // Instantiate note on left side
                        spawnedNote.IsLeft = true;
                        spawnedNote.ActionType = FightActionType.PunchLeft;
                    }
                    else
                    {
                        spawnedNote = Instantiate(fightActionUIPrefab.gameObject, rightFightActionUILocation.position, Quaternion.identity, rightFightActionUILocation).GetComponent<FightActionUI>(); // Instantiate note on right side
                        spawnedNote.IsLeft = false;
                        spawnedNote.ActionType = FightActionType.PunchRight;
                    }
                    
                    spawnedNote.SetPunchSprite();
                    fightActionUIs.Add(spawnedNote);
                    _blocksInARow = 0;
                    _punchesInARow++;
                }
                else
                {
                    // Definitely block

                    var newBlockActionLeft = Instantiate(fightActionUIPrefab.gameObject, leftFightActionUILocation.position, Quaternion.identity, leftFightActionUILocation).GetComponent<FightActionUI>(); // Instantiate note on left side
                    newBlockActionLeft.IsLeft = true;
                    newBlockActionLeft.SetBlockSprite();
                    
                    var newBlockActionRight = Instantiate(fightActionUIPrefab.gameObject, rightFightActionUILocation.position, Quaternion.identity, rightFightActionUILocation).GetComponent<FightActionUI>(); // Instantiate note on right side
                    newBlockActionRight.IsLeft = false;
                    newBlockActionRight.SetBlockSprite();
                    
                    // A block spawns one note in each lane, so a two-button press meets both at
                    // once, and DetermineAction requires every active note to be a block.
                    newBlockActionLeft.ActionType = FightActionType.Block;
                    newBlockActionRight.ActionType = FightActionType.Block;
                    
                    // Each note's trigger starts its own delayed passenger punch, so one block
                    // pair can start two of them.
                    newBlockActionLeft.OnTriggerEnter += () =>
                    {
                        StartCoroutine(PassengerStartPunchWithDelay(.65f));
                    };
                    
                    newBlockActionRight.OnTriggerEnter += () =>
                    {
                        StartCoroutine(PassengerStartPunchWithDelay(.65f));
                    };
                    
                    fightActionUIs.Add(newBlockActionLeft);
                    fightActionUIs.Add(newBlockActionRight);
                    _punchesInARow = 0;
                    _blocksInARow++;
                }
            }
            
            // Iterates by index because null entries are removed in place; the i-- keeps the
            // following note from being skipped.
            for (int i = 0; i < fightActionUIs.Count; i++) // Move notes
            {
                if (fightActionUIs[i] == null) // Happens when note gets destroyed
                {
                    fightActionUIs.Remove(fightActionUIs[i]);
                    i--;
                    continue;
                }
                
                // Notes slide right along their anchored position at the current speed.
                fightActionUIs[i].RectTransform.anchoredPosition += Vector2.right * Time.deltaTime * _actionsSpeed;

                // The speed increase runs once per note each frame, is capped at maxActionsSpeed,
                // and does not grow while no notes are present.
                _actionsSpeed = Mathf.Min(_actionsSpeed + _actionsAcceleration * Time.deltaTime, maxActionsSpeed);
            }
        }
        
        #endregion
        #region InteractionMethods
        /// <summary>
        /// Bound to the cancel input in Start; ends the current fight unless the game is paused or
        /// the passenger does not allow cancelling.
        /// </summary>
        public void CancelInteraction(InputAction.CallbackContext context)
        {
            if(!context.performed) return;
            // The handler stays subscribed, so it checks Unity's destroyed-object equality and the
            // enabled flag before touching fight state.
            if (this == null || !this.enabled) return;
            
            if (PauseMenu.IsPaused)
            {
                return;
            }
            
            if (_activePassenger.CantCancelInteraction)
            {
                return;
            }

            // Whether the press came from a gamepad decides whether
            // CancelInteractionConsideringPause waits on the pause menu first.
            StartCoroutine(CancelInteractionConsideringPause(context.control.device is Gamepad));
        }

        /// <summary>
        /// Both buttons mean a block, one button means a punch on that side, and neither means
        /// Default. Success needs at least one active note, with every active note of the matching
        /// type.
        /// </summary>
        private void DetermineAction(bool inputLeft, bool inputRight)
        {
            // Input is dropped while the animations controller still reports a non-Default action.
            if (animationsController.CurrentFightActionType != FightActionType.Default) return;
            
            FightActionType currentAction = FightActionType.Default;

            // Only notes currently flagged active are judged; notes outside that window count
            // neither for nor against a press.
            List<FightActionUI> closeActions = fightActionUIs.Where(x => x.IsActive).ToList();

            if (inputLeft && inputRight)
            { 
                // A punch note inside the window fails the block, since All needs every active
                // note to be a block.
                if (closeActions.Count != 0 && closeActions.All(x => x.ActionType is FightActionType.Block))
                {
                    _isSuccessful = true;
                    currentAction = FightActionType.Block;
                }
                else
                {
                    _isSuccessful = false;
                    currentAction = FightActionType.FailedBlock;
                }
            }
            
            else if (inputLeft)
            {
                if (closeActions.Count != 0 && closeActions.All(x => x.ActionType is FightActionType.PunchLeft))
                {
                    _isSuccessful = true;
                    currentAction = FightActionType.PunchLeft;
                }
                else
                {
                    _isSuccessful = false;
                    currentAction = FightActionType.FailedPunchLeft;
                }
            }
            
            else if (inputRight)
            { 
                if (closeActions.Count != 0 && closeActions.All(x => x.ActionType is FightActionType.PunchRight))
                {
                    _isSuccessful = true;
                    currentAction = FightActionType.PunchRight;
                }
                else
                {
                    _isSuccessful = false;
                    currentAction = FightActionType.FailedPunchRight;
                }
            }

            // Only single-button presses move the combo here; a successful block leaves it
            // unchanged, while a failed block resets it in the miss branch below.
            if (!(inputLeft && inputRight) && currentAction is not FightActionType.Default)
            {
                if (_isSuccessful)
                {
                    _comboCounter++;
                }
                else
                {
                    _comboCounter = 0;
                }
            }

            if (currentAction is not FightActionType.Default)
            {
                if (_isSuccessful)
                {
                    soundsController.PlaySuccessfulActionSound();
                    
                    // Each judged note is pressed and removed; for punches _currentDamage is
                    // recomputed per note, so the last note in the list sets the damage.
                    foreach (var closeAction in closeActions)
                    {
                        var (proximity, isIdeal) = closeAction.SetPressed();
                        
                        if (isIdeal)
                        {
                            soundsController.PlayIdealActionSound();
                        }
                        
                        if (currentAction is not FightActionType.Block)
                        {
                            // Mathf.Lerp clamps proximity to 0..1. With min 10, max 30 and
                            // proximity 0.5 this gives 20; an ideal multiplier of 1.5 makes 30; a
                            // combo of 2 with multiplier 1.1 makes 36.3.
                            _currentDamage = Mathf.Lerp(fightLevelStrategy.MinChargedDamage,fightLevelStrategy.MaxChargedDamage, proximity);
                            
                            if (isIdeal)
                            {
                                _currentDamage = _currentDamage * fightLevelStrategy.IdealHitMultiplier;
                            }

                            // Applied once per counted hit, so the damage is scaled by
                            // ComboMultiplier raised to _comboCounter.
                            for (int j = 0; j < _comboCounter; j++)
                            {
                                _currentDamage = _currentDamage * fightLevelStrategy.ComboMultiplier;
                            }

                        }
                        
                        fightActionUIs.Remove(closeAction);
                    }

                    // The combo label shows from two hits in a row; its first showing plays Appear
                    // and later hits play Add.
                    if (_comboCounter > 1)
                    {
                        if (!comboTMP.gameObject.activeSelf)
                        {
                            comboTMP.gameObject.SetActive(true);
                            _comboAnimator.SetTrigger("Appear");
                        }
                        else
                        {
                            _comboAnimator.SetTrigger("Add");
                        }

                        comboTMP.text = _comboCounter.ToString() + "x";
                        
                        // Reaching seven hits in a row unlocks a Steam achievement through
                        // SteamManager.
                        if (_comboCounter >= 7)
                        {
                            SteamManager.Instance.UnlockAchievement("ACH_7X_COMBO_FIGHT");
                        }
                    }
                }
                else if (!_isSuccessful || (closeActions.Count == 0 && fightActionUIs.Count != 0))
                {
                    // A miss resets the combo, marks every active note as missed, removes those
                    // notes and hides the combo label.
                    soundsController.PlayMissedActionSound();
                    
                    _comboCounter = 0;

                    foreach (var closeAction in closeActions)
                    {
                        closeAction.SetMissed();
                        fightActionUIs.Remove(closeAction);
                    }
                    
                    comboTMP.gameObject.SetActive(false);
                }
            }

            // Listeners and the animation receive the chosen action, including failed ones; only
            // Default, Block and the two successful punches get a start sound.
            OnActionDetermined?.Invoke(currentAction);
            animationsController.ChangeActionType(currentAction);
            
            if (currentAction is FightActionType.Default)
            {
                soundsController.PlayStartDefaultSound();
            }
            else if (currentAction is FightActionType.Block)
            {
                soundsController.PlayStartBlockSound();
            }
            else if (currentAction is FightActionType.PunchLeft or FightActionType.PunchRight)
            {
                soundsController.PlayStartPunchSound();
            }
        }

        /// <summary>
        /// For keyboard or mouse cancels, raises the pause menu's PauseProcessing flag and waits
        /// until the menu clears it before ending the fight; gamepad cancels end the fight at once.
        /// </summary>
        private IEnumerator CancelInteractionConsideringPause(bool isGamepad)
        {
            if (!isGamepad)
            {
                pauseMenu.PauseProcessing = true;
                yield return new WaitUntil(() => !pauseMenu.PauseProcessing);
            }
            
            // Will call OnDisable
            _activePassengerFightController.StopFightingStage();
            passengersManagerSocket.Instance.ActivateRegularState(false);
        }

        #endregion
        
        #region ButtonsCallbacks

        #endregion
        
        #region PublicMethods
        
        /// <summary>
        /// Runs on the animation's impact event. Damage reaches the passenger only for a successful
        /// punch, and the charge drops back to the minimum after every impact, so it is used once.
        /// </summary>
        public void HandleAttack(bool isLeft)
        {
            if (_currentFightActionType is FightActionType.PunchLeft or FightActionType.PunchRight)
            {
                // Damage is truncated to int, so 36.3 becomes 36.
                _activePassengerFightController.TryTakeDamage((int)_currentDamage, isLeft);
                soundsController.PlayImpactSound();
            }

            _currentDamage = fightLevelStrategy.MinChargedDamage;
        }
        
        /// <summary>
        /// Mirrors the health value the passenger reports on the opponent bar.
        /// </summary>
        private void UpdateOpponentHealthSlider(int opponentHealth)
        {
            opponentHealthbar.UpdateHealth(opponentHealth);
        }
        
        // Used to notify player, that his attack was prevented.
        private void TryGetHit()
        {
            // Holding a block absorbs the attack with no health loss.
            if (_currentFightActionType is FightActionType.Block)
            {
                StartCoroutine(animationsController.PlayBlockedAnimation());
                soundsController.PlayBlockSound();
                
                return;
            }

            animationsController.PlayGettingHitAnimation();
            soundsController.PlayGetHitSound();

            if (!_infiniteHealth)
            {
                // Each unblocked attack costs one point; at zero the passenger stops fighting, is
                // marked as the winner and the player is stunned.
                _health--;
                    
                if (_health <= 0)
                {
                    _activePassengerFightController.StopFightingStage();
                    _activePassenger.SetWinFight();
                    StartCoroutine(StunTemporarily());
                }
            }
            
            // The text is refreshed even with infinite health, where the value stays unchanged.
            RenderHealth();
        }

        /// <summary>
        /// Plays the stun feedback, starts the image pulse as a separate coroutine, holds the
        /// stunned state for lostStunTime seconds, then restores the regular state.
        /// </summary>
        public IEnumerator StunTemporarily()
        {
            soundsController.PlayStunnedSound();
            OnStunShake?.Invoke(stunShakeEventArgs);
            StartCoroutine(PlayStunImageAnimation(stunnedAnimationDuration));
            passengersManagerSocket.Instance.ActivateStunnedState(false);
            yield return new WaitForSeconds(lostStunTime);
            passengersManagerSocket.Instance.ActivateRegularState(false);
        }

        /// <summary>
        /// The duration is checked only before each up-and-down pair of fades, so the last pair
        /// runs to its end; after that the alpha is forced to zero.
        /// </summary>
        public IEnumerator PlayStunImageAnimation(float duration)
        {
            float startTime = Time.time;

            while (Time.time < startTime + duration)
            {
                yield return StaticUtils.ChangeImageOpacity(damagedImage, stunnedMaxOpacity, stunnedImageTickDuration / 2);

                yield return StaticUtils.ChangeImageOpacity(damagedImage, stunnedMinOpacity, stunnedImageTickDuration / 2);
            }

            damagedImage.color = new Color(damagedImage.color.r,
                damagedImage.color.g, damagedImage.color.b, 0f);
        }
        
        /// <summary>
        /// Set by DetermineAction, and cleared on failure, by the animation reset event, and on
        /// enable and disable. While true, the passenger gets no block chance and
        /// PassengerStartPunchWithDelay stops waiting.
        /// </summary>
        private bool _isSuccessful;

        /// <summary>
        /// Called as an attack animation approaches; the passenger may try to block only when the
        /// player's action was not judged successful.
        /// </summary>
        private void TryNotifyPassengerAboutAttack(bool isLeft)
        {
            if (_isSuccessful)
            {
                return;
            }
            
            _activePassengerFightController.TryBlockAttack(isLeft);
        }

        /// <summary>
        /// Waits up to delay seconds of frame time but stops waiting once the player's action
        /// succeeds; the passenger punch starts in either case.
        /// </summary>
        private IEnumerator PassengerStartPunchWithDelay(float delay)
        {
            float elapsedTime = 0;

            while (elapsedTime < delay && !_isSuccessful)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            
            _activePassengerFightController.StartPunch();
        }

        /// <summary>
        /// Reports Default to listeners when an action animation ends.
        /// </summary>
        private void EndAction()
        {
            OnActionDetermined?.Invoke(FightActionType.Default);
        }

        private void ResetIsSuccessful()
        {
            _isSuccessful = false;
        }
        
        #region Upgrades

        /// <summary>
        /// Hides the health label; UnsetInfiniteHealth does not show it again, but the next
        /// OnEnable does.
        /// </summary>
        public void SetInfiniteHealth()
        {
            _infiniteHealth = true;
            HideHealthLabel();
        }
        
        public void UnsetInfiniteHealth()
        {
            _infiniteHealth = false;
        }
        
        /// <summary>
        /// With zero acceleration, notes keep moving at initialActionsSpeed.
        /// </summary>
        public void SetNoActionsAcceleration()
        {
            _actionsAcceleration = 0;
        }
        
        public void UnsetNoActionsAcceleration()
        {
            _actionsAcceleration = initialActionsAcceleration;
        }
        #endregion

        #endregion

        #region PrivateMethods

        private void RenderHealth()
        {
            healthTMP.text = _health.ToString();
        }
        
        private void HideHealthLabel()
        {
            healthLabel.SetActive(false);
        }

        public void TurnOffControlsUI()
        {
            controlsUI.SetActive(false);
        }

        #endregion


        
        /// <summary>
        /// Tears down the fight state. The checks on fightingUI and animationsController use
        /// Unity's object truthiness, which is false for destroyed objects.
        /// </summary>
        private void OnDisable()
        {
            if (fightingUI)
            {
                fightingUI.SetActive(false);
            }

            if (_activePassengerFightController != null)
            {
                // CancelInteractionConsideringPause and a lost fight already call
                // StopFightingStage, so it is called here only if the passenger is still in a
                // fight.
                if (_activePassengerFightController.InFight)
                {
                    _activePassengerFightController.StopFightingStage();
                }
            }

            _currentDamage = fightLevelStrategy.MinChargedDamage;
            if (_activePassengerFightController != null)
            {
                // Removing these handlers pairs with the subscriptions made on every enable, so
                // each fight holds only one of each.
                _activePassengerFightController.OnTakeDamage -= UpdateOpponentHealthSlider;
                _activePassengerFightController.OnAttack -= TryGetHit;
            }

            _prevBtn1 = false;
            _prevBtn2 = false;
            _decrementTimer = false;
            // Input state is reset so the next enable starts with no pending decision.
            _determineActionTimer = timeToDetermineAction;

            for (int i = 0; i < fightActionUIs.Count; i--, i++) // We destroy and remove instead of simply clearing to play the animation
            {
                Destroy(fightActionUIs[i]);
                fightActionUIs.Remove(fightActionUIs[i]);
            }

            fightActionUIs.Clear();

            // Notes already judged were removed from the list but may still be children of the
            // lane anchors; destroying every child clears them as well.
            foreach (Transform fightActionUI in leftFightActionUILocation)
            {
                Destroy(fightActionUI.gameObject);
            }
            
            foreach (Transform fightActionUI in rightFightActionUILocation)
            {
                Destroy(fightActionUI.gameObject);
            }

            // The animation returns to Default and the success flag and combo label are cleared
            // before the animations controller is switched off.
            animationsController.ChangeActionType(FightActionType.Default);

            _isSuccessful = false;
            
            comboTMP.gameObject.SetActive(false);

            if (animationsController)
            {
                animationsController.enabled = false;
            }
        }
    }
}

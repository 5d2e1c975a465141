/*
 * Runs the dialogue and handing phase for the passenger the passenger manager reports as active,
 * as a HandingState that is enabled for each encounter. OnEnable picks the default or aggressive
 * phrase panel and greys out actions that are not available. Input callbacks (Proceed, Fight,
 * StopAnnoyance, SkipFight, CancelInteraction) then move the passenger between talking, fighting
 * and handing. Once StartHandingStage runs, take and release handlers pass cash, tickets, the POS
 * terminal, the travel pass and the magnifying glass between the hand, the bag, the ticket roll
 * and the passenger. They update payment flags, the money total and stats as they go. Update
 * drives the hover peek animations, and OnDisable puts held items back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Bag;
using Fight;
using Localization;
using Menus;
using Money;
using Passengers;
using Passengers.Items;
using Passengers.Items.Card;
using Passengers.Items.Cash;
using Passengers.Items.TravelPass;
using Stats;
using Tickets;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using Utils;

namespace Handing.Dialogue
{
    public class DialogueController : HandingState
    {
        /// <summary>
        /// Sockets give access to shared managers; the passenger manager both supplies the active
        /// passenger and is told which state to switch to next.
        /// </summary>
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private MoneyManagerSocket moneyManagerSocket;
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private LocalizationManagerSocket localizationManagerSocket;

        /// <summary>
        /// Parent object of the phrase panels, found in Awake; it is shown in OnEnable and hidden
        /// when handing starts or the component is disabled.
        /// </summary>
        private GameObject _phraseObject;

        [SerializeField] private Image phrasePanelDefault;
        [SerializeField] private Image phrasePanelAggressive;

        [SerializeField] private GameObject defaultLowerPanelControls;
        [SerializeField] private GameObject aggressiveLowerPanelControls;
        [SerializeField] private GameObject defaultAdditionalPanelControls;
        [SerializeField] private GameObject aggressiveAdditionalPanelControls;
        [SerializeField] private TMP_Text skipFightPriceTMP;
        /// <summary>
        /// Amount taken from the bag by SkipFight; it is also written into skipFightPriceTMP in
        /// Start.
        /// </summary>
        [SerializeField] private int skipFightPrice;

        [SerializeField] private GameObject controlsUI;
        /// <summary>
        /// Once TurnOffControlsUI sets this, OnEnable and the camera switch back from the bag no
        /// longer show controlsUI; nothing in this class clears it again.
        /// </summary>
        private bool _controlsUIOff;
        [SerializeField] private Image controlsStopAnnoyanceIcon;
        [SerializeField] private Image controlsFightIcon;
        [SerializeField] private Image controlsProceedIcon;
        [SerializeField] private Image controlsCancelIcon;

        [SerializeField] private Image stopAnnoyanceIcon;
        [SerializeField] private Image fightIcon;
        [SerializeField] private Image proceedIcon;
        [SerializeField] private Image cancelIcon;
        [SerializeField] private Image skipFightIcon;
        /// <summary>
        /// Put on an icon to show its action as unavailable; a null material sets the icon back to
        /// the default look.
        /// </summary>
        [SerializeField] private Material spriteGrayscaleMaterial;

        private Passenger _activePassenger;

        [SerializeField] private GameObject handObj;

        [SerializeField] private PlayerInput playerInput;

        [SerializeField] private TMP_Text currentDateTMP;
        [SerializeField] private GameObject currentDateIndicator;

        [SerializeField] private TMP_Text expectedChangeTMP;
        [SerializeField] private GameObject expectedChangeObject;

        [SerializeField] private TicketRoll ticketRoll;

        [SerializeField] private POS pos;
        [SerializeField] private KuliokUnit kuliok;

        [SerializeField] private HandingSounds soundsController;

        [SerializeField] private LocalizeStringEvent localizeEventDefault;
        [SerializeField] private LocalizeStringEvent localizeEventAggressive;

        [SerializeField] private FightController fightController;

        /// <summary>
        /// True while the travel pass lies at its idle spot beside the hand rather than in it; only
        /// then does hovering it play the peek animation.
        /// </summary>
        private bool _isTravelPassIdle;
        private RectTransform _travelPassRectTransform;
        private RectTransform _travelPassExtendedRectTransform;
        private RectTransform _travelPassSpaceRectTransform;
        private RectTransform _travelPassPrehistoricTransform;
        [SerializeField] private RectTransform travelPassIdleLocation;
        [SerializeField] private RectTransform travelPassHandLocation;
        /// <summary>
        /// Data of the last travel pass taken from the passenger, kept so TakeIdleTravelPass can
        /// put the same pass back in the hand; OnDisable clears it so the next passenger starts
        /// without one.
        /// </summary>
        private TravelPassEventArgs _travelPassEventArgs = null;

        /// <summary>
        /// When false, StartHandingStage always hides the magnifying glass.
        /// </summary>
        [SerializeField] private bool showMagnifyingGlass;
        private RectTransform _magnifyingGlassRectTransform;
        private bool _isMagnifyingGlassIdle = true;
        [SerializeField] private RectTransform magnifyingGlassIdleLocation;
        [SerializeField] private RectTransform magnifyingGlassHandLocation;

        [SerializeField] private InputActionReference cancelInteractionAction;

        [SerializeField] private PauseMenu pauseMenu;

        /// <summary>
        /// Bag total recorded when the handing stage starts, used by the achievement check in
        /// HandleCashRelease.
        /// </summary>
        private int _moneyAtDialogueStart;
        /// <summary>
        /// Set once change is handed to the passenger and not reset in this class.
        /// </summary>
        private bool _gaveChange;

        public Passenger ActivePassenger => _activePassenger;

        public bool GaveChange => _gaveChange;

        /// <summary>
        /// Awake subscribes to take events from the passenger manager, ticket roll and POS, and
        /// caches the RectTransforms of the hand's items that exist. The hover checks in Update and
        /// the take-idle methods use these transforms.
        /// </summary>
        private void Awake()
        {
            // The passenger manager can be absent, so cash and travel pass take events are only
            // wired when it exists.
            if (passengersManagerSocket.Instance != null)
            {
                passengersManagerSocket.Instance.OnCashTake += HandleCashTake;
                passengersManagerSocket.Instance.OnTravelPassTake += HandleTravelPassTake;
            }

            ticketRoll.ItemTaken += HandleTicketTake;
            pos.ItemTaken += HandlePOSTake;

            // Both phrase panels have to be assigned before the shared parent is looked up; the
            // same pair check is used to decide whether this instance shows the date.
            if (phrasePanelDefault && phrasePanelAggressive)
            {
                _phraseObject = phrasePanelDefault.transform.parent.gameObject;
            }

            if (handController.TravelPassObj != null)
            {
                _travelPassRectTransform = handController.TravelPassObj.GetComponent<RectTransform>();
            }
            if (handController.TravelPassExtendedObj != null)
            {
                _travelPassExtendedRectTransform = handController.TravelPassExtendedObj.GetComponent<RectTransform>();
            }
            if (handController.TravelPassSpaceObj != null)
            {
                _travelPassSpaceRectTransform = handController.TravelPassSpaceObj.GetComponent<RectTransform>();
            }
            if (handController.TravelPassPrehistoricObj != null)
            {
                _travelPassPrehistoricTransform = handController.TravelPassPrehistoricObj.GetComponent<RectTransform>();
            }
            if (handController.MagnifyingGlassObj != null)
            {
                _magnifyingGlassRectTransform = handController.MagnifyingGlassObj.GetComponent<RectTransform>();
            }

            // Rebuilds the date text when the language changes, so it follows the new locale.
            localizationManagerSocket.Instance.OnLocaleChanged += () =>
            {
                if (phrasePanelDefault && phrasePanelAggressive)
                {
                    currentDateTMP.text = passengersManagerSocket.Instance.GetCurrentDateString();
                }
            };
        }

        /// <summary>
        /// The cancel action is subscribed here and removed only in OnDestroy. It therefore keeps
        /// firing while this component is disabled, which is why CancelInteraction checks its own
        /// state first.
        /// </summary>
        private void Start()
        {
            cancelInteractionAction.action.performed += CancelInteraction;

            if (phrasePanelDefault && phrasePanelAggressive)
            {
                currentDateTMP.text = passengersManagerSocket.Instance.GetCurrentDateString();
            }

            if (skipFightPriceTMP)
            {
                skipFightPriceTMP.text = skipFightPrice.ToString();
            }
        }

        /// <summary>
        /// Each time the state is entered it reads the active passenger and sets up panels and icon
        /// materials from that passenger's flags. Example: a passenger with ReadyToFight true and
        /// HasWonFight false gets the aggressive panels, and the fight icon is grey only if
        /// CantBeFought is set.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            // The system cursor is hidden while this state is active.
            Cursor.visible = false;

            if (!_controlsUIOff)
            {
                controlsUI.SetActive(true);
            }

            // Every other method uses _activePassenger, so this read has to come before any input
            // or take event is handled.
            _activePassenger = passengersManagerSocket.Instance.GetActivePassenger();

            if (_activePassenger.ReadyToFight)
            {
                phrasePanelAggressive.gameObject.SetActive(true);
                phrasePanelDefault.gameObject.SetActive(false);

                defaultLowerPanelControls.SetActive(false);
                aggressiveLowerPanelControls.SetActive(true);

                defaultAdditionalPanelControls.SetActive(false);
                aggressiveAdditionalPanelControls.SetActive(true);
            }
            else
            {
                phrasePanelDefault.gameObject.SetActive(true);
                phrasePanelAggressive.gameObject.SetActive(false);

                defaultLowerPanelControls.SetActive(true);
                aggressiveLowerPanelControls.SetActive(false);

                defaultAdditionalPanelControls.SetActive(true);
                aggressiveAdditionalPanelControls.SetActive(false);
            }

            // After a won fight the fight, stop-annoyance and proceed icons are all greyed, and
            // the cancel and skip-fight icons keep whatever material they had before.
            if (_activePassenger.HasWonFight)
            {
                fightIcon.material = spriteGrayscaleMaterial;
                stopAnnoyanceIcon.material = spriteGrayscaleMaterial;
                proceedIcon.material = spriteGrayscaleMaterial;

                controlsFightIcon.material = spriteGrayscaleMaterial;
                controlsStopAnnoyanceIcon.material = spriteGrayscaleMaterial;
                controlsProceedIcon.material = spriteGrayscaleMaterial;
            }
            else
            {
                if (!_activePassenger.CantBeFought)
                {
                    fightIcon.material = null;
                    controlsFightIcon.material = null;
                }
                else
                {
                    fightIcon.material = spriteGrayscaleMaterial;
                    controlsFightIcon.material = spriteGrayscaleMaterial;
                }

                if (!_activePassenger.CantCancelInteraction)
                {
                    cancelIcon.material = null;
                    controlsCancelIcon.material = null;
                }
                else
                {
                    cancelIcon.material = spriteGrayscaleMaterial;
                    controlsCancelIcon.material = spriteGrayscaleMaterial;
                }

                if (_activePassenger.CantSkipFight)
                {
                    skipFightIcon.material = spriteGrayscaleMaterial;
                }
                else
                {
                    skipFightIcon.material = null;
                }

                proceedIcon.material = null;
                controlsProceedIcon.material = null;

                // Stop-annoyance is only offered while the passenger has an additional item that
                // is not yet fully deactivated, the same condition StopAnnoyance checks.
                if (!_activePassenger.HasAdditionalItem || _activePassenger.AdditionalItemFullyDeactivated)
                {
                    stopAnnoyanceIcon.material = spriteGrayscaleMaterial;
                    controlsStopAnnoyanceIcon.material = spriteGrayscaleMaterial;
                }
                else
                {
                    stopAnnoyanceIcon.material = null;
                    controlsStopAnnoyanceIcon.material = null;
                }
            }

            _phraseObject.SetActive(true);

            // Both localize events get the same phrase, so whichever panel is active shows the
            // passenger's current line.
            localizeEventDefault.StringReference = _activePassenger.GetLocalizedPhrase();
            localizeEventAggressive.StringReference = _activePassenger.GetLocalizedPhrase();
        }

        /// <summary>
        /// Every frame it blocks ticket taking while the hand holds something during handing. It
        /// also plays or stops the peek animation of the idle travel pass variant and the
        /// magnifying glass under the cursor.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (PauseMenu.IsPaused) return;

            if (_isHandingStage)
            {
                // Only set during handing; OnDisable clears the flag again.
                ticketRoll.ForbidInteraction = handController.HoldingAnything;
            }

            // One of four travel pass variants is used, chosen by route flags checked in the fixed
            // order prehistoric, space, extended, then default. The take, release and take-idle
            // methods check them in the same order so they all act on the same object.
            if (_activePassenger.Route.IsTravelPassPrehistoric)
            {
                if (_isTravelPassIdle && StaticUtils.IsPositionInsideRectTransform(handController.Position, _travelPassPrehistoricTransform))
                {
                    handController.TravelPassPrehistoricAnimator.SetBool("PeakLeft", true);
                }
                else if (handController.TravelPassPrehistoricAnimator.enabled && handController.TravelPassPrehistoricAnimator.GetBool("PeakLeft"))
                {
                    handController.TravelPassPrehistoricAnimator.SetBool("PeakLeft", false);
                }
            }
            else if (_activePassenger.Route.IsTravelPassSpace)
            {
                if (_isTravelPassIdle && StaticUtils.IsPositionInsideRectTransform(handController.Position, _travelPassSpaceRectTransform))
                {
                    handController.TravelPassSpaceAnimator.SetBool("PeakLeft", true);
                }
                else if (handController.TravelPassSpaceAnimator.enabled && handController.TravelPassSpaceAnimator.GetBool("PeakLeft"))
                {
                    handController.TravelPassSpaceAnimator.SetBool("PeakLeft", false);
                }
            }
            else if (_activePassenger.Route.IsTravelPassExtended)
            {
                if (_isTravelPassIdle && StaticUtils.IsPositionInsideRectTransform(handController.Position, _travelPassExtendedRectTransform))
                {
                    handController.TravelPassExtendedAnimator.SetBool("PeakLeft", true);
                }
                else if (handController.TravelPassExtendedAnimator.enabled && handController.TravelPassExtendedAnimator.GetBool("PeakLeft"))
                {
                    handController.TravelPassExtendedAnimator.SetBool("PeakLeft", false);
                }
            }
            else
            {
                if (_isTravelPassIdle && StaticUtils.IsPositionInsideRectTransform(handController.Position, _travelPassRectTransform))
                {
                    handController.TravelPassAnimator.SetBool("PeakLeft", true);
                }
                else if (handController.TravelPassAnimator.enabled && handController.TravelPassAnimator.GetBool("PeakLeft"))
                {
                    handController.TravelPassAnimator.SetBool("PeakLeft", false);
                }
            }

            // The magnifying glass peeks under the same conditions as the travel pass: idle and
            // under the cursor.
            if (_isMagnifyingGlassIdle && StaticUtils.IsPositionInsideRectTransform(handController.Position, _magnifyingGlassRectTransform))
            {
                handController.MagnifyingGlassAnimator.SetBool("PeakLeft", true);
            }
            else
            {
                if (handController.MagnifyingGlassAnimator.enabled && handController.MagnifyingGlassAnimator.GetBool("PeakLeft"))
                {
                    handController.MagnifyingGlassAnimator.SetBool("PeakLeft", false);
                }
            }
        }

        /// <summary>
        /// Cancel input handler. Because of its lasting subscription it has to ignore calls while
        /// the component is disabled, inactive or destroyed, while paused, or when the passenger
        /// forbids cancelling.
        /// </summary>
        public void CancelInteraction(InputAction.CallbackContext context)
        {
            if (!context.performed) return;

            // Unity's overloaded equality reports a destroyed component as null, so this drops
            // callbacks that arrive after destruction.
            if (this == null) return;
            if (this != null && !enabled) return;

            if (PauseMenu.IsPaused) return;

            if (_activePassenger.CantCancelInteraction) return;
            if (!gameObject.activeInHierarchy) return;

            // The device that fired the action decides which path the coroutine takes.
            StartCoroutine(CancelInteractionConsideringPause(context.control.device is Gamepad));
        }

        /// <summary>
        /// On keyboard or mouse it raises the pause menu's PauseProcessing flag and waits until
        /// that flag is cleared before ending the dialogue. On a gamepad it ends the dialogue at
        /// once. In both cases regular state is entered with false.
        /// </summary>
        private IEnumerator CancelInteractionConsideringPause(bool isGamepad)
        {
            if (!isGamepad)
            {
                pauseMenu.PauseProcessing = true;

                yield return new WaitUntil(() => !pauseMenu.PauseProcessing);
            }

            passengersManagerSocket.Instance.ActivateRegularState(false);
        }

        /// <summary>
        /// Proceed input handler with two roles. During handing it ends the dialogue through
        /// ActivateRegularState(true), unless cancelling is forbidden. Before handing it starts a
        /// fight if the passenger is ready to fight, or starts handing otherwise.
        /// </summary>
        public void Proceed(InputAction.CallbackContext context)
        {
            if (!enabled) return;
            if (!context.performed) return;

            if (PauseMenu.IsPaused) return;

            if (_isHandingStage)
            {
                if (_activePassenger.CantCancelInteraction) return;

                passengersManagerSocket.Instance.ActivateRegularState(true);

                return;
            }

            // A passenger who has already lost a fight is not moved on by proceed while still in
            // dialogue.
            if (_activePassenger.HasWonFight) return;

            if (_activePassenger.ReadyToFight)
            {
                passengersManagerSocket.Instance.ActivateFightState(_activePassenger);
            }
            else
            {
                StartHandingStage();
            }

            // Runs after either the fight branch or the handing branch.
            _activePassenger.TryTemporarilyDeactivateAdditionalItem();
        }

        /// <summary>
        /// Fight input handler. It only works while the passenger is calm, fightable and not yet
        /// beaten, and it then turns the passenger aggressive.
        /// </summary>
        public void Fight(InputAction.CallbackContext context)
        {
            if (!enabled) return;
            if (!context.performed) return;

            if (PauseMenu.IsPaused) return;

            if (_activePassenger.HasWonFight) return;

            if (_activePassenger.ReadyToFight) return;

            if (_activePassenger.CantBeFought) return;

            StartCoroutine(PrepareToFightDelayed());
        }

        /// <summary>
        /// Waits one frame before marking the passenger ready to fight and re-initialising the
        /// dialogue, so the change lands on the next frame rather than inside the input callback.
        /// </summary>
        private IEnumerator PrepareToFightDelayed()
        {
            yield return null;

            _activePassenger.SetReadyToFight();
            _activePassenger.InitializeDialogue(false);
        }

        /// <summary>
        /// Stop-annoyance input handler. It fully deactivates the passenger's additional item and
        /// restarts the dialogue, under the same availability rule that greys the icon in OnEnable.
        /// </summary>
        public void StopAnnoyance(InputAction.CallbackContext context)
        {
            if (!enabled) return;
            if (!context.performed) return;

            if (PauseMenu.IsPaused) return;

            if (_activePassenger.HasWonFight) return;

            if (!_activePassenger.HasAdditionalItem || _activePassenger.AdditionalItemFullyDeactivated) return;

            if (_activePassenger.ReadyToFight) return;

            _activePassenger.FullyDeactivateAdditionalItem();
            _activePassenger.InitializeDialogue(false);
        }

        /// <summary>
        /// Pays skipFightPrice to calm an aggressive passenger. Example: with a price of 50 and 40
        /// in the bag, it plays the not-enough sound and flashes the price; with 60 in the bag, 50
        /// is deducted and the passenger goes back to normal dialogue.
        /// </summary>
        public void SkipFight(InputAction.CallbackContext context)
        {
            if (!enabled) return;
            if (!context.performed) return;

            if (PauseMenu.IsPaused) return;

            if (!_activePassenger.ReadyToFight) return;

            if (_activePassenger.CantSkipFight) return;

            if (moneyManagerSocket.Instance.TotalAmount < skipFightPrice)
            {
                soundsController.PlayNotEnoughMoneySound();
                StartCoroutine(ChangeColorOnNotEnough());
                return;
            }
            
            moneyManagerSocket.Instance.DeductAmountFromBag(skipFightPrice);

            _activePassenger.UnsetReadyToFight();
            _activePassenger.InitializeDialogue(false);
        }

        /// <summary>
        /// Waits for the red tint to finish over 0.25 s, then starts a 0.2 s fade back to white.
        /// </summary>
        private IEnumerator ChangeColorOnNotEnough()
        {
            yield return StartCoroutine(StaticUtils.ChangeTMPColor(skipFightPriceTMP, Color.red, 0.25f));
            StartCoroutine(StaticUtils.ChangeTMPColor(skipFightPriceTMP, Color.white, 0.2f));
        }

        /// <summary>
        /// Enters handing. It switches off the bag colliders, records the bag total, tells the
        /// passenger to start handing, and hides the phrase panels. It then shows the expected
        /// change and the magnifying glass when they apply.
        /// </summary>
        protected override void StartHandingStage()
        {
            base.StartHandingStage();

            bag.TurnOffColliders();
            _moneyAtDialogueStart = moneyManagerSocket.Instance.TotalAmount;

            _activePassenger.StartHandingStage();
            _phraseObject.SetActive(false);

            phrasePanelDefault.gameObject.SetActive(false);
            phrasePanelAggressive.gameObject.SetActive(false);

            // A passenger who has already paid, for real or with fake cash, shows the remaining
            // change right away.
            if (_activePassenger.HasPaid || _activePassenger.HasPaidFake)
            {
                RenderExpectedChange();
            }

            // The magnifying glass is only offered for cash or fake cash payments that have not
            // been paid yet; in every other case it is hidden.
            if (showMagnifyingGlass)
            {
                if (_activePassenger.PaymentType == PaymentTypes.Cash || _activePassenger.PaymentType == PaymentTypes.CashFake)
                {
                    if (!_activePassenger.HasPaid && !_activePassenger.HasPaidFake)
                    {
                        handController.MagnifyingGlassObj.SetActive(true);
                        handController.MagnifyingGlassAnimator.SetTrigger("AppearAtSide");
                    }
                    else
                    {
                        handController.MagnifyingGlassObj.SetActive(false);
                    }
                }
                else
                {
                    handController.MagnifyingGlassObj.SetActive(false);
                }
            }
            else
            {
                handController.MagnifyingGlassObj.SetActive(false);
            }
        }

        /// <summary>
        /// Leaves handing on the passenger side and hides the change counter when one is assigned.
        /// </summary>
        protected override void StopHandingStage()
        {
            base.StopHandingStage();

            _activePassenger.StopHandingStage();

            if (expectedChangeObject) HideExpectedChange();
        }

        /// <summary>
        /// Switches between the bag camera and the regular camera by setting Cinemachine
        /// priorities; the camera with the higher priority becomes live. The bag view opens when
        /// the cursor is in the lower screen and the glass is not held. Holding the glass, or
        /// moving to the upper screen, brings back the regular view.
        /// </summary>
        protected override void ManageCamerasTransition()
        {
            if (!handController.HoldingMagnifyingGlass && !_isBagViewOn && IsMouseInLowerScreen())
            {
                regularVirtualCam.Priority = 0;
                bagVirtualCam.Priority = 1;
                _isBagViewOn = true;

                controlsUI.SetActive(false);

                // In bag view only the bag takes hits: the kuliok and the passenger's handing
                // colliders are switched off.
                bag.TurnOnColliders();
                kuliok.TurnOffCollider();
                _activePassenger.TurnOffHandingColliders();

                // With a gamepad the cursor glides to the vertical middle of the screen over 0.2 s
                // and keeps its x. Example: on a 1080-pixel-high screen it moves to y = 540.
                if (playerInput.currentControlScheme == "Gamepad")
                {
                    StartCoroutine(handController.SetCursorPositionSmoothly(new Vector2(handController.Position.x, Screen.height / 2f), 0.2f));
                }
            }
            else if (handController.HoldingMagnifyingGlass || (_isBagViewOn && IsMouseInUpperScreen()))
            {
                regularVirtualCam.Priority = 1;
                bagVirtualCam.Priority = 0;
                _isBagViewOn = false;

                if (!_controlsUIOff)
                {
                    controlsUI.SetActive(true);
                }

                bag.TurnOffColliders();
                _activePassenger.TurnOnHandingColliders();

                if (playerInput.currentControlScheme == "Gamepad")
                {
                    StartCoroutine(handController.SetCursorPositionSmoothly(new Vector2(handController.Position.x, Screen.height / 2f), 0.2f));
                }
            }
        }

        /// <summary>
        /// Puts the passenger's bills in the hand and marks them as coming from the passenger. It
        /// also enables the bag's box collider, which HandleCashRelease reads to decide where the
        /// bills go.
        /// </summary>
        private void HandleCashTake(object sender, CashEventArgs e)
        {
            if (!handController.CanHoldCash) return;
            if (!enabled) return;

            handController.AddCashToHand(e.Bills);
            handController.IsCashFromPassenger = true;

            bag.BoxCollider.enabled = true;
            _activePassenger.HideItem(null);
        }

        /// <summary>
        /// Settles bills dropped by the hand, in three cases. While a cash payment is still open,
        /// bills dropped on the outlined bag are accepted. Otherwise, bills dropped on the
        /// passenger's outlined hand count as change. In every other case the bills go back into
        /// the bag's pockets.
        /// </summary>
        public void HandleCashRelease(List<Bill> bills)
        {
            if (!_activePassenger.HasPaid && !_activePassenger.HasPaidFake && (_activePassenger.PaymentType == PaymentTypes.Cash || _activePassenger.PaymentType == PaymentTypes.CashFake))
            {
                // Dropping on the bag counts as payment. Real cash adds its total to the money
                // earned, e.g. bills of 20 and 10 add 30, and goes into the pockets. Fake cash
                // only sets HasPaidFake and is not added.
                if (bag.IsOutlined)
                {
                    soundsController.PlayPutCashIntoBagSound();

                    if (_activePassenger.PaymentType != PaymentTypes.CashFake)
                    {
                        moneyManagerSocket.Instance.AddMoneyEarned(bills.Select(b => b.Value).Sum());
                    }

                    _activePassenger.HideItem(null);

                    if (_activePassenger.PaymentType != PaymentTypes.CashFake)
                    {
                        bag.AddToPockets(bills);

                        _activePassenger.HasPaid = true;
                    }
                    else
                    {
                        _activePassenger.HasPaidFake = true;
                    }

                    // Switching on the passenger's hand collider lets change or a ticket be
                    // dropped on it next.
                    _activePassenger.PassengerHand.TurnOnCollider();

                    _activePassenger.ExpectedChange = _activePassenger.ExpectedChange;
                    RenderExpectedChange();

                    if (showMagnifyingGlass)
                    {
                        handController.MagnifyingGlassObj.SetActive(false);
                    }
                }
                else
                {
                    // Dropped outside the bag, so the cash is shown in the passenger's hand again.
                    _activePassenger.RenderItem();
                }

                // A disabled box collider leads to the bills going into the pockets; an enabled
                // one is switched off again.
                if (!bag.BoxCollider.enabled)
                {
                    bag.AddToPockets(bills);
                }
                else
                {
                    bag.BoxCollider.enabled = false;
                }
            } else if (_activePassenger.PassengerHand.IsOutlined)
            {
                soundsController.PlayGiveCashToPassengerSound();

                // The achievement is granted when this hand-over empties the bag after the stage
                // began with more than 100, e.g. starting with 150 and handing all of it over.
                if (moneyManagerSocket.Instance.TotalAmount == 0 && _moneyAtDialogueStart > 100)
                {
                    SteamManager.Instance.UnlockAchievement("ACH_ALL_CASH_TO_PASSENGER");
                }

                _gaveChange = true;
                // Change lowers what the passenger still expects. Example: with 30 expected,
                // giving a 20 leaves 10 on the counter, and a further 10 hides it.
                _activePassenger.ExpectedChange -= bills.Select(b => b.Value).Sum();

                RenderExpectedChange();
            }
            else
            {
                bag.AddToPockets(bills);
            }
        }

        /// <summary>
        /// Shows the remaining change, or hides the counter once it reaches zero or less.
        /// </summary>
        private void RenderExpectedChange()
        {
            if (_activePassenger.ExpectedChange <= 0)
            {
                HideExpectedChange();
                return;
            }

            expectedChangeObject.SetActive(true);
            expectedChangeTMP.text = _activePassenger.ExpectedChange.ToString();
        }

        private void HideExpectedChange()
        {
            expectedChangeObject.SetActive(false);
        }

        /// <summary>
        /// Taking a ticket moves one from the roll to the hand at once; HandleTicketRelease or
        /// OnDisable gives it back if it is not handed over.
        /// </summary>
        private void HandleTicketTake(object sender, EventArgs e)
        {
            if (!handController.CanHoldTickets) return;
            if (!enabled) return;

            handController.AddTicketToHand();
            ticketRoll.AddTickets(-1);
        }

        /// <summary>
        /// A ticket dropped on the outlined passenger hand is issued, and for a correct travel pass
        /// that also counts as payment. Any other drop returns it to the roll.
        /// </summary>
        public void HandleTicketRelease()
        {
            if (_activePassenger.PassengerHand.IsOutlined)
            {
                soundsController.PlayGiveTicketsToPassengerSound();
                _activePassenger.GotTicket = true;

                if (_activePassenger.PaymentType == PaymentTypes.TravelPassCorrect)
                {
                    _activePassenger.HasPaid = true;
                }

                // Stats are only counted when the stats manager exists, and issuing a ticket to a
                // scammer counts twice: once overall and once in the scammer count.
                if (statsManagerSocket?.Instance != null)
                {
                    statsManagerSocket.Instance.TicketsIssued += 1;

                    if (_activePassenger.IsScammer)
                    {
                        statsManagerSocket.Instance.TicketsIssuedToScammers += 1;
                    }
                }
            }
            else
            {
                ticketRoll.AddTickets(1);
            }
        }

        /// <summary>
        /// Moves the POS terminal into the hand and hides it from its stand; RenderItem in
        /// HandlePOSRelease shows it there again.
        /// </summary>
        private void HandlePOSTake(object sender, EventArgs e)
        {
            if (!handController.CanHoldPOS) return;

            handController.AddPOSToHand();
            pos.HideItem(null);
        }

        /// <summary>
        /// Scanning only does something when the POS is dropped on the passenger's outlined item.
        /// An unpaid card payment is completed and the passenger hand is enabled; an invalid card
        /// fails and flashes. The terminal then goes back to its stand in every case.
        /// </summary>
        public void HandlePOSRelease()
        {
            if (!_activePassenger.HasPaid && (_activePassenger.PaymentType == PaymentTypes.Card))
            {
                if (_activePassenger.Item.IsOutlined)
                {
                    soundsController.PlayScanWithPOSSound();
                    _activePassenger.HideItem(null);
                    _activePassenger.HasPaid = true;
                    _activePassenger.PassengerHand.TurnOnCollider();
                }
            }
            else if (_activePassenger.PaymentType == PaymentTypes.CardInvalid)
            {
                if (_activePassenger.Item.IsOutlined)
                {
                    soundsController.PlayScanWithPOSFailSound();

                    _activePassenger.RenderItem();
                    // For a CardInvalid payment the passenger's item is used as a CardUnit to play
                    // its invalid feedback.
                    StartCoroutine((_activePassenger.Item as CardUnit).ChangeColorOnInvalid());
                    (_activePassenger.Item as CardUnit).ShowInvalidCanvas();
                }
            }

            pos.RenderItem();
        }

        /// <summary>
        /// Puts the passenger's travel pass into the hand and shows the current date next to it.
        /// The args are stored for TakeIdleTravelPass, and ShowedTravelPass is set.
        /// </summary>
        private void HandleTravelPassTake(object sender, TravelPassEventArgs e)
        {
            if (!handController.CanHoldTravelPass) return;
            if (!enabled) return;

            _isTravelPassIdle = false;

            if (_activePassenger.Route.IsTravelPassPrehistoric)
            {
                handController.TravelPassPrehistoricObj.transform.SetParent(handObj.transform);
                // As the first child of the hand object it is drawn before, and so behind, the
                // hand's other UI children.
                handController.TravelPassPrehistoricObj.transform.SetAsFirstSibling();
                handController.TravelPassPrehistoricObj.transform.position = travelPassHandLocation.position;
            }
            else if (_activePassenger.Route.IsTravelPassSpace)
            {
                handController.TravelPassSpaceObj.transform.SetParent(handObj.transform);
                handController.TravelPassSpaceObj.transform.SetAsFirstSibling();
                handController.TravelPassSpaceObj.transform.position = travelPassHandLocation.position;
            }
            else if (_activePassenger.Route.IsTravelPassExtended)
            {
                handController.TravelPassExtendedObj.transform.SetParent(handObj.transform);
                handController.TravelPassExtendedObj.transform.SetAsFirstSibling();
                handController.TravelPassExtendedObj.transform.position = travelPassHandLocation.position;
            }
            else
            {
                handController.TravelPassObj.transform.SetParent(handObj.transform);
                handController.TravelPassObj.transform.SetAsFirstSibling();
                handController.TravelPassObj.transform.position = travelPassHandLocation.position;
            }

            handController.AddTravelPassToHand(
                e.FullName,
                e.DateOfBirth,
                e.AvatarPhoto,
                e.ExpireDate,
                e.Sex,
                e.AgeGroup,
                e.PassengerType,
                e.AllowedItems
            );

            _activePassenger.HideItem(null);
            _activePassenger.ShowedTravelPass = true;
            _activePassenger.PassengerHand.TurnOnCollider();

            _travelPassEventArgs = e;

            currentDateIndicator.SetActive(true);
        }

        /// <summary>
        /// Puts the travel pass back to its idle spot under the hand's parent and replays its
        /// appear animation. This makes it available again to the hover peek in Update and to
        /// TakeIdleTravelPass.
        /// </summary>
        public void HandleTravelPassRelease()
        {
            _isTravelPassIdle = true;

            if (_activePassenger.Route.IsTravelPassPrehistoric)
            {
                handController.TravelPassPrehistoricObj.transform.SetParent(handObj.transform.parent);
                handController.TravelPassPrehistoricObj.transform.SetAsFirstSibling();
                handController.TravelPassPrehistoricObj.transform.position = travelPassIdleLocation.position;
            }
            else if (_activePassenger.Route.IsTravelPassSpace)
            {
                handController.TravelPassSpaceObj.transform.SetParent(handObj.transform.parent);
                handController.TravelPassSpaceObj.transform.SetAsFirstSibling();
                handController.TravelPassSpaceObj.transform.position = travelPassIdleLocation.position;
            }
            else if (_activePassenger.Route.IsTravelPassExtended)
            {
                handController.TravelPassExtendedObj.transform.SetParent(handObj.transform.parent);
                handController.TravelPassExtendedObj.transform.SetAsFirstSibling();
                handController.TravelPassExtendedObj.transform.position = travelPassIdleLocation.position;
            }
            else
            {
                handController.TravelPassObj.transform.SetParent(handObj.transform.parent);
                handController.TravelPassObj.transform.SetAsFirstSibling();
                handController.TravelPassObj.transform.position = travelPassIdleLocation.position;
            }

            if (_activePassenger.Route.IsTravelPassPrehistoric)
            {
                handController.TravelPassPrehistoricAnimator.SetTrigger("AppearAtSide");
            }
            else if (_activePassenger.Route.IsTravelPassSpace)
            {
                handController.TravelPassSpaceAnimator.SetTrigger("AppearAtSide");
            }
            else if (_activePassenger.Route.IsTravelPassExtended)
            {
                handController.TravelPassExtendedAnimator.SetTrigger("AppearAtSide");
            }
            else
            {
                handController.TravelPassAnimator.SetTrigger("AppearAtSide");
            }
            currentDateIndicator.SetActive(false);
        }

        /// <summary>
        /// Puts the magnifying glass into the hand at the hand spot's position and rotation, and
        /// tells the hand whether the cash being checked is fake.
        /// </summary>
        public void HandleMagnifyingGlassTake()
        {
            if (!handController.CanHoldMagnifyingGlass) return;

            _isMagnifyingGlassIdle = false;

            handController.MagnifyingGlassObj.transform.SetParent(handObj.transform);
            handController.MagnifyingGlassObj.transform.SetAsFirstSibling();
            handController.MagnifyingGlassObj.transform.position = magnifyingGlassHandLocation.position;
            handController.MagnifyingGlassObj.transform.rotation = magnifyingGlassHandLocation.rotation;

            handController.AddMagnifyingGlassToHand(_activePassenger.PaymentType == PaymentTypes.CashFake);
        }

        /// <summary>
        /// Puts the magnifying glass back at its idle spot and rotation, where Update can animate
        /// its peek again.
        /// </summary>
        public void HandleMagnifyingGlassRelease()
        {
            _isMagnifyingGlassIdle = true;

            handController.MagnifyingGlassObj.transform.SetParent(handObj.transform.parent);
            handController.MagnifyingGlassObj.transform.SetAsFirstSibling();
            handController.MagnifyingGlassObj.transform.position = magnifyingGlassIdleLocation.position;
            handController.MagnifyingGlassObj.transform.rotation = magnifyingGlassIdleLocation.rotation;

            handController.MagnifyingGlassAnimator.SetTrigger("AppearAtSide");
        }

        /// <summary>
        /// Takes the idle travel pass back into the hand. This needs a pass already taken this
        /// dialogue, the cursor over that pass variant's rect, and a hand that can hold it. It
        /// reuses the stored args instead of asking the passenger again.
        /// </summary>
        public void TakeIdleTravelPass(InputAction.CallbackContext context)
        {
            if (!enabled) return;
            if (!context.performed) return;

            if (PauseMenu.IsPaused) return;

            if (_travelPassEventArgs == null) return;

            if (_activePassenger.Route.IsTravelPassPrehistoric)
            {
                if (!StaticUtils.IsPositionInsideRectTransform(handController.Position, _travelPassPrehistoricTransform)) return;
            }
            else if (_activePassenger.Route.IsTravelPassSpace)
            {
                if (!StaticUtils.IsPositionInsideRectTransform(handController.Position, _travelPassSpaceRectTransform)) return;
            }
            else if (_activePassenger.Route.IsTravelPassExtended)
            {
                if (!StaticUtils.IsPositionInsideRectTransform(handController.Position, _travelPassExtendedRectTransform)) return;
            }
            else
            {
                if (!StaticUtils.IsPositionInsideRectTransform(handController.Position, _travelPassRectTransform)) return;
            }

            if (!handController.CanHoldTravelPass) return;

            _isTravelPassIdle = false;

            if (_activePassenger.Route.IsTravelPassPrehistoric)
            {
                handController.TravelPassPrehistoricObj.transform.SetParent(handObj.transform);
                handController.TravelPassPrehistoricObj.transform.SetAsFirstSibling();
                handController.TravelPassPrehistoricObj.transform.position = travelPassHandLocation.position;
            }
            else if (_activePassenger.Route.IsTravelPassSpace)
            {
                handController.TravelPassSpaceObj.transform.SetParent(handObj.transform);
                handController.TravelPassSpaceObj.transform.SetAsFirstSibling();
                handController.TravelPassSpaceObj.transform.position = travelPassHandLocation.position;
            }
            else if (_activePassenger.Route.IsTravelPassExtended)
            {
                handController.TravelPassExtendedObj.transform.SetParent(handObj.transform);
                handController.TravelPassExtendedObj.transform.SetAsFirstSibling();
                handController.TravelPassExtendedObj.transform.position = travelPassHandLocation.position;
            }
            else
            {
                handController.TravelPassObj.transform.SetParent(handObj.transform);
                handController.TravelPassObj.transform.SetAsFirstSibling();
                handController.TravelPassObj.transform.position = travelPassHandLocation.position;
            }

            handController.AddTravelPassToHand(
                _travelPassEventArgs.FullName,
                _travelPassEventArgs.DateOfBirth,
                _travelPassEventArgs.AvatarPhoto,
                _travelPassEventArgs.ExpireDate,
                _travelPassEventArgs.Sex,
                _travelPassEventArgs.AgeGroup,
                _travelPassEventArgs.PassengerType,
                _travelPassEventArgs.AllowedItems
            );

            currentDateIndicator.SetActive(true);
        }

        /// <summary>
        /// Takes the idle magnifying glass, but only when its object is active, so when
        /// StartHandingStage has not shown it this input does nothing.
        /// </summary>
        public void TakeIdleMagnifyingGlass(InputAction.CallbackContext context)
        {
            if (!enabled) return;
            if (!context.performed) return;

            if (PauseMenu.IsPaused) return;

            if (!handController.MagnifyingGlassObj.activeSelf) return;

            if (!StaticUtils.IsPositionInsideRectTransform(handController.Position, _magnifyingGlassRectTransform)) return;

            if (!handController.CanHoldMagnifyingGlass) return;

            _isMagnifyingGlassIdle = false;

            handController.MagnifyingGlassObj.transform.SetParent(handObj.transform);
            handController.MagnifyingGlassObj.transform.SetAsFirstSibling();
            handController.MagnifyingGlassObj.transform.position = magnifyingGlassHandLocation.position;
            handController.MagnifyingGlassObj.transform.rotation = magnifyingGlassHandLocation.rotation;

            handController.AddMagnifyingGlassToHand(_activePassenger.PaymentType == PaymentTypes.CashFake);
        }

        /// <summary>
        /// _activePassenger is first set in OnEnable, so a call made before that does nothing.
        /// </summary>
        public void PassengerTryStopDialogue()
        {
            if (_activePassenger == null) return;

            _activePassenger.TryStopDialogue();
        }

        /// <summary>
        /// Hides the controls overlay for good; OnEnable and camera transitions check
        /// _controlsUIOff and leave it hidden.
        /// </summary>
        public void TurnOffControlsUI()
        {
            controlsUI.SetActive(false);
            _controlsUIOff = true;
        }

        /// <summary>
        /// Puts things back before leaving the state. Bills not taken from the passenger return to
        /// the pockets, the POS returns to its stand, and a held ticket returns to the roll. After
        /// the base cleanup the travel pass data, date indicator, magnifying glass, phrase panel
        /// and colliders are reset for the next passenger.
        /// </summary>
        protected override void OnDisable()
        {
            if (!handController.IsCashFromPassenger)
            {
                bag.AddToPockets(handController.HandBills);
            }

            if (pos.gameObject.activeInHierarchy)
            {
                pos.RenderItem();
            }

            if (handController.HoldingTicket)
            {
                ticketRoll.AddTickets(1);
            }

            if (controlsUI != null)
            {
                controlsUI.SetActive(false);
            }

            // The base cleanup runs after the held items have been read from the hand controller.
            base.OnDisable();

            ticketRoll.ForbidInteraction = false;
            _travelPassEventArgs = null;

            _isTravelPassIdle = false;
            if (currentDateIndicator != null)
            {
                currentDateIndicator.SetActive(false);
            }

            _isMagnifyingGlassIdle = true;
            handController.MagnifyingGlassObj.transform.SetParent(handObj.transform.parent);
            handController.MagnifyingGlassObj.transform.SetAsFirstSibling();
            handController.MagnifyingGlassObj.transform.position = magnifyingGlassIdleLocation.position;
            handController.MagnifyingGlassObj.transform.rotation = magnifyingGlassIdleLocation.rotation;

            if (_phraseObject) _phraseObject.SetActive(false);

            bag.TurnOffColliders();
            _activePassenger.PassengerHand.TurnOffCollider();
        }

        /// <summary>
        /// Removes the lasting cancel subscription made in Start, so the action no longer calls
        /// into this object.
        /// </summary>
        private void OnDestroy()
        {
            cancelInteractionAction.action.performed -= CancelInteraction;
        }
    }
}

/*
 * Holds one passenger's state and reacts to the player, the bus and the sudden-rules manager,
 * raising events for the passengers manager and other listeners. The setters for payment, change,
 * ticket and travel pass each run UpdateServedState, which turns the flags into a served or
 * unserved event, or a one-time scammer-served event. While the passenger is aboard, Update turns
 * it toward whoever is talking to or checking it, detects a ragdoll leaving the bus, grows
 * discontent when no ticket is held and tries to steal money in the dark. Bus trigger enter and
 * exit set the in-bus state, and leaving ends in a kick-out or an arrival followed by a delayed
 * removal. Interaction and inspector checks both stop movement through StopMoving, and
 * ResumeMoving gives it back only when neither is still active.
 */
using System;
using Passengers.AdditionalItems;
using UnityEngine;
using UnityEngine.Localization;
using Utils;
using Random = UnityEngine.Random;
using System.Collections;
using Passengers.Items;
using Passengers.Items.Cash;
using Passengers.Items.TravelPass;

namespace Passengers
{
    /// <summary>
    /// Values are explicit because Unity serializes enum fields as their integer value, so
    /// renumbering would remap values already stored in assets.
    /// </summary>
    [Serializable]
    public enum AdditionalItem
    {
        /// <summary>
        /// Zero is the default of an unassigned field, so a passenger given no item reads as None.
        /// </summary>
        None = 0,
        Beer = 1,
        Speaker = 2,
        Torba = 3,
        Guitar = 4,
        Cane = 5,
        Baby = 6,
        Baban = 7,
        Jin = 8,
        Chicken = 9,
        AnimalFeedBag = 10,
        PicklesJar = 11,
        LeafBlower = 12,
        SmallUmbrella = 13,
        BeachBall = 14,
        Sunscreen = 15,
        Trident = 16,
        CornBucket = 17,
        Mouthwash = 18,
        OxygenTank = 19,
        TubeBorsch = 20,
        BlackHoleBag = 21,
        TeleportRemote = 22,
        Club = 23,
        DinoEgg = 24,
        ToxicFlower = 25,
        Torch = 26,
        Spear = 27,
        CrabBucket = 28,
        Pufferfish = 29,
        JellyfishJar = 30,
        SeaUrchin = 31,
        ReefBlower = 32,
    }
    
    /// <summary>
    /// Unset comes first in these enums, so an unassigned field defaults to Unset.
    /// </summary>
    [Serializable]
    public enum PassengerTypes { Unset, Human, Alien, Robot, Fishman, Crustacean }

    [Serializable]
    public enum DesireToSit { Unset, Stand, Sit }

    [Serializable]
    public enum Sex { Male, Female }

    [Serializable]
    public enum AgeGroups { Unset, Child, Adult, Older }

    /// <summary>
    /// IsScammer treats None, TravelPassIncorrect, CardInvalid and CashFake as scamming, and the
    /// rest as honest. Only Cash and CashFake make the passenger wait for change (IsCashType).
    /// </summary>
    [Serializable]
    public enum PaymentTypes
    {
        Unset,
        Cash,
        Card,
        None,
        TravelPassCorrect,
        TravelPassIncorrect,
        CardInvalid,
        CashFake
    }
    
    [Serializable]
    public enum PayingMethods { Unset, Avoid, Immediate, Wait }

    [Serializable]
    public enum RouteType
        { None, Suburbs, Countryside, Beach, Space, Prehistoric, Underwater }

    /// <summary>
    /// A rider: who they are, how they pay, what they still need (payment, change, ticket), how
    /// discontent they are, and their fight, status effects and extra item. The manager fills in
    /// the data right after Instantiate; the items that depend on it are created in Start.
    /// Served rule (non-scammers): HasPaid, GotChange and GotTicket all true. Scammers
    /// (None, TravelPassIncorrect, CardInvalid, CashFake) are never served; giving them a ticket
    /// raises OnScammerWasServed instead.
    /// </summary>
    public class Passenger : NPCs.InteractableNPC
    {
        /// <summary>
        /// Sockets reach the shared managers through Instance. Several calls below use the
        /// passengers manager's Instance directly, so that manager must exist before interaction,
        /// the bus or removal happen.
        /// </summary>
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private Money.MoneyManagerSocket moneyManagerSocket;
        [SerializeField] private SuddenRules.SuddenRulesManagerSocket suddenRulesManagerSocket;
        [SerializeField] private PassengerAI aiController;
        [SerializeField] private PassengerAnimations animationsController;
        [SerializeField] private PassengerFight fightController;
        [SerializeField] private PassengerSounds soundsController;
        [SerializeField] private PassengerParticles particlesController;
        [SerializeField] private PassengerPhrase phrase;
        [SerializeField] private Utils.Ragdolls.PassengerRagdollController ragdollController;
        [SerializeField] private PassengerHand passengerHand;
        [SerializeField] private Rigidbody rb;
        [SerializeField] private Transform lookAtLevel;
        [SerializeField] private float interactionDistance;
        /// <summary>
        /// Used as the maximum angle per second for Vector3.RotateTowards in Update, which takes
        /// the step in radians.
        /// </summary>
        [SerializeField] private float rotateSpeed;
        [SerializeField] private Transform itemSpawnLocation;
        [SerializeField] private Transform additionalItemSpawnLocation;
        /// <summary>
        /// Hidden in Start and shown or hidden later by SetRulebreakerIcon.
        /// </summary>
        [SerializeField] private GameObject rulebreakerIcon;
        [SerializeField] private GameObject fliesCloudPrefab;
        [SerializeField] private Transform fliesCloudLocation;
        /// <summary>
        /// Layers whose colliders count as the bus in OnTriggerEnter and OnTriggerExit, tested with
        /// one bit per layer.
        /// </summary>
        [SerializeField] private LayerMask busMask;
        /// <summary>
        /// Discontent gained per second while aboard without a ticket.
        /// </summary>
        [SerializeField] private float discontentPerSecond = .01f;
        /// <summary>
        /// Taken off each time the passenger becomes served. With the default .2, a discontent of
        /// .5 drops to .3, but never below the min bonus.
        /// </summary>
        [SerializeField] private float servedDiscontentDecrease = .2f;
        /// <summary>
        /// Seconds StartGettingChecked waits before it reports the result.
        /// </summary>
        [SerializeField] private float checkDuration = 2f;
        /// <summary>
        /// Seconds after leaving the bus before the shrink and removal start.
        /// </summary>
        [SerializeField] private float removeDelay = 1f;
        /// <summary>
        /// Strength of the knockout impulse in HandleKnockedOutInFight.
        /// </summary>
        [SerializeField] private float knockoutForce = 300f;
        /// <summary>
        /// TryStealInDark attempts at most once per stealInterval seconds, only within
        /// stealDistance of the player, and takes up to stealAmount, limited by the bag total.
        /// </summary>
        [SerializeField] private float stealInterval = 5f;
        [SerializeField] private float stealDistance = 2f;
        [SerializeField] private int stealAmount = 5;

        // Identity and type data
        private PassengerData _passengerData;
        private Routes.Route _route;
        private int _destinationBusStopIndex;
        private bool _alwaysWithChange;

        // Payment state
        private PaymentTypes _paymentType;
        private PassengerItemsFactory _itemsFactory;
        private PassengerItem _item;
        private bool _hasPaid;
        private bool _hasPaidFake;
        private bool _gotTicket;
        /// <summary>
        /// Starts true: nothing is owed until the PaymentType setter marks a cash payer as waiting
        /// for change.
        /// </summary>
        private bool _gotChange = true;
        private bool _showedTravelPass;
        private int _expectedChange;
        /// <summary>
        /// Last result of the served rule, kept so events fire only when it changes.
        /// </summary>
        private bool _wasServed;
        /// <summary>
        /// Set the first time a scammer gets a ticket and never cleared in this class.
        /// </summary>
        private bool _scammerWasServed;
        private bool _kickedOut;

        // Interaction
        private bool _inInteraction;
        private GameObject _interactor;
        private bool _canBeInteracted = true;
        private bool _inHandingStage;
        private bool _isSitting;
        /// <summary>
        /// World Y of the bus floor, computed on entering the bus. StopMoving snaps a standing
        /// passenger to it.
        /// </summary>
        private float _floorYPos;

        // Bus, checking, discontent
        private bool _isInBus;
        /// <summary>
        /// Stays true after leaving, so a later trigger enter cannot put the passenger back in the
        /// bus.
        /// </summary>
        private bool _leftBus;
        /// <summary>
        /// The bus collider that was entered. Update tests the ragdoll hips against it.
        /// </summary>
        private Collider _busTrigger;
        private bool _isBeingChecked;
        private GameObject _checker;
        private float _discontent;
        /// <summary>
        /// Floor for discontent, clamped to the range 0 to 1 when SetDiscontent applies it.
        /// </summary>
        private float _minDiscontentBonus;
        private float _nextStealTime;
        /// <summary>
        /// Parent of the main camera, found in Start. TryStealInDark does nothing without it.
        /// </summary>
        private GameObject _player;

        // Additional item
        private PassengerAdditionalItemsFactory _additionalItemsFactory;
        private PassengerAdditionalItem _additionalItem;
        /// <summary>
        /// Set when the extra item was paused for the interaction, so DeactivateInteraction knows
        /// to restart it.
        /// </summary>
        private bool _additionalItemDeactivatedInInteraction;

        // Fight
        private bool _hasWonFight;
        private bool _hasLostFight;

        // Status effects and sudden rules
        private bool _isStinky, _isSandy, _isWet, _isSlippery, _isMouthwashed, _isBorsched, _isFliesCloud;
        private bool _isSuddenRuleViolator;

        /// <summary>
        /// Events with a Passenger argument pass this instance, so one handler can serve every
        /// passenger. The parameterless events carry no sender.
        /// </summary>
        public event Action<Passenger> OnEnteredBus;
        public event Action<Passenger> OnWasServed;
        public event Action<Passenger> OnWasUnserved;
        public event Action<Passenger> OnScammerWasServed;
        public event Action<Passenger> OnLegallyArriveAtDestination;
        public event Action<Passenger> OnKickedOut;
        public event Action<Passenger> OnScammerKickedOut;
        public event Action<Passenger> OnSuddenRuleViolatorKickedOut;
        public event Action<Passenger> OnNonScammerKickedOut;
        public event Action<Passenger> OnBecomeSuddenRuleViolator;
        public event Action<Passenger> OnBecomeLegal;
        public event Action<Passenger> OnStartFight;
        public event Action<Passenger> OnKnockedOut;
        public event Action OnWonFight;
        public event Action OnValuableTaken;
        public event Action OnGettingHit;
        public event Action OnAnimatorEnabled;

        // A. Identity and type data

        public PassengerData PassengerData { get => _passengerData; set => _passengerData = value; }
        public Routes.Route Route { get => _route; set => _route = value; }
        public string FullName { get; set; }
        public DateTime DateOfBirth { get; set; }
        public Sprite AvatarPhoto { get; set; }
        public Sex Sex { get; set; }
        public AgeGroups AgeGroup { get; set; }
        public PassengerTypes PassengerType { get; set; }
        public int DestinationBusStopIndex { get => _destinationBusStopIndex; set => _destinationBusStopIndex = value; }
        public bool AlwaysWithChange { get => _alwaysWithChange; set => _alwaysWithChange = value; }

        // B. Payment and ticket state

        /// <summary>
        /// Before any payment, a cash (or fake cash) payer still waits for change; every other
        /// type has nothing to change.
        /// </summary>
        public PaymentTypes PaymentType
        {
            get => _paymentType;
            set
            {
                _paymentType = value;
                // Only before any payment. After payment, ExpectedChange decides GotChange, and
                // changing the type must not reset it. Example: setting Cash on a fresh passenger
                // makes GotChange false, while setting Card makes it true.
                if (!_hasPaid && !_hasPaidFake)
                    _gotChange = !IsCashType(value);
            }
        }

        /// <summary>
        /// Unset when no AI controller is assigned.
        /// </summary>
        public PayingMethods PayingMethod => aiController ? aiController.PayingMethod : PayingMethods.Unset;
        public PassengerItemsFactory ItemsFactory { get => _itemsFactory; set => _itemsFactory = value; }
        public PassengerItem Item => _item;

        public bool HasPaid
        {
            get => _hasPaid;
            set
            {
                // The early return on an unchanged value keeps AI handlers and served events from
                // firing twice for one change.
                if (_hasPaid == value) return;
                _hasPaid = value;
                // The AI is told only while the passenger is aboard (CanSteer), and only when the
                // flag turns true.
                if (value && CanSteer) aiController.HandleHasPaid();
                UpdateServedState();
            }
        }

        /// <summary>
        /// Unlike HasPaid, this setter does not run UpdateServedState, which never reads this flag.
        /// </summary>
        public bool HasPaidFake
        {
            get => _hasPaidFake;
            set
            {
                if (_hasPaidFake == value) return;
                _hasPaidFake = value;
                if (value && CanSteer) aiController.HandleHasPaid();
            }
        }

        public bool GotTicket
        {
            get => _gotTicket;
            set
            {
                if (_gotTicket == value) return;
                _gotTicket = value;
                if (value && CanSteer) aiController.HandleGotTicket();
                UpdateServedState();
            }
        }

        public bool GotChange
        {
            get => _gotChange;
            set
            {
                if (_gotChange == value) return;
                _gotChange = value;
                if (value && CanSteer) aiController.HandleGotChange();
                UpdateServedState();
            }
        }

        /// <summary>
        /// A pass shown after its expiry date is refused: the holder counts as TravelPassIncorrect.
        /// </summary>
        public bool ShowedTravelPass
        {
            get => _showedTravelPass;
            set
            {
                if (_showedTravelPass == value) return;
                _showedTravelPass = value;
                // The expiry test needs the manager's current date; with no manager the pass stays
                // TravelPassCorrect. The type changes before UpdateServedState runs, so the holder
                // now counts as a scammer, and a ticket given later raises OnScammerWasServed.
                if (value && _paymentType == PaymentTypes.TravelPassCorrect && _item is TravelPassUnit pass &&
                    passengersManagerSocket && passengersManagerSocket.Instance != null &&
                    pass.IsExpiredOn(passengersManagerSocket.Instance.CurrentDate))
                    _paymentType = PaymentTypes.TravelPassIncorrect;
                if (value && CanSteer) aiController.HandleShowedTravelPass();
                UpdateServedState();
            }
        }

        /// <summary>
        /// Change still owed to a cash payer. Once paid (really or with fake cash), setting it
        /// also settles GotChange: nothing owed (0 or overpaid) means the change was given.
        /// </summary>
        public int ExpectedChange
        {
            get => _expectedChange;
            set
            {
                _expectedChange = value;
                // Before payment only the number is stored. Example: paying 20 for a 15 ticket
                // leaves 5, so GotChange is false. Setting it to 0 after the change is handed over
                // makes GotChange true and may complete the served rule.
                if (_hasPaid || _hasPaidFake)
                    GotChange = _expectedChange <= 0;
            }
        }

        public bool WholeTravelPassFalsified { get; set; }

        /// <summary>
        /// Depends only on the payment type, so BecomeLegal and the expired-pass check change it
        /// without touching any other state.
        /// </summary>
        public bool IsScammer => _paymentType is PaymentTypes.None or PaymentTypes.TravelPassIncorrect
            or PaymentTypes.CardInvalid or PaymentTypes.CashFake;

        /// <summary>
        /// This is what an inspector check reports: a scammer, or anyone without a ticket,
        /// including an honest payer who has not been ticketed yet.
        /// </summary>
        public bool IsScammerOrNoTicket => IsScammer || !_gotTicket;
        public bool WasServed => _wasServed;
        public bool ScammerWasServed => _scammerWasServed;
        public bool KickedOut => _kickedOut;

        // C. Interaction

        public override Transform LookAtLevel => lookAtLevel;
        public override float InteractionDistance => interactionDistance;
        public override bool IsSitting { get => _isSitting; set => _isSitting = value; }
        public bool InInteraction => _inInteraction;
        public bool CanBeInteracted { get => _canBeInteracted; set => _canBeInteracted = value; }
        public bool CantCancelInteraction { get; set; }
        public bool DontCancelInteractionIfAdditionalItemActive { get; set; }
        public bool InHandingStage => _inHandingStage;
        public PassengerHand PassengerHand => passengerHand;

        // D. Inspector

        public bool IsBeingChecked => _isBeingChecked;

        // E. Discontent

        public float Discontent => _discontent;

        // F. Additional item

        public PassengerAdditionalItemsFactory AdditionalItemsFactory
        {
            get => _additionalItemsFactory;
            set => _additionalItemsFactory = value;
        }

        /// <summary>
        /// The implicit bool test on the item in Start shows it is a Unity object, so a destroyed
        /// item also compares equal to null here.
        /// </summary>
        public bool HasAdditionalItem => _additionalItem != null;
        /// <summary>
        /// True when there is no item or it can no longer be used.
        /// TryTemporarilyDeactivateAdditionalItem and InitializeDialogue rely on it to skip item
        /// handling.
        /// </summary>
        public bool AdditionalItemFullyDeactivated => !HasAdditionalItem || !_additionalItem.CanBeUsed;
        public bool ItemFullyDeactivated => AdditionalItemFullyDeactivated;

        // G. Fight

        public bool ReadyToFight => fightController && fightController.ReadyToFight;
        public bool InFight => fightController && fightController.InFight;
        public bool HasWonFight => _hasWonFight;
        public bool HasLostFight => _hasLostFight;
        public bool IsKnockedOut => fightController && fightController.IsKnockedOut;
        public bool CantBeFought { get; set; }
        public bool CantSkipFight { get; set; }
        public bool CantBeAggressive { get; set; }

        // H. Physics, AI and seating

        public bool IsInBus => _isInBus;
        /// <summary>
        /// Unlike PayingMethod, these read the AI controller with no fallback, so a controller must
        /// be assigned before they are read.
        /// </summary>
        public bool IsFlying => aiController.IsFlying;
        public bool IsStandingUp => aiController.IsStandingUp;
        public bool StartedTransitionToSitting => aiController.StartedTransitionToSitting;
        public bool HasBeenHit { get; set; }
        public bool CantBeHit { get; set; }
        public bool IsImmuned { get; set; }
        public bool BoneHasBeenInteracted { get; set; }
        /// <summary>
        /// Running total of money taken by TryStealInDark.
        /// </summary>
        public int MoneyStolen { get; set; }
        public bool DroppedValuable => aiController.DroppedItem;
        /// <summary>
        /// Set by HandleValuableTaken and never cleared in this class.
        /// </summary>
        public bool ValuableTaken { get; private set; }

        // I. Status effects

        public bool IsStinky => _isStinky;
        public bool IsSandy => _isSandy;
        public bool IsWet => _isWet;
        public bool IsSlippery => _isSlippery;
        public bool IsMouthwashed => _isMouthwashed;
        public bool IsBorsched => _isBorsched;
        public bool IsFliesCloud => _isFliesCloud;
        public bool IsToxicCloud { get; private set; }

        // J. Sudden rules

        public bool IsSuddenRuleViolator => _isSuddenRuleViolator;
        /// <summary>
        /// Set the first time the icon is shown. Hiding the icon keeps it set.
        /// </summary>
        public bool HasBeenScanned { get; private set; }

        /// <summary>
        /// Gate for forwarding state changes to the AI: the passenger must be aboard and have a
        /// controller.
        /// </summary>
        private bool CanSteer => _isInBus && aiController;

        private static bool IsCashType(PaymentTypes type) => type is PaymentTypes.Cash or PaymentTypes.CashFake;

        /// <summary>
        /// Subscribing in Awake relays hits and valuable pickups from the start. OnDestroy removes
        /// the same handlers.
        /// </summary>
        private void Awake()
        {
            if (aiController)
            {
                aiController.OnGettingHit += RaiseGettingHit;
                aiController.OnValuablePickupableTake += HandleValuableTaken;
            }

            if (ragdollController)
                ragdollController.OnAnimatorEnabled += RaiseAnimatorEnabled;
        }

        private void Start()
        {
            // The player is the main camera's parent. With no camera or no parent, stealing stays
            // off.
            if (Camera.main && Camera.main.transform.parent)
                _player = Camera.main.transform.parent.gameObject;

            if (_itemsFactory != null && itemSpawnLocation)
            {
                // HandleItemTaken passes the taking of this item on to the passengers manager.
                _item = _itemsFactory.CreateItem(itemSpawnLocation, this, HandleItemTaken);
                if (_item)
                {
                    // The item starts hidden; StartHandingStage renders it.
                    _item.HideItem(null, true);
                    if (_item is CashUnit cash && moneyManagerSocket && moneyManagerSocket.Instance != null)
                        _expectedChange = cash.TotalCashNumber - moneyManagerSocket.Instance.TicketCost;
                }
            }

            if (_additionalItemsFactory != null && additionalItemSpawnLocation)
            {
                _additionalItem = _additionalItemsFactory.CreateItem(additionalItemSpawnLocation, this);
                if (_additionalItem) _additionalItem.ApplyInitialEffect();
            }

            // With an unset payment type the phrase is left alone. The opening line is chosen only
            // once the type is known.
            if (phrase && _paymentType != PaymentTypes.Unset) InitializeDialogue(true);
            if (rulebreakerIcon) rulebreakerIcon.SetActive(false);

            if (suddenRulesManagerSocket && suddenRulesManagerSocket.Instance != null)
                suddenRulesManagerSocket.Instance.OnSuddenRuleApplied += RefreshRuleViolation;
        }

        private void Update()
        {
            // The interactor takes priority over the inspector when both are set.
            var lookTarget = _inInteraction ? _interactor : _isBeingChecked ? _checker : null;
            // A seated passenger keeps its facing.
            if (lookTarget && !_isSitting)
            {
                // Turns only around the vertical axis towards the player or the inspector.
                var direction = lookTarget.transform.position - transform.position;
                direction.y = 0f;
                // A zero-length direction would give LookRotation no heading, so tiny distances
                // are skipped.
                if (direction.sqrMagnitude > 0.0001f)
                {
                    // A magnitude delta of 0 keeps the unit length of forward, so each frame the
                    // facing rotates by at most rotateSpeed times deltaTime radians.
                    var turned = Vector3.RotateTowards(transform.forward, direction.normalized,
                        rotateSpeed * Time.deltaTime, 0f);
                    transform.rotation = Quaternion.LookRotation(turned);
                }
            }

            // Everything below applies only while the passenger is aboard.
            if (!_isInBus) return;

            // A ragdoll (thrown or knocked out) is out of the bus once its hips leave the bus
            // trigger; the root may stay where it fell, so its own trigger exit is not enough.
            if ((IsKnockedOut || aiController.IsFlying) && _busTrigger && ragdollController &&
                _busTrigger.ClosestPoint(ragdollController.RagdollRoot.position) != ragdollController.RagdollRoot.position)
            {
                // ClosestPoint returns the point itself when the point lies inside the trigger, so
                // a mismatch means the hips are outside. LeaveBus then treats this as a kick-out.
                LeaveBus();
                return;
            }

            // A knocked-out passenger still inside the bus gains no discontent and steals nothing.
            if (IsKnockedOut) return;

            // Growth is scaled by deltaTime and paused while talking. At .01 per second, 30
            // seconds without a ticket add .3. Particles are off for this steady growth.
            if (!_gotTicket && !_inInteraction)
                IncreaseDiscontent(discontentPerSecond * Time.deltaTime, false);

            TryStealInDark();
        }

        // Payment

        /// <summary>
        /// Applies the served rule after any change of payment, change or ticket state.
        /// </summary>
        private void UpdateServedState()
        {
            if (IsScammer)
            {
                if (_gotTicket && !_scammerWasServed)
                {
                    _scammerWasServed = true;
                    OnScammerWasServed?.Invoke(this);
                }

                return;
            }

            var served = _hasPaid && _gotChange && _gotTicket;
            // Events fire only on a change, so repeated setter calls in the same state stay
            // silent. A served passenger who loses a flag raises OnWasUnserved.
            if (served == _wasServed) return;
            _wasServed = served;
            if (served)
            {
                // The relief applies on every change into served, not just the first, so going
                // unserved and back lowers discontent again.
                DecreaseDiscontent(servedDiscontentDecrease);
                OnWasServed?.Invoke(this);
            }
            else
            {
                OnWasUnserved?.Invoke(this);
            }
        }

        /// <summary>
        /// A scammer turns into the matching honest payer (no payment becomes cash).
        /// </summary>
        public void BecomeLegal()
        {
            // Honest payers are left unchanged.
            if (!IsScammer) return;
            // Example: CardInvalid becomes Card, TravelPassIncorrect becomes TravelPassCorrect,
            // and both None and CashFake become Cash. The value goes straight into the field,
            // which skips the PaymentType setter, so GotChange keeps its current value.
            _paymentType = _paymentType switch
            {
                PaymentTypes.TravelPassIncorrect => PaymentTypes.TravelPassCorrect,
                PaymentTypes.CardInvalid => PaymentTypes.Card,
                _ => PaymentTypes.Cash
            };
            // A fake payment no longer counts. HasPaid stays as it was, so the passenger may still
            // owe a real payment.
            _hasPaidFake = false;
            OnBecomeLegal?.Invoke(this);
            // With IsScammer now false, an already paid and ticketed passenger whose change is
            // settled becomes served at once.
            UpdateServedState();
        }

        public void HideItem(Action callback)
        {
            if (_item) _item.HideItem(callback);
        }

        public void RenderItem()
        {
            if (_item) _item.RenderItem();
        }

        /// <summary>
        /// The item's event arguments are sent to the manager together with the item itself.
        /// </summary>
        private void HandleItemTaken(object sender, EventArgs e)
        {
            passengersManagerSocket.Instance.RaiseItemTakeEvent(e, _item);
        }

        // Interaction

        public override void Interact(GameObject interactor)
        {
            if (!_isInBus || !_canBeInteracted || IsKnockedOut || _isBeingChecked) return;
            if (aiController && (aiController.IsFlying || aiController.IsStandingUp)) return;
            if (soundsController) soundsController.PlayInteractSound();
            // This method only records the interactor and asks the manager for the dialogue state;
            // the freezing is done in ActivateInteraction.
            _interactor = interactor;
            passengersManagerSocket.Instance.ActivateDialogueState(this);
        }

        /// <summary>
        /// Freezes the body on the bus floor and takes movement from the agents until
        /// DeactivateInteraction; repeated calls (dialogue, then fight) are harmless.
        /// </summary>
        public override void ActivateInteraction(GameObject interactor)
        {
            _inInteraction = true;
            _interactor = interactor;
            StopMoving();
            // The extra item turns translucent during the interaction and gets its default
            // material back in DeactivateInteraction.
            SetAdditionalItemMaterial(true);
        }

        public override void DeactivateInteraction()
        {
            DeactivateInteraction(true);
        }

        /// <summary>
        /// Ends the interaction. setBufferPhrase brings back the line said before a fight or item
        /// interruption; then a partly served passenger complains about what is missing.
        /// </summary>
        public void DeactivateInteraction(bool setBufferPhrase)
        {
            // The guard makes a repeated end harmless.
            if (!_inInteraction) return;
            // An open handing stage is closed first, so the hand retracts and the item hides.
            if (_inHandingStage) StopHandingStage();
            _inInteraction = false;
            _interactor = null;
            if (passengerHand) passengerHand.TurnOffCollider();

            if (phrase)
            {
                // The buffer phrase is restored before the follow-up line is chosen, so a served
                // or complaining line set below replaces it.
                if (setBufferPhrase) phrase.SetBufferPhrase();
                // A scammer who was ticketed and owes no change counts as having everything.
                // Otherwise a passenger who paid or showed a pass but still lacks the ticket or
                // change complains about exactly what is missing.
                if (_wasServed || (_scammerWasServed && _gotChange)) phrase.SetAlreadyGotEverythingPhrase();
                else if ((_hasPaid || _hasPaidFake || _showedTravelPass) && (!_gotTicket || !_gotChange))
                    phrase.SetComplainingPhrase(_gotTicket, _gotChange);
            }

            // An item paused by TryTemporarilyDeactivateAdditionalItem restarts only if it can
            // still be used.
            if (_additionalItemDeactivatedInInteraction)
            {
                _additionalItemDeactivatedInInteraction = false;
                if (HasAdditionalItem && _additionalItem.CanBeUsed) _additionalItem.Activate();
            }

            SetAdditionalItemMaterial(false);
            // Movement stays stopped while the inspector is still checking; StopGettingChecked
            // resumes it later.
            if (!_isBeingChecked) ResumeMoving();
        }

        /// <summary>
        /// Null when there is no phrase component.
        /// </summary>
        public LocalizedString GetLocalizedPhrase() => phrase ? phrase.PhraseLocalizedString : null;

        /// <summary>
        /// initial picks the opening line for the payment type. Otherwise the line follows the
        /// new state and the open dialogue is re-entered so it shows the new line and panel.
        /// </summary>
        public void InitializeDialogue(bool initial)
        {
            if (initial)
            {
                phrase.SetInitialPhrase(_paymentType);
                return;
            }

            // A won fight takes priority over the item line.
            if (_hasWonFight) phrase.SetWonFightPhrase();
            // After stopping the annoyance the line said before the item interruption returns.
            else if (!ReadyToFight && HasAdditionalItem && AdditionalItemFullyDeactivated) phrase.SetBufferPhrase();

            // Leaving and re-entering the dialogue state refreshes the open panel with the new
            // line.
            if (_inInteraction)
            {
                var manager = passengersManagerSocket.Instance;
                manager.ActivateRegularState(false);
                manager.ActivateDialogueState(this);
            }
        }

        /// <summary>
        /// Ends the dialogue once nothing is left to hand over: a ticket and change given and
        /// the payment settled (or a scammer ticketed).
        /// </summary>
        public void TryStopDialogue()
        {
            if (!_inInteraction || !_gotTicket || !_gotChange) return;
            // An honest passenger also needs a real or fake payment. A scammer needs only the
            // ticket and settled change, even with no payment at all.
            if (!_hasPaid && !_hasPaidFake && !IsScammer) return;
            passengersManagerSocket.Instance.ActivateRegularState(true);
        }

        public void StartHandingStage()
        {
            _inHandingStage = true;
            animationsController.ExtendHand();
            // The item shows only until something has been paid or shown; after that it stays
            // hidden.
            if (!_hasPaid && !_hasPaidFake && !_showedTravelPass) RenderItem();
            TurnOnHandingColliders();
        }

        public void StopHandingStage()
        {
            _inHandingStage = false;
            animationsController.RetractHand();
            HideItem(null);
            TurnOffHandingColliders();
        }

        public void TurnOnHandingColliders()
        {
            SetItemColliders(true);
            // The hand collider turns on only after payment or a shown pass. Before that, only the
            // item colliders are active.
            if (passengerHand && (_hasPaid || _hasPaidFake || _showedTravelPass)) passengerHand.TurnOnCollider();
        }

        public void TurnOffHandingColliders()
        {
            SetItemColliders(false);
            if (passengerHand) passengerHand.TurnOffCollider();
        }

        private void SetItemColliders(bool enabled)
        {
            if (!_item) return;
            // Every collider under the item, nested children included, is switched together.
            foreach (var col in _item.GetComponentsInChildren<Collider>()) col.enabled = enabled;
        }

        // Inspector

        /// <summary>
        /// Stands still facing the inspector for checkDuration, then reports whether a scammer
        /// or ticketless rider was found.
        /// </summary>
        public IEnumerator StartGettingChecked(GameObject controller, Action<bool> result)
        {
            // Movement stops first, so the passenger holds still for the whole check.
            _isBeingChecked = true;
            _checker = controller;
            StopMoving();
            yield return new WaitForSeconds(checkDuration);
            // The result is computed after the wait, so a ticket given during the check still
            // counts. The check is not ended here; the caller ends it with StopGettingChecked.
            result?.Invoke(IsScammerOrNoTicket);
        }

        public void StopGettingChecked()
        {
            if (!_isBeingChecked) return;
            _isBeingChecked = false;
            _checker = null;
            if (!_inInteraction) ResumeMoving();
        }

        // Discontent

        /// <summary>
        /// Discontent stays within [min bonus, 1]; at the aggressiveness threshold the passenger
        /// turns aggressive unless CantBeAggressive.
        /// </summary>
        public void IncreaseDiscontent(float amount) => IncreaseDiscontent(amount, true);

        private void IncreaseDiscontent(float amount, bool playParticles)
        {
            // Example: adding .1 to .95 clamps to 1.
            SetDiscontent(_discontent + amount);
            // Particles play only for explicit increases; Update's per-frame growth passes false.
            if (playParticles && amount > 0f && particlesController) particlesController.PlayIncreaseDiscontentParticles();

            // The passenger turns aggressive once per rise: not again while already ready to
            // fight, and never after it has won a fight.
            if (fightController && !CantBeAggressive && !fightController.ReadyToFight && !_hasWonFight &&
                _discontent >= fightController.AggressivenessThreshold)
            {
                fightController.SetAggressive();
                if (phrase) phrase.SetComplainDiscontentPhrase();
            }
        }

        public void DecreaseDiscontent(float amount, bool playParticles = true)
        {
            // Decreases stop at the min bonus: with a bonus of .3, lowering .4 by .2 gives .3, not
            // .2.
            SetDiscontent(_discontent - amount);
            if (playParticles && amount > 0f && particlesController) particlesController.PlayDecreaseDiscontentParticles();
        }

        public void IncreaseMinDiscontentBonus(float amount)
        {
            // Reapplying the current value lifts discontent to the new floor at once.
            _minDiscontentBonus += amount;
            SetDiscontent(_discontent);
        }

        public void DecreaseMinDiscontentBonus(float amount)
        {
            // Discontent is not reapplied here; it stays where it is until its next change.
            _minDiscontentBonus = Mathf.Max(0f, _minDiscontentBonus - amount);
        }

        private void SetDiscontent(float value)
        {
            // Example: a bonus of 1.4 clamps to a floor of 1, which pins discontent at 1.
            _discontent = Mathf.Clamp(value, Mathf.Clamp01(_minDiscontentBonus), 1f);
        }

        // Additional item

        public void FullyDeactivateAdditionalItem()
        {
            if (HasAdditionalItem) _additionalItem.FullyDeactivate();
        }

        /// <summary>
        /// Items marked DeactivatedInInteraction pause until the interaction ends. A passenger
        /// whose item keeps going refuses to deal until it is stopped, unless
        /// DontCancelInteractionIfAdditionalItemActive.
        /// </summary>
        public void TryTemporarilyDeactivateAdditionalItem()
        {
            if (AdditionalItemFullyDeactivated) return;
            // Items marked to pause are handled quietly and do not end the dialogue.
            if (_additionalItem.DeactivatedInInteraction)
            {
                _additionalItem.Deactivate();
                _additionalItemDeactivatedInInteraction = true;
                return;
            }

            // Otherwise the dialogue ends with a request to stop the item, unless that is allowed,
            // no interaction is open, or a fight is pending.
            if (DontCancelInteractionIfAdditionalItemActive || !_inInteraction || ReadyToFight) return;
            if (phrase) phrase.SetStopAdditionalItemPhrase();
            passengersManagerSocket.Instance.ActivateRegularState(false);
        }

        private void SetAdditionalItemMaterial(bool translucent)
        {
            if (!HasAdditionalItem) return;
            var material = translucent ? _additionalItem.TranslucentMat : _additionalItem.DefaultMat;
            if (!material) return;
            // Sets sharedMaterial on every renderer under the item, swapping the material asset
            // without per-renderer copies. A missing material leaves them unchanged.
            foreach (var itemRenderer in _additionalItem.GetComponentsInChildren<Renderer>())
                itemRenderer.sharedMaterial = material;
        }

        // Fight

        public void SetReadyToFight() => fightController.SetAggressive();

        /// <summary>
        /// Both fight toggles call the fight controller directly; unlike IncreaseDiscontent,
        /// neither sets a phrase.
        /// </summary>
        public void UnsetReadyToFight() => fightController.UnsetAggressive();

        /// <summary>
        /// The passenger beat the player.
        /// </summary>
        public void SetWinFight()
        {
            // This flag blocks later aggressiveness from discontent and makes InitializeDialogue
            // pick the won-fight line.
            _hasWonFight = true;
            if (phrase) phrase.SetWonFightPhrase();
            OnWonFight?.Invoke();
        }

        internal void HandleFightStarted()
        {
            OnStartFight?.Invoke(this);
        }

        /// <summary>
        /// Health reached 0 in a fight: the player won. The fight is left for the regular state and
        /// the passenger falls as a ragdoll that stays down.
        /// </summary>
        internal void HandleKnockedOutInFight()
        {
            _hasLostFight = true;
            fightController.SetIsKnockedOut();
            // The push goes away from the interactor, or backwards when there is none.
            var pushDirection = _interactor ? transform.position - _interactor.transform.position : -transform.forward;
            // Only the passenger in the active dialogue or fight switches the game back to regular
            // state.
            if (passengersManagerSocket.Instance.GetActivePassenger() == this)
                passengersManagerSocket.Instance.ActivateRegularState(false);
            OnKnockedOut?.Invoke(this);
            if (aiController)
                aiController.HandleGettingHit((pushDirection.normalized + Vector3.up) * knockoutForce, 0f,
                    ForceMode.Impulse, true);
        }

        // Physics and AI

        public void FreezeRigidBody()
        {
            // The bitwise OR adds the position locks and leaves any rotation constraints in place.
            if (rb) rb.constraints |= RigidbodyConstraints.FreezePosition;
        }

        public void UnfreezeRigidBody()
        {
            // Clears only the position bits.
            if (rb) rb.constraints &= ~RigidbodyConstraints.FreezePosition;
        }

        public void ChangeWaterSlowdownModifier(float modifier) => aiController.ChangeWaterSlowdownModifier(modifier);

        private void StopMoving()
        {
            // A seated passenger is left alone physically; only its agents are turned off.
            if (!_isSitting)
            {
                // Snaps to the floor height computed on boarding, so the frozen body does not hang
                // mid-step.
                if (_isInBus) transform.position = new Vector3(transform.position.x, _floorYPos, transform.position.z);
                FreezeRigidBody();
                if (rb)
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }

            if (!aiController) return;
            // The own agent is stopped if it is enabled, and the shadow-agent tie is stopped in
            // every case.
            if (aiController.OwnAgent && aiController.OwnAgent.enabled) aiController.TurnOffOwnAgent();
            aiController.TurnOffTieToShadowAgent();
        }

        private void ResumeMoving()
        {
            // A seated passenger resumes nothing here.
            if (_isSitting) return;
            UnfreezeRigidBody();
            // The rigidbody is unfrozen even for knocked-out or flying passengers, so physics
            // keeps acting on them while their agents stay off.
            if (IsKnockedOut || !aiController || aiController.IsFlying) return;
            // The agent to restore is picked by whether the own agent component is still enabled.
            if (aiController.OwnAgent && aiController.OwnAgent.enabled) aiController.TurnOnOwnAgent();
            else aiController.TurnOnTieToShadowAgent();
        }

        private void RaiseGettingHit() => OnGettingHit?.Invoke();

        private void RaiseAnimatorEnabled() => OnAnimatorEnabled?.Invoke();

        private void HandleValuableTaken(float discontentIncrement)
        {
            ValuableTaken = true;
            IncreaseDiscontent(discontentIncrement);
            if (phrase) phrase.SetComplainValuableTakenPhrase();
            OnValuableTaken?.Invoke();
        }

        /// <summary>
        /// In the dark (neither the passenger nor the player lit) a passenger close to the player
        /// may pick money from the bag; a hit makes it drop what it stole.
        /// </summary>
        private void TryStealInDark()
        {
            // The timer moves forward even when the roll then fails, so there is at most one
            // attempt per interval.
            if (_inInteraction || !_player || Time.time < _nextStealTime) return;
            _nextStealTime = Time.time + stealInterval;
            var manager = passengersManagerSocket.Instance;
            // Example: with a chance of .2, about one attempt in five goes on to the distance and
            // light checks.
            if (Random.value >= manager.StealInDarkChance || !moneyManagerSocket) return;
            if (Vector3.Distance(transform.position, _player.transform.position) > stealDistance) return;
            if (!manager.ArePassengerAndPlayerUnlit(gameObject, _player)) return;
            var money = moneyManagerSocket.Instance;
            // Example: stealAmount 5 with 3 in the bag takes 3; an empty bag stops here.
            var amount = Mathf.Min(stealAmount, money.TotalAmount);
            if (amount <= 0) return;
            money.DeductAmountFromBag(amount);
            MoneyStolen += amount;
            // The coroutine runs on this passenger, so Unity stops it if the passenger's object is
            // destroyed.
            StartCoroutine(money.PlayStealImageAnimation());
        }

        // Bus

        private void OnTriggerEnter(Collider other)
        {
            // The layer test checks the other object's bit in busMask, and _leftBus keeps a
            // passenger who has left from boarding again.
            if (_isInBus || _leftBus || (busMask.value & (1 << other.transform.gameObject.layer)) == 0) return;
            _isInBus = true;
            _busTrigger = other;
            // Parenting to the bus makes the passenger ride along.
            transform.SetParent(other.transform.parent);
            // BusStandOnYPos is a height in the bus's local space; TransformPoint turns it into a
            // world Y.
            _floorYPos = transform.parent
                .TransformPoint(new Vector3(0f, passengersManagerSocket.Instance.BusStandOnYPos, 0f)).y;
            // A shadow agent is spawned and the own agent disabled, so while aboard, movement goes
            // through the shadow-agent tie.
            aiController.SpawnShadowAgent();
            aiController.OwnAgent.enabled = false;
            aiController.SetBusBehaviour(true);
            OnEnteredBus?.Invoke(this);
            // Rules applied before boarding are checked now. The violator event fires only for a
            // change while aboard.
            RefreshRuleViolation();
        }

        /// <summary>
        /// Leaving the bus while flying or knocked out is a kick-out; walking out is an arrival,
        /// a legal one when served. Either way the manager removes the passenger shortly after.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            // Exits are ignored while flying or knocked out; Update decides those exits from the
            // ragdoll hips instead.
            if (!_isInBus || IsKnockedOut || aiController.IsFlying || (busMask.value & (1 << other.transform.gameObject.layer)) == 0) return;
            LeaveBus();
        }

        private void LeaveBus()
        {
            _isInBus = false;
            _leftBus = true;
            // Unparenting stops the bus from carrying the passenger.
            transform.SetParent(null);
            // A passenger who walks out unserved raises no event but is still removed.
            if (aiController.IsFlying || IsKnockedOut) KickOut();
            else if (_wasServed) OnLegallyArriveAtDestination?.Invoke(this);
            aiController.DestroyShadowAgent();
            StartCoroutine(RemoveWithDelay());
        }

        private void KickOut()
        {
            _kickedOut = true;
            OnKickedOut?.Invoke(this);
            // A passenger can raise both the scammer and the rule-violator events; the non-scammer
            // event fires only when neither applies.
            if (IsScammer) OnScammerKickedOut?.Invoke(this);
            if (_isSuddenRuleViolator) OnSuddenRuleViolatorKickedOut?.Invoke(this);
            if (!IsScammer && !_isSuddenRuleViolator) OnNonScammerKickedOut?.Invoke(this);
            passengersManagerSocket.Instance.IncreaseAvgDiscontent();
        }

        private IEnumerator RemoveWithDelay()
        {
            yield return new WaitForSeconds(removeDelay);
            // Shrinks to zero scale over .75 seconds before the manager removes the passenger.
            yield return StaticUtils.ChangeScale(transform, Vector3.zero, .75f);
            passengersManagerSocket.Instance.RemovePassenger(this);
        }

        // Status effects

        public void SetStinky() { _isStinky = true; if (particlesController) particlesController.PlayStinkyParticles(); }
        /// <summary>
        /// Each status setter pairs a flag with its particle effect; particles are skipped when no
        /// controller is assigned.
        /// </summary>
        public void UnsetStinky() { _isStinky = false; if (particlesController) particlesController.StopStinkyParticles(); }
        public void SetSandy() { _isSandy = true; if (particlesController) particlesController.PlaySandyParticles(); }
        public void UnsetSandy() { _isSandy = false; if (particlesController) particlesController.StopSandyParticles(); }
        public void SetWet() { _isWet = true; if (particlesController) particlesController.PlayWetParticles(); }
        public void UnsetWet() { _isWet = false; if (particlesController) particlesController.StopWetParticles(); }

        /// <summary>Newspapers the rider comes onto soak up his water, if he is wet.</summary>
        public void HandleNewspapersTriggerEnter(Hub.Puttables.Items.PuttableAbsorbentNewspapers papers)
        {
            // A dry passenger leaves the newspapers unused.
            if (!_isWet) return;
            UnsetWet();
            papers.Absorb();
        }
        public void SetSlippery() { _isSlippery = true; if (particlesController) particlesController.PlaySlipperyParticles(); }
        public void UnsetSlippery() { _isSlippery = false; if (particlesController) particlesController.StopSlipperyParticles(); }
        public void SetMouthwashed() { _isMouthwashed = true; if (particlesController) particlesController.PlayMouthwashedParticles(); }
        public void UnsetMouthwashed() { _isMouthwashed = false; if (particlesController) particlesController.StopMouthwashedParticles(); }
        public void SetBorsched() { _isBorsched = true; if (particlesController) particlesController.PlayBorschedParticles(); }
        public void UnsetBorsched() { _isBorsched = false; if (particlesController) particlesController.StopBorschedParticles(); }

        /// <summary>
        /// spawnCloud (at spawn) waits a frame and creates the cloud object over the passenger;
        /// a cloud that drifts onto a passenger calls it with false. Either way the passenger
        /// slows down while the flies bother it.
        /// </summary>
        public IEnumerator SetFliesCloud(bool spawnCloud)
        {
            if (spawnCloud)
            {
                yield return null;
                if (fliesCloudPrefab)
                {
                    var location = fliesCloudLocation ? fliesCloudLocation : transform;
                    var cloud = Instantiate(fliesCloudPrefab, location.position, location.rotation);
                    // Parented to the location, so the cloud follows the passenger.
                    cloud.transform.SetParent(location);
                }
            }

            // The slowdown applies in both cases; UnsetFliesCloud restores the default speeds.
            _isFliesCloud = true;
            aiController.ChangeCurrentSpeedsToFliesCloud();
            animationsController.SetFliesCloudWalkSpeed();
        }

        public void UnsetFliesCloud()
        {
            _isFliesCloud = false;
            aiController.RefreshCurrentSpeedsToDefault();
            animationsController.ResetWalkSpeed();
        }

        // Sudden rules

        private void RefreshRuleViolation()
        {
            // With no rules manager, the passenger is never a violator.
            var violator = suddenRulesManagerSocket && suddenRulesManagerSocket.Instance != null &&
                           suddenRulesManagerSocket.Instance.IsPassengerRuleViolator(this);
            // Only a change is handled, and becoming legal again clears the flag without an event.
            if (violator == _isSuddenRuleViolator) return;
            _isSuddenRuleViolator = violator;
            // A violation found before boarding sets the flag without the event, and the refresh
            // in OnTriggerEnter then sees no change, so no event fires on boarding either.
            if (violator && _isInBus) OnBecomeSuddenRuleViolator?.Invoke(this);
        }

        /// <summary>
        /// Shows or hides the rule-breaker icon; showing it marks the passenger as scanned.
        /// </summary>
        public void SetRulebreakerIcon(bool active)
        {
            // Only showing sets the scanned flag; hiding leaves it as it was.
            if (active) HasBeenScanned = true;
            if (rulebreakerIcon) rulebreakerIcon.SetActive(active);
        }

        /// <summary>
        /// Removes every handler added in Awake and Start.
        /// </summary>
        private void OnDestroy()
        {
            if (suddenRulesManagerSocket && suddenRulesManagerSocket.Instance != null)
                suddenRulesManagerSocket.Instance.OnSuddenRuleApplied -= RefreshRuleViolation;
            if (aiController)
            {
                aiController.OnGettingHit -= RaiseGettingHit;
                aiController.OnValuablePickupableTake -= HandleValuableTaken;
            }

            if (ragdollController) ragdollController.OnAnimatorEnabled -= RaiseAnimatorEnabled;
        }
    }
}

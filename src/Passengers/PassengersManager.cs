/*
 * Spawns, configures and tracks the passengers of a route scene, and relays their events and
 * interaction states to the rest of the game. SpawnPassenger rolls a passenger type from weighted
 * bags and the route's data. It builds the name, birth date, payment, items and conditions, wires
 * the passenger's events into this manager's events and stats, and adds it to one shared list. The
 * counters, the discontent average, hits and removals all read that list. Awake rebuilds the
 * weighted bags and Start loads the name lists, so generating a name needs Start to have run. Hub
 * scenes skip both Start and Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Balance;
using Bus;
using Bus.Night;
using Bus.Seats;
using Bus.Stops;
using Localization;
using Passengers.AdditionalItems;
using Passengers.Items.Card;
using Passengers.Items.Cash;
using Passengers.Items.TravelPass;
using Pickupables;
using Routes;
using StateControl;
using Stats;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Utils;
using Random = UnityEngine.Random;

namespace Passengers
{
    public class PassengersManager : MonoBehaviour, IPassengersManager
    {
        /// <summary>
        /// Receives this instance in Awake; other objects reach the manager through this socket.
        /// </summary>
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private BalanceManagerSocket balanceManagerSocket;
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private LocalizationManagerSocket localizationManagerSocket;

        /// <summary>
        /// Filled from text resources in Start and left null in hub scenes, where Start returns
        /// early, so DetermineFullName only works after a non-hub Start.
        /// </summary>
        private List<string> _surnames;
        private List<string> _maleNames;
        private List<string> _femaleNames;

        /// <summary>
        /// Rolled when the route spawns by age group; rebuilt from its premade entries in Awake.
        /// </summary>
        [SerializeField] private Utils.WeightedRandomBag<AgeGroups>
            ageGroupsWeightedBag = new Utils.WeightedRandomBag<AgeGroups>();

        /// <summary>
        /// Rolled instead of the age-group bag when the route does not spawn by age group.
        /// </summary>
        [SerializeField] private Utils.WeightedRandomBag<PassengerTypes> passengerTypesWeightedBag =
            new Utils.WeightedRandomBag<PassengerTypes>();

        [SerializeField] private Transform[] passengersSpawnLocations;
        /// <summary>
        /// Caps how many tracked passengers may pay immediately; a spawn that rolls Immediate past
        /// this cap is switched to Wait.
        /// </summary>
        [SerializeField] private int maxImmediatePaymentPassengers;

        [SerializeField] private DiscontentBar discontentBar;
        /// <summary>
        /// Seconds between updates of the discontent bar and the dinosaur position; the in-bus
        /// counters still refresh every frame.
        /// </summary>
        [SerializeField] private float discontentUpdateInterval;
        private float _nextDiscontentUpdateTime;

        [SerializeField] private StateController stateController;
        /// <summary>
        /// The passenger in dialogue or fight; cleared when returning to the regular or stunned
        /// state.
        /// </summary>
        private Passenger _activePassenger;

        [SerializeField] private Seat[] seats;

        /// <summary>
        /// Holds every spawned passenger until RemovePassenger, whether in the bus or not.
        /// PassengersInBus, the one-in-bus filter, the immediate-payment cap and
        /// IncreaseAvgDiscontent all read it.
        /// </summary>
        private List<Passenger> _passengers = new List<Passenger>();

        /// <summary>
        /// These build CurrentDate, the birth-year ranges and the date string; the DateTime
        /// constructor throws if they do not form a valid date.
        /// </summary>
        [SerializeField] private int currentDay;
        [SerializeField] private int currentMonth;
        [SerializeField] private int currentYear;

        [SerializeField] private Route route;
        [SerializeField] private RouteController routeController;

        [SerializeField] private GameObject shadowBus;
        [SerializeField] private Generator generator;

        [SerializeField] private float busStandOnYPos;

        /// <summary>
        /// Base amount for IncreaseAvgDiscontent, scaled down as the passenger count grows.
        /// </summary>
        [SerializeField] private float someoneKickedOutDiscontentIncrease;

        [SerializeField] private TMP_Text greenPassengersAmountTMP;
        [SerializeField] private TMP_Text redPassengersAmountTMP;

        [SerializeField] private CashFactory cashFactory;
        [SerializeField] private TravelPassFactory travelPassFactory;
        [SerializeField] private CardFactory cardFactory;

        [SerializeField] private PassengerAdditionalItemsFactory[] additionalItemFactories;

        [SerializeField] private bool resetBusBehaviourOccasionally;
        [SerializeField] private float stealInDarkChance;

        /// <summary>
        /// isHub turns off Start and Update. isEndless changes the destination ranges and wrapping,
        /// and disables the prehistoric birth-year and era-prefix rules.
        /// </summary>
        [SerializeField] private bool isHub;
        [SerializeField] private bool isEndless;
        /// <summary>
        /// Reset in Start and raised by a handler attached to each spawned passenger's served
        /// event.
        /// </summary>
        private int _passengersServedOnRoute;

        /// <summary>
        /// Copies the list into a new array, so callers may iterate it while passengers are
        /// removed.
        /// </summary>
        public Passenger[] AllPassengers => _passengers.ToArray();

        /// <summary>
        /// Filtered anew on each read; knocked-out passengers count as outside the bus.
        /// </summary>
        public Passenger[] PassengersInBus =>
            _passengers.Where(p => p.IsInBus && !p.IsKnockedOut).ToArray();

        /// <summary>
        /// Returns 0 for an empty bus because LINQ Average throws on an empty sequence; the in-bus
        /// filter runs twice per read.
        /// </summary>
        public float AverageDiscontent => PassengersInBus.Length > 0 ? PassengersInBus.Average(p => p.Discontent) : 0f;

        public event EventHandler<CashEventArgs> OnCashTake;
        public event EventHandler<TravelPassEventArgs> OnTravelPassTake;
        public Seat[] Seats => seats;
        /// <summary>
        /// Built from the serialized day, month and year on every read.
        /// </summary>
        public DateTime CurrentDate => new DateTime(currentYear, currentMonth, currentDay);

        public Route Route
        {
            get => route;
            set => route = value;
        }

        public float BusStandOnYPos => busStandOnYPos;
        public event Action<Passenger> OnPassengerEnteredBus;
        public event Action<Passenger> OnPassengerWasServed;
        public event Action<Passenger> OnPassengerWasUnserved;
        public event Action<Passenger> OnScammerWasServed;
        public event Action<Passenger> OnPassengerLegallyArriveAtDestination;
        public event Action<Passenger> OnScammerKickedOut;
        public event Action<Passenger> OnSuddenRuleViolatorKickedOut;
        public event Action<Passenger> OnNonScammerKickedOut;
        public event Action<Passenger> OnKickedOut;
        public event Action<Passenger> OnBecomeSuddenRuleViolator;
        public event Action<Passenger> OnBecomeLegal;
        public event Action<Passenger> OnStartFight;
        public event Action<Passenger> OnWonFight;
        public event Action OnLostFight;
        public event Action OnBusStop;

        public bool ResetBusBehaviourOccasionally => resetBusBehaviourOccasionally;
        public float StealInDarkChance => stealInDarkChance;
        public bool IsEndless => isEndless;
        public int PassengersServedOnRoute => _passengersServedOnRoute;

        private int _picklesInBus;

        /// <summary>
        /// Every assignment of 20 or more calls the achievement unlock, not only the first one that
        /// crosses 20.
        /// </summary>
        public int PicklesInBus
        {
            get => _picklesInBus;
            set
            {
                _picklesInBus = value;
                if (_picklesInBus >= 20)
                    SteamManager.Instance.UnlockAchievement("ACH_20_PICKLES_IN_TROLLEYBUS");
            }
        }

        /// <summary>
        /// Runs before Start. By the time of the first spawn, the socket is set and all weighted
        /// bags, including those of each passenger type on the route, are rebuilt from their
        /// premade entries.
        /// </summary>
        private void Awake()
        {
            passengersManagerSocket.Instance = this;

            ageGroupsWeightedBag.ClearBag();
            ageGroupsWeightedBag.InitializePremadeEntries();

            passengerTypesWeightedBag.ClearBag();
            passengerTypesWeightedBag.InitializePremadeEntries();

            foreach (PassengerData passengerData in route.PassengerTypes)
            {
                passengerData.ClearWeightedBags();
                passengerData.InitializePremadeEntries();
            }

            route.ClearWeightedBags();
            route.InitializePremadeEntries();
        }

        private void Start()
        {
            // Hub scenes leave global gravity untouched and load no name lists.
            if (isHub) return;

            // Physics.gravity is global, so each route scene sets it, restoring -9.81 when the
            // route does not modify it.
            if (route.IsGravityModified)
                Physics.gravity = new Vector3(0f, route.ModifiedGravity, 0f);
            else
                Physics.gravity = new Vector3(0f, -9.81f, 0f);

            // Splitting on both CR and LF handles either line ending. RemoveEmptyEntries drops the
            // blank entry between CR and LF, and Trim strips stray spaces.
            _surnames = Resources.Load<TextAsset>("surnames").text.Split(new[] { '\r', '\n' },
                    StringSplitOptions.RemoveEmptyEntries)
                .Select(surname => surname.Trim())
                .ToList();

            _maleNames = Resources.Load<TextAsset>("male_names").text.Split(new[] { '\r', '\n' },
                    StringSplitOptions.RemoveEmptyEntries)
                .Select(name => name.Trim())
                .ToList();

            _femaleNames = Resources.Load<TextAsset>("female_names").text.Split(new[] { '\r', '\n' },
                    StringSplitOptions.RemoveEmptyEntries)
                .Select(name => name.Trim())
                .ToList();

            // Forwards each stop increment as OnBusStop and ignores the route controller event's
            // three arguments.
            routeController.OnIncrementStop += (_, _, _) => { OnBusStop?.Invoke(); };

            _passengersServedOnRoute = 0;
        }

        private void Update()
        {
            if (isHub) return;

            // Throttles the bar and dinosaur updates to once per discontentUpdateInterval; with an
            // interval of 0 they run every frame.
            if (Time.time >= _nextDiscontentUpdateTime)
            {
                _nextDiscontentUpdateTime = Time.time + discontentUpdateInterval;
                discontentBar.SetValue(AverageDiscontent);

                routeController.TrySetDinosaurPosition(AverageDiscontent);
            }

            // Green counts in-bus passengers that are not scammers or ticketless, and red counts
            // the rest, so the two always sum to PassengersInBus.Length.
            greenPassengersAmountTMP.text =
                PassengersInBus.Where(p => !p.IsScammerOrNoTicket).Count()
                    .ToString();
            redPassengersAmountTMP.text =
                PassengersInBus.Where(p => p.IsScammerOrNoTicket)
                    .Count().ToString();
        }

        /// <summary>
        /// Without specificRoute the scene route is used throughout. With one, its bags and its
        /// passenger types' bags are rebuilt on every call, and the same ternaries then pick from
        /// it. A null spawnPos takes a random spawn point, and a null startBusStop gives a
        /// destination relative to the current stop.
        /// </summary>
        public GameObject SpawnPassenger(Vector3? spawnPos = null, BusStop startBusStop = null,
            Route specificRoute = null)
        {
            if (spawnPos == null)
                spawnPos = passengersSpawnLocations[Random.Range(0, passengersSpawnLocations.Length)].position;

            if (specificRoute != null)
            {
                specificRoute.ClearWeightedBags();
                specificRoute.InitializePremadeEntries();

                foreach (var passengerData in specificRoute.PassengerTypes.ToList())
                {
                    passengerData.ClearWeightedBags();
                    passengerData.InitializePremadeEntries();
                }
            }
            
            List<PassengerData> allSuitablePassengerTypes = specificRoute == null
                ? route.PassengerTypes.ToList()
                : specificRoute.PassengerTypes.ToList();

            // First rolls either an age group or a passenger kind, then narrows the route's types
            // to that value. Types marked ShouldBeOneInBus are dropped if any tracked passenger
            // already has them.
            if (specificRoute == null ? route.SpawnByAgeGroup : specificRoute.SpawnByAgeGroup)
            {
                var ageGroupToSpawn = ageGroupsWeightedBag.GetRandom();

                allSuitablePassengerTypes = allSuitablePassengerTypes.Where(pt => pt.AgeGroup == ageGroupToSpawn)
                    .ToList();

                allSuitablePassengerTypes = allSuitablePassengerTypes
                    .Where(pt => !pt.ShouldBeOneInBus || !_passengers.Any(p => p.PassengerData == pt))
                    .ToList();
            }
            else
            {
                var passengerTypeToSpawn = passengerTypesWeightedBag.GetRandom();

                allSuitablePassengerTypes = allSuitablePassengerTypes.Where(pt => pt.PassengerType == passengerTypeToSpawn)
                    .ToList();

                allSuitablePassengerTypes = allSuitablePassengerTypes
                    .Where(pt => !pt.ShouldBeOneInBus || !_passengers.Any(p => p.PassengerData == pt))
                    .ToList();
            }

            // If the filters leave nothing, a type is drawn uniformly from the route's full list,
            // ignoring both the rolled value and the one-in-bus rule.
            PassengerData suitablePassengerTypeToSpawn = allSuitablePassengerTypes.Count != 0
                ? allSuitablePassengerTypes[Random.Range(0, allSuitablePassengerTypes.Count)]
                : (specificRoute == null
                    ? route.PassengerTypes[Random.Range(0, route.PassengerTypes.Length)]
                    : specificRoute.PassengerTypes[Random.Range(0, specificRoute.PassengerTypes.Length)]);

            // Spawned with identity rotation; it is only turned further down when a start stop is
            // given.
            GameObject passengerGameObject = Instantiate(suitablePassengerTypeToSpawn.PassengerPrefab,
                (Vector3)spawnPos, Quaternion.identity);
            Passenger passenger = passengerGameObject.GetComponent<Passenger>();

            // Added to the list before its paying method is chosen, so it is already in the list
            // that the immediate-payment count scans.
            _passengers.Add(passenger);

            // Passes -1 when there is no start stop; DetermineDestinationBusStopIndex then
            // resolves the destination relative to the current stop.
            passenger.DestinationBusStopIndex =
                DetermineDestinationBusStopIndex(
                    startBusStop != null ? startBusStop.Index : -1);
            passenger.PassengerData = suitablePassengerTypeToSpawn;
            passenger.Route = specificRoute == null ? route : specificRoute;

            PassengerAI passengerAI = passenger.GetComponent<PassengerAI>();
            PassengerFight passengerFight = passenger.GetComponent<PassengerFight>();

            var ageGroup = suitablePassengerTypeToSpawn.AgeGroup;

            // An empty FullName on the type means a random name from the loaded lists.
            string fullName = suitablePassengerTypeToSpawn.FullName.Length == 0
                ? DetermineFullName(suitablePassengerTypeToSpawn.Sex)
                : suitablePassengerTypeToSpawn.FullName;

            DateTime dateOfBirth;

            // When only the year is fixed, the data string holds that year, and the month and day
            // are rolled. The day is clamped to that month's length in the fixed year, so a rolled
            // 29 February becomes the 28th in a non-leap fixed year.
            if (suitablePassengerTypeToSpawn.DobOnlyYear)
            {
                var year = Convert.ToInt32(suitablePassengerTypeToSpawn.DateOfBirth);
                var date = DetermineDateOfBirth(ageGroup);

                dateOfBirth = new DateTime(year, date.Month, Math.Min(date.Day, DateTime.DaysInMonth(year, date.Month)));
            }
            else
            {
                // An empty string rolls a full date; a set one is read as day.month.year, split on
                // dots.
                dateOfBirth = suitablePassengerTypeToSpawn.DateOfBirth.Length == 0
                    ? DetermineDateOfBirth(ageGroup)
                    : new DateTime(
                        Convert.ToInt32(suitablePassengerTypeToSpawn.DateOfBirth.Split('.')[2]),
                        Convert.ToInt32(suitablePassengerTypeToSpawn.DateOfBirth.Split('.')[1]),
                        Convert.ToInt32(suitablePassengerTypeToSpawn.DateOfBirth.Split('.')[0]));
            }


            // Unset on the data means "roll one". Any other value is fixed for the type.
            var payingMethod = suitablePassengerTypeToSpawn.PayingMethod == PayingMethods.Unset
                ? suitablePassengerTypeToSpawn.GetRandomPayingMethod()
                : suitablePassengerTypeToSpawn.PayingMethod;

            // Example: with the cap at 2 and two tracked Immediate payers, a third Immediate roll
            // becomes Wait.
            if (payingMethod == PayingMethods.Immediate)
                if (_passengers.Count(p => p.PayingMethod == PayingMethods.Immediate) >= maxImmediatePaymentPassengers)
                    payingMethod = PayingMethods.Wait;

            // An Unset desire to sit is rolled from the type, like the paying method above.
            var desireToSit = suitablePassengerTypeToSpawn.DesireToSit == DesireToSit.Unset
                ? suitablePassengerTypeToSpawn.GetRandomDesireToSit()
                : suitablePassengerTypeToSpawn.DesireToSit;

            var paymentType = suitablePassengerTypeToSpawn.PaymentType;

            // A type set to None has its payment type rolled from the route's list for the chosen
            // paying method; any other value is kept as set.
            if (paymentType == PaymentTypes.None)
                switch (payingMethod)
                {
                    case PayingMethods.Avoid:
                        paymentType = specificRoute == null
                            ? route.GetRandomAvoidPaymentType()
                            : specificRoute.GetRandomAvoidPaymentType();
                        break;
                    case PayingMethods.Wait:
                        paymentType = specificRoute == null
                            ? route.GetRandomWaitPaymentType()
                            : specificRoute.GetRandomWaitPaymentType();
                        break;
                    case PayingMethods.Immediate:
                        paymentType = specificRoute == null
                            ? route.GetRandomImmediatePaymentType()
                            : specificRoute.GetRandomImmediatePaymentType();
                        break;
                }

            Sprite avatarPhoto = suitablePassengerTypeToSpawn.AvatarPhoto;

            // Health and aggressiveness threshold come straight from the type data; the random
            // roll below can still make the passenger aggressive.
            passengerFight.MaxHealth = suitablePassengerTypeToSpawn.MaxHealth;
            passengerFight.AggressivenessThreshold = suitablePassengerTypeToSpawn.AggressivenessThreshold;

            passenger.FullName = fullName;
            passenger.DateOfBirth = dateOfBirth;
            passenger.AvatarPhoto = avatarPhoto;
            passenger.Sex = suitablePassengerTypeToSpawn.Sex;
            passenger.AgeGroup = ageGroup;
            passenger.PassengerType = suitablePassengerTypeToSpawn.PassengerType;

            passengerAI.PayingMethod = payingMethod;
            passenger.PaymentType = paymentType;
            passengerAI.DesireToSit = desireToSit;

            // Each Random.value check below rolls independently against a chance from the balance
            // manager; a chance of 0 never fires and 1 always does.
            if (Random.value < balanceManagerSocket.Instance.AggressiveChance)
                passengerFight.SetAggressive();

            // Chooses the factory that makes the passenger's payment items; a payment type outside
            // these six leaves ItemsFactory unassigned.
            switch (paymentType)
            {
                case PaymentTypes.Cash or PaymentTypes.CashFake:
                    passenger.ItemsFactory = cashFactory;

                    break;

                case PaymentTypes.Card or PaymentTypes.CardInvalid:
                    passenger.ItemsFactory = cardFactory;

                    break;

                case PaymentTypes.TravelPassCorrect or PaymentTypes.TravelPassIncorrect:
                    passenger.ItemsFactory = travelPassFactory;

                    break;
            }

            // The item list is chosen by sex and age group, or by passenger kind, matching how the
            // type was rolled. If no branch matches, the item stays None.
            if (Random.value < balanceManagerSocket.Instance.AdditionalItemChance)
            {
                AdditionalItem randomAdditionalItem = AdditionalItem.None;

                if (specificRoute == null ? route.SpawnByAgeGroup : specificRoute.SpawnByAgeGroup)
                {
                    if (suitablePassengerTypeToSpawn.Sex == Sex.Male &&
                        suitablePassengerTypeToSpawn.AgeGroup == AgeGroups.Adult)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomMenAdditionalItem()
                            : specificRoute.GetRandomMenAdditionalItem();
                    else if (suitablePassengerTypeToSpawn.Sex == Sex.Female &&
                             suitablePassengerTypeToSpawn.AgeGroup == AgeGroups.Adult)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomWomenAdditionalItem()
                            : specificRoute.GetRandomWomenAdditionalItem();

                    else if (suitablePassengerTypeToSpawn.Sex == Sex.Male &&
                             suitablePassengerTypeToSpawn.AgeGroup == AgeGroups.Child)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomBoysAdditionalItem()
                            : specificRoute.GetRandomBoysAdditionalItem();
                    else if (suitablePassengerTypeToSpawn.Sex == Sex.Female &&
                             suitablePassengerTypeToSpawn.AgeGroup == AgeGroups.Child)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomGirlsAdditionalItem()
                            : specificRoute.GetRandomGirlsAdditionalItem();

                    else if (suitablePassengerTypeToSpawn.Sex == Sex.Male &&
                             suitablePassengerTypeToSpawn.AgeGroup == AgeGroups.Older)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomOldMenAdditionalItem()
                            : specificRoute.GetRandomOldMenAdditionalItem();
                    else if (suitablePassengerTypeToSpawn.Sex == Sex.Female &&
                             suitablePassengerTypeToSpawn.AgeGroup == AgeGroups.Older)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomOldWomenAdditionalItem()
                            : specificRoute.GetRandomOldWomenAdditionalItem();
                }
                else
                {
                    if (suitablePassengerTypeToSpawn.PassengerType == PassengerTypes.Human)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomHumansAdditionalItem()
                            : specificRoute.GetRandomHumansAdditionalItem();
                    else if (suitablePassengerTypeToSpawn.PassengerType == PassengerTypes.Alien)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomAliensAdditionalItem()
                            : specificRoute.GetRandomAliensAdditionalItem();
                    else if (suitablePassengerTypeToSpawn.PassengerType == PassengerTypes.Robot)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomRobotsAdditionalItem()
                            : specificRoute.GetRandomRobotsAdditionalItem();
                    else if (suitablePassengerTypeToSpawn.PassengerType == PassengerTypes.Fishman)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomFishmenAdditionalItem()
                            : specificRoute.GetRandomFishmenAdditionalItem();
                    else if (suitablePassengerTypeToSpawn.PassengerType == PassengerTypes.Crustacean)
                        randomAdditionalItem = specificRoute == null
                            ? route.GetRandomCrustaceansAdditionalItem()
                            : specificRoute.GetRandomCrustaceansAdditionalItem();
                }

                // First throws when no factory in the array has the rolled item type, including
                // None when no branch above matched.
                passenger.AdditionalItemsFactory = additionalItemFactories.First(f =>
                    f.AdditionalItemType == randomAdditionalItem);
            }

            // Picks a valuable pickupable prefab by the same scheme; when no branch matches, the
            // prefab is left unset.
            if (Random.value < balanceManagerSocket.Instance.ValuablePickupableItemChance)
            {
                if (specificRoute == null ? route.SpawnByAgeGroup : specificRoute.SpawnByAgeGroup)
                {
                    if (suitablePassengerTypeToSpawn.Sex == Sex.Male &&
                        suitablePassengerTypeToSpawn.AgeGroup == AgeGroups.Adult)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableMenItemPrefab()
                            : specificRoute.GetRandomValuablePickupableMenItemPrefab();
                    else if (suitablePassengerTypeToSpawn.Sex == Sex.Female &&
                             suitablePassengerTypeToSpawn.AgeGroup == AgeGroups.Adult)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableWomenItemPrefab()
                            : specificRoute.GetRandomValuablePickupableWomenItemPrefab();

                    else if (suitablePassengerTypeToSpawn.Sex == Sex.Male &&
                             suitablePassengerTypeToSpawn.AgeGroup == AgeGroups.Child)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableBoysItemPrefab()
                            : specificRoute.GetRandomValuablePickupableBoysItemPrefab();
                    else if (suitablePassengerTypeToSpawn.Sex == Sex.Female && suitablePassengerTypeToSpawn.AgeGroup ==
                             AgeGroups.Child)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableGirlsItemPrefab()
                            : specificRoute.GetRandomValuablePickupableGirlsItemPrefab();

                    else if (suitablePassengerTypeToSpawn.Sex == Sex.Male &&
                             suitablePassengerTypeToSpawn.AgeGroup == AgeGroups.Older)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableOldMenItemPrefab()
                            : specificRoute.GetRandomValuablePickupableOldMenItemPrefab();
                    else if (suitablePassengerTypeToSpawn.Sex == Sex.Female && suitablePassengerTypeToSpawn.AgeGroup ==
                             AgeGroups.Older)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableOldWomenItemPrefab()
                            : specificRoute.GetRandomValuablePickupableOldWomenItemPrefab();
                }
                else
                {
                    if (suitablePassengerTypeToSpawn.PassengerType == PassengerTypes.Human)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableHumansItemPrefab()
                            : specificRoute.GetRandomValuablePickupableHumansItemPrefab();
                    else if (suitablePassengerTypeToSpawn.PassengerType == PassengerTypes.Alien)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableAliensItemPrefab()
                            : specificRoute.GetRandomValuablePickupableAliensItemPrefab();
                    else if (suitablePassengerTypeToSpawn.PassengerType == PassengerTypes.Robot)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableRobotsItemPrefab()
                            : specificRoute.GetRandomValuablePickupableRobotsItemPrefab();
                    else if (suitablePassengerTypeToSpawn.PassengerType == PassengerTypes.Fishman)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableFishmenItemPrefab()
                            : specificRoute.GetRandomValuablePickupableFishmenItemPrefab();
                    else if (suitablePassengerTypeToSpawn.PassengerType == PassengerTypes.Crustacean)
                        passengerAI.ValuablePickupableItemPrefab = specificRoute == null
                            ? route.GetRandomValuablePickupableCrustaceansItemPrefab()
                            : specificRoute.GetRandomValuablePickupableCrustaceansItemPrefab();
                }
            }

            if (Random.value < balanceManagerSocket.Instance.StinkyChance)
                passenger.SetStinky();

            // Sandy and wet exclude each other: wet is only rolled after sandy fails. With
            // SandyChance 0.2 and WetChance 0.5, a passenger ends up wet with chance 0.8 × 0.5 =
            // 0.4.
            if (Random.value < balanceManagerSocket.Instance.SandyChance)
            {
                passenger.SetSandy();
            }
            else if (Random.value < balanceManagerSocket.Instance.WetChance)
            {
                passenger.SetWet();
            }

            // The flies coroutine runs on this manager, so it stops if this manager's object is
            // deactivated or destroyed.
            if (Random.value < balanceManagerSocket.Instance.FliesChance)
                StartCoroutine(passenger.SetFliesCloud(true));

            // Every passenger's AI gets the same shadow bus object.
            passengerAI.ShadowBus = shadowBus;

            // Each += adds the manager event's current delegate list, not the event itself.
            // Handlers subscribed to the manager after this spawn are never reached by this
            // passenger, and an event with no subscribers adds nothing. The passenger's
            // knocked-out event feeds OnWonFight, and its won-fight event feeds OnLostFight.
            passenger.OnEnteredBus += OnPassengerEnteredBus;
            passenger.OnWasServed += OnPassengerWasServed;
            passenger.OnWasUnserved += OnPassengerWasUnserved;
            passenger.OnScammerWasServed += OnScammerWasServed;
            passenger.OnLegallyArriveAtDestination += OnPassengerLegallyArriveAtDestination;
            passenger.OnScammerKickedOut += OnScammerKickedOut;
            passenger.OnSuddenRuleViolatorKickedOut += OnSuddenRuleViolatorKickedOut;
            passenger.OnNonScammerKickedOut += OnNonScammerKickedOut;
            passenger.OnBecomeSuddenRuleViolator += OnBecomeSuddenRuleViolator;
            passenger.OnBecomeLegal += OnBecomeLegal;
            passenger.OnStartFight += OnStartFight;
            passenger.OnKnockedOut += OnWonFight;
            passenger.OnWonFight += OnLostFight;

            // Stats handlers are attached only if a stats manager exists at spawn time.
            // MaxPassengersOnBoard is assigned the current in-bus count on each entry.
            if (statsManagerSocket?.Instance != null)
            {
                passenger.OnWasServed += _ => statsManagerSocket.Instance.PassengersServed += 1;
                passenger.OnStartFight += _ => statsManagerSocket.Instance.FightsStarted += 1;
                passenger.OnKnockedOut += _ => statsManagerSocket.Instance.FightsWon += 1;
                passenger.OnKickedOut += _ => statsManagerSocket.Instance.PassengersEjected += 1;
                passenger.OnNonScammerKickedOut += _ => statsManagerSocket.Instance.InnocentPassengersEjected += 1;
                passenger.OnValuableTaken += () => statsManagerSocket.Instance.ValuablesStolen += 1;
                passenger.OnEnteredBus += _ =>
                    statsManagerSocket.Instance.MaxPassengersOnBoard = PassengersInBus.Length;
            }

            // Turns the passenger to face along the stop's forward axis.
            if (startBusStop != null)
                passengerGameObject.transform.rotation = Quaternion.LookRotation(startBusStop.transform.forward);

            // Counts served passengers for PassengersServedOnRoute, whether or not a stats manager
            // exists.
            passenger.OnWasServed += _ => { _passengersServedOnRoute++; };

            return passengerGameObject;
        }

        /// <summary>
        /// Builds a passenger from explicit choices instead of rolls. There are no aggressive,
        /// stinky, sandy, wet or flies rolls, the scene route is always used, and AlwaysWithChange
        /// is set. startBusStop must be given, because its Index is read without a null check.
        /// </summary>
        public GameObject SpawnSpecificPassenger(PassengerData typeToSpawn, PayingMethods payingMethod,
            DesireToSit desireToSit, PaymentTypes paymentType, PassengerAdditionalItemsFactory additionalItemsFactory,
            ValuablePickupableItem valuablePickupableItem, Vector3? spawnPos = null,
            BusStop startBusStop = null)
        {
            if (spawnPos == null)
                spawnPos = passengersSpawnLocations[Random.Range(0, passengersSpawnLocations.Length)].position;

            GameObject passengerGameObject =
                Instantiate(typeToSpawn.PassengerPrefab, (Vector3)spawnPos, Quaternion.identity);
            Passenger passenger = passengerGameObject.GetComponent<Passenger>();

            _passengers.Add(passenger);

            // Sets the destination two stops past the start, wrapping to 0. With 7 stops, a start
            // of 3 gives 5; a start of 5 gives 0, because 7 is not below 7.
            int curIndex = startBusStop.Index + 1;
            passenger.DestinationBusStopIndex =
                curIndex + 1 < routeController.BusStops.Length ? curIndex + 1 : 0;
            passenger.PassengerData = typeToSpawn;
            passenger.Route = route;
            passenger.AlwaysWithChange = true;

            PassengerAI passengerAI = passenger.GetComponent<PassengerAI>();
            PassengerFight passengerFight = passenger.GetComponent<PassengerFight>();

            var ageGroup = typeToSpawn.AgeGroup;

            string fullName = typeToSpawn.FullName.Length == 0
                ? DetermineFullName(typeToSpawn.Sex)
                : typeToSpawn.FullName;

            DateTime dateOfBirth;

            if (typeToSpawn.DobOnlyYear)
            {
                var year = Convert.ToInt32(typeToSpawn.DateOfBirth);
                var date = DetermineDateOfBirth(ageGroup);

                dateOfBirth = new DateTime(year, date.Month, Math.Min(date.Day, DateTime.DaysInMonth(year, date.Month)));
            }
            else
            {
                dateOfBirth = typeToSpawn.DateOfBirth.Length == 0
                    ? DetermineDateOfBirth(ageGroup)
                    : new DateTime(
                        Convert.ToInt32(typeToSpawn.DateOfBirth.Split('.')[2]),
                        Convert.ToInt32(typeToSpawn.DateOfBirth.Split('.')[1]),
                        Convert.ToInt32(typeToSpawn.DateOfBirth.Split('.')[0]));
            }

            // Fight values come from the type, as in SpawnPassenger, but aggression is never
            // rolled here.
            passengerFight.MaxHealth = typeToSpawn.MaxHealth;
            passengerFight.AggressivenessThreshold = typeToSpawn.AggressivenessThreshold;

            passenger.FullName = fullName;
            passenger.DateOfBirth = dateOfBirth;
            passenger.AvatarPhoto = typeToSpawn.AvatarPhoto;
            passenger.Sex = typeToSpawn.Sex;
            passenger.AgeGroup = ageGroup;
            passenger.PassengerType = typeToSpawn.PassengerType;

            passengerAI.PayingMethod = payingMethod;
            passenger.PaymentType = paymentType;
            passengerAI.DesireToSit = desireToSit;

            switch (paymentType)
            {
                case PaymentTypes.Cash or PaymentTypes.CashFake:
                    passenger.ItemsFactory = cashFactory;

                    break;

                case PaymentTypes.Card or PaymentTypes.CardInvalid:
                    passenger.ItemsFactory = cardFactory;

                    break;

                case PaymentTypes.TravelPassCorrect or PaymentTypes.TravelPassIncorrect:
                    passenger.ItemsFactory = travelPassFactory;

                    break;
            }

            // The caller's item factory and valuable prefab are assigned as given, with no lookup.
            passenger.AdditionalItemsFactory = additionalItemsFactory;

            passengerAI.ValuablePickupableItemPrefab = valuablePickupableItem;
            passengerAI.ShadowBus = shadowBus;

            passenger.OnEnteredBus += OnPassengerEnteredBus;
            passenger.OnWasServed += OnPassengerWasServed;
            passenger.OnWasUnserved += OnPassengerWasUnserved;
            passenger.OnScammerWasServed += OnScammerWasServed;
            passenger.OnLegallyArriveAtDestination += OnPassengerLegallyArriveAtDestination;
            passenger.OnScammerKickedOut += OnScammerKickedOut;
            passenger.OnSuddenRuleViolatorKickedOut += OnSuddenRuleViolatorKickedOut;
            passenger.OnNonScammerKickedOut += OnNonScammerKickedOut;
            passenger.OnBecomeSuddenRuleViolator += OnBecomeSuddenRuleViolator;
            passenger.OnBecomeLegal += OnBecomeLegal;
            passenger.OnStartFight += OnStartFight;
            passenger.OnKnockedOut += OnWonFight;
            passenger.OnWonFight += OnLostFight;

            if (statsManagerSocket?.Instance != null)
            {
                passenger.OnWasServed += _ => statsManagerSocket.Instance.PassengersServed += 1;
                passenger.OnStartFight += _ => statsManagerSocket.Instance.FightsStarted += 1;
                passenger.OnKnockedOut += _ => statsManagerSocket.Instance.FightsWon += 1;
                passenger.OnKickedOut += _ => statsManagerSocket.Instance.PassengersEjected += 1;
                passenger.OnNonScammerKickedOut += _ => statsManagerSocket.Instance.InnocentPassengersEjected += 1;
                passenger.OnValuableTaken += () => statsManagerSocket.Instance.ValuablesStolen += 1;
                passenger.OnEnteredBus += _ =>
                    statsManagerSocket.Instance.MaxPassengersOnBoard = PassengersInBus.Length;
            }

            if (startBusStop != null)
                passengerGameObject.transform.rotation = Quaternion.LookRotation(startBusStop.transform.forward);

            passenger.OnWasServed += _ => { _passengersServedOnRoute++; };

            return passengerGameObject;
        }

        /// <summary>
        /// With withValuable set, also removes the valuable item this passenger dropped, if any.
        /// The passenger leaves the list before its object is destroyed, and Unity destroys the
        /// object at the end of the frame.
        /// </summary>
        public void RemovePassenger(Passenger passenger, bool withValuable = false)
        {
            _passengers.Remove(passenger);

            if (withValuable && passenger.DroppedValuable)
            {
                PassengerAI passengerAI = passenger.GetComponent<PassengerAI>();

                passengerAI.RemoveValuablePickupableItem();
            }

            Destroy(passenger.gameObject);
        }

        /// <summary>
        /// Ends the active passenger's interaction first, passing setBufferPhrase through, and
        /// clears it before the state change.
        /// </summary>
        public void ActivateStunnedState(bool setBufferPhrase = true)
        {
            if (_activePassenger != null)
                _activePassenger.DeactivateInteraction(setBufferPhrase);

            _activePassenger = null;

            stateController.ChangeState(States.StunnedState);
        }

        /// <summary>
        /// Replaces any earlier active passenger without ending its interaction.
        /// </summary>
        public void ActivateDialogueState(Passenger passenger)
        {
            _activePassenger = passenger;

            stateController.ChangeState(States.DialogueState, passenger);
        }

        /// <summary>
        /// Sets _activePassenger at once and stands a sitting passenger up first. The fight state
        /// starts 0.1 seconds later through a coroutine.
        /// </summary>
        public void ActivateFightState(Passenger passenger)
        {
            _activePassenger = passenger;

            if (_activePassenger.IsSitting)
                _activePassenger.GetComponent<PassengerAI>().StandUp();

            StartCoroutine(TurnOnStateWithDelay(States.FightState, passenger, 0.1f));
        }

        public void ActivateRegularState(bool setBufferPhrase = true)
        {
            if (_activePassenger != null)
                _activePassenger.DeactivateInteraction(setBufferPhrase);

            _activePassenger = null;

            stateController.ChangeState(States.RegularState);
        }

        /// <summary>
        /// WaitForSeconds counts scaled time, so while Time.timeScale is 0 the state never changes.
        /// </summary>
        private IEnumerator TurnOnStateWithDelay(States state, Passenger passenger, float delay)
        {
            yield return new WaitForSeconds(delay);

            stateController.ChangeState(state, passenger);
        }

        /// <summary>
        /// Null outside dialogue and fight, once a regular or stunned state has cleared it.
        /// </summary>
        public Passenger GetActivePassenger()
        {
            return _activePassenger;
        }

        /// <summary>
        /// Builds the name as "first surname" from random entries. The lists must be loaded and
        /// non-empty: Random.Range(0, 0) yields 0, and indexing an empty list throws.
        /// </summary>
        private string DetermineFullName(Sex sex)
        {
            string firstName = sex == Sex.Male
                ? _maleNames[Random.Range(0, _maleNames.Count)]
                : _femaleNames[Random.Range(0, _femaleNames.Count)];
            string surname = _surnames[Random.Range(0, _surnames.Count)];

            return $"{firstName} {surname}";
        }

        /// <summary>
        /// On normal or endless routes, years count back from currentYear. For an adult with
        /// currentYear 500 the call is Random.Range(460, 483), giving 460 to 482. On prehistoric
        /// non-endless routes the offsets are added instead, giving 518 to 540. The day is rolled
        /// within the chosen month of that year.
        /// </summary>
        private DateTime DetermineDateOfBirth(AgeGroups ageGroup)
        {
            int maxDate = 0;
            int minDate = 0;

            switch (ageGroup)
            {
                case AgeGroups.Child:
                    maxDate = currentYear + (route.IsTravelPassPrehistoric && !isEndless ? 12 : -12);
                    minDate = currentYear + (route.IsTravelPassPrehistoric && !isEndless ? 6 : -6);
                    break;

                case AgeGroups.Adult:
                    maxDate = currentYear + (route.IsTravelPassPrehistoric && !isEndless ? 40 : -40);
                    minDate = currentYear + (route.IsTravelPassPrehistoric && !isEndless ? 18 : -18);
                    break;

                case AgeGroups.Older:
                    maxDate = currentYear + (route.IsTravelPassPrehistoric && !isEndless ? 80 : -80);
                    minDate = currentYear + (route.IsTravelPassPrehistoric && !isEndless ? 65 : -65);
                    break;
            }

            int year = route.IsTravelPassPrehistoric && !isEndless
                ? Random.Range(minDate, maxDate + 1)
                : Random.Range(maxDate, minDate + 1);

            int month = Random.Range(1, 13);
            int day = Random.Range(1, DateTime.DaysInMonth(year, month) + 1);

            return new DateTime(year, month, day);
        }

        /// <summary>
        /// A start of -1 gives the current stop plus 2 to 6, not wrapped. Otherwise the roll is a
        /// stop after the start, up to BusStops.Length (or up to 4 when endless), with Length
        /// mapped to 0. With 6 stops and a start of 2, the roll is 3 to 6, and 6 becomes 0.
        /// </summary>
        private int DetermineDestinationBusStopIndex(int startBusStopIndex)
        {
            if (startBusStopIndex == -1)
                return routeController.CurrentStopIndex + Random.Range(2, 7);

            int destIndex = Random.Range(startBusStopIndex + 1,
                isEndless ? 5 : routeController.BusStops.Length + 1);

            if (destIndex == routeController.BusStops.Length)
                destIndex = 0;

            return destIndex;
        }

        /// <summary>
        /// On normal routes the destination moves one stop and wraps from the last index to 0; on
        /// endless routes it just increments.
        /// </summary>
        public void TransitionDestinationBusStopToNext(Passenger passenger)
        {
            var busStopIndex = passenger.DestinationBusStopIndex;

            if (!isEndless)
            {
                if (busStopIndex + 1 < routeController.BusStops.Length)
                    passenger.DestinationBusStopIndex = busStopIndex + 1;
                else
                    passenger.DestinationBusStopIndex = 0;
            }
            else
                passenger.DestinationBusStopIndex = busStopIndex + 1;
        }

        /// <summary>
        /// Only cash and travel pass items raise an event. The as cast passes null args when e is
        /// of another type.
        /// </summary>
        public void RaiseItemTakeEvent(EventArgs e, Items.PassengerItem item)
        {
            if (item is CashUnit)
                OnCashTake?.Invoke(this, e as CashEventArgs);
            else if (item is TravelPassUnit)
                OnTravelPassTake?.Invoke(this, e as TravelPassEventArgs);
        }

        /// <summary>
        /// Scales the base amount by 1/sqrt(log2(n+1)). With 3 tracked passengers log2(4) = 2, so
        /// each gets about 0.71 of the base; with 1 passenger the factor is 1. Every tracked
        /// passenger is raised, whether in the bus or not.
        /// </summary>
        public void IncreaseAvgDiscontent()
        {
            var discontentIncrease = someoneKickedOutDiscontentIncrease;

            if (_passengers.Count > 0)
            {
                var logamount = (float)(1 / Math.Log(_passengers.Count + 1, 2));
                discontentIncrease *= (float)Math.Pow(logamount, 0.5);
            }

            _passengers.ForEach(p => { p.IncreaseDiscontent(discontentIncrease); });
        }

        public void ShowDiscontentThresholds()
        {
            discontentBar.ShowShopkeeperThreshold();
            discontentBar.ShowControllerThreshold();
            discontentBar.ShowDinosaurThreshold();
        }

        /// <summary>
        /// With the default true, only the shopkeeper and controller markers are hidden; pass false
        /// to hide the dinosaur marker too.
        /// </summary>
        public void HideDiscontentThresholds(bool withoutDinosaurOne = true)
        {
            discontentBar.HideShopkeeperThreshold();
            discontentBar.HideControllerThreshold();

            if (withoutDinosaurOne)
                return;

            discontentBar.HideDinosaurThreshold();
        }

        /// <summary>
        /// Runs the bar's animation as a coroutine on this manager; smoothly is passed through to
        /// the bar.
        /// </summary>
        public void SetThresholdsOnDiscontentBar(float controllerThresholdValue, float shopkeeperThresholdValue,
            float dinosaurThresholdValue, bool smoothly = true)
        {
            StartCoroutine(discontentBar.SetThresholdsVisual(controllerThresholdValue, shopkeeperThresholdValue,
                dinosaurThresholdValue, smoothly));
        }

        public void SetDinosaurThresholdOnDiscontentBar(float dinosaurThresholdValue, bool smoothly = true)
        {
            StartCoroutine(discontentBar.SetDinosaurThresholdVisual(dinosaurThresholdValue, smoothly));
        }

        /// <summary>
        /// The count comes from all tracked passengers, but victims are drawn only from those in
        /// the bus, without repeats. With 10 tracked and 0.3, three are hit, or fewer if fewer than
        /// three are aboard. Each gets an upward impulse of 200 to 300.
        /// </summary>
        public void HitPartOfPassengers(float percentage, float knockoutTime = 0f)
        {
            var countToHit = Mathf.RoundToInt(_passengers.Count * percentage);

            var pickedPassengers = new List<Passenger>();
            var randomPassengers = new List<Passenger>(PassengersInBus);

            for (var i = 0; i < countToHit && randomPassengers.Count > 0; i++)
            {
                var index = Random.Range(0, randomPassengers.Count);
                var pickedPassenger = randomPassengers[index];

                pickedPassengers.Add(pickedPassenger);
                randomPassengers.RemoveAt(index);
            }

            foreach (Passenger passenger in pickedPassengers)
                passenger.GetComponent<PassengerAI>().HandleGettingHit(
                    new Vector3(0f, Random.Range(200f, 300f), 0f),
                    knockoutTime, forceMode: ForceMode.Impulse);
        }

        /// <summary>
        /// Always removes index 0 because RemovePassenger shrinks the list; a foreach over the list
        /// would throw when it changed.
        /// </summary>
        public void RemoveAllPassengers(bool withValuables = false)
        {
            while (_passengers.Count > 0)
                RemovePassenger(_passengers[0], withValuables);
        }

        /// <summary>
        /// True only when the generator lights neither object.
        /// </summary>
        public bool ArePassengerAndPlayerUnlit(GameObject passenger, GameObject player)
        {
            return !generator.IsObjectLit(passenger) && !generator.IsObjectLit(player);
        }

        public void HideNightBusAttributes()
        {
            generator.HideNightBusAttributes();
        }

        public void TurnOffNightBusAttributesColliders()
        {
            generator.TurnOffNightBusAttributesColliders();
        }

        /// <summary>
        /// Maps the month number to a localization key; a month outside 1 to 12 throws. Korean,
        /// Japanese and Chinese locales get year, month, day order, with an era prefix on
        /// prehistoric non-endless routes. Every other locale gets day, month, year, with a suffix
        /// from "bcKey" whenever the route is prehistoric.
        /// </summary>
        public string GetCurrentDateString()
        {
            string monthKey;
            switch (currentMonth)
            {
                case 1:
                    monthKey = "januaryKey";
                    break;
                case 2:
                    monthKey = "februaryKey";
                    break;
                case 3:
                    monthKey = "marchKey";
                    break;
                case 4:
                    monthKey = "aprilKey";
                    break;
                case 5:
                    monthKey = "mayKey";
                    break;
                case 6:
                    monthKey = "juneKey";
                    break;
                case 7:
                    monthKey = "julyKey";
                    break;
                case 8:
                    monthKey = "augustKey";
                    break;
                case 9:
                    monthKey = "septemberKey";
                    break;
                case 10:
                    monthKey = "octoberKey";
                    break;
                case 11:
                    monthKey = "novemberKey";
                    break;
                case 12:
                    monthKey = "decemberKey";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var date = string.Empty;
            var languageCode = LocalizationSettings.SelectedLocale.Identifier.Code;

            // Matches on the locale code's prefix, so regional variants such as zh-TW take the
            // same branch.
            if (languageCode.StartsWith("ko"))
            {
                if (route.IsTravelPassPrehistoric && !isEndless)
                    date =
                        $"기원전 {currentYear}년 {localizationManagerSocket.Instance.GetInGameString(monthKey).GetLocalizedString()} {currentDay}일";
                else
                    date =
                        $"{currentYear}년 {localizationManagerSocket.Instance.GetInGameString(monthKey).GetLocalizedString()} {currentDay}일";
            }
            else if (languageCode.StartsWith("ja") || languageCode.StartsWith("zh"))
            {
                if (route.IsTravelPassPrehistoric && !isEndless)
                {
                    // Japanese and Chinese share this branch; the prehistoric prefix is chosen by
                    // language.
                    if (languageCode.StartsWith("ja"))
                        date =
                            $"紀元前{currentYear}年{localizationManagerSocket.Instance.GetInGameString(monthKey).GetLocalizedString()}{currentDay}日";
                    else if (languageCode.StartsWith("zh"))
                        date =
                            $"公元前{currentYear}年{localizationManagerSocket.Instance.GetInGameString(monthKey).GetLocalizedString()}{currentDay}日";
                }
                else
                    date =
                        $"{currentYear}年{localizationManagerSocket.Instance.GetInGameString(monthKey).GetLocalizedString()}{currentDay}日";
            }
            else
            {
                date =
                    $"{currentDay} {localizationManagerSocket.Instance.GetInGameString(monthKey).GetLocalizedString()} {currentYear}{(route.IsTravelPassPrehistoric ? " " + localizationManagerSocket.Instance.GetInGameString("bcKey").GetLocalizedString() : string.Empty)}";
            }

            return date;
        }
    }
}

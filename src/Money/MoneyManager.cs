/*
 * Tracks the player's money as a count per bill denomination, mirrors each change into the bag
 * unit and an on-screen total, and turns passenger events into rewards and fines. Awake registers
 * in the socket and, outside the hub, loads the starting bills. Start, also skipped in the hub,
 * subscribes to bag, passenger and locale events, sets up the goal display and may run a one-time
 * tutorial. Rewards become bills through GetBillsFromAmount and are added one at a time. Fines
 * take bills from the largest value down and give change back. Each change can also post a
 * localized description to a capped on-screen list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bag;
using Localization;
using Passengers;
using Routes;
using Routes.Assessment;
using SuddenRules;
using Stats;
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace Money
{
    public class MoneyManager : MonoBehaviour, IMoneyManager
    {
        [SerializeField] private MoneyManagerSocket moneyManagerSocket;
        [SerializeField] private LocalizationManagerSocket localizationManagerSocket;
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private SuddenRulesManagerSocket suddenRulesManagerSocket;
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private AssessmentManagerSocket assessmentManagerSocket;
        
        [SerializeField] private Menus.PauseMenu pauseMenu;
        [SerializeField] private InputActionReference proceedAction;

        /// <summary>
        /// Defines both the known denominations (_allBills) and the starting counts. Two entries
        /// with the same bill value would make Dictionary.Add throw.
        /// </summary>
        [SerializeField] private List<BillsAmount> initialAmounts;
        [SerializeField] private Route route;
        [SerializeField] private bool isHub;
        [SerializeField] private bool isTutorial;
        [SerializeField] private int ticketCost;
        [SerializeField] private BagUnit bagUnit;
        [SerializeField] private KuliokUnit kuliokUnit;
        
        [SerializeField] private TMP_Text moneyAmountTMP;
        
        [SerializeField] private Animator additionAnimator;
        [SerializeField] private TMP_Text additionAmountTMP;
        
        [SerializeField] private Animator deductionAnimator;
        [SerializeField] private TMP_Text deductionAmountTMP;
        
        [SerializeField] private GameObject moneyGoalPanel;
        [SerializeField] private TMP_Text moneyAmountGoalTMP;
        [SerializeField] private Color moneyGoalAchievedColor;
        
        [SerializeField] private AudioSource addBillsSound;
        [SerializeField] private AudioSource deductAmountSound;
        
        [SerializeField] private Image stealImage;
        /// <summary>
        /// Set by StartStealAnimationTimer. While it is true, PlayStealImageAnimation keeps pulsing
        /// and refuses to start a second run.
        /// </summary>
        private bool _stealAnimationPlaying;
        [SerializeField] private float stealAnimationDuration;
        
        /// <summary>
        /// Money added on the current route only. It is reset in Awake and reported to stats as the
        /// best-route figure.
        /// </summary>
        private int _moneyEarnedOnRoute;

        [SerializeField] private int wasServedReward;
        [SerializeField] private string wasServedKey;
        
        [SerializeField] private int scammerServedFine;
        [SerializeField] private string scammerServedKey;
        
        [SerializeField] private int arriveAtDestinationReward;
        [SerializeField] private string arriveAtDestinationKey;
        
        [SerializeField] private int rulebreakerKickedOutReward;
        [SerializeField] private string rulebreakerKickedOutKey;
        
        [SerializeField] private int suddenRuleViolatorKickedOutReward;
        [SerializeField] private string suddenRuleViolatorKickedOutKey;
        
        [SerializeField] private int wonFightReward;
        [SerializeField] private int wonFightScammerReward;
        [SerializeField] private string wonFightKey;
        
        [SerializeField] private int lostFightFine;
        [SerializeField] private string lostFightKey;
        
        [SerializeField] private int perNonScammerAtBusStopReward;
        [SerializeField] private string nonScammersAtBusStopKey;

        [SerializeField] private string suddenRuleViolatorsAtBusStopKey;
        
        [SerializeField] private GameObject moneyActionsDescriptions;
        [SerializeField] private GameObject moneyActionDescriptionPrefab;
        [SerializeField] private int moneyActionsLimit;
        private List<MoneyActionDescription> _moneyActionDescriptions = new();

        [SerializeField] private GameObject moneyGoalTutorialPanel;
        [SerializeField] private GameObject moneyGoalTutorialFirstWindow;
        
        public int TicketCost
        {
            get => ticketCost;
            set => ticketCost = value;
        }

        /// <summary>
        /// Maps a denomination value to its Bill. Ordering these keys drives both change-making
        /// loops. MaxBillValue throws if it is empty, as it stays in the hub, where Awake returns
        /// early.
        /// </summary>
        private Dictionary<int, Bill> _allBills = new();
        public Dictionary<int, Bill> AllBills => _allBills;
        public int MaxBillValue => _allBills.Keys.Max();
        
        private Dictionary<Bill, int> _playerBills = new();
        public Dictionary<Bill, int> PlayerBills => _playerBills;
        
        /// <summary>
        /// Sum of value times count. For example, two 10s and one 50 give 70.
        /// </summary>
        public int TotalAmount => _playerBills.Select(b => b.Key.Value * b.Value).Sum();
        
        /// <summary>
        /// A goal of -1 means the route has no money goal. Start and RenderAmount hide and skip the
        /// goal for that value.
        /// </summary>
        public int MoneyGoal => route.RouteMoneyGoal;

        
        
        private void Awake()
        {
            // Registered before the hub check, so the hub scene also exposes this manager through
            // the socket.
            moneyManagerSocket.Instance = this;
            
            if (isHub)
                return;
            
            SetInitialBillsAmounts();
            _moneyEarnedOnRoute = 0;
        }

        private void Start()
        {
            if (isHub)
                return;
            
            // Changes made inside the bag flow back here through UpdateBillAmount, so both sides
            // agree.
            bagUnit.OnBillsUpdated += UpdateBillAmount;

            passengersManagerSocket.Instance.OnPassengerWasServed += _ =>
                AddBillsToBag(GetBillsFromAmount(wasServedReward), localizationManagerSocket.Instance.GetMoneyActionsDescriptionsString(wasServedKey));
            
            passengersManagerSocket.Instance.OnPassengerLegallyArriveAtDestination += _ =>
                AddBillsToBag(GetBillsFromAmount(arriveAtDestinationReward), localizationManagerSocket.Instance.GetMoneyActionsDescriptionsString(arriveAtDestinationKey));
            
            passengersManagerSocket.Instance.OnScammerKickedOut += _ =>
                AddBillsToBag(GetBillsFromAmount(rulebreakerKickedOutReward), localizationManagerSocket.Instance.GetMoneyActionsDescriptionsString(rulebreakerKickedOutKey));
            
            passengersManagerSocket.Instance.OnSuddenRuleViolatorKickedOut += _ =>
                AddBillsToBag(GetBillsFromAmount(suddenRuleViolatorKickedOutReward), localizationManagerSocket.Instance.GetMoneyActionsDescriptionsString(suddenRuleViolatorKickedOutKey));
            
            // The won-fight event passes an object with IsScammer, and beating a scammer can pay a
            // different reward.
            passengersManagerSocket.Instance.OnWonFight += isScammer =>
                AddBillsToBag(isScammer.IsScammer ? GetBillsFromAmount(wonFightScammerReward) : GetBillsFromAmount(wonFightReward), localizationManagerSocket.Instance.GetMoneyActionsDescriptionsString(wonFightKey));
            
            passengersManagerSocket.Instance.OnBusStop += () => AddNonScammersBusStopReward();
            
            passengersManagerSocket.Instance.OnLostFight += () => DeductAmountFromBag(lostFightFine, localizationManagerSocket.Instance.GetMoneyActionsDescriptionsString(lostFightKey));
            
            passengersManagerSocket.Instance.OnScammerWasServed += _ =>
                DeductAmountFromBag(scammerServedFine, localizationManagerSocket.Instance.GetMoneyActionsDescriptionsString(scammerServedKey));

            localizationManagerSocket.Instance.OnLocaleChanged += MoneyActionDescriptionsPutNumbers;

            // A goal of -1 hides both the goal panel and its number.
            if (route.RouteMoneyGoal != -1)
            {
                moneyAmountGoalTMP.text = route.RouteMoneyGoal.ToString();
            }
            else
            {
                moneyGoalPanel.SetActive(false);
                moneyAmountGoalTMP.gameObject.SetActive(false);
            }

            // PlayerPrefs.GetInt returns 0 for a missing key, so the tutorial shows on first play
            // and then never again once the flag is saved.
            if (!isHub && !isTutorial && PlayerPrefs.GetInt("showedMoneyGoalTutorial") == 0)
            {
                StartCoroutine(ShowMoneyGoalTutorial());
            }
            
            // ShowMoneyGoalTutorial polls this action, so it must be enabled.
            proceedAction.action.Enable();
        }

        /// <summary>
        /// Waits until the route tutorial window closes, then shows this panel and pauses the game
        /// without its UI. WaitForSecondsRealtime still counts while paused, and it ignores input
        /// for one real second so an earlier press doesn't skip the window. After that it waits for
        /// the proceed action, resumes, hides the panel and saves the flag.
        /// </summary>
        private IEnumerator ShowMoneyGoalTutorial()
        {
            yield return new WaitUntil(() => !assessmentManagerSocket.Instance.RouteTutorialWindowActive);
            
            moneyGoalTutorialPanel.SetActive(true);
            moneyGoalTutorialFirstWindow.SetActive(true);
            pauseMenu.PauseGame(showUI:false);
            yield return new WaitForSecondsRealtime(1f);
            yield return new WaitUntil(() => proceedAction.action.WasPerformedThisFrame());
            
            pauseMenu.ResumeGame();
            moneyGoalTutorialPanel.SetActive(false);
            moneyGoalTutorialFirstWindow.SetActive(false);
            PlayerPrefs.SetInt("showedMoneyGoalTutorial", 1);
        }
        
        /// <summary>
        /// Both dictionaries are cleared first, so calling this again doesn't throw on keys that
        /// already exist. The counts are then pushed into the bag and the display.
        /// </summary>
        public void SetInitialBillsAmounts()
        {
            _playerBills.Clear();
            _allBills.Clear();
            foreach (var b in initialAmounts)
            {
                _playerBills.Add(b.Bill, b.Amount);
                _allBills.Add(b.Bill.Value, b.Bill);
            }
            
            bagUnit.SetBillsAmounts(_playerBills);

            RenderAmount();
        }

        /// <summary>
        /// Same as SetInitialBillsAmounts, but every denomination gets 50 bills.
        /// </summary>
        public void SetMaxBillsAmounts()
        {
            _playerBills.Clear();
            _allBills.Clear();
            foreach (var b in initialAmounts)
            {
                _playerBills.Add(b.Bill, 50);
                _allBills.Add(b.Bill.Value, b.Bill);
            }
            
            bagUnit.SetBillsAmounts(_playerBills);

            RenderAmount();
        }

        /// <summary>
        /// Called by the bag. It writes the count directly and doesn't call the bag back, so no
        /// update loop forms.
        /// </summary>
        private void UpdateBillAmount(Bill bill, int amount)
        {
            _playerBills[bill] = amount;
            RenderAmount();
        }
        
        /// <summary>
        /// Both labels turn the goal color once the total reaches a set goal. In every other case
        /// they go back to white.
        /// </summary>
        private void RenderAmount()
        {
            moneyAmountTMP.text = TotalAmount.ToString();
            if (route.RouteMoneyGoal != -1)
            {
                if (TotalAmount >= route.RouteMoneyGoal)
                {
                    moneyAmountTMP.color = moneyGoalAchievedColor;
                    moneyAmountGoalTMP.color = moneyGoalAchievedColor;
                    return;
                }
            }
            moneyAmountTMP.color = Color.white;
            moneyAmountGoalTMP.color = Color.white;
        }

        /// <summary>
        /// The amount may be negative: DeductAmountFromBag passes -1 to remove one bill. Unknown
        /// bills are added as new keys, and the bag gets the new count.
        /// </summary>
        private void AddBillToBag(Bill bill, int amount)
        {
            if (_playerBills.ContainsKey(bill))
                _playerBills[bill] += amount;
            else
                _playerBills.Add(bill, amount);
            
            bagUnit.SetBillAmount(bill, _playerBills[bill]);
            RenderAmount();
        }
        
        /// <summary>
        /// Each listed bill adds one of its kind. The popup, the earned total and MostMoneyHeld all
        /// use the sum of the bill values.
        /// </summary>
        public void AddBillsToBag(List<Bill> bills, LocalizedString actionDescriptionLocalizedString = null, string[] numbersToPut = null)
        {
            if (actionDescriptionLocalizedString != null)
                AddMoneyActionDescription(actionDescriptionLocalizedString, Color.green, numbersToPut);
            
            foreach (var b in bills)
                AddBillToBag(b, 1);
            
            additionAnimator.SetTrigger("Appear");
            additionAmountTMP.text = "<color=green>+</color>" + bills.Select(b => b.Value).Sum().ToString();
            
            addBillsSound.Play();
            
            if (statsManagerSocket?.Instance != null)
                statsManagerSocket.Instance.MostMoneyHeld = TotalAmount;
            
            AddMoneyEarned(bills.Select(b => b.Value).Sum());
        }
        
        /// <summary>
        /// A zero amount returns before any popup or sound. A fine larger than the total empties
        /// every count. Otherwise bills are taken from the highest denomination down until the fine
        /// is covered, and the overpayment comes back as change. Example with denominations 50 and
        /// 10, holding one 50 and two 10s, fine 30: the 50 is taken, the amount becomes -20, the 50
        /// is removed and two 10s are added. That leaves four 10s, a total of 40, which is 70 - 30.
        /// </summary>
        public void DeductAmountFromBag(int amount, LocalizedString actionDescriptionLocalizedString = null, string[] numbersToPut = null)
        {
            if (amount == 0)
                return;
            
            if (actionDescriptionLocalizedString != null)
                AddMoneyActionDescription(actionDescriptionLocalizedString, Color.red, numbersToPut);
            
            deductionAnimator.SetTrigger("Appear");
            deductionAmountTMP.text = "<color=red>-</color>" + amount.ToString();
            deductAmountSound.Play();
            
            // if very much - remove all money
            if (amount > TotalAmount)
            {
                // ToList takes a copy, so the loop can write into _playerBills while it goes.
                // Every starting denomination is then also zeroed in the bag.
                _playerBills.ToList().ForEach(b => { _playerBills[b.Key] = 0; bagUnit.SetBillAmount(b.Key, 0); });
                foreach (var b in initialAmounts)
                {
                    bagUnit.SetBillAmount(b.Bill, 0);
                }
                RenderAmount();
                return;
            }
            
            // try remove by bills
            List<Bill> billsToRemove = new();
            // Bills are counted down on a copy, so _playerBills changes only once the fine is
            // covered, through AddBillToBag.
            Dictionary<Bill, int> newAmounts = new(_playerBills);
            foreach (var pair in _allBills.OrderByDescending(b => b.Key).ToDictionary(b => b.Key, b => b.Value))
            {
                while (newAmounts[pair.Value] > 0)
                {
                    billsToRemove.Add(pair.Value);
                    amount -= pair.Key;
                    newAmounts[pair.Value]--;
                    if (amount <= 0)
                    {
                        foreach (var b in billsToRemove)
                            AddBillToBag(b, -1);

                        // The amount went negative by the value overpaid with the last bill taken,
                        // and that value is returned as change.
                        var excessAmount = -amount;
                        if (excessAmount > 0)
                        {
                            foreach (var b in GetBillsFromAmount(excessAmount))
                                AddBillToBag(b, 1);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// MoneyEarned grows by each amount, and MostMoneyEarnedOnARoute is given the running total
        /// for this route.
        /// </summary>
        public void AddMoneyEarned(int amount)
        {
            _moneyEarnedOnRoute += amount;
            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.MoneyEarned += amount;
                statsManagerSocket.Instance.MostMoneyEarnedOnARoute = _moneyEarnedOnRoute;
            }
        }

        /// <summary>
        /// At the limit, the oldest entry is told to disappear. Entries leave the list only when
        /// their OnDisappear handler runs. The number flag is set only when numbers are given, so
        /// MoneyActionDescriptionsPutNumbers can find these entries later.
        /// </summary>
        private void AddMoneyActionDescription(LocalizedString localizedString, Color color, string[] numbersToPut)
        {
            if (_moneyActionDescriptions.Count >= moneyActionsLimit)
                _moneyActionDescriptions[0].Disappear();
            
            var newDescription = Instantiate(moneyActionDescriptionPrefab, moneyActionsDescriptions.transform).GetComponent<MoneyActionDescription>();
            newDescription.SetColor(color);
            newDescription.SetLocalizedString(localizedString);
            _moneyActionDescriptions.Add(newDescription);
            newDescription.OnDisappear += () => _moneyActionDescriptions.Remove(newDescription);
            
            if (numbersToPut is { Length: > 0 })
            {
                newDescription.SetWithNumbers(true);
                newDescription.PutNumbersIntoDescriptionTMP(numbersToPut);
            }
        }

        /// <summary>
        /// Runs on locale change. Number insertion is re-run for each entry flagged WithNumbers,
        /// with no new numbers passed.
        /// </summary>
        private void MoneyActionDescriptionsPutNumbers()
        {
            foreach (var desc in _moneyActionDescriptions)
                if (desc.WithNumbers)
                    desc.PutNumbersIntoDescriptionTMP(null, true);
        }
        
        public void AddBillsToKuliok(List<Bill> bills)
        {
            kuliokUnit.AddBills(bills);
        }

        /// <summary>
        /// Each pass of the default mode takes the largest denomination not above what is left. For
        /// example, with 50, 20 and 10, an amount of 80 gives 50, 20 and 10. In randomize mode,
        /// each pass picks at random among the denominations not above what is left, so 80 might
        /// become four 20s.
        /// </summary>
        public List<Bill> GetBillsFromAmount(int amount, bool randomize=false)
        {
            List<Bill> resultingBills = new();
            var sortedBills = _allBills.OrderByDescending(b => b.Key).ToDictionary(b => b.Key, b => b.Value);

            while (amount > 0)
            {
                if (!randomize)
                {
                    foreach (var b in sortedBills)
                    {
                        if (amount >= b.Key)
                        {
                            resultingBills.Add(b.Value);
                            amount -= b.Key;
                            break;
                        }
                    }
                }
                else
                {
                    // Random.Range with int arguments excludes the upper bound, so the index
                    // always falls inside the list.
                    var randomizablePairs = sortedBills.ToList().Where(b => b.Key <= amount).ToList();
                    var randomPair = randomizablePairs[Random.Range(0, randomizablePairs.Count)];
                    resultingBills.Add(randomPair.Value);
                    amount -= randomPair.Key;
                }
            }

            return resultingBills;
        }

        public void AddNonScammersBusStopReward()
        {
            // Counts passengers on the bus that are not flagged IsScammerOrNoTicket. With none, no
            // reward or description appears.
            var nonScammers = passengersManagerSocket.Instance.PassengersInBus.Where(p => !p.IsScammerOrNoTicket).Count();
            if (nonScammers == 0)
                return;
            // For example, a per-passenger reward of 5 with 3 passengers gives 15, paid in
            // randomly chosen bills. The count is inserted into the description.
            var reward = perNonScammerAtBusStopReward * nonScammers;
            
            AddBillsToBag(GetBillsFromAmount(reward, true), localizationManagerSocket.Instance.GetMoneyActionsDescriptionsString(nonScammersAtBusStopKey), new[] {nonScammers.ToString()});
        }

        public void DeductRuleViolatorsPenalty()
        {
            var totalFine = suddenRulesManagerSocket.Instance.GetTotalFineForRuleViolators();
            var total = suddenRulesManagerSocket.Instance.GetTotalRuleViolatorsAmount();
            
            // A total fine of zero ends inside DeductAmountFromBag without any popup.
            DeductAmountFromBag(totalFine,localizationManagerSocket.Instance.GetMoneyActionsDescriptionsString(suddenRuleViolatorsAtBusStopKey), new[] {total.ToString()});
        }

        public bool HasEnoughMoney(int amount)
        {
            return TotalAmount >= amount;
        }

        public bool WasMoneyGoalAchieved()
        {
            return TotalAmount >= route.RouteMoneyGoal;
        }
        
        /// <summary>
        /// StartCoroutine runs the timer up to its first yield at once, so the flag is already true
        /// before the image appears. The image grows to full size, pulses between 0.75 and 1 until
        /// the timer clears the flag, then shrinks to zero and is hidden.
        /// </summary>
        public IEnumerator PlayStealImageAnimation()
        {
            if (_stealAnimationPlaying)
                yield break;
            
            StartCoroutine(StartStealAnimationTimer());
            stealImage.gameObject.SetActive(true);
            yield return Utils.StaticUtils.ChangeScale(stealImage.transform, new Vector3(1f, 1f, 1f), 0.35f);
            while (_stealAnimationPlaying)
            {
                yield return Utils.StaticUtils.ChangeScale(stealImage.transform, new Vector3(0.75f, 0.75f, 0.75f), 0.25f);
                yield return Utils.StaticUtils.ChangeScale(stealImage.transform, new Vector3(1f, 1f, 1f), 0.25f);
            }
            yield return Utils.StaticUtils.ChangeScale(stealImage.transform, new Vector3(0f, 0f, 0f), 0.25f);
            stealImage.gameObject.SetActive(false);
        }

        private IEnumerator StartStealAnimationTimer()
        {
            _stealAnimationPlaying = true;
            // This wait uses scaled time, so pausing the game stretches the animation.
            yield return new WaitForSeconds(stealAnimationDuration);
            _stealAnimationPlaying = false;
        }
    }
}

/*
 * Grades one bus route run by keeping two running totals, the most points the player could have
 * earned and the points actually earned. Passenger and inspector events raise these totals and
 * also feed per-category tallies. Money-goal bonus points are added only when a grade is shown,
 * either in the periodic pop-up bar, in the info overlay or in the final assessment. The final
 * assessment turns the score into a letter from F up to S, unlocks matching puttables on won
 * non-endless runs, posts to a Steam leaderboard and saves the best result per route. First-visit
 * tutorial windows for each route type and for night mode pause the game and wait for a proceed
 * input.
 */
using System.Collections;
using DataPersistance;
using Localization;
using Menus;
using Money;
using Passengers;
using Controllers;
using Hub.Puttables;
using Routes;
using Routes.Assessment;
using SuddenRules;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Endless;

namespace Routes.Assessment
{
    /// <summary>
    /// Registers itself through its socket, listens to passenger and controller events, and also
    /// takes part in the game's save and load cycle through LoadData and SaveData.
    /// </summary>
    public class AssessmentManager : MonoBehaviour, IAssessmentManager, IDataPersistance
    {
        [SerializeField] private AssessmentManagerSocket assessmentManagerSocket;
        [SerializeField] private GameEnd.GameEndManagerSocket gameEndManagerSocket;
        [SerializeField] private Endless.EndlessManagerSocket endlessManagerSocket;
        [SerializeField] private Hub.Puttables.PuttablesManagerSocket puttablesManagerSocket;
        [SerializeField] private SuddenRules.SuddenRulesManagerSocket suddenRulesManagerSocket;
        [SerializeField] private DataPersistance.DataPersistanceManagerSocket dataPersistanceManagerSocket;
        [SerializeField] private Passengers.PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private Controllers.ControllerManagerSocket controllerManagerSocket;
        [SerializeField] private Money.MoneyManagerSocket moneyManagerSocket;
        [SerializeField] private Localization.LocalizationManagerSocket localizationManagerSocket;
        [SerializeField] private Route route;
        /// <summary>
        /// Set in the inspector; endless runs skip the money goal and puttable unlocks, and they
        /// post stops survived to the leaderboard.
        /// </summary>
        public bool IsEndless => isEndless;
        /// <summary>
        /// Night runs read and write the night scene id and the night note puttables instead of the
        /// day ones.
        /// </summary>
        public bool IsNight => isNight;
        [SerializeField] private bool isTutorial = false;
        [SerializeField] private bool isEndless = false;
        [SerializeField] private bool isNight = false;
        /// <summary>
        /// When false, Start returns before any event subscription, counter reset, tutorial or
        /// input enabling, and the periodic bar coroutine exits at once.
        /// </summary>
        [SerializeField] private bool enableAssessment = true;
        [SerializeField] private LocalizeStringEvent routeNameLocalizeEvent;

        /// <summary>
        /// Sum of every point the player could have earned so far, not counting the money-goal
        /// bonus; penalties and inspector attacks raise it without raising the current score.
        /// </summary>
        private float _maxScoreWithoutMoneyGoal;
        /// <summary>
        /// Denominator for every ratio and threshold. It mirrors the value without the bonus until
        /// InitializeAssessment, ShowPeriodicAssessmentBarAfterTime or
        /// UpdateInfoOverlayAssessmentBar adds the money bonus.
        /// </summary>
        private float _maxScore;
        private float _currentScoreWithoutMoneyGoal;
        private float _currentScore;
        /// <summary>
        /// Float division, so before any maximum points exist (_maxScore is 0) this yields NaN or
        /// infinity rather than throwing.
        /// </summary>
        public float ScorePercentage =>  _currentScore / _maxScore;

        /// <summary>
        /// Fractions of _maxScore at which each letter is reached. The chain of checks in
        /// InitializeAssessment gives the right letter only if they rise from E to A.
        /// </summary>
        [SerializeField] private float eThresholdFractionValue;
        [SerializeField] private float dThresholdFractionValue;
        [SerializeField] private float cThresholdFractionValue;
        [SerializeField] private float bThresholdFractionValue;
        [SerializeField] private float aThresholdFractionValue;
        /// <summary>
        /// Absolute thresholds, rebuilt from the fractions by SetNotesThresholdValues each time
        /// _maxScore changes before display.
        /// </summary>
        private float _eThresholdValue;
        private float _dThresholdValue;
        private float _cThresholdValue;
        private float _bThresholdValue;
        private float _aThresholdValue;

        [SerializeField] private float passengerManageScore;
        [SerializeField] private float passengerFightScore;
        [SerializeField] private float passengerSuddenRuleScore;
        [SerializeField] private float controllerFollowPlayerScore;
        [SerializeField] private float perRuleViolatorInBusScore;
        /// <summary>
        /// Share of the bonus-free maximum added as the money-goal bonus. For example, 0.25 on a
        /// maximum of 40 adds 10 points to the maximum, and adds them to the score only if the goal
        /// was met.
        /// </summary>
        [SerializeField] private float moneyGoalAchievedScorePercentage;

        //ui
        //assessment bars
        [SerializeField] private AssessmentBar assessmentBar;
        [SerializeField] private AssessmentBar endlessAssessmentBar;
       
        [SerializeField] private GameObject periodicShowAssessmentLabel;
        /// <summary>
        /// Set once the periodic bar reports its value; Update then counts down to hiding the label
        /// while this stays true.
        /// </summary>
        private bool _periodicShowAssessmentLabelDisappearing = false;
        /// <summary>
        /// Guards Update so only one hide coroutine runs at a time; cleared again when that
        /// coroutine finishes.
        /// </summary>
        private bool _hidePeriodicShowAssessmentLabelStarted = false;
        [SerializeField] private Animator periodicShowAssessmentAnimator;
        [SerializeField] private AnimationClip periodicShowAssessmentDisappearAnimation;
        [SerializeField] private AssessmentBar periodicShowAssessmentBar;
        /// <summary>
        /// Time.time when the periodic bar got its value. Update pushes it forward while the label
        /// is inactive so the hide countdown pauses.
        /// </summary>
        private float _periodicShotAssessmentBarAppearTime;
        [SerializeField] private float periodicShowAssessmentBarHideTime;
        
        [SerializeField] private AssessmentBar infoOverlayAssessmentBar;

        /// <summary>
        /// Letter from the last InitializeAssessment, 'F' when no threshold was reached or the run
        /// was lost outside endless mode.
        /// </summary>
        private char _note;
        public char Note => _note;
        /// <summary>
        /// Becomes true only at the end of InitializeAssessment; SaveData writes nothing until
        /// then.
        /// </summary>
        private bool _isAssessed = false;
        public bool IsAssessed => _isAssessed;

        //end game counters
        [SerializeField] private TMP_Text legalPassengersServedTMP;
        [SerializeField] private Image legalPassengersColor;
        [SerializeField] private TMP_Text scammersKickedOutTMP;
        [SerializeField] private Image scammersKickedOutColor;
        [SerializeField] private TMP_Text rulebreakersKickedOutTMP;
        [SerializeField] private Image rulebreakersKickedOutColor;
        [SerializeField] private TMP_Text rulebreakersNoticedTMP;
        [SerializeField] private Image rulebreakersNoticedColor;
        [SerializeField] private TMP_Text fightsWonTMP;
        [SerializeField] private Image fightsWonColor;
        [SerializeField] private TMP_Text inspectorAttacksAvoidedTMP;
        [SerializeField] private Image inspectorAttacksAvoidedColor;
        [SerializeField] private LocalizeStringEvent moneyGoalLocalizeEvent;
        [SerializeField] private TMP_Text moneyGoalTMP;
        [SerializeField] private Image moneyGoalColor;

        [SerializeField] private TMP_Text endlessLegalPassengersServedTMP;
        [SerializeField] private Image endlessLegalPassengersColor;
        [SerializeField] private TMP_Text endlessScammersKickedOutTMP;
        [SerializeField] private Image endlessScammersKickedOutColor;
        [SerializeField] private TMP_Text endlessRulebreakersKickedOutTMP;
        [SerializeField] private Image endlessRulebreakersKickedOutColor;
        [SerializeField] private TMP_Text endlessRulebreakersNoticedTMP;
        [SerializeField] private Image endlessRulebreakersNoticedColor;
        [SerializeField] private TMP_Text endlessFightsWonTMP;
        [SerializeField] private Image endlessFightsWonColor;
        [SerializeField] private TMP_Text endlessInspectorAttacksAvoidedTMP;
        [SerializeField] private Image endlessInspectorAttacksAvoidedColor;

        //info overlay
        [SerializeField] private TMP_Text infoOverlayLegalPassengersServedTMP;
        [SerializeField] private Image infoOverlayLegalPassengersColor;
        [SerializeField] private TMP_Text infoOverlayScammersKickedOutTMP;
        [SerializeField] private Image infoOverlayScammersKickedOutColor;
        [SerializeField] private TMP_Text infoOverlayRulebreakersKickedOutTMP;
        [SerializeField] private Image infoOverlayRulebreakersKickedOutColor;
        [SerializeField] private TMP_Text infoOverlayRulebreakersNoticedTMP;
        [SerializeField] private Image infoOverlayRulebreakersNoticedColor;
        [SerializeField] private TMP_Text infoOverlayFightsWonTMP;
        [SerializeField] private Image infoOverlayFightsWonColor;
        [SerializeField] private TMP_Text infoOverlayInspectorAttacksAvoidedTMP;
        [SerializeField] private Image infoOverlayInspectorAttacksAvoidedColor;
        [SerializeField] private LocalizeStringEvent infoOverlayMoneyGoalLocalizeEvent;
        [SerializeField] private TMP_Text infoOverlayMoneyGoalTMP;
        [SerializeField] private Image infoOverlayMoneyGoalColor;
        
        //end game money goal
        [SerializeField] private LocalizedString moneyGoalAchievedKey;
        [SerializeField] private LocalizedString moneyGoalNotAchievedKey;

        //counting vars for ratios
        private int _totalLegalPassengers;
        private int _legalPassengersServed;
        private int _totalScammers;
        private int _scammersKickedOutWithoutServing;
        private int _totalSuddenRuleViolators;
        private int _suddenRuleViolatorsKickedOut;
        private int _suddenRuleViolatorsNoticedAtStops;
        private int _totalFights;
        private int _fightsWon;
        private int _totalInspectorVisits;
        private int _inspectorAttacks;

        //ui colors
        [SerializeField] Color[] countersColorsOrder;
        [SerializeField] private GameObject nightTutorialPanel;

        [SerializeField] private GameObject nightTutorialFirstWindow;
        [SerializeField] private GameObject nightTutorialSecondWindow;

        [SerializeField] private GameObject countrysideTutorialPanel;

        [SerializeField] private GameObject countrysideTutorialFirstWindow;
        [SerializeField] private GameObject countrysideTutorialSecondWindow;

        [SerializeField] private GameObject beachTutorialPanel;

        [SerializeField] private GameObject beachTutorialFirstWindow;
        [SerializeField] private GameObject beachTutorialSecondWindow;

        [SerializeField] private GameObject prehistoricTutorialPanel;

        [SerializeField] private GameObject prehistoricTutorialFirstWindow;
        [SerializeField] private GameObject prehistoricTutorialSecondWindow;
        [SerializeField] private GameObject prehistoricTutorialThirdWindow;

        [SerializeField] private GameObject underwaterTutorialPanel;

        [SerializeField] private GameObject underwaterTutorialFirstWindow;
        [SerializeField] private GameObject underwaterTutorialSecondWindow;
        [SerializeField] private GameObject underwaterTutorialThirdWindow;

        [SerializeField] private GameObject spaceTutorialPanel;

        [SerializeField] private GameObject spaceTutorialFirstWindow;
        [SerializeField] private GameObject spaceTutorialSecondWindow;

        [SerializeField] private Menus.PauseMenu pauseMenu;
        [SerializeField] private InputActionReference proceedAction;
        
        /// <summary>
        /// True while a route-type tutorial coroutine runs; the night tutorial waits for it to turn
        /// false so the two never overlap.
        /// </summary>
        private bool _routeTutorialWindowActive;
        public bool RouteTutorialWindowActive => _routeTutorialWindowActive;

        /// <summary>
        /// Leaderboard looked up in Start and written by InitializeAssessment.
        /// </summary>
        [SerializeField] private string leaderboardName;

        /// <summary>
        /// Best saved score as a fraction of the maximum. The -1 sentinel means nothing was loaded,
        /// and both the bar marker and SaveData test for it.
        /// </summary>
        private float _highscoreThresholdFractionValue = -1;
        /// <summary>
        /// Best saved letter; 'F' doubles as "none", so a stored F never draws a marker on the bar.
        /// </summary>
        private char _highscoreNote = 'F';
    
        /// <summary>
        /// Runs before any Start, so other components can reach this instance through the socket
        /// once their own Start runs.
        /// </summary>
        private void Awake()
        {
            assessmentManagerSocket.Instance = this;
        }

        /// <summary>
        /// Subscribes to events before the tallies are zeroed, so it relies on no event firing
        /// before Start finishes. It then queues any first-visit tutorials and enables the proceed
        /// input they wait on.
        /// </summary>
        void Start()
        {
            if (!enableAssessment) return;
            
            _maxScoreWithoutMoneyGoal = 0.0f;
            _currentScoreWithoutMoneyGoal = 0.0f;
            
            InitializeAssessmentEvents();
            InitializeCountingEvents();

            _totalLegalPassengers = 0;
            _legalPassengersServed = 0;

            _totalScammers = 0;
            _scammersKickedOutWithoutServing = 0;

            _totalSuddenRuleViolators = 0;
            _suddenRuleViolatorsKickedOut = 0;
            _suddenRuleViolatorsNoticedAtStops = 0;

            _totalFights = 0;
            _fightsWon = 0;

            _totalInspectorVisits = 0;
            _inspectorAttacks = 0;

            // The bar raises this once it has its value; from then on Update times how long the
            // pop-up stays visible.
            periodicShowAssessmentBar.OnValueSet += () =>
            {
                _periodicShowAssessmentLabelDisappearing = true;
                _periodicShotAssessmentBarAppearTime = Time.time;
            };

            SteamManager.Instance.FindLeaderboard(leaderboardName);

            // PlayerPrefs.GetInt returns 0 for a missing key, so each tutorial shows until its key
            // has been set to 1 at the end of its coroutine.
            if (route.RouteType == RouteType.Countryside && PlayerPrefs.GetInt("showedCountrysideTutorial") == 0)
                StartCoroutine(ShowCountrysideTutorial());

            if (route.RouteType == RouteType.Beach && PlayerPrefs.GetInt("showedBeachTutorial") == 0)
                StartCoroutine(ShowBeachTutorial());

            if (route.RouteType == RouteType.Prehistoric && PlayerPrefs.GetInt("showedPrehistoricTutorial") == 0)
                StartCoroutine(ShowPrehistoricTutorial());

            if (route.RouteType == RouteType.Underwater && PlayerPrefs.GetInt("showedUnderwaterTutorial") == 0)
                StartCoroutine(ShowUnderwaterTutorial());

            if (route.RouteType == RouteType.Space && PlayerPrefs.GetInt("showedSpaceTutorial") == 0)
                StartCoroutine(ShowSpaceTutorial());

            // Checked after the route tutorials, so when a first night run is also a route's first
            // visit, both coroutines start and the night one waits for the route one.
            if (isNight && PlayerPrefs.GetInt("showedNightTutorial") == 0)
                StartCoroutine(ShowNightTutorial());
                
            proceedAction.action.Enable();
        }

        /// <summary>
        /// Unlike the route tutorials, it does not set _routeTutorialWindowActive; it only waits
        /// for that flag to clear before opening its own panel.
        /// </summary>
        private IEnumerator ShowNightTutorial()
        {
            yield return new WaitUntil(() => !_routeTutorialWindowActive);

            nightTutorialPanel.SetActive(true);
            nightTutorialFirstWindow.SetActive(true);

            // The game is paused while the windows are shown and resumed only after the last
            // proceed input.
            pauseMenu.PauseGame(false);

            // WaitForSecondsRealtime counts unscaled time, so this one-second delay still passes
            // if the pause scales time down. It stops a press made just as the window opens from
            // skipping it.
            yield return new WaitForSecondsRealtime(1);

            // WasPerformedThisFrame is polled once per frame, so the window advances on the first
            // frame the proceed action fires after the delay.
            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            nightTutorialFirstWindow.SetActive(false);
            nightTutorialSecondWindow.SetActive(true);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            pauseMenu.ResumeGame();

            nightTutorialPanel.SetActive(false);
            nightTutorialSecondWindow.SetActive(false);

            // Set only after the player has gone through every window; if the scene ends
            // mid-tutorial, it shows again next time.
            PlayerPrefs.SetInt("showedNightTutorial", 1);
        }

        /// <summary>
        /// Two-window tutorial: it holds _routeTutorialWindowActive for its whole run, pauses the
        /// game, advances on proceed input after a one-second gap each time, then resumes and
        /// records the key.
        /// </summary>
        private IEnumerator ShowCountrysideTutorial()
        {
            _routeTutorialWindowActive = true;

            countrysideTutorialPanel.SetActive(true);
            countrysideTutorialFirstWindow.SetActive(true);
            
            pauseMenu.PauseGame(false);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            countrysideTutorialFirstWindow.SetActive(false);
            countrysideTutorialSecondWindow.SetActive(true);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            pauseMenu.ResumeGame();

            countrysideTutorialPanel.SetActive(false);
            countrysideTutorialSecondWindow.SetActive(false);

            PlayerPrefs.SetInt("showedCountrysideTutorial", 1);

            _routeTutorialWindowActive = false;
        }

        /// <summary>
        /// Same two-window flow as the countryside tutorial, using the beach panel and the
        /// showedBeachTutorial key.
        /// </summary>
        private IEnumerator ShowBeachTutorial()
        {
            _routeTutorialWindowActive = true;

            beachTutorialPanel.SetActive(true);
            beachTutorialFirstWindow.SetActive(true);
            
            pauseMenu.PauseGame(false);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            beachTutorialFirstWindow.SetActive(false);
            beachTutorialSecondWindow.SetActive(true);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            pauseMenu.ResumeGame();

            beachTutorialPanel.SetActive(false);
            beachTutorialSecondWindow.SetActive(false);

            PlayerPrefs.SetInt("showedBeachTutorial", 1);

            _routeTutorialWindowActive = false;
        }
        
        /// <summary>
        /// Three-window version of the route tutorial flow, with the same one-second gap before
        /// each proceed input.
        /// </summary>
        private IEnumerator ShowPrehistoricTutorial()
        {
            _routeTutorialWindowActive = true;

            prehistoricTutorialPanel.SetActive(true);
            prehistoricTutorialFirstWindow.SetActive(true);
            
            pauseMenu.PauseGame(false);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            prehistoricTutorialFirstWindow.SetActive(false);
            prehistoricTutorialSecondWindow.SetActive(true);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            prehistoricTutorialSecondWindow.SetActive(false);
            prehistoricTutorialThirdWindow.SetActive(true);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            pauseMenu.ResumeGame();

            prehistoricTutorialPanel.SetActive(false);
            prehistoricTutorialThirdWindow.SetActive(false);

            PlayerPrefs.SetInt("showedPrehistoricTutorial", 1);

            _routeTutorialWindowActive = false;
        }
        
        /// <summary>
        /// Three-window flow like the prehistoric tutorial, using the underwater panel and the
        /// showedUnderwaterTutorial key.
        /// </summary>
        private IEnumerator ShowUnderwaterTutorial()
        {
            _routeTutorialWindowActive = true;

            underwaterTutorialPanel.SetActive(true);
            underwaterTutorialFirstWindow.SetActive(true);
            
            pauseMenu.PauseGame(false);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            underwaterTutorialFirstWindow.SetActive(false);
            underwaterTutorialSecondWindow.SetActive(true);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            underwaterTutorialSecondWindow.SetActive(false);
            underwaterTutorialThirdWindow.SetActive(true);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            pauseMenu.ResumeGame();

            underwaterTutorialPanel.SetActive(false);
            underwaterTutorialThirdWindow.SetActive(false);

            PlayerPrefs.SetInt("showedUnderwaterTutorial", 1);

            _routeTutorialWindowActive = false;
        }
        
        /// <summary>
        /// Two-window flow like the countryside tutorial, using the space panel and the
        /// showedSpaceTutorial key.
        /// </summary>
        private IEnumerator ShowSpaceTutorial()
        {
            _routeTutorialWindowActive = true;

            spaceTutorialPanel.SetActive(true);
            spaceTutorialFirstWindow.SetActive(true);
            
            pauseMenu.PauseGame(false);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            spaceTutorialFirstWindow.SetActive(false);
            spaceTutorialSecondWindow.SetActive(true);

            yield return new WaitForSecondsRealtime(1);

            yield return new WaitUntil(proceedAction.action.WasPerformedThisFrame);

            pauseMenu.ResumeGame();

            spaceTutorialPanel.SetActive(false);
            spaceTutorialSecondWindow.SetActive(false);

            PlayerPrefs.SetInt("showedSpaceTutorial", 1);

            _routeTutorialWindowActive = false;
        }

        /// <summary>
        /// Wires events to the two score totals. Handlers that only raise the maximum act as
        /// penalties, because they lower the final ratio; handlers that move a passenger's manage
        /// points out of the maximum undo the points added when it boarded.
        /// </summary>
        private void InitializeAssessmentEvents()
        {
            // Every boarding passenger adds manage points to the maximum, whether or not it is a
            // scammer; serving a legal passenger or kicking out a scammer later earns them.
            passengersManagerSocket.Instance.OnPassengerEnteredBus += passenger => { IncreaseMaxScoreWithoutMoneyGoal(passengerManageScore); };

            passengersManagerSocket.Instance.OnBecomeSuddenRuleViolator += passenger => { IncreaseMaxScoreWithoutMoneyGoal(passengerSuddenRuleScore); };

            // Adds manage points unless the passenger is both knocked out and has lost a fight.
            passengersManagerSocket.Instance.OnNonScammerKickedOut += passenger =>
            {
                if (!passenger.IsKnockedOut || !passenger.HasLostFight)
                    IncreaseMaxScoreWithoutMoneyGoal(passengerManageScore);
            };

            // A served scammer adds manage points to the maximum with no matching earned points,
            // which lowers the ratio.
            passengersManagerSocket.Instance.OnScammerWasServed += (passenger) =>
            {
                IncreaseMaxScoreWithoutMoneyGoal(passengerManageScore);
            };

            // Violators are excluded here and in the unserved handler, so serving or unserving one
            // leaves the score unchanged.
            passengersManagerSocket.Instance.OnPassengerWasServed += passenger =>
            {
                if (!passenger.IsSuddenRuleViolator)
                    IncreaseCurrentScoreWithoutMoneyGoal(passengerManageScore);
            };

            passengersManagerSocket.Instance.OnPassengerWasUnserved += passenger =>
            {
                if (!passenger.IsSuddenRuleViolator)
                    IncreaseCurrentScoreWithoutMoneyGoal(-passengerManageScore);
            };

            passengersManagerSocket.Instance.OnScammerKickedOut += passenger =>
            {
                if (!passenger.IsSuddenRuleViolator)
                    IncreaseCurrentScoreWithoutMoneyGoal(passengerManageScore);
            };

            passengersManagerSocket.Instance.OnSuddenRuleViolatorKickedOut += passenger =>
            {
                IncreaseCurrentScoreWithoutMoneyGoal(passengerSuddenRuleScore);
            };

            // A won fight adds its points to both totals, so its own net effect on the ratio only
            // moves it toward 1. An unserved legal non-violator can no longer be served, so its
            // boarding manage points are taken back out of the maximum.
            passengersManagerSocket.Instance.OnWonFight += passenger =>
            {
                IncreaseMaxScoreWithoutMoneyGoal(passengerFightScore);
                IncreaseCurrentScoreWithoutMoneyGoal(passengerFightScore);
                
                if (!passenger.IsScammer && !passenger.WasServed && !passenger.IsSuddenRuleViolator)
                    IncreaseMaxScoreWithoutMoneyGoal(-passengerManageScore);
            };

            // A lost fight adds its points only to the maximum.
            passengersManagerSocket.Instance.OnLostFight += () => IncreaseMaxScoreWithoutMoneyGoal(passengerFightScore);

            // Second handler on the same event as the one above. An unserved passenger still on
            // the bus swaps its manage points for the violator points already added, so the
            // maximum nets passengerSuddenRuleScore minus passengerManageScore.
            passengersManagerSocket.Instance.OnBecomeSuddenRuleViolator += passenger =>
            {
                if (!passenger.WasServed && passenger.IsInBus) 
                    IncreaseMaxScoreWithoutMoneyGoal(-passengerManageScore);
            };

            // An inspector starting to follow the player raises only the maximum.
            controllerManagerSocket.Instance.OnActivateFollowPlayer += () => IncreaseMaxScoreWithoutMoneyGoal(controllerFollowPlayerScore);
        }

        /// <summary>
        /// Keeps the per-category tallies in step with the scoring handlers above; the
        /// legal-passenger total is corrected under the same conditions that remove manage points
        /// from the maximum.
        /// </summary>
        private void InitializeCountingEvents()
        {
            passengersManagerSocket.Instance.OnPassengerEnteredBus += passenger =>
            {
                if (!passenger.IsScammer)
                    _totalLegalPassengers++;
                else
                    _totalScammers++;
            };

            // A passenger turning legal moves from the scammer total to the legal total.
            passengersManagerSocket.Instance.OnBecomeLegal += passenger =>
            {
                _totalLegalPassengers++;
                _totalScammers--;
            };

            // Takes back a served count only for a served non-violator that has not lost a fight.
            passengersManagerSocket.Instance.OnNonScammerKickedOut += passenger =>
            {
                if (!passenger.IsSuddenRuleViolator && passenger.WasServed && !passenger.HasLostFight)
                    _legalPassengersServed--;
            };

            passengersManagerSocket.Instance.OnPassengerWasServed += passenger =>
            {
                if (!passenger.IsSuddenRuleViolator)
                    _legalPassengersServed++;
            };

            passengersManagerSocket.Instance.OnPassengerWasUnserved += passenger =>
            {
                if (!passenger.IsSuddenRuleViolator)
                    _legalPassengersServed--;
            };

            // ScammerWasServed is checked, so only scammers removed before being served count
            // toward this tally.
            passengersManagerSocket.Instance.OnScammerKickedOut += passenger =>
            {
                if (!passenger.ScammerWasServed)
                    _scammersKickedOutWithoutServing++;
            };

            passengersManagerSocket.Instance.OnBecomeSuddenRuleViolator += passenger => { _totalSuddenRuleViolators++; };

            // Mirrors the maximum correction for new violators, but also requires a non-scammer,
            // since scammers never entered the legal total.
            passengersManagerSocket.Instance.OnBecomeSuddenRuleViolator += passenger =>
            {
                if (!passenger.WasServed && passenger.IsInBus && !passenger.IsScammer)
                    _totalLegalPassengers--;
            };

            passengersManagerSocket.Instance.OnSuddenRuleViolatorKickedOut += passanger => { _suddenRuleViolatorsKickedOut++; };

            // A won fight counts in both fight totals, and it drops an unserved legal non-violator
            // from the legal total, matching the maximum correction in the scoring handler.
            passengersManagerSocket.Instance.OnWonFight += passenger =>
            {
                _totalFights++;
                _fightsWon++;
                if (!passenger.IsScammer && !passenger.WasServed && !passenger.IsSuddenRuleViolator)
                    _totalLegalPassengers--;
            };

            passengersManagerSocket.Instance.OnLostFight += () => _totalFights++;

            controllerManagerSocket.Instance.OnControllerEnteredBus += () => _totalInspectorVisits++;

            controllerManagerSocket.Instance.OnActivateFollowPlayer += () => _inspectorAttacks++;
        }

        /// <summary>
        /// Keeps _maxScore equal to the bonus-free maximum; the money bonus is layered on only when
        /// a bar or the final grade is shown. Negative arguments are used to subtract points.
        /// </summary>
        public void IncreaseMaxScoreWithoutMoneyGoal(float score)
        {
            _maxScoreWithoutMoneyGoal += score;
            _maxScore = _maxScoreWithoutMoneyGoal;
        }

        /// <summary>
        /// Same mirroring for the earned score; negative values come from the unserved handler.
        /// </summary>
        public void IncreaseCurrentScoreWithoutMoneyGoal(float score)
        {
            _currentScoreWithoutMoneyGoal += score;
            _currentScore = _currentScoreWithoutMoneyGoal ;
        }

        /// <summary>
        /// Adds one penalty per violator reported by the sudden rules manager, and adds the same
        /// count to the noticed tally. For example, 3 violators at 2 points each raise the maximum
        /// by 6 and the tally by 3.
        /// </summary>
        public void DeductRuleViolatorsPenalty()
        {
            IncreaseMaxScoreWithoutMoneyGoal(suddenRulesManagerSocket.Instance.GetTotalRuleViolatorsAmount() * perRuleViolatorInBusScore);
            _suddenRuleViolatorsNoticedAtStops += suddenRulesManagerSocket.Instance.GetTotalRuleViolatorsAmount();
        }

        /// <summary>
        /// Turns each letter fraction into points for the current _maxScore. For example, fraction
        /// 0.4 on a maximum of 50 gives a threshold of 20.
        /// </summary>
        public void SetNotesThresholdValues()
        {
            _eThresholdValue = eThresholdFractionValue * _maxScore;
            _dThresholdValue = dThresholdFractionValue * _maxScore;
            _cThresholdValue = cThresholdFractionValue * _maxScore;
            _bThresholdValue = bThresholdFractionValue * _maxScore;
            _aThresholdValue = aThresholdFractionValue * _maxScore;
        }

        /// <summary>
        /// Final grading. It fixes _maxScore and _currentScore, sets thresholds and the bar, picks
        /// the letter, posts to the leaderboard, fills the counters and then saves. With
        /// artificialMaxScore, the score is forced to the bonus-free maximum, so the ratio is 1.
        /// </summary>
        public void InitializeAssessment(bool isGameWon, bool artificialMaxScore = false)
        {
            if (artificialMaxScore)
            {
                _maxScore = _maxScoreWithoutMoneyGoal;
                _currentScore = _maxScore;
                _currentScoreWithoutMoneyGoal = _maxScoreWithoutMoneyGoal;
            }
            else
            {
                if (!isEndless)
                {
                    // For example, a maximum of 40, an earned score of 30 and a bonus share of
                    // 0.25 give a bonus of 10 and a maximum of 50. The score becomes 40 with the
                    // goal met and stays 30 without it.
                    float moneyGoalAchievedScore = _maxScoreWithoutMoneyGoal * moneyGoalAchievedScorePercentage;
                    _maxScore = _maxScoreWithoutMoneyGoal + moneyGoalAchievedScore;
                    _currentScore = _currentScoreWithoutMoneyGoal;
                    if (moneyManagerSocket.Instance.WasMoneyGoalAchieved())
                        _currentScore = _currentScoreWithoutMoneyGoal + moneyGoalAchievedScore;
                }
                else if (isEndless)
                {
                    // Endless keeps the earned score as accumulated and adds no money bonus.
                    _maxScore = _maxScoreWithoutMoneyGoal;
                }
            }

            SetNotesThresholdValues();

            if (!isEndless)
            {
                assessmentBar.InitializeThresholds(_maxScore, _eThresholdValue, _dThresholdValue, _cThresholdValue, _bThresholdValue, _aThresholdValue);

                routeNameLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetRoutesString(route.RouteNameTag);

                // Draws the saved best on the bar as an absolute point value, scaled by this run's
                // maximum.
                if (_highscoreThresholdFractionValue != -1f)
                    assessmentBar.SetHighscoreThreshold(_highscoreThresholdFractionValue * _maxScore);

                if (_highscoreNote != 'F')
                    assessmentBar.SetHighscoreNote(_highscoreNote);

                assessmentBar.SetNotesPuttables(isNight ? route.NightNotesPuttableDatas : route.NotesPuttableDatas);
            } else
            {
                endlessAssessmentBar.InitializeThresholds(_maxScore, _eThresholdValue, _dThresholdValue, _cThresholdValue, _bThresholdValue, _aThresholdValue);

                // In endless mode, the best-score marker is drawn only when this run survived
                // exactly as many stops as the stored record.
                if (_highscoreThresholdFractionValue != -1f && endlessManagerSocket.Instance.StopsSurvived == endlessManagerSocket.Instance.HighscoreStopsSurvived)
                    endlessAssessmentBar.SetHighscoreThreshold(_highscoreThresholdFractionValue * _maxScore);
            }
            // Caps the score at the maximum so the ratio never exceeds 1 and the S check below can
            // be met.
            if (_currentScore > _maxScore) _currentScore = _maxScore;

            // Each check below overwrites _note, so the last threshold passed wins. With fractions
            // 0.2, 0.4, 0.6, 0.8 and 0.9 on a maximum of 50, a score of 35 passes E, D and C
            // (threshold 30) but not B (40), giving 'C'. Each passed letter also unlocks its
            // puttable, so an S unlocks all six.
            _note = 'F';
            if (isGameWon && !isEndless)
            {
                assessmentBar.SetValue(_currentScore, smoothly: false, fromCurrentPercentage: true);

                if (_currentScore >= _eThresholdValue)
                {
                    puttablesManagerSocket.Instance.UnlockPuttable(isNight ? route.NightNotesPuttableDatas["E"].Id : route.NotesPuttableDatas["E"].Id);
                    _note = 'E';
                }
                if (_currentScore >= _dThresholdValue)
                {
                    puttablesManagerSocket.Instance.UnlockPuttable(isNight ? route.NightNotesPuttableDatas["D"].Id : route.NotesPuttableDatas["D"].Id);
                    _note = 'D';
                }
                if (_currentScore >= _cThresholdValue)
                {
                    puttablesManagerSocket.Instance.UnlockPuttable(isNight ? route.NightNotesPuttableDatas["C"].Id : route.NotesPuttableDatas["C"].Id);
                    _note = 'C';
                }
                if (_currentScore >= _bThresholdValue)
                {
                    puttablesManagerSocket.Instance.UnlockPuttable(isNight ? route.NightNotesPuttableDatas["B"].Id : route.NotesPuttableDatas["B"].Id);
                    _note = 'B';
                }
                if (_currentScore >= _aThresholdValue)
                {
                    puttablesManagerSocket.Instance.UnlockPuttable(isNight ? route.NightNotesPuttableDatas["A"].Id : route.NotesPuttableDatas["A"].Id);
                    _note = 'A';
                }
                if (_currentScore >= _maxScore)
                {
                    puttablesManagerSocket.Instance.UnlockPuttable(isNight ? route.NightNotesPuttableDatas["S"].Id : route.NotesPuttableDatas["S"].Id);
                    _note = 'S';
                }
            }

            // Endless grades use the same letter chain but unlock nothing.
            if (isEndless)
            {
                endlessAssessmentBar.SetValue(_currentScore, smoothly: false, fromCurrentPercentage: true);
                if (_currentScore >= _eThresholdValue)
                {
                    _note = 'E';
                }
                if (_currentScore >= _dThresholdValue)
                {
                    _note = 'D';
                }
                if (_currentScore >= _cThresholdValue)
                {
                    _note = 'C';
                }
                if (_currentScore >= _bThresholdValue)
                {
                    _note = 'B';
                }
                if (_currentScore >= _aThresholdValue)
                {
                    _note = 'A';
                }
                if (_currentScore >= _maxScore)
                {
                    _note = 'S';
                }
                // The stops survived become the leaderboard score. The details hold time spent,
                // the letter's character code and the integer percentage; for example, 37.5 out of
                // 50 gives 75.
                SteamManager.Instance.UpdateScore(leaderboardName, endlessManagerSocket.Instance.StopsSurvived, new int[3] { (int)endlessManagerSocket.Instance.TimeSpent, _note, (int)((_currentScore / _maxScore) * 100) });
            }
            else
            {
                // Non-endless runs post the truncated percentage when won and 0 when lost, with
                // the letter as the only detail.
                SteamManager.Instance.UpdateScore(leaderboardName, isGameWon ? (int)((_currentScore / _maxScore) * 100) : 0, new int[1] { _note });
            }

            // Must be true before any SaveData call, because SaveData returns early while it is
            // false.
            _isAssessed = true;

            SetCounters();

            dataPersistanceManagerSocket.Instance.SaveGame();
        }

        /// <summary>
        /// Writes each end-screen counter as "done/total" and colours its text and icon by that
        /// ratio. Categories with a zero total count as 1, so the best colour is shown. Only the
        /// non-endless screen has the money-goal row.
        /// </summary>
        private void SetCounters()
        {
            if (!isEndless)
            {
                legalPassengersServedTMP.text = _legalPassengersServed.ToString() + "/" + _totalLegalPassengers.ToString();
                scammersKickedOutTMP.text = _scammersKickedOutWithoutServing.ToString() + "/" + _totalScammers.ToString();
                rulebreakersKickedOutTMP.text = _suddenRuleViolatorsKickedOut.ToString() + "/" + _totalSuddenRuleViolators.ToString();
                rulebreakersNoticedTMP.text = _suddenRuleViolatorsNoticedAtStops.ToString();
                fightsWonTMP.text = _fightsWon.ToString() + "/" + _totalFights.ToString();
                inspectorAttacksAvoidedTMP.text = (_totalInspectorVisits - _inspectorAttacks).ToString() + "/" + _totalInspectorVisits.ToString();

                //Money goal
                moneyGoalLocalizeEvent.StringReference = moneyManagerSocket.Instance.WasMoneyGoalAchieved() ? moneyGoalAchievedKey : moneyGoalNotAchievedKey;
                moneyGoalTMP.text = moneyManagerSocket.Instance.TotalAmount.ToString() + "/" + moneyManagerSocket.Instance.MoneyGoal.ToString();

                // Casting the denominator to float keeps the division fractional; with integers,
                // 3/4 would give 0.
                Color legalPassengersRatioColor = GetColorByRatio(_totalLegalPassengers == 0 ? 1.0f : (_legalPassengersServed / (float)_totalLegalPassengers));
                legalPassengersServedTMP.color = legalPassengersRatioColor;
                legalPassengersColor.color = legalPassengersRatioColor;

                Color scammersRatioColor = GetColorByRatio(_totalScammers == 0 ? 1.0f : (_scammersKickedOutWithoutServing / (float)_totalScammers));
                scammersKickedOutTMP.color = scammersRatioColor;
                scammersKickedOutColor.color = scammersRatioColor;

                Color rulebreakersRatioColor = GetColorByRatio(_totalSuddenRuleViolators == 0 ? 1.0f : (_suddenRuleViolatorsKickedOut / (float)_totalSuddenRuleViolators));
                rulebreakersKickedOutTMP.color = rulebreakersRatioColor;
                rulebreakersKickedOutColor.color = rulebreakersRatioColor;

                // Each violator is allowed two notices before the ratio reaches 0. For example, 4
                // violators and 2 notices give 1 - 2/8 = 0.75, the fourth colour.
                Color noticedRulebreakersRatioColor = GetColorByRatio(_totalSuddenRuleViolators == 0 ? 1.0f : (1 - _suddenRuleViolatorsNoticedAtStops / (_totalSuddenRuleViolators * 2.0f)));
                rulebreakersNoticedTMP.color = noticedRulebreakersRatioColor;
                rulebreakersNoticedColor.color = noticedRulebreakersRatioColor;

                Color fightsRatioColor = GetColorByRatio(_totalFights == 0 ? 1.0f : (_fightsWon / (float)_totalFights));
                fightsWonTMP.color = fightsRatioColor;
                fightsWonColor.color = fightsRatioColor;

                Color inspectorRatioColor = GetColorByRatio(_totalInspectorVisits == 0 ? 1.0f : ((_totalInspectorVisits - _inspectorAttacks) / (float)_totalInspectorVisits));
                inspectorAttacksAvoidedTMP.color = inspectorRatioColor;
                inspectorAttacksAvoidedColor.color = inspectorRatioColor;

                //Money goal color
                Color moneyGoalColour = GetColorByRatio(moneyManagerSocket.Instance.TotalAmount / (float)moneyManagerSocket.Instance.MoneyGoal);
                moneyGoalTMP.color = moneyGoalColour;
                moneyGoalColor.color = moneyGoalColour;
            }
            else
            {
                endlessLegalPassengersServedTMP.text = _legalPassengersServed.ToString() + "/" + _totalLegalPassengers.ToString();
                endlessScammersKickedOutTMP.text = _scammersKickedOutWithoutServing.ToString() + "/" + _totalScammers.ToString();
                endlessRulebreakersKickedOutTMP.text = _suddenRuleViolatorsKickedOut.ToString() + "/" + _totalSuddenRuleViolators.ToString();
                endlessRulebreakersNoticedTMP.text = _suddenRuleViolatorsNoticedAtStops.ToString();
                endlessFightsWonTMP.text = _fightsWon.ToString() + "/" + _totalFights.ToString();
                endlessInspectorAttacksAvoidedTMP.text = (_totalInspectorVisits - _inspectorAttacks).ToString() + "/" + _totalInspectorVisits.ToString();

                Color legalPassengersRatioColor = GetColorByRatio(_totalLegalPassengers == 0 ? 1.0f : (_legalPassengersServed / (float)_totalLegalPassengers));
                endlessLegalPassengersServedTMP.color = legalPassengersRatioColor;
                endlessLegalPassengersColor.color = legalPassengersRatioColor;

                Color scammersRatioColor = GetColorByRatio(_totalScammers == 0 ? 1.0f : (_scammersKickedOutWithoutServing / (float)_totalScammers));
                endlessScammersKickedOutTMP.color = scammersRatioColor;
                endlessScammersKickedOutColor.color = scammersRatioColor;

                Color rulebreakersRatioColor = GetColorByRatio(_totalSuddenRuleViolators == 0 ? 1.0f : (_suddenRuleViolatorsKickedOut / (float)_totalSuddenRuleViolators));
                endlessRulebreakersKickedOutTMP.color = rulebreakersRatioColor;
                endlessRulebreakersKickedOutColor.color = rulebreakersRatioColor;

                Color noticedRulebreakersRatioColor = GetColorByRatio(_totalSuddenRuleViolators == 0 ? 1.0f : (1 - _suddenRuleViolatorsNoticedAtStops / (_totalSuddenRuleViolators * 2.0f)));
                endlessRulebreakersNoticedTMP.color = noticedRulebreakersRatioColor;
                endlessRulebreakersNoticedColor.color = noticedRulebreakersRatioColor;

                Color fightsRatioColor = GetColorByRatio(_totalFights == 0 ? 1.0f : (_fightsWon / (float)_totalFights));
                endlessFightsWonTMP.color = fightsRatioColor;
                endlessFightsWonColor.color = fightsRatioColor;

                Color inspectorRatioColor = GetColorByRatio(_totalInspectorVisits == 0 ? 1.0f : ((_totalInspectorVisits - _inspectorAttacks) / (float)_totalInspectorVisits));
                endlessInspectorAttacksAvoidedTMP.color = inspectorRatioColor;
                endlessInspectorAttacksAvoidedColor.color = inspectorRatioColor;
            }
        }

        /// <summary>
        /// Clamps the ratio to 0..1 and buckets it in fifths. Only an exact 1 reaches index 5, so
        /// 0.99 gets index 4 and 0.79 gets index 3.
        /// </summary>
        private Color GetColorByRatio(float ratio)
        {
            ratio = Mathf.Clamp01(ratio);

            if (ratio == 1.0f)
                return countersColorsOrder[5];
            else if (ratio >= 0.8f)
                return countersColorsOrder[4];
            else if (ratio >= 0.6f)
                return countersColorsOrder[3];
            else if (ratio >= 0.4f)
                return countersColorsOrder[2];
            else if (ratio >= 0.2f)
                return countersColorsOrder[1];
            else
                return countersColorsOrder[0];
        }

        /// <summary>
        /// Once the periodic bar has its value, this waits periodicShowAssessmentBarHideTime
        /// seconds of active label time, then starts the hide coroutine once.
        /// </summary>
        private void Update()
        {
            if (!_periodicShowAssessmentLabelDisappearing) return;

            if (!periodicShowAssessmentLabel.activeInHierarchy)
            {
                // Moving the start time forward by the frame time keeps Time.time minus the start
                // constant, which freezes the countdown while the label is hidden in the
                // hierarchy.
                _periodicShotAssessmentBarAppearTime += Time.deltaTime;
                return;
            }

            if (Time.time - _periodicShotAssessmentBarAppearTime > periodicShowAssessmentBarHideTime)
            {
                if (!_hidePeriodicShowAssessmentLabelStarted)
                    StartCoroutine(HidePeriodicAssessmentBarAfterTime());
            }
        }

        /// <summary>
        /// Started as a coroutine by other code. It refreshes the score with the money bonus, sets
        /// the pop-up thresholds, waits the given time, shows the label and fills the bar smoothly.
        /// An endless run below the E threshold is ended both before and after the wait.
        /// </summary>
        public IEnumerator ShowPeriodicAssessmentBarAfterTime(float time)
        {
            if (!enableAssessment) yield break;

            // Cleared so Update stops any countdown from an earlier pop-up until the bar reports
            // its new value.
            _periodicShowAssessmentLabelDisappearing = false;

            if (!isEndless)
            {
                float moneyGoalAchievedScore = _maxScoreWithoutMoneyGoal * moneyGoalAchievedScorePercentage;
                _maxScore = _maxScoreWithoutMoneyGoal + moneyGoalAchievedScore;
                _currentScore = _currentScoreWithoutMoneyGoal;
                if (moneyManagerSocket.Instance.WasMoneyGoalAchieved())
                    _currentScore = _currentScoreWithoutMoneyGoal + moneyGoalAchievedScore;
            }
            else
            {
                _maxScore = _maxScoreWithoutMoneyGoal;
                _currentScore = _currentScoreWithoutMoneyGoal;
            }

            SetNotesThresholdValues();

            periodicShowAssessmentBar.InitializeThresholds(_maxScore, _eThresholdValue, _dThresholdValue, _cThresholdValue, _bThresholdValue, _aThresholdValue);

            // Uses the score computed before the wait, so an endless run already under E ends
            // right away rather than after the delay.
            if (isEndless && _currentScore < _eThresholdValue)
            {
                gameEndManagerSocket.Instance.EndEndless();
            }

            yield return new WaitForSeconds(time);

            periodicShowAssessmentLabel.gameObject.SetActive(true);

            // Waits until the label and its parents are active, so the bar animates only once it
            // is visible.
            yield return new WaitUntil(() => periodicShowAssessmentLabel.activeInHierarchy);

            periodicShowAssessmentBar.SetValue(_currentScore, smoothly: true, fromCurrentPercentage: true);

            // Repeats the check with the same score, which was captured before the wait.
            if (isEndless && _currentScore < _eThresholdValue)
            {
                gameEndManagerSocket.Instance.EndEndless();
            }
        }

        /// <summary>
        /// Recomputes the money-bonus score as the other display paths do, then sets the overlay
        /// bar at once, with no smoothing and not from its previous percentage.
        /// </summary>
        public void UpdateInfoOverlayAssessmentBar()
        {
            if (!isEndless)
            {
                float moneyGoalAchievedScore = _maxScoreWithoutMoneyGoal * moneyGoalAchievedScorePercentage;
                _maxScore = _maxScoreWithoutMoneyGoal + moneyGoalAchievedScore;
                _currentScore = _currentScoreWithoutMoneyGoal;
                if (moneyManagerSocket.Instance.WasMoneyGoalAchieved())
                    _currentScore = _currentScoreWithoutMoneyGoal + moneyGoalAchievedScore;
            }
            else
            {
                _maxScore = _maxScoreWithoutMoneyGoal;
                _currentScore = _currentScoreWithoutMoneyGoal;
            }

            SetNotesThresholdValues();

            infoOverlayAssessmentBar.InitializeThresholds(_maxScore, _eThresholdValue, _dThresholdValue, _cThresholdValue, _bThresholdValue, _aThresholdValue);

            infoOverlayAssessmentBar.SetValue(_currentScore, smoothly: false, fromCurrentPercentage: false);
        }
        
        /// <summary>
        /// Same counters and colour rules as SetCounters, using the overlay widgets; it can be
        /// called at any time during the run.
        /// </summary>
        public void UpdateInfoOverlayStats()
        {
            infoOverlayLegalPassengersServedTMP.text = _legalPassengersServed.ToString() + "/" + _totalLegalPassengers.ToString();
            infoOverlayScammersKickedOutTMP.text = _scammersKickedOutWithoutServing.ToString() + "/" + _totalScammers.ToString();
            infoOverlayRulebreakersKickedOutTMP.text = _suddenRuleViolatorsKickedOut.ToString() + "/" + _totalSuddenRuleViolators.ToString();
            infoOverlayRulebreakersNoticedTMP.text = _suddenRuleViolatorsNoticedAtStops.ToString();
            infoOverlayFightsWonTMP.text = _fightsWon.ToString() + "/" + _totalFights.ToString();
            infoOverlayInspectorAttacksAvoidedTMP.text = (_totalInspectorVisits - _inspectorAttacks).ToString() + "/" + _totalInspectorVisits.ToString();

            // The money row is optional here; it is skipped whenever its text field is not
            // assigned in the inspector.
            if (infoOverlayMoneyGoalTMP != null)
            {
                infoOverlayMoneyGoalLocalizeEvent.StringReference = moneyManagerSocket.Instance.WasMoneyGoalAchieved() ? moneyGoalAchievedKey : moneyGoalNotAchievedKey;
                infoOverlayMoneyGoalTMP.text = moneyManagerSocket.Instance.TotalAmount.ToString() + "/" + moneyManagerSocket.Instance.MoneyGoal.ToString();
            }

            Color legalPassengersRatioColor = GetColorByRatio(_totalLegalPassengers == 0 ? 1.0f : (_legalPassengersServed / (float)_totalLegalPassengers));
            infoOverlayLegalPassengersServedTMP.color = legalPassengersRatioColor;
            infoOverlayLegalPassengersColor.color = legalPassengersRatioColor;

            Color scammersRatioColor = GetColorByRatio(_totalScammers == 0 ? 1.0f : (_scammersKickedOutWithoutServing / (float)_totalScammers));
            infoOverlayScammersKickedOutTMP.color = scammersRatioColor;
            infoOverlayScammersKickedOutColor.color = scammersRatioColor;

            Color rulebreakersRatioColor = GetColorByRatio(_totalSuddenRuleViolators == 0 ? 1.0f : (_suddenRuleViolatorsKickedOut / (float)_totalSuddenRuleViolators));
            infoOverlayRulebreakersKickedOutTMP.color = rulebreakersRatioColor;
            infoOverlayRulebreakersKickedOutColor.color = rulebreakersRatioColor;

            Color noticedRulebreakersRatioColor = GetColorByRatio(_totalSuddenRuleViolators == 0 ? 1.0f : (1 - _suddenRuleViolatorsNoticedAtStops / (_totalSuddenRuleViolators * 2.0f)));
            infoOverlayRulebreakersNoticedTMP.color = noticedRulebreakersRatioColor;
            infoOverlayRulebreakersNoticedColor.color = noticedRulebreakersRatioColor;

            Color fightsRatioColor = GetColorByRatio(_totalFights == 0 ? 1.0f : (_fightsWon / (float)_totalFights));
            infoOverlayFightsWonTMP.color = fightsRatioColor;
            infoOverlayFightsWonColor.color = fightsRatioColor;

            Color inspectorRatioColor = GetColorByRatio(_totalInspectorVisits == 0 ? 1.0f : ((_totalInspectorVisits - _inspectorAttacks) / (float)_totalInspectorVisits));
            infoOverlayInspectorAttacksAvoidedTMP.color = inspectorRatioColor;
            infoOverlayInspectorAttacksAvoidedColor.color = inspectorRatioColor;

            if (infoOverlayMoneyGoalTMP != null)
            {
                Color moneyGoalColour = GetColorByRatio(moneyManagerSocket.Instance.TotalAmount / (float)moneyManagerSocket.Instance.MoneyGoal);
                infoOverlayMoneyGoalTMP.color = moneyGoalColour;
                infoOverlayMoneyGoalColor.color = moneyGoalColour;
            }
        }

        /// <summary>
        /// Waits until the label is active, plays the Disappear animation for the clip's length,
        /// then deactivates the label and clears both flags so the next pop-up can run.
        /// </summary>
        private IEnumerator HidePeriodicAssessmentBarAfterTime()
        {
            _hidePeriodicShowAssessmentLabelStarted = true;

            yield return new WaitUntil(() => periodicShowAssessmentLabel.activeInHierarchy);

            periodicShowAssessmentAnimator.SetBool("Disappear", true);
            yield return new WaitForSeconds(periodicShowAssessmentDisappearAnimation.length);
            periodicShowAssessmentLabel.gameObject.SetActive(false);
            _periodicShowAssessmentLabelDisappearing = false;
            _hidePeriodicShowAssessmentLabelStarted = false;
        }

        /// <summary>
        /// Sets both earned totals to their maximums without touching the maximums. A later
        /// recompute adds the money bonus to the score only if the goal was met.
        /// </summary>
        public void SetMaxScore()
        {
            _currentScore = _maxScore;
            _currentScoreWithoutMoneyGoal = _maxScoreWithoutMoneyGoal;
        }

        /// <summary>
        /// Reads the saved best for this route. Endless takes its stored score first, then the day
        /// or night block may replace it when a note exists for the scene id. Tutorial scenes load
        /// nothing.
        /// </summary>
        public void LoadData(GameData data)
        {
            if (isTutorial) return;

            if (isEndless) _highscoreThresholdFractionValue = data.HighscoreEndlessData.Score;

            if (!isNight)
            {
                if (data.RoutesNotes.ContainsKey(route.SceneId))
                {
                    // F results are saved with a note but no score, so a missing score is read as
                    // 0.
                    _highscoreThresholdFractionValue = data.RoutesScores.TryGetValue(route.SceneId, out var score) ? score : 0f;
                    _highscoreNote = data.RoutesNotes[route.SceneId];
                }
            } else
            {
                if (data.NightRoutesNotes.ContainsKey(route.NightSceneId))
                {
                    _highscoreThresholdFractionValue = data.NightRoutesScores.TryGetValue(route.NightSceneId, out var score) ? score : 0f;
                    _highscoreNote = data.NightRoutesNotes[route.NightSceneId];
                }
            }
        }

        /// <summary>
        /// Writes this run's letter and ratio for the route only after assessment, outside endless
        /// and tutorial modes, and only if it is not worse than the loaded best.
        /// </summary>
        public void SaveData(ref GameData data)
        {
            if (isEndless || isTutorial) return;            
            // An F counts as ratio 0. For example, a stored 0.8 against a new 0.75 returns without
            // saving, while a tie is saved. With no stored best (-1), the run is always saved.
            if (_highscoreThresholdFractionValue != -1 && _highscoreThresholdFractionValue > (_note == 'F' ? 0f : _currentScore / _maxScore)) return;
            if (!_isAssessed) return;

            if (!isNight)
            {
                // Dictionary.Add throws on an existing key, so old entries are removed first. The
                // old score is kept when the new letter is F, since no new score is written then.
                if (data.RoutesNotes.ContainsKey(route.SceneId))
                    data.RoutesNotes.Remove(route.SceneId);

                if (_note != 'F' && data.RoutesScores.ContainsKey(route.SceneId))
                    data.RoutesScores.Remove(route.SceneId);

                data.RoutesNotes.Add(route.SceneId, _note);
                if (_note != 'F')
                    data.RoutesScores.Add(route.SceneId, _currentScore / _maxScore);
            }
            else
            {
                // Night-run counterpart of the day branch, keyed by the route's night scene id.
                if (data.NightRoutesNotes.ContainsKey(route.NightSceneId))
                    data.NightRoutesNotes.Remove(route.NightSceneId);

                if (_note != 'F' && data.NightRoutesScores.ContainsKey(route.NightSceneId))
                    data.NightRoutesScores.Remove(route.NightSceneId);

                data.NightRoutesNotes.Add(route.NightSceneId, _note);
                if (_note != 'F')
                    data.NightRoutesScores.Add(route.NightSceneId, _currentScore / _maxScore);

            }
        }
    }
}

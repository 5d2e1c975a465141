/*
 * Registers itself in the socket in Awake. Start applies the initial ticket price rule to icon
 * slot 0. PrepareApplyRandomRule runs the apply coroutine now or on the next regular-state event.
 * The coroutine draws a rule from the pools, applies it, shows the pausing panel and a bus icon,
 * and adds the rule to the active list used for violators and fines. Proceed input hides the panel
 * once a real-time lockout ends. After the first banning rule, a one-time tutorial may follow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bus.Doors;
using GameEnd;
using Localization;
using Passengers;
using StateControl;
using SuddenRules.Rules;
using TMPro;
using Menus;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using Random = UnityEngine.Random;

namespace SuddenRules
{
	public class SuddenRulesManager : MonoBehaviour, ISuddenRulesManager
	{
		[SerializeField]
		private SuddenRulesManagerSocket suddenRulesManagerSocket;

		[SerializeField]
		private PassengersManagerSocket passengersManagerSocket;

		[SerializeField]
		private LocalizationManagerSocket localizationManagerSocket;

		[SerializeField]
		private StateController stateController;

		[SerializeField]
		private RuleTicketPriceChange ruleTicketPriceChange;

		[SerializeField]
		private List<SuddenRule> suddenRulesOptions;

		[SerializeField]
		private List<SuddenRule> bigSuddenRulesOptions;

		[SerializeField]
		private List<SuddenRule> smallSuddenRulesOptions;

		/// <summary>
		/// Starts false, so the first endless draw takes a big rule whenever one remains.
		/// </summary>
		private bool _lastWasBigRule;

		[SerializeField]
		private bool enableSuddenRules = true;

		private SuddenRule _lastAppliedRule;
		public SuddenRule LastAppliedRule => _lastAppliedRule;

		public event Action OnSuddenRuleApplied;


		/// <summary>
		/// Holds each rule applied by ApplyRandomRule. The initial ticket price rule from Start is
		/// not added, so it never counts toward violators or fines.
		/// </summary>
		private List<SuddenRule> _activeRules = new();

		[SerializeField]
		private GameObject applySuddenRulePanel;

		[SerializeField]
		private LocalizeStringEvent suddenRuleNameLocalizeEvent;

		[SerializeField]
		private LocalizeStringEvent suddenRuleDescriptionLocalizeEvent;

		[SerializeField]
		private TMP_Text suddenRuleDescriptionTMP;

		[SerializeField]
		private Image suddenRuleImage;

		private RectTransform _suddenRuleImageRectTransform;

		[SerializeField]
		private TMP_Text suddenRuleNumberTMP;

		[SerializeField]
		private PauseMenu pauseMenu;

		private bool _canHideApplyRulePanel = true;

		[SerializeField]
		private InputActionReference proceedAction;

        [SerializeField]
        private float suddenRulePanelNoInputTime;

        [SerializeField]
		private Image[] suddenRulesIcons;

		[SerializeField]
		private TMP_Text[] suddenRulesIconsNumberTMPs;

		/// <summary>
		/// Slot 0 is kept for the ticket price rule, so random rules fill slots 1, 2, 3 and onward.
		/// </summary>
		private int _lastRuleIconIndex = 1;

		[SerializeField]
		private AudioSource applyRulePanelAppearSound;


		[SerializeField]
		private GameObject totalRulesViolatorsLabel;

		[SerializeField]
		private TMP_Text totalRulesViolatorsAmountTMP;

		[SerializeField]
		private GameObject banningRulesTutorialPanel;

		[SerializeField]
		private GameObject banningRulesTutorialFirstWindow;


		[SerializeField]
		private float finesMultiplier = 1f;

		public float FinesMultiplier => finesMultiplier;



		private void Awake()
		{
			suddenRulesManagerSocket.Instance = this;
		}

		private void Start()
		{
			// With rules disabled, nothing is subscribed or shown, and PrepareApplyRandomRule also
			// returns at once.
			if (!enableSuddenRules)
			{
				return;
			}
			proceedAction.action.performed += HideApplyRulePanel;
			_suddenRuleImageRectTransform = suddenRuleImage.GetComponent<RectTransform>();
			ruleTicketPriceChange.ApplyInitial();
			ShowRuleIconInBus(ruleTicketPriceChange, ruleTicketPriceChange.TryGetNumberString());
			proceedAction.action.Enable();
		}

		private void Update()
		{
			// While the rule panel is up, any frame that finds the game unpaused pauses it again.
			// The violator label is refreshed every frame.
			if (applySuddenRulePanel.activeSelf && !PauseMenu.IsPaused)
			{
				pauseMenu.PauseGame(false);
			}
			int totalRulesViolatorsCount = GetTotalRulesViolatorsCount();
			totalRulesViolatorsAmountTMP.text = totalRulesViolatorsCount.ToString();
		}

		public void PrepareApplyRandomRule()
		{
			if (!enableSuddenRules)
			{
				return;
			}
			// Each mode checks only its own pools: the single list outside endless runs, and both
			// lists in endless runs.
			if (!passengersManagerSocket.Instance.IsEndless && suddenRulesOptions.Count == 0)
			{
				return;
			}
			if (passengersManagerSocket.Instance.IsEndless && bigSuddenRulesOptions.Count == 0 && smallSuddenRulesOptions.Count == 0)
			{
				return;
			}
			if (stateController.CurrentState == States.RegularState)
			{
				StartCoroutine(ApplyRandomRule());
			}
			else
			{
				// The handler is removed again at the end of ApplyRandomRule.
				stateController.OnRegularState += ApplyRandomRuleWithDelay;
			}
		}

		private void ApplyRandomRuleWithDelay()
		{
			StartCoroutine(ApplyRandomRule(true));
		}

		private IEnumerator ApplyRandomRule(bool withDelay = false)
		{
			if (withDelay)
			{
				yield return new WaitForSeconds(0.1f);
			}
			// Rechecks the state, since it may have changed again during the 0.1-second scaled
			// wait.
			yield return new WaitUntil(() => stateController.CurrentState == States.RegularState);
			SuddenRule rule;
			if (passengersManagerSocket.Instance.IsEndless)
			{
				// In endless runs big and small rules alternate, and one pool is used alone once the
				// other is empty. Each chosen rule is removed, so it is never drawn twice.
				if ((_lastWasBigRule && smallSuddenRulesOptions.Count > 0) || bigSuddenRulesOptions.Count == 0)
				{
					rule = smallSuddenRulesOptions[Random.Range(0, smallSuddenRulesOptions.Count)];
					smallSuddenRulesOptions.Remove(rule);
					_lastWasBigRule = false;
				}
				else
				{
					rule = bigSuddenRulesOptions[Random.Range(0, bigSuddenRulesOptions.Count)];
					bigSuddenRulesOptions.Remove(rule);
					_lastWasBigRule = true;
				}
			}
			else
			{
				rule = suddenRulesOptions[Random.Range(0, suddenRulesOptions.Count)];
				suddenRulesOptions.Remove(rule);
			}
			// FillSceneFields must precede Apply, since rules such as RuleDoorBreak look up their
			// scene objects there.
			rule.FillSceneFields();
			rule.Apply();
			// Read after Apply, because the percentage rules draw their value inside Apply.
			string ruleNumberString = rule.TryGetNumberString();
			ShowApplyRulePanel(rule, ruleNumberString);
			ShowRuleIconInBus(rule, ruleNumberString);
			_activeRules.Add(rule);
			_lastAppliedRule = rule;
			if (rule.IsBanningRule)
			{
				totalRulesViolatorsLabel.SetActive(true);
			}
			this.OnSuddenRuleApplied?.Invoke();
			stateController.OnRegularState -= ApplyRandomRuleWithDelay;
		}

		/// <summary>
		/// Returns without showing anything once the game has ended. Otherwise it pauses the game,
		/// plays the sound and starts the input lockout.
		/// </summary>
		public void ShowApplyRulePanel(SuddenRule rule, string ruleNumberString)
		{
			if (GameEndManager.IsGameEnd)
			{
				return;
			}
			applySuddenRulePanel.SetActive(true);
			suddenRuleNameLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetSuddenRulesString(rule.NameKey);
			suddenRuleDescriptionLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetSuddenRulesString(rule.DescriptionKey);
			suddenRuleImage.sprite = rule.RuleIcon;
			_canHideApplyRulePanel = false;
			if (ruleNumberString != null)
			{
				suddenRuleNumberTMP.gameObject.SetActive(true);
				suddenRuleNumberTMP.text = ruleNumberString;
				suddenRuleNumberTMP.transform.localPosition = new Vector3(_suddenRuleImageRectTransform.rect.width * rule.NumberFractionPosition.x, _suddenRuleImageRectTransform.rect.height * rule.NumberFractionPosition.y, 0f);
				// Fills the description's {0} now. The locale handler refills it after each
				// language change until the panel is hidden.
				PutNumbersIntoInfoTMP(suddenRuleDescriptionTMP, rule.TryGetNumber());
				localizationManagerSocket.Instance.OnLocaleChanged += SuddenRuleDesciprionPutNumbers;
			}
			else
			{
				suddenRuleNumberTMP.gameObject.SetActive(false);
			}
			applyRulePanelAppearSound.Play();
			StartCoroutine(StartCanHideApplyRulePanelTimer());
			pauseMenu.PauseGame();
		}

		private void SuddenRuleDesciprionPutNumbers()
		{
			// Unity's overloaded equality treats a destroyed component as null, so a locale event
			// that arrives after destruction does nothing.
			if (this == null)
			{
				return;
			}
			PutNumbersIntoInfoTMP(suddenRuleDescriptionTMP, suddenRuleNumberTMP.text, true);
		}

		/// <summary>
		/// With withDelay, the text is formatted now and again one frame later. Text that already
		/// had its {0} filled is left unchanged by another pass, while stray braces make
		/// string.Format throw.
		/// </summary>
		private void PutNumbersIntoInfoTMP(TMP_Text descriptionTMP, string ruleNumber, bool withDelay = false)
		{
			if (withDelay)
			{
				StartCoroutine(PutNumbersIntoInfoTMPWithDelay(descriptionTMP, ruleNumber));
			}
			descriptionTMP.text = string.Format(descriptionTMP.text, ruleNumber);
		}

		private IEnumerator PutNumbersIntoInfoTMPWithDelay(TMP_Text descriptionTMP, string ruleNumber)
		{
			yield return new WaitForSeconds(0f);
			descriptionTMP.text = string.Format(descriptionTMP.text, ruleNumber);
		}

		/// <summary>
		/// Example: with four icon slots, three random rules fill slots 1 to 3, and a fourth finds
		/// the index at 4 and returns. The ticket price rule always reuses slot 0.
		/// </summary>
		public void ShowRuleIconInBus(SuddenRule rule, string ruleNumberString)
		{
			int lastRuleIconIndex = _lastRuleIconIndex;
			if (rule is RuleTicketPriceChange)
			{
				lastRuleIconIndex = 0;
			}
			if (lastRuleIconIndex >= suddenRulesIcons.Length)
			{
				return;
			}
			suddenRulesIcons[lastRuleIconIndex].gameObject.SetActive(true);
			suddenRulesIcons[lastRuleIconIndex].sprite = rule.RuleIcon;
			if (ruleNumberString != null)
			{
				RectTransform component = suddenRulesIcons[lastRuleIconIndex].GetComponent<RectTransform>();
				// The number array must be at least as long as the icon array.
				suddenRulesIconsNumberTMPs[lastRuleIconIndex].gameObject.SetActive(true);
				suddenRulesIconsNumberTMPs[lastRuleIconIndex].text = ruleNumberString;
				suddenRulesIconsNumberTMPs[lastRuleIconIndex].transform.localPosition = new Vector3(component.rect.width * rule.NumberFractionPosition.x, component.rect.height * rule.NumberFractionPosition.y, -0.01f);
			}
			if (!(rule is RuleTicketPriceChange))
			{
				_lastRuleIconIndex++;
			}
		}

		private void HideApplyRulePanel(InputAction.CallbackContext context)
		{
			// Hides only on a performed proceed action, with the panel showing, once the lockout
			// has passed.
			if (context.performed && (!(applySuddenRulePanel != null) || applySuddenRulePanel.activeSelf) && _canHideApplyRulePanel)
			{
				applySuddenRulePanel.SetActive(false);
				localizationManagerSocket.Instance.OnLocaleChanged -= SuddenRuleDesciprionPutNumbers;
				pauseMenu.ResumeGame();
				// GetInt returns 0 for a missing key, so the tutorial is offered until
				// ShowBanningRulesTutorial stores 1.
				if (PlayerPrefs.GetInt("showedBanningRulesTutorial") == 0 && _lastAppliedRule != null && _lastAppliedRule.IsBanningRule)
				{
					StartCoroutine(ShowBanningRulesTutorial());
				}
			}
		}

		private IEnumerator StartCanHideApplyRulePanelTimer()
		{
			// Real-time wait, unaffected by Time.timeScale.
			yield return new WaitForSecondsRealtime(suddenRulePanelNoInputTime);
			_canHideApplyRulePanel = true;
		}

		private IEnumerator ShowBanningRulesTutorial()
		{
			banningRulesTutorialPanel.SetActive(true);
			banningRulesTutorialFirstWindow.SetActive(true);
			pauseMenu.PauseGame();
			yield return new WaitForSecondsRealtime(1f);
			// The one-second real-time wait comes before any proceed input can close the tutorial.
			yield return new WaitUntil(() => proceedAction.action.WasPerformedThisFrame());
			pauseMenu.ResumeGame();
			banningRulesTutorialPanel.SetActive(false);
			banningRulesTutorialFirstWindow.SetActive(false);
			PlayerPrefs.SetInt("showedBanningRulesTutorial", 1);
		}

		/// <summary>
		/// The inner loop stops at the first broken rule, so each passenger counts at most once.
		/// One passenger breaking two rules plus one breaking none gives 1.
		/// </summary>
		private int GetTotalRulesViolatorsCount()
		{
			int count = 0;
			foreach (Passenger passenger in passengersManagerSocket.Instance.PassengersInBus)
			{
				foreach (SuddenRule activeRule in _activeRules)
				{
					if (activeRule.IsPassengerRuleViolator(passenger))
					{
						count++;
						break;
					}
				}
			}
			return count;
		}

		public int GetTotalFineForRuleViolators()
		{
			int totalFine = 0;
			foreach (SuddenRule activeRule in _activeRules)
			{
				totalFine += activeRule.GetFineForRuleViolators();
			}
			return totalFine;
		}

		public int GetTotalRuleViolatorsAmount()
		{
			// Adds each rule's own count, with no merging across rules.
			int total = 0;
			foreach (SuddenRule activeRule in _activeRules)
			{
				total += activeRule.GetRuleViolatorsAmount();
			}
			return total;
		}

		public bool IsPassengerRuleViolator(Passenger passenger)
		{
			foreach (SuddenRule activeRule in _activeRules)
			{
				if (activeRule.IsPassengerRuleViolator(passenger))
				{
					return true;
				}
			}
			return false;
		}

		private void OnDestroy()
		{
			// Removing a handler that was never added has no effect.
			proceedAction.action.performed -= HideApplyRulePanel;
			localizationManagerSocket.Instance.OnLocaleChanged -= SuddenRuleDesciprionPutNumbers;
		}
	}
}

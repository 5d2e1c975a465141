/*
 * A roll of tickets that the player takes from with the main interaction input, calling OnTaken
 * while any tickets remain. Initialization links the roll to the tickets factory and sets the
 * count. It runs lazily, so Amount and AddTickets work even before Awake. The count's color shows
 * the stock: a fixed low color at zero, a looping pulse below the threshold, and the default color
 * otherwise.
 */
using System.Collections;
using Handing.Shop.SellableItems.Tickets;
using Localization;
using Menus;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Utils;

namespace Tickets
{
	public class TicketRoll : TakeableItem
	{
		[SerializeField]
		private int initialAmount;

		private int _amount;

		[SerializeField]
		private TMP_Text amountTMP;

		[SerializeField]
		private SellableTicketsFactory sellableTicketsFactory;


		[SerializeField]
		private Collider col;


		private bool _forbidInteraction;
		public bool ForbidInteraction
		{
			get
			{
				return _forbidInteraction;
			}
			set
			{
				_forbidInteraction = value;
			}
		}

		[SerializeField]
		private int fewTicketsAnimationThreshold;

		private Coroutine _fewTicketsAnimationCoroutine;

		[SerializeField]
		private float fewTicketsAnimationTickDuration;

		[SerializeField]
		private Color defaultTicketsTMPColor;

		[SerializeField]
		private Color fewTicketsTMPColor;



		[SerializeField]
		private InputActionReference interactionMainControl;

		private bool _initialized;
        public int Amount
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _amount;
			}
		}

		private void Awake()
		{
			Initialize();
		}

		/// <summary>
		/// Runs only once, whichever of Awake, Amount or AddTickets reaches it first.
		/// </summary>
		private void Initialize()
		{
			if (_initialized)
			{
				return;
			}
			sellableTicketsFactory.TicketRoll = this;
			_amount = initialAmount;
			_initialized = true;
		}

		protected override void Start()
		{
			base.Start();
			amountTMP.text = _amount.ToString();
			interactionMainControl.action.performed += HandleMainInteraction;
		}

		/// <summary>
		/// Example with a threshold of 5: a count of 0 shows the fixed low color, 3 starts the
		/// pulse, and 7 shows the default color.
		/// </summary>
		private void OnEnable()
		{
			if (_amount == 0)
			{
				amountTMP.color = fewTicketsTMPColor;
			}
			else if (_amount < fewTicketsAnimationThreshold)
			{
				_fewTicketsAnimationCoroutine = StartCoroutine(PlayFewTicketsAnimation());
			}
			else
			{
				amountTMP.color = defaultTicketsTMPColor;
			}
		}

		private void HandleMainInteraction(InputAction.CallbackContext context)
		{
			// Input is ignored while paused, while interaction is forbidden, or while the base
			// class's outline is disabled.
			if (!context.performed || PauseMenu.IsPaused || _forbidInteraction || !outline.enabled)
			{
				return;
			}
			// The color state is chosen from the count before OnTaken runs.
			if (_amount == 0)
			{
				if (_fewTicketsAnimationCoroutine != null)
				{
					StopCoroutine(_fewTicketsAnimationCoroutine);
					_fewTicketsAnimationCoroutine = null;
				}
				amountTMP.color = fewTicketsTMPColor;
			}
			else if (_amount < fewTicketsAnimationThreshold && _fewTicketsAnimationCoroutine == null)
			{
				_fewTicketsAnimationCoroutine = StartCoroutine(PlayFewTicketsAnimation());
			}
			if (_amount != 0)
			{
				OnTaken(null);
			}
		}

		/// <summary>
		/// Resets the count and its text, but leaves the color and the pulse as they are.
		/// </summary>
		public void SetInitialTicketsAmounts()
		{
			_amount = initialAmount;
			amountTMP.text = _amount.ToString();
		}

		public void TurnOnCollider()
		{
			col.enabled = true;
		}

		public void TurnOffCollider()
		{
			col.enabled = false;
		}

		public void AddTickets(int amount)
		{
			if (!_initialized)
			{
				Initialize();
			}
			_amount += amount;
			amountTMP.text = _amount.ToString();
			// StartCoroutine cannot run on an inactive object. So only the text is updated here,
			// and OnEnable picks the color once the roll is enabled.
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			// With a threshold of 5, reaching 5 stops the pulse and restores the default color.
			if (_amount >= fewTicketsAnimationThreshold)
			{
				if (_fewTicketsAnimationCoroutine != null)
				{
					StopCoroutine(_fewTicketsAnimationCoroutine);
					_fewTicketsAnimationCoroutine = null;
				}
				amountTMP.color = defaultTicketsTMPColor;
			}
			else if (_amount < fewTicketsAnimationThreshold && _fewTicketsAnimationCoroutine == null)
			{
				_fewTicketsAnimationCoroutine = StartCoroutine(PlayFewTicketsAnimation());
			}
		}

		private IEnumerator PlayFewTicketsAnimation()
		{
			// Loops until stopped. Each tick spends half its duration fading to each color, so a
			// 1-second tick gives 0.5 seconds per fade.
			while (true)
			{
				yield return StaticUtils.ChangeTMPColor(amountTMP, fewTicketsTMPColor, fewTicketsAnimationTickDuration / 2f);
				yield return StaticUtils.ChangeTMPColor(amountTMP, defaultTicketsTMPColor, fewTicketsAnimationTickDuration / 2f);
			}
		}

		private void OnDisable()
		{
			// Clearing the handle lets a later check start a fresh pulse.
			if (_fewTicketsAnimationCoroutine != null)
			{
				StopCoroutine(_fewTicketsAnimationCoroutine);
				_fewTicketsAnimationCoroutine = null;
			}
			amountTMP.color = defaultTicketsTMPColor;
		}

		private void OnDestroy()
		{
			interactionMainControl.action.performed -= HandleMainInteraction;
		}
	}
}

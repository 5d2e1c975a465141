/*
 * Builds one page per route, keeps a single page unfolded and lets the player flip between pages
 * while the book is open for interaction. InitializeRoutes must run before StartInteraction, the
 * flip methods or PopulateRoutesNotes, because they all index _routePages. Input actions reach the
 * flips through wrappers that ignore non-performed phases and a paused game. Each flip sets
 * _animationPlaying, which blocks further flips until UnsetAnimationIsPlaying clears it.
 * Leaderboards are toggled for the current page, and while one is shown flipping is blocked, the
 * hand controller is off and the cursor is free.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Localization;

using Utils;
using Handing;

using Menus;
using System.Linq;
using UnityEngine.EventSystems;

namespace Routes
{
	/// <summary>
	/// Represents the whole book of routes with the right/left page flip controls.
	/// </summary>
	public class RoutesBook : MonoBehaviour
	{
		/// <summary>
		/// Set at the start of each flip and cleared only by UnsetAnimationIsPlaying; while true,
		/// both flip methods return early.
		/// </summary>
		[SerializeField]
		private bool _animationPlaying = false;

		[SerializeField]
		private Animator animator;

		[SerializeField]
		private AsyncLoader asyncLoader;

		[SerializeField]
		private InputActionReference flipPageLeftAction;

		[SerializeField]
		private InputActionReference flipPageRightAction;

		[SerializeField]
		private GameObject routePagePrefab;

		[SerializeField]
		private Transform pageSpawnLocation;

		/// <summary>
		/// Null until InitializeRoutes runs; entry i is the page for routes[i].
		/// </summary>
		private List<RoutePage> _routePages;

		/// <summary>
		/// Index of the unfolded page, kept within 0 to Count - 1 by the guards in both flip
		/// methods.
		/// </summary>
		private int _currentPageIndex = 0;
		private bool _inInteraction = false;

		[SerializeField]
		private AudioSource flipPageSound;

		/// <summary>
		/// Looked up by _currentPageIndex, so entries are expected in page order, one per page.
		/// </summary>
		[SerializeField]
		private List<RouteLeaderboard> leaderboards;
		[SerializeField]
		private InputActionReference showLeaderboardAction;
		private bool _leaderboardShowing = false;

		[SerializeField]
		private HandController handController;

		[SerializeField]
		private GameObject leaderboardsControl;

		public bool IsLeaderboardActive => _leaderboardShowing;

		public bool IsLeaderboardScrollbarEditing =>
			leaderboards.Any(l => {
				return l.Scrollbar.IsEditing;
			});

		void Start()
		{
			showLeaderboardAction.action.performed += ShowLeaderboardWrapper;
			leaderboards.ForEach(leaderboard =>
			{
				leaderboard.OnActivate += ShowLeaderboard;
			});
			leaderboards.ForEach(leaderboard =>
			{
				leaderboard.OnDeactivate += HideLeaderboard;
			});

			// When a performed action comes from a gamepad or keyboard, a leaderboard is visible
			// and nothing is selected, this selects the first visible leaderboard's scrollbar so
			// navigation input has a target. Mouse input never selects it.
			InputSystem.onActionChange += (obj, change) =>
			{
				if (change != InputActionChange.ActionPerformed)
				{
					return;
				}

				if (!leaderboards.Any(l => l != null)
				 || !leaderboards.Any(l => l.gameObject.activeSelf))
				{
					return;
				}

				RouteLeaderboard leaderboard = leaderboards.FirstOrDefault(l => l.gameObject.activeSelf);

				InputDevice lastDevice = (obj as InputAction).activeControl.device;

				//If any UI element is selected already, don't do anything
				if (EventSystem.current.currentSelectedGameObject != null)
				{
					return;
				}

				if (lastDevice is Gamepad || lastDevice is Keyboard)
				{
					EventSystem.current.SetSelectedGameObject(leaderboard.Scrollbar.gameObject);
				}
			};
		}

		public void InitializeRoutes(Route[] routes)
		{
			_routePages = new List<RoutePage>();

			for (int i = 0; i < routes.Length; i++)
			{
				RoutePage page = Instantiate(routePagePrefab, pageSpawnLocation).GetComponent<RoutePage>();

				_routePages.Add(page);

				page.RoutesBook = this;

				// The first page gets null as its previous route; with three routes, page 1 gets
				// routes[0] and page 2 gets routes[1].
				page.Initialize(routes[i], i - 1 < 0 ? null : routes[i - 1], asyncLoader);

				// Every page starts folded to the right; StartInteraction unfolds the current one.
				page.FoldToRight();

				flipPageSound.Play();
			}

			_currentPageIndex = 0;
		}

		public void FlipPageLeft()
		{
			if (!_inInteraction)
			{
				return;
			}

			if (_currentPageIndex == 0)
			{
				return;
			}

			if (_animationPlaying)
			{
				return;
			}

			if (_leaderboardShowing)
			{
				return;
			}

			// Going from index 2, page 2 folds back to the right and page 1 unfolds.
			_animationPlaying = true;

			_routePages[_currentPageIndex].FoldToRight();

			_currentPageIndex--;

			_routePages[_currentPageIndex].Unfold();

			flipPageSound.Play();
		}

		private void ShowLeaderboardWrapper(InputAction.CallbackContext context)
		{
			if (!context.performed)
				return;

			if (PauseMenu.IsPaused)
				return;

			if (!_inInteraction)
			{
				return;
			}

			// Only toggles visibility. _leaderboardShowing is changed solely by ShowLeaderboard
			// and HideLeaderboard, which Start subscribes to each leaderboard's OnActivate and
			// OnDeactivate.
			leaderboards[_currentPageIndex].gameObject.SetActive(!_leaderboardShowing);
		}

		private void ShowLeaderboard()
		{
			_leaderboardShowing = true;

			// The hand controller is disabled and the cursor unlocked so the leaderboard UI can be
			// used with the pointer.
			handController.enabled = false;

			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}

		private void HideLeaderboard()
		{
			_leaderboardShowing = false;

			handController.enabled = true;

			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;

			if (EventSystem.current != null)
			{
				// Clearing the selection lets the handler set up in Start select a scrollbar again
				// next time.
				EventSystem.current.SetSelectedGameObject(null);
			}
		}

		public void HideAllLeaderboards()
		{
			foreach (RouteLeaderboard leaderboard in leaderboards)
			{
				if (leaderboard.gameObject.activeSelf)
				{
					leaderboard.gameObject.SetActive(false);
				}
			}
		}

		public void FlipPageLeftWrapper(InputAction.CallbackContext context)
		{
			if (!context.performed)
				return;

			if (PauseMenu.IsPaused)
				return;

			FlipPageLeft();
		}

		public void FlipPageRight()
		{
			if (!_inInteraction)
			{
				return;
			}

			if (_currentPageIndex == _routePages.Count - 1)
			{
				return;
			}

			if (_animationPlaying)
			{
				return;
			}

			if (_leaderboardShowing)
			{
				return;
			}

			_animationPlaying = true;

			// Mirrors FlipPageLeft: the current page folds to the left and the next page unfolds.
			_routePages[_currentPageIndex].FoldToLeft();

			_currentPageIndex++;

			_routePages[_currentPageIndex].Unfold();

			flipPageSound.Play();
		}

		public void FlipPageRightWrapper(InputAction.CallbackContext context)
		{
			if (!context.performed)
				return;

			if (PauseMenu.IsPaused)
				return;

			FlipPageRight();
		}

		public void UnsetAnimationIsPlaying()
		{
			_animationPlaying = false;
		}

		public void StartInteraction()
		{
			_inInteraction = true;
			PlayOpenAnimation();

			leaderboardsControl.SetActive(true);

			// Assumes InitializeRoutes has filled _routePages; otherwise this index fails.
			_routePages[_currentPageIndex].Unfold();
		}

		public void StopInteraction()
		{
			_inInteraction = false;
			_routePages[_currentPageIndex].FoldToRight();
			PlayCloseAnimation();

			leaderboardsControl.SetActive(false);
		}

		public void PopulateRoutesNotes(Dictionary<int, char> routesNotes, Dictionary<int, char> nightRoutesNotes)
		{
			for (int i = 0; i < _routePages.Count; i++)
			{
				if (_routePages[i].IsTemplate)
				{
					continue;
				}

				// A scene id with no entry in the dictionary gets a blank note.
				if (!routesNotes.TryGetValue(_routePages[i].Route.SceneId, out char note))
				{
					note = ' ';
				}

				if (!nightRoutesNotes.TryGetValue(_routePages[i].Route.NightSceneId, out char nightNote))
				{
					nightNote = ' ';
				}

				char fromNote;
				// fromNote is the previous page's day note; the first page, with no previous page,
				// gets a blank.
				if (i - 1 < 0 || !routesNotes.TryGetValue(_routePages[i - 1].Route.SceneId, out fromNote))
				{
					fromNote = ' ';
				}

				_routePages[i].PopulateNotes(note, nightNote, fromNote);
			}
		}

		private void PlayOpenAnimation()
		{
			animator.SetBool("IsOpen", true);
		}

		private void PlayCloseAnimation()
		{
			animator.SetBool("IsOpen", false);
		}

		public void UnlockAllRoutesTemp()
		{
			for (int i = 0; i < _routePages.Count; i++)
			{
				if (_routePages[i].IsTemplate)
				{
					continue;
				}

				_routePages[i].UnlockRoutesTemp();
			}
		}

		private void OnEnable()
		{
			flipPageLeftAction.action.performed += FlipPageLeftWrapper;
			flipPageRightAction.action.performed += FlipPageRightWrapper;
		}

		private void OnDisable()
		{
			flipPageLeftAction.action.performed -= FlipPageLeftWrapper;
			flipPageRightAction.action.performed -= FlipPageRightWrapper;

			// Flips and leaderboard toggles are ignored until StartInteraction sets this again.
			_inInteraction = false;
		}
	}
}

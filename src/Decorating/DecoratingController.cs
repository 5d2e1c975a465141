/*
 * Runs the decorating mode UI. While enabled it shows the cursor and opens the panel for choosing
 * a puttable; the toggle and cancel actions close it and switch the puttables manager between its
 * regular and decorating states. Events from that manager swap between the regular and the placing
 * UI and play sounds; these are hooked up a frame after Awake through the shared socket. A global
 * input listener keeps gamepad and keyboard navigation working in the choose panel: it scrolls the
 * selected item into view and, when nothing is selected, selects the first item.
 */
using System.Collections;
using Hub.Puttables;
using Menus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Decorating
{
    public class DecoratingController : MonoBehaviour
    {
        [SerializeField] private PuttablesManagerSocket puttablesManagerSocket;

        [SerializeField] private GameObject regularDecoratingUI;
        [SerializeField] private GameObject puttableDecoratingUI;
        [SerializeField] private GameObject choosePuttablePanel;
        [SerializeField] private GameObject upgradesAmountLabel;
        [SerializeField] private SelectableScrollbar choosePuttableScrollbar;
        /// <summary>
        /// Set in Start to the GameObject of the first Scrollbar under the choose panel; it is the
        /// default selection when navigation input arrives with nothing selected.
        /// </summary>
        private GameObject choosePuttablePanelFirstItem;
        [SerializeField] private GameObject choosePuttablePreviewPanel;

        private bool _puttableMenuOn;

        [SerializeField] private DecoratingSounds soundsController;
        
        [SerializeField] private InputActionReference cancelInteractionAction;
        
        [SerializeField] private PauseMenu pauseMenu;

        [SerializeField] private ScrollRect scrollRect;

        /// <summary>
        /// Enabling enters decorating with the choose panel open, so the flag starts true;
        /// OnDisable undoes all of this and locks the cursor again.
        /// </summary>
        private void OnEnable()
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            upgradesAmountLabel.SetActive(false);
            choosePuttablePanel.SetActive(true);
            regularDecoratingUI.SetActive(false);
            _puttableMenuOn = true;
        }

        private void Awake()
        {
            // The subscriptions read the puttables socket, which another object fills in its own
            // Awake; waiting a frame avoids relying on Awake order.
            StartCoroutine(TieEventsWithDelay());
        }

        private void Start()
        {
            cancelInteractionAction.action.performed += CancelInteraction;

            choosePuttablePanelFirstItem = choosePuttablePanel.GetComponentInChildren<Scrollbar>().gameObject;

            // This listener fires for every performed action in the input system, not just for
            // this controller's actions.
            InputSystem.onActionChange += (obj, change) =>
            {
                if (change == InputActionChange.ActionPerformed)
                {
                    // must be a guard clause because of OnDestroy call
                    if (choosePuttablePanel == null || !choosePuttablePanel.activeSelf || !enabled) return;

                    var inputAction = (InputAction)obj;
                    var device = inputAction.activeControl.device;

                    // Mouse and other devices are ignored, so pointer users never get a forced
                    // selection.
                    if (device is not (Gamepad or Keyboard)) return;

                    var selected = EventSystem.current.currentSelectedGameObject;
                    if (selected != null && selected.transform.IsChildOf(choosePuttablePanel.transform))
                    {
                        ScrollToSelected(selected.GetComponent<RectTransform>());
                    }

                    // When something is already selected, the scroll above was all that was
                    // needed.
                    if (EventSystem.current.currentSelectedGameObject != null) return;

                    // Set initial selection when entering the panel with new input
                    EventSystem.current.SetSelectedGameObject(choosePuttablePanelFirstItem);
                }
            };
        }

        /// <summary>
        /// Toggles the choose panel. When it is open, this closes it and its preview and returns
        /// the manager to the regular state; when it is closed, this reopens it and puts the
        /// manager in the decorating state. Nothing happens unless the action has performed, this
        /// component is enabled and the game is not paused.
        /// </summary>
        public void ChoosePuttablePanelAction(InputAction.CallbackContext context)
        {
            if (!context.performed) return;

            if (!enabled) return;

            if(PauseMenu.IsPaused) return;

            if (_puttableMenuOn)
            {
                upgradesAmountLabel.SetActive(true);
                choosePuttablePanel.SetActive(false);
                choosePuttablePreviewPanel.SetActive(false);
                _puttableMenuOn = false;

                puttablesManagerSocket.Instance.ActivateRegularState();

                return;
            }

            upgradesAmountLabel.SetActive(false);
            choosePuttablePanel.SetActive(true);
            _puttableMenuOn = true;

            puttablesManagerSocket.Instance.ActivateDecoratingState();
        }

        public void CancelInteraction(InputAction.CallbackContext context)
        {
            if (!context.performed) return;

            if (this == null || !enabled) return;

            if(PauseMenu.IsPaused) return;

            // While the scrollbar is being edited, cancel belongs to the scrollbar and must not
            // close the panel.
            if(choosePuttableScrollbar.IsEditing) return;
            
            StartCoroutine(CancelInteractionConsideringPause(context.control.device is Gamepad));
        }
        
        /// <summary>
        /// For non-gamepad devices it first raises the pause menu's PauseProcessing flag and waits
        /// until that menu clears it, then closes the panel; a gamepad cancel closes it at once.
        /// </summary>
        private IEnumerator CancelInteractionConsideringPause(bool isGamepad)
        {
            if (!isGamepad)
            {
                pauseMenu.PauseProcessing = true;
                yield return new WaitUntil(() => !pauseMenu.PauseProcessing);
            }

            choosePuttablePanel.SetActive(false);
            upgradesAmountLabel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(null);
            choosePuttablePreviewPanel.SetActive(false);
            _puttableMenuOn = false;

            puttablesManagerSocket.Instance.ActivateRegularState();
        }

        /// <summary>
        /// Each object is checked first, so an unassigned or destroyed one is skipped instead of
        /// throwing.
        /// </summary>
        public void TurnOnRegularDecoratingUI()
        {
            if (puttableDecoratingUI)
            {
                puttableDecoratingUI.SetActive(false);
            }

            if (regularDecoratingUI)
            {
                regularDecoratingUI.SetActive(true);
            }
        }

        private void TurnOnPuttableDecoratingUI()
        {
            if (regularDecoratingUI)
            {
                regularDecoratingUI.SetActive(false);
            }

            if (puttableDecoratingUI)
            {
                puttableDecoratingUI.SetActive(true);
            }
        }

        public void TurnOffDecoratingUI()
        {
            regularDecoratingUI.SetActive(false);
            puttableDecoratingUI.SetActive(false);
        }

        /// <summary>
        /// The checks skip UI objects that are already destroyed, since OnDisable also runs while
        /// the scene is being torn down.
        /// </summary>
        private void OnDisable()
        {
            if (choosePuttablePanel)
            {
                upgradesAmountLabel.SetActive(true);
                choosePuttablePanel.SetActive(false);
                regularDecoratingUI.SetActive(true);
                EventSystem.current.SetSelectedGameObject(null);
            }

            if (choosePuttablePreviewPanel)
            {
                choosePuttablePreviewPanel.SetActive(false);
            }

            _puttableMenuOn = false;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        private IEnumerator TieEventsWithDelay()
        {
            // Even a zero-second wait yields, so the subscriptions below run on a later frame.
            yield return new WaitForSeconds(0f);

            puttablesManagerSocket.Instance.OnPuttableGhostSpawned += TurnOnPuttableDecoratingUI;
            puttablesManagerSocket.Instance.OnPuttableGhostDestroyed += TurnOnRegularDecoratingUI;
            puttablesManagerSocket.Instance.OnPuttableGhostPut += TurnOnRegularDecoratingUI;

            puttablesManagerSocket.Instance.OnUnableToPutPuttable += soundsController.PlayUnableToPutPuttableSound;
            puttablesManagerSocket.Instance.OnPuttableGhostSpawned += soundsController.PlayChoosePuttableSound;
            puttablesManagerSocket.Instance.OnPuttableGhostPut += soundsController.PlayPutPuttableSound;
            puttablesManagerSocket.Instance.OnPuttableRemoved += soundsController.PlayRemovePuttableSound;
        }

        /// <summary>
        /// Removes the Start subscription, so the action no longer calls into a destroyed
        /// controller.
        /// </summary>
        private void OnDestroy()
        {
            cancelInteractionAction.action.performed -= CancelInteraction;
        }

        /// <summary>
        /// Scrolls the nearest parent ScrollRect vertically just far enough to show target. It uses
        /// world corners (0 bottom-left, 1 top-left) to test visibility and content-local y values,
        /// which grow negative downward from the content's top, to choose the position.
        /// </summary>
        private void ScrollToSelected(RectTransform target)
        {
            var scrollRect = target.GetComponentInParent<ScrollRect>();
            if (target == null || scrollRect == null || scrollRect.content == null) return;

            var viewport = scrollRect.viewport;
            var content = scrollRect.content;

            var viewportWorldCorners = new Vector3[4];
            var targetCorners = new Vector3[4];

            viewport.GetWorldCorners(viewportWorldCorners);
            target.GetWorldCorners(targetCorners);

            var viewportTop = viewportWorldCorners[1].y;
            var viewportBottom = viewportWorldCorners[0].y;
            var elementTop = targetCorners[1].y;
            var elementBottom = targetCorners[0].y;

            // Check if target is already fully visible
            if (elementTop <= viewportTop && elementBottom >= viewportBottom)
                return;

            var contentHeight = content.rect.height;
            var viewportHeight = viewport.rect.height;

            var elementTopLocal = content.InverseTransformPoint(targetCorners[1]);
            var elementBottomLocal = content.InverseTransformPoint(targetCorners[0]);

            float targetNormalizedY;

            if (elementTop > viewportTop)
            {
                // Element top is above viewport: align top
                targetNormalizedY = Mathf.Abs(elementTopLocal.y);
            }
            else
            {
                // Element bottom is below viewport: align bottom
                targetNormalizedY = Mathf.Abs(elementBottomLocal.y) - viewportHeight;
            }

            // Example: content 1000 high, viewport 400, element bottom at local y -700 gives 700 -
            // 400 = 300, and 300 / 600 = 0.5.
            var normalizedPosition = targetNormalizedY / (contentHeight - viewportHeight);

            // Normalized 1 is the top, so the example gives 1 - 0.5 - 0.025 = 0.475; the small
            // offset shifts the view a little further down, and Clamp01 keeps the result within
            // 0..1.
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(1f - normalizedPosition - 0.025f);
        }
    }
}

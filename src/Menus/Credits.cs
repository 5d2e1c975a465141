/*
 * Runs an auto-scrolling credits screen. ActivateCredits opens the panel at the top and swaps the
 * music, Update scrolls it down in unscaled time and closes it at the bottom, and
 * DeactivateCredits hides it and hands control back to the main menu. Mouse-wheel, right-stick or
 * arrow-key input stops auto-scrolling for pauseDuration seconds. Exit actions bound in Start
 * close the credits unless the game is paused or the panel is already hidden.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Menus
{
    public class Credits : MonoBehaviour
    {
        [SerializeField] private GameObject creditsPanel;
        [SerializeField] private GameObject firstItem;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private float scrollSpeed = 0.05f;
        [SerializeField] private float pauseDuration = 3f;
        
        private bool isAutoScrolling = true;
        private float pauseTimer;
        [SerializeField] private InputActionReference[] exitActions;

        [SerializeField] private MainMenu mainMenu;
        [SerializeField] private AudioSource creditsTheme;
        [SerializeField] private AudioSource mainMenuTheme;
        
        private void Start()
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            
            // Listens to every action performed anywhere. While the credits are open and nothing
            // is selected, a gamepad or keyboard press selects firstItem, so UI navigation has a
            // starting point.
            InputSystem.onActionChange += (obj, change) =>
            {
                if (change == InputActionChange.ActionPerformed)
                {
                    if (creditsPanel == null || !creditsPanel.activeSelf)
                        return;
                    
                    if (EventSystem.current.currentSelectedGameObject != null)
                        return;
                    
                    var device = ((InputAction)obj).activeControl.device;
                    
                    if (device is Gamepad || device is Keyboard)
                        EventSystem.current.SetSelectedGameObject(firstItem);
                }
            };
            
            foreach (var exitAction in exitActions)
            {
                exitAction.action.performed += DeactivateCreditsWrapper;
                exitAction.action.Enable();
            }
        }

        public void ActivateCredits()
        {
            creditsPanel.SetActive(true);
            // 1 is the top of the ScrollRect's vertical range and 0 is the bottom, so the credits
            // always restart from the top.
            scrollRect.verticalNormalizedPosition = 1f;
            isAutoScrolling = true;
            pauseTimer = 0f;
            creditsTheme.Play();
            mainMenuTheme.Stop();
        }

        public void DeactivateCredits()
        {
            creditsPanel.SetActive(false);
            EventSystem.current.SetSelectedGameObject(null);
            mainMenu.ActivateMainMenu();
            creditsTheme.Stop();
            mainMenuTheme.Play();
        }

        public void DeactivateCreditsWrapper(InputAction.CallbackContext context)
        {
            if (!context.performed)
                return;
            if (PauseMenu.IsPaused)
                return;
            if (!creditsPanel.activeSelf)
                return;
            DeactivateCredits();
        }

        private void Update()
        {
            if (!creditsPanel.activeSelf || scrollRect == null)
                return;
            
            // The countdown uses unscaled time, so it still runs when Time.timeScale is 0.
            if (!isAutoScrolling)
            {
                pauseTimer -= Time.unscaledDeltaTime;
                if (pauseTimer <= 0f)
                {
                    isAutoScrolling = true;
                }
            }

            if (isAutoScrolling)
            {
                // The speed is a fraction of the whole range per second, not pixels. With
                // scrollSpeed 0.05, travel from 1 to 0 takes about 20 seconds, whatever the
                // content height.
                scrollRect.verticalNormalizedPosition -= scrollSpeed * Time.unscaledDeltaTime;
                scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
                
                // This small threshold counts as the bottom, and reaching it closes the credits.
                if (scrollRect.verticalNormalizedPosition <= 0.001f)
                {
                    DeactivateCredits();
                    return;
                }
            }

            // This check runs every frame, so holding a key keeps resetting the timer.
            // Auto-scrolling resumes pauseDuration seconds after the last input. It runs after the
            // scroll step, so the pause takes effect on the next frame.
            if ((Mouse.current != null && Mouse.current.scroll.ReadValue().y != 0)
                || (Gamepad.current != null && Gamepad.current.rightStick.ReadValue().y != 0)
                || (Keyboard.current != null && (Keyboard.current.upArrowKey.isPressed || Keyboard.current.downArrowKey.isPressed)))
            {
                PauseAutoScroll();
            }
        }

        private void PauseAutoScroll()
        {
            isAutoScrolling = false;
            pauseTimer = pauseDuration;
        }

        /// <summary>
        /// Removes the exit handlers that Start added.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var exitAction in exitActions)
            {
                exitAction.action.performed -= DeactivateCreditsWrapper;
            }
        }
    }
}

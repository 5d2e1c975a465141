/*
 * Drives the end-of-run screens. An outside caller shows one of three panels and the cursor is
 * freed. The buttons then reload the current scene, go to build index 2 or 0, or open a store page
 * or feedback form. A global input hook gives keyboard and gamepad users a starting selection on
 * whichever end panel is open. Every scene change first resumes the game if the pause menu has it
 * paused, and the demo sections object is hidden at start.
 */
using Steamworks;
using Tickets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Menus {
    public class GameEndMenu : MonoBehaviour {
        [SerializeField] private GameObject gameEndPanel, tutorialEndPanel, endlessEndPanel;
        [SerializeField] private GameObject firstItem, firstItemTutorial, firstItemEndless;
        [SerializeField] private PauseMenu pauseMenu;
        [SerializeField] private Image indicatorImage, background;
        [SerializeField] private Sprite wonIndicator, lostIndicator, dayBackground, nightBackground;
        [SerializeField] private Utils.AsyncLoader asyncLoader;
        [SerializeField] private GameObject demoSections;
        private void Start() {
            // Runs for every input action change in the game. Only performed actions count, and
            // only while an end panel is open and nothing is selected. Mouse use never changes the
            // selection, while the first key or button press selects a first item so navigation
            // can start.
            InputSystem.onActionChange += (obj, change) => {
                if (change != InputActionChange.ActionPerformed) {
                    return;
                }
                if ((gameEndPanel == null || !gameEndPanel.activeSelf) && (tutorialEndPanel == null || !tutorialEndPanel.activeSelf) && (endlessEndPanel == null || !endlessEndPanel.activeSelf)) {
                    return;
                }
                if (EventSystem.current.currentSelectedGameObject != null) {
                    return;
                }
                InputAction action = (InputAction)obj;
                InputDevice device = action.activeControl.device;
                if (device is Gamepad || device is Keyboard) {
                    // When more than one panel is active, the tutorial panel wins over the endless
                    // one, and the game end panel is the fallback.
                    if (tutorialEndPanel != null && tutorialEndPanel.activeSelf) {
                        EventSystem.current.SetSelectedGameObject(firstItemTutorial);
                    } else if (endlessEndPanel != null && endlessEndPanel.activeSelf) {
                        EventSystem.current.SetSelectedGameObject(firstItemEndless);
                    } else {
                        EventSystem.current.SetSelectedGameObject(firstItem);
                    }
                }
            };

            demoSections.SetActive(false);
        }

        public void Restart() {
            // Reloads by build index, so the same scene starts fresh; resuming afterwards clears
            // the static PauseMenu.IsPaused state that would otherwise carry over.
            asyncLoader.LoadScene(SceneManager.GetActiveScene().buildIndex);
            if (PauseMenu.IsPaused) {
                pauseMenu.ResumeGame();
            }
        }

        public void Hub() {
            // Build index 2 is the same scene that MainMenu.StartGame loads.
            asyncLoader.LoadScene(2);
            if (PauseMenu.IsPaused) {
                pauseMenu.ResumeGame();
            }
        }

        public void MainMenu() {
            asyncLoader.LoadScene(0);
            if (PauseMenu.IsPaused) {
                pauseMenu.ResumeGame();
            }
            // Frees and shows the cursor so the menu that follows can be used with the mouse.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        public void ShowGameEndPanel(bool isWon, bool isNight) {
            gameEndPanel.SetActive(true);
            // Won or lost picks the indicator sprite, and night or day picks the background; the
            // cursor is then freed so the panel's buttons can be clicked.
            indicatorImage.sprite = isWon ? wonIndicator : lostIndicator;
            background.sprite = isNight ? nightBackground : dayBackground;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        public void ShowTutorialEndPanel() {
            tutorialEndPanel.SetActive(true);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        public void ShowEndlessEndPanel() {
            endlessEndPanel.SetActive(true);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        /// <summary>
        /// Static, so once the form has been opened from this menu it stays true for the rest of
        /// the session.
        /// </summary>
        public static bool OpenedFeedbackForm = false;
        public void OpenSteamPage() {
            string url = "https://store.steampowered.com/app/STEAM_APP_ID/TROLEU/?utm_source=ingame&utm_medium=routeend&utm_campaign=demo";
            // Without an initialized Steam client the page opens in the system browser; otherwise
            // it opens in the Steam overlay.
            if (!SteamManager.Initialized) {
                Application.OpenURL(url);
                return;
            }

            SteamFriends.ActivateGameOverlayToWebPage(url);
        }
        public void OpenFeedbackForm() {
            OpenedFeedbackForm = true;
            string url = "https://feedback.example/form";
            Application.OpenURL(url);
        }
    }
}

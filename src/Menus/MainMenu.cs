/*
 * Runs the title screen: at start it shows the main panel, hides the demo extras and QR code,
 * shows the info corner, frees the cursor and writes the app version into a label. Starting play
 * shows a tutorial prompt on the first launch, tracked by a PlayerPrefs flag; otherwise it loads
 * build index 2, and the tutorial is build index 1. A global input hook gives keyboard and gamepad
 * users a first selected button while the panel is open and no modal is up. Other buttons quit,
 * shutting Steam down first when it was initialized, or open store, feedback and community pages.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

namespace Menus {
    public class MainMenu : MonoBehaviour {
        [SerializeField] private GameObject mainMenuPanel, tutorialModalWindow, wishlistModalWindow, qrCode, infoCorner;
        [SerializeField] private OptionsMenu optionsMenu;
        [SerializeField] private GameObject firstItem;
        [SerializeField] private Utils.AsyncLoader asyncLoader;
        [SerializeField] private GameObject demoSections;
        [SerializeField] private TMPro.TMP_Text versionTMP, demoTMP;
        private void Start() {
            ActivateMainMenu();

            demoSections.SetActive(false);
            demoTMP.gameObject.SetActive(false);
            qrCode.SetActive(false);
            infoCorner.SetActive(true);

            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            // Handles every performed action in the game. A key or button press with nothing
            // selected selects firstItem, while mouse input never changes the selection.
            InputSystem.onActionChange += (obj, change) => {
                if (change != InputActionChange.ActionPerformed) {
                    return;
                }
                if (mainMenuPanel == null || !mainMenuPanel.activeSelf) {
                    return;
                }
                // With the tutorial or wishlist window open, a press does not move the selection
                // back onto the panel behind it.
                if (tutorialModalWindow.activeSelf || wishlistModalWindow.activeSelf) {
                    return;
                }
                if (EventSystem.current.currentSelectedGameObject != null) {
                    return;
                }
                InputAction action = (InputAction)obj;
                InputDevice device = action.activeControl.device;
                if (device is Gamepad || device is Keyboard) {
                    EventSystem.current.SetSelectedGameObject(firstItem);
                }
            };
            // Application.version is the build's version string, shown here with a leading v.
            versionTMP.text = "v" + Application.version;
        }

        public void TryStartGame() {
            // GetInt returns 0 for a missing key, so the tutorial window opens on the first
            // launch. StartTutorial stores 1, and after that this goes straight to the game.
            int notFirstTime = PlayerPrefs.GetInt("notFirstTime");
            if (notFirstTime == 0) {
                tutorialModalWindow.SetActive(true);
            } else {
                StartGame();
            }
        }

        public void StartGame() {
            asyncLoader.LoadScene(2);
        }

        public void TryExitGame() {
            ExitGame();
        }

        public void ExitGame() {
            if (SteamManager.Initialized) {
                // The Steam API is shut down only when it was initialized, and always before the
                // application quits.
                SteamAPI.Shutdown();
            }
            Application.Quit();
        }
        public void StartTutorial() {
            asyncLoader.LoadScene(1);
            PlayerPrefs.SetInt("notFirstTime", 1);
        }
        
        public void ActivateMainMenu() {
            mainMenuPanel.SetActive(true);
        }

        public void DeactivateMainMenu() {
            mainMenuPanel.SetActive(false);
            // Clearing the selection lets the input hook pick firstItem again the next time the
            // panel is shown and a key is pressed.
            EventSystem.current.SetSelectedGameObject(null);
        }
        public static bool OpenedFeedbackForm = false;
        public void OpenSteamPage(bool fromExit=false) {
            // fromExit only changes the medium tag in the link's query, which separates visits
            // from the exit window and from the main menu.
            string url = "https://store.steampowered.com/app/STEAM_APP_ID/TROLEU/?utm_source=ingame&utm_medium=" + (fromExit? "exitwindow":"mainmenu") + "&utm_campaign=demo";
            // The page opens in the Steam overlay when Steam is initialized and in the system
            // browser otherwise.
            if (!SteamManager.Initialized) {
                Application.OpenURL(url);
                return;
            }

            SteamFriends.ActivateGameOverlayToWebPage(url);
        }
        public void OpenFeedbackForm() {
            // Static and set before the page opens, so it can be read from anywhere for the rest
            // of the session.
            OpenedFeedbackForm = true;
            string url = "https://feedback.example/form";
            Application.OpenURL(url);
        }
        public void JoinDiscord() {
            string url = "https://chat.example/invite/community";
            Application.OpenURL(url);
        }
        public void OpenSteamProfile() {
            string url = "https://store.example/publisher/studio";
            // Uses the same overlay-or-browser choice as OpenSteamPage.
            if (!SteamManager.Initialized) {
                Application.OpenURL(url);
                return;
            }

            SteamFriends.ActivateGameOverlayToWebPage(url);
        }
        public void OpenTwitter() {
            string url = "https://social.example/studio";
            Application.OpenURL(url);
        }
    }
}

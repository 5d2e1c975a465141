/*
 * Controls pausing for a scene. A bound input action calls Pause. Depending on what is open, Pause
 * closes leaderboards or confirmation windows, or steps aside while a gameplay controller is busy,
 * before switching between PauseGame and ResumeGame. Pausing freezes Time.timeScale, mutes and
 * changes the audio mix, frees the cursor and saves the game. Resuming reverses each of these
 * using state captured at pause time. The static IsPaused flag and the last audio snapshot are
 * shared state. ChangeAudioSnapshot keeps that snapshot current so resuming returns to the right
 * mix. Scene exits either run at once or open a confirmation window, depending on the hub flag and
 * the exitWarnings preference.
 */
using System.Linq;
using DataPersistance;
using Decorating;
using Fight;
using Handing.Dialogue;
using Handing.Shop;
using Hub;
using UnityEngine;
using UnityEngine.Audio;
using GameEnd;
using Steamworks;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Utils;

namespace Menus
{
    public class PauseMenu : MonoBehaviour
    {
        [Header("Data persistance")]
        [SerializeField] private DataPersistanceManagerSocket dataPersistanceManagerSocket;
        
        [Header("Pause Panel")]
        [SerializeField] private GameObject pausePanel;
        [SerializeField] private GameObject firstItem;
        [SerializeField] private OptionsMenu optionsMenu;
        [SerializeField] private AsyncLoader asyncLoader;
        /// <summary>
        /// Static, so every scene sees the same flag; OnDestroy clears it so it does not outlive
        /// this menu.
        /// </summary>
        public static bool IsPaused;
        
        [Header("Audio Mixer")]
        [SerializeField] private AudioMixer audioMixer;
        [SerializeField] private AudioMixerSnapshot pausedSnapshot;
        [SerializeField] private AudioMixerSnapshot unpausedSnapshot;
        [SerializeField] private AudioMixerSnapshot underwaterSnapshot;
        /// <summary>
        /// Holds the snapshot that ResumeGame returns to. It is static, so an audio change made
        /// during play, such as going underwater, is restored instead of the plain unpaused mix.
        /// </summary>
        private static AudioMixerSnapshot _lastSnapshot;
        
        [Header("Cursor state")]
        private CursorLockMode _previousLockMode;
        private bool _previousCursorVisibility;
        
        [Header("Input")]
        [SerializeField] private InputActionReference pauseAction;
        /// <summary>
        /// False after PauseGame(false), which freezes the game without showing the panel, so the
        /// next pause press shows the panel instead of resuming.
        /// </summary>
        private bool _uiWasShown;
        
        [Header("Other variables")]
        [SerializeField] private bool isHub;
        [SerializeField] private GameObject[] leaderboards;
        
        [Header("Modal windows")]
        [SerializeField] private GameObject mainMenuModalWindow;
        [SerializeField] private GameObject hubModalWindow;
        [SerializeField] private GameObject restartModalWindow;
        
        [Header("Tutorial windows")]
        [SerializeField] private System.Collections.Generic.List<GameObject> tutorialWindows;
        
        private bool _pauseProcessing;
        /// <summary>
        /// In the code here, only Pause writes this, clearing it when a gameplay controller is
        /// busy.
        /// </summary>
        public bool PauseProcessing
        {
            get { return _pauseProcessing; }
            set { _pauseProcessing = value; }
        }
        
        [Header("Controllers")]
        [SerializeField] private DecoratingController decoratingController;
        [SerializeField] private FightController fightController;
        [SerializeField] private DialogueController dialogueController;
        [SerializeField] private HubObjectController hubObjectController;
        [SerializeField] private ShopController shopController;

        [SerializeField]
        private GameObject demoSection;
        
        /// <summary>
        /// Static, so it keeps its value after this menu is destroyed and across scene loads.
        /// </summary>
        public static bool OpenedFeedbackForm;

        private void Awake()
        {
            // Subscribed once in Awake; Pause checks for a destroyed or disabled component because
            // the action can still fire later.
            pauseAction.action.performed += Pause;
        }
        
        private  void Start()
        {
            // Handle Switch device input change while game paused
            InputSystem.onActionChange += (obj, change) =>
            {
                // Listens to every action in the input system. When any action fires while the
                // bare pause panel is open and nothing is selected, a gamepad or keyboard press
                // selects firstItem so navigation has a starting point; mouse input leaves the
                // selection empty.
                if (change == InputActionChange.ActionPerformed)
                {
                    if (mainMenuModalWindow != null && mainMenuModalWindow.activeSelf) return;
                    if (hubModalWindow != null && hubModalWindow.activeSelf) return;
                    if (restartModalWindow != null && restartModalWindow.activeSelf) return;
        
                    if (pausePanel == null || !pausePanel.activeSelf) return;
        
                    if (EventSystem.current.currentSelectedGameObject != null) return;
        
                    var device = ((InputAction)obj).activeControl.device;
        
                    if (device is Gamepad or Keyboard)
                    {
                        EventSystem.current.SetSelectedGameObject(firstItem);
                    }
                }
            };
            
            // Resets the shared snapshot for the new scene, since the static value may still hold
            // one set in an earlier scene.
            _lastSnapshot = unpausedSnapshot;

            demoSection.SetActive(false);
        }

        // Pause logic
        public void Pause(InputAction.CallbackContext context)
        {
            // Only the performed phase toggles; started and canceled callbacks are ignored.
            if (!context.performed) return;
            
            // this == null uses Unity's destroyed-object check, covering a callback that arrives
            // after the menu is gone.
            if (this == null || enabled == false) return;
            
            if (GameEndManager.IsGameEnd) return;
            
            if (isHub)
            {
                // Pause logic before pause
                if (leaderboards.Any(l => l.activeSelf))
                {
                    // An open leaderboard swallows the press: all leaderboards are closed and the
                    // pause state stays as it is.
                    foreach (var g in leaderboards)
                        g.SetActive(false);

                    return; // dont switch pause state
                }
            }
            
            // While any gameplay controller is active the press is ignored, so pausing never
            // interrupts decorating, fighting, dialogue, hub objects or the shop.
            if (decoratingController.enabled || fightController.enabled || dialogueController.enabled || hubObjectController.enabled || shopController.enabled)
            {
                _pauseProcessing = false;
                return;
            }

            // if pause menu has modal windows
            if (mainMenuModalWindow.activeSelf || hubModalWindow.activeSelf || restartModalWindow.activeSelf)
            {
                // With a confirmation window open, the press only closes the windows and acts as a
                // back step.
                mainMenuModalWindow.SetActive(false);
                hubModalWindow.SetActive(false);
                restartModalWindow.SetActive(false);
                
                return;
            }
            
            // if tutorial windows is open
            if (tutorialWindows.Any(w => w.activeSelf))
            {
                // Tutorial windows block both pausing and resuming.
                return;
            }
            
            // Resuming needs both flags. After a pause without UI, _uiWasShown is false, so this
            // press goes to PauseGame and shows the panel.
            if (IsPaused && _uiWasShown)
            { 
                // With the options panel open the press does nothing, leaving that panel in place.
                if (optionsMenu.OptionsPanelActiveSelf) return;
                
                ResumeGame();
            }
            else
                PauseGame();
        }

        // Pause game logic
        public void PauseGame(bool showUI = true)
        {
            IsPaused = true;
            // Zero time scale stops physics and scaled-time updates; ResumeGame sets it back to 1.
            Time.timeScale = 0f;

            if (showUI)
            {
                ActivatePauseMenu();
                
                // audio mixer
                audioMixer.SetFloat("sfxVolume", -80f);
                // Effects were silenced on the line above at -80 dB; this blends to the paused mix
                // over 0.3 seconds, and ResumeGame restores both the volume and the mix.
                pausedSnapshot.TransitionTo(.3f);
                
                // cursor
                _previousLockMode = Cursor.lockState;
                _previousCursorVisibility = Cursor.visible;
                
                // The previous cursor state was saved first so ResumeGame can put it back; the
                // menu itself needs a free, visible cursor.
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                
                _uiWasShown = true;
                
                // Each shown pause also saves the game through the persistence manager.
                dataPersistanceManagerSocket.Instance.SaveGame();
            }
            else
                _uiWasShown = false;
        }

        private void Update()
        {
        }

        // Resume game logic
        public void ResumeGame()
        {
            IsPaused = false;
            Time.timeScale = 1f;
            
            // DeactivatePauseMenu clears the EventSystem selection, which lets the Start listener
            // pick firstItem again on the next pause.
            DeactivatePauseMenu();
            
            // audio mixer
            optionsMenu.SetSFXVolume(PlayerPrefs.GetFloat("sfxVolume"));

            // Restores the snapshot last set through ChangeAudioSnapshot, for example underwater
            // rather than unpaused.
            ChangeAudioSnapshot(_lastSnapshot);
            
            // if modal window is open
            mainMenuModalWindow.SetActive(false);
            // All confirmation windows are closed so none is still open the next time the panel
            // appears.
            hubModalWindow.SetActive(false);
            restartModalWindow.SetActive(false);
            
            if (_uiWasShown)
            {
                // Skipped when the pause had no UI, because the saved cursor values were not
                // captured then.
                Cursor.lockState = _previousLockMode;
                Cursor.visible = _previousCursorVisibility;
            }
        }
        
        // Activate pause menu panel
        public void ActivatePauseMenu()
        {
            pausePanel.SetActive(true);
        }
        
        // Deactivate pause menu panel
        public void DeactivatePauseMenu()
        {
            pausePanel.SetActive(false);
            EventSystem.current.SetSelectedGameObject(null);
        }
        
        // Try to restart
        public void TryRestart()
        {
            // In the hub, or when the exitWarnings preference is 0 (also its value when unset),
            // the action runs at once; otherwise the confirmation window opens.
            if (isHub || PlayerPrefs.GetInt("exitWarnings") == 0)
            {
                Restart();
                return;
            }
            
            restartModalWindow.SetActive(true);
        }
        
        // Restart the game
        public void Restart()
        {
            // Reloads the active scene by build index. ResumeGame then resets the global time
            // scale and the static IsPaused flag, so the reloaded scene does not start frozen.
            asyncLoader.LoadScene(SceneManager.GetActiveScene().buildIndex);
            
            ResumeGame();
        }
        
        // Try to go to hub
        public void TryHub()
        {
            // Same rule as TryRestart, opening the hub confirmation window instead.
            if (isHub || PlayerPrefs.GetInt("exitWarnings") == 0)
            {
                Hub();
                return;
            }
            
            hubModalWindow.SetActive(true);
        }
        
        // Go back to hub
        public void Hub()
        {
            // Loads build index 2 and resumes, as Restart does.
            asyncLoader.LoadScene(2);
            
            ResumeGame();
        }
        
        // Try to go to main menu
        public void TryMainMenu()
        {
            // Same rule as TryRestart, opening the main menu confirmation window instead.
            if (isHub || PlayerPrefs.GetInt("exitWarnings") == 0)
            {
                MainMenu();
                return;
            }
            
            mainMenuModalWindow.SetActive(true);
        }
        
        // Go back to main menu
        public void MainMenu()
        {
            asyncLoader.LoadScene(0);
            
            ResumeGame();
            
            // Runs after ResumeGame, which may have restored a locked or hidden gameplay cursor,
            // so the cursor stays free for the menu.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        
        public void OpenSteamPage()
        {
            string url = "https://store.steampowered.com/app/STEAM_APP_ID/TROLEU/?utm_source=ingame&utm_medium=pausemenu&utm_campaign=demo";

            // Without an initialized Steam client the link opens in the system browser; otherwise
            // it opens in the Steam overlay.
            if (!SteamManager.Initialized)
            {
                Application.OpenURL(url);
                return;
            }
            SteamFriends.ActivateGameOverlayToWebPage(url);
        }
        
        public void OpenFeedbackForm()
        {
            // The flag is public and static, so it stays readable after this menu is gone.
            OpenedFeedbackForm = true;
            Application.OpenURL("https://forms.example/feedback-form");
        }

        public void JoinDiscord()
        {
            Application.OpenURL("https://discord.example/invite/community");
        }

        private void OnDestroy()
        {
            // Clears the static flag; Time.timeScale is not touched here.
            IsPaused = false;
        }

        private void OnApplicationQuit()
        {
            // Saves on quit as well, so progress since the last pause is kept.
            dataPersistanceManagerSocket.Instance.SaveGame();
        }

        public static void ChangeAudioSnapshot(AudioMixerSnapshot newSnapshot)
        {
            // The snapshot is recorded before the transition so ResumeGame can return to it after
            // the pause mix.
            _lastSnapshot = newSnapshot;
            newSnapshot.TransitionTo(0.3f);
        }
    }
}

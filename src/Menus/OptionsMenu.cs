/*
 * Loads every player setting from PlayerPrefs when the menu starts, falling back to inspector
 * defaults. Each value is applied through its public setter, and then the matching slider, toggle
 * or dropdown is moved to it. The same setters serve as the UI callbacks, and every setter writes
 * its value back to PlayerPrefs, so the first run stores the defaults. Settings reach the audio
 * mixer, the screen, quality settings, the localization manager and, when present, the camera and
 * hand controllers. A global input hook remembers the last device used, so opening the menu can
 * show the matching controls tab.
 */
using System.Collections.Generic;
using Handing;
using Localization;
using Player;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;

namespace Menus {
    public class OptionsMenu : MonoBehaviour {
        /// <summary>
        /// Lets other menus ask whether the options panel is open without reaching the panel object
        /// itself.
        /// </summary>
        public bool OptionsPanelActiveSelf {
            get {
                return optionsPanel.activeSelf;
            }
        }
        [SerializeField] private GameObject optionsPanel;
        [SerializeField] private AudioMixer audioMixer;

        // locale
        [SerializeField] private LocalizationManagerSocket localizationManagerSocket;
        
        // music
        [SerializeField] private TMP_Text masterVolumeValue;
        [SerializeField] private float defaultMasterVolume;
        [SerializeField] private Slider masterVolumeSlider;
        
        [SerializeField] private TMP_Text musicVolumeValue;
        [SerializeField] private float defaultMusicVolume;
        [SerializeField] private Slider musicVolumeSlider;

        // sound effects
        [SerializeField] private TMP_Text sfxVolumeValue;
        [SerializeField] private float defaultSFXVolume;
        [SerializeField] private Slider sfxVolumeSlider;
        
        [SerializeField] private TMP_Text lookSensitivityValue;
        [SerializeField] private float defaultLookSensitivity;
        [SerializeField] private Slider lookSensitivitySlider;
        [SerializeField] private CameraController cameraController;
        
        [SerializeField] private TMP_Text interactSensitivityValue;
        [SerializeField] private float defaultInteractSensitivity;
        [SerializeField] private Slider interactSensitivitySlider;
        [SerializeField] private HandController handController;
        
        [SerializeField] private TMP_Dropdown resolutionDropdown;
        [SerializeField] private Toggle exitWarningsToggle;
        [SerializeField] private Toggle screenshakeToggle;
        /// <summary>
        /// Holds one entry per distinct width and height, in the same order as the dropdown
        /// options, so a dropdown index is also an index into this list.
        /// </summary>
        private List<Resolution> resolutions = new List<Resolution>();
        [SerializeField] private int defaultLocale;
        [SerializeField] private TMP_Dropdown localeDropdown;
        [SerializeField] private Toggle invertXAxisToggle;
        [SerializeField] private Toggle invertYAxisToggle;
        [SerializeField] private TMP_Text fovValue;
        [SerializeField] private float defaultFov;
        [SerializeField] private Slider fovSlider;
        [SerializeField] private Toggle vSyncToggle;
        [SerializeField] private int defaultTargetFramerate;
        [SerializeField] private TMP_Dropdown targetFramerateDropdown;
        [SerializeField] private int defaultDisplayMode;
        [SerializeField] private Toggle displayModeToggle;
        [SerializeField] private TabGroup controlsTabGroup;

        /// <summary>
        /// The last device that performed any action; it stays null until the first input arrives.
        /// </summary>
        private InputDevice _device;
        private void Start() {
            InitOptions();
            
            // Records the device of every performed action in the game, whether or not the menu is
            // open, so the tab choice reflects the latest input.
            InputSystem.onActionChange += (obj, change) => {
                if (change != InputActionChange.ActionPerformed) {
                    return;
                }

                InputAction action = (InputAction)obj;
                _device = action.activeControl.device;
            };
        }

        public void ActivateOptionsMenu() {
            optionsPanel.SetActive(true);
            // Keyboard or mouse opens tab 0, an XInput controller tab 1, and a DualShock or
            // DualSense pad tab 2. With no input yet or any other device, the tab group keeps
            // whatever tab it had.
            if (_device is Keyboard || _device is Mouse) {
                controlsTabGroup.SelectTab(0);
            } else if (_device is XInputController) {
                controlsTabGroup.SelectTab(1);
            } else if (_device is DualShockGamepad || _device is DualSenseGamepadHID) {
                controlsTabGroup.SelectTab(2);
            }
        }

        public void DeactivateOptionsMenu() {
            optionsPanel.SetActive(false);
            // Clears the selection so a hidden options widget does not stay selected for keyboard
            // or gamepad navigation.
            EventSystem.current.SetSelectedGameObject(null);
        }
        
        private void InitOptions() {
            // Each Init method reads its key, applies the value through the setter and then syncs
            // the widget. Because the setters save again, every key exists in PlayerPrefs after
            // this call.
            InitMasterVolume();
            InitMusicVolume();
            InitSFXVolume();
            InitResolutions();
            InitLookSensitivity();
            InitInteractSensitivity();
            InitLocale();
            InitInvertXAxis();
            InitInvertYAxis();
            InitFOV();
            InitExitWarnings();
            InitScreenshake();
            InitVSync();
            InitTargetFramerate();
            InitDisplayMode();
        }

        private void InitMasterVolume() {
            float masterVolume;
            // A stored value wins over the inspector default; the same read, apply and sync
            // pattern repeats for every setting below.
            if (PlayerPrefs.HasKey("masterVolume")) {
                masterVolume = PlayerPrefs.GetFloat("masterVolume");
            } else {
                masterVolume = defaultMasterVolume;
            }

            SetMasterVolume(masterVolume);
            masterVolumeSlider.value = masterVolume;
        }
        
        private void InitMusicVolume() {
            float musicVolume;
            if (PlayerPrefs.HasKey("musicVolume")) {
                musicVolume = PlayerPrefs.GetFloat("musicVolume");
            } else {
                musicVolume = defaultMusicVolume;
            }

            SetMusicVolume(musicVolume);
            musicVolumeSlider.value = musicVolume;
        }
        
        private void InitSFXVolume() {
            float sfxVolume;
            if (PlayerPrefs.HasKey("sfxVolume")) {
                sfxVolume = PlayerPrefs.GetFloat("sfxVolume");
            } else {
                sfxVolume = defaultSFXVolume;
            }

            SetSFXVolume(sfxVolume);
            sfxVolumeSlider.value = sfxVolume;
        }
        
        private void InitResolutions() {
            // Cleared first, so calling this again does not append a second copy of the list.
            resolutions.Clear();
            Resolution[] initResolutions = Screen.resolutions;
            
            resolutionDropdown.ClearOptions();

            List<string> options = new List<string>();

            int currentResolutionIndex = 0;
            int index = 0;
            for (int i = 0; i < initResolutions.Length; i++) {
                string option = initResolutions[i].width + "x" + initResolutions[i].height;
                // Screen.resolutions can list the same size more than once, for example 1920x1080
                // at 60 Hz and at 144 Hz. Only the first is kept, since the label carries no
                // refresh rate.
                if (!options.Contains(option)) {
                    resolutions.Add(initResolutions[i]);
                    options.Add(option);
                    // index counts kept entries only, so it matches the dropdown position. If no
                    // listed size equals the current window, entry 0 stays selected.
                    if (initResolutions[i].width == Screen.width && initResolutions[i].height == Screen.height) {
                        currentResolutionIndex = index;
                    }
                    index++;
                }
            }
            
            resolutionDropdown.AddOptions(options);
            resolutionDropdown.value = currentResolutionIndex;
            resolutionDropdown.RefreshShownValue();
            
            // A saved index is used only while the display still lists that many sizes; otherwise
            // the current size stays selected.
            if (PlayerPrefs.HasKey("resolution") && PlayerPrefs.GetInt("resolution") < resolutions.Count) {
                int resolutionIndex = PlayerPrefs.GetInt("resolution");
                // Example: with 5 distinct sizes, a stored 3 is applied and selected, while a
                // stored 7 is ignored.
                SetResolution(resolutionIndex);
                resolutionDropdown.value = resolutionIndex;
            }
        }

        private void InitLookSensitivity() {
            float sensitivity;
            if (PlayerPrefs.HasKey("lookSensitivity")) {
                sensitivity = PlayerPrefs.GetFloat("lookSensitivity");
            } else {
                sensitivity = defaultLookSensitivity;
            }
            SetLookSensitivity(sensitivity);
            lookSensitivitySlider.value = sensitivity;
        }
        
        private void InitInteractSensitivity() {
            float sensitivity;
            if (PlayerPrefs.HasKey("interactSensitivity")) {
                sensitivity = PlayerPrefs.GetFloat("interactSensitivity");
            } else {
                sensitivity = defaultInteractSensitivity;
            }
            SetInteractSensitivity(sensitivity);
            interactSensitivitySlider.value = sensitivity;
        }
        
        private void InitExitWarnings() {
            // Exit warnings and screenshake default to on when never saved. Booleans are stored as
            // 1 or 0, and any other stored number reads as false.
            bool exitWarnings = true;
            if (PlayerPrefs.HasKey("exitWarnings")) {
                exitWarnings = PlayerPrefs.GetInt("exitWarnings") == 1;
            }
            SetExitWarnings(exitWarnings);
            exitWarningsToggle.isOn = exitWarnings;
        }
        
        private void InitScreenshake() {
            bool screenshake = true;
            if (PlayerPrefs.HasKey("screenshake")) {
                screenshake = PlayerPrefs.GetInt("screenshake") == 1;
            }
            SetScreenshake(screenshake);
            screenshakeToggle.isOn = screenshake;
        }
        
        private void InitLocale() {
            int localeId;
            if (PlayerPrefs.HasKey("locale")) {
                localeId = PlayerPrefs.GetInt("locale");
            } else {
                localeId = defaultLocale;
            }
            SetLocale(localeId);
            // The stored number is used directly as the dropdown position, so locale ids and
            // dropdown order must match.
            localeDropdown.value = localeId;
        }
        
        private void InitInvertXAxis() {
            // Axis inversion defaults to off and is only stored here; nothing in this class
            // applies it.
            bool invertXAxis = false;
            if (PlayerPrefs.HasKey("invertXAxis")) {
                invertXAxis = PlayerPrefs.GetInt("invertXAxis") == 1;
            }
            SetInvertXAxis(invertXAxis);
            invertXAxisToggle.isOn = invertXAxis;
        }
        
        private void InitInvertYAxis() {
            bool invertYAxis = false;
            if (PlayerPrefs.HasKey("invertYAxis")) {
                invertYAxis = PlayerPrefs.GetInt("invertYAxis") == 1;
            }
            SetInvertYAxis(invertYAxis);
            invertYAxisToggle.isOn = invertYAxis;
        }
        
        private void InitFOV() {
            float fov;
            if (PlayerPrefs.HasKey("fov")) {
                fov = PlayerPrefs.GetFloat("fov");
            } else {
                fov = defaultFov;
            }
            SetFOV(fov);
            fovSlider.value = fov;
        }
        
        private void InitTargetFramerate() {
            int targetFramerate;
            if (PlayerPrefs.HasKey("targetframerate")) {
                // The stored value is a dropdown index, not a frame rate; SetTargetFramerate turns
                // it into a rate.
                targetFramerate = PlayerPrefs.GetInt("targetframerate");
            } else {
                targetFramerate = defaultTargetFramerate;
            }
            SetTargetFramerate(targetFramerate);
            targetFramerateDropdown.value = targetFramerate;
        }
        
        private void InitDisplayMode() {
            int displayMode;
            if (PlayerPrefs.HasKey("displaymode")) {
                displayMode = PlayerPrefs.GetInt("displaymode");
            } else {
                displayMode = defaultDisplayMode;
            }
            // Display mode is stored as 1 for fullscreen and 0 for windowed; any other value
            // counts as windowed.
            SetDisplayMode(displayMode == 1);
            displayModeToggle.isOn = displayMode == 1;
        }
        
        private void InitVSync() {
            // VSync defaults to off when nothing is saved.
            bool vSync = false;
            if (PlayerPrefs.HasKey("vsync")) {
                vSync = PlayerPrefs.GetInt("vsync") == 1;
            }
            SetVSync(vSync);
            vSyncToggle.isOn = vSync;
        }

        public void SetMasterVolume(float masterVolume) {
            const float minVolume = -80f;
            const float maxVolume = 0f;
            const float minSliderValue = 0.0001f;
            const float maxSliderValue = 1f;
            // Converts the linear slider value to decibels as 20 times log10, clamped to -80..0
            // dB. A value of 1 gives 0 dB, 0.5 about -6 dB and 0.0001 gives -80 dB, while 0 gives
            // negative infinity, which the clamp turns into -80.
            float volumeDb = Mathf.Clamp(Mathf.Log10(masterVolume) * 20f, minVolume, maxVolume);
            audioMixer.SetFloat("masterVolume", volumeDb);
            // The label rescales the slider range 0.0001..1 to 0..100: 0.5 gives (0.4999 / 0.9999)
            // x 100, about 49.995, shown as 50.
            float normalizedSliderValue = (masterVolume - minSliderValue) / (maxSliderValue - minSliderValue);
            float sliderPercentage = normalizedSliderValue * 100f;
            masterVolumeValue.text = sliderPercentage.ToString("0");
            PlayerPrefs.SetFloat("masterVolume", masterVolume);
        }
        
        public void SetMusicVolume(float musicVolume) {
            const float minVolume = -80f;
            const float maxVolume = 0f;
            const float minSliderValue = 0.0001f;
            const float maxSliderValue = 1f;
            // Same conversion as the master volume, written to the mixer's music parameter.
            float volumeDb = Mathf.Clamp(Mathf.Log10(musicVolume) * 20f, minVolume, maxVolume);
            audioMixer.SetFloat("musicVolume", volumeDb);
            float normalizedSliderValue = (musicVolume - minSliderValue) / (maxSliderValue - minSliderValue);
            float sliderPercentage = normalizedSliderValue * 100f;
            musicVolumeValue.text = sliderPercentage.ToString("0");
            PlayerPrefs.SetFloat("musicVolume", musicVolume);
        }
        
        public void SetSFXVolume(float sfxVolume) {
            const float minVolume = -80f;
            const float maxVolume = 0f;
            const float minSliderValue = 0.0001f;
            const float maxSliderValue = 1f;
            float volumeDb = Mathf.Clamp(Mathf.Log10(sfxVolume) * 20f, minVolume, maxVolume);
            // While the game is paused, only the label and the saved value change and the mixer's
            // sfx parameter is left untouched. The new level reaches the mixer only when this
            // setter runs again unpaused.
            if (!PauseMenu.IsPaused) {
                audioMixer.SetFloat("sfxVolume", volumeDb);
            }
            float normalizedSliderValue = (sfxVolume - minSliderValue) / (maxSliderValue - minSliderValue);
            float sliderPercentage = normalizedSliderValue * 100f;
            sfxVolumeValue.text = sliderPercentage.ToString("0");
            PlayerPrefs.SetFloat("sfxVolume", sfxVolume);
        }
        
        public void SetLookSensitivity(float lookSensitivity) {
            lookSensitivityValue.text = lookSensitivity.ToString("0.0");
            // The camera controller is optional, so without one the value is still shown and
            // saved.
            if (cameraController != null) {
                cameraController.SetSensitivity(lookSensitivity);
            }
            PlayerPrefs.SetFloat("lookSensitivity", lookSensitivity);
        }
        
        public void SetInteractSensitivity(float interactSensitivity) {
            interactSensitivityValue.text = interactSensitivity.ToString("0.0");
            // The hand controller is optional in the same way as the camera controller.
            if (handController != null) {
                handController.SetSensitivity(interactSensitivity);
            }
            PlayerPrefs.SetFloat("interactSensitivity", interactSensitivity);
        }
        
        public void SetExitWarnings(bool exitWarnings) {
            PlayerPrefs.SetInt("exitWarnings", exitWarnings ? 1 : 0);
        }
        
        public void SetScreenshake(bool screenshake) {
            PlayerPrefs.SetInt("screenshake", screenshake ? 1 : 0);
        }
        
        public void SetResolution(int resolutionIndex) {
            Resolution resolution = resolutions[resolutionIndex];
            // Changes only the size and keeps the current fullscreen flag; the index must be valid
            // in the list built by InitResolutions.
            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
            PlayerPrefs.SetInt("resolution", resolutionIndex);
        }
        
        public void SetLocale(int localeIndex) {
            // The manager's SetLocale is a coroutine run on this component, so it stops if this
            // object is disabled or destroyed before it finishes.
            StartCoroutine(localizationManagerSocket.Instance.SetLocale(localeIndex));
            PlayerPrefs.SetInt("locale", localeIndex);
        }
        
        public void SetInvertXAxis(bool invertXAxis) {
            PlayerPrefs.SetInt("invertXAxis", invertXAxis ? 1 : 0);
        }
        
        public void SetInvertYAxis(bool invertYAxis) {
            PlayerPrefs.SetInt("invertYAxis", invertYAxis ? 1 : 0);
        }
        
        public void SetFOV(float fov) {
            fovValue.text = fov.ToString("0.0");
            if (cameraController != null) {
                cameraController.SetFOV(fov);
            }
            PlayerPrefs.SetFloat("fov", fov);
        }
        
        public void SetTargetFramerate(int targetFramerateId) {
            // The option label decides the rate: a "-" label sets -1, Unity's platform default,
            // and any other label is parsed as a number. For example, an option labelled 60 gives
            // 60 fps.
            Application.targetFrameRate = targetFramerateDropdown.options[targetFramerateId].text == "-" ? -1 : int.Parse(targetFramerateDropdown.options[targetFramerateId].text);
            PlayerPrefs.SetInt("targetframerate", targetFramerateId);
        }
        
        public void SetDisplayMode(bool fullscreen) {
            // Only the fullscreen flag changes; the current resolution is kept.
            Screen.fullScreen = fullscreen;
            PlayerPrefs.SetInt("displaymode", fullscreen ? 1 : 0);
        }
        
        public void SetVSync(bool vSync) {
            // When on, one sync interval passes per frame, and when off none does. While
            // vSyncCount is above zero, Unity ignores targetFrameRate on most platforms.
            QualitySettings.vSyncCount = vSync ? 1 : 0;
            PlayerPrefs.SetInt("vsync", vSync ? 1 : 0);
        }
    }
}

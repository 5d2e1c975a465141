/*
 * Runs a scripted tutorial. At start it finds the bus, stops, hand and dialogue controllers in the
 * scene and switches the game into a restricted setup. It then runs each serialized
 * TutorialActionsSequence coroutine in order, and afterwards restores regular play and resets
 * money, tickets, passengers and shop items. Its public methods let other code set step text, make
 * objects glow, pulse hint images and show or hide panels. Step text is a localized format string
 * whose {0}, {1}… slots are filled with key-binding labels built by SetTutorialTextInputs, which
 * must run first. Update rebuilds those labels when bindings change and hides the panels while the
 * state controller is outside RegularState.
 */
using Bus;
using Bus.Doors;
using Bus.Stops;
using Fight;
using Handing;
using Handing.Dialogue;
using Handing.Shop;
using Handing.Shop.SellableItems;
using Localization;
using Money;
using Passengers;
using Shopkeepers;
using StateControl;
using TMPro;
using Tutorial.ActionsSequences;
using UnityEngine;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XInput;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Localization.Components;
using Utils;
using Tickets;
using Bag;
using Controllers;

namespace Tutorial
{
    public class TutorialManager : MonoBehaviour, ITutorialManager
    {
        #region Serialized Fields

        [SerializeField]
        private TutorialManagerSocket tutorialManagerSocket;

        [SerializeField]
        private LocalizationManagerSocket localizationManagerSocket;

        [SerializeField]
        private MoneyManagerSocket moneyManagerSocket;
        [SerializeField]
        private PassengersManagerSocket passengersManagerSocket;
        [SerializeField]
        private ShopkeeperManagerSocket shopkeeperManagerSocket;
        [SerializeField]
        private ControllerManagerSocket controllerManagerSocket;

        [SerializeField]
        private TMPSpriteAssets spriteAssets;

        [SerializeField]
        private SellableItemsFactory[] sellableItemsFactories;

        [SerializeField]
        private PlayerInput playerInput;

        [SerializeField]
        private StateController stateController;

        [SerializeField]
        private GameObject tutorialBottomPanel;
        [SerializeField]
        private GameObject tutorialRightPanel;
        /// <summary>
        /// Cached in Start and read every frame by Update to test whether the hand cursor is over
        /// the right panel.
        /// </summary>
        private RectTransform _tutorialRightPanelRectTransform;
        [SerializeField]
        private Image tutorialRightPanelImage;
        [SerializeField]
        private Animator tutorialPanelAnimator;
        [SerializeField]
        private LocalizeStringEvent tutorialBottomLocalizeEvent;
        [SerializeField]
        private LocalizeStringEvent tutorialRightLocalizeEvent;
        /// <summary>
        /// Remembers whether the bottom panel, rather than the right one, is the current text
        /// panel. Update hides the panels outside RegularState and uses this flag to decide what to
        /// reactivate, and PutKeyBindingsIntoTutorialText uses it to pick which text to write.
        /// </summary>
        private bool _tutorialBottomActive = true;

        [SerializeField]
        private GameObject progressPanel;
        /// <summary>
        /// Like _tutorialBottomActive, keeps the intended visibility of the progress panel so
        /// Update can restore it after a non-regular state ends.
        /// </summary>
        private bool _progressPanelActive;
        [SerializeField]
        private TMP_Text progressTMP;

        /// <summary>
        /// The localized step text with its {0}, {1}… placeholders still unfilled; it is the format
        /// template used by PutKeyBindingsIntoTutorialText.
        /// </summary>
        private string _tutorialTextWithoutKeyBindings;
        /// <summary>
        /// Key of the current step text, set by SetTutorialText and reread every frame by
        /// UpdateTextWithoutKeyBindings.
        /// </summary>
        private string _currentTextKey;
        [SerializeField]
        private TMP_Text tutorialBottomTMP;
        [SerializeField]
        private TMP_Text tutorialRightTMP;

        [SerializeField]
        private AudioSource tutorialNewStepSound;

        [SerializeField]
        private TutorialActionsSequence[] tutorialParts;

        private Coroutine _tutorialCoroutine;

        /// <summary>
        /// Upper-cased copy of the display strings, rebuilt on every fill and passed as the
        /// string.Format arguments.
        /// </summary>
        private string[] _keyStringsToPutIntoTutorialText;
        /// <summary>
        /// One label per entry of _activeActions, in the same order, so entry i fills placeholder
        /// {i}. It stays null until SetTutorialTextInputs first runs.
        /// </summary>
        private List<string> _displayStringsToPutIntoTutorialText;
        /// <summary>
        /// Starts empty, so HaveBindingsChanged returns false and touches no labels until inputs
        /// are set.
        /// </summary>
        private List<InputActionReference> _activeActions = new();

        [SerializeField]
        private Material glowMaterial;
        /// <summary>
        /// The first material of each glowing object, keyed by object. The presence of an entry
        /// marks the object as currently glowing.
        /// </summary>
        private Dictionary<GameObject, Material> originalMaterials = new();
        /// <summary>
        /// The full material array of each glowing object, so objects with several materials get
        /// all of them back.
        /// </summary>
        private Dictionary<GameObject, Material[]> _originalMaterialArrays = new();

        [SerializeField]
        private Image lowerScreenHint;
        /// <summary>
        /// Each of these hint flags keeps its looping fade coroutine alive. The matching Stop
        /// method clears it, and the loop exits at its next check.
        /// </summary>
        private bool _lowerScreenHintAnimationPlaying;

        [SerializeField]
        private Image routebarHint;
        private bool _routebarHintAnimationPlaying;

        [SerializeField]
        private Image discontentBarHint;
        private bool _discontentBarHintAnimationPlaying;

        [SerializeField]
        private Image changeHint;
        private bool _changeHintAnimationPlaying;

        [SerializeField]
        private Image dateHint;
        [SerializeField]
        private Image faceHint;
        /// <summary>
        /// Shared by the date and face hints, which pulse together.
        /// </summary>
        private bool _travelPassHintAnimationPlaying;

        [SerializeField]
        private Image travelPassExpireDateHint;
        [SerializeField]
        private Image travelPassAvatarHint;
        /// <summary>
        /// Shared by the expire-date and avatar hints. Which of them pulse depends on which were
        /// activated.
        /// </summary>
        private bool _travelPassFalsifiedAnimationPlaying;

        [SerializeField]
        private Image shopkeeperThresholdHint;
        private bool _shopkeeperThresholdHintAnimationPlaying;

        [SerializeField]
        private Image controllerThresholdHint;
        private bool _controllerThresholdHintAnimationPlaying;

        [SerializeField]
        private GameObject controllerTutorialPanel;
        [SerializeField]
        private GameObject controllerTutorialFirstWindow;
        [SerializeField]
        private GameObject controllerTutorialSecondWindow;

        [SerializeField]
        private GameObject changeTutorialPanel;
        [SerializeField]
        private GameObject changeTutorialFirstWindow;
        [SerializeField]
        private GameObject changeTutorialSecondWindow;
        [SerializeField]
        private TMP_Text changeTutorialSecondWindowTMP;

        #endregion Serialized Fields

        #region Private Fields

        private BusUnit _busUnit;
        private List<BusStop> _busStops;
        private HandController _handController;
        private DialogueController _dialogueController;

        #endregion Private Fields

        #region Public Properties

        public BusUnit BusUnit { get { return _busUnit; } }
        
        public List<BusStop> BusStops { get { return _busStops; } }    
        
        public HandController HandController { get { return _handController; } }
        
        public DialogueController DialogueController { get { return _dialogueController; } }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Registers this instance in the socket in Awake, so objects reading
        /// tutorialManagerSocket.Instance in their own Start find it. Update also reaches
        /// HandController through this socket.
        /// </summary>
        private void Awake()
        {
            tutorialManagerSocket.Instance = this;
        }

        private void Start()
        {
            // The scene lookups must come before PlayTutorial is started, because StartTutorial
            // uses _busUnit and _dialogueController. The bool argument also finds the hand and
            // dialogue controllers when their objects are inactive.
            _busUnit = FindObjectOfType<BusUnit>();
            _busStops = new List<BusStop>(FindObjectsOfType<BusStop>());
            _handController = FindObjectOfType<HandController>(true);
            _dialogueController = FindObjectOfType<DialogueController>(true);

            tutorialBottomPanel.SetActive(true);
            // StartCoroutine runs PlayTutorial at once up to its first yield, so StartTutorial and
            // the start of the first part run inside this Start call.
            StartCoroutine(PlayTutorial());
            // A locale change refreshes the filled text one deferred step later. The handler is
            // removed again in OnDestroy.
            localizationManagerSocket.Instance.OnLocaleChanged += StartCoroutinePutKeyBindingsIntoTutorialTextWithDelay;
            _tutorialRightPanelRectTransform = tutorialRightPanel.GetComponent<RectTransform>();
            
            // Sets the "notFirstTime" player preference as soon as the tutorial scene starts,
            // before any part has run.
            PlayerPrefs.SetInt("notFirstTime", 1);
        }
        
        /// <summary>
        /// Every frame this reloads the template, refills labels if bindings changed, syncs panel
        /// visibility with the game state, and dims the right panel under the hand.
        /// </summary>
        private void Update()
        {
            // The template is reread from localization each frame, so it follows the current
            // locale even after SetTutorialText captured an earlier TMP text.
            UpdateTextWithoutKeyBindings();
            if (HaveBindingsChanged())
            {
                // Rebuilds the labels for the same actions, then writes them into the visible
                // text.
                SetTutorialTextInputs(_activeActions.ToArray()); 
                PutKeyBindingsIntoTutorialText(); 
            }

            // Outside RegularState both panels are hidden, but the _tutorialBottomActive and
            // _progressPanelActive flags are left as they are so they can be restored later.
            if (stateController.CurrentState != States.RegularState)
            {
                if (tutorialBottomPanel.activeSelf) { tutorialBottomPanel.SetActive(false); }
                
                if (progressPanel.activeSelf) { progressPanel.SetActive(false); }
            }
            else
            {
                // Reactivates only what was meant to be visible. Text is refilled on reactivation
                // because the panel text may have been replaced while it was hidden.
                if (!tutorialBottomPanel.activeSelf && _tutorialBottomActive)
                {
                    tutorialBottomPanel.SetActive(true);
                    PutKeyBindingsIntoTutorialText();
                }
                if (!progressPanel.activeSelf && _progressPanelActive) { progressPanel.SetActive(true); }
            }

            // When the hand position lies inside the right panel, the panel image drops to alpha
            // 0.25, leaving the colour channels unchanged. The early return skips the reset to
            // full opacity below.
            if (StaticUtils.IsPositionInsideRectTransform(tutorialManagerSocket.Instance.HandController.Position, _tutorialRightPanelRectTransform))
            {
                tutorialRightPanelImage.color = new Color(tutorialRightPanelImage.color.r, tutorialRightPanelImage.color.g,
                    tutorialRightPanelImage.color.b, 0.25f);

                return;
            }
            tutorialRightPanelImage.color = new Color(tutorialRightPanelImage.color.r, tutorialRightPanelImage.color.g,
                tutorialRightPanelImage.color.b, 1f);
        }

        /// <summary>
        /// Walks _activeActions and the stored labels by the same index and reports true at the
        /// first label that differs from a freshly built composite display string. With no active
        /// actions it returns false.
        /// </summary>
        private bool HaveBindingsChanged()
        {
            var index = 0;
            foreach (var action in _activeActions)
            {
                if (_displayStringsToPutIntoTutorialText[index] != StaticUtils.MakeCompositeDisplayString(action, playerInput))
                {
                    return true;
                }
                index++;
            }

            return false;
        }

        /// <summary>
        /// Runs every tutorial part one after another. Each part's coroutine is stored in
        /// _tutorialCoroutine, and yielding it waits until that part finishes before starting the
        /// next.
        /// </summary>
        private IEnumerator PlayTutorial()
        {
            StartTutorial();

            foreach (var part in tutorialParts)
            {
                yield return _tutorialCoroutine = StartCoroutine(part.PerformActions());
            }

            // Reached only after the last part completes. An empty tutorialParts array ends the
            // tutorial immediately after it starts.
            EndTutorial();
        }

        /// <summary>
        /// Puts the scene into tutorial conditions: the bus at its initial stop, door buttons
        /// hidden, the discontent bar hidden and locked, bills at their maximum, and the dialogue,
        /// fight and shop controls UI turned off.
        /// </summary>
        private void StartTutorial()
        {
            _busUnit.InitialStop();
            FindObjectsOfType<DoorButton>().ToList().ForEach(db => db.gameObject.SetActive(false));
            var discontentBar = FindObjectOfType<DiscontentBar>(true);
            discontentBar.gameObject.SetActive(false);
            // BlockEnabling is set after the bar is deactivated. EndTutorial undoes this in the
            // reverse order, clearing the flag before reactivating the bar.
            discontentBar.BlockEnabling = true;
            moneyManagerSocket.Instance.SetMaxBillsAmounts();
            _dialogueController.TurnOffControlsUI();
            FindObjectOfType<FightController>(true).TurnOffControlsUI();
            FindObjectOfType<ShopController>(true).TurnOffControlsUI();
        }

        /// <summary>
        /// Undoes StartTutorial and the tutorial's side effects: it hides tutorial panels, switches
        /// passengers and shopkeepers to regular state, restarts the bus and restores health,
        /// money, tickets and sellable items to their initial values.
        /// </summary>
        private void EndTutorial()
        {
            // By the time PlayTutorial calls this, the stored coroutine has already finished.
            // Stopping it and clearing the field still keeps a non-null handle from outliving the
            // tutorial.
            if (_tutorialCoroutine != null)
            {
                StopCoroutine(_tutorialCoroutine);
                _tutorialCoroutine = null;
            }

            tutorialBottomPanel.SetActive(false);
            tutorialRightPanel.SetActive(false);
            _tutorialBottomActive = false;

            passengersManagerSocket.Instance.ActivateRegularState(true);
            shopkeeperManagerSocket.Instance.ActivateRegularState();

            //BusUnit parameters
            FindObjectOfType<BusUnit>().UnblockAllDoors();
            FindObjectOfType<BusUnit>().StartMoving();

            var discontentBar = FindObjectOfType<DiscontentBar>(true);
            discontentBar.BlockEnabling = false;
            discontentBar.gameObject.SetActive(true);

            FindObjectOfType<FightController>(true).UnsetInfiniteHealth();

            //Money parameters
            moneyManagerSocket.Instance.SetInitialBillsAmounts();

            //Inventory parameters
            FindObjectOfType<TicketRoll>(true).SetInitialTicketsAmounts();
            // Removes every tutorial passenger, shopkeeper and controller before the doors close
            // and the speed is reset, so regular play starts from an empty bus.
            FindObjectOfType<KuliokUnit>(true).ClearBills();

            passengersManagerSocket.Instance.RemoveAllPassengers(true);
            shopkeeperManagerSocket.Instance.RemoveShopkeeper();
            controllerManagerSocket.Instance.RemoveController();

            FindObjectOfType<BusUnit>().CloseDoors(false, false);
            FindObjectOfType<BusUnit>().ResetSpeed(true);

            // Each factory drops its level back and marks its item as unsold, so purchases made
            // during the tutorial do not carry over.
            foreach (var factory in sellableItemsFactories)
            {
                factory.ResetLevel();
                factory.UnsellItem();
            }
        }

        /// <summary>
        /// Builds one label per action, in order, for the text placeholders. Each label is a TMP
        /// sprite tag when the binding path has a sprite for the first paired device, otherwise the
        /// binding's display text in brackets with Cyrillic letters mapped through MapToLatin.
        /// </summary>
        public void SetTutorialTextInputs(InputActionReference[] actions)
        {
            // Replaces both the action list and the labels, so the two lists always have matching
            // length and order.
            _activeActions = new List<InputActionReference>(actions);
            _displayStringsToPutIntoTutorialText = new List<string>();
            foreach (var action in _activeActions)
            {
                // More than one binding for the current control scheme is treated as a composite,
                // for example several keys that make up one movement action. It gets a single
                // bracketed composite string and skips the sprite lookup.
                if (action.action.GetBindingsForControlScheme(playerInput.currentControlScheme).Count > 1)
                {
                    _displayStringsToPutIntoTutorialText.Add($"[{MapToLatin(action.MakeCompositeDisplayString(playerInput))}]");
                    continue;
                }
                // An action with no resolved controls cannot give a binding index, so it falls
                // back to the action's overall display string.
                var firstControl = action.action.controls.FirstOrDefault();
                if (firstControl == null)
                {
                    _displayStringsToPutIntoTutorialText.Add($"[{MapToLatin(action.action.GetBindingDisplayString())}]");
                    continue;
                }
                var bindingIndex = action.action.GetBindingIndexForControl(firstControl);


                // GetBindingIndexForControl returns -1 when no binding matches the control; that
                // case uses the same generic fallback.
                if (bindingIndex == -1)
                {
                    _displayStringsToPutIntoTutorialText.Add($"[{MapToLatin(action.action.GetBindingDisplayString())}]");
                    continue;
                }

                var binding = action.action.bindings[bindingIndex];

                var path = binding.path;
                string assetName = null;
                string spriteSheetName = null;

                // Only the first paired device chooses the sprite table: keyboard or mouse,
                // PlayStation gamepads, or XInput controllers. Any other device leaves assetName
                // null and drops to the bracketed text fallback.
                if (playerInput.devices[0] is Keyboard || playerInput.devices[0] is Mouse)
                {
                    var key = spriteAssets.KeyboardBindingPathNames.FirstOrDefault(x => x.Path == path);
                    if (!key.Equals(null))
                    {
                        assetName = key.Name;
                        // nameof puts the member name itself into the tag, so the sprite asset
                        // must be named exactly "KeyboardButtonsSheet", "PS4ButtonsSheet" or
                        // "XboxOneButtonsSheet".
                        spriteSheetName = nameof(spriteAssets.KeyboardButtonsSheet);
                    }
                }
                else if (playerInput.devices[0] is DualShockGamepad or DualSenseGamepadHID)
                {
                    var key = spriteAssets.GamepadPS4BindingPathNames.FirstOrDefault(x => x.Path == path);
                    if (!key.Equals(null))
                    {
                        assetName = key.Name;
                        spriteSheetName = nameof(spriteAssets.PS4ButtonsSheet);
                    }
                }
                else if (playerInput.devices[0] is XInputController)
                {
                    var key = spriteAssets.GamepadXboxOneBindingPathNames.FirstOrDefault(x => x.Path == path);
                    if (!key.Equals(null))
                    {
                        assetName = key.Name;
                        spriteSheetName = nameof(spriteAssets.XboxOneButtonsSheet);
                    }
                }
                // Both parts must be set for a sprite tag. For example, a found entry named "E" on
                // keyboard gives <sprite="KeyboardButtonsSheet" name="E">.
                if (!string.IsNullOrEmpty(assetName) && !string.IsNullOrEmpty(spriteSheetName))
                {
                    _displayStringsToPutIntoTutorialText.Add($"<sprite=\"{spriteSheetName}\" name=\"{assetName}\">");
                    continue;
                }
                var displayString = MapToLatin(action.action.GetBindingDisplayString(bindingIndex));
                _displayStringsToPutIntoTutorialText.Add($"[{displayString}]");
            }
        }

        /// <summary>
        /// Starts a new step: plays the NewStep animation and sound, shows exactly one of the two
        /// panels, and points that panel's localized string at the text key before filling in the
        /// bindings.
        /// </summary>
        public void SetTutorialText(string textKey, bool atBottom)
        {
            _currentTextKey = textKey;
            tutorialPanelAnimator.SetTrigger("NewStep");
            tutorialNewStepSound.Play();
            if (atBottom)
            {
                tutorialRightPanel.SetActive(false);
                tutorialBottomPanel.SetActive(true);
                _tutorialBottomActive = true;
                // _tutorialBottomActive is set before the text is read, because the template
                // source below and PutKeyBindingsIntoTutorialText both branch on it.
                tutorialBottomLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetTutorialString(textKey);
            }
            else
            {
                tutorialBottomPanel.SetActive(false);
                tutorialRightPanel.SetActive(true);
                _tutorialBottomActive = false;
                tutorialRightLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetTutorialString(textKey);
            }
            // Takes the TMP text as the immediate template. Update's next call to
            // UpdateTextWithoutKeyBindings replaces it with the freshly localized string.
            _tutorialTextWithoutKeyBindings = _tutorialBottomActive ? tutorialBottomTMP.text : tutorialRightTMP.text;

            PutKeyBindingsIntoTutorialText();
        }

        /// <summary>
        /// Reloads the template for _currentTextKey through the localization manager in the current
        /// locale. Update calls it every frame.
        /// </summary>
        public void UpdateTextWithoutKeyBindings()
        {
            _tutorialTextWithoutKeyBindings = localizationManagerSocket.Instance.GetTutorialString(_currentTextKey).GetLocalizedString();
        }

        /// <summary>
        /// Upper-cases every label and formats it into the template, so label i replaces {i}. For
        /// example, "Press {0}" with label "[e]" becomes "Press [E]". The upper-casing also covers
        /// sprite tags. Requires SetTutorialTextInputs to have run, and the template must not use a
        /// placeholder index beyond the label count.
        /// </summary>
        private void PutKeyBindingsIntoTutorialText()
        {
            _keyStringsToPutIntoTutorialText = new string[_displayStringsToPutIntoTutorialText.Count];
            for (var i = 0; i < _displayStringsToPutIntoTutorialText.Count; i++)
            {
                _keyStringsToPutIntoTutorialText[i] = _displayStringsToPutIntoTutorialText[i].ToUpper();
            }

            if (_tutorialBottomActive)
            {
                // Only the panel currently marked active is written; the hidden panel keeps its
                // old text.
                tutorialBottomTMP.text = string.Format(_tutorialTextWithoutKeyBindings, _keyStringsToPutIntoTutorialText);
            }
            else
            {
                tutorialRightTMP.text = string.Format(_tutorialTextWithoutKeyBindings, _keyStringsToPutIntoTutorialText);
            }
        }

        /// <summary>
        /// Builds labels the same way as SetTutorialTextInputs but for the change tutorial's second
        /// window, without storing them. The window's current text is the format template and is
        /// overwritten with the result, so a second call formats text whose placeholders are
        /// already filled.
        /// </summary>
        public void PutKeyBindingsIntoChangeTutorialSecondWindow(InputActionReference[] actions)
        {
            var stringsToPutIntoTutorialText = new List<string>();
            foreach (var action in actions)
            {
                // Unlike SetTutorialTextInputs, the composite and generic fallbacks here are not
                // passed through MapToLatin.
                if (action.action.GetBindingsForControlScheme(playerInput.currentControlScheme).Count > 1)
                {
                    stringsToPutIntoTutorialText.Add($"[{action.MakeCompositeDisplayString(playerInput)}]");
                    continue;
                }

                // Indexes controls[0] directly, so every action passed here must resolve to at
                // least one control.
                var bindingIndex = action.action.GetBindingIndexForControl(action.action.controls[0]);


                if (bindingIndex == -1)
                {
                    stringsToPutIntoTutorialText.Add($"[{action.action.GetBindingDisplayString()}]");
                    continue;
                }

                var binding = action.action.bindings[bindingIndex];

                var path = binding.path;
                string assetName = null;
                string spriteSheetName = null;

                if (playerInput.devices[0] is Keyboard || playerInput.devices[0] is Mouse)
                {
                    var key = spriteAssets.KeyboardBindingPathNames.FirstOrDefault(x => x.Path == path);
                    if (!key.Equals(null))
                    {
                        assetName = key.Name;
                        spriteSheetName = nameof(spriteAssets.KeyboardButtonsSheet);
                    }
                }
                else if (playerInput.devices[0] is DualShockGamepad or DualSenseGamepadHID)
                {
                    var key = spriteAssets.GamepadPS4BindingPathNames.FirstOrDefault(x => x.Path == path);
                    if (!key.Equals(null))
                    {
                        assetName = key.Name;
                        spriteSheetName = nameof(spriteAssets.PS4ButtonsSheet);
                    }
                }
                else if (playerInput.devices[0] is XInputController)
                {
                    var key = spriteAssets.GamepadXboxOneBindingPathNames.FirstOrDefault(x => x.Path == path);
                    if (!key.Equals(null))
                    {
                        assetName = key.Name;
                        spriteSheetName = nameof(spriteAssets.XboxOneButtonsSheet);
                    }
                }
                if (!string.IsNullOrEmpty(assetName) && !string.IsNullOrEmpty(spriteSheetName))
                {
                    stringsToPutIntoTutorialText.Add($"<sprite=\"{spriteSheetName}\" name=\"{assetName}\">");
                    continue;
                }
                var displayString = MapToLatin(action.action.GetBindingDisplayString(bindingIndex));
                stringsToPutIntoTutorialText.Add($"[{displayString}]");
            }
            // Labels are upper-cased, sprite tags included, just as in
            // PutKeyBindingsIntoTutorialText.
            for (var i = 0; i < stringsToPutIntoTutorialText.Count; i++)
            {
                stringsToPutIntoTutorialText[i] = stringsToPutIntoTutorialText[i].ToUpper();
            }

            changeTutorialSecondWindowTMP.text = string.Format(changeTutorialSecondWindowTMP.text,
                stringsToPutIntoTutorialText.ToArray());
        }

        /// <summary>
        /// Replaces each Cyrillic capital listed in the table with the Latin letter or punctuation
        /// given for it; every other character passes through unchanged. For example "Й" becomes
        /// "Q", and "[Й]" becomes "[Q]". Lower-case Cyrillic is not in the table and stays as it
        /// is.
        /// </summary>
        private string MapToLatin(string input)
        {
            // The table is rebuilt on every call and holds only upper-case keys.
            Dictionary<char, char> cyrillicToLatin = new()
            {
                {'Й', 'Q'},
                {'Ц', 'W'},
                {'У', 'E'},
                {'К', 'R'},
                {'Е', 'T'},
                {'Н', 'Y'},
                {'Г', 'U'},
                {'Ш', 'I'},
                {'Щ', 'O'},
                {'З', 'P'},
                {'Х', '['},
                {'Ъ', ']'},
                {'Ф', 'A'},
                {'Ы', 'S'},
                {'В', 'D'},
                {'А', 'F'},
                {'П', 'G'},
                {'Р', 'H'},
                {'О', 'J'},
                {'Л', 'K'},
                {'Д', 'L'},
                {'Ж', ';'},
                {'Э', '\''},
                {'Я', 'Z'},
                {'Ч', 'X'},
                {'С', 'C'},
                {'М', 'V'},
                {'И', 'B'},
                {'Т', 'N'},
                {'Ь', 'M'},
                {'Б', ','},
                {'Ю', '.'}
            };
            return new string(input.Select(c => cyrillicToLatin.TryGetValue(c, out var latin) ? latin : c).ToArray());
        }

        /// <summary>
        /// WaitForSeconds(0) still suspends until a later frame, so the text refill runs after the
        /// locale-change callback has returned instead of inside it.
        /// </summary>
        private IEnumerator PutKeyBindingsIntoTutorialTextWithDelay()
        {
            yield return new WaitForSeconds(0f);
            PutKeyBindingsIntoTutorialText();
        }

        private void StartCoroutinePutKeyBindingsIntoTutorialTextWithDelay()
        {
            StartCoroutine(PutKeyBindingsIntoTutorialTextWithDelay());
        }

        /// <summary>
        /// Clears _tutorialBottomActive too, so Update's RegularState branch does not bring the
        /// bottom panel back.
        /// </summary>
        public void HideTutorialPanels()
        {
            tutorialBottomPanel.SetActive(false);
            tutorialRightPanel.SetActive(false);
            _tutorialBottomActive = false;
        }

        /// <summary>
        /// The flag is cleared with the panel so Update does not reactivate it.
        /// </summary>
        public void HideProgressPanel()
        {
            progressPanel.SetActive(false);
            _progressPanelActive = false;
        }

        /// <summary>
        /// The flag lets Update show the panel again after a non-regular state hides it.
        /// </summary>
        public void ShowProgressPanel()
        {
            progressPanel.SetActive(true);
            _progressPanelActive = true;

        }
        /// <summary>
        /// Writes plain "value/maxValue" text, for example 3 and 5 give "3/5". Neither value is
        /// checked.
        /// </summary>
        public void UpdateProgress(int value, int maxValue)
        {
            progressTMP.text = $"{value}/{maxValue}";
        }

        /// <summary>
        /// Gives the object a single glow material that carries the original base map. The original
        /// materials are remembered only on the first call, so calling this twice still restores the
        /// true original.
        /// </summary>
        public void SetGlowMaterial(GameObject obj)
        {
            // Unity's Renderer.materials returns instantiated copies, so the saved originals are
            // this renderer's own instances. The glow array keeps the original length, but only
            // slot 0 is filled and the other slots stay null.
            var renderer = obj.GetComponent<Renderer>();
            var currentMaterials = renderer.materials;
            var glowMaterials = new Material[currentMaterials.Length];

            // Originals are recorded only when the object is not yet glowing. A repeated call
            // keeps the first recording, while its base map is read from the glow material now in
            // slot 0.
            if (!originalMaterials.ContainsKey(obj))
            {
                originalMaterials.Add(obj, renderer.materials[0]);
                _originalMaterialArrays[obj] = currentMaterials;
            }

            glowMaterials[0] = new Material(glowMaterial);
            // Carries over the first material's main texture as the glow material's "_BaseMap", so
            // the object keeps its look while glowing.
            glowMaterials[0].SetTexture("_BaseMap", renderer.materials[0].mainTexture);
            renderer.materials = glowMaterials;
        }
        /// <summary>
        /// Puts back the remembered original materials. Objects that were never made to glow are
        /// left unchanged.
        /// </summary>
        public void ResetGlowMaterial(GameObject obj)
        {
            // Does nothing for an object with no recorded original. Otherwise it removes both
            // records, so a later SetGlowMaterial records afresh.
            var renderer = obj.GetComponent<Renderer>();
            var originalMaterialsArray = new Material[1];

            if (originalMaterials.ContainsKey(obj))
            {
                originalMaterialsArray[0] = originalMaterials[obj];
                originalMaterials.Remove(obj);
                // Restores the single saved first material, then drops any null slots left from
                // the glow array. If the full original array was saved, it finally replaces
                // everything with that array.
                renderer.materials = originalMaterialsArray;
                renderer.materials = renderer.materials.Where(m => m != null).ToArray();
                if (_originalMaterialArrays.TryGetValue(obj, out var allMaterials))
                {
                    _originalMaterialArrays.Remove(obj);
                    renderer.materials = allMaterials;
                }
            }
        }

        /// <summary>
        /// Shows the hint fully transparent before starting the loop, so the first fade begins at
        /// alpha 0.
        /// </summary>
        public void PlayLowerScreenHint()
        {
            _lowerScreenHintAnimationPlaying = true;
            lowerScreenHint.gameObject.SetActive(true);
            lowerScreenHint.color = new Color(lowerScreenHint.color.r, lowerScreenHint.color.g,
            lowerScreenHint.color.b, 0f);
            StartCoroutine(PlayLowerScreenHintAnimation());
        }

        /// <summary>
        /// Each pass runs StaticUtils.ChangeImageOpacity toward 1 and then toward 0, with 0.5 as
        /// the other argument. The flag is checked only between passes, so a stop takes effect
        /// after the current pass finishes.
        /// </summary>
        private IEnumerator PlayLowerScreenHintAnimation()
        {
            while (_lowerScreenHintAnimationPlaying)
            {
                yield return StaticUtils.ChangeImageOpacity(lowerScreenHint, 1f, 0.5f);
                yield return StaticUtils.ChangeImageOpacity(lowerScreenHint, 0f, 0.5f);
            }
        }

        /// <summary>
        /// Clears the flag and hides the image at alpha 0. Starting the hint again then begins from
        /// a clean state, while the old loop ends at its next check.
        /// </summary>
        public void StopLowerScreenHint()
        {
            _lowerScreenHintAnimationPlaying = false;
            lowerScreenHint.gameObject.SetActive(false);
            lowerScreenHint.color = new Color(lowerScreenHint.color.r, lowerScreenHint.color.g,
            lowerScreenHint.color.b, 0f);
        }
        /// <summary>
        /// Same pattern as the lower screen hint, applied to the route bar image.
        /// </summary>
        public void PlayRoutebarHint()
        {
            _routebarHintAnimationPlaying = true;
            routebarHint.gameObject.SetActive(true);
            routebarHint.color = new Color(routebarHint.color.r, routebarHint.color.g,
            routebarHint.color.b, 0f);
            StartCoroutine(PlayRoutebarHintAnimation());
        }

        private IEnumerator PlayRoutebarHintAnimation()
        {
            while (_routebarHintAnimationPlaying)
            {
                yield return StaticUtils.ChangeImageOpacity(routebarHint, 1f, 0.5f);
                yield return StaticUtils.ChangeImageOpacity(routebarHint, 0f, 0.5f);
            }
        }

        public void StopRoutebarHint()
        {
            _routebarHintAnimationPlaying = false;
            routebarHint.gameObject.SetActive(false);
            routebarHint.color = new Color(routebarHint.color.r, routebarHint.color.g,
            routebarHint.color.b, 0f);
        }
        /// <summary>
        /// Same pattern, applied to the discontent bar image.
        /// </summary>
        public void PlayDiscontentBarHint()
        {
            _discontentBarHintAnimationPlaying = true;
            discontentBarHint.gameObject.SetActive(true);
            discontentBarHint.color = new Color(discontentBarHint.color.r, discontentBarHint.color.g,
            discontentBarHint.color.b, 0f);
            StartCoroutine(PlayDiscontentBarHintAnimation());
        }

        private IEnumerator PlayDiscontentBarHintAnimation()
        {
            while (_discontentBarHintAnimationPlaying)
            {
                yield return StaticUtils.ChangeImageOpacity(discontentBarHint, 1f, 0.5f);
                yield return StaticUtils.ChangeImageOpacity(discontentBarHint, 0f, 0.5f);
            }
        }

        public void StopDiscontentBarHint()
        {
            _discontentBarHintAnimationPlaying = false;
            discontentBarHint.gameObject.SetActive(false);
            discontentBarHint.color = new Color(discontentBarHint.color.r, discontentBarHint.color.g,
            discontentBarHint.color.b, 0f);
        }
        /// <summary>
        /// Same pattern, applied to the change image.
        /// </summary>
        public void PlayChangeHint()
        {
            _changeHintAnimationPlaying = true;
            changeHint.gameObject.SetActive(true);
            changeHint.color = new Color(changeHint.color.r, changeHint.color.g,
            changeHint.color.b, 0f);
            StartCoroutine(PlayChangeHintAnimation());
        }

        private IEnumerator PlayChangeHintAnimation()
        {
            while (_changeHintAnimationPlaying)
            {
                yield return StaticUtils.ChangeImageOpacity(changeHint, 1f, 0.5f);
                yield return StaticUtils.ChangeImageOpacity(changeHint, 0f, 0.5f);
            }
        }

        public void StopChangeHint()
        {
            _changeHintAnimationPlaying = false;
            changeHint.gameObject.SetActive(false);
            changeHint.color = new Color(changeHint.color.r, changeHint.color.g,
            changeHint.color.b, 0f);
        }

        /// <summary>
        /// Starts the date and face hints together, both at alpha 0, under one shared flag.
        /// </summary>
        public void PlayTravelPassHint()
        {
            _travelPassHintAnimationPlaying = true;
            dateHint.gameObject.SetActive(true);
            faceHint.gameObject.SetActive(true);
            dateHint.color = new Color(dateHint.color.r, dateHint.color.g,
            dateHint.color.b, 0f);
            faceHint.color = new Color(faceHint.color.r, faceHint.color.g,
            faceHint.color.b, 0f);
            StartCoroutine(PlayTravelPassHintAnimation());
        }

        /// <summary>
        /// The date fade is started as a separate coroutine while the face fade is awaited, so both
        /// images change opacity side by side.
        /// </summary>
        private IEnumerator PlayTravelPassHintAnimation()
        {
            while (_travelPassHintAnimationPlaying)
            {
                StartCoroutine(StaticUtils.ChangeImageOpacity(dateHint, 1f, 0.5f));
                yield return StaticUtils.ChangeImageOpacity(faceHint, 1f, 0.5f);
                StartCoroutine(StaticUtils.ChangeImageOpacity(dateHint, 0f, 0.5f));
                yield return StaticUtils.ChangeImageOpacity(faceHint, 0f, 0.5f);

                // After each full pass the face hint is hidden while the dialogue controller
                // reports the bag view on, and shown again otherwise.
                if (_dialogueController.IsBagViewOn)
                {
                    faceHint.gameObject.SetActive(false);
                }
                else
                {
                    faceHint.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Stops and hides both images together, since they share one flag.
        /// </summary>
        public void StopTravelPassHint()
        {
            _travelPassHintAnimationPlaying = false;
            dateHint.gameObject.SetActive(false);
            faceHint.gameObject.SetActive(false);
            dateHint.color = new Color(dateHint.color.r, dateHint.color.g,
            dateHint.color.b, 0f);
            faceHint.color = new Color(faceHint.color.r, faceHint.color.g,
            faceHint.color.b, 0f);
        }

        /// <summary>
        /// Either argument may be false. Only hints passed as true are activated here, and the loop
        /// picks its branch from which hint objects are active.
        /// </summary>
        public void PlayTravelPassFalsifiedHint(bool expireDateHint, bool avatarHint)
        {
            _travelPassFalsifiedAnimationPlaying = true;
            if (expireDateHint)
            {
                travelPassExpireDateHint.gameObject.SetActive(true);
                travelPassExpireDateHint.color = new Color(travelPassExpireDateHint.color.r, travelPassExpireDateHint.color.g,
                travelPassExpireDateHint.color.b, 0f);
            }
            if (avatarHint)
            {
                travelPassAvatarHint.gameObject.SetActive(true);
                travelPassAvatarHint.color = new Color(travelPassAvatarHint.color.r, travelPassAvatarHint.color.g,
                travelPassAvatarHint.color.b, 0f);
            }
            StartCoroutine(PlayTravelPassFalsifiedHintAnimation());
        }

        /// <summary>
        /// With both hints active they fade together, with the expire-date fade started alongside
        /// the awaited avatar fade. With only one active, just that one is faded.
        /// </summary>
        private IEnumerator PlayTravelPassFalsifiedHintAnimation()
        {
            while (_travelPassFalsifiedAnimationPlaying)
            {
                if (travelPassExpireDateHint.gameObject.activeSelf && travelPassAvatarHint.gameObject.activeSelf)
                {
                    StartCoroutine(StaticUtils.ChangeImageOpacity(travelPassExpireDateHint, 1f, 0.5f));
                    yield return StaticUtils.ChangeImageOpacity(travelPassAvatarHint, 1f, 0.5f);
                    StartCoroutine(StaticUtils.ChangeImageOpacity(travelPassExpireDateHint, 0f, 0.5f));
                    yield return StaticUtils.ChangeImageOpacity(travelPassAvatarHint, 0f, 0.5f);
                }
                else if (travelPassExpireDateHint.gameObject.activeSelf)
                {
                    yield return StaticUtils.ChangeImageOpacity(travelPassExpireDateHint, 1f, 0.5f);
                    yield return StaticUtils.ChangeImageOpacity(travelPassExpireDateHint, 0f, 0.5f);
                }
                else if (travelPassAvatarHint.gameObject.activeSelf)
                {
                    yield return StaticUtils.ChangeImageOpacity(travelPassAvatarHint, 1f, 0.5f);
                    yield return StaticUtils.ChangeImageOpacity(travelPassAvatarHint, 0f, 0.5f);
                }
            }
        }

        /// <summary>
        /// Hides both images regardless of which were started.
        /// </summary>
        public void StopTravelPassFalsifiedHint()
        {
            _travelPassFalsifiedAnimationPlaying = false;
            travelPassExpireDateHint.gameObject.SetActive(false);
            travelPassAvatarHint.gameObject.SetActive(false);
            travelPassExpireDateHint.color = new Color(travelPassExpireDateHint.color.r, travelPassExpireDateHint.color.g,
            travelPassExpireDateHint.color.b, 0f);
            travelPassAvatarHint.color = new Color(travelPassAvatarHint.color.r, travelPassAvatarHint.color.g,
            travelPassAvatarHint.color.b, 0f);
        }
        /// <summary>
        /// Same single-image pattern, applied to the shopkeeper threshold hint.
        /// </summary>
        public void PlayShopkeeperThresholdHint()
        {
            _shopkeeperThresholdHintAnimationPlaying = true;
            shopkeeperThresholdHint.gameObject.SetActive(true);
            shopkeeperThresholdHint.color = new Color(shopkeeperThresholdHint.color.r, shopkeeperThresholdHint.color.g,
            shopkeeperThresholdHint.color.b, 0f);
            StartCoroutine(PlayShopkeeperThresholdHintAnimation());
        }

        private IEnumerator PlayShopkeeperThresholdHintAnimation()
        {
            while (_shopkeeperThresholdHintAnimationPlaying)
            {
                yield return StaticUtils.ChangeImageOpacity(shopkeeperThresholdHint, 1f, 0.5f);
                yield return StaticUtils.ChangeImageOpacity(shopkeeperThresholdHint, 0f, 0.5f);
            }
        }

        public void StopShopkeeperThresholdHint()
        {
            _shopkeeperThresholdHintAnimationPlaying = false;
            shopkeeperThresholdHint.gameObject.SetActive(false);
            shopkeeperThresholdHint.color = new Color(shopkeeperThresholdHint.color.r, shopkeeperThresholdHint.color.g,
            shopkeeperThresholdHint.color.b, 0f);
        }
        /// <summary>
        /// Same single-image pattern, applied to the controller threshold hint.
        /// </summary>
        public void PlayControllerThresholdHint()
        {
            _controllerThresholdHintAnimationPlaying = true;
            controllerThresholdHint.gameObject.SetActive(true);
            controllerThresholdHint.color = new Color(controllerThresholdHint.color.r, controllerThresholdHint.color.g,
            controllerThresholdHint.color.b, 0f);
            StartCoroutine(PlayControllerThresholdHintAnimation());
        }

        private IEnumerator PlayControllerThresholdHintAnimation()
        {
            while (_controllerThresholdHintAnimationPlaying)
            {
                yield return StaticUtils.ChangeImageOpacity(controllerThresholdHint, 1f, 0.5f);
                yield return StaticUtils.ChangeImageOpacity(controllerThresholdHint, 0f, 0.5f);
            }
        }

        public void StopControllerThresholdHint()
        {
            _controllerThresholdHintAnimationPlaying = false;
            controllerThresholdHint.gameObject.SetActive(false);
            controllerThresholdHint.color = new Color(controllerThresholdHint.color.r, controllerThresholdHint.color.g,
            controllerThresholdHint.color.b, 0f);
        }

        public void ShowControllerTutorialPanel()
        {
            controllerTutorialPanel.SetActive(true);
        }
        public void HideControllerTutorialPanel()
        {
            controllerTutorialPanel.SetActive(false);
        }

        /// <summary>
        /// The two controller windows are exclusive. Each Show method turns one on and the other
        /// off.
        /// </summary>
        public void ShowControllerTutorialFirstWindow()
        {
            controllerTutorialFirstWindow.SetActive(true);
            controllerTutorialSecondWindow.SetActive(false);
        }

        public void ShowControllerTutorialSecondWindow()
        {
            controllerTutorialFirstWindow.SetActive(false);
            controllerTutorialSecondWindow.SetActive(true);
        }

        public void ShowChangeTutorialPanel()
        {
            changeTutorialPanel.SetActive(true);
        }
        public void HideChangeTutorialPanel()
        {
            changeTutorialPanel.SetActive(false);
        }
        /// <summary>
        /// The two change-tutorial windows are exclusive in the same way.
        /// </summary>
        public void ShowChangeTutorialFirstWindow()
        {
            changeTutorialFirstWindow.SetActive(true);
            changeTutorialSecondWindow.SetActive(false);
        }

        public void ShowChangeTutorialSecondWindow()
        {
            changeTutorialFirstWindow.SetActive(false);
            changeTutorialSecondWindow.SetActive(true);
        }
        /// <summary>
        /// Unsubscribes the locale handler added in Start, so the localization manager does not
        /// call back into a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            localizationManagerSocket.Instance.OnLocaleChanged -= StartCoroutinePutKeyBindingsIntoTutorialTextWithDelay;
        }
        #endregion
    }
}

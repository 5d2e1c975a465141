/*
 * Keeps the player's list of owned consumables, shows the selected one and its two neighbours in a
 * HUD strip, and turns input into item use. Shop code adds and removes items through the public
 * Obtain and Unobtain methods; each edits the list and that item's flag, then rebuilds the icons.
 * Input callbacks are hooked up in Start and removed in OnDestroy. Scrolling moves a wrapping
 * selection index, a press dispatches on the selected item type, and a release stops held-item
 * animations. Update also runs the x-ray glasses cycle: active for xrayTime, then a greyed-out
 * cooldown of xrayCooldown seconds.
 */
using System.Collections.Generic;
using System.Linq;
using Bus.Windows;
using Menus;
using Passengers;
using Shopkeepers;
using StateControl;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Shop.Consumables
{
    public class ConsumablesManager : MonoBehaviour, IConsumablesManager
    {
        [SerializeField] private ConsumablesManagerSocket consumablesManagerSocket;
        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private StateController stateController;
        [SerializeField] private Material grayscaleMaterial;
        [SerializeField] private Player.HandsAnimations handsAnimations;

        [SerializeField] private AudioSource scrollSound;

        [Header("Xray Glasses")]
        [SerializeField] private Sprite xrayGlassesIcon;
        /// <summary>
        /// The x-ray cycle runs ready, then active, then cooldown, then ready again.
        /// _canXrayBeActivated is true only in the ready phase. _xrayActive is true only while
        /// passengers wear the x-ray material. While the glasses are owned, the two flags being
        /// false together means cooldown.
        /// </summary>
        private bool _hasXrayGlasses = false;
        private bool _xrayActive = false;
        private bool _canXrayBeActivated = false;
        [SerializeField] private float xrayTime;
        [SerializeField] private float xrayCooldown;
        /// <summary>
        /// Both the active window and the cooldown are measured from this time. The glasses are
        /// usable again once Time.time passes _xrayStartTime + xrayTime + xrayCooldown.
        /// </summary>
        private float _xrayStartTime;
        [SerializeField] private AudioSource xrayGlassesActivateSound;
        [SerializeField] private AudioSource xrayGlassesDeactivateSound;
        [SerializeField] private AudioSource xrayGlassesCooldownSound;
        [Header("Inspector Hammer")]
        [SerializeField] private Sprite inspectorHammerIcon;
        private bool _hasInspectorHammer = false;
        private bool _inspectorHammerUsed = false;
        [Header("Tickets Grenade")]
        [SerializeField] private Sprite ticketsGrenadeIcon;
        private bool _hasTicketsGrenade = false;
        private bool _ticketsGrenadeUsed = false;
        [Header("Perfume")]
        [SerializeField] private Sprite perfumeIcon;
        private bool _hasPerfume = false;
        [Header("Mop")]
        [SerializeField] private Sprite mopIcon;
        private bool _hasMop = false;
        [Header("Wipe")]
        [SerializeField] private Sprite wipeIcon;
        private bool _hasWipe = false;
        [Header("Quantum Tape")]
        private bool _hasQuantumTape = false;
        [Header("Fan")]
        [SerializeField] private Sprite fanIcon;
        private bool _hasFan = false;
        [Header("Water Pump")]
        [SerializeField] private Sprite waterPumpIcon;
        private bool _hasWaterPump = false;
        /// <summary>
        /// Items are kept in the order they were obtained. Add does not check for an existing
        /// entry, and Remove drops only the first match.
        /// </summary>
        private List<SellableItemType> _ownedConsumables = new();
        /// <summary>
        /// Scroll keeps this value in range by wrapping, and UpdateConsumableIcons clamps it after
        /// removals.
        /// </summary>
        private int _activeConsumableIndex = 0;
        [SerializeField] private InputActionReference activateConsumableAction;
        [SerializeField] private InputActionReference consumablesScrollAction;
        [SerializeField] private TMP_Text activeConsumableCooldownTMP;
        [SerializeField] private GameObject consumablesControl;
        [SerializeField] private Image activeConsumableImage;
        [SerializeField] private Image activeConsumableBackground;
        [SerializeField] private Image previousConsumableImage;
        [SerializeField] private Image previousConsumableBackground;
        [SerializeField] private GameObject previousConsumableArrow;
        [SerializeField] private Image nextConsumableImage;
        [SerializeField] private Image nextConsumableBackground;
        [SerializeField] private GameObject nextConsumableArrow;
        [SerializeField] private TMP_Text scrollConsumablesTMP;
        /// <summary>
        /// Set while a held item (mop, wipe, fan or water pump) is animating. Update reads it to
        /// stop the animation once the button is no longer pressed.
        /// </summary>
        private bool _actionActive = false;
        /// <summary>
        /// Both neighbour indices wrap around the list. With three items and index 0, previous is
        /// 2; with index 2, next is 0. With a single item both resolve to 0.
        /// </summary>
        private int PreviousConsumableIndex => _activeConsumableIndex != 0 ? _activeConsumableIndex - 1 : _ownedConsumables.Count - 1;
        private int NextConsumableIndex => _activeConsumableIndex != _ownedConsumables.Count - 1 ? _activeConsumableIndex + 1 : 0;

        private void Awake()
        {
            // Registering in Awake means objects that read the socket in their own Start already
            // see this manager.
            consumablesManagerSocket.Instance = this;
        }

        private void Start()
        {
            activateConsumableAction.action.performed += ActivateConsumableAction;
            activateConsumableAction.action.canceled += CancelConsumableAction;
            consumablesScrollAction.action.performed += ConsumablesScrollAction;
        }

        private void Update()
        {
            // CancelConsumableAction returns early while paused, so a release that happens then
            // would be lost. Polling the button here stops the held animation on the first
            // unpaused frame.
            if (!activateConsumableAction.action.IsPressed() && _actionActive)
            {
                CancelConsumableAction(default);
            }

            // Everything below concerns the x-ray timer, so it is skipped until the glasses are
            // owned.
            if (!_hasXrayGlasses)
            {
                return;
            }

            if (_xrayActive)
            {
                if (Time.time - _xrayStartTime > xrayTime)
                {
                    TurnOffXrayGlasses();
                }
            }
            else if (!_canXrayBeActivated)
            {
                // The remaining cooldown is xrayCooldown minus the time already spent cooling
                // down, rounded up. For example, with xrayTime 5 and xrayCooldown 10, 7.2 s after
                // activation it is 10 − 2.2 = 7.8, shown as 8. The grey material and counter
                // appear only while the glasses are the selected slot.
                if (_activeConsumableIndex < _ownedConsumables.Count && _ownedConsumables[_activeConsumableIndex] == SellableItemType.XrayGlasses)
                {
                    this.activeConsumableImage.material = grayscaleMaterial;
                    this.activeConsumableCooldownTMP.gameObject.SetActive(true);
                    this.activeConsumableCooldownTMP.text = Mathf.CeilToInt(xrayCooldown - (Time.time - _xrayStartTime - xrayTime)).ToString();
                }
                else
                {
                    this.activeConsumableImage.material = null;
                    this.activeConsumableCooldownTMP.gameObject.SetActive(false);
                }

                // The side slots are greyed as well, so the glasses look unavailable wherever they
                // show in the strip.
                if (_ownedConsumables[PreviousConsumableIndex] == SellableItemType.XrayGlasses)
                {
                    this.previousConsumableImage.material = grayscaleMaterial;
                }
                else
                {
                    this.previousConsumableImage.material = null;
                }

                if (_ownedConsumables[NextConsumableIndex] == SellableItemType.XrayGlasses)
                {
                    this.nextConsumableImage.material = grayscaleMaterial;
                }
                else
                {
                    this.nextConsumableImage.material = null;
                }

                // When the cooldown ends, the glasses become usable again: the sound plays, the
                // grey material is cleared from whichever slots show them, and the counter is
                // hidden.
                if (Time.time - _xrayStartTime - xrayTime > xrayCooldown)
                {
                    xrayGlassesCooldownSound.Play();
                    _canXrayBeActivated = true;
                    if (_activeConsumableIndex < _ownedConsumables.Count && _ownedConsumables[_activeConsumableIndex] == SellableItemType.XrayGlasses)
                    {
                        this.activeConsumableImage.material = null;
                    }
                    if (_ownedConsumables[PreviousConsumableIndex] == SellableItemType.XrayGlasses)
                    {
                        this.previousConsumableImage.material = null;
                    }
                    if (_ownedConsumables[NextConsumableIndex] == SellableItemType.XrayGlasses)
                    {
                        this.nextConsumableImage.material = null;
                    }

                    this.activeConsumableCooldownTMP.gameObject.SetActive(false);
                }
            }
        }

        private void ActivateConsumableAction(InputAction.CallbackContext context)
        {
            // Only the performed phase triggers an item; other phases of the same action are
            // ignored.
            if (!context.performed)
            {
                return;
            }
            // Unity's overloaded equality reports a destroyed component as null, so a callback
            // arriving after destruction does nothing.
            if (this == null)
            {
                return;
            }
            if (!enabled)
            {
                return;
            }
            // Items can be used only in the regular game state and outside the pause menu.
            if (stateController.CurrentState != States.RegularState)
            {
                return;
            }
            if (PauseMenu.IsPaused)
            {
                return;
            }
            if (_ownedConsumables.Count == 0)
            {
                return;
            }

            // Every held animation is stopped first, so switching items never leaves two hand
            // animations running. Each cancel clears _actionActive, and the held item chosen below
            // sets it again.
            CancelMopAction(context);
            CancelWipeAction(context);
            CancelFanAction(context);
            CancelWaterPumpAction(context);

            switch (_ownedConsumables[_activeConsumableIndex])
            {
                case SellableItemType.XrayGlasses:
                    {
                        XrayGlassesAction(context);
                        break;
                    }
                case SellableItemType.InspectorHammer:
                    {
                        InspectorHammerAction(context);
                        break;
                    }
                case SellableItemType.TicketsGrenade:
                    {
                        TicketsGrenadeAction(context);
                        break;
                    }
                case SellableItemType.Perfume:
                    {
                        PerfumeAction(context);
                        break;
                    }
                case SellableItemType.Mop:
                    {
                        MopAction(context);
                        break;
                    }
                case SellableItemType.Wipe:
                    {
                        WipeAction(context);
                        break;
                    }
                case SellableItemType.Fan:
                    {
                        FanAction(context);
                        break;
                    }
                case SellableItemType.WaterPump:
                    {
                        WaterPumpAction(context);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on button release, from Update when the button is found released, and before a
        /// scroll. It skips the state check so a release stops held animations in any state.
        /// </summary>
        private void CancelConsumableAction(InputAction.CallbackContext context)
        {
            if (this == null)
            {
                return;
            }
            if (!enabled)
            {
                return;
            }
            if (PauseMenu.IsPaused)
            {
                return;
            }
            if (_ownedConsumables.Count == 0)
            {
                return;
            }

            CancelMopAction(context);
            CancelWipeAction(context);
            CancelFanAction(context);
            CancelWaterPumpAction(context);
        }

        private void ConsumablesScrollAction(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }
            if (this == null)
            {
                return;
            }
            if (!enabled)
            {
                return;
            }
            if (stateController.CurrentState != States.RegularState)
            {
                return;
            }
            if (PauseMenu.IsPaused)
            {
                return;
            }
            // Scrolling needs at least two items to move between.
            if (_ownedConsumables.Count == 0 || _ownedConsumables.Count == 1)
            {
                return;
            }

            // Stops any held animation so it does not carry over to the newly selected item.
            CancelConsumableAction(context);

            scrollSound.Play();
            // A positive scroll value steps to the previous item; zero or negative steps to the
            // next. With four items, index 0 and a positive value, the index wraps to 3.
            if (context.ReadValue<float>() > 0)
            {
                if (_activeConsumableIndex == 0)
                {
                    _activeConsumableIndex = _ownedConsumables.Count - 1;
                }
                else
                {
                    _activeConsumableIndex--;
                }
            }
            else
            {
                if (_activeConsumableIndex == _ownedConsumables.Count - 1)
                {
                    _activeConsumableIndex = 0;
                }
                else
                {
                    _activeConsumableIndex++;
                }
            }

            UpdateConsumableIcons();
        }

        /// <summary>
        /// Item types without a mapping get a null sprite.
        /// </summary>
        private Sprite GetConsumableIcon(SellableItemType consumable)
        {
            return consumable switch
            {
                SellableItemType.XrayGlasses => xrayGlassesIcon,
                SellableItemType.InspectorHammer => inspectorHammerIcon,
                SellableItemType.TicketsGrenade => ticketsGrenadeIcon,
                SellableItemType.Perfume => perfumeIcon,
                SellableItemType.Mop => mopIcon,
                SellableItemType.Wipe => wipeIcon,
                SellableItemType.Fan => fanIcon,
                SellableItemType.WaterPump => waterPumpIcon,
                _ => null,
            };
        }

        /// <summary>
        /// The index is clamped after removals. With three items at index 2, removing one makes the
        /// index 1. With no items, the first check sets it to −1 and the second resets it to 0.
        /// </summary>
        private void UpdateConsumableIcons()
        {
            if (_ownedConsumables.Count <= _activeConsumableIndex)
            {
                _activeConsumableIndex = _ownedConsumables.Count - 1;
            }
            if (_ownedConsumables.Count <= 1)
            {
                _activeConsumableIndex = 0;
            }
            if (_ownedConsumables.Count > 0)
            {
                consumablesControl.SetActive(true);
                activeConsumableImage.sprite = GetConsumableIcon(_ownedConsumables[_activeConsumableIndex]);
            }
            else
            {
                consumablesControl.SetActive(false);
            }

            // The side slots, arrows and scroll hint are shown only when there is more than one
            // item to scroll through.
            if (_ownedConsumables.Count > 1)
            {
                scrollConsumablesTMP.gameObject.SetActive(true);
                previousConsumableBackground.gameObject.SetActive(true);
                nextConsumableBackground.gameObject.SetActive(true);
                previousConsumableArrow.SetActive(true);
                nextConsumableArrow.SetActive(true);
                previousConsumableImage.sprite = GetConsumableIcon(_ownedConsumables[PreviousConsumableIndex]);
                nextConsumableImage.sprite = GetConsumableIcon(_ownedConsumables[NextConsumableIndex]);
            }
            else
            {
                scrollConsumablesTMP.gameObject.SetActive(false);
                previousConsumableBackground.gameObject.SetActive(false);
                nextConsumableBackground.gameObject.SetActive(false);
                previousConsumableArrow.SetActive(false);
                nextConsumableArrow.SetActive(false);
            }

            if (_ownedConsumables.Count > 2)
            {
                nextConsumableBackground.gameObject.SetActive(true);
                nextConsumableImage.sprite = GetConsumableIcon(_ownedConsumables[NextConsumableIndex]);
            }
        }

        /// <summary>
        /// Newly obtained glasses are ready at once, with no initial cooldown.
        /// </summary>
        public void ObtainXrayGlasses()
        {
            _ownedConsumables.Add(SellableItemType.XrayGlasses);
            _hasXrayGlasses = true;
            _canXrayBeActivated = true;
            UpdateConsumableIcons();
        }

        public void UnobtainXrayGlasses()
        {
            _ownedConsumables.Remove(SellableItemType.XrayGlasses);
            _hasXrayGlasses = false;
            _canXrayBeActivated = false;
            UpdateConsumableIcons();
        }

        /// <summary>
        /// Presses are ignored while the glasses are active or cooling down, because
        /// _canXrayBeActivated is false then.
        /// </summary>
        private void XrayGlassesAction(InputAction.CallbackContext context)
        {
            if (!_hasXrayGlasses)
            {
                return;
            }
            if (!_canXrayBeActivated)
            {
                return;
            }

            TurnOnXrayGlasses();
        }

        /// <summary>
        /// Passengers currently in an interaction keep their material. Setting _canXrayBeActivated
        /// to false here, together with the start time, drives the timer in Update.
        /// </summary>
        private void TurnOnXrayGlasses()
        {
            foreach (Passenger passenger in passengersManagerSocket.Instance.PassengersInBus)
            {
                if (!passenger.InInteraction)
                {
                    passenger.GetComponent<PassengerMaterial>().SetXrayMaterial();
                }
            }
            xrayGlassesActivateSound.Play();
            _xrayActive = true;
            _canXrayBeActivated = false;
            _xrayStartTime = Time.time;
        }

        /// <summary>
        /// The material is restored on every passenger in the bus, including any skipped at
        /// activation. _canXrayBeActivated stays false, so Update then enters the cooldown branch.
        /// </summary>
        private void TurnOffXrayGlasses()
        {
            foreach (Passenger passenger in passengersManagerSocket.Instance.PassengersInBus)
            {
                passenger.GetComponent<PassengerMaterial>().UnsetXrayMaterial(true);
            }
            xrayGlassesDeactivateSound.Play();
            _xrayActive = false;
        }

        public void ObtainInspectorHammer()
        {
            _ownedConsumables.Add(SellableItemType.InspectorHammer);
            _hasInspectorHammer = true;
            UpdateConsumableIcons();
        }

        public void UnobtainInspectorHammer()
        {
            _ownedConsumables.Remove(SellableItemType.InspectorHammer);
            _hasInspectorHammer = false;
            UpdateConsumableIcons();
        }

        /// <summary>
        /// This only starts the hand animation. The list entry and the used flag change later, in
        /// UseInspectorHammer.
        /// </summary>
        private void InspectorHammerAction(InputAction.CallbackContext context)
        {
            if (!_hasInspectorHammer)
            {
                return;
            }
            if (_inspectorHammerUsed)
            {
                return;
            }

            handsAnimations.InspectorHammer();
        }

        /// <summary>
        /// Once the hammer is marked used, InspectorHammerAction returns early on every later
        /// press.
        /// </summary>
        public void UseInspectorHammer()
        {
            _ownedConsumables.Remove(SellableItemType.InspectorHammer);
            _inspectorHammerUsed = true;
            UpdateConsumableIcons();
        }

        /// <summary>
        /// Clearing the used flag lets a newly obtained grenade be thrown even after an earlier one
        /// was used.
        /// </summary>
        public void ObtainTicketsGrenade()
        {
            _ownedConsumables.Add(SellableItemType.TicketsGrenade);
            _hasTicketsGrenade = true;
            _ticketsGrenadeUsed = false;
            UpdateConsumableIcons();
        }

        public void UnobtainTicketsGrenade()
        {
            _ownedConsumables.Remove(SellableItemType.TicketsGrenade);
            _hasTicketsGrenade = false;
            UpdateConsumableIcons();
        }

        private void TicketsGrenadeAction(InputAction.CallbackContext context)
        {
            if (!_hasTicketsGrenade)
            {
                return;
            }
            if (_ticketsGrenadeUsed)
            {
                return;
            }

            handsAnimations.TicketsGrenade();
            // In endless mode the shopkeeper's purchased flag and the local flags are cleared
            // right after the throw starts, so the grenade can be bought again. Until it is,
            // _hasTicketsGrenade being false makes further presses return early. The list entry
            // stays until UseTicketsGrenade removes it.
            if (passengersManagerSocket.Instance.IsEndless)
            {
                shopkeeperManagerSocket.Instance.TicketsGrenadePurchased = false;
                _ticketsGrenadeUsed = false;
                _hasTicketsGrenade = false;
            }
        }

        /// <summary>
        /// Removes one grenade entry and marks it used, so TicketsGrenadeAction returns early until
        /// ObtainTicketsGrenade resets the flag.
        /// </summary>
        public void UseTicketsGrenade()
        {
            _ownedConsumables.Remove(SellableItemType.TicketsGrenade);
            _ticketsGrenadeUsed = true;
            UpdateConsumableIcons();
        }

        public void ObtainPerfume()
        {
            _ownedConsumables.Add(SellableItemType.Perfume);
            _hasPerfume = true;
            UpdateConsumableIcons();
        }

        public void UnobtainPerfume()
        {
            _ownedConsumables.Remove(SellableItemType.Perfume);
            _hasPerfume = false;
            UpdateConsumableIcons();
        }

        /// <summary>
        /// Perfume has no used flag and stays in the list, so it can be triggered on every press.
        /// </summary>
        private void PerfumeAction(InputAction.CallbackContext context)
        {
            if (!_hasPerfume)
            {
                return;
            }

            handsAnimations.Perfume();
        }

        public void ObtainMop()
        {
            _ownedConsumables.Add(SellableItemType.Mop);
            _hasMop = true;
            UpdateConsumableIcons();
        }

        public void UnobtainMop()
        {
            _ownedConsumables.Remove(SellableItemType.Mop);
            _hasMop = false;
            UpdateConsumableIcons();
        }

        /// <summary>
        /// The mop animation runs while the button is held. It is stopped by the cancel path on
        /// release, by the Update poll, or before any other item activates.
        /// </summary>
        private void MopAction(InputAction.CallbackContext context)
        {
            if (!_hasMop)
            {
                return;
            }

            handsAnimations.Mop(true);
            _actionActive = true;
        }

        private void CancelMopAction(InputAction.CallbackContext context)
        {
            handsAnimations.Mop(false);
            _actionActive = false;
        }

        public void ObtainWipe()
        {
            _ownedConsumables.Add(SellableItemType.Wipe);
            _hasWipe = true;
            UpdateConsumableIcons();
        }

        public void UnobtainWipe()
        {
            _ownedConsumables.Remove(SellableItemType.Wipe);
            _hasWipe = false;
            UpdateConsumableIcons();
        }

        /// <summary>
        /// Quantum tape is not added to the item list, so it has no icon and cannot be activated.
        /// Its effect is applied once to every BreakableWindow that FindObjectsOfType returns at
        /// the time of the call.
        /// </summary>
        public void ObtainQuantumTape()
        {
            _hasQuantumTape = true;

            foreach (BreakableWindow window in FindObjectsOfType<BreakableWindow>().ToList())
            {
                window.UnsetIsHold();
            }
        }

        /// <summary>
        /// Reverses ObtainQuantumTape for each window that FindObjectsOfType returns at the moment
        /// of the call.
        /// </summary>
        public void UnobtainQuantumTape()
        {
            _hasQuantumTape = false;

            foreach (BreakableWindow window in FindObjectsOfType<BreakableWindow>().ToList())
            {
                window.SetIsHold();
            }
        }

        /// <summary>
        /// Held action like the mop: it runs until cancelled and sets _actionActive for the Update
        /// poll.
        /// </summary>
        private void WipeAction(InputAction.CallbackContext context)
        {
            if (!_hasWipe)
            {
                return;
            }

            handsAnimations.Wipe(true);
            _actionActive = true;
        }

        private void CancelWipeAction(InputAction.CallbackContext context)
        {
            handsAnimations.Wipe(false);
            _actionActive = false;
        }

        public void ObtainFan()
        {
            _ownedConsumables.Add(SellableItemType.Fan);
            _hasFan = true;
            UpdateConsumableIcons();
        }

        public void UnobtainFan()
        {
            _ownedConsumables.Remove(SellableItemType.Fan);
            _hasFan = false;
            UpdateConsumableIcons();
        }

        /// <summary>
        /// Held action like the mop: it runs until cancelled and sets _actionActive for the Update
        /// poll.
        /// </summary>
        private void FanAction(InputAction.CallbackContext context)
        {
            if (!_hasFan)
            {
                return;
            }

            handsAnimations.Fan(true);
            _actionActive = true;
        }

        private void CancelFanAction(InputAction.CallbackContext context)
        {
            handsAnimations.Fan(false);
            _actionActive = false;
        }

        public void ObtainWaterPump()
        {
            _ownedConsumables.Add(SellableItemType.WaterPump);
            _hasWaterPump = true;
            UpdateConsumableIcons();
        }

        public void UnobtainWaterPump()
        {
            _ownedConsumables.Remove(SellableItemType.WaterPump);
            _hasWaterPump = false;
            UpdateConsumableIcons();
        }

        /// <summary>
        /// Held action like the mop: it runs until cancelled and sets _actionActive for the Update
        /// poll.
        /// </summary>
        private void WaterPumpAction(InputAction.CallbackContext context)
        {
            if (!_hasWaterPump)
            {
                return;
            }

            handsAnimations.WaterPump(true);
            _actionActive = true;
        }

        private void CancelWaterPumpAction(InputAction.CallbackContext context)
        {
            handsAnimations.WaterPump(false);
            _actionActive = false;
        }

        /// <summary>
        /// The input actions come from referenced assets that outlive this component, so the
        /// handlers must be detached here to stop calls into a destroyed manager.
        /// </summary>
        private void OnDestroy()
        {
            activateConsumableAction.action.performed -= ActivateConsumableAction;
            activateConsumableAction.action.canceled -= CancelConsumableAction;
            consumablesScrollAction.action.performed -= ConsumablesScrollAction;
        }
    }
}

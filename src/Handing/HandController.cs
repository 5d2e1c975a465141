/*
 * Drives an on-screen hand that replaces the system cursor. Each frame it adds the scaled
 * mouse-axis input to a stored screen position, clamps it to the screen, and derives the hand's
 * scale and tilt from where it sits. Other code puts things into the hand through the Add methods,
 * which raise an event, set a holding flag and show a matching widget with a "Bounce" trigger.
 * Start wires those events to HandingSounds. Releasing the main interaction action hands the held
 * items to the dialogue controller or, failing that, the shop controller, then empties the hand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handing.Dialogue;
using Localization;
using Menus;
using Money;
using Shopkeepers;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Handing
{
    public class HandController : MonoBehaviour
    {
        [SerializeField] private DialogueController dialogueController;
        [SerializeField] private Shop.ShopController shopController;
        [SerializeField] private HandingSounds soundsController;

        [SerializeField] private InputActionReference mouseAxisInteractAction;

        /// <summary>
        /// Screen-space pixel position of the hand, kept within 0..Screen.width and
        /// 0..Screen.height by SetHandParameters.
        /// </summary>
        private Vector2 _position;
        public Vector2 Position => _position;

        /// <summary>
        /// Multiplies the raw per-frame mouse-axis delta, so 2 turns a 10-unit delta into 20 pixels
        /// of movement; SetSensitivity replaces it at runtime.
        /// </summary>
        [SerializeField] private float handSensitivity;

        [SerializeField] private Sprite handOpen;
        [SerializeField] private Sprite handClosed;
        
        [SerializeField] private GameObject handObject;
        [SerializeField] private Image handImage;
        /// <summary>
        /// Added to the height-derived scale factors before they are clamped to the limits below.
        /// </summary>
        [SerializeField, Range(0, 2)] private float handScaleXOffset;
        [SerializeField, Range(0, 2)] private float handScaleYOffset;
        /// <summary>
        /// The four limits bound the final X and Y scale regardless of the offsets.
        /// </summary>
        [SerializeField] private float scaleXLowerLimit;
        [SerializeField] private float scaleXUpperLimit;
        [SerializeField] private float scaleYLowerLimit;
        [SerializeField] private float scaleYUpperLimit;
        /// <summary>
        /// Degrees of tilt per unit of horizontal distance from screen centre; at the right edge
        /// the distance is 0.5, so a factor of 100 gives 50 degrees.
        /// </summary>
        [SerializeField, Range(50, 150)] private float rotationFactor;

        [SerializeField] private GameObject billsObj;
        [SerializeField] private TMP_Text billsValueTMP;
        [SerializeField] private Animator billsAnimator;
        
        [SerializeField] private GameObject ticketsObj;
        [SerializeField] private TMP_Text ticketsValueTMP;
        [SerializeField] private Animator ticketsAnimator;
        
        [SerializeField] private Image posImage;
        [SerializeField] private Animator posAnimator;

        [SerializeField] private GameObject travelPassObj;
        [SerializeField] private GameObject travelPassExtendedObj;
        [SerializeField] private GameObject travelPassSpaceObj;
        [SerializeField] private GameObject travelPassPrehistoricObj;
        public GameObject TravelPassObj => travelPassObj;
        public GameObject TravelPassExtendedObj => travelPassExtendedObj;
        public GameObject TravelPassSpaceObj => travelPassSpaceObj;
        public GameObject TravelPassPrehistoricObj => travelPassPrehistoricObj;
        
        [SerializeField] private TMP_Text travelPassNameTMP;
        [SerializeField] private TMP_Text travelPassExtendedNameTMP;
        [SerializeField] private TMP_Text travelPassSpaceNameTMP;
        [SerializeField] private TMP_Text travelPassPrehistoricNameTMP;

        [SerializeField] private TMP_Text travelPassDobTMP;
        [SerializeField] private TMP_Text travelPassExtendedDobTMP;
        [SerializeField] private TMP_Text travelPassSpaceDobTMP;
        [SerializeField] private TMP_Text travelPassPrehistoricDobTMP;
        
        [SerializeField] private Image travelPassPhotoImage;
        [SerializeField] private Image travelPassExtendedPhotoImage;
        [SerializeField] private Image travelPassSpacePhotoImage;
        [SerializeField] private Image travelPassPrehistoricPhotoImage;
        
        [SerializeField] private TMP_Text travelPassExpTMP;
        [SerializeField] private TMP_Text travelPassExtendedExpTMP;
        [SerializeField] private TMP_Text travelPassSpaceExpTMP;
        [SerializeField] private TMP_Text travelPassPrehistoricExpTMP;
        
        [SerializeField] private LocalizeStringEvent travelPassExtendedSexLocalizeEvent;
        [SerializeField] private LocalizeStringEvent travelPassExtendedAgeGroupLocalizeEvent;
        [SerializeField] private LocalizeStringEvent travelPassSpacePassengerTypeLocalizeEvent;
        
        /// <summary>
        /// Slots filled in order from the allowed-items sprites when a prehistoric pass is shown.
        /// </summary>
        [SerializeField] private Image[] travelPassPrehistoricAllowedItemsImages;


        [SerializeField] private Animator travelPassAnimator;
        public Animator TravelPassAnimator => travelPassAnimator;
        [SerializeField] private Animator travelPassExtendedAnimator;
        public Animator TravelPassExtendedAnimator => travelPassExtendedAnimator;
        [SerializeField] private Animator travelPassSpaceAnimator;
        public Animator TravelPassSpaceAnimator => travelPassSpaceAnimator;
        [SerializeField] private Animator travelPassPrehistoricAnimator;
        public Animator TravelPassPrehistoricAnimator => travelPassPrehistoricAnimator;

        [SerializeField] private GameObject magnifyingGlassObj;
        public GameObject MagnifyingGlassObj => magnifyingGlassObj;

        [SerializeField] private Animator magnifyingGlassAnimator;
        public Animator MagnifyingGlassAnimator => magnifyingGlassAnimator;

        [SerializeField] private RectTransform billToCheckRectTransform;
        [SerializeField] private RectTransform fakeBillIconRectTransform;
        /// <summary>
        /// Cached random offset of the fake-bill icon so repeated renders reuse it; Vector2.zero
        /// means not yet chosen, so a roll of exactly zero is treated as unset.
        /// </summary>
        private Vector2 _fakeBillIconPosition = Vector2.zero;

        [SerializeField] private Image sellableItemImage;
        [SerializeField] private Animator sellableItemAnimator;

        [SerializeField] private Image kuliokContentImage;
        [SerializeField] private Animator kuliokContentAnimator;

        /// <summary>
        /// Bills currently in the hand; AddCashToHand appends, so several additions accumulate
        /// until ClearHand.
        /// </summary>
        private List<Bill> _handBills = new List<Bill>();
        public List<Bill> HandBills => _handBills;
        
        private SellableItemType _handSellableItemType;
        public SellableItemType HandSellableItemType => _handSellableItemType;
        
        private bool _holdingCash;
        public bool HoldingCash => _holdingCash;
        
        private bool _holdingTicket;
        public bool HoldingTicket => _holdingTicket;
        
        private bool _holdingPOS;
        public bool HoldingPOS => _holdingPOS;
        
        private bool _holdingTravelPass;
        public bool HoldingTravelPass => _holdingTravelPass;

        private bool _holdingMagnifyingGlass;
        public bool HoldingMagnifyingGlass => _holdingMagnifyingGlass;
        
        private bool _holdingSellableItem;
        public bool HoldingSellableItem => _holdingSellableItem;
        
        private bool _holdingKuliokContent;
        public bool HoldingKuliokContent => _holdingKuliokContent;

        public bool HoldingAnything => _holdingCash || _holdingTicket || _holdingPOS || _holdingTravelPass || _holdingSellableItem || _holdingKuliokContent || _holdingMagnifyingGlass;

        /// <summary>
        /// Omits _holdingCash, so more cash can be added while cash is held.
        /// </summary>
        public bool CanHoldCash => !_holdingTicket && !_holdingPOS && !_holdingTravelPass && !_holdingSellableItem && !_holdingKuliokContent && !_holdingMagnifyingGlass;
        /// <summary>
        /// Omits _holdingTicket, so a ticket can be added while a ticket is already held.
        /// </summary>
        public bool CanHoldTickets => !_holdingCash && !_holdingPOS && !_holdingTravelPass && !_holdingSellableItem && !_holdingKuliokContent && !_holdingMagnifyingGlass;
        public bool CanHoldPOS => !_holdingCash && !_holdingTicket && !_holdingTravelPass && !_holdingSellableItem && !_holdingKuliokContent && !_holdingMagnifyingGlass;
        /// <summary>
        /// Unlike the cash and ticket checks, this one also requires that no travel pass is already
        /// held.
        /// </summary>
        public bool CanHoldTravelPass => !_holdingCash && !_holdingTicket && !_holdingPOS && !_holdingTravelPass && !_holdingSellableItem && !_holdingKuliokContent && !_holdingMagnifyingGlass;
        /// <summary>
        /// Does not check _holdingMagnifyingGlass, so the glass can be added again while held.
        /// </summary>
        public bool CanHoldMagnifyingGlass => !_holdingCash && !_holdingTicket && !_holdingPOS && !_holdingTravelPass && !_holdingSellableItem && !_holdingKuliokContent;
        public bool CanHoldSellableItem => !_holdingCash && !_holdingTicket && !_holdingPOS && !_holdingTravelPass && !_holdingSellableItem && !_holdingKuliokContent && !_holdingMagnifyingGlass;

        /// <summary>
        /// Each event fires at the start of its Add method, before the holding flag and visuals
        /// change.
        /// </summary>
        public event Action OnAddCashToHand;
        public event Action OnAddTicketsToHand;
        public event Action OnAddPOSToHand;
        public event Action OnAddTravelPassToHand;
        public event Action OnAddMagnifyingGlassToHand;
        public event Action OnAddSellableItemToHand;
        public event Action OnAddKuliokContentToHand;

        /// <summary>
        /// AddCashToHand always resets this to false, so a caller that marks cash as coming from a
        /// passenger must set it after adding.
        /// </summary>
        private bool _isCashFromPassenger;
        public bool IsCashFromPassenger
        {
            get => _isCashFromPassenger;
            set => _isCashFromPassenger = value;
        }

        [SerializeField] private AudioSource handClenchSound;
        [SerializeField] private AudioSource handUnclenchSound;
        [SerializeField] private InputActionReference interactionMainControl;

        /// <summary>
        /// Shows the hand at screen centre with no mouse movement applied; the scale and rotation
        /// steps repeat SetHandParameters without its position clamp.
        /// </summary>
        private void OnEnable()
        {
            handImage.enabled = true;
            Cursor.visible = false;
            // Screen.width and Screen.height are ints, so halving uses integer division: a width
            // of 1921 gives 960.
            _position = new Vector2(Screen.width / 2, Screen.height / 2);
            handObject.transform.position = _position;

            // At centre the height ratio is 0.5, so both scales become 0.5 plus their offsets
            // before clamping.
            var interpolatedScaleY = Mathf.Clamp(_position.y / Screen.height, 0f, 1f);
            var scaleX = Mathf.Clamp(1 - interpolatedScaleY + handScaleXOffset, scaleXLowerLimit, scaleXUpperLimit);
            var scaleY = Mathf.Clamp(interpolatedScaleY + handScaleYOffset, scaleYLowerLimit, scaleYUpperLimit);
            handImage.transform.localScale = new Vector3(scaleX, scaleY);

            // At centre the ratio is 0.5, giving zero rotation.
            var interpolatedPosX = Math.Clamp(_position.x / Screen.width, 0.1f, 1f);
            var rotation = Mathf.Abs(interpolatedPosX - 0.5f) * rotationFactor;
            var direction = (interpolatedPosX > 0.5f ? -1f : 1f) * rotation;
            handImage.transform.rotation = Quaternion.Euler(0f, 0f, direction);
        }

        /// <summary>
        /// Subscriptions are made once here rather than in OnEnable, so disable/enable cycles do
        /// not add duplicate handlers.
        /// </summary>
        private void Start()
        {
            OnAddCashToHand += soundsController.PlayAddCashToHandSound;
            OnAddTicketsToHand += soundsController.PlayAddTicketsToHandSound;
            OnAddPOSToHand += soundsController.PlayAddPOSToHandSound;
            OnAddTravelPassToHand += soundsController.PlayAddTravelPassToHandSound;
            OnAddMagnifyingGlassToHand += soundsController.PlayAddMagnifyingGlassToHandSound;
            OnAddSellableItemToHand += soundsController.PlayAddSellableItemToHandSound;
            OnAddKuliokContentToHand += soundsController.PlayAddKuliokContentToHandSound;
            
            // Subscribed to canceled, so the hand reacts when the main control is released, not
            // when it is pressed.
            interactionMainControl.action.canceled += HandleMainInteraction;
        }

        private void Update()
        {
            // While paused the hand neither moves nor changes sprite, and the clench sounds do not
            // play.
            if (PauseMenu.IsPaused) return;
            UpdateCursorImage();
            UpdateCursorPosition();
        }

        /// <summary>
        /// Routes whatever is held to the active controller, then empties the hand and asks the
        /// passenger to stop talking.
        /// </summary>
        private void HandleMainInteraction(InputAction.CallbackContext context)
        {
            if (!context.canceled) return;
            // The canceled subscription survives OnDisable and is removed only in OnDestroy, so a
            // disabled hand must ignore releases here.
            if (!enabled) return;
            if (PauseMenu.IsPaused) return;
            
            // Dialogue takes precedence: if it is enabled, sellable and Kuliok items are not
            // passed to the shop even if the shop is also enabled.
            if (dialogueController.enabled)
            {
                // The list passed is the same instance that ClearHand empties just after, so a
                // handler must copy any bills it needs to keep.
                if (_holdingCash) dialogueController.HandleCashRelease(_handBills);
                if (_holdingTicket) dialogueController.HandleTicketRelease();
                if (_holdingPOS) dialogueController.HandlePOSRelease();
                if (_holdingTravelPass) dialogueController.HandleTravelPassRelease();
                if (_holdingMagnifyingGlass) dialogueController.HandleMagnifyingGlassRelease();
            }
            else if (shopController.enabled)
            {
                if (_holdingSellableItem) shopController.HandleSellableRelease(_handSellableItemType);
                if (_holdingKuliokContent) shopController.HandleKuliokContentRelease();
            }
            
            // Runs whether or not a controller took the items, so anything held while the matching
            // controller is disabled is simply dropped.
            ClearHand();
            dialogueController.PassengerTryStopDialogue();
        }

        private void UpdateCursorPosition()
        {
            // Input is a delta added to the stored position, not an absolute pointer position.
            _position += mouseAxisInteractAction.action.ReadValue<Vector2>() * handSensitivity;
            SetHandParameters();
        }

        /// <summary>
        /// Coroutine that glides the hand to a target over duration seconds, reaching the target
        /// exactly on its last step.
        /// </summary>
        public IEnumerator SetCursorPositionSmoothly(Vector2 position, float duration)
        {
            var startPosition = _position;
            var elapsedTime = 0f;

            while (elapsedTime < duration)
            {
                // Interpolates from the start captured before the loop, so mouse deltas added by
                // Update during the glide are overwritten; with duration 0.5, after 0.25 seconds
                // the hand is halfway.
                _position = Vector2.Lerp(startPosition, position, elapsedTime / duration);
                SetHandParameters();
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // A duration of zero or less skips the loop and jumps straight to the target.
            _position = position;
            SetHandParameters();
        }

        private void SetHandParameters()
        {
            // Clamping the stored value discards mouse movement past the screen edge, so moving
            // back inward responds immediately.
            _position = new Vector2(
                Mathf.Clamp(_position.x, 0, Screen.width), 
                Mathf.Clamp(_position.y, 0, Screen.height)
            );
            handObject.transform.position = _position;
            
            // Lower on screen widens the hand: at the bottom the ratio is 0, so scaleX is 1 plus
            // its offset and scaleY is only its offset; at the top the two swap.
            var interpolatedScaleY = Mathf.Clamp(_position.y / Screen.height, 0f, 1f);
            var scaleX = Mathf.Clamp(1 - interpolatedScaleY + handScaleXOffset, scaleXLowerLimit, scaleXUpperLimit);
            var scaleY = Mathf.Clamp(interpolatedScaleY + handScaleYOffset, scaleYLowerLimit, scaleYUpperLimit);
            handImage.transform.localScale = new Vector3(scaleX, scaleY);

            // The 0.1 lower clamp makes tilt asymmetric: with a factor of 100 the left edge gives
            // +40 degrees and the right edge -50.
            var interpolatedPosX = Math.Clamp(_position.x / Screen.width, 0.1f, 1f);
            var rotation = Mathf.Abs(interpolatedPosX - 0.5f) * rotationFactor;
            var direction = (interpolatedPosX > 0.5f ? -1f : 1f) * rotation;
            handImage.transform.rotation = Quaternion.Euler(0f, 0f, direction);
        }

        private void UpdateCursorImage()
        {
            var oldSprite = handImage.sprite;
            // The hand shows closed for as long as the main control is held.
            if (interactionMainControl.action.IsPressed()) handImage.sprite = handClosed;
            else handImage.sprite = handOpen;
            // Sounds play only when the sprite actually changes, not every frame the button stays
            // down.
            if (oldSprite != handImage.sprite)
            {
                if (handImage.sprite == handClosed) handClenchSound.Play();
                else handUnclenchSound.Play();
            }
        }

        private void RenderHandBillsValue()
        {
            billsObj.SetActive(true);
            // Shows the total Value of all held bills, including those added by earlier calls.
            billsValueTMP.text = _handBills.Select(b => b.Value).Sum().ToString();
            billsAnimator.SetTrigger("Bounce");
        }

        private void HideHandBillsValue()
        {
            // The implicit bool check is false for destroyed Unity objects, which matters because
            // the Hide methods run from OnDisable, including when the object is being destroyed.
            if (billsObj) billsObj.SetActive(false);
        }

        private void RenderHandTicketsValue()
        {
            ticketsObj.SetActive(true);
            // A held ticket always displays a count of one.
            ticketsValueTMP.text = "1";
            ticketsAnimator.SetTrigger("Bounce");
        }

        private void HideHandTicketValue()
        {
            if (ticketsObj) ticketsObj.SetActive(false);
        }

        private void RenderPOSImage()
        {
            posImage.enabled = true;
            posAnimator.SetTrigger("Bounce");
        }
        
        private void HidePOSImage()
        {
            if (posImage) posImage.enabled = false;
        }

        /// <summary>
        /// Chooses a pass layout from the active passenger's route flags, checked in the order
        /// prehistoric, space, extended, then standard. Arguments a layout does not show are
        /// ignored: sex and age group reach only the extended pass, passenger type only the space
        /// pass, allowed items only the prehistoric pass.
        /// </summary>
        private void RenderTravelPass(string fullName, string dateOfBirth, Sprite avatarPhoto, string expireDate, LocalizedString sex, LocalizedString ageGroup, LocalizedString passengerType, Sprite[] allowedItems)
        {
            // Requires dialogueController.ActivePassenger to be set when a travel pass is added.
            if (dialogueController.ActivePassenger.Route.IsTravelPassPrehistoric)
            {
                travelPassPrehistoricObj.SetActive(true);
                
                travelPassPrehistoricNameTMP.text = fullName;
                travelPassPrehistoricDobTMP.text = dateOfBirth;
                travelPassPrehistoricPhotoImage.sprite = avatarPhoto;
                travelPassPrehistoricExpTMP.text = expireDate;

                // Fills slots in order and hides the rest: with five slots and three sprites,
                // slots 0 to 2 show and 3 to 4 are hidden; sprites beyond the slot count are
                // dropped.
                for (var i = 0; i < travelPassPrehistoricAllowedItemsImages.Length; i++)
                {
                    if (i < allowedItems.Length)
                    {
                        travelPassPrehistoricAllowedItemsImages[i].sprite = allowedItems[i];
                        travelPassPrehistoricAllowedItemsImages[i].gameObject.SetActive(true);
                    }
                    else travelPassPrehistoricAllowedItemsImages[i].gameObject.SetActive(false);
                }
                
                travelPassPrehistoricAnimator.SetTrigger("Bounce");
            }
            else if (dialogueController.ActivePassenger.Route.IsTravelPassSpace)
            {
                travelPassSpaceObj.SetActive(true);
                
                travelPassSpaceNameTMP.text = fullName;
                travelPassSpaceDobTMP.text = dateOfBirth;
                travelPassSpacePhotoImage.sprite = avatarPhoto;
                travelPassSpaceExpTMP.text = expireDate;
                travelPassSpacePassengerTypeLocalizeEvent.StringReference = passengerType;

                travelPassSpaceAnimator.SetTrigger("Bounce");
            }
            else if (dialogueController.ActivePassenger.Route.IsTravelPassExtended)
            {
                travelPassExtendedObj.SetActive(true);
                
                travelPassExtendedNameTMP.text = fullName;
                travelPassExtendedDobTMP.text = dateOfBirth;
                travelPassExtendedPhotoImage.sprite = avatarPhoto;
                travelPassExtendedExpTMP.text = expireDate;
                travelPassExtendedSexLocalizeEvent.StringReference = sex;
                travelPassExtendedAgeGroupLocalizeEvent.StringReference = ageGroup;

                travelPassExtendedAnimator.SetTrigger("Bounce");
            }
            else
            {
                travelPassObj.SetActive(true);
                
                travelPassNameTMP.text = fullName;
                travelPassDobTMP.text = dateOfBirth;
                travelPassPhotoImage.sprite = avatarPhoto;
                travelPassExpTMP.text = expireDate;

                travelPassAnimator.SetTrigger("Bounce");
            }
        }

        private void HideTravelPass()
        {
            if (travelPassObj) travelPassObj.SetActive(false);
            if (travelPassExtendedObj) travelPassExtendedObj.SetActive(false);
            if (travelPassSpaceObj) travelPassSpaceObj.SetActive(false);
            if (travelPassPrehistoricObj) travelPassPrehistoricObj.SetActive(false);
        }
        
        private void RenderMagnifyingGlass(bool isFake)
        {
            magnifyingGlassObj.SetActive(true);

            // For a fake bill an icon is shown at one offset that stays fixed until
            // HideMagnifyingGlass resets it.
            if (isFake)
            {
                fakeBillIconRectTransform.gameObject.SetActive(true);
                
                if (_fakeBillIconPosition != Vector2.zero) fakeBillIconRectTransform.anchoredPosition = _fakeBillIconPosition;
                else
                {
                    // Each axis offset lies within half the bill's size, so a 200 by 100 bill
                    // gives x in -100..100 and y in -50..50.
                    var randomPosition = new Vector2(
                        UnityEngine.Random.Range(-billToCheckRectTransform.sizeDelta.x / 2f, billToCheckRectTransform.sizeDelta.x / 2f), 
                        UnityEngine.Random.Range(-billToCheckRectTransform.sizeDelta.y / 2f, billToCheckRectTransform.sizeDelta.y / 2f)
                    );
                    fakeBillIconRectTransform.anchoredPosition = randomPosition;
                    _fakeBillIconPosition = fakeBillIconRectTransform.anchoredPosition;
                }
            } else fakeBillIconRectTransform.gameObject.SetActive(false);
            
            magnifyingGlassAnimator.SetTrigger("Bounce");
        }

        /// <summary>
        /// Also forgets the cached fake-bill offset, so the next fake bill gets a new random spot;
        /// in this class only OnDisable calls it.
        /// </summary>
        private void HideMagnifyingGlass()
        {
            if (magnifyingGlassObj) magnifyingGlassObj.SetActive(false);
            _fakeBillIconPosition = Vector2.zero;
        }

        private void RenderSellableItemImage()
        {
            sellableItemImage.enabled = true;
            sellableItemAnimator.SetTrigger("Bounce");
        }
        
        private void HideSellableItemImage()
        {
            if (sellableItemImage) sellableItemImage.enabled = false;
        }
        
        private void RenderKuliokContentImage()
        {
            kuliokContentImage.enabled = true;
            kuliokContentAnimator.SetTrigger("Bounce");
        }
        
        private void HideKuliokContentImage()
        {
            if (kuliokContentImage) kuliokContentImage.enabled = false;
        }

        public void AddCashToHand(List<Bill> bills)
        {
            OnAddCashToHand?.Invoke();
            // Appends rather than replaces, so the displayed total grows with each addition.
            _handBills.AddRange(bills);
            RenderHandBillsValue();
            _isCashFromPassenger = false;
            _holdingCash = true;
        }

        public void AddTicketToHand()
        {
            OnAddTicketsToHand?.Invoke();
            RenderHandTicketsValue();
            _holdingTicket = true;
        }

        public void AddPOSToHand()
        {
            OnAddPOSToHand?.Invoke();
            _holdingPOS = true;
            RenderPOSImage();
        }

        public void AddTravelPassToHand(string fullName, string dateOfBirth, Sprite avatarPhoto, string expireDate, LocalizedString sex, LocalizedString ageGroup, LocalizedString passengerType, Sprite[] allowedItems)
        {
            OnAddTravelPassToHand?.Invoke();
            _holdingTravelPass = true;
            RenderTravelPass(fullName, dateOfBirth, avatarPhoto, expireDate, sex, ageGroup, passengerType, allowedItems);
        }
        
        public void AddMagnifyingGlassToHand(bool isFake)
        {
            OnAddMagnifyingGlassToHand?.Invoke();
            _holdingMagnifyingGlass = true;
            RenderMagnifyingGlass(isFake);
        }

        /// <summary>
        /// The type is kept so HandleMainInteraction can pass it to the shop on release.
        /// </summary>
        public void AddSellableItemToHand(SellableItemType type)
        {
            OnAddSellableItemToHand?.Invoke();
            _handSellableItemType = type;
            RenderSellableItemImage();
            _holdingSellableItem = true;
        }

        public void AddKuliokContentToHand()
        {
            OnAddKuliokContentToHand?.Invoke();
            RenderKuliokContentImage();
            _holdingKuliokContent = true;
        }

        /// <summary>
        /// Resets every holding flag, but hides only the cash, ticket, POS, sellable and Kuliok
        /// visuals; travel pass and magnifying glass objects stay as they are, and the sellable
        /// type and IsCashFromPassenger are not reset.
        /// </summary>
        private void ClearHand()
        {
            _handBills.Clear();
            _holdingCash = false;
            HideHandBillsValue();
            _holdingTicket = false;
            HideHandTicketValue();
            _holdingPOS = false;
            HidePOSImage();
            _holdingTravelPass = false;
            _holdingMagnifyingGlass = false;
            _holdingSellableItem = false;
            HideSellableItemImage();
            _holdingKuliokContent = false;
            HideKuliokContentImage();
        }

        public void SetSensitivity(float sensitivity) => handSensitivity = sensitivity;

        /// <summary>
        /// Hides the hand and drops everything held; the travel pass and magnifying glass are
        /// hidden here, unlike in ClearHand.
        /// </summary>
        private void OnDisable()
        {
            handImage.enabled = false;
            ClearHand();
            HideTravelPass();
            HideMagnifyingGlass();
        }

        /// <summary>
        /// The action is reached through a referenced asset, so the handler is removed explicitly
        /// when this component goes away.
        /// </summary>
        private void OnDestroy()
        {
            interactionMainControl.action.canceled -= HandleMainInteraction;
        }
    }
}

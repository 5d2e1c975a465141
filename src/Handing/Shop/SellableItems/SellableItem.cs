/*
 * Base for a shop item. It raises show and hide events once each time its renderer-and-outline
 * state changes, and raises the taken event on the shared main-interaction input only while
 * visible and outlined. It also prints its multiplied price, can return to sale if renewable,
 * flashes a warning colour when money is short, and fills number placeholders in level and info
 * texts.
 */
using System;
using System.Collections;
using System.Linq;
using Menus;
using Shopkeepers;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;
using Utils.OutlinedObject;

namespace Handing.Shop.SellableItems {
    public abstract class SellableItem : TakeableItem {

        public SellableItemType ItemType => itemType;
        public OutlineOnMouseOver OutlineOnMouseOver {
            get => outlineOnMouseOver;
            set => outlineOnMouseOver = value;
        }
        public bool IsRenewable => isRenewable;
        public bool IsOutlined => outline.enabled;
        public int Price => _price;
        public bool IsSold {
            get => _isSold;
            set => _isSold = value;
        }
        public Animator PriceLabelAnimator => priceLabelAnimator;

        [SerializeField] protected ShopkeeperManagerSocket shopkeeperManagerSocket;
        [SerializeField] private SellableItemType itemType;
        [SerializeField] private OutlineOnMouseOver outlineOnMouseOver;
        [SerializeField] private bool isRenewable;
        [SerializeField] private int initialPrice;
        /// <summary>
        /// Starts as initialPrice in Awake; AmountItem and UpgradeItem overwrite it from their
        /// strategies.
        /// </summary>
        protected int _price;
        [SerializeField] private TMP_Text priceTMP;
        private bool _isSold;
        [SerializeField] private GameObject priceLabel;
        [SerializeField] private Animator priceLabelAnimator;
        [SerializeField] private Color notEnoughMoneyColor;
        [SerializeField] private float notEnoughMoneyColorToTarget;
        [SerializeField] private float notEnoughMoneyColorToOriginal;

        public event Action<SellableItem, string, string, bool> OnShowOutline;
        public event Action OnHideOutline;

        /// <summary>
        /// Remembers whether OnShowOutline was last raised, so Update fires show and hide only on a
        /// change.
        /// </summary>
        private bool _onShowOutlineInvoked;
        [SerializeField] private string itemNameTag;
        [SerializeField] private string itemInfoTag;
        [SerializeField] private bool alignInfoToLeft;
        [SerializeField] private bool fillLevelInfo;
        [SerializeField] private InputActionReference interactionMainControl;

        private void Awake() {
            _price = initialPrice;
        }

        protected override void Start() {
            base.Start();
            // Truncating cast: price 99 with multiplier 0.5 shows 49, the same formula the shop
            // uses for its money check and deduction.
            priceTMP.text = ((int)(_price * shopkeeperManagerSocket.Instance.PriceMultiplier)).ToString();
            // The action is shared by every item, so each press reaches all items;
            // HandleMainInteraction filters to the visible, outlined one.
            interactionMainControl.action.performed += HandleMainInteraction;
        }

        private void Update() {
            if(itemRenderer.enabled && outline.enabled) {
                if(!_onShowOutlineInvoked) {
                    OnShowOutline?.Invoke(this, itemNameTag, itemInfoTag, alignInfoToLeft);
                    _onShowOutlineInvoked = true;
                    return;
                }
            } else {
                if(_onShowOutlineInvoked) {
                    OnHideOutline?.Invoke();
                    _onShowOutlineInvoked = false;
                }
            }
        }

        private void HandleMainInteraction(InputAction.CallbackContext context) {
            if(!context.performed) {
                return;
            }
            if(PauseMenu.IsPaused) {
                return;
            }
            if(itemRenderer == null || !itemRenderer.enabled ||
                outline == null || !outline.enabled) {
                return;
            }
            // The type in the args is what ShopController uses to look the item up again.
            OnTaken(new SellableEventArgs(itemType));
        }

        public abstract void Apply();

        public void Renew() {
            if(!isRenewable) {
                return;
            }
            _isSold = false;
            priceLabel.SetActive(true);
        }

        /// <summary>
        /// Waits for the tint toward notEnoughMoneyColor to finish, then starts the return to white
        /// without waiting, so a caller yielding on this resumes as the fade back begins.
        /// </summary>
        public IEnumerator ChangeColorOnNotEnough() {
            yield return StartCoroutine(StaticUtils
                .ChangeRenderersColor(new() { itemRenderer }, notEnoughMoneyColor,
                    notEnoughMoneyColorToTarget));
            StartCoroutine(StaticUtils
                    .ChangeRenderersColor(new() { itemRenderer }, Color.white,
                        notEnoughMoneyColorToOriginal));
        }

        /// <summary>
        /// Stored with float.ToString, so the current culture decides the decimal separator.
        /// </summary>
        private string[] numbersToPutIntoInfoTag = new string[0];

        public void InitializeNumbersToInfoTag(params float[] numbers) {
            numbersToPutIntoInfoTag = new string[numbers.Length];
            for(int i = 0; i < numbers.Length; i++) {
                numbersToPutIntoInfoTag[i] = numbers[i].ToString();
            }
        }

        /// <summary>
        /// With fillLevelInfo, the first number fills the level text and the rest fill the info
        /// text: numbers 3, 10 and 2.5 make level {0} read 3 and info {0} {1} read 10 and 2.5.
        /// Otherwise all numbers go to the info text. The string array is passed as the whole
        /// Format argument list, and the filled text replaces the placeholders.
        /// </summary>
        public void PutNumbersIntoInfoTMP(TMP_Text levelTMP, TMP_Text infoTMP, bool withDelay = false) {
            if(withDelay) {
                StartCoroutine(PutNumbersIntoInfoTMPWithDelay(levelTMP, infoTMP));
            }
            if(fillLevelInfo) {
                levelTMP.transform.parent.gameObject.SetActive(true);
                if(numbersToPutIntoInfoTag.Length != 0) {
                    infoTMP.text = string.Format(infoTMP.text, 
                        numbersToPutIntoInfoTag.Skip(1).ToArray());
                }
                levelTMP.text = string.Format(levelTMP.text, numbersToPutIntoInfoTag[0]);

            } else {
                levelTMP.transform.parent.gameObject.SetActive(false);
                if(numbersToPutIntoInfoTag.Length != 0) {
                    infoTMP.text = string.Format(infoTMP.text, 
                        numbersToPutIntoInfoTag);
                }
            }
        }

        /// <summary>
        /// WaitForSeconds(0) still defers the fill to a later frame, after which it runs without
        /// delay.
        /// </summary>
        private IEnumerator PutNumbersIntoInfoTMPWithDelay(TMP_Text levelTMP, TMP_Text infoTMP) {
            yield return new WaitForSeconds(0f);
            PutNumbersIntoInfoTMP(levelTMP, infoTMP);
        }

        private void OnDestroy() {
            // Removes the handler from the shared action so it no longer calls into this destroyed
            // item.
            interactionMainControl.action.performed -= HandleMainInteraction;
        }
    }
}

/*
 * Runs the shop stage of handing while a shopkeeper is in the bus. OnEnable links the shopkeeper's
 * items to HandleSellableTake and starts the stage. Taking an item checks money against price
 * times multiplier, and releasing it over the outlined bag sells it. Kuliok content released on
 * the outlined shopkeeper goes into the pockets. Cancel or Proceed returns to the manager's
 * regular state, and OnDisable restores bills, outlines and colliders.
 */
using System;
using System.Collections;
using Bag;
using Cinemachine;
using Handing.Shop.SellableItems;
using Menus;
using Money;
using Passengers.Items.Card;
using Shopkeepers;
using Stats;
using Tickets;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Handing.Shop {
    public class ShopController : HandingState {

        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;
        [SerializeField] private StatsManagerSocket statsManagerSocket;

        /// <summary>
        /// Set when an item passes the money check and goes into the hand, not when it is sold;
        /// nothing in this class clears it.
        /// </summary>
        public bool BoughtAnything => _boughtAnything;

        private Shopkeeper _shopkeeperInBus;
        [SerializeField] private MoneyManagerSocket moneyManagerSocket;
        [SerializeField] private TicketRoll ticketRoll;
        [SerializeField] private POS pos;
        [SerializeField] private KuliokUnit kuliok;
        [SerializeField] private GameObject controlsUI;
        /// <summary>
        /// Once TurnOffControlsUI runs, later OnEnable calls keep the controls UI hidden.
        /// </summary>
        private bool _controlsUIOff;
        [SerializeField] private HandingSounds soundsController;
        [SerializeField] private InputActionReference cancelInteractionAction;
        [SerializeField] private PauseMenu pauseMenu;
        private bool _boughtAnything;

        private void Awake() {
            kuliok.ItemTaken += HandleKuliokContentTake;
        }

        private void Start() {
            cancelInteractionAction.action.performed += CancelInteraction;
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Cached for every handler below, so the shopkeeper in the bus must be set before this
            // component is enabled.
            _shopkeeperInBus = shopkeeperManagerSocket.Instance.ShopkeeperInBus;
            _shopkeeperInBus.SellableItems.ForEach(item =>
                item.ItemTaken += HandleSellableTake);
            if(!_controlsUIOff) {
                controlsUI.SetActive(true);
            }
            _shopkeeperInBus.SellableItems.ForEach(item =>
                item.OutlineOnMouseOver.enabled = true);

            // StartHandingStage activates the bag first; the lines after it turn off the colliders
            // of the roll, pos and pockets and turn on the kuliok's.
            StartHandingStage();
            ticketRoll.TurnOffCollider();
            pos.TurnOffCollider();
            kuliok.TurnOnCollider();
            bag.TurnOffPocketsColliders();
            kuliok.ShowKuliok();
        }

        protected override void Update() {
            base.Update();
            if(PauseMenu.IsPaused) {
                return;
            }
        }

        public void CancelInteraction(InputAction.CallbackContext context) {
            if(!context.performed) {
                return;
            }

            // Unity's overloaded equality makes a destroyed component equal null, and the action
            // is shared, so this handler can still be called then.
            if(this == null) {
                return;
            }

            // The subscription lasts while the shop is inactive, so presses outside the shop stage
            // are ignored here.
            if(this != null && enabled == false) {
                return;
            }

            if(PauseMenu.IsPaused) {
                return;
            }

            if(_shopkeeperInBus.CantCancelInteraction) {
                return;
            }

            StartCoroutine(CancelInteractionConsideringPause(context.control.device is Gamepad));
        }

        /// <summary>
        /// A mouse or keyboard cancel first sets PauseProcessing and waits until the pause menu
        /// clears it; a gamepad cancel switches state at once.
        /// </summary>
        private IEnumerator CancelInteractionConsideringPause(bool isGamepad) {
            if(!isGamepad) {
                pauseMenu.PauseProcessing = true;
                yield return new WaitUntil(() => !pauseMenu.PauseProcessing);
            }
            shopkeeperManagerSocket.Instance.ActivateRegularState();
        }

        /// <summary>
        /// Same switch as cancelling, but without the shopkeeper's block or the pause wait.
        /// </summary>
        public void Proceed(InputAction.CallbackContext context) {
            if(!enabled) {
                return;
            }
            if(!context.performed) {
                return;
            }
            if(PauseMenu.IsPaused) {
                return;
            }

            shopkeeperManagerSocket.Instance.ActivateRegularState();
        }

        private void HandleSellableTake(object sender, EventArgs e) {
            if(!handController.CanHoldSellableItem) {
                return;
            }
            var type = (e as SellableEventArgs).ItemType;
            // Find returns the first item of that type, so each type is expected once in the list.
            var takenItem = _shopkeeperInBus.SellableItems.Find(item => item.ItemType == type);
            // Price 40 with multiplier 1.5 needs 60; with 59 in total, the sound plays, the item
            // flashes and it stays in place.
            if(moneyManagerSocket.Instance.TotalAmount < (int)(takenItem.Price * shopkeeperManagerSocket.Instance.PriceMultiplier)) {
                soundsController.PlayNotEnoughMoneySound();
                StartCoroutine(takenItem.ChangeColorOnNotEnough());
                return;
            }
            // The bag becomes a drop target after 0.15 s, and only if the item is still held then.
            StartCoroutine(TurnOnBagColliderWithDelay(.15f));
            _boughtAnything = true;
            handController.AddSellableItemToHand(type);
            _shopkeeperInBus.SellableItems.Find(item => item.ItemType == type).HideItem();
        }

        private IEnumerator TurnOnBagColliderWithDelay(float delay) {
            yield return new WaitForSeconds(delay);
            if(!handController.HoldingSellableItem) {
                yield break;
            }
            bag.BoxCollider.enabled = true;
            bag.TurnOnOulineOnMouseOver();
        }

        public void HandleSellableRelease(SellableItemType sellableItemType) {
            var sellableItem = _shopkeeperInBus.SellableItems.Find(item => item.ItemType == sellableItemType);
            // An outlined bag means the release happened over it; otherwise the item is just
            // rendered back with no charge.
            if(bag.IsOutlined) {
                soundsController.PlayBuySellableItemSound();
                soundsController.PlayPutSellableItemIntoBagSound();
                sellableItem.IsSold = true;
                shopkeeperManagerSocket.Instance.ShopkeeperInBus.SoldAnyItem = true;
                if(statsManagerSocket?.Instance != null) {
                    statsManagerSocket.Instance.GoodsBought += 1;
                }

                // Renewable items are shown again in place and stay in the list.
                if(sellableItem.IsRenewable) {
                    sellableItem.Renew();
                    sellableItem.RenderItem();
                }
                sellableItem.Apply();
                // Deducts the same truncated amount that HandleSellableTake checked.
                moneyManagerSocket.Instance.DeductAmountFromBag((int)(sellableItem.Price * shopkeeperManagerSocket.Instance.PriceMultiplier));
                if(!sellableItem.IsRenewable) {
                    // A non-renewable item is swapped for a new one of the same type from the
                    // shopkeeper, which gets the take handler and an enabled outline and appears
                    // with a price-label bounce; if none comes back, the old one is still
                    // destroyed.
                    _shopkeeperInBus.SellableItems.Remove(sellableItem);
                    var newItem = _shopkeeperInBus.FillSellableItem(sellableItem.ItemType);
                    if(newItem != null) {
                        newItem.ItemTaken += HandleSellableTake;
                        newItem.OutlineOnMouseOver.enabled = true;
                        newItem.HideItem(renderPriceLabel:true);
                        newItem.RenderItem(scaleAction: () => {
                            newItem.PriceLabelAnimator.SetTrigger("Bounce");
                        });
                        newItem.SetInitialScale(Vector3.one);
                    }
                    Destroy(sellableItem.gameObject);
                }
            } else {
                sellableItem.RenderItem();
            }

            bag.BoxCollider.enabled = false;
            bag.TurnOffOulineOnMouseOver();
        }

        /// <summary>
        /// While kuliok content is in the hand, only the shopkeeper outlines and accepts it, and
        /// item outlines are off.
        /// </summary>
        private void HandleKuliokContentTake(object sender, EventArgs e) {
            _shopkeeperInBus.OutlineOnMouseOver.enabled = true;
            _shopkeeperInBus.TurnOnKuliokReceiveCollider();
            _shopkeeperInBus.SellableItems.ForEach(item => 
                item.OutlineOnMouseOver.enabled = false);
            kuliok.ResetAmountTMP();
            handController.AddKuliokContentToHand();
        }

        public void HandleKuliokContentRelease() {
            // Released over the outlined shopkeeper, the bills move to the pockets and the kuliok
            // empties; anywhere else, the kuliok just shows its amount again.
            if(_shopkeeperInBus.IsOutlined) {
                bag.AddToPockets(kuliok.GetBillsList());
                kuliok.ClearBills();
                soundsController.PlaySellKuliokContentSound();
                _shopkeeperInBus.TookKuliokContent = true;
            } else {
                kuliok.RenderAmount();
            }
            _shopkeeperInBus.OutlineOnMouseOver.enabled = false;
            _shopkeeperInBus.TurnOffKuliokReceiveCollider();
            _shopkeeperInBus.SellableItems.ForEach(item =>
                item.OutlineOnMouseOver.enabled = true);
        }

        /// <summary>
        /// Called every unpaused frame by the base Update, keeping the regular camera above the bag
        /// camera for the whole shop stage.
        /// </summary>
        protected override void ManageCamerasTransition() {
            regularVirtualCam.Priority = 1;
            bagVirtualCam.Priority = 0;
            _isBagViewOn = false;
        }

        public void TurnOffControlsUI() {
            controlsUI.SetActive(false);
            _controlsUIOff = true;
        }

        protected override void OnDisable() {
            // Bills in the hand that did not come from a passenger go back to the pockets.
            if (!handController.IsCashFromPassenger)
            {
                bag.AddToPockets(handController.HandBills);
            }
            
            if(controlsUI != null) {
                controlsUI.SetActive(false);
            }
            // Clears the kuliok interaction state before the base stops the stage.
            kuliok.RenderAmount();
            _shopkeeperInBus.OutlineOnMouseOver.enabled = false;
            _shopkeeperInBus.TurnOffKuliokReceiveCollider();
            _shopkeeperInBus.SellableItems.ForEach(item =>
                item.OutlineOnMouseOver.enabled = false);

            // The base runs after shopkeeper cleanup and before the bag colliders and outline are
            // set again.
            base.OnDisable();
            ticketRoll.ForbidInteraction = false;
            // The roll, the terminal and the bag's outline that OnEnable and the purchases turned off
            // are back for the passengers' handing.
            ticketRoll.TurnOnCollider();
            pos.TurnOnCollider();
            bag.TurnOffPocketsColliders();
            bag.TurnOnOulineOnMouseOver();
            kuliok.HideKuliok();
        }

        private void OnDestroy() {
            // Removes the shared-action subscription made in Start.
            cancelInteractionAction.action.performed -= CancelInteraction;
        }
    }
}

/*
 * Runs a shopkeeper NPC that becomes a shop once it rides the bus. Touching a collider on a bus
 * layer parents it to the bus, stores a floor height and hands movement to the AI; after that,
 * Interact asks the manager for shop state. ActivateInteraction shows the unsold items, links item
 * outlines to a localized info panel and pins the body in place, while Update turns it toward the
 * interactor. DeactivateInteraction undoes those steps and renews renewable items. Each item slot
 * pairs a factory with the spawn location at the same index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bus;
using Handing.Shop.SellableItems;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using Utils;
using Utils.OutlinedObject;

namespace Shopkeepers
{
    public class Shopkeeper : NPCs.InteractableNPC
    {
        [SerializeField] private ShopkeeperAnimations animationsController;
        [SerializeField] private ShopkeeperSounds soundsController;
        [SerializeField] private ShopkeeperAI aiController;
        [SerializeField] private Rigidbody rb;
        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;
        [SerializeField] private LocalizationManagerSocket localizationManagerSocket;
        
        /// <summary>
        /// Items on offer: rebuilt by SpawnSellableItems, appended to by FillSellableItem, and
        /// searched by type when an item is taken.
        /// </summary>
        private List<SellableItem> _sellableItems = new();
        private bool _tookKuliokContent;
        [SerializeField] private Collider kuliokReceiveCollider;
        [SerializeField] private SkinnedMeshRenderer meshRenderer;
        [SerializeField] private Transform centerPoint;
        [SerializeField] private GameObject meshObject;
        [SerializeField] private LayerMask defaultLayer;
        [SerializeField] private LayerMask renderedAboveLayer;
        [SerializeField] private Outline bodyOutline;
        [SerializeField] private OutlineOnMouseOver outlineOnMouseOver;
        [SerializeField] private float destroyDelay;
        private bool _inInteraction;
        [SerializeField] private float rotateSpeed;
        [SerializeField] private Transform lookAtLevel;
        private bool _cantCancelInteraction;
        private GameObject _interactor;
        [SerializeField] private float interactionDistance;
        /// <summary>
        /// World Y of the bus floor, set on bus entry; ActivateInteraction snaps the body to it
        /// before freezing position.
        /// </summary>
        private float _floorYPos;
        private bool _isInBus;
        private BusUnit _busUnit;
        /// <summary>
        /// Slot i pairs with sellableItemsSpawnLocations[i]; a slot becomes null when a sold item
        /// has no optional factory to replace it.
        /// </summary>
        private List<SellableItemsFactory> _sellableItemsFactories;
        private bool _soldAnyItem;
        [SerializeField] private LayerMask busMask;
        /// <summary>
        /// Latches the first bus trigger, so later bus colliders neither re-parent the body nor
        /// spawn another shadow agent.
        /// </summary>
        private bool _busBehaviourSet;
        [SerializeField] private Transform[] sellableItemsSpawnLocations;
        [SerializeField] private GameObject itemInfoObj;
        [SerializeField] private TMP_Text levelTMP;
        [SerializeField] private TMP_Text itemInfoTMP;
        [SerializeField] private LocalizeStringEvent localizeLevelEvent;
        [SerializeField] private LocalizeStringEvent localizeItemNameEvent;
        [SerializeField] private LocalizeStringEvent localizeItemInfoEvent;
        private bool _forbidInteraction;

        public bool TookKuliokContent
        {
            get => _tookKuliokContent;
            set => _tookKuliokContent = value;
        }

        public SkinnedMeshRenderer MeshRenderer => meshRenderer;
        public Transform CenterPoint => centerPoint;
        public OutlineOnMouseOver OutlineOnMouseOver => outlineOnMouseOver;
        public bool IsOutlined => bodyOutline.enabled;
        public bool InInteraction => _inInteraction;
        public override Transform LookAtLevel => lookAtLevel;

        public bool CantCancelInteraction
        {
            get => _cantCancelInteraction;
            set => _cantCancelInteraction = value;
        }

        public override float InteractionDistance => interactionDistance;
        public bool IsInBus => _isInBus;
        public BusUnit BusUnit => _busUnit;
        public override bool IsSitting { get => false; set { } }
        public event Action OnEnteredBus;
        public List<SellableItem> SellableItems => _sellableItems;
        /// <summary>
        /// Builds a new filtered list on each read.
        /// </summary>
        public List<SellableItem> UnsoldItems => _sellableItems.Where(item => !item.IsSold).ToList();
        public List<SellableItemsFactory> SellableItemsFactories { get => _sellableItemsFactories; set => _sellableItemsFactories = value; }
        public bool SoldAnyItem { get => _soldAnyItem; set => _soldAnyItem = value; }

        /// <summary>
        /// Does nothing until the shopkeeper is in the bus, or once ForbidInteraction has run.
        /// </summary>
        public override void Interact(GameObject interactor)
        {
            if (!_isInBus)
            {
                return;
            }
            if (_forbidInteraction)
            {
                return;
            }
            _inInteraction = true;
            _interactor = interactor;
            shopkeeperManagerSocket.Instance.ActivateShopState(this);
            soundsController.PlayInteractSound();
            soundsController.PlayHmmSound();
        }

        private void Update()
        {
            if (_inInteraction)
            {
                if (_interactor != null)
                {
                    // Direction to the interactor with the vertical part removed. Example:
                    // shopkeeper at (0,0,0) and interactor at (3,2,4) give (3,0,4), which
                    // normalizes to (0.6,0,0.8).
                    var interactorPosWithoutY = _interactor.transform.position - new Vector3(transform.position.x,
                        _interactor.transform.position.y, transform.position.z);
                    interactorPosWithoutY.Normalize();
                    var from = transform.forward;
                    // Turns by at most rotateSpeed radians per second, with no change in length,
                    // so the body eases round instead of snapping.
                    var maxRadiansDelta = rotateSpeed * Time.deltaTime;
                    var rotateTowards = Vector3.RotateTowards(from, interactorPosWithoutY, maxRadiansDelta, 0f);
                    transform.rotation = Quaternion.LookRotation(rotateTowards);
                }

                // Checked every frame during an interaction and skipped in the tutorial. Sold goods
                // leave the list and the tickets renew, so a count of 1 means only the tickets are left.
                if (_sellableItems.Count == 1 && !shopkeeperManagerSocket.Instance.IsTutorial)
                {
                    SteamManager.Instance.UnlockAchievement("ACH_SHOPKEEPER_BUY_ALL");
                }
            }
        }

        /// <summary>
        /// Creates one item per factory at the matching spawn point, so there must be at least as
        /// many spawn locations as factories. Items start hidden, and ActivateInteraction attaches
        /// their outline handlers later.
        /// </summary>
        public void SpawnSellableItems()
        {
            _sellableItems = new List<SellableItem>();
            for (int i = 0; i < _sellableItemsFactories.Count; i++)
            {
                _sellableItems.Add(_sellableItemsFactories[i]
                    .CreateItem(sellableItemsSpawnLocations[i], InvokeOnItemTake));
            }

            HideItems();
        }

        /// <summary>
        /// Refills the slot of a sold item of the given type. The slot must hold a non-null factory
        /// of that type, because FindIndex returning -1 makes the indexer throw.
        /// </summary>
        public SellableItem FillSellableItem(SellableItemType itemType)
        {
            var factoryIndex =
                _sellableItemsFactories.FindIndex(factory => factory != null && factory.ItemType == itemType);
            // Cleared first: if the manager has no optional factory left, the slot stays null,
            // later searches skip it, and null is returned.
            _sellableItemsFactories[factoryIndex] = null;

            var optionalFactory = shopkeeperManagerSocket.Instance.GetAvailableOptionalFactory();

            if (optionalFactory == null)
            {
                return null;
            }

            _sellableItemsFactories[factoryIndex] = optionalFactory;
            var sellableItem = _sellableItemsFactories[factoryIndex]
                .CreateItem(sellableItemsSpawnLocations[factoryIndex], InvokeOnItemTake);
            // The new item is appended to the list; the caller has already taken the sold one
            // out of it.
            _sellableItems.Add(sellableItem);

            // This item is created after ActivateInteraction has subscribed the others, so it is
            // subscribed here; DeactivateInteraction unsubscribes it along with the rest of the
            // list.
            sellableItem.OnShowOutline += ShowItemInfoObj;
            sellableItem.OnHideOutline += HideItemInfoObj;
            return sellableItem;
        }

        /// <summary>
        /// Aligns the text left or centred, sets the localized name and info strings, refreshes the
        /// level string, then lets the item write its numbers.
        /// </summary>
        private void ShowItemInfoObj(SellableItem item, string nameTag, string infoTag, bool alignToLeft)
        {
            itemInfoObj.SetActive(true);
            itemInfoTMP.horizontalAlignment =
                alignToLeft ? HorizontalAlignmentOptions.Left : HorizontalAlignmentOptions.Center;
            localizeItemNameEvent.StringReference = localizationManagerSocket.Instance.GetSellableItemsString(nameTag);
            localizeItemInfoEvent.StringReference = localizationManagerSocket.Instance.GetSellableItemsString(infoTag);
            localizeLevelEvent.RefreshString();
            item.PutNumbersIntoInfoTMP(levelTMP, itemInfoTMP, false);
        }

        /// <summary>
        /// Hides the panel only when no item is outlined, so one item losing its outline while
        /// another keeps it leaves the panel up.
        /// </summary>
        private void HideItemInfoObj()
        {
            if (_sellableItems.All(it => !it.IsOutlined))
            {
                itemInfoObj.SetActive(false);
            }
        }

        public override void ActivateInteraction(GameObject interactor)
        {
            _inInteraction = true;
            _interactor = interactor;
            _sellableItems.ForEach(item => item.OnShowOutline += ShowItemInfoObj);
            _sellableItems.ForEach(item => item.OnHideOutline += HideItemInfoObj);
            localizationManagerSocket.Instance.OnLocaleChanged += OutlinedItemPutNumbers;
            animationsController.UnwrapHands();
            RenderUnsoldItems();
            // Turns a mask into a layer index by log2, which holds for a single-bit mask: a value
            // of 256 gives layer 8.
            meshObject.layer = Mathf.RoundToInt(Mathf.Log(renderedAboveLayer.value, 2));
            transform.position = new Vector3(transform.position.x, _floorYPos, transform.position.z);
            // Freezes position and Y rotation and zeroes the body's motion; Update still turns it
            // by setting transform.rotation directly.
            rb.constraints |= RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotationY;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            if (aiController.OwnAgent.enabled)
            {
                aiController.TurnOffOwnAgent();
            }

            aiController.TurnOffTieToShadowAgent();
        }

        public override void DeactivateInteraction()
        {
            _interactor = null;
            _inInteraction = false;
            // Removes only the bits added in ActivateInteraction and keeps any others; a
            // FreezePosition set by FreezeRbPosition is cleared as well.
            rb.constraints &= ~(RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotationY);
            _sellableItems.ForEach(item => item.OnShowOutline -= ShowItemInfoObj);
            _sellableItems.ForEach(item => item.OnHideOutline -= HideItemInfoObj);
            localizationManagerSocket.Instance.OnLocaleChanged -= OutlinedItemPutNumbers;
            // Hiding comes before renewal, so renewed items stay hidden until RenderUnsoldItems
            // runs at the next interaction.
            HideItems();
            RenewRenewableItems();
            itemInfoObj.SetActive(false);
            animationsController.WrapHands();
            meshObject.layer = Mathf.RoundToInt(Mathf.Log(defaultLayer.value, 2));
            if (aiController.OwnAgent.enabled)
            {
                aiController.TurnOnOwnAgent();
            }

            aiController.TurnOnTieToShadowAgent();
        }

        private void OnTriggerEnter(Collider other)
        {
            // Tests the collider's layer as a bit: an object on layer 9 passes when bit 512 is set
            // in busMask.
            if (!_busBehaviourSet && (busMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                _isInBus = true;
                OnEnteredBus?.Invoke();
                // The parent is set first because the floor height is converted from its local
                // space. Example: a parent at world Y 1.5 with no rotation or scale and a
                // BusStandOnYPos of 0.2 gives 1.7.
                transform.SetParent(other.transform.parent);
                _floorYPos = transform.parent
                    .TransformPoint(new Vector3(0f, shopkeeperManagerSocket.Instance.BusStandOnYPos, 0f)).y;
                aiController.SpawnShadowAgent();
                aiController.OwnAgent.enabled = false;
                aiController.SetBusBehaviour();
                _busBehaviourSet = true;
                // Null if the trigger has no BusUnit above it.
                _busUnit = other.GetComponentInParent<BusUnit>();
                StartCoroutine(shopkeeperManagerSocket.Instance.PlayAlertImageAnimation());
            }
        }

        /// <summary>
        /// Each item's render callback bounces its own price label, since the foreach variable is
        /// captured afresh on every pass.
        /// </summary>
        public void RenderUnsoldItems()
        {
            foreach (var item in UnsoldItems)
            {
                item.RenderItem(() => { item.PriceLabelAnimator.SetTrigger("Bounce"); });
            }
        }

        public void HideItems()
        {
            foreach (var item in _sellableItems)
            {
                item.HideItem();
            }
        }

        private void RenewRenewableItems()
        {
            foreach (var item in _sellableItems.Where(item => item.IsRenewable))
            {
                item.Renew();
            }
        }

        /// <summary>
        /// Waits, plays the shrink sound, scales to zero over 0.75 s and waits for that to finish,
        /// then removes the shadow agent and the shopkeeper.
        /// </summary>
        public IEnumerator RemoveShopkeeperWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            soundsController.PlayShrinkSound();
            yield return StartCoroutine(StaticUtils.ChangeScale(transform,
                Vector3.zero, 0.75f));
            aiController.DestroyShadowAgent();
            shopkeeperManagerSocket.Instance.RemoveShopkeeper();
        }

        /// <summary>
        /// Runs on this component, so removal stops if the object is deactivated or destroyed
        /// before it ends.
        /// </summary>
        public void RemoveShopkeeperWithDelayWrapper(float delay)
        {
            StartCoroutine(RemoveShopkeeperWithDelay(delay));
        }

        public void FreezeRbPosition()
        {
            rb.constraints |= RigidbodyConstraints.FreezePosition;
        }

        public void UnfreezeRbPosition()
        {
            rb.constraints &= ~RigidbodyConstraints.FreezePosition;
        }

        /// <summary>
        /// Take callback given to every factory. e must be SellableEventArgs, or the cast yields
        /// null and reading ItemType throws. The first listed item of that type, or null, goes to
        /// the manager.
        /// </summary>
        private void InvokeOnItemTake(object sender, EventArgs e)
        {
            var type = (e as SellableEventArgs).ItemType;
            shopkeeperManagerSocket.Instance.RaiseItemTakeEvent(e, _sellableItems.Find(item => item.ItemType == type));
        }

        /// <summary>
        /// Subscribed only during an interaction; on a locale change it rewrites the numbers of the
        /// outlined item, and does nothing if no item is outlined.
        /// </summary>
        private void OutlinedItemPutNumbers()
        {
            _sellableItems.Find(item => item.IsOutlined)?.PutNumbersIntoInfoTMP(levelTMP, itemInfoTMP, true);
        }

        /// <summary>
        /// One-way: nothing here clears it, and only Interact checks it.
        /// </summary>
        public void ForbidInteraction()
        {
            _forbidInteraction = true;
        }

        public void StartWaitAndDisappear()
        {
            StartCoroutine(aiController.WaitAndDisappear());
        }

        public void TurnOnKuliokReceiveCollider()
        {
            kuliokReceiveCollider.enabled = true;
        }

        public void TurnOffKuliokReceiveCollider()
        {
            kuliokReceiveCollider.enabled = false;
        }

        private void OnDestroy()
        {
            _isInBus = false;
        }
    }
}

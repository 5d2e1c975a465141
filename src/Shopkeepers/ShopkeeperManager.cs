using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bus;
using Bus.Stops;
using Handing.Shop.SellableItems;
using Shop.Consumables;
using StateControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Shopkeepers
{
    /// <summary>
    /// Spawns the travelling shopkeeper at a stop, picks the goods it sells, switches the player
    /// into and out of the shop state, shows its stay timer and removes it again. Purchase flags of
    /// one-time items live here and hand the bought consumable to the consumables manager.
    /// </summary>
    public class ShopkeeperManager : MonoBehaviour, IShopkeeperManager
    {
        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;
        [SerializeField] private ConsumablesManagerSocket consumablesManagerSocket;
        [SerializeField] private StateController stateController;
        [SerializeField] private RouteController routeController;

        [SerializeField] private GameObject shopkeeperPrefab;
        /// <summary>
        /// The static copy of the bus the shopkeeper's shadow agent walks on.
        /// </summary>
        [SerializeField] private GameObject shadowBus;
        [SerializeField] private Transform[] shopkeeperTargetLocations;
        [SerializeField] private float busStandOnYPos;

        /// <summary>
        /// Every factory the shopkeeper may sell from. Non-optional ones are always offered (while
        /// available); the other slots are filled at random from the optional ones.
        /// </summary>
        [SerializeField] private SellableItemsFactory[] sellableItemsFactories;
        [SerializeField] private int sellableItemsSlots;
        [SerializeField] private float priceMultiplier = 1f;

        [SerializeField] private float busStopTime;
        /// <summary>
        /// Seconds the shopkeeper stays aboard once the bus leaves its stop; -1 means it stays.
        /// </summary>
        [SerializeField] private float shopkeeperStayTime;
        [SerializeField] private bool isTutorial;
        [SerializeField] private bool isEndless;

        [SerializeField] private GameObject shopkeeperTimeUI;
        [SerializeField] private TMP_Text shopkeeperTimeTMP;
        [SerializeField] private Image alertImage;
        [SerializeField] private float alertAnimationDuration;

        private Shopkeeper _shopkeeperInBus;
        private Shopkeeper _shopkeeperInShop;
        /// <summary>
        /// Shopkeepers still aboard when a newer one was spawned (stops in a row), oldest first.
        /// </summary>
        private readonly List<Shopkeeper> _earlierShopkeepers = new List<Shopkeeper>();

        private bool _xrayGlassesPurchased;
        private bool _inspectorHammerPurchased;
        private bool _ticketsGrenadePurchased;
        private bool _perfumePurchased;
        private bool _mopPurchased;
        private bool _wipePurchased;
        private bool _quantumTapePurchased;
        private bool _fanPurchased;
        private bool _waterPumpPurchased;

        public event Action OnShopkeeperRemoved;
        public event EventHandler<SellableEventArgs> OnSellableItemTake;

        /// <summary>
        /// The shopkeeper of the current visit, from its spawn at the stop until it is removed; while
        /// the player shops, the one he shops with (a later one may board meanwhile).
        /// </summary>
        public Shopkeeper ShopkeeperInBus => _shopkeeperInShop != null ? _shopkeeperInShop : _shopkeeperInBus;
        public float BusStopTime => busStopTime;
        public float ShopkeeperStayTime => shopkeeperStayTime;
        public Transform[] ShopkeeperTargetLocations => shopkeeperTargetLocations;
        public int SellableItemsSlots => sellableItemsSlots;
        public float BusStandOnYPos => busStandOnYPos;
        public bool IsTutorial => isTutorial;
        public bool IsEndless => isEndless;

        public float PriceMultiplier
        {
            get => priceMultiplier;
            set => priceMultiplier = value;
        }

        public bool XrayGlassesPurchased
        {
            get => _xrayGlassesPurchased;
            set => SetPurchased(ref _xrayGlassesPurchased, value, c => c.ObtainXrayGlasses(), c => c.UnobtainXrayGlasses());
        }

        public bool InspectorHammerPurchased
        {
            get => _inspectorHammerPurchased;
            set => SetPurchased(ref _inspectorHammerPurchased, value, c => c.ObtainInspectorHammer(), c => c.UnobtainInspectorHammer());
        }

        public bool TicketsGrenadePurchased
        {
            get => _ticketsGrenadePurchased;
            set => SetPurchased(ref _ticketsGrenadePurchased, value, c => c.ObtainTicketsGrenade(), c => c.UnobtainTicketsGrenade());
        }

        public bool PerfumePurchased
        {
            get => _perfumePurchased;
            set => SetPurchased(ref _perfumePurchased, value, c => c.ObtainPerfume(), c => c.UnobtainPerfume());
        }

        public bool MopPurchased
        {
            get => _mopPurchased;
            set => SetPurchased(ref _mopPurchased, value, c => c.ObtainMop(), c => c.UnobtainMop());
        }

        public bool WipePurchased
        {
            get => _wipePurchased;
            set => SetPurchased(ref _wipePurchased, value, c => c.ObtainWipe(), c => c.UnobtainWipe());
        }

        public bool QuantumTapePurchased
        {
            get => _quantumTapePurchased;
            set => SetPurchased(ref _quantumTapePurchased, value, c => c.ObtainQuantumTape(), c => c.UnobtainQuantumTape());
        }

        public bool FanPurchased
        {
            get => _fanPurchased;
            set => SetPurchased(ref _fanPurchased, value, c => c.ObtainFan(), c => c.UnobtainFan());
        }

        public bool WaterPumpPurchased
        {
            get => _waterPumpPurchased;
            set => SetPurchased(ref _waterPumpPurchased, value, c => c.ObtainWaterPump(), c => c.UnobtainWaterPump());
        }

        private void Awake()
        {
            shopkeeperManagerSocket.Instance = this;
        }

        /// <summary>
        /// Without a position the shopkeeper appears at the stop (or at this manager when there is
        /// no stop either); with a stop it faces the way the stop faces.
        /// </summary>
        public GameObject SpawnShopkeeper(Vector3? spawnPos = null, BusStop startBusStop = null)
        {
            var position = spawnPos ?? (startBusStop != null ? startBusStop.transform.position : transform.position);
            var rotation = startBusStop != null ? Quaternion.LookRotation(startBusStop.transform.forward) : Quaternion.identity;

            var shopkeeperObject = Instantiate(shopkeeperPrefab, position, rotation);
            var shopkeeper = shopkeeperObject.GetComponent<Shopkeeper>();
            // The shadow bus must be known before the shopkeeper boards and spawns its shadow agent.
            shopkeeperObject.GetComponent<ShopkeeperAI>().ShadowBus = shadowBus;

            shopkeeper.SellableItemsFactories = ChooseFactories();
            shopkeeper.SpawnSellableItems();

            if (_shopkeeperInBus != null)
                _earlierShopkeepers.Add(_shopkeeperInBus);
            _shopkeeperInBus = shopkeeper;
            return shopkeeperObject;
        }

        /// <summary>
        /// Pauses both the bus stop countdown and the shopkeeper's stay while the player shops.
        /// </summary>
        public void ActivateShopState(Shopkeeper shopkeeper)
        {
            _shopkeeperInShop = shopkeeper;
            if (routeController)
                routeController.PauseStopCoroutine();
            shopkeeper.GetComponent<ShopkeeperAI>().PauseWaitCoroutine();

            stateController.ChangeState(States.ShopState, shopkeeper);
        }

        /// <summary>
        /// Ends the shop state if the player is shopping; otherwise it does nothing, so the
        /// shopkeeper's timeout can't pull the player out of another interaction.
        /// </summary>
        public void ActivateRegularState()
        {
            if (_shopkeeperInShop == null)
                return;

            var shopkeeper = _shopkeeperInShop;
            _shopkeeperInShop = null;
            shopkeeper.DeactivateInteraction();
            if (routeController)
                routeController.ResumeStopCoroutine();
            shopkeeper.GetComponent<ShopkeeperAI>().ResumeWaitCoroutine();

            stateController.ChangeState(States.RegularState);
        }

        /// <summary>
        /// Removes the shopkeeper whose stay ran out: he has shrunk away before asking (otherwise the
        /// earliest one aboard goes). The stay timer and the routebar alert belong to the latest one.
        /// </summary>
        public void RemoveShopkeeper()
        {
            var aboard = _earlierShopkeepers.Append(_shopkeeperInBus).Where(k => k != null).ToList();
            var leaving = aboard.FirstOrDefault(k => k.transform.localScale == Vector3.zero) ?? aboard.FirstOrDefault();
            if (leaving == null)
                return;
            _earlierShopkeepers.Remove(leaving);

            if (_shopkeeperInShop == leaving)
                ActivateRegularState();

            leaving.GetComponent<ShopkeeperAI>().DestroyShadowAgent();
            Destroy(leaving.gameObject);
            if (leaving != _shopkeeperInBus)
                return;

            // An earlier one still aboard is the shopkeeper of the visit again.
            _shopkeeperInBus = _earlierShopkeepers.LastOrDefault(k => k != null);
            _earlierShopkeepers.Remove(_shopkeeperInBus);
            if (_shopkeeperInBus != null)
                return;
            HideUI();

            OnShopkeeperRemoved?.Invoke();
        }

        /// <summary>
        /// A random optional factory that still has something to sell and is not already on the
        /// shopkeeper's counter; null when there is none.
        /// </summary>
        public SellableItemsFactory GetAvailableOptionalFactory()
        {
            return GetAvailableOptionalFactory(ShopkeeperInBus != null ? ShopkeeperInBus.SellableItemsFactories : null);
        }

        private SellableItemsFactory GetAvailableOptionalFactory(List<SellableItemsFactory> taken)
        {
            var candidates = sellableItemsFactories
                .Where(f => IsOptional(f) && IsAvailable(f) && (taken == null || !taken.Contains(f)))
                .ToList();

            return candidates.Count == 0 ? null : candidates[Random.Range(0, candidates.Count)];
        }

        private List<SellableItemsFactory> ChooseFactories()
        {
            var chosen = sellableItemsFactories
                .Where(f => !IsOptional(f) && IsAvailable(f))
                .Take(sellableItemsSlots)
                .ToList();

            while (chosen.Count < sellableItemsSlots)
            {
                var factory = GetAvailableOptionalFactory(chosen);
                if (factory == null)
                    break;
                chosen.Add(factory);
            }

            return chosen;
        }

        private bool IsOptional(SellableItemsFactory factory) =>
            isEndless ? factory.IsOptionalToSellInEndless : factory.IsOptionalToSell;

        private static bool IsAvailable(SellableItemsFactory factory) =>
            factory != null && !factory.IsMaxLevel && !factory.IsOneAndPurchased;

        public void RaiseItemTakeEvent(EventArgs e, SellableItem item)
        {
            OnSellableItemTake?.Invoke(item, e as SellableEventArgs);
        }

        /// <summary>
        /// A shopkeeper that stays for good (-1) gets no timer.
        /// </summary>
        public void ActivateShopkeeperTimeUI()
        {
            if (shopkeeperStayTime < 0)
                return;

            shopkeeperTimeUI.SetActive(true);
            UpdateShopkeeperTime(shopkeeperStayTime);
        }

        public void UpdateShopkeeperTime(float time)
        {
            shopkeeperTimeTMP.text = Mathf.CeilToInt(time).ToString();
        }

        public void HideUI()
        {
            if (shopkeeperTimeUI)
                shopkeeperTimeUI.SetActive(false);
        }

        /// <summary>
        /// Pops the alert icon in, pulses it for alertAnimationDuration and pops it out.
        /// </summary>
        public IEnumerator PlayAlertImageAnimation() => Utils.StaticUtils.PulseAlert(alertImage.transform, alertAnimationDuration);

        /// <summary>
        /// Buying a one-time item hands it to the consumables manager; clearing the flag (a new
        /// run, or the endless grenade being thrown) takes it away again. Only real changes count.
        /// </summary>
        private void SetPurchased(ref bool flag, bool value, Action<IConsumablesManager> obtain, Action<IConsumablesManager> unobtain)
        {
            if (flag == value)
                return;

            flag = value;
            var consumables = consumablesManagerSocket != null ? consumablesManagerSocket.Instance : null;
            if (consumables == null)
                return;

            if (value)
                obtain(consumables);
            else
                unobtain(consumables);
        }
    }
}

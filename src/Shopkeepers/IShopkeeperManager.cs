/*
 * Declares what the shopkeeper's manager must provide: spawning and removing the one shopkeeper,
 * reporting which one is in the bus, switching between regular and shop state, passing on
 * item-take events, and holding the shop's timing, price and purchase flags.
 */
using System;
using System.Collections;
using Bus.Stops;
using Handing.Shop.SellableItems;
using UnityEngine;

namespace Shopkeepers
{
    public interface IShopkeeperManager
    {
        GameObject SpawnShopkeeper(Vector3? spawnPos = null, BusStop startBusStop = null);
        Shopkeeper ShopkeeperInBus { get; }
        /// <summary>
        /// Default body that implementers need not supply: false whenever no shopkeeper is in the
        /// bus.
        /// </summary>
        bool ShopkeeperInInteraction => ShopkeeperInBus != null && ShopkeeperInBus.InInteraction;
        event Action OnShopkeeperRemoved;
        float BusStopTime { get; }
        float ShopkeeperStayTime { get; }
        Transform[] ShopkeeperTargetLocations { get; }
        SellableItemsFactory GetAvailableOptionalFactory();
        void ActivateRegularState();
        void ActivateShopState(Shopkeeper shopkeeper);
        void RemoveShopkeeper();
        int SellableItemsSlots { get; }
        float BusStandOnYPos { get; }
        event EventHandler<SellableEventArgs> OnSellableItemTake;
        /// <summary>
        /// Shopkeeper calls this from each item's take callback, passing the original event args
        /// and the matching item from its list.
        /// </summary>
        void RaiseItemTakeEvent(EventArgs e, SellableItem item);
        void UpdateShopkeeperTime(float time);
        void ActivateShopkeeperTimeUI();
        void HideUI();
        float PriceMultiplier { get; set; }
        IEnumerator PlayAlertImageAnimation();
        bool IsTutorial { get; }
        bool IsEndless { get; }
        bool XrayGlassesPurchased { get; set; }
        bool InspectorHammerPurchased { get; set; }
        bool TicketsGrenadePurchased { get; set; }
        bool PerfumePurchased { get; set; }
        bool MopPurchased { get; set; }
        bool WipePurchased { get; set; }
        bool QuantumTapePurchased { get; set; }
        bool FanPurchased { get; set; }
        bool WaterPumpPurchased { get; set; }
    }
}

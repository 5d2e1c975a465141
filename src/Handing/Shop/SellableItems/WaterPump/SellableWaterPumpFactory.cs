/*
 * Factory for the water pump item, spawning it under the spawn point and reading or clearing the
 * purchased flag that the pump's Apply sets.
 */
using System;
using UnityEngine;

namespace Handing.Shop.SellableItems.WaterPump {

    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable WaterPump Factory")]
    public class SellableWaterPumpFactory : SellableItemsFactory {

        public override bool IsMaxLevel => false;
        public override bool IsOneAndPurchased => shopkeeperManagerSocket.Instance.WaterPumpPurchased;

        [SerializeField] private Shopkeepers.ShopkeeperManagerSocket shopkeeperManagerSocket;

        /// <summary>
        /// The spawned item is parented to spawnLocation with the prefab's local offsets, and the
        /// handler, when given, is subscribed to its taken event.
        /// </summary>
        public override SellableItem CreateItem(Transform spawnLocation,
                    EventHandler<EventArgs> handler = null) {
            var sellableItem = Instantiate(itemPrefab, spawnLocation)
                .GetComponent<SellableWaterPump>();
            sellableItem.transform.SetParent(spawnLocation);
            sellableItem.ItemTaken += handler;
            return sellableItem;
        }

        public override void ResetLevel() {}

        public override void UnsellItem() {
            shopkeeperManagerSocket.Instance.WaterPumpPurchased = false;
        }
    }
}

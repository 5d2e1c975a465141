/*
 * Factory for the wipe item. IsOneAndPurchased and UnsellItem read and clear the same manager flag
 * that the wipe's Apply sets, so unselling undoes the purchase.
 */
using System;
using UnityEngine;

namespace Handing.Shop.SellableItems.Wipe {

    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable Wipe Factory")]
    public class SellableWipeFactory : SellableItemsFactory {

        public override bool IsMaxLevel => false;
        public override bool IsOneAndPurchased => shopkeeperManagerSocket.Instance.WipePurchased;

        [SerializeField] private Shopkeepers.ShopkeeperManagerSocket shopkeeperManagerSocket;

        /// <summary>
        /// Spawns the prefab as a child of spawnLocation and returns its SellableWipe component
        /// with the handler attached.
        /// </summary>
        public override SellableItem CreateItem(Transform spawnLocation,
                    EventHandler<EventArgs> handler = null) {
            var sellableItem = Instantiate(itemPrefab, spawnLocation)
                .GetComponent<SellableWipe>();
            sellableItem.transform.SetParent(spawnLocation);
            sellableItem.ItemTaken += handler;
            return sellableItem;
        }

        public override void ResetLevel() {}

        public override void UnsellItem() {
            shopkeeperManagerSocket.Instance.WipePurchased = false;
        }
    }
}

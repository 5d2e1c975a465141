/*
 * Factory for the XrayGlasses item, tied to the manager's XrayGlassesPurchased flag for its
 * purchase state and for unselling.
 */
using System;
using UnityEngine;

namespace Handing.Shop.SellableItems.XrayGlasses {

    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable XrayGlasses Factory")]
    public class SellableXrayGlassesFactory : SellableItemsFactory {

        public override bool IsMaxLevel => false;
        public override bool IsOneAndPurchased => shopkeeperManagerSocket.Instance.XrayGlassesPurchased;

        [SerializeField] private Shopkeepers.ShopkeeperManagerSocket shopkeeperManagerSocket;

        public override SellableItem CreateItem(Transform spawnLocation,
                    EventHandler<EventArgs> handler = null) {
            // Unlike the other factories, it spawns at the spawn point's world position with
            // identity rotation, and SetParent keeps that world pose, so the item does not take
            // the spawn point's rotation.
            var sellableItem = Instantiate(itemPrefab, spawnLocation.position,
                Quaternion.identity)
                .GetComponent<SellableXrayGlasses>();
            sellableItem.transform.SetParent(spawnLocation);
            sellableItem.ItemTaken += handler;
            return sellableItem;
        }

        public override void ResetLevel() {}

        public override void UnsellItem() {
            shopkeeperManagerSocket.Instance.XrayGlassesPurchased = false;
        }
    }
}

/*
 * Factory for the tickets grenade item. It spawns the prefab under the spawn point, and its
 * purchase state is the manager flag that the item's Apply sets and UnsellItem clears.
 */
using System;
using UnityEngine;

namespace Handing.Shop.SellableItems.TicketsGrenade {

    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable TicketsGrenade Factory")]
    public class SellableTicketsGrenadeFactory : SellableItemsFactory {

        /// <summary>
        /// Single-level item, so it never reports a maximum level.
        /// </summary>
        public override bool IsMaxLevel => false;
        public override bool IsOneAndPurchased => shopkeeperManagerSocket.Instance.TicketsGrenadePurchased;

        [SerializeField] private Shopkeepers.ShopkeeperManagerSocket shopkeeperManagerSocket;

        /// <summary>
        /// The prefab's own position and rotation are applied relative to the spawn point, and a
        /// null handler adds no subscriber.
        /// </summary>
        public override SellableItem CreateItem(Transform spawnLocation,
                    EventHandler<EventArgs> handler = null) {
            var sellableItem = Instantiate(itemPrefab, spawnLocation)
                .GetComponent<SellableTicketsGrenade>();
            sellableItem.transform.SetParent(spawnLocation);
            sellableItem.ItemTaken += handler;
            return sellableItem;
        }

        public override void ResetLevel() {
            
        }

        public override void UnsellItem() {
            shopkeeperManagerSocket.Instance.TicketsGrenadePurchased = false;
        }
    }
}

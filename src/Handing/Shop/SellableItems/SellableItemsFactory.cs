/*
 * Asset base that spawns one kind of sellable item and reports or undoes its purchase state;
 * CreateItem subscribes the given handler to the new item's taken event.
 */
using System;
using UnityEngine;

namespace Handing.Shop.SellableItems {
    public abstract class SellableItemsFactory : ScriptableObject {

        public Shopkeepers.SellableItemType ItemType => itemType;
        public abstract bool IsMaxLevel { get; }
        public bool IsOptionalToSell => isOptionalToSell;
        public bool IsOptionalToSellInEndless => isOptionalToSellInEndless;
        /// <summary>
        /// True for a single-purchase item already bought, read from the flag that the item's Apply
        /// sets.
        /// </summary>
        public abstract bool IsOneAndPurchased { get; }

        [SerializeField] protected GameObject itemPrefab;
        [SerializeField] protected Shopkeepers.SellableItemType itemType;
        [SerializeField] protected bool isOptionalToSell;
        [SerializeField] protected bool isOptionalToSellInEndless;

        public abstract SellableItem CreateItem(Transform spawnLocation,
                    EventHandler<EventArgs> handler = null);

        public abstract void ResetLevel();

        public abstract void UnsellItem();
    }
}

/*
 * Event data carrying only the sellable item type, which the shop uses to find the taken item
 * again.
 */
using System;
using Shopkeepers;

namespace Handing.Shop.SellableItems {
    public class SellableEventArgs : EventArgs {

        public SellableItemType ItemType { get; }

        public SellableEventArgs(SellableItemType itemType) {
            ItemType = itemType;
        }
    }
}

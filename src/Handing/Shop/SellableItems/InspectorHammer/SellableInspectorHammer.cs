/*
 * Buying sets the shopkeeper manager's hammer flag, which SellableInspectorHammerFactory reads to
 * stop offering the hammer.
 */
using UnityEngine;

namespace Handing.Shop.SellableItems.InspectorHammer
{
    public class SellableInspectorHammer : SellableItem
    {
        public override void Apply()
        {
            shopkeeperManagerSocket.Instance.InspectorHammerPurchased = true;
        }
    }
}

/*
 * Buying sets the shopkeeper manager's mop flag, which SellableMopFactory reads to stop offering
 * the mop.
 */
using UnityEngine;

namespace Handing.Shop.SellableItems.Mop
{
    public class SellableMop : SellableItem
    {
        public override void Apply()
        {
            shopkeeperManagerSocket.Instance.MopPurchased = true;
        }
    }
}

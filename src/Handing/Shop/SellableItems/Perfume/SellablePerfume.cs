/*
 * Buying sets the shopkeeper manager's perfume flag, which SellablePerfumeFactory reads to stop
 * offering the perfume.
 */
using UnityEngine;

namespace Handing.Shop.SellableItems.Perfume
{
    public class SellablePerfume : SellableItem
    {
        public override void Apply()
        {
            shopkeeperManagerSocket.Instance.PerfumePurchased = true;
        }
    }
}

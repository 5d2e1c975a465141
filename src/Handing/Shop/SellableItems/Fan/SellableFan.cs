/*
 * Buying this item sets the shopkeeper manager's shared FanPurchased flag.
 */
namespace Handing.Shop.SellableItems.Fan
{
    public class SellableFan : SellableItem
    {

        public override void Apply()
        {
            shopkeeperManagerSocket.Instance.FanPurchased = true;
        }
    }
}

/*
 * Sold item whose Apply marks the wipe as purchased.
 */
namespace Handing.Shop.SellableItems.Wipe {
    public class SellableWipe : SellableItem {

        public override void Apply() {
            shopkeeperManagerSocket.Instance.WipePurchased = true;
        }
    }
}

/*
 * Sold item whose Apply sets XrayGlassesPurchased on the shopkeeper manager.
 */
namespace Handing.Shop.SellableItems.XrayGlasses {
    public class SellableXrayGlasses : SellableItem {

        public override void Apply() {
            shopkeeperManagerSocket.Instance.XrayGlassesPurchased = true;
        }
    }
}

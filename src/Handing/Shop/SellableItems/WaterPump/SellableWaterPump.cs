/*
 * Sold item whose Apply marks the water pump as purchased.
 */
namespace Handing.Shop.SellableItems.WaterPump {
    public class SellableWaterPump : SellableItem {

        public override void Apply() {
            shopkeeperManagerSocket.Instance.WaterPumpPurchased = true;
        }
    }
}

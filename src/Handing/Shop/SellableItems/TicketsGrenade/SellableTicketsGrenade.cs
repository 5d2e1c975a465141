/*
 * Sold item whose Apply marks the tickets grenade as purchased on the shopkeeper manager.
 */
namespace Handing.Shop.SellableItems.TicketsGrenade {
    public class SellableTicketsGrenade : SellableItem {

        public override void Apply() {
            shopkeeperManagerSocket.Instance.TicketsGrenadePurchased = true;
        }
    }
}

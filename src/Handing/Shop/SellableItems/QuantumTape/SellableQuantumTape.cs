/*
 * Buying sets the shopkeeper manager's quantum tape flag, which SellableQuantumTapeFactory reads
 * to stop offering the tape.
 */
namespace Handing.Shop.SellableItems.QuantumTape
{
    public class SellableQuantumTape : SellableItem
    {
        public override void Apply()
        {
            shopkeeperManagerSocket.Instance.QuantumTapePurchased = true;
        }
    }
}

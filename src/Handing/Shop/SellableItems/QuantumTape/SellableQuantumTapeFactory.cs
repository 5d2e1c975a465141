/*
 * Creates the quantum tape shop item and reports it as sold out while the shopkeeper manager's
 * quantum tape flag is set. UnsellItem clears that flag. The tape has no levels, so ResetLevel
 * does nothing.
 */
using System;
using Shopkeepers;
using UnityEngine;

namespace Handing.Shop.SellableItems.QuantumTape
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable QuantumTape Factory", order = 0)]
    public class SellableQuantumTapeFactory : SellableItemsFactory
    {
        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;
        
        public override bool IsMaxLevel => false;
        public override bool IsOneAndPurchased => shopkeeperManagerSocket.Instance.QuantumTapePurchased;
        
        public override SellableItem CreateItem(Transform spawnLocation, EventHandler<EventArgs> handler = null)
        {
            // itemPrefab must carry a SellableQuantumTape component, or item is null and the next
            // line throws.
            var item = Instantiate(itemPrefab, spawnLocation).GetComponent<SellableQuantumTape>();
            item.transform.SetParent(spawnLocation);
            item.ItemTaken += handler;
            return item;
        }
        public override void ResetLevel()
        {
        }

        public override void UnsellItem()
        {
            shopkeeperManagerSocket.Instance.QuantumTapePurchased = false;
        }
    }
}

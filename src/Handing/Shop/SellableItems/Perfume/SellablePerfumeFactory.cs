/*
 * Creates the perfume shop item and reports it as sold out while the shopkeeper manager's perfume
 * flag is set. UnsellItem clears that flag. The perfume has no levels, so ResetLevel does nothing.
 */
using Shopkeepers;
using UnityEngine;

namespace Handing.Shop.SellableItems.Perfume
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable Perfume Factory", order = 0)]
    public class SellablePerfumeFactory : SellableItemsFactory
    {
        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;
        
        public override bool IsMaxLevel => false;
        public override bool IsOneAndPurchased => shopkeeperManagerSocket.Instance.PerfumePurchased;

        public override SellableItem CreateItem(Transform spawnLocation, System.EventHandler<System.EventArgs> handler = null)
        {
            // itemPrefab must carry a SellablePerfume component, or item is null and the next line
            // throws.
            var item = Instantiate(itemPrefab, spawnLocation).GetComponent<SellablePerfume>();
            item.transform.SetParent(spawnLocation);
            item.ItemTaken += handler;
            return item;
        }

        public override void ResetLevel()
        {
        }

        public override void UnsellItem()
        {
            shopkeeperManagerSocket.Instance.PerfumePurchased = false;
        }
    }
}

/*
 * Creates the mop shop item and reports it as sold out while the shopkeeper manager's mop flag is
 * set. UnsellItem clears that flag. The mop has no levels, so IsMaxLevel is always false and
 * ResetLevel does nothing.
 */
using Shopkeepers;
using UnityEngine;

namespace Handing.Shop.SellableItems.Mop
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable Mop Factory", order = 0)]
    public class SellableMopFactory : SellableItemsFactory
    {
        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;
        public override bool IsMaxLevel => false;
        public override bool IsOneAndPurchased => shopkeeperManagerSocket.Instance.MopPurchased;
        public override SellableItem CreateItem(Transform spawnLocation, System.EventHandler<System.EventArgs> handler = null)
        {
            // itemPrefab must carry a SellableMop component; otherwise GetComponent returns null
            // and the next line throws.
            SellableMop sellableMop = Instantiate(itemPrefab, spawnLocation).GetComponent<SellableMop>();
            sellableMop.transform.SetParent(spawnLocation);
            sellableMop.ItemTaken += handler;
            return sellableMop;
        }
        public override void ResetLevel()
        {
        }
        public override void UnsellItem()
        {
            shopkeeperManagerSocket.Instance.MopPurchased = false;
        }
    }
}

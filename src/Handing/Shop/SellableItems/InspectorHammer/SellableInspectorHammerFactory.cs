/*
 * Creates the hammer shop item and reports it as sold out while the shopkeeper manager's hammer
 * flag is set. UnsellItem clears that flag. The hammer has no levels, so ResetLevel does nothing.
 */
using Shopkeepers;
using UnityEngine;

namespace Handing.Shop.SellableItems.InspectorHammer
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable InspectorHammer Factory", order = 0)]
    public class SellableInspectorHammerFactory : SellableItemsFactory
    {
        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;
        
        /// <summary>
        /// A one-off item never reaches a maximum level; IsOneAndPurchased is what keeps it from
        /// being offered again.
        /// </summary>
        public override bool IsMaxLevel => false;
        public override bool IsOneAndPurchased => shopkeeperManagerSocket.Instance.InspectorHammerPurchased;

        /// <summary>
        /// itemPrefab must carry a SellableInspectorHammer component. A null handler leaves
        /// ItemTaken without a subscriber.
        /// </summary>
        public override SellableItem CreateItem(Transform spawnLocation, System.EventHandler<System.EventArgs> handler = null)
        {
            SellableInspectorHammer sellableInspectorHammer =
                Instantiate(itemPrefab, spawnLocation).GetComponent<SellableInspectorHammer>();
            sellableInspectorHammer.transform.SetParent(spawnLocation);
            sellableInspectorHammer.ItemTaken += handler;
            return sellableInspectorHammer;
        }
        public override void ResetLevel()
        {
        }

        public override void UnsellItem()
        {
            shopkeeperManagerSocket.Instance.InspectorHammerPurchased = false;
        }
    }
}

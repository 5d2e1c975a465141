/*
 * A ScriptableObject factory that spawns fan shop items under a spawn point. The fan is a one-time
 * purchase whose state lives only in the shopkeeper manager's FanPurchased flag. SellableFan sets
 * that flag and UnsellItem clears it.
 */
using System;
using Shopkeepers;
using UnityEngine;

namespace Handing.Shop.SellableItems.Fan
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable Fan Factory",
        order = 0)]
    public class SellableFanFactory : SellableItemsFactory
    {
        [SerializeField] private ShopkeeperManagerSocket shopkeeperManagerSocket;

        /// <summary>
        /// The fan has no levels, so its availability rests only on IsOneAndPurchased.
        /// </summary>
        public override bool IsMaxLevel => false;
        public override bool IsOneAndPurchased => shopkeeperManagerSocket.Instance.FanPurchased;

        public override SellableItem CreateItem(Transform spawnLocation, EventHandler<EventArgs> handler = null)
        {
            var item = Instantiate(itemPrefab, spawnLocation).GetComponent<SellableFan>();
            item.transform.SetParent(spawnLocation);

            // The handler defaults to null, and adding a null delegate leaves the event unchanged.
            item.ItemTaken += handler;

            return item;
        }

        public override void ResetLevel()
        {
        }

        public override void UnsellItem()
        {
            shopkeeperManagerSocket.Instance.FanPurchased = false;
        }
    }
}

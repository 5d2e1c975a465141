/*
 * Builds the next lucky charm offer from an ordered array of level assets. It reads the current
 * level from the balance manager on every call instead of keeping its own reference. The balance
 * manager must already hold one of these assets, or First throws. CreateItem must not run while
 * IsMaxLevel is true, because the next index would then be past the end. ResetLevel sets the first
 * level.
 */
using System;
using System.Linq;
using Balance;
using UnityEngine;

namespace Handing.Shop.SellableItems.LuckyCharmUpgrade
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable LuckyCharmUpgrade Factory", order = 0)]
    public class SellableLuckyCharmUpgradeFactory : SellableItemsFactory
    {
        [SerializeField] private BalanceManagerSocket balanceManagerSocket;
        
        [SerializeField] private LuckyCharmLevelStrategy[] luckyCharmLevelStrategies;

        public override bool IsMaxLevel => balanceManagerSocket.Instance.LuckyCharmLevelStrategy ==
                                           luckyCharmLevelStrategies.Last();
        public override bool IsOneAndPurchased => false;

        public override SellableItem CreateItem(Transform spawnLocation, EventHandler<EventArgs> handler = null)
        {
            var item = Instantiate(itemPrefab, spawnLocation).GetComponent<SellableLuckyCharmUpgrade>();
            item.transform.SetParent(spawnLocation);
            item.ItemTaken += handler;

            var currentStrategy = luckyCharmLevelStrategies.First(strategy =>
                strategy == balanceManagerSocket.Instance.LuckyCharmLevelStrategy);

            // PrevLevelStrategy receives the current level and LevelStrategy receives the one
            // after it. For example, a current index of 0 offers index 1.
            item.PrevLevelStrategy = balanceManagerSocket.Instance.LuckyCharmLevelStrategy;
            item.LevelStrategy = luckyCharmLevelStrategies[Array.IndexOf(luckyCharmLevelStrategies, currentStrategy) + 1];
            
            return item;
        }

        public override void ResetLevel()
        {
            balanceManagerSocket.Instance.SetLuckyCharmLevelStrategy(luckyCharmLevelStrategies.First());
        }

        public override void UnsellItem()
        {
        }
    }
}

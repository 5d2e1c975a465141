/*
 * Builds the next leg upgrade offer from an ordered array of level assets, using the LegAttack's
 * current level to pick the one after it. LegAttack must be assigned before IsMaxLevel or
 * CreateItem is used. A later assignment is also forwarded to the most recently created item.
 * ResetLevel puts the attack back on the first level.
 */
using System;
using System.Linq;
using Player.Leg;
using UnityEngine;

namespace Handing.Shop.SellableItems.LegUpgrade
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable LegUpgrade Factory", order = 0)]
    public class SellableLegUpgradeFactory : SellableItemsFactory
    {
        /// <summary>
        /// Only the latest item is kept, so earlier items do not receive a LegAttack assigned
        /// later.
        /// </summary>
        private SellableLegUpgrade _cachedItem;
        private LegAttack _legAttack;

        [SerializeField] private LegLevelStrategy[] legLevelStrategies;

        public LegAttack LegAttack
        {
            set
            {
                _legAttack = value;

                if (_cachedItem != null)
                {
                    _cachedItem.LegAttack = _legAttack;
                }
            }
        }

        public override bool IsMaxLevel => _legAttack.LevelStrategy == legLevelStrategies.Last();
        public override bool IsOneAndPurchased => false;

        public override SellableItem CreateItem(Transform spawnLocation, EventHandler<EventArgs> handler = null)
        {
            var item = Instantiate(itemPrefab, spawnLocation).GetComponent<SellableLegUpgrade>();
            item.transform.SetParent(spawnLocation);
            item.ItemTaken += handler;
            item.LegAttack = _legAttack;

            // First throws if the current level asset is not in the array. With three levels and
            // the attack on the second, index 1 + 1 picks the third. On the third level, index 3
            // is past the end and throws, which is exactly the case IsMaxLevel reports.
            var currentStrategy = legLevelStrategies.First(strategy => strategy == _legAttack.LevelStrategy);

            item.PrevLevelStrategy = _legAttack.LevelStrategy;
            item.LevelStrategy = legLevelStrategies[Array.IndexOf(legLevelStrategies, currentStrategy) + 1];

            _cachedItem = item;

            return item;
        }

        public override void ResetLevel()
        {
            _legAttack.SetLevelStrategy(legLevelStrategies.First());
        }

        public override void UnsellItem()
        {
           
        }
    }
}

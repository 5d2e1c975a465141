/*
 * A factory that offers the next entry of an ordered array of fight level strategies.
 * FightController must be assigned before any member other than UnsellItem is used. CreateItem
 * looks up the controller's current strategy and gives the item that strategy as its previous
 * level and the following entry as its new one. The last created item is cached so that a later
 * controller assignment also reaches it. ResetLevel puts the controller back on the first
 * strategy.
 */
using System;
using System.Linq;
using Fight;
using Handing.Shop.SellableItems;
using UnityEngine;

namespace Handing.Shop.SellableItems.FightUpgrade
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Sellable Items/Sellable FightUpgrade Factory",
        order = 0)]
    public class SellableFightUpgradeFactory : SellableItemsFactory
    {
        [SerializeField] private FightLevelStrategy[] fightLevelStrategies;
        private SellableFightUpgrade _cachedItem;
        private FightController _fightController;

        public FightController FightController
        {
            set
            {
                _fightController = value;
                if (_cachedItem != null)
                    _cachedItem.FightController = _fightController;
            }
        }

        /// <summary>
        /// With three strategies, this is true only while the controller uses the third.
        /// </summary>
        public override bool IsMaxLevel
            => _fightController.FightLevelStrategy == fightLevelStrategies.Last();

        public override bool IsOneAndPurchased => false;

        public override SellableItem CreateItem(Transform spawnLocation, EventHandler<EventArgs> handler = null)
        {
            var item = Instantiate(itemPrefab, spawnLocation).GetComponent<SellableFightUpgrade>();
            item.transform.SetParent(spawnLocation);

            item.ItemTaken += handler;

            item.FightController = _fightController;
            // First throws if the controller's current strategy is not in the array.
            var currentStrategy = fightLevelStrategies.First(strategy => strategy == _fightController.FightLevelStrategy);
            item.PrevLevelStrategy = _fightController.FightLevelStrategy;
            // This requires that IsMaxLevel is false, since the last entry has no successor. For
            // example, a current strategy at index 0 offers index 1.
            item.LevelStrategy = fightLevelStrategies[Array.IndexOf(fightLevelStrategies, currentStrategy) + 1];
            _cachedItem = item;
            return item;
        }

        public override void ResetLevel()
        {
            _fightController.SetFightLevelStrategy(fightLevelStrategies.First());
        }

        /// <summary>
        /// Nothing is undone here, and the level changes back only through ResetLevel.
        /// </summary>
        public override void UnsellItem()
        {
        }
    }
}

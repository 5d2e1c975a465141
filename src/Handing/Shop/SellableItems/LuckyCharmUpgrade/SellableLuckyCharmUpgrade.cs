/*
 * Shop item that offers the next lucky charm level. Its display shows the level number, the chance
 * increase as a percent (0.05 shows as 5) and the cost multiplier. Apply sets that level on the
 * balance manager.
 */
using Balance;
using UnityEngine;

namespace Handing.Shop.SellableItems.LuckyCharmUpgrade
{
    public class SellableLuckyCharmUpgrade : UpgradeItem<LuckyCharmLevelStrategy>
    {
        [SerializeField] private BalanceManagerSocket balanceManagerSocket;

        protected override void OnStrategySet()
        {
            base.OnStrategySet();

            var valuablePickupableChance = _levelStrategy.ValuablePickupableChanceIncrease * 100;
            var valuablePickupableCost = _levelStrategy.ValuablePickupableCostMultiplier;

            InitializeNumbersToInfoTag(new []
            {
                _levelStrategy.LevelNumber,
                valuablePickupableChance,
                valuablePickupableCost
            });
        }

        public override void Apply()
        {
            balanceManagerSocket.Instance.SetLuckyCharmLevelStrategy(_levelStrategy);
        }
    }
}

/*
 * Shop item that offers the next fight upgrade level. When its strategy is set, it turns the
 * previous and next level assets into display numbers. When bought, it hands the next level to the
 * FightController, which has to be injected through the setter before Apply runs.
 */
using Fight;
using UnityEngine;

namespace Handing.Shop.SellableItems.FightUpgrade
{
    public class SellableFightUpgrade : UpgradeItem<FightLevelStrategy>
    {
        private FightController _fightController;

        public FightController FightController
        {
            set => _fightController = value;
        }

        protected override void OnStrategySet()
        {
            base.OnStrategySet();

            // Gain in percent relative to the previous level. For example, 10 to 12 gives (12 -
            // 10) / 10 * 100 = 20. A previous value of 0 gives infinity, or NaN if both values are
            // 0, and Mathf.Round passes either through unchanged.
            var minChannelDamageIncrease =
                (_levelStrategy.MinChargedDamage - _prevLevelStrategy.MinChargedDamage) / _prevLevelStrategy.MinChargedDamage * 100;
            var maxChannelDamageIncrease =
                (_levelStrategy.MaxChargedDamage - _prevLevelStrategy.MaxChargedDamage) / _prevLevelStrategy.MaxChargedDamage * 100;
            var maxHealthIncrease = _levelStrategy.MaxHealth - _prevLevelStrategy.MaxHealth;
            var comboMultiplier = _levelStrategy.ComboMultiplier;
            var idealHitMultiplier = _levelStrategy.IdealHitMultiplier;

            // The numbers go in this fixed order: level number, the two rounded damage gains in
            // percent, the health gain in points, then the two multipliers as absolute values
            // rather than gains.
            InitializeNumbersToInfoTag(new[]
            {
                _levelStrategy.LevelNumber,
                Mathf.Round(minChannelDamageIncrease),
                Mathf.Round(maxChannelDamageIncrease),
                maxHealthIncrease,
                comboMultiplier,
                idealHitMultiplier
            });
        }

        public override void Apply()
        {
            _fightController.SetFightLevelStrategy(_levelStrategy);
        }
    }
}

/*
 * Shop item that offers the next leg upgrade level. OnStrategySet builds its display numbers from
 * the previous and next levels, and Apply gives the next level to the injected LegAttack.
 */
using Cinemachine;
using Player.Leg;
using UnityEngine;

namespace Handing.Shop.SellableItems.LegUpgrade
{
    public class SellableLegUpgrade : UpgradeItem<LegLevelStrategy>
    {
        private LegAttack _legAttack;

        public LegAttack LegAttack
        {
            set => _legAttack = value;
        }

        protected override void OnStrategySet()
        {
            base.OnStrategySet();

            // For example, knock power 5 to 6 gives (6 - 5) / 5 * 100 = 20, which is rounded
            // before display. A previous value of 0 gives infinity or NaN.
            var knockPowerIncrease =
                (_levelStrategy.KnockPower - _prevLevelStrategy.KnockPower) / _prevLevelStrategy.KnockPower * 100;
            var inspectorMultiplier = _levelStrategy.InspectorDamageMultiplier;
            var inspectorStunMultiplier = _levelStrategy.InspectorStunMultiplier;

            InitializeNumbersToInfoTag(new []
            {
                _levelStrategy.LevelNumber,
                Mathf.Round(knockPowerIncrease),
                inspectorMultiplier,
                inspectorStunMultiplier
            });
        }

        public override void Apply()
        {
            _legAttack.SetLevelStrategy(_levelStrategy);
        }
    }
}

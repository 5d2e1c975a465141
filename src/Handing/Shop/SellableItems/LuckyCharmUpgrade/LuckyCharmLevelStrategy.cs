/*
 * Stores one lucky charm level as an editor-created asset. The chance increase is a fraction that
 * SellableLuckyCharmUpgrade multiplies by 100 for display. The cost multiplier is shown unchanged.
 */
using UnityEngine;
using Utils;

namespace Handing.Shop.SellableItems.LuckyCharmUpgrade
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Strategies/LuckyCharm Level Strategy", order = 0)]
    public class LuckyCharmLevelStrategy : UpgradeLevelStrategy
    {
        [SerializeField] private float valuablePickupableChanceIncrease;
        [SerializeField] private float valuablePickupableCostMultiplier;

        public float ValuablePickupableChanceIncrease => valuablePickupableChanceIncrease;

        public float ValuablePickupableCostMultiplier => valuablePickupableCostMultiplier;
    }
}

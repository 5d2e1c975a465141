/*
 * Stores one fight upgrade level's tuning values as an editor-created asset and exposes them as
 * read-only properties. SellableFightUpgrade compares two of these assets to show what the next
 * level adds.
 */
using UnityEngine;
using Utils;

namespace Handing.Shop.SellableItems.FightUpgrade
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Strategies/Fight Level Strategy", order = 0)]
    public class FightLevelStrategy : UpgradeLevelStrategy
    {
        /// <summary>
        /// SellableFightUpgrade divides by both charged-damage values of the previous level, so a
        /// level asset with 0 here makes the next level's displayed gain infinite or NaN.
        /// </summary>
        [SerializeField] private float minChargedDamage;
        [SerializeField] private float maxChargedDamage;
        [SerializeField] private int maxHealth;
        [SerializeField] private float comboMultiplier;
        [SerializeField] private float idealHitMultiplier;

        public float MinChargedDamage => minChargedDamage;

        public float MaxChargedDamage => maxChargedDamage;

        public int MaxHealth => maxHealth;

        public float ComboMultiplier => comboMultiplier;

        public float IdealHitMultiplier => idealHitMultiplier;
    }
}

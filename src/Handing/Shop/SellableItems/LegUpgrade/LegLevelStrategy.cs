/*
 * Stores one leg upgrade level's values as an editor-created asset. SellableLegUpgrade shows
 * KnockPower as a percentage gain and the two inspector multipliers as they are.
 * HitShakeMultiplier is not part of that display.
 */
using UnityEngine;
using Utils;

namespace Handing.Shop.SellableItems.LegUpgrade
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Strategies/Leg Level Strategy", order = 0)]
    public class LegLevelStrategy : UpgradeLevelStrategy
    {
        [SerializeField] private float knockPower;
        [SerializeField] private float inspectorDamageMultiplier;
        [SerializeField] private float inspectorStunMultiplier;
        [SerializeField] private float hitShakeMultiplier;

        public float KnockPower => knockPower;
        public float InspectorDamageMultiplier => inspectorDamageMultiplier;
        public float InspectorStunMultiplier => inspectorStunMultiplier;
        public float HitShakeMultiplier => hitShakeMultiplier;
    }
}

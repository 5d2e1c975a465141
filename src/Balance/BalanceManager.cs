using Handing.Shop.SellableItems.LuckyCharmUpgrade;
using UnityEngine;

namespace Balance
{
    /// <summary>
    /// Holds the route's difficulty numbers. The serialized values are the route's starting
    /// point; sudden rules, upgrades and stop increments change them in place during the run.
    /// A chance that is 0 means the feature is off on this route, and stop increments leave it off
    /// until a rule switches it on.
    /// </summary>
    public class BalanceManager : MonoBehaviour, IBalanceManager
    {
        [SerializeField] private BalanceManagerSocket balanceManagerSocket;

        [Header("Passenger chances (0..1)")]
        [SerializeField] private float aggressiveChance;
        [SerializeField] private float additionalItemChance;
        [SerializeField] private float valuablePickupableItemChance;
        [SerializeField] private float stinkyChance;
        [SerializeField] private float sandyChance;
        [SerializeField] private float wetChance;
        [SerializeField] private float fliesChance;

        [Header("Chance increases per stop")]
        [SerializeField] private float aggressiveChanceIncrease;
        [SerializeField] private float additionalItemChanceIncrease;
        [SerializeField] private float valuablePickupableItemChanceIncrease;
        [SerializeField] private float stinkyChanceIncrease;
        [SerializeField] private float sandyChanceIncrease;
        [SerializeField] private float wetChanceIncrease;
        [SerializeField] private float fliesChanceIncrease;

        [Header("Bus")]
        [SerializeField] private float busSpeed;
        [SerializeField] private float busRandomShakeMinInterval;
        [SerializeField] private float busRandomShakeMaxInterval;
        [SerializeField] private float busRandomShakePassengersPercentageHit;
        [SerializeField] private float busRandomShakePassengersKnockoutTime;
        [SerializeField] private float busWindowBreakMinInterval;
        [SerializeField] private float busWindowBreakMaxInterval;
        [SerializeField] private float waterSpeedPerWindow;
        [SerializeField] private float waterGoAwaySpeed;
        [SerializeField] private float dinosaurDiscontentThreshold;

        [Header("Endless mode, per stop")]
        [SerializeField] private float endlessBusSpeedIncrease;
        [SerializeField] private float endlessMaxBusSpeed;
        /// <summary>
        /// Fraction by which shakes and window breaks become more frequent at each endless stop.
        /// </summary>
        [SerializeField] private float endlessFrequencyIncrease;

        [SerializeField] private LuckyCharmLevelStrategy luckyCharmLevelStrategy;

        public float AggressiveChance => aggressiveChance;
        public float AdditionalItemChance => additionalItemChance;
        public float ValuablePickupableItemChance => valuablePickupableItemChance +
            (luckyCharmLevelStrategy != null ? luckyCharmLevelStrategy.ValuablePickupableChanceIncrease : 0f);
        public float StinkyChance => stinkyChance;
        public float SandyChance => sandyChance;
        public float WetChance => wetChance;
        public float FliesChance => fliesChance;

        public float BusSpeed => busSpeed;
        public float BusRandomShakeMinInterval => busRandomShakeMinInterval;
        public float BusRandomShakeMaxInterval => busRandomShakeMaxInterval;
        public float BusRandomShakePassengersPercentageHit => busRandomShakePassengersPercentageHit;
        public float BusRandomShakePassengersKnockoutTime => busRandomShakePassengersKnockoutTime;
        public float BusWindowBreakMinInterval => busWindowBreakMinInterval;
        public float BusWindowBreakMaxInterval => busWindowBreakMaxInterval;
        public float WaterSpeedPerWindow => waterSpeedPerWindow;
        public float WaterGoAwaySpeed => waterGoAwaySpeed;
        public float DinosaurDiscontentThreshold => dinosaurDiscontentThreshold;

        public LuckyCharmLevelStrategy LuckyCharmLevelStrategy => luckyCharmLevelStrategy;

        private void Awake()
        {
            balanceManagerSocket.Instance = this;
        }

        public void SetLuckyCharmLevelStrategy(LuckyCharmLevelStrategy strategy)
        {
            luckyCharmLevelStrategy = strategy;
        }

        public void IncreaseAllChances()
        {
            aggressiveChance = IncreaseChance(aggressiveChance, aggressiveChanceIncrease);
            additionalItemChance = IncreaseChance(additionalItemChance, additionalItemChanceIncrease);
            valuablePickupableItemChance = IncreaseChance(valuablePickupableItemChance, valuablePickupableItemChanceIncrease);
            stinkyChance = IncreaseChance(stinkyChance, stinkyChanceIncrease);
            sandyChance = IncreaseChance(sandyChance, sandyChanceIncrease);
            wetChance = IncreaseChance(wetChance, wetChanceIncrease);
            fliesChance = IncreaseChance(fliesChance, fliesChanceIncrease);
        }

        public void IncreaseEndlessStuff()
        {
            busSpeed += endlessBusSpeedIncrease;
            if (endlessMaxBusSpeed > 0)
                busSpeed = Mathf.Min(busSpeed, endlessMaxBusSpeed);

            IncreaseBusRandomShakeFrequencyByPercentage(endlessFrequencyIncrease);
            IncreaseBusWindowBreakFrequencyByPercentage(endlessFrequencyIncrease);
        }

        public void IncreaseStinkyChanceByPercentage(float percentage) => stinkyChance = ScaleChance(stinkyChance, percentage);
        public void IncreaseSandyChanceByPercentage(float percentage) => sandyChance = ScaleChance(sandyChance, percentage);
        public void IncreaseWetChanceByPercentage(float percentage) => wetChance = ScaleChance(wetChance, percentage);
        public void IncreaseFliesChanceByPercentage(float percentage) => fliesChance = ScaleChance(fliesChance, percentage);

        public void IncreaseWaterSpeedPerWindowByPercentage(float percentage)
        {
            waterSpeedPerWindow *= 1f + percentage;
        }

        /// <summary>
        /// More frequent means shorter intervals: a 50% increase divides both bounds by 1.5.
        /// </summary>
        public void IncreaseBusRandomShakeFrequencyByPercentage(float percentage)
        {
            busRandomShakeMinInterval /= 1f + percentage;
            busRandomShakeMaxInterval /= 1f + percentage;
        }

        /// <summary>
        /// Hits a larger share of the passengers (at most all of them) and knocks them out longer.
        /// </summary>
        public void IncreaseBusRandomShakeIntensityByPercentage(float percentage)
        {
            busRandomShakePassengersPercentageHit = Mathf.Clamp01(busRandomShakePassengersPercentageHit * (1f + percentage));
            busRandomShakePassengersKnockoutTime *= 1f + percentage;
        }

        public void IncreaseBusWindowBreakFrequencyByPercentage(float percentage)
        {
            busWindowBreakMinInterval /= 1f + percentage;
            busWindowBreakMaxInterval /= 1f + percentage;
        }

        public void DecreaseDinosaurDiscontentThresholdByPercentage(float percentage)
        {
            dinosaurDiscontentThreshold *= Mathf.Max(0f, 1f - percentage);
        }

        public void ApplyCountrysideFeatures(float stinkyChance, float percentageHit, float knockoutTime, float minInterval, float maxInterval)
        {
            this.stinkyChance = stinkyChance;
            busRandomShakePassengersPercentageHit = percentageHit;
            busRandomShakePassengersKnockoutTime = knockoutTime;
            busRandomShakeMinInterval = minInterval;
            busRandomShakeMaxInterval = maxInterval;
        }

        public void ApplyPrehistoricFeatures(float fliesChance, float dinosaurThreshold)
        {
            this.fliesChance = fliesChance;
            dinosaurDiscontentThreshold = dinosaurThreshold;
        }

        public void ApplyBeachFeatures(float sandyChance, float wetChance)
        {
            this.sandyChance = sandyChance;
            this.wetChance = wetChance;
        }

        /// <summary>
        /// Adds by value; a chance of 0 (feature off) stays 0.
        /// </summary>
        private static float IncreaseChance(float chance, float increase) =>
            chance > 0f ? Mathf.Clamp01(chance + increase) : chance;

        /// <summary>
        /// Raises by a fraction of the current value: 0.2 at 0.5 gives 0.6.
        /// </summary>
        private static float ScaleChance(float chance, float percentage) =>
            Mathf.Clamp01(chance * (1f + percentage));
    }
}

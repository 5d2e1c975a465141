using Handing.Shop.SellableItems.LuckyCharmUpgrade;

namespace Balance
{
    /// <summary>
    /// The route's tunable difficulty numbers. Callers read them at the moment of use, so every
    /// change made by sudden rules, upgrades or stop increments takes effect at once.
    /// All "ByPercentage" arguments are fractions: 0.5 means 50%.
    /// </summary>
    public interface IBalanceManager
    {
        float AggressiveChance { get; }
        float AdditionalItemChance { get; }
        /// <summary>
        /// The base chance plus the current lucky charm level's increase.
        /// </summary>
        float ValuablePickupableItemChance { get; }
        float StinkyChance { get; }
        float SandyChance { get; }
        float WetChance { get; }
        float FliesChance { get; }

        float BusSpeed { get; }
        float BusRandomShakeMinInterval { get; }
        float BusRandomShakeMaxInterval { get; }
        float BusRandomShakePassengersPercentageHit { get; }
        float BusRandomShakePassengersKnockoutTime { get; }
        float BusWindowBreakMinInterval { get; }
        float BusWindowBreakMaxInterval { get; }
        float WaterSpeedPerWindow { get; }
        float WaterGoAwaySpeed { get; }
        float DinosaurDiscontentThreshold { get; }

        LuckyCharmLevelStrategy LuckyCharmLevelStrategy { get; }
        void SetLuckyCharmLevelStrategy(LuckyCharmLevelStrategy strategy);

        /// <summary>
        /// Adds the per-stop increases to the passenger chances; run at every stop.
        /// </summary>
        void IncreaseAllChances();
        /// <summary>
        /// Endless mode only: makes the bus faster and its shakes and window breaks more frequent.
        /// </summary>
        void IncreaseEndlessStuff();

        void IncreaseStinkyChanceByPercentage(float percentage);
        void IncreaseSandyChanceByPercentage(float percentage);
        void IncreaseWetChanceByPercentage(float percentage);
        void IncreaseFliesChanceByPercentage(float percentage);
        void IncreaseWaterSpeedPerWindowByPercentage(float percentage);
        void IncreaseBusRandomShakeFrequencyByPercentage(float percentage);
        void IncreaseBusRandomShakeIntensityByPercentage(float percentage);
        void IncreaseBusWindowBreakFrequencyByPercentage(float percentage);
        void DecreaseDinosaurDiscontentThresholdByPercentage(float percentage);

        /// <summary>
        /// The "Apply...Features" rules set the values outright.
        /// </summary>
        void ApplyCountrysideFeatures(float stinkyChance, float percentageHit, float knockoutTime, float minInterval, float maxInterval);
        void ApplyPrehistoricFeatures(float fliesChance, float dinosaurThreshold);
        void ApplyBeachFeatures(float sandyChance, float wetChance);
    }
}

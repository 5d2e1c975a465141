/*
 * Unit tests for three managers used outside a scene: balance tuning, a weighted random bag and
 * the money bag. Each test first resets EngineHost so that no state carries over from an earlier
 * test. Private serialized fields are then filled through reflection with Set before any public
 * method is called. Components are created inside EngineHost.Build, and the balance test reads
 * socket.Instance only after Build returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bag;
using Balance;
using Money;
using UnityEngine;
using Utils;
using Xunit;

public class ManagersTests
{
    /// <summary>
    /// Finds the field only among the private instance fields of the runtime type. A misspelt name
    /// makes GetField return null, and the test then fails with a null reference.
    /// </summary>
    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

    [Fact]
    public void BalanceChangesByValueAndByPercentage()
    {
        EngineHost.Reset();
        var socket = ScriptableObject.CreateInstance<BalanceManagerSocket>();
        EngineHost.Build(() =>
        {
            var manager = new GameObject("Balance").AddComponent<BalanceManager>();
            Set(manager, "balanceManagerSocket", socket);
            Set(manager, "stinkyChance", 0.5f);
            Set(manager, "stinkyChanceIncrease", 0.1f);
            Set(manager, "aggressiveChanceIncrease", 0.1f);
            Set(manager, "busRandomShakeMinInterval", 3f);
        });
        var balance = socket.Instance;

        // Stinky rises by its increase, 0.5 + 0.1 = 0.6. Aggressive stays at 0 even though its
        // increase is 0.1. Floats are compared to 4 decimal places.
        balance.IncreaseAllChances();
        Assert.Equal(0.6f, balance.StinkyChance, 4);
        Assert.Equal(0f, balance.AggressiveChance);

        // Percentages act on the current value: 0.6 × 1.5 = 0.9. Raising shake frequency by 50%
        // divides the 3 s minimum interval by 1.5, giving 2.
        balance.IncreaseStinkyChanceByPercentage(0.5f);
        Assert.Equal(0.9f, balance.StinkyChance, 4);
        balance.IncreaseBusRandomShakeFrequencyByPercentage(0.5f);
        Assert.Equal(2f, balance.BusRandomShakeMinInterval, 4);
    }

    [Fact]
    public void WeightedBagDrawsByWeightAndNeverWeightZero()
    {
        EngineHost.Reset();
        // The fixed seed makes the 4000 draws repeatable. Weight 3 of a total of 4 expects about
        // 3000 "common" draws, and the 2800–3200 window allows for spread.
        Random.InitState(12345);
        var bag = new WeightedRandomBag<string>();
        Set(bag, "premadeEntries", new List<WeightedRandomBag<string>.Entry>
        {
            new() { Value = "common", Weight = 3f },
            new() { Value = "rare", Weight = 1f },
            new() { Value = "never", Weight = 0f }
        });
        // The bag is cleared and refilled after each replacement of premadeEntries, so draws come
        // only from the new list.
        bag.ClearBag();
        bag.InitializePremadeEntries();

        var draws = Enumerable.Range(0, 4000).Select(_ => bag.GetRandom()).ToList();
        Assert.DoesNotContain("never", draws);
        Assert.InRange(draws.Count(d => d == "common"), 2800, 3200);

        Set(bag, "premadeEntries", new List<WeightedRandomBag<string>.Entry> { new() { Value = "never", Weight = 0f } });
        bag.ClearBag();
        bag.InitializePremadeEntries();
        // With only zero-weight entries nothing can be drawn, and GetRandom returns null.
        Assert.Null(bag.GetRandom());
    }

    [Fact]
    public void BagPaysOnlyBillsItHolds()
    {
        EngineHost.Reset();
        var ten = ScriptableObject.CreateInstance<Bill>();
        var fifty = ScriptableObject.CreateInstance<Bill>();
        BagUnit bag = null;
        EngineHost.Build(() => bag = new GameObject("Bag").AddComponent<BagUnit>());
        var updates = new List<(Bill, int)>();
        bag.OnBillsUpdated += (bill, count) => updates.Add((bill, count));
        bag.SetBillsAmounts(new Dictionary<Bill, int> { [ten] = 1 });

        // The first take of the single ten succeeds. A second take of the ten and a take of a bill
        // never added both fail. Only one event, (ten, 0), is recorded, so SetBillsAmounts raised
        // none.
        Assert.True(bag.TakeBill(ten));
        Assert.False(bag.TakeBill(ten));
        Assert.False(bag.TakeBill(fifty));
        Assert.Equal(new[] { (ten, 0) }, updates);
    }
}

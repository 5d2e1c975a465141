using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Passengers;
using Play;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the route-scene tests: each test starts a fresh engine world with its own data folder and
/// a captured log, and ends its scene (clearing the game's static flags, as a scene change does).
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string _dir = Path.Combine(Path.GetTempPath(), "scene-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> _log = new List<string>();

    protected SceneTest()
    {
        EngineHost.Reset();
        EngineHost.DataDir = _dir;
        EngineHost.Log = _log.Add;
        RouteScene.Options.Intros = false;
        // A quiet route: no scammers, wallets, sudden rules or extras unless a test wants them.
        RouteScene.Options.PaymentWeights = new[] { 3f, 2f, 1f, 0f, 0f, 0f };
        RouteScene.Options.ValuableChance = 0f;
        RouteScene.BusOptions.RuleFrequency = 100;
        RouteScene.BusOptions.ExtraChance = 0f;
        // Statics the game clears in OnDestroy, which EngineHost.Reset (unlike Host.Quit) does not run.
        GameEnd.GameEndManager.IsGameEnd = false;
        SteamManager.Leaderboards.Clear();
    }

    public void Dispose()
    {
        if (EngineHost.ActiveScene >= 0) Host.Quit();
        EngineHost.Log = Console.WriteLine;
        EngineHost.Reset();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>(true);
    protected static PassengersManager Riders => Find<PassengersManager>();

    protected static void Run(params string[] lines)
    {
        foreach (var line in lines) Commands.Run(line);
    }

    protected IEnumerable<string> Errors => _log.Where(l => l.StartsWith("[Exception]") || l.StartsWith("[Error]"));
    protected void NoErrors() => Assert.True(!Errors.Any(), string.Join("\n", Errors));
}

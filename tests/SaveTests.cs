/*
 * Saves a GameData through FileDataHandler with masking on, in a new temporary directory, and
 * loads it back. Load is polled for up to five seconds until it returns data. The file text must
 * not contain field names in plain form. Every dictionary, vector and nested value must come back
 * equal.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DataPersistance;
using UnityEngine;
using Xunit;

public class SaveTests
{
    [Fact]
    public void MaskedSaveLoadsBackEqualAndMissingFileLoadsNull()
    {
        EngineHost.Reset();
        var dir = Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid().ToString("N"));
        EngineHost.DataDir = dir;
        var handler = new FileDataHandler(dir, "data.game", true);
        // Before any save there is no file, and Load returns null.
        Assert.Null(handler.Load());

        var run = new EndlessData { Note = 'A', Score = 812.5f, StopsAmount = 14, TimeSpent = 390.25f };
        var data = new GameData { Arcade8bitHighscore = 77, LastEndlessData = run };
        data.RoutesNotes[3] = 'B';
        data.RoutesScores[3] = 0.75f;
        data.TrackedStats["fights_won"] = 5;
        data.PuttablesUnlocked["plant"] = true;
        data.PuttablesPositions["plant"] = new Vector3(1f, 2.5f, -3f);
        handler.Save(data);

        GameData loaded = null;
        for (var clock = Stopwatch.StartNew(); loaded == null && clock.ElapsedMilliseconds < 5000; Thread.Sleep(20))
            loaded = handler.Load();

        Assert.NotNull(loaded);
        Assert.DoesNotContain("RoutesNotes", File.ReadAllText(Path.Combine(dir, "data.game")));
        Assert.Equal('B', loaded.RoutesNotes[3]);
        Assert.Equal(0.75f, loaded.RoutesScores[3]);
        Assert.Equal(5, loaded.TrackedStats["fights_won"]);
        Assert.True(loaded.PuttablesUnlocked["plant"]);
        Assert.Equal(new Vector3(1f, 2.5f, -3f), loaded.PuttablesPositions["plant"]);
        Assert.Equal(77, loaded.Arcade8bitHighscore);
        Assert.Equal(run, loaded.LastEndlessData);
        // HighscoreEndlessData was never set, so it loads as its default value.
        Assert.Equal(default, loaded.HighscoreEndlessData);
        // The directory is removed only if every assertion passed.
        Directory.Delete(dir, true);
    }
}

// Host: one set-up per scene build index; EngineHost.SceneSetup runs the one of the scene being loaded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Play
{
    /// <summary>Builds one scene: its objects, components, fields, UI wiring and input wiring.</summary>
    public abstract class SceneSetup
    {
        public int Index { get; internal set; }

        public abstract void Build();

        /// <summary>Turns the player's view to the named object; scenes without a player say so.</summary>
        public virtual string Aim(string target) => "scene " + Index + " has no player view to aim";
    }

    /// <summary>A scene whose set-up is not written yet: it holds nothing.</summary>
    public sealed class PlaceholderScene : SceneSetup
    {
        public override void Build() => EngineHost.Log("[Host] scene " + Index + ": not set up yet");
    }

    public static class Scenes
    {
        /// <summary>Build index → set-up. Indices not listed (1, 2, routes, endless) get a placeholder.</summary>
        public static readonly Dictionary<int, Func<SceneSetup>> Setups = new Dictionary<int, Func<SceneSetup>>
        {
            [0] = () => new TitleScene(),
            [1] = () => new TutorialScene(),
            [2] = () => new HubScene(),
            [RouteAssets.EndlessScene] = () => new EndlessScene(),
        };

        static Scenes()
        {
            for (int i = 3; i <= 14; i++) Setups[i] = () => new RouteScene(); // route scenes: 3..8 day, 9..14 night
        }

        /// <summary>The set-up of the scene loaded last.</summary>
        public static SceneSetup Current { get; private set; }

        public static void Build(int index)
        {
            var setup = Setups.TryGetValue(index, out var make) ? make() : new PlaceholderScene();
            setup.Index = index;
            Current = setup;
            EngineHost.Log("[Host] scene " + index + " loads");
            setup.Build();
        }
    }
}

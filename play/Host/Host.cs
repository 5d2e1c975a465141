// Host: starts and ends the game as the engine's player does.
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Play
{
    public static class Host
    {
        private const string WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height";

        /// <summary>Opens the window at its last size, loads the first scene and runs its first frame.</summary>
        public static void Start(int firstScene = 0)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            EngineHost.SceneSetup = Scenes.Build;
            Inputs.EnsureDevices();
            if (PlayerPrefs.HasKey(WidthKey))
                Screen.SetResolution(PlayerPrefs.GetInt(WidthKey), PlayerPrefs.GetInt(HeightKey), Screen.fullScreen);
            EngineHost.LoadFirstScene(firstScene);
            EngineHost.Step();
        }

        /// <summary>Keeps the window size, ends the scene (OnApplicationQuit, OnDestroy) and lets pending file writes finish.</summary>
        public static void Quit()
        {
            PlayerPrefs.SetInt(WidthKey, Screen.width);
            PlayerPrefs.SetInt(HeightKey, Screen.height);
            EngineHost.Shutdown();
            Thread.Sleep(100);
            EngineHost.Log("[Host] quit");
        }
    }
}

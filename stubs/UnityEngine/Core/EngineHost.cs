// Stand-in for the Unity engine's runtime (Unity engine): the API a host program uses to drive the game.
//
// EngineHost — how a host runs the scripts:
//   SceneSetup        Action<int>: builds scene `index` (new GameObject / AddComponent / fields / Instantiate).
//                     Called by LoadSceneNow and by SceneManager.LoadScene(Async). Lifecycle is held while
//                     it runs: Awake/OnEnable come after it returns, for everything it made, in order.
//   Build(action)     Same holding of Awake/OnEnable around any set-up code (so fields can be filled first).
//   NewPrefab(name)   Template objects outside the scene: no lifecycle, not found by Find*, kept across
//                     scene loads, can't be destroyed. Children parented under a template are templates too.
//                     Object.Instantiate(template) makes live scene copies.
//   LoadSceneNow(i) / LoadFirstScene(i)   Destroys scene objects (except DontDestroyOnLoad) and builds scene i.
//   Step() / Step(n)  Runs one frame (n frames) of StepSeconds real time (default 0.02 s = 50 fps):
//                     FixedUpdate steps, Update, coroutines, LateUpdate, end-of-frame, destruction, scene loads.
//   Run(seconds)      Runs frames for that much real (unscaled) time. RunUntil(cond, maxSeconds) stops early.
//   Shutdown()        What the engine does on exit: OnApplicationQuit to live scripts, then destroys the scene.
//   Reset()           Forgets all objects, templates, assets, coroutines, time, PlayerPrefs cache, quit flag.
//   Log               Where Debug output goes ("[Log] ..", "[Warning] ..", "[Error] ..", "[Exception] ..");
//                     Console.WriteLine by default. ErrorCount counts errors and exceptions.
//   QuitRequested     Set by Application.Quit.
//   DataDir           Application.persistentDataPath: $GAME_DATA_DIR, else ~/.local/share/busgame.
//   ResourcesDir      Resources.Load folder: $GAME_RESOURCES_DIR, else ./Resources.
//   SceneObjects()/RootObjects()   Live scene objects (for printing what is on screen).
//   BeforeFrame / FixedStep / AfterLateUpdate / Resetting   Hooks for other stand-ins (input, physics...).
//   SendMessage(go, name, args)    Calls a message on every awake script of an object (disabled ones too).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static Action<int> SceneSetup;
        public static Action<string> Log = Console.WriteLine;
        public static float StepSeconds = 0.02f;

        public static string DataDir = Environment.GetEnvironmentVariable("GAME_DATA_DIR") is string d && d.Length > 0
            ? d
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "busgame");

        public static string ResourcesDir = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR") is string r && r.Length > 0
            ? r
            : "Resources";

        public static bool QuitRequested { get; internal set; }
        public static int ErrorCount { get; internal set; }
        public static int ActiveScene => Engine.s_activeScene;

        /// <summary>Start of every frame, after Time is advanced (e.g. input).</summary>
        public static Action BeforeFrame;
        /// <summary>After each FixedUpdate round (e.g. physics).</summary>
        public static Action FixedStep;
        /// <summary>After LateUpdate (e.g. cameras, UI layout).</summary>
        public static Action AfterLateUpdate;
        /// <summary>Called by Reset so other stand-ins can clear their state.</summary>
        public static Action Resetting;

        internal static void Write(string text) => (Log ?? Console.WriteLine)(text);

        public static void LoadFirstScene(int index) => LoadSceneNow(index);
        public static void LoadSceneNow(int index) => Engine.LoadScene(index);

        public static void Step() => Engine.Frame(StepSeconds);

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Run(float seconds) => Step((int)Math.Ceiling(seconds / StepSeconds - 1e-4));

        /// <summary>Runs frames until condition is true (checked before each frame) or maxSeconds pass; returns condition.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            int frames = (int)Math.Ceiling(maxSeconds / StepSeconds - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        public static void Build(Action build)
        {
            Engine.BeginBuild();
            try { build(); }
            finally { Engine.EndBuild(); }
        }

        /// <summary>A new, empty template (prefab) root.</summary>
        public static GameObject NewPrefab(string name)
        {
            return new GameObject(name, typeof(Transform), false) { m_asset = true };
        }

        public static bool IsPrefab(GameObject go) => go.IsAsset;

        public static IEnumerable<GameObject> SceneObjects(bool includeInactive = false) => Engine.SceneObjects(includeInactive);

        public static List<GameObject> RootObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in Engine.SceneObjects(true))
                if (go.transform.parent is null) list.Add(go);
            return list;
        }

        public static void SendMessage(GameObject go, string message, params object[] args) => Engine.SendMessage(go, message, args);

        public static void Shutdown() => Engine.Shutdown();

        public static void Reset()
        {
            Engine.Reset();
            PlayerPrefs.ForgetCache();
            Resources.Reset();
            Screen.Reset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            QuitRequested = false;
            ErrorCount = 0;
            Resetting?.Invoke();
        }
    }
}

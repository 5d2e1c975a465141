// Stand-in for UnityEngine's static services (Unity engine): Time, Debug, Application, Random, Screen, Cursor, QualitySettings.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Frame clock driven by EngineHost.Step: scaled time, unscaled (real) time and the fixed step.</summary>
    public static partial class Time
    {
        internal static float s_time, s_deltaTime, s_unscaledTime, s_unscaledDeltaTime, s_fixedTime;
        internal static bool s_inFixedStep;
        private static float s_timeScale = 1f;

        public static float time => s_inFixedStep ? s_fixedTime : s_time;
        public static float deltaTime => s_inFixedStep ? fixedDeltaTime : s_deltaTime;
        public static float unscaledTime => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// This is the same value as unscaledTime, fixed when the frame starts; in Unity,
        /// realtimeSinceStartup reads the real clock at the moment of each call, so it keeps
        /// advancing during a frame.
        /// </summary>
        public static float realtimeSinceStartup => s_unscaledTime;
        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get => s_timeScale;
            set => s_timeScale = Math.Max(0f, value);
        }

        internal static void Reset()
        {
            s_time = s_deltaTime = s_unscaledTime = s_unscaledDeltaTime = s_fixedTime = 0f;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            s_inFixedStep = false;
        }
    }

    /// <summary>Logging to EngineHost.Log as "[Log] ...", "[Warning] ...", "[Error] ...", "[Exception] ...".</summary>
    public static partial class Debug
    {
        private static string Text(object message) => message?.ToString() ?? "Null";

        public static void Log(object message) => EngineHost.Write("[Log] " + Text(message));
        public static void LogWarning(object message) => EngineHost.Write("[Warning] " + Text(message));

        public static void LogError(object message)
        {
            EngineHost.ErrorCount++;
            EngineHost.Write("[Error] " + Text(message));
        }

        public static void LogException(Exception exception) => LogException(exception, null);

        /// <summary>Prints the exception's type, message and first stack lines (like the console of the engine).</summary>
        public static void LogException(Exception exception, Object context)
        {
            EngineHost.ErrorCount++;
            var lines = (exception.StackTrace ?? "").Split('\n');
            var text = "[Exception] " + exception.GetType().Name + ": " + exception.Message;
            int shown = 0;
            foreach (var line in lines)
            {
                var l = line.Trim();
                if (l.Length == 0 || l.Contains("System.Reflection") || l.Contains("InvokeStub_")) continue;
                text += "\n  " + l;
                if (++shown == 4) break;
            }
            EngineHost.Write(text);
        }
    }

    public static partial class Application
    {
        /// <summary>EngineHost.DataDir: $GAME_DATA_DIR, else ~/.local/share/busgame; created when asked for.</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineHost.DataDir);
                return EngineHost.DataDir;
            }
        }

        /// <summary>
        /// This always returns 1.0 in the stub, while Unity returns the version set in the
        /// project's player settings.
        /// </summary>
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Sets EngineHost.QuitRequested; the host decides when to stop.</summary>
        public static void Quit()
        {
            EngineHost.Write("Application.Quit");
            EngineHost.QuitRequested = true;
        }

        /// <summary>
        /// The URL is only written to the log here; Unity opens it in the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.Write("OpenURL " + url);
    }

    /// <summary>Seedable xorshift128 generator like the engine's; seeded from the clock until InitState is called.</summary>
    public static partial class Random
    {
        private static uint s0, s1, s2, s3;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>Uniform in [0, 1], both ends included.</summary>
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        /// <summary>Uniform in [min, max] (both included).</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>Uniform integer in [min, max); with min &gt; max, in (max, min].</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return (int)(minInclusive + Next() % (uint)((long)maxExclusive - minInclusive));
            return (int)(minInclusive - Next() % (uint)((long)minInclusive - maxExclusive));
        }

        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    /// <summary>A 1920x1080 full-screen display; SetResolution changes width/height.</summary>
    public static partial class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        /// <summary>
        /// This is a fixed list of five modes, built anew on each read; Unity reports the modes
        /// that the actual display supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 144 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
        };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset() => SetResolution(1920, 1080, true);
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static partial class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}

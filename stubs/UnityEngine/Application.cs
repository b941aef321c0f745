// Stand-in for the game engine's Application, Time, Debug, SystemInfo, Random and Resources: state set by the host, logs to the console.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_DataPath = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

        public static event LogCallback logMessageReceivedThreaded;

        // Raised by Application.Quit(); the host watches it (or IsQuitRequested) and stops its loop.
        public static event Action QuitRequested;

        public static bool IsQuitRequested { get; private set; }

        public static string dataPath
        {
            get { return s_DataPath; }
            set
            {
                s_DataPath = value;
                streamingAssetsPath = Path.Combine(value, "StreamingAssets");
            }
        }

        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string persistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "overlay-player");

        public static string version { get; set; } = "1";

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isBatchMode { get; set; }

        public static bool isPlaying { get; internal set; } = true;

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            Debug.Log("Application.Quit(" + exitCode + ") requested");
            IsQuitRequested = true;
            QuitRequested?.Invoke();
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Exception in a log handler: " + e);
            }
        }
    }

    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private const float MaximumDeltaTime = 0.3333333f;
        private static float s_FrameDeltaTime;

        public static float deltaTime { get; private set; }
        // The engine keeps its clock in double and hands out a float, so a long session does not round
        // every frame's step of time.
        public static float time { get { return (float)timeAsDouble; } }
        internal static double timeAsDouble { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float realtimeSinceStartup
        {
            get { return (float)s_Clock.Elapsed.TotalSeconds; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = Math.Min(dt, MaximumDeltaTime);
            timeAsDouble += deltaTime;
            s_FrameDeltaTime = deltaTime;
        }

        internal static void BeginFixedStep()
        {
            deltaTime = fixedDeltaTime;
        }

        internal static void EndFixedStep()
        {
            deltaTime = s_FrameDeltaTime;
        }
    }

    public static class Debug
    {
        private static readonly object s_ConsoleLock = new object();

        public static void Log(object message)
        {
            Write(LogType.Log, Format(message), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Format(message), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Format(message), null);
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        // Pauses the editor; a player has no editor, so it only logs.
        public static void Break()
        {
            Write(LogType.Log, "Debug.Break()", null);
        }

        private static string Format(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static void Write(LogType type, string message, string stackTrace)
        {
            if (stackTrace == null)
            {
                stackTrace = type == LogType.Log ? "" : new StackTrace(2, false).ToString();
            }
            lock (s_ConsoleLock)
            {
                TextWriter w = type == LogType.Log ? Console.Out : Console.Error;
                string prefix = type == LogType.Log ? "" : "[" + type + "] ";
                w.WriteLine(prefix + message);
                if (type == LogType.Exception)
                {
                    w.WriteLine(stackTrace);
                }
            }
            Application.RaiseLog(message, stackTrace, type);
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static string processorType
        {
            get
            {
                try
                {
                    if (File.Exists("/proc/cpuinfo"))
                    {
                        foreach (string line in File.ReadLines("/proc/cpuinfo"))
                        {
                            if (line.StartsWith("model name"))
                            {
                                return line.Substring(line.IndexOf(':') + 1).Trim();
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
                return RuntimeInformation.ProcessArchitecture.ToString();
            }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        // MHz, from /proc/cpuinfo where the machine reports it, else 0.
        public static int processorFrequency
        {
            get
            {
                try
                {
                    if (File.Exists("/proc/cpuinfo"))
                    {
                        foreach (string line in File.ReadLines("/proc/cpuinfo"))
                        {
                            if (line.StartsWith("cpu MHz") && double.TryParse(line.Substring(line.IndexOf(':') + 1).Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double mhz))
                            {
                                return (int)mhz;
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
                return 0;
            }
        }

        // MB of physical memory.
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        // No graphics device in this player: none named, no memory.
        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "NULL 1.0 [1.0]"; }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }
    }

    public static class Random
    {
        private static System.Random s_Random = new System.Random();

        // Inclusive of both ends.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
        }

        // Max exclusive; returns min when max <= min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
        }
    }

    // Nothing is packed into the player's resources, so every load finds nothing, as for a missing asset.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return null;
        }
    }

    [Serializable]
    public struct Resolution
    {
        public int width;
        public int height;
    }
}

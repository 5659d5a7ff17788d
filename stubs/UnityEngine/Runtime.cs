// Stand-in for Unity's runtime services: Time, Debug, Application, Screen, SystemInfo, Handheld,
// QualitySettings, PlayerPrefs (in memory), the yield instructions and the Android JNI classes, which
// throw because there is no Java VM here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledTimeD;
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float time => (float)timeD;
        public static float unscaledTime => (float)unscaledTimeD;
        /// <summary>
        /// Simulated unscaled time, not wall-clock time as in Unity, so it stands still between
        /// frames.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledTimeD;

        internal static void Reset()
        {
            timeD = unscaledTimeD = 0;
            timeScale = 1f;
            deltaTime = 0;
            frameCount = 0;
        }

        internal static void Advance()
        {
            frameCount++;
            // Each frame advances by the fixed Engine.FrameTime scaled by timeScale, unlike Unity,
            // which measures the real duration of the frame.
            deltaTime = Engine.FrameTime * timeScale;
            timeD += deltaTime;
            unscaledTimeD += Engine.FrameTime;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Engine.Log(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Engine.Log("Warning: " + message);
        public static void LogError(object message) => Engine.Log("Error: " + message);
    }

    public enum RuntimePlatform { Android, IPhonePlayer }

    public static class Application
    {
        public static bool isEditor => false;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string identifier => "com.DefaultCompany.Game";
        public static string streamingAssetsPath => System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values in this stub; Unity reports the real screen.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 200f;
        public static int sleepTimeout { get; set; }
    }

    /// <summary>A device with 1024 MB of graphics memory and this machine's processors; a test may set others.</summary>
    public static class SystemInfo
    {
        public static bool supportsVibration => true;
        public static int graphicsMemorySize { get; set; }
        public static int processorCount { get; set; }

        internal static void Reset()
        {
            graphicsMemorySize = 1024;
            processorCount = Environment.ProcessorCount;
        }
    }

    public static class Handheld
    {
        /// <summary>How often the device vibrated since the scene started.</summary>
        public static int vibrations;
        /// <summary>
        /// Only counts calls; nothing vibrates, unlike Unity on a device.
        /// </summary>
        public static void Vibrate() => vibrations++;
    }

    public static class QualitySettings
    {
        internal static int level;
        public static void SetQualityLevel(int index) => level = index;
        public static int GetQualityLevel() => level;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory and vanish when the process ends, unlike Unity, which writes
        /// them to the device's storage.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<System.Collections.IEnumerator> stack = new Stack<System.Collections.IEnumerator>();
        internal bool done;
        internal object waitFor;
        internal int yieldFrame;
        internal double until;
    }

    public abstract class CustomYieldInstruction : System.Collections.IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
    }

    public struct jvalue { }

    public static class AndroidJNI
    {
        static Exception NoJava() => new InvalidOperationException("No Java VM: AndroidJNI is only available on an Android device.");
        public static IntPtr FindClass(string name) => throw NoJava();
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => throw NoJava();
        public static string CallStringMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => throw NoJava();
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) =>
            throw new InvalidOperationException("No Java VM: AndroidJNIHelper is only available on an Android device.");
    }

    public class AndroidJavaObject : IDisposable
    {
        public T GetStatic<T>(string fieldName) => throw new InvalidOperationException("No Java VM");
        public IntPtr GetRawObject() => throw new InvalidOperationException("No Java VM");
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) => throw new InvalidOperationException("No Java VM: cannot load " + className);
    }
}

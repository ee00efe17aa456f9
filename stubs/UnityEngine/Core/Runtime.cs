// Stand-in for Unity's Time, Screen, Application, Debug, Cursor, LayerMask and yield instructions: no Unity engine can run here.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_DeltaTime, s_FixedTime;
        static bool s_InFixed;
        const float MaximumDeltaTime = 1f / 3f;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Here this is the sum of the step times handed to StandIn, not wall-clock time since
        /// launch as in Unity, so real waiting never advances it.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            s_DeltaTime = Mathf.Min(dt, MaximumDeltaTime) * timeScale;
            s_Time += s_DeltaTime;
            frameCount++;
        }
        internal static void BeginFixed() { s_FixedTime += fixedDeltaTime; s_InFixed = true; }
        internal static void EndFixed() => s_InFixed = false;
        internal static void ResetState()
        {
            s_Time = s_DeltaTime = s_FixedTime = 0f; s_InFixed = false;
            unscaledTime = unscaledDeltaTime = 0f; frameCount = 0;
            timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The fullscreen flag is ignored here; Unity switches the display mode with it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width; Screen.height = height;
        }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Only sets StandIn.QuitRequested; Unity shuts the player down, while here stepping goes
        /// on.
        /// </summary>
        public static void Quit() => StandIn.QuitRequested = true;
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            StandIn.Logs.Add((type, text));
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : type + ": " + text);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public struct LayerMask
    {
        int m_Mask;
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_End;
        public WaitForSecondsRealtime(float time) => m_End = Time.realtimeSinceStartup + time;
        public override bool keepWaiting => Time.realtimeSinceStartup < m_End - 1e-6f;
    }
}

// Stands in for the engine's core runtime API (UnityEngine: Debug, Application, Object,
// ScriptableObject, serialization attributes, basic value types). Logging goes to the console.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Unlike the engine's Debug, this one also adds each message and its kind to a shared list,
    /// locking the list while it adds. It prints Log messages to standard output, and every other
    /// kind to standard error with the kind as a prefix. Application's dataPath,
    /// isHumanControllingUs and unityVersion are read-only in the engine but can be set here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Every message logged, in order, with its kind; the host's console.</summary>
        public static readonly List<KeyValuePair<LogType, string>> Messages = new List<KeyValuePair<LogType, string>>();

        static void Write(LogType type, object message)
        {
            lock (Messages)
                Messages.Add(new KeyValuePair<LogType, string>(type, message?.ToString()));
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine((type == LogType.Log ? "" : type + ": ") + message);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, LinuxEditor = 16 }

    public static class Application
    {
        /// <summary>The project's Assets folder; the UNITY_PROJECT_PATH variable or the working folder holds the project.</summary>
        public static string dataPath { get; set; } = Path.Combine(Environment.GetEnvironmentVariable("UNITY_PROJECT_PATH") ?? Directory.GetCurrentDirectory(), "Assets");
        public static bool isHumanControllingUs { get; set; }
        public static bool isTestRun { get; set; }
        public static string unityVersion { get; set; } = "6000.0.0f1";
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsEditor :
            OperatingSystem.IsMacOS() ? RuntimePlatform.OSXEditor : RuntimePlatform.LinuxEditor;
    }

    public class Object
    {
        public string name { get; set; }

        /// <summary>The stand-in holds no native memory, so destroying frees nothing.</summary>
        public static void DestroyImmediate(Object obj) { }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float yMax => y + height;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color green => new Color(0, 1, 0);
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text = "") { this.text = text; }
    }
}

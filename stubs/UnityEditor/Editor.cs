// Stands in for the editor's core services (UnityEditor: EditorPrefs, SessionState,
// EditorApplication, ScriptableSingleton, BuildPipeline, FileUtil, AssetDatabase, Unsupported,
// EditorUtility, L10n, EditorAnalytics, InitializeOnLoadAttribute). Preferences and session values
// are kept in memory; the editor loop runs when Update is called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEditor
{
    /// <summary>Marks a class whose static constructor the editor runs once the project's scripts are loaded.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnLoadAttribute : Attribute
    {
    }

    public static class EditorPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        public static void DeleteKey(string key) => s_Values.Remove(key);
        public static bool GetBool(string key, bool defaultValue = false) => s_Values.TryGetValue(key, out var v) ? (bool)v : defaultValue;
        public static void SetBool(string key, bool value) => s_Values[key] = value;
        public static string GetString(string key, string defaultValue = "") => s_Values.TryGetValue(key, out var v) ? (string)v : defaultValue;
        public static void SetString(string key, string value) => s_Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => s_Values.TryGetValue(key, out var v) ? (int)v : defaultValue;
        public static void SetInt(string key, int value) => s_Values[key] = value;
    }

    public static class SessionState
    {
        static readonly Dictionary<string, bool> s_Values = new Dictionary<string, bool>();

        public static bool GetBool(string key, bool defaultValue) => s_Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetBool(string key, bool value) => s_Values[key] = value;
    }

    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        public static CallbackFunction tick;
        public static CallbackFunction delayCall;
        public static event Action editorApplicationQuit;

        static readonly List<(DateTime due, Action action)> s_Delayed = new List<(DateTime, Action)>();

        public static void CallDelayed(Action action, double delaySeconds = 0)
        {
            lock (s_Delayed)
                s_Delayed.Add((DateTime.Now.AddSeconds(delaySeconds), action));
        }

        /// <summary>One turn of the editor loop: the due delayed calls, the delay-call list, then tick.</summary>
        public static void Update()
        {
            List<Action> due;
            lock (s_Delayed)
            {
                due = s_Delayed.Where(d => d.due <= DateTime.Now).Select(d => d.action).ToList();
                s_Delayed.RemoveAll(d => d.due <= DateTime.Now);
            }
            due.ForEach(a => a());
            var calls = delayCall;
            delayCall = null;
            calls?.Invoke();
            tick?.Invoke();
        }

        public static void Quit() => editorApplicationQuit?.Invoke();
    }

    public class ScriptableSingleton<T> : UnityEngine.ScriptableObject where T : ScriptableSingleton<T>, new()
    {
        static T s_Instance;
        /// <summary>
        /// The instance is made with new on first use and never loaded from or saved to a file,
        /// unlike Unity, whose ScriptableSingleton creates it through
        /// ScriptableObject.CreateInstance and reads it from the file its FilePath attribute names.
        /// </summary>
        public static T instance => s_Instance ?? (s_Instance = new T());
    }

    public static class BuildPipeline
    {
        /// <summary>The Android player folder of the install: the UNITY_ANDROID_PLAYER variable, or PlaybackEngines/AndroidPlayer in the working folder.</summary>
        public static string AndroidPlayerDirectory { get; set; } =
            Environment.GetEnvironmentVariable("UNITY_ANDROID_PLAYER") ?? Path.Combine(Directory.GetCurrentDirectory(), "PlaybackEngines", "AndroidPlayer");

        /// <summary>
        /// The target and options are ignored, so every target gets the Android player folder,
        /// unlike Unity, which gives each build target its own playback engine folder.
        /// </summary>
        public static string GetPlaybackEngineDirectory(BuildTarget target, BuildOptions options) => AndroidPlayerDirectory;
        public static string GetBuildToolsDirectory(BuildTarget target) => Path.Combine(AndroidPlayerDirectory, "Tools");
    }

    public static class FileUtil
    {
        public static string[] GetAllFilesRecursive(string path) =>
            Directory.GetFiles(path, "*", SearchOption.AllDirectories).Select(p => p.Replace('\\', '/')).ToArray();
    }

    public static class Unsupported
    {
        /// <summary>
        /// Both answers are fixed at false here, whereas Unity reports whether the running editor
        /// is a source or developer build.
        /// </summary>
        public static bool IsSourceBuild() => false;
        public static bool IsDeveloperBuild() => false;
        public static UnityEngine.Object GetSerializedAssetInterfaceSingleton(string className) => new UnityEngine.Object { name = className };
        public static string GetBaseUnityDeveloperFolder() => Path.GetDirectoryName(BuildPipeline.AndroidPlayerDirectory);
    }

    public static class EditorUtility
    {
        /// <summary>Answers given to the dialogs to come, in order; with none left the dialog takes its ok button.</summary>
        public static readonly Queue<bool> DialogAnswers = new Queue<bool>();

        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            Console.WriteLine($"[{title}] {message}");
            return DialogAnswers.Count == 0 || DialogAnswers.Dequeue();
        }
    }

    public static class L10n
    {
        /// <summary>
        /// The text comes back unchanged, whereas Unity looks it up in the editor's current
        /// language.
        /// </summary>
        public static string Tr(string s) => s;
    }

    /// <summary>The editor's analytics service: each sent event is kept (name, data as JSON) and printed.</summary>
    public static class EditorAnalytics
    {
        public static bool enabled { get; set; } = true;
        public static List<(string name, string json)> SentEvents { get; } = new List<(string name, string json)>();
        public static UnityEngine.Analytics.AnalyticsResult RegisterEventWithLimit(string eventName, int maxEventPerHour, int maxItems, string vendorKey, int ver) =>
            enabled ? UnityEngine.Analytics.AnalyticsResult.Ok : UnityEngine.Analytics.AnalyticsResult.AnalyticsDisabled;

        public static UnityEngine.Analytics.AnalyticsResult SendEventWithLimit(string eventName, object parameters, int ver)
        {
            if (!enabled)
                return UnityEngine.Analytics.AnalyticsResult.AnalyticsDisabled;
            var json = System.Text.Json.JsonSerializer.Serialize(parameters, parameters.GetType(), new System.Text.Json.JsonSerializerOptions { IncludeFields = true });
            SentEvents.Add((eventName, json));
            Console.WriteLine($"Analytics event {eventName} v{ver}: {json}");
            return UnityEngine.Analytics.AnalyticsResult.Ok;
        }
    }
}

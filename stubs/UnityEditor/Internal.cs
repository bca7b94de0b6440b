// Stands in for the editor's internal and helper namespaces the module calls: UnityEditorInternal
// (editor state, profiler port), UnityEditor.Utils (paths, a child process), UnityEditor.Profiling,
// UnityEditor.Scripting.* (the Bee backend program), UnityEditor.PackageManager, UnityEditor.SceneManagement,
// UnityEditor.Build.Reporting, UnityEditor.CrashReporting, and the asset database, plugin importers,
// texture import settings, type cache and progress reporting. State is kept in memory; processes
// and files are real.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Bee.BeeDriver;
using UnityEngine;

namespace UnityEditorInternal
{
    public static class InternalEditorUtility
    {
        /// <summary>
        /// A settable flag that starts true, unlike Unity, where this property is read-only and
        /// reports whether the editor was launched in batch mode.
        /// </summary>
        public static bool inBatchMode { get; set; } = true;
        public static bool isHumanControllingUs { get; set; }
    }

    public static class ProfilerDriver
    {
        public static string directConnectionPort { get; set; } = "34999";
    }
}

namespace UnityEditorInternal.VR
{
    public static class VREditor
    {
        public static bool GetVREnabledOnTargetGroup(UnityEditor.BuildTargetGroup group) => false;
    }
}

namespace UnityEditor.Utils
{
    public static class Paths
    {
        public static string Combine(params string[] components) => Path.Combine(components);
        public static string ConvertSeparatorsToUnity(string path) => path.Replace('\\', '/');
    }

    /// <summary>A child process with its standard output read into memory.</summary>
    public class Program : IDisposable
    {
        protected Process _process = new Process();
        readonly System.Text.StringBuilder m_Output = new System.Text.StringBuilder();

        protected Program() { }
        public Program(ProcessStartInfo si) { _process.StartInfo = si; }

        public void Start()
        {
            _process.Start();
            if (_process.StartInfo.RedirectStandardOutput)
            {
                _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_Output) m_Output.AppendLine(e.Data); };
                _process.BeginOutputReadLine();
            }
        }

        public void WaitForExit() => _process.WaitForExit();
        public int ExitCode => _process.ExitCode;
        public string GetStandardOutputAsString() { lock (m_Output) return m_Output.ToString(); }
        public void Dispose() => _process.Dispose();
    }
}

namespace UnityEditor.Profiling
{
    public struct EditorPerformanceMarker
    {
        public string Name { get; }
        public EditorPerformanceMarker(string name) { Name = name; }
        /// <summary>
        /// Returns an empty scope that records nothing, unlike Unity, where the scope begins a
        /// marker sample and ends it on dispose.
        /// </summary>
        public Unity.Profiling.ProfilerMarker.AutoScope Auto() => default;
    }
}

namespace UnityEditor.Scripting
{
    /// <summary>The scripting backend a player is built with.</summary>
    public static class ScriptingRuntime
    {
        public static ScriptingImplementation Backend => PlayerSettings.GetScriptingBackend(Build.NamedBuildTarget.Android);
    }
}

namespace UnityEditor.Scripting.Compilers
{
    /// <summary>The compiler a script assembly is built with.</summary>
    public enum ScriptCompilerType { Roslyn }
}

namespace UnityEditor.Scripting.ScriptCompilation
{
    public class ILPostProcessingProgram { }

    public static class UnityBeeDriver
    {
        public enum CacheMode { Off, ReadOnly, WriteOnly, ReadWrite }

        /// <summary>The build system's backend executable: the BEE_BACKEND variable, or bee_backend in the build tools folder.</summary>
        public static string BeeBackendExecutable =>
            Environment.GetEnvironmentVariable("BEE_BACKEND") ?? Path.Combine(BuildPipeline.GetBuildToolsDirectory(BuildTarget.Android), "bee_backend");

        public static RunnableProgram UnityBeeBackendProgram(CacheMode mode, StdOutMode stdoutMode) => new SystemProcessRunnableProgram(BeeBackendExecutable);
    }
}

namespace UnityEditor.PackageManager
{
    public enum PackageSource { Unknown, BuiltIn, Registry, Embedded, Local, LocalTarball, Git }

    public class RegistryInfo
    {
        public string name, url;
    }

    public class DependencyInfo
    {
        public string name, version;
    }

    public class PackageInfo
    {
        /// <summary>The packages the project uses.</summary>
        public static List<PackageInfo> Registered { get; } = new List<PackageInfo>();

        public string name, version, resolvedPath;
        public PackageSource source;
        public RegistryInfo registry;
        public DependencyInfo[] resolvedDependencies = new DependencyInfo[0];

        public static PackageInfo[] GetAllRegisteredPackages() => Registered.ToArray();
    }
}

namespace UnityEditor.SceneManagement
{
    public enum NewSceneSetup { EmptyScene, DefaultGameObjects }
    public enum NewSceneMode { Single, Additive }

    public static class EditorSceneManager
    {
        /// <summary>
        /// Ignores both arguments and returns a default Scene, unlike Unity, which creates and
        /// opens a new scene set up as asked.
        /// </summary>
        public static UnityEngine.SceneManagement.Scene NewScene(NewSceneSetup setup, NewSceneMode mode) => new UnityEngine.SceneManagement.Scene();
    }
}

namespace UnityEditor.Build.Reporting
{
    public class BuildReport : ScriptableObject { }

    public class StrippingInfo : ScriptableObject { }
}

namespace UnityEditor.CrashReporting
{
    public static class CrashReportingSettings
    {
        public static bool enabled { get; set; }
    }
}

namespace UnityEditor
{
    public class AssetOrigin
    {
        public int productId;
        public string packageName, packageVersion;
    }

    public class SearchFilter
    {
        public enum SearchArea { AllAssets, InAssetsOnly, InPackagesOnly }
        public SearchArea searchArea;
        public string originalText;
        public bool anyWithAssetOrigin;
        public void ClearSearch() => originalText = "";
    }

    /// <summary>Assets are files below the project folder; a GUID is the asset's path.</summary>
    public static class AssetDatabase
    {
        static string Full(string path) => Path.Combine(Path.GetDirectoryName(Application.dataPath), path);

        public static Dictionary<string, AssetOrigin> Origins { get; } = new Dictionary<string, AssetOrigin>();

        public static bool AssetPathExists(string path) => File.Exists(Full(path)) || Directory.Exists(Full(path));
        public static string MoveAsset(string oldPath, string newPath)
        {
            // A failed move throws from File.Move here, while Unity's MoveAsset returns an error
            // message and gives an empty string only on success.
            File.Move(Full(oldPath), Full(newPath));
            return "";
        }
        /// <summary>The path itself while free, else the first free one with " 1", " 2"... before its extension.</summary>
        public static string GenerateUniqueAssetPath(string path)
        {
            var unique = path;
            for (var i = 1; AssetPathExists(unique); i++)
                unique = Path.Combine(Path.GetDirectoryName(path), $"{Path.GetFileNameWithoutExtension(path)} {i}{Path.GetExtension(path)}");
            return unique;
        }
        /// <summary>
        /// Does nothing, unlike Unity, which imports the asset at the path.
        /// </summary>
        public static void ImportAsset(string path) { }
        /// <summary>
        /// The GUID comes back unchanged as the path, unlike Unity, which looks the path up in the
        /// asset database.
        /// </summary>
        public static string GUIDToAssetPath(string guid) => guid;
        public static string[] FindAssets(SearchFilter filter) => filter.anyWithAssetOrigin ? Origins.Keys.ToArray() : new string[0];
        public static AssetOrigin GetAssetOrigin(string guid) => Origins.TryGetValue(guid, out var o) ? o : new AssetOrigin();
    }

    public static class Selection
    {
        public static UnityEngine.Object activeObject { get; set; }
    }

    public static class TypeCache
    {
        /// <summary>Non-abstract and abstract types in the loaded assemblies deriving from T.</summary>
        public static IList<Type> GetTypesDerivedFrom<T>() =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .Where(t => t != typeof(T) && typeof(T).IsAssignableFrom(t)).ToList();
    }

    public static class BuildPipelineInterfaces
    {
        public static int CompareICallbackOrder(Build.IOrderedCallback a, Build.IOrderedCallback b) => a.callbackOrder.CompareTo(b.callbackOrder);
    }

    public static class Progress
    {
        [Flags]
        public enum Options { None = 0, Managed = 1 << 1 }
        static int s_Next;
        /// <summary>
        /// Only hands out increasing ids and shows nothing; Report and Remove ignore their calls,
        /// unlike Unity, which lists and updates the task in its background tasks display.
        /// </summary>
        public static int Start(string name, string description = null, Options options = Options.None, int parentId = -1) => ++s_Next;
        public static void Report(int id, float progress) { }
        public static void Remove(int id) { }
    }

    public class PluginImporter : AssetImporter
    {
        /// <summary>The project's plugin importers.</summary>
        public static List<PluginImporter> All { get; } = new List<PluginImporter>();
        public static List<Modules.PluginDesc> ExtensionPlugins { get; } = new List<Modules.PluginDesc>();

        readonly Dictionary<string, string> m_PlatformData = new Dictionary<string, string>();
        public bool isNativePlugin { get; set; } = true;

        public string GetPlatformData(BuildTarget platform, string key) => m_PlatformData.TryGetValue(platform + "/" + key, out var v) ? v : "";
        public void SetPlatformData(BuildTarget platform, string key, string value) => m_PlatformData[platform + "/" + key] = value;

        public static PluginImporter[] GetImporters(BuildTarget platform) => All.ToArray();
        public static IEnumerable<Modules.PluginDesc> GetExtensionPlugins(BuildTarget target) => ExtensionPlugins;
    }

    public class AssetImporter : UnityEngine.Object
    {
        public string assetPath { get; set; }
    }

    public enum TextureImporterFormat { Automatic = -1, ETC2_RGBA8 = 47, ASTC_HDR_4x4 = 66, ASTC_HDR_12x12 = 71 }
    public enum AndroidETC2FallbackOverride { UseBuildSettings = 0, Quality32Bit = 1, Quality16Bit = 2, Quality32BitDownscaled = 3 }

    public class TextureImporterPlatformSettings
    {
        public TextureImporterFormat format = TextureImporterFormat.Automatic;
        public AndroidETC2FallbackOverride androidETC2FallbackOverride;
    }

    public class TextureImportPlatformSettings
    {
        public static readonly int[] kAndroidETC2FallbackOverrideValues = { 0, 1, 2, 3 };
        public TextureImporterPlatformSettings platformTextureSettings = new TextureImporterPlatformSettings();
        public SerializedProperty androidETC2FallbackOverrideProperty;

        public void SetAndroidETC2FallbackOverrideForAll(AndroidETC2FallbackOverride value) => platformTextureSettings.androidETC2FallbackOverride = value;
    }

    public class BaseTextureImportPlatformSettings
    {
        public TextureImportPlatformSettings model = new TextureImportPlatformSettings();
    }

    public class DefaultTextureImportSettingsExtension : Modules.ITextureImportSettingsExtension
    {
        public virtual void ShowImportSettings(BaseTextureImportPlatformSettings baseEditor) { }
    }
}

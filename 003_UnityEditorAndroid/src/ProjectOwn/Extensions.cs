/*
 * The project's own editor extensions that no part holds, written from their callers: the plugin
 * importer extension (a plugin's CPU architecture and where it goes in the player), the shared
 * library type a native plugin is marked with, the Android icon kinds, the asset pack importers,
 * and the settings and preferences extensions the module hands the editor.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Android.Gradle;
using Unity.Android.Types;
using UnityEditor.Modules;

namespace UnityEditor.Android
{
    public enum AndroidSharedLibraryType
    {
        Executable,
        Symbol
    }

    internal class AndroidPluginImporterExtension : IPluginImporterExtension
    {
        internal const string cpuTag = "CPU";

        static readonly (string abi, AndroidArchitecture architecture)[] k_AbiFolders =
        {
            ("armeabi-v7a", AndroidArchitecture.ARMv7), ("arm64-v8a", AndroidArchitecture.ARM64),
            ("x86_64", AndroidArchitecture.X86_64), ("x86", AndroidArchitecture.X86)
        };

        public static bool HasNativeLibraryExtension(string path) => string.Equals(Path.GetExtension(path), ".so", StringComparison.OrdinalIgnoreCase);
        public static bool HasSharedLibrarySymbolExtension(string path) => HasNativeLibraryExtension(path);

        /// <summary>
        /// The architecture a plugin is marked with, e.g. "arm64" or "ARM64". An unmarked native
        /// library takes the ABI folder it sits in (…/arm64-v8a/libfoo.so gives ARM64); anything
        /// else gives None.
        /// </summary>
        public static AndroidArchitecture ResolveArchitecture(string path, string cpu)
        {
            if (!string.IsNullOrEmpty(cpu) && Enum.TryParse<AndroidArchitecture>(cpu, true, out var architecture) && architecture != AndroidArchitecture.All)
                return architecture;
            if (!HasNativeLibraryExtension(path))
                return AndroidArchitecture.None;
            var folders = path.Replace('\\', '/').Split('/');
            foreach (var (abi, arch) in k_AbiFolders)
                if (folders.Contains(abi))
                    return arch;
            return AndroidArchitecture.None;
        }

        /// <summary>
        /// Where a plugin goes in the Gradle project, as 001 places it (ResolvePluginPathInProject).
        /// An asset pack plugin goes below the pack: native libraries under libs/&lt;ABI&gt;,
        /// archives under libs, library folders by their name.
        /// </summary>
        public static string CalculateFinalPluginPath(string assetPath, bool isAssetPackage, AndroidArchitecture architecture)
        {
            if (!isAssetPackage)
                return AndroidProjectGradle.ResolvePluginPathInProject(assetPath, isSymbolFile: false, architecture);
            var name = Path.GetFileName(assetPath.TrimEnd('/', '\\'));
            string path;
            if (HasNativeLibraryExtension(assetPath))
                path = architecture == AndroidArchitecture.None ? string.Empty : $"libs/{AndroidTargetDeviceType.GetTargetDeviceType(architecture).ABI}/{name}";
            else if (new[] { ".aar", ".jar" }.Contains(Path.GetExtension(assetPath).ToLowerInvariant()))
                path = "libs/" + name;
            else
                path = name;
            return isAssetPackage && path.Length > 0 ? "src/main/assets/" + path : path;
        }
    }

    internal static class AndroidPlatformIconKind
    {
        public static readonly PlatformIconKind Adaptive = new PlatformIconKind("Adaptive");
        public static readonly PlatformIconKind Round = new PlatformIconKind("Round");
        public static readonly PlatformIconKind Legacy = new PlatformIconKind("Legacy");
    }

    /// <summary>The project's custom asset packs: folders ending in .androidpack.</summary>
    internal class AndroidAssetPackImporter : AssetImporter
    {
        public static AndroidAssetPackImporter[] GetAllImporters()
        {
            var assets = UnityEngine.Application.dataPath;
            if (!Directory.Exists(assets))
                return new AndroidAssetPackImporter[0];
            var project = Path.GetDirectoryName(assets);
            return Directory.GetDirectories(assets, "*.androidpack", SearchOption.AllDirectories)
                .Select(d => new AndroidAssetPackImporter { assetPath = Path.GetRelativePath(project, d).Replace('\\', '/') })
                .ToArray();
        }
    }

    internal static class AndroidAssetPacks
    {
        public const string dataPackName = "UnityDataAssetPack";
        public const string streamingAssetsPackName = "UnityStreamingAssetsPack";
    }

    internal class PlayerSettingsEditorExtension : ISettingEditorExtension
    {
        /// <summary>Takes a file out of the build by renaming it to name.backup (or .backup1, .backup2… when taken).</summary>
        internal static void DisableAssetByRenamingToBackup(string path)
        {
            if (!File.Exists(path))
                return;
            var destination = path + ".backup";
            for (var i = 1; File.Exists(destination); i++)
                destination = path + ".backup" + i;
            File.Move(path, destination);
        }
    }

    internal class AndroidPreferenceWindowExtension : IPreferenceWindowExtension { }
}

namespace UnityEditor.Android
{
    public static partial class AndroidPluginImporterUtilties
    {
        static readonly string[] k_OtherPlatformFolders = { "ios", "tvos", "visionos", "webgl", "x86", "x86_64", "windows", "macos", "linux", "editor" };

        /// <summary>
        /// False for a plugin kept for another platform or for the editor: one inside an Editor
        /// folder, or directly in a Plugins/&lt;platform&gt; folder such as Plugins/iOS.
        /// </summary>
        internal static bool IsIncludedBuild(string path)
        {
            var folders = path.Replace('\\', '/').Split('/');
            for (var i = 0; i < folders.Length - 1; i++)
            {
                if (string.Equals(folders[i], "Editor", StringComparison.OrdinalIgnoreCase))
                    return false;
                if (string.Equals(folders[i], "Plugins", StringComparison.OrdinalIgnoreCase) && i + 2 < folders.Length
                    && k_OtherPlatformFolders.Contains(folders[i + 1].ToLowerInvariant()))
                    return false;
            }
            return true;
        }
    }
}

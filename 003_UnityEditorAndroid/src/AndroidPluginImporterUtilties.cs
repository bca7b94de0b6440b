/*
 * Extension methods on PluginImporter that store a native plugin's Android shared-library type and
 * CPU architecture as Android platform-data strings. Setters throw on values they refuse to store.
 * Getters fall back to a default when nothing usable is stored.
 */
using Unity.Android.Types;

namespace UnityEditor.Android
{
    // Since the only way of extending PluginImporter is to add extension methods we are putting the specific Android stuff in a separate class.
    public static partial class AndroidPluginImporterUtilties
    {
        public static void SetAndroidSharedLibraryType(this PluginImporter importer, AndroidSharedLibraryType type)
        {
            // Symbol is refused unless the asset path has the shared-library symbol extension; the
            // exception is thrown before anything is written.
            if (type == AndroidSharedLibraryType.Symbol
                && !AndroidPluginImporterExtension.HasSharedLibrarySymbolExtension(importer.assetPath))
                throw new System.Exception($"Cannot set '{importer.assetPath}' be a shared library symbol, since it has invalid extension. All symbol files has to have .so extension");

            importer.SetPlatformData(BuildTarget.Android, PluginKeys.AndroidSharedLibraryType, type.ToString());
        }

        public static AndroidSharedLibraryType GetAndroidSharedLibraryType(this PluginImporter importer)
        {
            // The type is stored as the enum name by SetAndroidSharedLibraryType.
            var slType = importer.GetPlatformData(BuildTarget.Android, PluginKeys.AndroidSharedLibraryType);
            if (string.IsNullOrEmpty(slType))
            {
                //@NOTE: Set default.
                return AndroidSharedLibraryType.Executable;
            }

            AndroidSharedLibraryType value;
            // Parsing ignores case, so "symbol" reads as Symbol; text that cannot be parsed falls
            // through to Executable.
            if (System.Enum.TryParse<AndroidSharedLibraryType>(slType, true, out value))
                return value;

            return AndroidSharedLibraryType.Executable;
        }

        public static void SetAndroidCPU(this PluginImporter importer, AndroidArchitecture architecture)
        {
            // All and None are rejected, so only a specific architecture is ever stored.
            if (architecture == AndroidArchitecture.All || architecture == AndroidArchitecture.None)
                throw new System.Exception($"Invalid CPU value: {architecture}");

            importer.SetPlatformData(BuildTarget.Android, AndroidPluginImporterExtension.cpuTag, architecture.ToString());
        }

        public static AndroidArchitecture GetAndroidCPU(this PluginImporter importer)
        {
            string tagValue = importer.GetPlatformData(BuildTarget.Android, AndroidPluginImporterExtension.cpuTag);
            if (string.IsNullOrEmpty(tagValue))
                return AndroidArchitecture.None;

            // Stored text is resolved together with the asset path rather than parsed here.
            return AndroidPluginImporterExtension.ResolveArchitecture(importer.assetPath, tagValue);
        }
    }
}

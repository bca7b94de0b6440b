/*
 * The main input of the Android player build program: how the player is split and built, the
 * Gradle (and Visual Studio) project description, and what the editor found about the project.
 */
using Unity.Android.Types;

namespace AndroidPlayerBuildProgram.Data
{
    public partial class AndroidPlayerBuildConfiguration
    {
        public AndroidApplicationSplitMode ApplicationSplitMode { get; set; }
        public bool TargetTextureCompression { get; set; }
        public AndroidBuildSystem BuildSystem { get; set; }
        public AndroidGradleProjectCreateInfo GradleProjectCreateInfo { get; set; }
        public AndroidVisualStudioProjectCreateInfo VisualStudioCreateInfo { get; set; }
        public AndroidGradleResourcesInformation GradleResourcesInformation { get; set; }
        public AndroidArchitecture Architectures { get; set; }
        public AndroidBuildType BuildType { get; set; }
        public AndroidScriptingImplementation ScriptingImplementation { get; set; }
        public AndroidApplicationEntry ApplicationEntry { get; set; }
        public string ApplicationName { get; set; }
        public bool EnableArmv9SecurityFeatures { get; set; }
        public bool PatchPackage { get; set; }
        public AndroidCreateSymbols CreateSymbols { get; set; }
        public AndroidSymbol[] UserSymbols { get; set; } = new AndroidSymbol[0];
        public string[] PreloadedJavaClasses { get; set; } = new string[0];
        /// <summary>Folders of custom asset packs; null when there are none.</summary>
        public string[] CustomAssetPacks { get; set; }
        public string BuildFingerPrintContents { get; set; }
        /// <summary>Features whose use is reported back in the output.</summary>
        public string[] TrackedFeatures { get; set; } = new string[0];
        /// <summary>Assemblies holding project-file modifiers; checked for the project file APIs they call.</summary>
        public string[] ConfigurationManagerAssemblies { get; set; } = new string[0];
        public bool PostGenerateGradleCallbackUsed { get; set; }
        /// <summary>Packages to report to the Play Store, when GradleProjectCreateInfo.ReportGooglePlayAppDependencies is set.</summary>
        public AndroidUnityPackageInfo[] DependenciesProtobufForPlayStoreReporting { get; set; }
    }

    /// <summary>A native symbol file supplied by the user for one ABI.</summary>
    public partial class AndroidSymbol
    {
        public string AssetPath { get; set; }
        public string ABI { get; set; }
    }

    /// <summary>A package the project uses, as reported to the Play Store.</summary>
    public partial class AndroidUnityPackageInfo
    {
    }
}

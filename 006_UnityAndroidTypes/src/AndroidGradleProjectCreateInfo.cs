/*
 * Gathers the inputs for generating a Gradle project. These include the host and SDK/NDK paths,
 * templates, SDK levels and versioning, target architectures, keystore signing details, the
 * scripting backend with its IL2CPP configuration, and asset packs, libraries and sources. The
 * List members start as empty lists, so callers can add to them directly. The array members such
 * as AssetPacks, Dependencies and ABI lists start null.
 */
using System.Collections.Generic;

namespace Unity.Android.Types
{
    /// <summary>
    /// Gives uncompressed-file rules two ways, by relative file path and by file extension.
    /// </summary>
    public class AndroidNoCompressOptions
    {
        public string[] RelativeFilePaths { get; set; }
        public string[] FileExtensions { get; set; }
    }

    public class AndroidGradleProjectCreateInfo
    {
        public AndroidHostPlatform HostPlatform { get; set; }
        public AndroidApplicationType ApplicationType { get; set; }
        public AndroidBuildType BuildType { get; set; }
        public string AndroidSDKPath { get; set; }
        public string AndroidNDKPath { get; set; }
        public int PreferredHeapSizeForJVM { get; set; }
        public string UnityLibraryTemplatePath { get; set; }
        public string LauncherTemplatePath { get; set; }
        public string BaseProjectTemplatePath { get; set; }
        public string GradlePropertiesTemplatePath { get; set; }
        public string GradleLibraryTemplatePath { get; set; }
        public string ProguardUserPath { get; set; }
        public string SettingsTemplatePath { get; set; }
        public string BuildTools { get; set; }
        public int TargetSDKVersion { get; set; }
        public int MinSDKVersion { get; set; }
        public string PackageName { get; set; }
        /// <summary>
        /// A flag set, so several architectures can be combined.
        /// AndroidTargetDeviceType.GetTargetDeviceTypes expands it into one descriptor per set bit,
        /// for example ARMv7|ARM64 into two descriptors.
        /// </summary>
        public AndroidArchitecture Architectures { get; set; }
        public bool BuildApkPerCpuArchitecture { get; set; }
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
        public int Minify { get; set; }
        public AndroidNoCompressOptions NoCompressOptions { get; set; }
        /// <summary>
        /// Together with the Keystore members that follow, describes a custom signing keystore: its
        /// path, name, password, alias and alias password.
        /// </summary>
        public bool UseCustomKeystore { get; set; }
        public string KeystorePath { get; set; }
        public string KeystoreName { get; set; }
        public string KeystorePassword { get; set; }
        public string KeystoreAliasName { get; set; }
        public string KeystoreAliasPassword { get; set; }
        /// <summary>
        /// Defaults to None (-1) rather than to the enum's zero value. A freshly created instance
        /// therefore does not read as Mono, which is 0.
        /// </summary>
        public AndroidScriptingImplementation ScriptingImplementation { get; set; } = AndroidScriptingImplementation.None;
        public AndroidIL2CppConfiguration IL2CppConfiguration { get; set; }
        public string PlayerPackage { get; set; }
        public string PlayerPackageTools { get; set; }
        public bool SymlinkSources { get; set; }
        public bool InstallIntoBuildsFolder { get; set; }
        /// <summary>
        /// Settings that go with InstallIntoBuildsFolder; here it holds only the engine-stripping
        /// flag.
        /// </summary>
        public InstallIntoBuildsFolderData InstallIntoBuildsFolderData { get; set; }
        public string UnityPath { get; set; }
        public string UnityProjectPath { get; set; }
        public AndroidAssetPack[] AssetPacks { get; set; }
        public List<string> AndroidLibraries { get; set; } = new List<string>();
        public List<string> AARFiles { get; set; } = new List<string>();
        public List<string> BuiltinJavaSourcePaths { get; set; } = new List<string>();
        public List<AndroidSourceFile> JavaSourcePaths { get; set; } = new List<AndroidSourceFile>();
        public List<AndroidSourceFile> KotlinSourcePaths { get; set; } = new List<AndroidSourceFile>();
        public string[] Dependencies { get; set; }
        public string AndroidJavaPath { get; set; }
        /// <summary>
        /// Template and output paths under the names the Gradle project generator reads.
        /// </summary>
        public string UnityLibraryBuildGradleTemplatePath { get; set; }
        public string LauncherBuildGradleTemplatePath { get; set; }
        public string ProjectLevelBuildGradleTemplatePath { get; set; }
        public string UnityProguardTemplatePath { get; set; }
        public string LauncherBuildGradleRelativePath { get; set; }
        public string UnityLibraryBuildGradleRelativePath { get; set; }
        public string BaseProjectBuildGradleRelativePath { get; set; }
        public string GradlePropertiesRelativePath { get; set; }
        public string LocalPropertiesRelativePath { get; set; }
        public string GradleSettingsRelativePath { get; set; }
        public string UserProguardRelativePath { get; set; }
        public string UnityProguardRelativePath { get; set; }
        public string GradleVersion { get; set; }
        public bool OverrideCMakeIntermdiateDirectory { get; set; }
        public AndroidApplicationEntry ApplicationEntry { get; set; }
        public string[] JarFiles { get; set; }
        public bool UseOptimizedFramePacing { get; set; }
        public bool ReportGooglePlayAppDependencies { get; set; }
        public string UnityVersion { get; set; }
        public string[] EnvironmentVariableInputs { get; set; }
        public string ArtifactsPath { get; set; }
        public string[] AdditionalLibrariesRelativePaths { get; set; }
        public AdditionalUserOutputs AdditionalUserOutputs { get; set; } = new AdditionalUserOutputs();
        public string[] AdditionalUserInputs { get; set; } = new string[0];
        public UserCopyData UserCopyData { get; set; } = new UserCopyData();
    }
}

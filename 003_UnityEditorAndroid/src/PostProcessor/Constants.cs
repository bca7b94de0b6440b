/*
 * Holds the string keys under which post-build tasks store and read values in the shared
 * PostProcessorContext, plus a few fixed relative paths and numeric project-type codes. In this
 * program, tasks read keys such as StagingArea, TargetArchitectures, InstallPath and
 * GradleProjectOutput through context.Get and publish JavaTools through context.Set. A key's text
 * must therefore match wherever a value is stored and wherever it is read back.
 */
namespace UnityEditor.Android.PostProcessor
{
  internal static class Constants
  {
    /// <summary>
    /// Each key's text equals its constant's name, and lookups go by the text. Changing the text of
    /// a constant breaks every value stored under the old text.
    /// </summary>
    public const  string AutoRunPlayer       = "AutoRunPlayer";
    public const  string BuildApkPerCpuArchitecture = "BuildApkPerCpuArchitecture";
    public const  string BuildType           = "BuildType";
    public const  string BuildReport             = "BuildReport";
    public const  string BuildTarget             = "BuildTarget";
    public const  string BuildSystem         = "BuildSystem";
    public const  string CreateSymbols       = "CreateSymbols";
    public const  string DeploymentTargets   = "DeploymentTargets";
    public const  string DevelopmentPlayer   = "DevelopmentPlayer";
    public const  string DeviceTypes         = "DeviceTypes";
    public const  string ExportAndroidProject = "ExportAndroidProject";

    public const  string Plugins             = "Plugins";
    public const  string PluginFolders             = "PluginFolders";
    public const  string InstallPath         = "InstallPath";
    public const  string InstallDirectory    = "InstallDirectory";
    public const  string JavaTools           = "JavaTools";
    public const  string Minification        = "Minification";
    public const  string MinSDKVersion       = "MinSDKVersion";
    public const  string PackageName         = "PackageName";
    public const  string PlayerPackage       = "PlayerPackage";
    public const  string ProjectType         = "ProjectType";
    public const  string SafeProductName     = "SafeProductName";
    public const  string ScriptingBackend    = "ScriptingBackend";
    public const  string SDKTools        = "SDKTools";
    public const  string SourceBuild         = "SourceBuild";
    public const  string StagingArea         = "StagingArea";
    public const  string StripEngineCode     = "StripEngineCode";
    public const  string TargetArchitectures = "TargetArchitectures";
    public const  string TargetSDKVersion    = "TargetSDKVersion";
    public const  string ApplicationSplitMode = "ApplicationSplitMode";
    public const  string CustomAssetPacks    = "CustomAssetPacks";
    public const  string Variation           = "Variation";
    public const  string BuildAppBundle      = "BuildAppBundle";
    public const  string PatchPackage        = "PatchPackage";
    public const string SymlinkSources = "SymlinkSources";
    public const string LibraryManifestRelativePath = "LibraryManifestRelativePath";
    public const string Il2CppBackupFolder = "Il2CppBackupFolder";
    public const string BuildProgramOutput = "BuildProgramOutput";
    public const string GradleProjectOutput = "GradleProjectOutput";

    /// <summary>
    /// This field is not readonly. AndroidIntermediateGradleProjectPath below is computed from it
    /// once during static initialization, giving Library/Bee/Android/Prj, so a later assignment
    /// here does not change that field.
    /// </summary>
    internal static string AndroidLibraryPath = @"Library/Bee/Android";
    internal static string AndroidIntermediateGradleProjectPath = AndroidLibraryPath + "/Prj";

    internal static string AndroidPluginPath = @"Assets/Plugins/Android";
    public const string MonoLibName = "libmonobdwgc-2.0.so";

    /// <summary>
    /// Numeric codes for the ProjectType setting. Only these two values are named in this class.
    /// </summary>
    public const int ProjectType_Gradle                   = 1;
    public const int ProjectType_VisualStudio             = 3;
    /// <summary>
    /// This key's text matches the name of the GradleBuildResult class in the Tasks namespace.
    /// </summary>
    public const string GradleBuildResult = "GradleBuildResult";
    public const string UserSymbols = "UserSymbols";
  }
}

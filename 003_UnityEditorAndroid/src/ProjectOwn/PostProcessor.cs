/*
 * The project's own post-processing frame that no part holds, written from its callers: the task
 * interface and its runner, the way a task stops the build, the shared context and the steps run
 * around the build program (PostProcessAndroidPlayer), the folders of the player's libraries
 * (TasksCommon), and the first tasks: the context set up from the build arguments and settings
 * (Initializer), the check that an export does not overwrite another project, and the TV banner;
 * after the Gradle build, the copy of its packages and the symbols package to the install path.
 */
using System;
using System.IO;
using System.Linq;
using AndroidPlayerBuildProgram.Data;
using Unity.Android.Types;
using UnityEditor.Android.PostProcessor.Tasks;
using UnityEditor.Build;
using UnityEditor.Build.Reporting;
using UnityEditor.Modules;
using UnityEditorInternal;

namespace UnityEditor.Android.PostProcessor
{
    internal delegate void ProgressHandler(IPostProcessorTask task, string message);

    internal interface IPostProcessorTask
    {
        string Name { get; }
        event ProgressHandler OnProgress;
        void Execute(PostProcessorContext context);
    }

    /// <summary>Runs its tasks in the order they were added; a task that aborts stops the rest.</summary>
    internal class PostProcessRunner
    {
        readonly BuildReport m_Report;
        readonly System.Collections.Generic.List<IPostProcessorTask> m_Tasks = new System.Collections.Generic.List<IPostProcessorTask>();

        public PostProcessRunner(BuildReport report) { m_Report = report; }

        public void AddNextTask(IPostProcessorTask task)
        {
            task.OnProgress += (t, message) => Console.WriteLine($"{t.Name}: {message}");
            m_Tasks.Add(task);
        }

        public void RunAllTasks(PostProcessorContext context)
        {
            foreach (var task in m_Tasks)
                task.Execute(context);
        }
    }

    internal static class CancelPostProcess
    {
        /// <summary>Shows the reason (a dialog when a person is at the editor) and stops the build.</summary>
        public static void AbortBuild(string title, string message, Exception ex = null)
        {
            if (!InternalEditorUtility.inBatchMode)
                EditorUtility.DisplayDialog(title, message, "Ok");
            AbortBuildWithoutDialog(title + ": " + message, ex);
        }

        public static void AbortBuildWithoutDialog(string message, Exception ex = null)
        {
            UnityEngine.Debug.LogError(message);
            throw new ProcessAbortedException(message);
        }
    }
}

namespace UnityEditor.Android
{
    using PostProcessor;
    using PostProcessor.Tasks;

    /// <summary>The context shared by the build's steps and what runs before and after the build program.</summary>
    internal static class PostProcessAndroidPlayer
    {
        public static PostProcessorContext Context { get; private set; } = new PostProcessorContext();

        /// <summary>Each build starts with an empty context.</summary>
        public static void PrepareForBuild(BuildOptions options, BuildTarget target) => Context = new PostProcessorContext();

        /// <summary>The minification bits of the Gradle project: 2 for release, 4 for debug.</summary>
        public static int GetMinificationValue() =>
            (PlayerSettings.Android.minifyRelease ? 2 : 0) | (PlayerSettings.Android.minifyDebug ? 4 : 0);

        /// <summary>
        /// After the build program: its usage events, the checks, then, unless the project is only
        /// exported, the Gradle or Visual Studio build of the project it wrote, the copy of its
        /// outputs, the symbols and the bundle size.
        /// </summary>
        public static BuildProperties PostProcess(BuildPostProcessArgs args, AndroidPlayerBuildProgramOutput output)
        {
            var context = Context;
            context.Set("BuildProgramOutput", output);
            context.Set("GradleProjectOutput", output.GradleProjectDir);
            AndroidFeatureTracker.SendUsedFeaturesEvent(output.UsedFeatures, context.Get<int>("TargetSDKVersion"));
            AndroidEditorAnalytics.SendAssetPacksBuildEvent(context.Get<AndroidApplicationSplitMode>("ApplicationSplitMode") == AndroidApplicationSplitMode.UsingAssetPacks,
                context.Get<string[]>("CustomAssetPacks").Length);

            var runner = new PostProcessRunner(args.report);
            runner.AddNextTask(new CheckPrerequisites());
            runner.AddNextTask(new CheckSettings());
            runner.AddNextTask(new CheckUserResources());
            runner.AddNextTask(new CheckAndroidJDK());
            var exportOnly = context.Get<bool>("ExportAndroidProject") && !context.Get<bool>("AutoRunPlayer");
            if (!exportOnly)
            {
                runner.AddNextTask(new CheckAndroidNDK());
                if (context.Get<AndroidBuildSystem>("BuildSystem") == AndroidBuildSystem.VisualStudio)
                    runner.AddNextTask(new BuildVisualStudioProject());
                else
                    runner.AddNextTask(new BuildGradleProject());
                runner.AddNextTask(new CopyBuildOutputs());
                runner.AddNextTask(new AppendExtraSymbols());
                if (context.Get<bool>("BuildAppBundle") && context.Get<AndroidBuildType>("BuildType") == AndroidBuildType.Release && PlayerSettings.Android.appBundleSizeToValidate > 0)
                    runner.AddNextTask(new CheckApksSize());
            }
            runner.RunAllTasks(context);
            return UnityEngine.ScriptableObject.CreateInstance<BuildProperties>();
        }

        /// <summary>Installs the built package on each scanned device and starts the exported manifest's launcher activity.</summary>
        public static void Launch(BuildTarget target, string installPath, BuildReport report)
        {
            var adb = ADB.GetInstance() ?? throw new ProcessAbortedException("Unable to launch the player: adb not found.");
            var manifest = Path.Combine(Context.Get<string>("GradleProjectOutput"), Unity.Android.Gradle.AndroidProjectGradle.LibraryManifestRelativePath);
            var activity = Unity.Android.Gradle.Manifest.AndroidManifestUtils.GetActivityWithLauncherIntent(manifest).Attributes.Name.Get();
            var package = Context.Get<string>("PackageName");
            foreach (var device in AndroidExtensionData.Proxies)
            {
                adb.Run(new[] { "-s", device.Id, "install", "-r", $"\"{installPath}\"" }, "Unable to install " + installPath);
                adb.Run(new[] { "-s", device.Id, "shell", "am", "start", "-n", $"{package}/{activity}" }, $"Unable to start {package} on {device.Id}");
            }
        }
    }
}

namespace UnityEditor.Android.PostProcessor.Tasks
{
    /// <summary>The folders of the player's prebuilt libraries for the build's variation.</summary>
    internal static class TasksCommon
    {
        static string Variation(PostProcessorContext context) =>
            Path.Combine(context.Get<string>("PlayerPackage"), "Variations", context.Get<string>("Variation"));

        public static string GetLibsDirectory(PostProcessorContext context) => Path.Combine(Variation(context), "Libs");
        public static string GetStaticLibsDirectory(PostProcessorContext context) => Path.Combine(Variation(context), "StaticLibs");
        public static string GetCommonStaticLibsDirectory(PostProcessorContext context) => Path.Combine(Path.GetDirectoryName(Variation(context)), "Common", "StaticLibs");
        public static string GetMonoLibsDirectory(PostProcessorContext context) => Path.Combine(Variation(context), "MonoLibs");
        public static string GetClassDirectory(PostProcessorContext context) => Path.Combine(Variation(context), "Classes");
    }

    /// <summary>Fills the shared context from the build arguments and the settings, for every later step.</summary>
    internal class Initializer : IPostProcessorTask
    {
        readonly BuildPostProcessArgs m_Args;
        readonly bool m_CreateSolution;
        readonly string m_Il2CppBackupFolder;

        public Initializer(BuildPostProcessArgs args, bool createSolution, string il2cppBackupFolder)
        {
            m_Args = args;
            m_CreateSolution = createSolution;
            m_Il2CppBackupFolder = il2cppBackupFolder;
        }

        public string Name => "Initializing";
        public event ProgressHandler OnProgress;

        public void Execute(PostProcessorContext context)
        {
            OnProgress?.Invoke(this, "Initializing the Android build");
            var options = m_Args.options;
            var development = (options & BuildOptions.Development) != 0 || EditorUserBuildSettings.development;
            var backend = PlayerSettings.GetScriptingBackend(NamedBuildTarget.Android);
            var buildSystem = EditorUserBuildSettings.androidBuildSystem;
            var architectures = PlayerSettings.Android.targetArchitectures;
            var deviceTypes = AndroidTargetDeviceType.All.Where(d => (architectures & d.TargetArchitecture) != 0).ToArray();
            var bundle = EditorUserBuildSettings.buildAppBundle;
            var targetSdk = (int)PlayerSettings.Android.targetSdkVersion;
            if (targetSdk == 0)
                targetSdk = AndroidPlatformIconProvider.GetCurrentSetAndroidSDKVersion();

            context.Set("BuildTarget", m_Args.target);
            context.Set("BuildReport", m_Args.report);
            context.Set("PlayerPackage", m_Args.playerPackage);
            context.Set("StagingArea", m_Args.stagingArea);
            context.Set("InstallPath", m_Args.installPath);
            context.Set("InstallDirectory", Path.GetDirectoryName(m_Args.installPath ?? ""));
            context.Set("Il2CppBackupFolder", m_Il2CppBackupFolder);
            context.Set("ExportAndroidProject", m_CreateSolution && !GetInstallingIntoBuildsFolder(options));
            context.Set("AutoRunPlayer", (options & BuildOptions.AutoRunPlayer) != 0);
            context.Set("DevelopmentPlayer", development);
            context.Set("BuildType", development ? AndroidBuildType.Development : AndroidBuildType.Release);
            context.Set("ScriptingBackend", backend);
            context.Set("Variation", $"{(backend == ScriptingImplementation.IL2CPP ? "il2cpp" : "mono")}/{(development ? "Development" : "Release")}");
            context.Set("BuildSystem", buildSystem);
            context.Set("SDKTools", buildSystem == AndroidBuildSystem.VisualStudio
                ? new VisualStudioAndroidSDKTools(AndroidSDKTools.GetInstanceOrThrow().SDKRootDir)
                : AndroidSDKTools.GetInstanceOrThrow());
            context.Set("TargetArchitectures", architectures);
            context.Set("DeviceTypes", deviceTypes);
            context.Set("FilteredDeviceTypes", deviceTypes);
            context.Set("TargetSDKVersion", targetSdk);
            context.Set("MinSDKVersion", (int)PlayerSettings.Android.minSdkVersion);
            context.Set("PackageName", PlayerSettings.GetApplicationIdentifier(NamedBuildTarget.Android));
            context.Set("BuildAppBundle", bundle);
            context.Set("BuildApkPerCpuArchitecture", PlayerSettings.Android.buildApkPerCpuArchitecture && !bundle);
            context.Set("ApplicationSplitMode", bundle && AndroidAssetPackImporter.GetAllImporters().Length > 0 ? AndroidApplicationSplitMode.UsingAssetPacks : AndroidApplicationSplitMode.Disabled);
            context.Set("CustomAssetPacks", AndroidAssetPackImporter.GetAllImporters().Select(i => i.assetPath).ToArray());
            context.Set("TargetTextureCompression", bundle && PlayerSettings.Android.textureCompressionFormats.Length > 1);
            context.Set("SymlinkSources", EditorUserBuildSettings.symlinkSources);
            context.Set("StripEngineCode", PlayerSettings.stripEngineCode && backend == ScriptingImplementation.IL2CPP);
            context.Set("SourceBuild", Unsupported.IsSourceBuild());
            context.Set("PatchPackage", (options & BuildOptions.PatchPackage) != 0);
            context.Set("CreateSymbols", EditorUserBuildSettings.androidCreateSymbols);
            context.Set("FinalSymbolsPath", Path.Combine(Path.GetDirectoryName(m_Args.installPath ?? "") ?? "",
                $"{Path.GetFileNameWithoutExtension(m_Args.installPath ?? "")}-{PlayerSettings.bundleVersion}-v{PlayerSettings.Android.bundleVersionCode}.symbols.zip"));
        }

        static bool GetInstallingIntoBuildsFolder(BuildOptions options) =>
            (options & BuildOptions.InstallInBuildFolder) != 0 || EditorUserBuildSettings.installInBuildFolder;
    }

    /// <summary>
    /// Copies the packages the Gradle build made to the install path: one package becomes the
    /// install path, per-architecture ones go into it under their own names. The build program's
    /// symbols package moves to its final place beside them.
    /// </summary>
    internal class CopyBuildOutputs : IPostProcessorTask
    {
        public string Name => "Copying the build outputs";
        public event ProgressHandler OnProgress;

        public void Execute(PostProcessorContext context)
        {
            var symbols = context.Get<AndroidPlayerBuildProgramOutput>("BuildProgramOutput").SymbolsPackage;
            if (symbols != null && !context.Get<bool>("ExportAndroidProject"))
                File.Move(symbols, context.Get<string>("FinalSymbolsPath"), true);
            if (!context.TryGet<GradleBuildResult[]>("GradleBuildResult", out var results))
                return;
            var installPath = context.Get<string>("InstallPath");
            OnProgress?.Invoke(this, "Copying to " + installPath);
            foreach (var result in results)
            {
                var target = result.ABI == null ? installPath : Path.Combine(installPath, Path.GetFileName(result.Path));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(result.Path, target, true);
            }
        }
    }

    /// <summary>An export goes only into an empty folder or one that already holds a Gradle project.</summary>
    internal class CheckGradleProjectCollisions : IPostProcessorTask
    {
        public string Name => "Checking Gradle project collisions";
        public event ProgressHandler OnProgress;

        public void Execute(PostProcessorContext context)
        {
            if (!context.Get<bool>("ExportAndroidProject"))
                return;
            OnProgress?.Invoke(this, "Checking the export folder");
            var path = context.Get<string>("InstallPath");
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path) || !Directory.EnumerateFileSystemEntries(path).Any())
                return;
            if (!File.Exists(Path.Combine(path, "settings.gradle")) && !File.Exists(Path.Combine(path, "settings.gradle.kts")))
                CancelPostProcess.AbortBuild("Gradle project collision",
                    $"The export folder '{path}' is not empty and holds no Gradle project. Choose an empty folder or a previous export.");
        }
    }

    /// <summary>For Android TV with a banner: the player's banner with the product name, in the staging area.</summary>
    internal class PrepareBanner : IPostProcessorTask
    {
        public string Name => "Preparing the banner";
        public event ProgressHandler OnProgress;

        public void Execute(PostProcessorContext context)
        {
            if (!PlayerSettings.Android.androidTVCompatibility || !PlayerSettings.Android.androidBannerEnabled)
                return;
            var source = Path.Combine(context.Get<string>("PlayerPackage") ?? "", "Apk", "banner.png");
            if (!File.Exists(source))
                return;
            OnProgress?.Invoke(this, "Imprinting the product name on the banner");
            var staging = context.Get<string>("StagingArea");
            Directory.CreateDirectory(staging);
            AndroidBannerUtility.ImprintProductName(source, Path.Combine(staging, "banner.png"), PlayerSettings.productName);
        }
    }
}

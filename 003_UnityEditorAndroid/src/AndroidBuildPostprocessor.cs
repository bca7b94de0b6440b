/*
 * Drives the Android side of the editor's Bee-based player build, from preparing shared build
 * state to writing the final outputs. PrepareForBuildProgram runs a task chain that fills
 * PostProcessAndroidPlayer.Context. PluginsDataFor reads that context and stores the selected
 * plugins, the symbol libraries and the plugin folders back into it. GetDataForBuildProgramFor
 * then reads the context to yield the Gradle/project, manifest and optional shared-library
 * configurations for the build program. After the base PostProcess has run the build program, its
 * AndroidPlayerBuildProgramOutput goes to PostProcessAndroidPlayer.PostProcess. When installing
 * into the builds folder, the backend command captured in BeeBackendProgram is also written out as
 * a script that reruns player file generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEditor.Build.Reporting;
using UnityEditor.Modules;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;
using PluginImporter = UnityEditor.PluginImporter;
using System.Text.RegularExpressions;

using BuildType = Unity.Android.Types.AndroidBuildType;
using BuildSystem = Unity.Android.Types.AndroidBuildSystem;
using ApplicationType = Unity.Android.Types.AndroidApplicationType;
using System.IO;
using ApplicationSplitMode = Unity.Android.Types.AndroidApplicationSplitMode;
using NiceIO;
using Unity.Android.Types;
using UnityEditor.Android.PostProcessor;
using UnityEditor.Android.PostProcessor.Tasks;
using VREditor = UnityEditorInternal.VR.VREditor;
using PlayerBuildProgramLibrary.Data;
using Bee.BeeDriver;
using UnityEditorInternal;
using AndroidPlayerBuildProgram.Data;
using UnityEditor.Utils;
using Unity.Android.Gradle;
using static UnityEditor.Android.Command;
using static Unity.Android.Gradle.AndroidProjectGradle;

namespace UnityEditor.Android
{

    internal class AndroidBuildPostprocessor : BeeBuildPostprocessor
    {
        /// <summary>
        /// Only a warning threshold: GetNoCompressOptions logs a warning when it produces more than
        /// this many path and extension entries combined, but still returns all of them.
        /// </summary>
        const int k_SafeNoCompressOptionsSize = 600;

        /// <summary>
        /// Build-time record of one plugin file found either through an importer or through
        /// extension plugins. It is keyed in dictionaries by file name and architecture, so the
        /// struct itself holds just the asset path and CPU architecture.
        /// </summary>
        struct AndroidSourcePlugin
        {
            internal string AssetPath { get; set; }
            internal AndroidArchitecture Architecture { get; set; }

            /// <summary>
            /// Gives the architecture name for the four concrete ABIs and an empty string for
            /// AndroidArchitecture.None or any other value, such as a combined flag.
            /// Plugin.Architecture takes this value.
            /// </summary>
            internal string ArchitectureString
            {
                get
                {
                    if (Architecture == AndroidArchitecture.ARMv7 || Architecture == AndroidArchitecture.ARM64 || Architecture == AndroidArchitecture.X86_64 || Architecture == AndroidArchitecture.X86)
                    {
                        return Architecture.ToString();
                    }
                    else
                    {
                        return String.Empty;
                    }
                }
            }

            public override string ToString()
            {
                return $"{AssetPath} (Architecture: {Architecture})";
            }
        }

        /// <summary>
        /// Holds the backend program wrapper created for the current build by BeeBackendProgram, or
        /// null when the build does not install into the builds folder.
        /// WriteFinalizeScriptForSourceBuild reads its Executable and Arguments, and a null value
        /// makes that method skip writing the script.
        /// </summary>
        RunnableProgramWarpper m_SourceBuildRunnableProgramWrapper;

        /// <summary>
        /// The SD card key is written only when the permission is forced on, while the fullscreen
        /// and safe-area keys are always written as "1" or "0".
        /// </summary>
        public override void UpdateBootConfig(BuildTarget target, BootConfigData config, BuildOptions options)
        {
            base.UpdateBootConfig(target, config, options);
            if (PlayerSettings.Android.forceSDCardPermission)
                config.Set("android-force-sdcard-permission", "1");
            config.Set("androidStartInFullscreen", PlayerSettings.Android.startInFullscreen ? "1" : "0");
            config.Set("androidRenderOutsideSafeArea", PlayerSettings.Android.renderOutsideSafeArea ? "1" : "0");
        }

        /// <summary>
        /// Both branches assign the field, so a wrapper left over from an earlier
        /// install-into-builds-folder build cannot leak into a later normal build.
        /// </summary>
        protected override RunnableProgram BeeBackendProgram(BuildPostProcessArgs args)
        {
            if (GetInstallingIntoBuildsFolder(args))
            {
                m_SourceBuildRunnableProgramWrapper = new RunnableProgramWarpper(args);
                return m_SourceBuildRunnableProgramWrapper;
            }

            m_SourceBuildRunnableProgramWrapper = null;
            return base.BeeBackendProgram(args);
        }

        /// <summary>
        /// Also removes the intermediate Gradle project that GetInstallPathFor uses for
        /// non-exported builds, on top of the base cleanup.
        /// </summary>
        protected override void CleanBuildOutput(BuildPostProcessArgs args)
        {
            base.CleanBuildOutput(args);
            new NPath(Constants.AndroidIntermediateGradleProjectPath).DeleteIfExists(DeleteMode.Soft);
        }

        /// <summary>
        /// Returns null when the build program produced no data or no Android output. Otherwise it
        /// reports the player's managed assemblies directory from that output.
        /// </summary>
        protected override NPath EditorBuildOutputPathFor(BuildPostProcessArgs args)
        {
            if (BeeDriverResult.DataFromBuildProgram == null)
                return null;

            if (!BeeDriverResult.DataFromBuildProgram.TryGet(out AndroidPlayerBuildProgramOutput output))
                return null;

            return output.PlayerManagedAssembliesDir;
        }

        /// <summary>
        /// Returns a freshly created, empty StrippingInfo whenever build program data exists. It
        /// returns null when there is no such data.
        /// </summary>
        protected override StrippingInfo GetStrippingInfoFromBuild(BuildPostProcessArgs args)
        {
            if (BeeDriverResult.DataFromBuildProgram == null)
                return null;

            return ScriptableObject.CreateInstance<StrippingInfo>();
        }

        /// <summary>
        /// Runs the initial post-processing tasks that populate PostProcessAndroidPlayer.Context,
        /// including the values later read under keys such as "TargetArchitectures",
        /// "SymlinkSources" and "BuildType". This has to happen before base.PostProcess asks this
        /// class for plugin and build-program data.
        /// </summary>
        void PrepareForBuildProgram(BuildPostProcessArgs args)
        {
            var runner = new PostProcessRunner(args.report);

            runner.AddNextTask(new Initializer(args, GetCreateSolution(args), GetIl2CppDataBackupFolderName(args)));
            runner.AddNextTask(new CheckGradleProjectCollisions());
            runner.AddNextTask(new PrepareBanner());

            // Tasks run in the order they were added, so Initializer sets up the context before
            // the collision check and banner preparation use it.
            runner.RunAllTasks(PostProcessAndroidPlayer.Context);
        }

        /// <summary>
        /// The order matters: context preparation, then the base build that runs the Bee build
        /// program, then Android post-processing of its output, then the optional rerun script.
        /// </summary>
        public override void PostProcess(BuildPostProcessArgs args, out BuildProperties outProperties)
        {
            PrepareForBuildProgram(args);

            // The outProperties set here by the base is replaced by the value from
            // PostProcessAndroidPlayer.PostProcess below.
            base.PostProcess(args, out outProperties);

            // Get is used here instead of TryGet, so a build that produced no Android output fails
            // at this point. The earlier null-returning helpers do not guard this path.
            var output = BeeDriverResult.DataFromBuildProgram.Get<AndroidPlayerBuildProgramOutput>();
            outProperties = PostProcessAndroidPlayer.PostProcess(args, output);

            // The script is placed inside the library module of the Gradle project the build
            // program reports.
            WriteFinalizeScriptForSourceBuild(output.GradleProjectDir);
        }

        /// <summary>
        /// Writes a script that re-invokes the captured Bee backend command with the "Player"
        /// target replaced by SourceBuildPlayerFilesAlias and the editor-session flags removed.
        /// This lets player files be regenerated outside the editor.
        /// </summary>
        private void WriteFinalizeScriptForSourceBuild(string gradleProjectDirectory)
        {
            if (m_SourceBuildRunnableProgramWrapper == null)
                return;

            // The script lands at <gradleProjectDir>/<LibraryName>/BuildPlayerFiles. On the
            // Windows editor the name gets a ".cmd" suffix so the shell can run it.
            var sourceBuildPath = System.IO.Path.Combine(gradleProjectDirectory, AndroidProjectGradle.LibraryName);
            var scriptPath = System.IO.Path.Combine(sourceBuildPath, "BuildPlayerFiles");
            if (Application.platform == RuntimePlatform.WindowsEditor)
                scriptPath += ".cmd";

            var updatedArguments = new List<string>();
            // Arguments are matched as whole tokens. Each token is either dropped, renamed or
            // copied through, in its original order.
            foreach (var argument in m_SourceBuildRunnableProgramWrapper.Arguments)
            {
                // These tokens tie the backend to the running editor process, so a standalone
                // rerun omits them.
                if (argument.Equals("--stdin-canary") || argument.Equals("--beedriver-listener"))
                {
                    continue;
                }

                if (argument.Equals("--ipc"))
                {
                    continue;
                }

                // Example: arguments ["--ipc", "Player", "-j"] become
                // [SourceBuildPlayerFilesAlias, "-j"].
                if (argument.Equals("Player"))
                    updatedArguments.Add(SourceBuildPlayerFilesAlias);
                else
                    updatedArguments.Add(argument);
            }

            // This guard throws when no "Player" token was present and the alias was not already
            // among the arguments. A script without the alias target would not build player files.
            if (!updatedArguments.Contains(SourceBuildPlayerFilesAlias))
                throw new Exception($"Bee Backend arguments should have contained ${SourceBuildPlayerFilesAlias}, but it only contains (${String.Join(", ", updatedArguments)}");

            // Non-Windows scripts need a bash shebang. The command line quotes only the executable
            // path, and the arguments are joined with single spaces as captured.
            var content = new List<string>();
            if (Application.platform != RuntimePlatform.WindowsEditor)
                content.Add("#!/bin/bash");
            content.Add($"\"{m_SourceBuildRunnableProgramWrapper.Executable}\" {String.Join(" ", updatedArguments)}");

            // Lines are joined with "\n" on every platform, and any existing script at the same
            // path is overwritten.
            System.IO.File.WriteAllText(scriptPath, String.Join("\n", content));

            // Makes the script executable (755) on non-Windows editors. Failure reports the given
            // message.
            if (Application.platform != RuntimePlatform.WindowsEditor)
                RunWithShellExecute("chmod", $"755 \"{scriptPath}\"", Application.dataPath, $"Failed to set permissions for {scriptPath}");
        }

        /// <summary>
        /// A template file placed in the project's Android plugin folder overrides the copy shipped
        /// in the build tools directory. The method throws FileNotFoundException only when neither
        /// location has the file.
        /// </summary>
        private string GetTemplate(string toolsPath, string fileName)
        {
            var pluginFolder = System.IO.Path.Combine(Constants.AndroidPluginPath, fileName);
            if (File.Exists(pluginFolder))
                return pluginFolder;

            var toolsDir = System.IO.Path.Combine(toolsPath, fileName);
            if (File.Exists(toolsDir))
                return toolsDir;

            throw new FileNotFoundException($"Failed to find ${toolsDir}");
        }

        /// <summary>
        /// Collects the lower-cased file extensions found under src/main/assets of each plugin
        /// folder. It reads the "PluginFolders" context entry that PluginsDataFor stores, so it
        /// must run after PluginsDataFor. Plugin folders without that assets directory add nothing.
        /// </summary>
        private IReadOnlyCollection<string> GetAndroidPluginAssetsExtensions()
        {
            var plugins = PostProcessAndroidPlayer.Context.Get<Plugin[]>("PluginFolders");
            var extensions = new HashSet<string>();
            foreach (var plugin in plugins)
            {
                var pluginAssetsFolder = System.IO.Path.Combine(plugin.AssetPath, AndroidProjectGradle.SrcMainAssets);
                if (!Directory.Exists(pluginAssetsFolder))
                {
                    continue;
                }

                // Extensions are lower-cased and merged into one set, so ".PNG" and ".png" count
                // once. A file without an extension contributes an empty string.
                extensions.UnionWith(FileUtil.GetAllFilesRecursive(pluginAssetsFolder).Select(p => System.IO.Path.GetExtension(p).ToLower()));
            }

            return extensions;
        }

        /// <summary>
        /// Lower-cased extensions of every file in the build's data folder. These are the kinds of
        /// files the build itself writes, which GetNoCompressOptions must not exclude from
        /// compression wholesale.
        /// </summary>
        private IReadOnlyCollection<string> GetCompressedAssetsExtensions(BuildPostProcessArgs args)
        {
            var files = FileUtil.GetAllFilesRecursive(GetDataFolderFor(args));
            return new HashSet<string>(files.Select(p => System.IO.Path.GetExtension(p).ToLower()));
        }

        /// <summary>
        /// Builds the list of StreamingAssets entries that should stay uncompressed in the package.
        /// Each entry is either a whole extension or an individual relative file path.
        /// </summary>
        private AndroidNoCompressOptions GetNoCompressOptions(BuildPostProcessArgs args)
        {
            if (args.options.HasFlag(BuildOptions.CompressWithLz4) || args.options.HasFlag(BuildOptions.CompressWithLz4HC))
            {
                // When compression is turned on, APK content is already compressed - defining no compress options has no effect on APK size, only on ability to patch APK files.
                // Avoid any risk of hitting APK processing issues due to excessive amount or large size of no compress options, and always specify no compress options as empty.
                return new AndroidNoCompressOptions
                {
                    RelativeFilePaths = new string[0],
                    FileExtensions = new string[0],
                };
            }

            // Seeded with the built-in extensions so StreamingAssets files that already match them
            // are skipped rather than listed again.
            var options = new List<string>(BuiltinNoCompress);

            string assetsPath = "Assets/StreamingAssets";
            // Without a StreamingAssets folder there is nothing to exempt, so both lists are
            // empty.
            if (!Directory.Exists(assetsPath))
            {
                return new AndroidNoCompressOptions
                {
                    RelativeFilePaths = new string[0],
                    FileExtensions = new string[0],
                };
            }

            // The Substring below relies on each returned path starting with
            // "Assets/StreamingAssets" followed by one separator character.
            var paths = FileUtil.GetAllFilesRecursive(assetsPath);

            // Extensions shared with build data files or plugin assets cannot be exempted by
            // extension, because doing so would also leave those other files uncompressed.
            var compressedAssetsExtensions = new HashSet<string>(GetCompressedAssetsExtensions(args));
            compressedAssetsExtensions.UnionWith(GetAndroidPluginAssetsExtensions());

            var filePathExceptions = new List<string>();
            var fileExtensionExceptions = new List<string>();
            // Each file ends up in exactly one of three outcomes: skipped, exempted by its
            // extension, or exempted by its own path.
            foreach (var path in paths)
            {
                var ext = System.IO.Path.GetExtension(path).ToLower();
                // Already-covered extensions and .meta files are skipped. Because matched
                // extensions are added to options, a second file with the same extension lands
                // here too, so each extension is listed once.
                if (ext != String.Empty && (options.Contains(ext) || ext == ".meta"))
                {
                    continue;
                }

                // An extension used nowhere else is safe to exempt as a whole. For example, a
                // ".bundle" file only found in StreamingAssets adds ".bundle" once for all such
                // files.
                if (ext != String.Empty && !compressedAssetsExtensions.Contains(ext))
                {
                    options.Add(ext);
                    fileExtensionExceptions.Add(ext);
                    continue;
                }

                // Files with no extension, or with an extension that build data or plugin assets
                // also use, are listed individually. For example,
                // "Assets/StreamingAssets/cfg/a.json", when ".json" also appears in the data
                // folder, becomes "cfg/a.json" with forward slashes and intent-filter escaping
                // applied.
                filePathExceptions.Add(path.Substring(assetsPath.Length + 1).Replace("\\", "/").AndroidIntentFilterEscape());
            }

            var total = filePathExceptions.Count + fileExtensionExceptions.Count;
            // For example, 550 paths plus 60 extensions gives 610, which is over 600 and logs the
            // warning. The full lists are still returned either way.
            if (total > k_SafeNoCompressOptionsSize)
            {
                Debug.LogWarning($"Generated streamable assets list has {total} asset names and extensions. Having more than {k_SafeNoCompressOptionsSize} values might cause building errors in exported project. Consider using distinct extentions for streaming assets (such that are not used by other assets) to reduce the count.");
            }

            return new AndroidNoCompressOptions
            {
                RelativeFilePaths = filePathExceptions.ToArray(),
                FileExtensions = fileExtensionExceptions.ToArray()
            };
        }

        /// <summary>
        /// A manifest in the project's Android plugin folder takes precedence. Otherwise the
        /// built-in file from the player package's Apk folder is used, and the two names may
        /// differ, as with "AndroidManifest.xml" versus "UnityManifest.xml".
        /// </summary>
        private static string ResolveManifestPath(BuildPostProcessArgs args, string fileNameInPlugins, string fileNameInBuiltinResources)
        {
            var pluginFolder = System.IO.Path.Combine(Constants.AndroidPluginPath, fileNameInPlugins);
            if (File.Exists(pluginFolder))
                return pluginFolder;

            return System.IO.Path.Combine(args.playerPackage, "Apk", fileNameInBuiltinResources);
        }

        /// <summary>
        /// Adds one plugin to the given dictionary under a case-insensitive
        /// file-name-plus-architecture key. Native libraries without an architecture are skipped,
        /// and exact duplicates throw.
        /// </summary>
        static void CollectPlugin(string path, AndroidArchitecture architecture, Dictionary<string, AndroidSourcePlugin> pluginContainer)
        {
            // A native library needs a concrete CPU target to be placed under an ABI folder.
            // Non-native files such as Java sources may legitimately use None.
            if (AndroidPluginImporterExtension.HasNativeLibraryExtension(path) && architecture == AndroidArchitecture.None)
            {
                Debug.LogWarning($"Plugin '{path}' doesn't have CPU architecture set, since it's a native plugin, valid architecture is required, skipping.");
                return;
            }

            // Only the file name is used, not the folder. For example, "Assets/A/libFoo.so" and
            // "Assets/B/libfoo.so", both for ARM64, share the key "libfoo.so;ARM64".
            var key = $"{System.IO.Path.GetFileName(path).ToLowerInvariant()};{architecture}";
            // A second plugin with the same key throws instead of silently replacing the first,
            // because both would target the same destination.
            if (pluginContainer.ContainsKey(key))
                throw new Exception($"Cannot include plugin '{path}' (Key: {key}) since plugin with the same name and architecture was already added ('{pluginContainer[key]}').");

            pluginContainer[key] = new AndroidSourcePlugin
            {
                AssetPath = path,
                Architecture = architecture
            };
        }

        /// <summary>
        /// Gathers plugins from extension packages and from native plugin importers, keeps those
        /// for selected architectures, and validates them. It then publishes the results to the
        /// context for later steps and returns them as the build program's plugin data.
        /// </summary>
        protected override PluginsData PluginsDataFor(BuildPostProcessArgs args)
        {
            var validArchitectures = PostProcessAndroidPlayer.Context.Get<AndroidArchitecture>("TargetArchitectures");

            var intermediateSources = new Dictionary<string, AndroidSourcePlugin>();
            // Extension plugins are collected into their own dictionary first, so they can be
            // merged below with lower priority than importer-based plugins.
            foreach (UnityEditorInternal.PluginDesc extPlugin in PluginImporter.GetExtensionPlugins(args.target))
            {
                UnityEditorInternal.PluginDesc copy = extPlugin;
                // The plugin descriptor's architecture is resolved through its lower-cased name
                // together with the plugin path.
                AndroidArchitecture architecture = copy.pluginPath.ResolveArchitecture(copy.architecture.ToString().ToLower());
                CollectPlugin(copy.pluginPath, architecture, intermediateSources);
            }

            var sourceLibrary = new Dictionary<string, AndroidSourcePlugin>();
            var symbolLibrary = new Dictionary<string, AndroidSourcePlugin>();
            // Only native plugins are considered. Those whose importer marks them as symbol
            // libraries go to a separate dictionary and never become packaged plugins.
            foreach (PluginImporter importer in PluginImporter.GetImporters(args.target))
            {
                if (!importer.isNativePlugin)
                    continue;

                var architecture = importer.GetAndroidCPU();
                var isSymbol = importer.GetAndroidSharedLibraryType() == AndroidSharedLibraryType.Symbol;

                if (isSymbol)
                    CollectPlugin(importer.assetPath, architecture, symbolLibrary);
                else
                    CollectPlugin(importer.assetPath, architecture, sourceLibrary);
            }

            // Importer-based plugins win on a key clash: an extension plugin with the same name
            // and architecture is skipped here without the exception CollectPlugin would raise.
            foreach (var intermediateSource in intermediateSources)
            {
                if (sourceLibrary.ContainsKey(intermediateSource.Key))
                    continue;

                sourceLibrary[intermediateSource.Key] = intermediateSource.Value;
            }

            // Architectures are bit flags. With TargetArchitectures = ARMv7 | ARM64, ARM64 gives a
            // non-zero AND and is selected, while X86_64 gives zero and is not. None is never
            // selected.
            bool IsArchitectureSelected(AndroidArchitecture architecture)
            {
                return (validArchitectures & architecture) != 0;
            }

            var pluginList = new List<Plugin>();
            foreach (var kvp in sourceLibrary)
            {
                // Architecture-independent plugins (None) are always kept. Architecture-specific
                // ones are kept only when their architecture is among the target architectures.
                if (kvp.Value.Architecture != AndroidArchitecture.None && !IsArchitectureSelected(kvp.Value.Architecture))
                    continue;

                // The destination is computed from the asset path and architecture. An empty
                // destination means the plugin is not copied as a file.
                pluginList.Add(new Plugin
                {
                    AssetPath = kvp.Value.AssetPath,
                    DestinationPath = kvp.Value.AssetPath.CalculateFinalPluginPath(treatAsDirectory: false, kvp.Value.Architecture),
                    Architecture = kvp.Value.ArchitectureString,
                });
            }


            var symlinkSources = PostProcessAndroidPlayer.Context.Get<bool>("SymlinkSources");
            // This validation runs before the symlink pass below, so it sees destinations exactly
            // as computed.
            foreach (var plugin in pluginList)
            {
                if (AndroidProjectGradle.IsPluginSupported(plugin.AssetPath))
                    continue;

                Debug.LogWarning($"Plugin '{plugin.AssetPath}' is not supported on Android, please deselect it in Plugin Inspector");
                // An unsupported plugin is only a warning when no destination was computed for it.
                // A computed destination for it means the rules disagree, and the build stops.
                if (!string.IsNullOrEmpty(plugin.DestinationPath))
                    throw new Exception($"Plugin '{plugin.AssetPath}' is unsupported, yet a destination path for it was calculated - '{plugin.DestinationPath}'");
            }

            // When sources are symlinked, affected plugins get an empty destination so they are
            // not copied as well.
            foreach (var plugin in pluginList)
            {
                if (symlinkSources && AndroidProjectGradle.IsAffectedBySymlinkSources(plugin.AssetPath))
                    plugin.DestinationPath = string.Empty;
            }

            var pluginsData = new PluginsData
            {
                Plugins = pluginList.ToArray(),
            };
            // Published for GetDataForBuildProgramFor, which reads "Plugins" for AAR, Java and
            // Kotlin sources.
            PostProcessAndroidPlayer.Context.Set("Plugins", pluginsData.Plugins);

            // Symbol libraries for unselected architectures, or with no architecture, are dropped.
            // Each remaining one is paired with the ABI name of its architecture's device type.
            var abiSymbols = symbolLibrary.Values.Where(s => IsArchitectureSelected(s.Architecture)).Select(s => new AndroidSymbol()
            {
                AssetPath = s.AssetPath,
                ABI = AndroidTargetDeviceType.GetTargetDeviceType(s.Architecture).ABI
            });
            PostProcessAndroidPlayer.Context.Set("UserSymbols", abiSymbols.ToArray());

            // Only plugins whose extension is in SupportedPluginFolderExtensions become plugin
            // folders. These feed the Android library list and the plugin-asset extension scan.
            PostProcessAndroidPlayer.Context.Set("PluginFolders", pluginsData.Plugins.Where(p => AndroidProjectGradle.SupportedPluginFolderExtensions.Contains(Path.GetExtension(p.AssetPath))).ToArray());

            return pluginsData;
        }

        /// <summary>
        /// Collects the "preloadClass" Android platform value from every importer. Values are
        /// trimmed and deduplicated, and the result has no defined order because it comes from a
        /// HashSet.
        /// </summary>
        protected string[] GetPreloadedJavaClasses(BuildPostProcessArgs args)
        {
            var preloadedClasses = new HashSet<string>();
            foreach (PluginImporter importer in PluginImporter.GetImporters(args.target))
            {
                var preloadClass = importer.GetPlatformData(BuildTarget.Android, "preloadClass");
                if (!string.IsNullOrEmpty(preloadClass))
                    preloadedClasses.Add(preloadClass.Trim());
            }
            return preloadedClasses.ToArray();
        }

        /// <summary>
        /// A solution or project is created when any of these holds: the build options accept
        /// external modifications or install into the build folder, or the editor settings request
        /// export or install into the build folder.
        /// </summary>
        protected override bool GetCreateSolution(BuildPostProcessArgs args)
        {
            return (args.options & (BuildOptions.AcceptExternalModificationsToPlayer | BuildOptions.InstallInBuildFolder)) != 0 || EditorUserBuildSettings.exportAsGoogleAndroidProject || EditorUserBuildSettings.installInBuildFolder;
        }

        /// <summary>
        /// Derives the Gradle version from the launcher jar name in the bundled Gradle lib folder.
        /// If no jar matches, several are found, or the name does not parse, the default version is
        /// kept.
        /// </summary>
        private string GetGradleVersion()
        {
            var gradleVersion = Utils.DefaultVersion;
            var gradleDirectory = Path.Combine(BuildPipeline.GetBuildToolsDirectory(BuildTarget.Android), "gradle");
            var gradleLibDirectory = Path.Combine(gradleDirectory, "lib");
            // More than one launcher only warns, and because the check below needs exactly one,
            // the default version is used in that case.
            var gradleLaunchers = AndroidFileLocator.Find(Path.Combine(gradleLibDirectory, "gradle-launcher-*.jar"));
            if (gradleLaunchers.Length > 1)
                Debug.LogWarning($"Multiple gradle launchers found in '{gradleLibDirectory}', only one should be present:\n{String.Join("\n", gradleLaunchers)}");

            if (gradleLaunchers.Length == 1)
            {
                // Group 1 captures the whole dotted version. "gradle-launcher-7.5.1.jar" yields
                // "7.5.1", and "gradle-launcher-7.2.jar" yields "7.2" because the third part is
                // optional.
                var gradleVersionRegExp = new Regex(@"gradle-launcher-((\d+)\.(\d+)(\.(\d+))?)\.jar", RegexOptions.Compiled);
                var match = gradleVersionRegExp.Match(gradleLaunchers[0]);
                if (match.Success)
                    gradleVersion = Utils.ParseVersion(match.Groups[1].Value);
            }

            return gradleVersion.ToString();
        }

        /// <summary>
        /// Pairs a Java or Kotlin source path with the package name parsed from that file.
        /// </summary>
        private static AndroidSourceFile CreateAndroidSourceFile(string path) =>
            new AndroidSourceFile
            {
                Path = path,
                PackageName = AndroidUtils.ParseJavaPackage(path),
            };

        /// <summary>
        /// There are three install locations: a SourceBuild/&lt;product&gt; folder inside the
        /// player package when installing into the builds folder; an intermediate Gradle project
        /// per scripting backend when no project is exported; and otherwise the base location.
        /// </summary>
        protected override string GetInstallPathFor(BuildPostProcessArgs args)
        {
            if (GetInstallingIntoBuildsFolder(args))
                return Path.Combine(args.playerPackage, "SourceBuild", args.productName);

            if (!GetCreateSolution(args))
            {
                // Resolved relative to the project root (the parent of Assets), then suffixed with
                // the backend name and "Gradle". This is the folder CleanBuildOutput deletes.
                var gradlePath = Path.GetFullPath(Path.Combine(Application.dataPath, "..", Constants.AndroidIntermediateGradleProjectPath));
                gradlePath = Path.Combine(gradlePath, PlayerSettings.GetScriptingBackend(BuildTargetGroup.Android).ToString(), "Gradle");
                return gradlePath;
            }

            return base.GetInstallPathFor(args);
        }

        /// <summary>
        /// This is a lazy iterator. Its code runs only as the caller enumerates, so the context
        /// write of the library manifest path happens only after the builder configuration has been
        /// consumed.
        /// </summary>
        protected override IEnumerable<object> GetDataForBuildProgramFor(BuildPostProcessArgs args)
        {
            // Base data objects come first, followed by the Android-specific configurations in a
            // fixed order.
            foreach (var it in base.GetDataForBuildProgramFor(args)) yield return it;

            var context = PostProcessAndroidPlayer.Context;

            var buildToolsDirectory = BuildPipeline.GetBuildToolsDirectory(BuildTarget.Android);
            var gradleTemplatesDirectory = Path.Combine(buildToolsDirectory, "GradleTemplates");
            var scriptingBackend = PlayerSettings.GetScriptingBackend(BuildTargetGroup.Android);
            var applicationIdentifier = PlayerSettings.GetApplicationIdentifier(BuildTargetGroup.Android);

            var architectures = context.Get<AndroidArchitecture>("TargetArchitectures");
            // These context entries are stored by PluginsDataFor, so plugin collection must have
            // run before this enumeration.
            var plugins = context.Get<Plugin[]>("Plugins").Select(p => p.AssetPath).ToArray();
            var plugginFolders = context.Get<Plugin[]>("PluginFolders").Select(p => p.AssetPath).ToArray();
            var proguardUserPath = System.IO.Path.Combine(Constants.AndroidPluginPath, "proguard-user.txt");

            // Constructing this object also runs the StreamingAssets scan in GetNoCompressOptions
            // and the template lookups. A missing template throws here.
            var createInfo = new AndroidGradleProjectCreateInfo
            {
                HostPlatform = Utils.GetAndroidHostPlatform(Application.platform),
                ApplicationType = EditorUserBuildSettings.buildAppBundle ? AndroidApplicationType.AppBundle : AndroidApplicationType.APK,
                BuildType = context.Get<BuildType>("BuildType"),
                ScriptingImplementation = Utils.GetAndroidScriptingImplementation(scriptingBackend),
                AndroidSDKPath = context.Get<AndroidSDKTools>("SDKTools").SDKRootDir,
                AndroidNDKPath = AndroidNDKTools.GetInstanceOrThrow().NDKRootDir,
                PreferredHeapSizeForJVM = AndroidJavaTools.PreferredHeapSizeForJVM,
                UnityLibraryTemplatePath = GetTemplate(gradleTemplatesDirectory, "mainTemplate.gradle"),
                LauncherTemplatePath = GetTemplate(gradleTemplatesDirectory, "launcherTemplate.gradle"),
                BaseProjectTemplatePath = GetTemplate(gradleTemplatesDirectory, "baseProjectTemplate.gradle"),
                GradlePropertiesTemplatePath = GetTemplate(gradleTemplatesDirectory, "gradleTemplate.properties"),
                GradleLibraryTemplatePath = GetTemplate(gradleTemplatesDirectory, "libTemplate.gradle"),
                SettingsTemplatePath = GetTemplate(gradleTemplatesDirectory, "settingsTemplate.gradle"),
                UnityProguardTemplatePath = System.IO.Path.Combine(buildToolsDirectory, "UnityProGuardTemplate.txt"),
                ProguardUserPath = File.Exists(proguardUserPath) ? proguardUserPath : string.Empty,
                BuildTools = SDKManager.GetInstance().HighestVersionInstalled(SDKManager.Component.BuildTools).ToString(),
                TargetSDKVersion = context.Get<int>("TargetSDKVersion"),
                MinSDKVersion = context.Get<int>("MinSDKVersion"),
                PackageName = applicationIdentifier,
                Architectures = architectures,
                BuildApkPerCpuArchitecture = context.Get<bool>("BuildApkPerCpuArchitecture"),
                VersionCode = PlayerSettings.Android.bundleVersionCode,
                VersionName = PlayerSettings.bundleVersion,
                Minify = PostProcessAndroidPlayer.GetMinificationValue(),
                NoCompressOptions = GetNoCompressOptions(args),
                UseCustomKeystore = PlayerSettings.Android.useCustomKeystore,
                KeystorePath = PlayerSettings.Android.GetAndroidKeystoreFullPath(),

                KeystoreName = System.IO.Path.GetFileName(PlayerSettings.Android.keystoreName),
                KeystorePassword = PlayerSettings.Android.keystorePass,
                KeystoreAliasName = PlayerSettings.Android.keyaliasName,
                KeystoreAliasPassword = PlayerSettings.Android.keyaliasPass,

                AndroidLibraries = plugginFolders.ToList(),
                AARFiles = plugins.Where(s => Path.GetExtension(s) == AndroidProjectExtensions.AAR).ToList(),
                BuiltinJavaSourcePaths = new List<string> { "com/unity3d/player/UnityPlayerActivity.java" },
                JavaSourcePaths =
                    plugins
                    .Where(p => Path.GetExtension(p) == AndroidProjectExtensions.Java)
                    .Select(CreateAndroidSourceFile).ToList(),
                KotlinSourcePaths =
                    plugins
                    .Where(s => Path.GetExtension(s) == AndroidProjectExtensions.Kotlin)
                    .Select(CreateAndroidSourceFile).ToList(),

                PlayerPackage = BuildPipeline.GetPlaybackEngineDirectory(args.target, 0),
                PlayerPackageTools = BuildPipeline.GetBuildToolsDirectory(args.target),
                SymlinkSources = context.Get<bool>("SymlinkSources"),

                InstallIntoBuildsFolder = EditorUserBuildSettings.installInBuildFolder || args.options.HasFlag(BuildOptions.InstallInBuildFolder),

                GradleVersion = GetGradleVersion(),
                UnityPath = Unsupported.GetBaseUnityDeveloperFolder().Replace("\\", "/"),
                UnityProjectPath = Path.GetFullPath(System.IO.Path.Combine(Application.dataPath, "..")).Replace("\\", "/")
            };

            // Extra data is attached only for install-into-builds-folder builds. Engine stripping
            // is requested only when the backend is IL2CPP and stripping is enabled.
            if (createInfo.InstallIntoBuildsFolder)
            {
                createInfo.InstallIntoBuildsFolderData = new InstallIntoBuildsFolderData
                {
                    StripEngineCode = createInfo.ScriptingImplementation == AndroidScriptingImplementation.Il2Cpp && PlayerSettings.stripEngineCode
                };
            }

            // Fills createInfo.Dependencies, which must happen before createInfo is handed on in
            // the builder configuration.
            AddGradleDependencies(context, createInfo);

            var buildSystem = context.Get<BuildSystem>("BuildSystem");
            AndroidVisualStudioProjectCreateInfo visualStudioCreateInfo = null;
            // The Visual Studio info is created only for that build system. The manifest paths
            // below depend on it being non-null in the same case.
            if (buildSystem == BuildSystem.VisualStudio)
            {
                var classesJar = System.IO.Path.Combine(TasksCommon.GetClassDirectory(context), "classes.jar").Replace("\\", "/");
                visualStudioCreateInfo = Utils.CreateVisualStudioProjectCreateInfo(
                    createInfo.ScriptingImplementation,
                    PlayerSettings.stripEngineCode,
                    classesJar);
            }

            // When Unity Cloud Diagnostics is enabled or the build is installed into build folder,
            // debugging symbols are generated
            var debugSymbols = EditorUserBuildSettings.androidCreateSymbols;
            // Crash reporting is checked before install-into-builds-folder, so only one override
            // warning is logged even when both apply.
            if (debugSymbols != AndroidCreateSymbols.Debugging)
            {
                if (UnityEditor.CrashReporting.CrashReportingSettings.enabled)
                {
                    Debug.LogWarning($"Overriding CreateSymbols {debugSymbols} to be {AndroidCreateSymbols.Debugging} due Unity Cloud Diagnostics service being enabled");
                    debugSymbols = AndroidCreateSymbols.Debugging;
                }
                else if (GetInstallingIntoBuildsFolder(args))
                {
                    Debug.LogWarning($"Overriding CreateSymbols {debugSymbols} to be {AndroidCreateSymbols.Debugging} due Install Into Build folder being enabled");
                    debugSymbols = AndroidCreateSymbols.Debugging;
                }
            }

            // The architectures, build type and scripting implementation repeat the values in
            // createInfo, so both configurations see the same settings.
            var builderConfiguration = new AndroidPlayerBuildConfiguration
            {
                ApplicationSplitMode = context.Get<ApplicationSplitMode>("ApplicationSplitMode"),
                BuildSystem = buildSystem,
                GradleProjectCreateInfo = createInfo,
                VisualStudioCreateInfo = visualStudioCreateInfo,
                Architectures = architectures,
                BuildType = context.Get<BuildType>("BuildType"),
                ScriptingImplementation = Utils.GetAndroidScriptingImplementation(scriptingBackend),
                PreloadedJavaClasses = GetPreloadedJavaClasses(args),
                CustomAssetPacks = context.Get<string[]>("CustomAssetPacks"),
                CreateSymbols = debugSymbols,
                PatchPackage = context.Get<bool>("PatchPackage"),
                EnableArmv9SecurityFeatures = PlayerSettings.Android.enableArmv9SecurityFeatures,
                UserSymbols = context.Get<AndroidPlayerBuildProgram.Data.AndroidSymbol[]>("UserSymbols"),
            };

            // Resource information
            var icons = PlayerSettings.GetPlatformIconProvider(UnityEditor.Build.NamedBuildTarget.Android) as AndroidPlatformIconProvider;
            // Round and adaptive icons are each reported twice: whether any non-empty icon of that
            // kind is set, and whether the target SDK supports the kind.
            builderConfiguration.GradleResourcesInformation = new AndroidGradleResourcesInformation
            {
                TargetSDKVersion = context.Get<int>("TargetSDKVersion"),
                RoundIconsAvailable = (PlayerSettings.GetNonEmptyPlatformIconCount(PlayerSettings.GetPlatformIcons(BuildTargetGroup.Android, AndroidPlatformIconKind.Round)) > 0),
                RoundIconsSupported = icons.targetSDKSupportsRoundIcons,
                AdaptiveIconsAvailable = (PlayerSettings.GetNonEmptyPlatformIconCount(PlayerSettings.GetPlatformIcons(BuildTargetGroup.Android, AndroidPlatformIconKind.Adaptive)) > 0),
                AdaptiveIconsSupported = icons.targetSDKSupportsAdaptiveIcons,
            };

            // Pauses the iterator. Everything after this point runs only if the caller asks for
            // the next item.
            yield return builderConfiguration;

            var libraryManifestPath = GetLibraryManifestPath();
            var launcherManifestPath = GetLauncherManifestPath();
            // For Visual Studio builds, both manifests point at ".template" copies inside the
            // Gradle project folder. For example, "X" becomes
            // "<GradleProjectRelativePath>/X.template".
            if (buildSystem == BuildSystem.VisualStudio)
            {
                // Use template manifest files
                launcherManifestPath = $"{Path.Combine(visualStudioCreateInfo.GradleProjectRelativePath, launcherManifestPath)}.template";
                libraryManifestPath = $"{Path.Combine(visualStudioCreateInfo.GradleProjectRelativePath, libraryManifestPath)}.template";
            }

            // Stored for later post-processing steps that need the library manifest location
            // chosen above.
            context.Set("LibraryManifestRelativePath", libraryManifestPath);

            yield return new AndroidManifestConfiguration
            {
                PackageName = applicationIdentifier,
                TargetSDKVersion = context.Get<int>("TargetSDKVersion"),
                LauncherManifestTemplatePath = ResolveManifestPath(args, "LauncherManifest.xml", "LauncherManifest.xml"),
                LibraryManifestTemplatePath = ResolveManifestPath(args, "AndroidManifest.xml", "UnityManifest.xml"),
                LauncherManifestPath = launcherManifestPath,
                LibraryManifestPath = libraryManifestPath,
                TVCompatibility = PlayerSettings.Android.androidTVCompatibility,
                BannerEnabled = PlayerSettings.Android.androidBannerEnabled,
                IsGame = PlayerSettings.Android.androidIsGame,
                PreferredInstallLocation = PlayerSettings.Android.preferredInstallLocation,
                TextureSupport = EditorUserBuildSettings.androidBuildSubtarget,
                GamepadSupportLevel = PlayerSettings.Android.androidGamepadSupportLevel,
                TargetDevices = PlayerSettings.Android.androidTargetDevices,
                SupportedAspectRatioMode = PlayerSettings.Android.supportedAspectRatioMode,
                MaxAspectRatio = PlayerSettings.Android.maxAspectRatio,
                ForceInternetPermission = PlayerSettings.Android.forceInternetPermission,
                UseLowAccuracyLocation = PlayerSettings.Android.useLowAccuracyLocation,
                ForceSDCardPermission = PlayerSettings.Android.forceSDCardPermission,
                PreserveFramebufferAlpha = PlayerSettings.preserveFramebufferAlpha,
                DefaultInterfaceOrientation = PlayerSettings.defaultInterfaceOrientation,
                AllowedAutorotateToPortrait = PlayerSettings.allowedAutorotateToPortrait,
                AllowedAutorotateToPortraitUpsideDown = PlayerSettings.allowedAutorotateToPortraitUpsideDown,
                AllowedAutorotateToLandscapeLeft = PlayerSettings.allowedAutorotateToLandscapeLeft,
                AllowedAutorotateToLandscapeRight = PlayerSettings.allowedAutorotateToLandscapeRight,
                ARCoreEnabled = PlayerSettings.Android.ARCoreEnabled,
                SplashScreenScale = PlayerSettings.Android.splashScreenScale,
                VREnabled = VREditor.GetVREnabledOnTargetGroup(UnityEditor.BuildTargetGroup.Android),
                RenderOutsideSafeArea = PlayerSettings.Android.renderOutsideSafeArea,
                GraphicsDevices = PlayerSettings.GetGraphicsAPIs(BuildTarget.Android).Select(d => (AndroidGraphicsDeviceType)d).ToArray(),
                OpenGLRequireES31 = PlayerSettings.openGLRequireES31,
                OpenGLRequireES31AEP = PlayerSettings.openGLRequireES31AEP,
                OpenGLRequireES32 = PlayerSettings.openGLRequireES32,
                StartInFullscreen = PlayerSettings.Android.startInFullscreen,
                ChromeOSInputEmulation = PlayerSettings.Android.chromeosInputEmulation,

                DefaultWindowWidth = PlayerSettings.Android.defaultWindowWidth,
                DefaultWindowHeight = PlayerSettings.Android.defaultWindowHeight,
                MinimumWindowWidth = PlayerSettings.Android.minimumWindowWidth,
                MinimumWindowHeight = PlayerSettings.Android.minimumWindowHeight,
                ResizableWindow = PlayerSettings.Android.resizableWindow,
                FullScreenMode = PlayerSettings.Android.fullscreenMode
            };

            // Native Plugins symbol support
            if (PlayerSettings.stripEngineCode && scriptingBackend == ScriptingImplementation.IL2CPP)
            {
                var ndk = AndroidNDKTools.GetInstanceOrThrow();
                var abiTools = new List<AndroidPlayerBuildProgram.Data.ABITools>();
                // One tool entry is added per target device type. Each entry uses the NDK's LLVM
                // objcopy and strip binaries.
                var targetDeviceTypes = AndroidTargetDeviceType.GetTargetDeviceTypes(architectures);
                foreach (var targetDeviceType in targetDeviceTypes)
                    abiTools.Add(new AndroidPlayerBuildProgram.Data.ABITools
                    {
                        Architecture = targetDeviceType.TargetArchitecture,
                        ObjCopyPath = ndk.GetLLVMBinary("objcopy"),
                        StripPath = ndk.GetLLVMBinary("strip")
                    });

                // Yielded only for IL2CPP builds with engine stripping enabled. Otherwise the
                // iterator ends after the manifest configuration.
                yield return new AndroidSharedLibraryConfiguration { ClangPath = ndk.Clang, ABITools = abiTools.ToArray() };
            }
        }

        /// <summary>
        /// Adds the Play Core library to the Gradle dependencies when custom asset packs or the FAT
        /// split mode need it, unless the project already references it. Dependencies is always
        /// assigned, as an empty array when nothing is added.
        /// </summary>
        private void AddGradleDependencies(
            PostProcessorContext context,
            AndroidGradleProjectCreateInfo createInfo)
        {
            var dependencies = new List<string>();
            var customAssetPacks = context.Get<string[]>("CustomAssetPacks");
            var splitMode = context.Get<ApplicationSplitMode>("ApplicationSplitMode");

            // Add Google Play Core dependency when custom asset packs are set or split mode is specified
            if ((customAssetPacks != null && customAssetPacks.Length > 0) || splitMode == ApplicationSplitMode.FAT)
            {
                // Two spellings are searched: the Maven coordinate in Gradle templates and the
                // package-style name in AAR file names.
                var dependency = "com.google.android.play:core";
                var dependencyPackage = "com.google.android.play.core";
                var defaultVersion = "1.10.0";
                var searchFiles = new string[] { createInfo.UnityLibraryTemplatePath, createInfo.LauncherTemplatePath };
                var remainingGradleProjectFiles = true;
                // AAR file names are checked first. The lower-cased path acts as the searched
                // text, and ".aar" ends the version.
                foreach (var path in createInfo.AARFiles)
                {
                    if (CheckPlayCoreAdded(path, path.ToLower(), dependencyPackage, ".aar", defaultVersion))
                    {
                        remainingGradleProjectFiles = false;
                        break;
                    }
                }

                // Gradle templates are read only when no AAR matched. Their content is searched
                // for the coordinate, and the closing quote ends the version.
                if (remainingGradleProjectFiles)
                {
                    foreach (var path in searchFiles.ToNPaths())
                    {
                        string content = path.ReadAllText();

                        if (CheckPlayCoreAdded(path.ToString(), content, dependency, "'", defaultVersion))
                        {
                            remainingGradleProjectFiles = false;
                            break;
                        }
                    }

                }

                // Only when neither AARs nor templates mention the library is it added, as
                // "com.google.android.play:core:1.10.0".
                if (remainingGradleProjectFiles)
                {
                    dependencies.Add($"{dependency}:{defaultVersion}");
                }
            }

            createInfo.Dependencies = dependencies.ToArray();
        }

        /// <summary>
        /// Returns true whenever the dependency text is found, even if its version cannot be read.
        /// Reading the version only decides which log message appears.
        /// </summary>
        private bool CheckPlayCoreAdded(string path, string content, string dependency, string versionPostfix, string defaultVersion)
        {
            var index = content.IndexOf(dependency);
            if (index < 0)
                return false;

            UnityEngine.Debug.Log($"Detected \"{dependency}\" in {path}. Assuming the dependency is already added.");
            try
            {
                // The +1 skips the single separator after the name, such as '-' in a file name or
                // ':' in a Gradle coordinate.
                var versionIndex = index + dependency.Length + 1;
                // For "com.google.android.play.core-1.8.0.aar" this extracts "1.8.0". If the
                // postfix is missing, the length is negative, Substring throws, and the catch logs
                // the unknown-version warning.
                var versionLength = content.IndexOf(versionPostfix, versionIndex) - versionIndex;
                var version = content.Substring(versionIndex, versionLength);
                // System.Version compares numerically part by part, so 1.8.0 < 1.10.0 holds and
                // triggers the outdated warning.
                if (new System.Version(version) < new System.Version(defaultVersion))
                {
                    UnityEngine.Debug.LogWarning($"Project contains \"{dependency}\" version {version} which is older than default version {defaultVersion} used by Unity for Play Asset Delivery. Consider to update the dependency.");
                }
            }
            catch (Exception)
            {
                UnityEngine.Debug.LogWarning($"Can't determine \"{dependency}\" version. Make sure it is at least version {defaultVersion} which is the default version used by Unity for Play Asset Delivery.");
            }

            // Finding the text is treated as the dependency being present, so
            // AddGradleDependencies will not add it again.
            return true;
        }

        public override void LaunchPlayer(BuildLaunchPlayerArgs args)
        {
            PostProcessAndroidPlayer.Launch(args.target, args.installPath, args.report);
        }

        public override bool SupportsInstallInBuildFolder()
        {
            return true;
        }

        public override bool SupportsLz4Compression()
        {
            return true;
        }

        /// <summary>
        /// Android builds use LZ4 by default. In that case GetNoCompressOptions returns empty
        /// lists.
        /// </summary>
        public override Compression GetDefaultCompression()
        {
            return Compression.Lz4;
        }

        /// <summary>
        /// An empty extension means the output is a folder rather than a single file: either an
        /// exported project or a set of per-CPU APKs.
        /// </summary>
        public override string GetExtension(BuildTarget target, int subtarget, BuildOptions options)
        {
            var willExportProject = Utils.WillExportProject(options);
            var buildSystem = EditorUserBuildSettings.androidBuildSystem;
            // Per-CPU APKs apply only with the setting on, no install-into-build-folder option,
            // the Gradle build system, and no app bundle. For example, those four conditions give
            // "" instead of "apk".
            var autoBuildApkPerCpuArchitecture = PlayerSettings.Android.buildApkPerCpuArchitecture && (options & BuildOptions.InstallInBuildFolder) == 0 && buildSystem == UnityEditor.AndroidBuildSystem.Gradle && !EditorUserBuildSettings.buildAppBundle;

            return
                willExportProject || autoBuildApkPerCpuArchitecture ? "" :
                EditorUserBuildSettings.buildAppBundle ? "aab" : "apk";
        }

        /// <summary>
        /// The base extension is returned unchanged. The Android-specific preparation runs after
        /// the base call.
        /// </summary>
        public override string PrepareForBuild(BuildOptions options, BuildTarget target)
        {
            string defaultExtension = base.PrepareForBuild(options, target);
            PostProcessAndroidPlayer.PrepareForBuild(options, target);
            return defaultExtension;
        }
    }
}

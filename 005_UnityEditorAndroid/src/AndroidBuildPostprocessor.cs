/*
 * Android player build step that prepares everything the native build program needs and then
 * finishes the app or exported project. Before the base flow runs, PostProcess runs preparation
 * tasks. The base flow then calls the overrides here: PluginsDataFor stores the chosen plugins in
 * the shared PostProcessAndroidPlayer.Context, and GetDataForBuildProgramFor reads those values
 * back to emit, in order, a Gradle or Visual Studio build configuration, a manifest configuration
 * and, when engine code is stripped, a native strip-tool configuration. A project-file
 * modification callback is registered over RPC, and its output is turned into editor log entries.
 * When installing into the builds folder, the launched backend command line is kept, so that a
 * rerunnable finalize script can be written next to the generated library.
 */
using AndroidPlayerBuildProgram.Data;
using Bee.BeeDriver;
using Bee.BinLog;
using NiceIO;
using PlayerBuildProgramLibrary.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Unity.Android.Gradle;
using Unity.Android.Types;
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Build;
using UnityEditor.Build.Reporting;
using UnityEditor.Modules;
using UnityEditor.PackageManager;
using UnityEditor.Scripting.ScriptCompilation;
using UnityEditorInternal;
using UnityEngine;
using UnityEngine.Rendering;

namespace UnityEditor.Android
{
    class AndroidBuildPostprocessor : BeeBuildPostprocessor
    {
        /// <summary>
        /// Upper bound used only for a warning: when the count of no-compress file names plus
        /// extensions exceeds it, the user is advised to use distinct extensions, and the lists are
        /// still returned in full.
        /// </summary>
        const int k_SafeNoCompressOptionsSize = 600;

        /// <summary>
        /// Set by BeeBackendProgram only for builds installed into the builds folder and cleared
        /// otherwise; WriteFinalizeScriptForSourceBuild reads it back and does nothing while it is
        /// null.
        /// </summary>
        RunnableProgramWarpper m_SourceBuildRunnableProgramWrapper;

        /// <summary>
        /// Adds Android keys to the boot config after the base entries are set. The SD card key is
        /// written only when the setting is on, while the two display keys are always written as
        /// "1" or "0".
        /// </summary>
        public override void UpdateBootConfig(BuildTarget target, BootConfigData config, BuildOptions options)
        {
            base.UpdateBootConfig(target, config ,options);
            if (PlayerSettings.Android.forceSDCardPermission)
                config.Set("android-force-sdcard-permission", "1");
            config.Set("androidStartInFullscreen", PlayerSettings.Android.startInFullscreen ? "1" : "0");
            config.Set("androidRenderOutsideSafeArea", PlayerSettings.Android.renderOutsideSafeArea ? "1" : "0");
        }

        /// <summary>
        /// The key must match the RPC name registered in SetupBuildRequest, so that the node
        /// reporting that callback has its output routed to
        /// ModifyAndroidProjectFilesResultProcessor.
        /// </summary>
        public AndroidBuildPostprocessor()
        {
            ResultProcessors["ModifyAndroidProjectCallback"] = ModifyAndroidProjectFilesResultProcessor;
        }

        /// <summary>
        /// Turns the callback node's text output into editor log entries. Each nonblank line that
        /// starts with "error:" or "warning:" in any case is logged with the prefix and the
        /// following spaces removed; for example "Error:  missing file" becomes "Modifying Android
        /// project files: missing file".
        /// </summary>
        void ModifyAndroidProjectFilesResultProcessor(NodeFinishedMessage node)
        {
            // A null output is treated as empty, and both CR and LF split lines, so Windows and
            // Unix line endings give the same nonblank lines.
            var lines = (node.Output ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var errorKey = "error:";
            foreach (var error in lines.Where(l => l.StartsWith(errorKey, StringComparison.OrdinalIgnoreCase)))
                Debug.LogError("Modifying Android project files: " + error.Substring(errorKey.Length).TrimStart());

            var warningKey = "warning:";
            foreach (var warning in lines.Where(l => l.StartsWith(warningKey, StringComparison.OrdinalIgnoreCase)))
                Debug.LogWarning("Modifying Android project files: " + warning.Substring(warningKey.Length).TrimStart());

            // A nonzero exit is reported even when no line carried an error prefix, and the whole
            // raw output is logged with it.
            if (node.ExitCode != 0)
                Debug.LogError("Modifying Android project files failed with output:\n" + node.Output);
        }

        /// <summary>
        /// For builds installed into the builds folder, the backend program is wrapped so that its
        /// executable and arguments can be read later for the finalize script. Every other build
        /// clears the wrapper so that a value from an earlier build cannot cause a script to be
        /// written.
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
        /// RPC entry point invoked from the build program; it forwards the project file arguments
        /// to the registered modify-project-files callbacks.
        /// </summary>
        static void ModifyAndroidProjectCallback(AndroidProjectFileArgs args)
        {
            PostProcessor.ProcessModifyProjectFilesCallbacks.ModifyAndroidProjectFiles(args);
        }

        protected override BuildRequest SetupBuildRequest(BuildPostProcessArgs args, ILPostProcessingProgram ilpp)
        {
            var request = base.SetupBuildRequest(args, ilpp);

            // Setup collects the callbacks' declared dependency and output files; they are stored
            // in the context under the keys that GetDataForBuildProgramFor later copies into the
            // Gradle create info's AdditionalUserInputs and AdditionalUserOutputs, so the build
            // program sees them as inputs and outputs of the callback step.
            var modifyAndroidFilesContext = PostProcessor.ProcessModifyProjectFilesCallbacks.Setup();
            PostProcessAndroidPlayer.Context.Set("AdditionalInputFiles", modifyAndroidFilesContext.Dependencies.DependencyFiles);
            var outputs = modifyAndroidFilesContext.Outputs;
            PostProcessAndroidPlayer.Context.Set("AdditionalOutputFiles", new AdditionalUserOutputs
            {
                AdditionalManifests = outputs.AdditionalManifests.ToArray(),
                AdditionalBuildGradleFiles = outputs.AdditionalBuildGradleFiles.ToArray(),
                AdditionalGradleSettings = outputs.AdditionalGradleSettings.ToArray(),
                AdditionalGradleProperties = outputs.AdditionalGradleProperties.ToArray(),
            });

            request.RegisterRPCCallback<AndroidProjectFileArgs>("ModifyAndroidProjectCallback", ModifyAndroidProjectCallback);

            return request;
        }

        /// <summary>
        /// Besides the base cleanup, removes the intermediate Gradle project and the CMake staging
        /// folder, so that a clean build starts without stale generated project files.
        /// </summary>
        protected override void CleanBuildOutput(BuildPostProcessArgs args)
        {
            base.CleanBuildOutput(args);

            new NPath(PostProcessor.Constants.AndroidIntermediateGradleProjectPath).DeleteIfExists(DeleteMode.Soft);
            new NPath(AndroidProjectGradle.CMakeBuildStagingDirectory).DeleteIfExists(DeleteMode.Soft);
        }

        /// <summary>
        /// Returns null when the build program produced no data or no
        /// AndroidPlayerBuildProgramOutput entry; otherwise it returns the folder that holds the
        /// player's managed assemblies.
        /// </summary>
        protected override NPath EditorBuildOutputPathFor(BuildPostProcessArgs args)
        {
            if (BeeDriverResult.DataFromBuildProgram == null)
                return null;

            AndroidPlayerBuildProgramOutput output;
            if (!BeeDriverResult.DataFromBuildProgram.TryGet<AndroidPlayerBuildProgramOutput>(out output))
                return null;

            return output.PlayerManagedAssembliesDir;
        }

        /// <summary>
        /// Returns null when the build program produced no data; otherwise it returns a newly
        /// created, empty StrippingInfo instance.
        /// </summary>
        protected override StrippingInfo GetStrippingInfoFromBuild(BuildPostProcessArgs args)
        {
            if (BeeDriverResult.DataFromBuildProgram == null)
                return null;

            return ScriptableObject.CreateInstance<StrippingInfo>();
        }

        /// <summary>
        /// Runs the initializer, the Gradle project collision check and the banner preparation in
        /// that order against the shared context. PostProcess calls it before base.PostProcess, so
        /// whatever these tasks store in the context is present while the base flow runs.
        /// </summary>
        void PrepareForBuildProgram(BuildPostProcessArgs args)
        {
            var postProcessor = new PostProcessor.PostProcessRunner(args.report);
            postProcessor.AddNextTask(new PostProcessor.Tasks.Initializer(args, GetCreateSolution(args), GetIl2CppDataBackupFolderName(args)));
            postProcessor.AddNextTask(new PostProcessor.Tasks.CheckGradleProjectCollisions());
            postProcessor.AddNextTask(new PostProcessor.Tasks.PrepareBanner());
            postProcessor.RunAllTasks(PostProcessAndroidPlayer.Context);
        }

        /// <summary>
        /// Output of the build program is read only after the base flow completes. If texture
        /// compression targeting post-processing reports failure, outProperties is null and no
        /// finalize script is written.
        /// </summary>
        public override void PostProcess(BuildPostProcessArgs args, out BuildProperties outProperties)
        {
            PrepareForBuildProgram(args);
            base.PostProcess(args, out outProperties);

            // Get, unlike the TryGet used in EditorBuildOutputPathFor, expects the output entry to
            // be present here.
            var buildProgramOutput = BeeDriverResult.DataFromBuildProgram.Get<AndroidPlayerBuildProgramOutput>();

            if (!TextureCompressionTargetingHelper.PostProcess(args.options, buildProgramOutput))
            {
                outProperties = null;
                return;
            }

            outProperties = PostProcessAndroidPlayer.PostProcess(args, buildProgramOutput);
            WriteFinalizeScriptForSourceBuild(buildProgramOutput.GradleProjectDir);
        }

        /// <summary>
        /// Writes a script that reruns the backend for the player files of a source build. The
        /// script lives in the generated library folder, is named BuildPlayerFiles (with ".cmd" on
        /// a Windows editor) and holds the quoted executable followed by the filtered arguments,
        /// preceded by a bash shebang on other hosts.
        /// </summary>
        void WriteFinalizeScriptForSourceBuild(string gradleProjectDirectory)
        {
            if (m_SourceBuildRunnableProgramWrapper == null)
                return;

            // This context value is set in GetDataForBuildProgramFor only when installing into the
            // builds folder, which is also when the wrapper field is non-null.
            var unityLibraryPath = PostProcessAndroidPlayer.Context.Get<string>("SourceBuildUnityLibraryPath");
            var finalizeScriptPath = Path.Combine(unityLibraryPath, "BuildPlayerFiles");
            if (Application.platform == RuntimePlatform.WindowsEditor)
                finalizeScriptPath += ".cmd";

            var backendArguments = new List<string>();

            // Example: the arguments "Player", "--ipc", "--stdin-canary", "x" become the player
            // files alias followed by "x".
            foreach (var arg in m_SourceBuildRunnableProgramWrapper.Arguments)
            {
                //We don't want to keep these as they were really intended only for the build program
                if (arg.Equals("--stdin-canary") || arg.Equals("--beedriver-listener"))
                {
                    continue;
                }

                //Option only meant for build program to specifiy how to communicate, skip
                if (arg.Equals("--ipc"))
                {
                    continue;
                }

                //Executable appears like this
                if (arg.Equals("Player"))
                    backendArguments.Add(AndroidProjectGradle.SourceBuildPlayerFilesAlias);
                else
                    backendArguments.Add(arg);
            }

            // The alias can only come from a "Player" argument, so its absence means the backend
            // command line no longer has the expected shape; an exception is thrown instead of
            // writing a script that would not build the player files.
            if(!backendArguments.Contains(AndroidProjectGradle.SourceBuildPlayerFilesAlias))
                throw new Exception($"Bee Backend arguments should have contained ${AndroidProjectGradle.SourceBuildPlayerFilesAlias}, but it only contains (${string.Join(", ", backendArguments)}");

            List<string> finalizeScript = new();
            if (Application.platform != RuntimePlatform.WindowsEditor)
                finalizeScript.Add("#!/bin/bash");

            finalizeScript.Add(@$"""{m_SourceBuildRunnableProgramWrapper.Executable}"" {string.Join(" ", backendArguments)}");
            // Lines are joined with "\n" only, with no trailing newline, on every host.
            File.WriteAllText(finalizeScriptPath, string.Join("\n", finalizeScript));

            // On non-Windows hosts the script is made executable with mode 755, so that it can be
            // run directly through its shebang.
            if (Application.platform != RuntimePlatform.WindowsEditor)
                Command.RunWithShellExecute("chmod", $"755 \"{finalizeScriptPath}\"", Application.dataPath, $"Failed to set permissions for {finalizeScriptPath}");
        }

        /// <summary>
        /// Returns the full path of a template in the project's Android plugin folder, or null when
        /// it does not exist. A null path in the create info means no custom template for that
        /// file.
        /// </summary>
        static string GetTemplate(string fileName)
        {
            var filePath = Path.Combine(PostProcessor.Constants.AndroidPluginPath, fileName);
            if ((File.Exists(filePath)))
                return filePath;
            return null;
        }

        /// <summary>
        /// Collects the lowercased extensions of every file under each plugin folder's assets
        /// directory, skipping plugins without one. It reads the "PluginFolders" context entry, so
        /// it depends on PluginsDataFor having run first.
        /// </summary>
        IReadOnlyCollection<string> GetAndroidPluginAssetsExtensions()
        {
            var plugins = PostProcessAndroidPlayer.Context.Get<Plugin[]>("PluginFolders");
            HashSet<string> exts = new HashSet<string>();
            foreach (var plugin in plugins)
            {
                var assetFolder = Path.Combine(plugin.AssetPath, AndroidProjectGradle.SrcMainAssets);
                if (!Directory.Exists(assetFolder))
                    continue;

                exts.UnionWith(FileUtil.GetAllFilesRecursive(assetFolder).Select(p => Path.GetExtension(p).ToLower()));
            }

            return exts;
        }

        /// <summary>
        /// Lowercased extensions of all files in the player data folder, with duplicates removed; a
        /// file with no extension adds the empty string.
        /// </summary>
        IReadOnlyCollection<string> GetCompressedAssetsExtensions(BuildPostProcessArgs args)
        {
            var data = FileUtil.GetAllFilesRecursive(GetDataFolderFor(args));

            return new HashSet<string>(data.Select(p => Path.GetExtension(p).ToLower()));
        }

        /// <summary>
        /// Decides which StreamingAssets files stay uncompressed. An extension not used by player
        /// data or plugin assets is listed as a whole extension; a file whose extension is shared
        /// with those, or that has no extension, is listed by its relative path. Example: if ".mp4"
        /// appears only in StreamingAssets, every mp4 file is covered by one ".mp4" entry, while
        /// "sub\a.json" is listed as "sub/a.json" when ".json" also appears among the data files.
        /// </summary>
        AndroidNoCompressOptions GetNoCompressOptions(BuildPostProcessArgs args)
        {
            // Patch packages and projects without a StreamingAssets folder both get empty lists;
            // the built-in no-compress extensions are not returned here and serve only to skip
            // matching files.
            if (args.options.HasFlag(BuildOptions.PatchPackage))
                return new AndroidNoCompressOptions{ RelativeFilePaths = Array.Empty<string>(), FileExtensions = Array.Empty<string>() };

            // Starts from the built-in list, and each newly chosen extension is added to it, so
            // later files with the same extension are skipped rather than listed again.
            var extentions = new List<string>(AndroidProjectGradle.BuiltinNoCompress);
            var streamingAssets = "Assets/StreamingAssets";
            if (!Directory.Exists(streamingAssets))
                return new AndroidNoCompressOptions{ RelativeFilePaths = Array.Empty<string>(), FileExtensions = Array.Empty<string>() };

            var assets = FileUtil.GetAllFilesRecursive(streamingAssets);

            HashSet<string> compressedExtensions = new HashSet<string>(GetCompressedAssetsExtensions(args));
            compressedExtensions.UnionWith(GetAndroidPluginAssetsExtensions());

            var noCompressAssets = new List<string>();
            List<string> noCompressExtensions = new List<string>();
            foreach (var asset in assets)
            {
                var ext = Path.GetExtension(asset).ToLower();
                if (ext != string.Empty)
                {
                    // Meta files and extensions already covered need no entry of their own.
                    if (extentions.Contains(ext) || ext == ".meta")
                    {
                        continue;
                    }

                    if (!compressedExtensions.Contains(ext))
                    {
                        extentions.Add(ext);
                        noCompressExtensions.Add(ext);
                        continue;
                    }
                }

                // Removes the "Assets/StreamingAssets" prefix plus one separator and uses forward
                // slashes, so "Assets/StreamingAssets\sub\x.bin" becomes "sub/x.bin".
                noCompressAssets.Add(asset.Substring(streamingAssets.Length + 1).Replace("\\", "/").Replace("'", "'"));
            }

            var countOfOptions = noCompressAssets.Count + noCompressExtensions.Count;
            // Having more than k_SafeNoCompressOptionsSize (600) values in noCompress option inside
            // exported project could fail building it so arise warning about adjusting streaming assets.
            // Only AAR modules may read the value inside build.gradle file.
            if (countOfOptions > k_SafeNoCompressOptionsSize)
            {
                Debug.LogWarning(
                    $"Generated streamable assets list has {countOfOptions} asset names and extensions. Having more than {k_SafeNoCompressOptionsSize} values might cause building errors in exported project. Consider using distinct extentions for streaming assets (such that are not used by other assets) to reduce the count.");
            }

            return new AndroidNoCompressOptions{ RelativeFilePaths = noCompressAssets.ToArray(), FileExtensions = noCompressExtensions.ToArray() };
        }

        /// <summary>
        /// A file with the plugin-folder name takes precedence and sets customTemplateUsed;
        /// otherwise the built-in file under the player package's Apk folder is used. That built-in
        /// path is returned without checking that it exists.
        /// </summary>
        static string ResolveManifestPath(BuildPostProcessArgs args, string fileNameInPlugins, string fileNameInBuiltinResources, out bool customTemplateUsed)
        {
            var customTemplatePath = Path.Combine(PostProcessor.Constants.AndroidPluginPath, fileNameInPlugins);
            if (File.Exists(customTemplatePath))
            {
                customTemplateUsed = true;
                return customTemplatePath;
            }

            customTemplateUsed = false;
            return Path.Combine(args.playerPackage, "Apk", fileNameInBuiltinResources);
        }

        /// <summary>
        /// Plugin path plus its CPU architecture flags, used as the value type of the dictionaries
        /// that PluginsDataFor fills and merges.
        /// </summary>
        struct AndroidSourcePlugin
        {
            internal string AssetPath { get; set; }
            internal AndroidArchitecture Architecture { get; set; }

            /// <summary>
            /// Gives the name only for the four single architectures. None and combined flags, such
            /// as ARMv7 together with ARM64, give an empty string, because none of the equality
            /// checks match.
            /// </summary>
            internal string ArchitectureString
            {
                get
                {
                    if (Architecture == AndroidArchitecture.ARMv7 || Architecture == AndroidArchitecture.ARM64 ||
                        Architecture == AndroidArchitecture.X86_64 || Architecture == AndroidArchitecture.X86)
                        return Architecture.ToString();
                    return string.Empty;
                }
            }

            public override string ToString() => string.Format("{0} (Architecture: {1})", AssetPath, Architecture);
        }

        /// <summary>
        /// Adds a plugin under a key made of its lowercased file name and architecture, such as
        /// "libfoo.so;ARM64". A native library without an architecture is skipped with a warning. A
        /// second plugin with the same key throws, so two files named "libFoo.so" and "libfoo.so"
        /// for the same CPU cannot both be included.
        /// </summary>
        static void CollectPlugin(string path, AndroidArchitecture architecture, Dictionary<string, AndroidSourcePlugin> pluginContainer)
        {
            if (AndroidPluginImporterExtension.HasNativeLibraryExtension(path) && architecture == AndroidArchitecture.None)
            {
                Debug.LogWarning($"Plugin '{path}' doesn't have CPU architecture set, since it's a native plugin, valid architecture is required, skipping.");
                return;
            }

            // key is: file name + architecture (except for .aar/.jar ones, which are shared)
            var key = string.Format("{0};{1}", Path.GetFileName(path).ToLowerInvariant(), architecture);
            // The exception message includes the earlier plugin, via AndroidSourcePlugin.ToString,
            // so that both clashing paths are shown.
            if (pluginContainer.ContainsKey(key))
                throw new Exception($"Cannot include plugin '{path}' (Key: {key}) since plugin with the same name and architecture was already added ('{pluginContainer[key]}').");
            pluginContainer[key] = new AndroidSourcePlugin
            {
                AssetPath = path,
                Architecture = architecture
            };
        }

        /// <summary>
        /// Builds the plugin list for the build program and also publishes related lists to the
        /// shared context. Extension plugins and importer plugins are gathered into separate
        /// dictionaries and merged; the result is filtered by target architecture, validated, and
        /// given destination paths.
        /// </summary>
        protected override PluginsData PluginsDataFor(BuildPostProcessArgs args)
        {
            var buildTarget = args.target;
            var androidPlugins = new Dictionary<string, AndroidSourcePlugin>();

            // Include plugins that are referenced via plugin extensions
            // The plugin extension supports .aar, .jar plugins and source plugin, but does not support native plugins because native plugins require a valid architecture and the ease of using PluginImporter
            foreach (var extensionPlugin in PluginImporter.GetExtensionPlugins(buildTarget))
            {
                // Exclude other platform files
                if (!AndroidPluginImporterUtilties.IsIncludedBuild(extensionPlugin.pluginPath))
                {
                    continue;
                }

                // Architecture is resolved from the plugin path together with the lowercased name
                // of the declared architecture.
                var architecture = AndroidPluginImporterExtension.ResolveArchitecture(extensionPlugin.pluginPath, extensionPlugin.architecture.ToString().ToLower());
                CollectPlugin(extensionPlugin.pluginPath, architecture, androidPlugins);
            }

            var externalAndroidPlugins = new Dictionary<string, AndroidSourcePlugin>();
            var symbolPlugins = new Dictionary<string, AndroidSourcePlugin>();

            // Include plugins that are configured inside PluginImporter settings
            // Android settings inside PlutonImporter are usually defined by the package or the end customer
            // Step 1.: Collect regular library/source plugins (excluding .so plugins)
            //        : Collect symbol plugins
            foreach (var importer in PluginImporter.GetImporters(buildTarget))
            {
                // Only importers whose isNativePlugin is true go on to the Android checks; others
                // are skipped.
                if (!importer.isNativePlugin)
                {
                    // skip non-native plugins
                    continue;
                }

                // Exclude other platform files
                if (!AndroidPluginImporterUtilties.IsIncludedBuild(importer.assetPath))
                {
                    continue;
                }

                var architecture = AndroidPluginImporterUtilties.GetAndroidCPU(importer);
                // Symbol libraries go to their own dictionary and are published only as
                // "UserSymbols", never as plugins, so they are not copied as regular plugins.
                var isSymbol = AndroidPluginImporterUtilties.GetAndroidSharedLibraryType(importer) == AndroidSharedLibraryType.Symbol;

                // Plugins marked as "Symbol" only needs to be gathered, we do not need to process with little extra work
                if (isSymbol)
                    CollectPlugin(importer.assetPath, architecture, symbolPlugins);
                else
                    CollectPlugin(importer.assetPath, architecture, externalAndroidPlugins);
            }

            // Add all new plugins with the extra Architecture information
            foreach (var plugin in androidPlugins)
            {
                // On the same name and architecture key, the importer entry wins and the extension
                // entry is dropped without an error, unlike duplicates within one dictionary.
                if (externalAndroidPlugins.ContainsKey(plugin.Key))
                {
                    // Already added, skipping
                    continue;
                }
                externalAndroidPlugins[plugin.Key] = plugin.Value;
            }

            var argumentArchitecture = PostProcessAndroidPlayer.Context.Get<AndroidArchitecture>("TargetArchitectures");
            // Bitwise test, so a plugin matches when it shares any flag with the target set; with
            // only ARM64 targeted, an ARMv7 plugin gives 0 and is excluded.
            bool IsArchitectureSupported(AndroidSourcePlugin s) => (s.Architecture & argumentArchitecture) != 0;

            var plugins = new List<Plugin>();

            // Step 3: Calculate destination paths for our plugins
            foreach (var plugin in externalAndroidPlugins)
            {
                // Architecture-less plugins, such as jar or aar ones, pass regardless of the
                // targets.
                if (plugin.Value.Architecture == AndroidArchitecture.None || IsArchitectureSupported(plugin.Value))
                {
                    plugins.Add(new Plugin()
                    {
                        AssetPath = plugin.Value.AssetPath,
                        DestinationPath = AndroidPluginImporterExtension.CalculateFinalPluginPath(plugin.Value.AssetPath, isAssetPackage: false, plugin.Value.Architecture),
                        Architecture = plugin.Value.ArchitectureString
                    });
                }
            }

            // Step 4: Validate what we want to support to pass on to the build program
            var symlinkSources = PostProcessAndroidPlayer.Context.Get<bool>("SymlinkSources");
            foreach (var plugin in plugins)
            {
                // An unsupported plugin only gets a warning, as long as no destination path was
                // calculated for it; having a destination path at the same time is treated as
                // inconsistent and throws.
                if (!AndroidProjectGradle.IsPluginSupported(plugin.AssetPath))
                {
                    Debug.LogWarning($"Plugin '{plugin.AssetPath}' is not supported on Android, please deselect it in Plugin Inspector");
                    if (!string.IsNullOrEmpty(plugin.DestinationPath))
                        throw new Exception($"Plugin '{plugin.AssetPath}' is unsupported, yet a destination path for it was calculated - '{plugin.DestinationPath}'");
                }
            }

            foreach (var plugin in plugins)
            {
                // With symlinked sources, affected plugins get an empty destination so they are
                // not copied; Plugin is a class here, so the change updates the item in the list.
                if (symlinkSources && AndroidProjectGradle.IsAffectedBySymlinkSources(plugin.AssetPath))
                    plugin.DestinationPath = string.Empty;
            }

            // Step 5: Publish our package folders to the rest of the system and build program
            var data = new PluginsData { Plugins = plugins.ToArray() };
            PostProcessAndroidPlayer.Context.Set("Plugins", data.Plugins);
            // Symbols whose architecture shares no flag with the targets are left out, and each
            // remaining symbol carries the ABI of its architecture.
            PostProcessAndroidPlayer.Context.Set("UserSymbols", symbolPlugins.Values.Where(IsArchitectureSupported).Select(s => new AndroidSymbol(){AssetPath = s.AssetPath, ABI = AndroidTargetDeviceType.GetTargetDeviceType(s.Architecture).ABI}).ToArray());
            // "PluginFolders" is the subset of plugins whose extension marks them as library
            // folders; GetAndroidPluginAssetsExtensions and GetDataForBuildProgramFor read it
            // later.
            PostProcessAndroidPlayer.Context.Set("PluginFolders", data.Plugins.Where(p => AndroidProjectGradle.SupportedPluginFolderExtensions.Contains(Path.GetExtension(p.AssetPath))).ToArray());

            return data;
        }

        /// <summary>
        /// Collects the Android "preloadClass" platform value of each importer for the target,
        /// trimmed. Null or empty values are skipped, and duplicates collapse through the set, so
        /// the order of the result follows the set.
        /// </summary>
        protected string[] GetPreloadedJavaClasses(BuildPostProcessArgs args)
        {
            var importers = PluginImporter.GetImporters(args.target);
            var preloadClasses = new HashSet<string>();
            foreach (var importer in importers)
            {
                string preloadClass = importer.GetPlatformData(BuildTarget.Android, "preloadClass");
                if (!string.IsNullOrEmpty(preloadClass)) preloadClasses.Add(preloadClass.Trim());
            }

            return preloadClasses.ToArray();
        }

        /// <summary>
        /// True when the project is exported or installed into the builds folder, through either
        /// the build options or the editor build settings; GetInstallPathFor uses it to choose
        /// between the intermediate folder and the base install path.
        /// </summary>
        protected override bool GetCreateSolution(BuildPostProcessArgs args)
        {
            return (args.options & BuildOptions.AcceptExternalModificationsToPlayer) != 0 ||
                   (args.options & BuildOptions.InstallInBuildFolder) != 0 ||
                   EditorUserBuildSettings.exportAsGoogleAndroidProject ||
                   EditorUserBuildSettings.installInBuildFolder;
        }

        /// <summary>
        /// Reads the Gradle version from the name of the launcher jar bundled with the build tools,
        /// such as "gradle-launcher-7.5.1.jar", which gives "7.5.1". No jar, more than one jar
        /// (which also logs a warning) or a name the pattern does not match leaves
        /// Utils.DefaultVersion.
        /// </summary>
        private string GetGradleVersion()
        {
            var version = Utils.DefaultVersion;

            var buildToolsDirectoryPath = Path.Combine(BuildPipeline.GetBuildToolsDirectory(BuildTarget.Android), "gradle");
            var gradleLibDirectoryPath = Path.Combine(buildToolsDirectoryPath, "lib");
            var paths = AndroidFileLocator.Find(Path.Combine(gradleLibDirectoryPath, "gradle-launcher-*.jar"));

            if (paths.Length > 1)
                Debug.LogWarning($"Multiple gradle launchers found in '{gradleLibDirectoryPath}', only one should be present:\n{string.Join("\n", paths)}");
            if (paths.Length == 1)
            {
                var rx = new Regex(@"gradle-launcher-((\d+)\.(\d+)(\.(\d+))?)\.jar", RegexOptions.Compiled);
                var m = rx.Match(paths[0]);
                if (m.Success)
                    version = Utils.ParseVersion(m.Groups[1].Value);
            }

            return version.ToString();
        }

        /// <summary>
        /// Wraps a Java or Kotlin source path with the package name parsed from that file.
        /// </summary>
        private static AndroidSourceFile CreateAndroidSourceFile(string path)
        {
            return new AndroidSourceFile()
            {
                Path = path,
                PackageName = AndroidUtils.ParseJavaPackage(path)
            };
        }

        /// <summary>
        /// Source builds go to SourceBuild/&lt;product name&gt; inside the player package. A plain
        /// app build (nothing exported) is staged in the intermediate Gradle folder under the
        /// project root, in a subfolder named after the scripting backend, so each backend keeps
        /// its own Gradle project. Exports use the base path.
        /// </summary>
        protected override string GetInstallPathFor(BuildPostProcessArgs args)
        {
            if (GetInstallingIntoBuildsFolder(args))
            {
                return Path.Combine(args.playerPackage, "SourceBuild", args.productName);
            }
            else if (!GetCreateSolution(args))
            {
                var androidProjectPath = Path.GetFullPath(Path.Combine(Application.dataPath, "..", PostProcessor.Constants.AndroidIntermediateGradleProjectPath));
                androidProjectPath = Path.Combine(androidProjectPath, PlayerSettings.GetScriptingBackend(NamedBuildTarget.Android).ToString(), "Gradle");
                return androidProjectPath;
            }
            else
            {
                return base.GetInstallPathFor(args);
            }
        }

        /// <summary>
        /// Play Asset Delivery needs the asset-delivery library, which is added only when custom
        /// asset packs exist or the split mode is UsingAssetPacks. It is skipped when the main or
        /// launcher Gradle template already names it. In every case Dependencies is replaced, so it
        /// is empty when nothing is added.
        /// </summary>
        private void AddGradleDependencies(PostProcessor.PostProcessorContext context, AndroidGradleProjectCreateInfo createInfo)
        {
            List<string> dependencies = new List<string>();
            var customAssetPacks = context.Get<string[]>("CustomAssetPacks");
            var applicationSplitMode = context.Get<AndroidApplicationSplitMode>("ApplicationSplitMode");
            if ((customAssetPacks != null && customAssetPacks.Length > 0) || applicationSplitMode == AndroidApplicationSplitMode.UsingAssetPacks)
            {
                var playCoreDependencyGroup = "com.google.android.play";
                var playCoreDependencyName = "asset-delivery";
                var playCoreDependencyFullName = $"{playCoreDependencyGroup}:{playCoreDependencyName}";
                var playCoreDependencyMinVersion = "2.0.0";

                List<string> pathsToCheckDependency = new List<string>();
                if (!string.IsNullOrEmpty(createInfo.UnityLibraryBuildGradleTemplatePath))
                    pathsToCheckDependency.Add(createInfo.UnityLibraryBuildGradleTemplatePath);
                if (!string.IsNullOrEmpty(createInfo.LauncherBuildGradleTemplatePath))
                    pathsToCheckDependency.Add(createInfo.LauncherBuildGradleTemplatePath);

                var addPlayCoreDependency = true;
                foreach (var path in pathsToCheckDependency.ToNPaths())
                {
                    var fileText = path.ReadAllText();
                    // The single quote is the end marker for the version, so a template line
                    // "com.google.android.play:asset-delivery:1.8.0'" yields the version "1.8.0".
                    if (CheckPlayCoreAdded(path.ToString(), fileText, playCoreDependencyFullName, @"'", playCoreDependencyMinVersion))
                    {
                        addPlayCoreDependency = false;
                        break;
                    }
                }

                if (addPlayCoreDependency)
                {
                    // Adds the fixed minimum version, giving
                    // "com.google.android.play:asset-delivery:2.0.0".
                    dependencies.Add(playCoreDependencyFullName + ":" + playCoreDependencyMinVersion);
                }
            }

            createInfo.Dependencies = dependencies.ToArray();
        }

        /// <summary>
        /// Returns true as soon as the dependency name appears anywhere in the text, even in a
        /// comment; the version check after that only logs a message. The version starts one
        /// character past the name, which skips the colon, and ends at the next postfix. If no
        /// postfix follows, the length is negative and Substring throws; a text that is not a
        /// version makes the Version constructor throw. Both cases end in the caught warning, not a
        /// failure.
        /// </summary>
        private bool CheckPlayCoreAdded(string path, string content, string dependency, string versionPostfix, string defaultVersion)
        {
            var depIndex = content.IndexOf(dependency);
            if (depIndex < 0)
                return false;

            Debug.Log($"Detected \"{dependency}\" in {path}. Assuming the dependency is already added.");
            try
            {
                var depVerStart = depIndex + dependency.Length + 1;
                var depverLen = content.IndexOf(versionPostfix, depVerStart) - depVerStart;
                var depVer = content.Substring(depVerStart, depverLen);
                // Version comparison is numeric by component, so "1.10.0" counts as newer than
                // "1.8.0", and only versions below "2.0.0" warn.
                if ((new System.Version(depVer)) < (new System.Version(defaultVersion)))
                {
                    Debug.LogWarning($"Project contains \"{dependency}\" version {depVer} which is older than default version {defaultVersion} used by Unity for Play Asset Delivery. Consider to update the dependency.");
                }
            }
            catch (Exception)
            {
                Debug.LogWarning($"Can't determine \"{dependency}\" version. Make sure it is at least version {defaultVersion} which is the default version used by Unity for Play Asset Delivery.");
            }

            return true;
        }

        /// <summary>
        /// Finds all assets with an asset origin and keeps the first origin for each product id, so
        /// a package with many imported assets appears once.
        /// </summary>
        private IEnumerable<AssetOrigin> ListAssetStorePackages()
        {
            var searchFilter = new SearchFilter { searchArea = SearchFilter.SearchArea.AllAssets };
            searchFilter.ClearSearch();
            searchFilter.originalText = "assetorigin:";
            searchFilter.anyWithAssetOrigin = true;

            var guids = AssetDatabase.FindAssets(searchFilter);
            var origins = guids.Select(guid => { return AssetDatabase.GetAssetOrigin(guid); });
            return origins.GroupBy(x => x.productId).Select(y => y.First()).Distinct();
        }

        /// <summary>
        /// Lists every registered package and every asset origin as package info for Play Store
        /// dependency reporting; GetDataForBuildProgramFor calls it only when that reporting is
        /// enabled.
        /// </summary>
        private AndroidUnityPackageInfo[] ConvertUpmToBuildProgramPackageInfo()
        {
            var dependencies = new List<AndroidUnityPackageInfo>();

            UnityEditor.PackageManager.PackageInfo[] registeredpackages = UnityEditor.PackageManager.PackageInfo.GetAllRegisteredPackages();
            foreach(var registeredPackage in registeredpackages)
            {
                var info = new AndroidUnityPackageInfo
                {
                    dependencies = new AndroidUnityDependencyInfo[0],
                    name = registeredPackage.name,
                    resolvedPath = registeredPackage.resolvedPath,
                    source = (AndroidUnityPackageSource)registeredPackage.source,
                    version = registeredPackage.version,
                    location = string.Empty
                };

                // A location is set only for registry packages that have registry data; all other
                // packages keep an empty location.
                if (registeredPackage.source == PackageSource.Registry && registeredPackage.registry != null)
                    info.location = registeredPackage.registry.url;

                info.dependencies = registeredPackage
                    .resolvedDependencies
                    .Select(dependency => new AndroidUnityDependencyInfo
                    {
                        name = dependency.name,
                        version = dependency.version
                    })
                    .ToArray();

                dependencies.Add(info);
            }

            // Asset origin entries have no path, location or dependencies, and are marked with the
            // AssetStore source.
            foreach (var packageOrigin in ListAssetStorePackages())
            {
                var info = new AndroidUnityPackageInfo()
                {
                    dependencies = new AndroidUnityDependencyInfo[0],
                    name = packageOrigin.packageName,
                    resolvedPath = string.Empty,
                    source = AndroidUnityPackageSource.AssetStore,
                    version = packageOrigin.packageVersion,
                    location = string.Empty
                };
                dependencies.Add(info);
            }

            return dependencies.ToArray();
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

        public override Compression GetDefaultCompression()
        {
            return Compression.Lz4;
        }

        /// <summary>
        /// Returns no extension when a project is exported, and also for per-CPU APKs built with
        /// Gradle outside the builds folder, because those produce several files. Otherwise it
        /// returns "aab" for app bundles and "apk" for everything else.
        /// </summary>
        public override string GetExtension(BuildTarget target, int subtarget, BuildOptions options)
        {
            bool exportProject = Utils.WillExportProject(options);
            var buildSystem = EditorUserBuildSettings.androidBuildSystem;
            bool isGradleOutsProject = PlayerSettings.Android.buildApkPerCpuArchitecture && ((options & BuildOptions.InstallInBuildFolder) == 0) && buildSystem == AndroidBuildSystem.Gradle && !EditorUserBuildSettings.buildAppBundle;

            if (exportProject || isGradleOutsProject)
                return "";

            if (EditorUserBuildSettings.buildAppBundle)
                return "aab";

            return "apk";
        }

        /// <summary>
        /// The base error text is returned unchanged; the Android preparation runs regardless of
        /// it.
        /// </summary>
        public override string PrepareForBuild(BuildOptions options, BuildTarget target)
        {
            string error = base.PrepareForBuild(options, target);
            PostProcessAndroidPlayer.PrepareForBuild(options, target);

            return error;
        }

        /// <summary>
        /// Format is "&lt;editor version&gt;;&lt;scripting&gt;;&lt;build
        /// type&gt;;StripEngineCode:1;OptimizedFramePacing:0;AppEntry:&lt;number&gt;", with each
        /// flag written as 1 or 0 and the entry flags written as their integer value; a change to
        /// any of these values changes the string.
        /// </summary>
        private string GetBuildFingerprintContents(AndroidGradleProjectCreateInfo projectCreateInfo)
        {
            string unityVersion = Application.unityVersion;
            var scriptingImpl = projectCreateInfo.ScriptingImplementation.ToString();
            var buildType = projectCreateInfo.BuildType.ToString();
            var stripEngineCode = PlayerSettings.stripEngineCode ? "1" : "0"; ;
            var optimizedFramePacing = PlayerSettings.Android.optimizedFramePacing ? "1" : "0"; ;
            int appEntryValue = (int)projectCreateInfo.ApplicationEntry;

            return $"{unityVersion};{scriptingImpl};{buildType};StripEngineCode:{stripEngineCode};OptimizedFramePacing:{optimizedFramePacing};AppEntry:{appEntryValue}";
        }

        /// <summary>
        /// Gives "NAME:value", or "NAME:" when the variable is unset, because a null value
        /// interpolates as empty.
        /// </summary>
        static string GetEnvVariableInput(string envVariableName)
        {
            return $"{envVariableName}:{System.Environment.GetEnvironmentVariable(envVariableName)}";
        }

        string[] GetFeaturesToTrack()
        {
            return AndroidFeatureTracker.GetFeaturesToTrack();
        }

        /// <summary>
        /// Iterator body: the base values are yielded first, then the build configuration, the
        /// manifest configuration and, only with engine stripping, the shared library tools.
        /// Because the body runs lazily, the context writes it makes, "SourceBuildUnityLibraryPath"
        /// and "LibraryManifestRelativePath", happen only once enumeration passes them. It reads
        /// "Plugins", "PluginFolders", "UserSymbols" and the additional file lists, so
        /// PluginsDataFor and SetupBuildRequest must have run first.
        /// </summary>
        protected override IEnumerable<object> GetDataForBuildProgramFor(BuildPostProcessArgs args)
        {
            foreach (var value in base.GetDataForBuildProgramFor(args))
                yield return value;

            var context = PostProcessAndroidPlayer.Context;

            var buildToolsDirectory = BuildPipeline.GetBuildToolsDirectory(BuildTarget.Android);
            var templatesPath = Path.Combine(buildToolsDirectory, "GradleTemplates");
            var scriptingImplementation = PlayerSettings.GetScriptingBackend(NamedBuildTarget.Android);
            var packageName = PlayerSettings.GetApplicationIdentifier(NamedBuildTarget.Android);

            var architecture = context.Get<AndroidArchitecture>("TargetArchitectures");
            var pluginPaths = context.Get<Plugin[]>("Plugins").Select(p => p.AssetPath).ToArray();
            var pluginFolders = context.Get<Plugin[]>("PluginFolders").Select(p => p.AssetPath).ToArray();
            var proguardUserPath = Path.Combine(PostProcessor.Constants.AndroidPluginPath, "proguard-user.txt");
            var appEntry = PlayerSettings.Android.applicationEntry;

            // Visual Studio project settings:
            var buildSystem = context.Get<AndroidBuildSystem>("BuildSystem");
            // Stays null unless the build system is Visual Studio; it is dereferenced later only
            // on that same condition.
            var vsProject = (AndroidVisualStudioProjectCreateInfo)null;

            if (buildSystem == AndroidBuildSystem.VisualStudio)
            {
                var classDirectory = PostProcessor.Tasks.TasksCommon.GetClassDirectory(context);
                vsProject = Utils.CreateVisualStudioProjectCreateInfo(Utils.GetAndroidScriptingImplementation(scriptingImplementation), PlayerSettings.stripEngineCode, classDirectory);
            }

            var launcherBuildGradleOutput        = AndroidProjectGradle.LauncherBuildGradleRelativePath;
            var unityLibraryBuildGradleOutput    = AndroidProjectGradle.UnityLibraryBuildGradleRelativePath;
            var baseProjectBuildGradleOutput     = AndroidProjectGradle.ProjectLevelBuildGradleRelativePath;
            var gradlePropertiesOutput           = AndroidProjectGradle.GradlePropertiesRelativePath;
            var gradleSettingsOutput             = AndroidProjectGradle.GradleSettingsRelativePath;
            var localPropertiesOutput            = AndroidProjectGradle.LocalPropertiesRelativePath;
            var defaultProGuardTemplateOutput    = AndroidProjectGradle.UnityProguardRelativePath;
            var userProguardOutput               = AndroidProjectGradle.UserProguardRelativePath;
            // Visual Studio builds get the Gradle files with a ".template" suffix; the manifest
            // paths get the same suffix further down.
            if (buildSystem == AndroidBuildSystem.VisualStudio)
            {
                launcherBuildGradleOutput += ".template";
                unityLibraryBuildGradleOutput += ".template";
                baseProjectBuildGradleOutput += ".template";
                gradlePropertiesOutput += ".template";
                gradleSettingsOutput += ".template";
                localPropertiesOutput += ".template";
            }

            var builtInJavaFiles = new List<string>();
            // Both entry flags can be set at once, in which case both built-in activity sources
            // are included.
            if (appEntry.HasFlag(AndroidApplicationEntry.Activity))
            {
                builtInJavaFiles.Add("com/unity3d/player/UnityPlayerActivity.java");
            }
            if (appEntry.HasFlag(AndroidApplicationEntry.GameActivity))
            {
                builtInJavaFiles.Add("com/unity3d/player/UnityPlayerGameActivity.java");
            }

            var nonModifiableJarFiles = new List<string>();
            nonModifiableJarFiles.Add("classes.jar");

            // Kept in a variable because its file names are also used below for the manifest's
            // list of class names.
            List<AndroidSourceFile> javaSourceFiles = pluginPaths.Where(p => Path.GetExtension(p) == AndroidProjectExtensions.Java).Select(CreateAndroidSourceFile).ToList();

            // Settings for generating the Gradle project, taken from the shared context, the
            // player settings and the tool installs. Templates that are not present in the
            // project's plugin folder stay null.
            var createInfo = new AndroidGradleProjectCreateInfo
            {
                HostPlatform = Utils.GetAndroidHostPlatform(Application.platform),
                ApplicationType = EditorUserBuildSettings.buildAppBundle ? AndroidApplicationType.AppBundle : AndroidApplicationType.APK,
                BuildType = context.Get<AndroidBuildType>("BuildType"),
                ScriptingImplementation = Utils.GetAndroidScriptingImplementation(scriptingImplementation),
                AndroidSDKPath = context.Get<AndroidSDKTools>("SDKTools").SDKRootDir,
                AndroidNDKPath = AndroidNDKTools.GetInstanceOrThrow().NDKRootDir,
                AndroidJavaPath = AndroidJavaTools.GetInstanceOrThrow().Root,
                PreferredHeapSizeForJVM = AndroidJavaTools.PreferredHeapSizeForJVM,
                UnityLibraryBuildGradleTemplatePath = GetTemplate("mainTemplate.gradle"),
                LauncherBuildGradleTemplatePath = GetTemplate("launcherTemplate.gradle"),
                ProjectLevelBuildGradleTemplatePath = GetTemplate("baseProjectTemplate.gradle"),
                GradlePropertiesTemplatePath = GetTemplate("gradleTemplate.properties"),
                GradleLibraryTemplatePath = GetTemplate("libTemplate.gradle"),
                SettingsTemplatePath = GetTemplate("settingsTemplate.gradle"),
                UnityProguardTemplatePath = Path.Combine(buildToolsDirectory, "UnityProGuardTemplate.txt"),
                LauncherBuildGradleRelativePath = launcherBuildGradleOutput,
                UnityLibraryBuildGradleRelativePath = unityLibraryBuildGradleOutput,
                BaseProjectBuildGradleRelativePath = baseProjectBuildGradleOutput,
                GradlePropertiesRelativePath = gradlePropertiesOutput,
                LocalPropertiesRelativePath = localPropertiesOutput,
                GradleSettingsRelativePath = gradleSettingsOutput,
                UserProguardRelativePath = userProguardOutput,
                UnityProguardRelativePath = defaultProGuardTemplateOutput,
                AdditionalUserInputs = context.Get<string[]>("AdditionalInputFiles"),
                AdditionalUserOutputs = context.Get<AdditionalUserOutputs>("AdditionalOutputFiles"),
                ProguardUserPath = File.Exists(proguardUserPath) ? proguardUserPath : null,
                BuildTools = SDKManager.GetInstance().HighestVersionInstalled(SDKManager.Component.BuildTools).ToString(),
                TargetSDKVersion = context.Get<int>("TargetSDKVersion"),
                MinSDKVersion = context.Get<int>("MinSDKVersion"),
                PackageName = packageName,
                Architectures = architecture,
                BuildApkPerCpuArchitecture = context.Get<bool>("BuildApkPerCpuArchitecture"),
                VersionCode = PlayerSettings.Android.bundleVersionCode,
                VersionName = PlayerSettings.bundleVersion,
                Minify = PostProcessAndroidPlayer.GetMinificationValue(),
                NoCompressOptions = GetNoCompressOptions(args),
                UseCustomKeystore = PlayerSettings.Android.useCustomKeystore,
                KeystorePath = PlayerSettings.Android.GetAndroidKeystoreFullPath(),
                KeystoreName = Path.GetFileName(PlayerSettings.Android.keystoreName),
                KeystorePassword = PlayerSettings.Android.keystorePass,
                KeystoreAliasName = PlayerSettings.Android.keyaliasName,
                KeystoreAliasPassword = PlayerSettings.Android.keyaliasPass,
                AndroidLibraries = pluginFolders.ToList(),
                AARFiles = pluginPaths.Where(p => Path.GetExtension(p) == AndroidProjectExtensions.AAR).ToList(),
                BuiltinJavaSourcePaths = builtInJavaFiles,
                JavaSourcePaths = javaSourceFiles,
                KotlinSourcePaths = pluginPaths
                    .Where(p => Path.GetExtension(p) == AndroidProjectExtensions.Kotlin)
                    .Select(CreateAndroidSourceFile).ToList(),
                PlayerPackage = BuildPipeline.GetPlaybackEngineDirectory(args.target, BuildOptions.None),
                PlayerPackageTools = BuildPipeline.GetBuildToolsDirectory(args.target),
                SymlinkSources = context.Get<bool>("SymlinkSources"),
                InstallIntoBuildsFolder = EditorUserBuildSettings.installInBuildFolder || ((args.options & BuildOptions.InstallInBuildFolder) != 0),
                GradleVersion = GetGradleVersion(),
                UnityPath = Unsupported.GetBaseUnityDeveloperFolder().Replace("\\", "/"),
                UnityProjectPath = Path.GetFullPath(Path.Combine(Application.dataPath, "..")).Replace("\\", "/"),
                OverrideCMakeIntermdiateDirectory = !Utils.WillExportProject(args.options),
                ApplicationEntry = appEntry,
                JarFiles = nonModifiableJarFiles.ToArray(),
                UseOptimizedFramePacing = PlayerSettings.Android.optimizedFramePacing,
                ReportGooglePlayAppDependencies = PlayerSettings.Android.reportGooglePlayAppDependencies && EditorUserBuildSettings.buildAppBundle,
                UnityVersion = Application.unityVersion,
                EnvironmentVariableInputs = new String[] { GetEnvVariableInput("UNITY_THISISABUILDMACHINE") }
            };

            // Alias of createInfo rather than a copy, since the create info is a reference type;
            // changes through either name, including the dependencies set below, go into the same
            // object.
            var projectCreateInfo = createInfo;
            // Engine code stripping takes effect only with IL2CPP; this value also decides whether
            // the strip-tool configuration is yielded at the end.
            var stripEngineCode = PlayerSettings.stripEngineCode && scriptingImplementation == ScriptingImplementation.IL2CPP;
            if (projectCreateInfo.InstallIntoBuildsFolder)
            {
                projectCreateInfo.InstallIntoBuildsFolderData = new InstallIntoBuildsFolderData
                {
                    StripEngineCode = stripEngineCode
                };
            }

            AddGradleDependencies(context, projectCreateInfo);

            if (projectCreateInfo.InstallIntoBuildsFolder)
            {
                // Becomes InstallPath, plus the Gradle subfolder for Visual Studio, plus the
                // library folder; WriteFinalizeScriptForSourceBuild places BuildPlayerFiles in
                // this folder.
                var installationPath = context.Get<string>("InstallPath");
                if (buildSystem == AndroidBuildSystem.VisualStudio)
                    installationPath = Path.Combine(installationPath, vsProject.GradleProjectRelativePath);
                installationPath = Path.Combine(installationPath, AndroidProjectGradle.LibraryName);
                context.Set("SourceBuildUnityLibraryPath", installationPath);
            }

            var androidCreateSymbols = EditorUserBuildSettings.androidCreateSymbols; // Avoid calling into API multiple times in the scope of this method
            if (androidCreateSymbols != AndroidCreateSymbols.Debugging) // Catch value changes elsewhere
            {
                // Crash reporting takes precedence over the builds folder reason; either one
                // raises any other symbols setting to Debugging, with a warning that names the
                // cause.
                if (CrashReporting.CrashReportingSettings.enabled)
                {
                    Debug.LogWarning($"Overriding CreateSymbols {androidCreateSymbols} to be {AndroidCreateSymbols.Debugging} due Unity Cloud Diagnostics service being enabled");
                    androidCreateSymbols = AndroidCreateSymbols.Debugging;
                }
                else if (GetInstallingIntoBuildsFolder(args))
                {
                    Debug.LogWarning($"Overriding CreateSymbols {androidCreateSymbols} to be {AndroidCreateSymbols.Debugging} due Install Into Build folder being enabled");
                    androidCreateSymbols = AndroidCreateSymbols.Debugging;
                }
            }

            // Main configuration handed to the build program. It embeds the Gradle create info and
            // the optional Visual Studio info, so those must be complete before it is yielded.
            var config = new AndroidPlayerBuildProgram.Data.AndroidPlayerBuildConfiguration
            {
                ApplicationSplitMode = context.Get<AndroidApplicationSplitMode>("ApplicationSplitMode"),
                TargetTextureCompression = context.Get<bool>("TargetTextureCompression"),
                BuildSystem = buildSystem,
                GradleProjectCreateInfo = projectCreateInfo,
                VisualStudioCreateInfo = vsProject,
                Architectures = architecture,
                BuildType = context.Get<AndroidBuildType>("BuildType"),
                ScriptingImplementation = Utils.GetAndroidScriptingImplementation(scriptingImplementation),
                PreloadedJavaClasses = GetPreloadedJavaClasses(args),
                CustomAssetPacks = context.Get<string[]>("CustomAssetPacks"),
                CreateSymbols = androidCreateSymbols,
                PatchPackage = context.Get<bool>("PatchPackage"),
                EnableArmv9SecurityFeatures = PlayerSettings.Android.enableArmv9SecurityFeatures,
                ApplicationEntry = appEntry,
                UserSymbols = context.Get<AndroidSymbol[]>("UserSymbols"),
                BuildFingerPrintContents = GetBuildFingerprintContents(projectCreateInfo),
                TrackedFeatures = GetFeaturesToTrack(),
                ApplicationName = PlayerSettings.productName,
            };

            // The cast throws if the registered icon provider is of another type. An icon kind
            // counts as available only when at least one of its icons is non-empty.
            var platformIconProvider = (AndroidPlatformIconProvider)PlayerSettings.GetPlatformIconProvider(NamedBuildTarget.Android);
            config.GradleResourcesInformation = new AndroidGradleResourcesInformation
            {
                TargetSDKVersion = context.Get<int>("TargetSDKVersion"),
                RoundIconsAvailable = PlayerSettings.GetNonEmptyPlatformIconCount(PlayerSettings.GetPlatformIcons(NamedBuildTarget.Android, AndroidPlatformIconKind.Round)) != 0,
                RoundIconsSupported = platformIconProvider.targetSDKSupportsRoundIcons,
                AdaptiveIconsAvailable = PlayerSettings.GetNonEmptyPlatformIconCount(PlayerSettings.GetPlatformIcons(NamedBuildTarget.Android, AndroidPlatformIconKind.Adaptive)) != 0,
                AdaptiveIconsSupported = platformIconProvider.targetSDKSupportsAdaptiveIcons
            };

            // The create info enables this only for app bundles with reporting turned on, so
            // package info is gathered only then.
            if(config.GradleProjectCreateInfo.ReportGooglePlayAppDependencies)
                config.DependenciesProtobufForPlayStoreReporting = ConvertUpmToBuildProgramPackageInfo();

            yield return config;

            var launcherManifestPath = AndroidProjectGradle.LauncherManifestRelativePath;
            var libraryManifestPath = AndroidProjectGradle.LibraryManifestRelativePath;
            if (buildSystem == AndroidBuildSystem.VisualStudio)
            {
                launcherManifestPath += ".template";
                libraryManifestPath += ".template";
            }
            // Stored for later steps; the library path carries the ".template" suffix for Visual
            // Studio builds.
            context.Set<string>("LibraryManifestRelativePath", libraryManifestPath);

            // Unique class file names
            var applicationClassNames = new HashSet<string>();
            // File names of the built-in and plugin Java sources merged into one set, so a name
            // present in both lists appears once.
            applicationClassNames.UnionWith(builtInJavaFiles.Select(f => Path.GetFileName(f)));
            applicationClassNames.UnionWith(javaSourceFiles.Select(f => Path.GetFileName(f.Path)));

            bool useCustomLibraryManifest;
            // A custom AndroidManifest.xml in the plugin folder replaces the built-in
            // UnityManifest.xml, and the flag tells the build program which one was used; for the
            // launcher manifest that flag is discarded.
            var libraryManifestTemplate = ResolveManifestPath(args, "AndroidManifest.xml", "UnityManifest.xml", out useCustomLibraryManifest);

            var androidManifest = new AndroidManifestConfiguration
            {
                PackageName = packageName,
                TargetSDKVersion = context.Get<int>("TargetSDKVersion"),
                LauncherManifestTemplatePath = ResolveManifestPath(args, "LauncherManifest.xml", "LauncherManifest.xml", out _),
                LibraryManifestTemplatePath = libraryManifestTemplate,
                LibraryManifestCustomTemplateUsed = useCustomLibraryManifest,
                LauncherManifestPath = launcherManifestPath,
                LibraryManifestPath = libraryManifestPath,
                TVCompatibility = PlayerSettings.Android.androidTVCompatibility,
                BannerEnabled = PlayerSettings.Android.androidBannerEnabled,
                IsGame = PlayerSettings.Android.androidIsGame,
                PreferredInstallLocation = PlayerSettings.Android.preferredInstallLocation,
                TextureSupport = (AndroidTextureSupport)(context.Get<bool>("TargetTextureCompression") ? MobileTextureSubtarget.Generic: EditorUserBuildSettings.androidBuildSubtarget),
                GamepadSupportLevel = PlayerSettings.Android.androidGamepadSupportLevel,
                TargetDevices = PlayerSettings.Android.androidTargetDevices,
                SupportedAspectRatioMode = (int)PlayerSettings.Android.supportedAspectRatioMode,
                MaxAspectRatio = PlayerSettings.Android.maxAspectRatio,
                ForceInternetPermission = PlayerSettings.Android.forceInternetPermission,
                UseLowAccuracyLocation = PlayerSettings.Android.useLowAccuracyLocation,
                ForceSDCardPermission = PlayerSettings.Android.forceSDCardPermission,
                PreserveFramebufferAlpha = PlayerSettings.preserveFramebufferAlpha,
                DefaultInterfaceOrientation = (AndroidOrientation)PlayerSettings.defaultInterfaceOrientation,
                AllowedAutorotateToPortrait = PlayerSettings.allowedAutorotateToPortrait,
                AllowedAutorotateToPortraitUpsideDown = PlayerSettings.allowedAutorotateToPortraitUpsideDown,
                AllowedAutorotateToLandscapeLeft = PlayerSettings.allowedAutorotateToLandscapeLeft,
                AllowedAutorotateToLandscapeRight = PlayerSettings.allowedAutorotateToLandscapeRight,
                ARCoreEnabled = PlayerSettings.Android.ARCoreEnabled,
                SplashScreenScale = PlayerSettings.Android.splashScreenScale,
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
                FullScreenMode = PlayerSettings.Android.fullscreenMode,
                VREnabled = UnityEditorInternal.VR.VREditor.GetVREnabledOnTargetGroup(BuildTargetGroup.Android),
                RenderOutsideSafeArea = PlayerSettings.Android.renderOutsideSafeArea,
                StripEngineCode = stripEngineCode,
                ApplicationEntry =  appEntry,
                JavaFileNames = applicationClassNames.ToArray()
            };

            yield return androidManifest;

            // The strip settings need one tool entry for each target architecture; every entry
            // points to the same LLVM objcopy and strip binaries of the NDK, while Clang is given
            // once for all of them.
            if (stripEngineCode)
            {
                var ndkTools = AndroidNDKTools.GetInstanceOrThrow();

                var abiTools = new List<ABITools>();
                foreach (var architectureType in AndroidTargetDeviceType.GetTargetDeviceTypes(architecture))
                {
                    abiTools.Add(new ABITools()
                    {
                        Architecture = architectureType.TargetArchitecture,
                        ObjCopyPath = ndkTools.GetLLVMBinary("objcopy"),
                        StripPath = ndkTools.GetLLVMBinary("strip")
                    });
                }

                yield return new AndroidSharedLibraryConfiguration
                {
                    ClangPath = ndkTools.Clang,
                    ABITools = abiTools.ToArray()
                };
            }
        }
    }
}

/*
 * Sets up the build graph that turns the staged player into an Android Gradle project.
 * SetupPlayerBuild calls the base setup, then a fixed sequence of setup methods that each return
 * the files they will produce; CreateOutputData then reports where the project, OBB and symbols
 * ended up. Every data file passes through SetupPlayerDataFile, which sends it into an OBB
 * archive, into asset packs or straight into the project, and also records it as an app guid
 * input. The app guid inputs, asset pack assets, OBB entries and shadow files are lists filled by
 * early steps and consumed by later ones, so the order of calls in SetupPlayerBuild matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using AndroidPlayerBuildProgram.Actions;
using AndroidPlayerBuildProgram.Data;
using AndroidPlayerBuildProgram;
using Bee.Core;
using Bee.Serialization;
using Bee.TundraBackend;
using Bee.NativeProgramSupport;
using Bee.Tools;
using NiceIO;
using PlayerBuildProgramLibrary;
using PlayerBuildProgramLibrary.Data;
using Unity.Android.Gradle;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.BuildLogic;
using Unity.IL2CPP.Bee.IL2CPPExeCompileCppBuildProgram.Data;
using Bee.Toolchain.Android;
using BeeBuildProgramCommon;
using BeeBuildProgramCommon.Data;
using static Unity.Android.Gradle.AssetPacksDistribution;
using Unity.Android.Types;
using ZipArchiveContents = Bee.BuildTools.ZipArchiveContents;


namespace AndroidPlayerBuildProgram
{
    /// <summary>
    /// Android player build program: overrides base hooks for paths, IL2CPP toolchains and native
    /// library deployment, and adds Gradle project generation, OBB packing, asset pack routing, a
    /// libunity relink when engine code is stripped, and symbol collection.
    /// </summary>
    public class AndroidPlayerBuildProgram : PlayerBuildProgramBase
    {
        /// <summary>
        /// Files produced by feature extraction over the configuration-manager assemblies. The
        /// field is null until the end of SetupPlayerBuild and is read by
        /// GetAndroidProjectConfigurationOutput, so CreateOutputData depends on SetupPlayerBuild
        /// having run first.
        /// </summary>
        private List<NPath> m_EditorFeaturesCheckedList;

        /// <summary>
        /// File names of the Mono runtime libraries that SetupCopyPlayerFiles copies per ABI from
        /// the variation's MonoLibs folder when the scripting backend is Mono.
        /// </summary>
        private const string MonoLibName = "libmonobdwgc-2.0.so";
        private const string MonoPosixHelperName = "libMonoPosixHelper.so";
        private const string MonoNativeName = "libmono-native.so";

        /// <summary>
        /// Cache for the AssetPackDistribution property; stays null until the asset pack
        /// information file has been read from disk.
        /// </summary>
        private AssetPacksOutputInformation m_AssetPackDistribution;

        protected override NPath BurstPluginSourcePath => "Temp/StagingArea/libs";
        protected override NPath BurstPluginDestinationPath => LibrarySrcMainJniLibs;

        private AndroidPlayerBuildConfiguration AndroidConfig {get;}
        private AndroidManifestConfiguration AndroidManifestConfig {get;}
        private NPath ProjectPath => base.DestinationPath;
        /// <summary>
        /// With the Visual Studio build system the Gradle project is nested under the destination
        /// at GradleProjectRelativePath; otherwise it is the destination itself. Every library,
        /// launcher, symbols and asset pack path below is derived from this value.
        /// </summary>
        private NPath GradleProjectPath
        {
            get
            {
                if (AndroidConfig.BuildSystem == AndroidBuildSystem.VisualStudio)
                    return ProjectPath.Combine(AndroidConfig.VisualStudioCreateInfo.GradleProjectRelativePath);
                else
                    return ProjectPath;
            }
        }
        private NPath Library => $"{GradleProjectPath}/{AndroidProjectGradle.LibraryName}";
        private NPath LibraryLibs => $"{GradleProjectPath}/{AndroidProjectGradle.LibraryLibs}";
        private NPath LibrarySrcMain => $"{GradleProjectPath}/{AndroidProjectGradle.LibrarySrcMain}";
        private NPath LibrarySrcMainAssets => $"{LibrarySrcMain}/assets";
        private NPath LibrarySrcMainBuildFingerprint => $"{LibrarySrcMain}/resources/{AndroidProjectGradle.BuildFingerprint}";
        private NPath LibrarySrcMainJava => $"{GradleProjectPath}/{AndroidProjectGradle.LibrarySrcMainJava}";
        private NPath LibrarySrcMainJniLibs => $"{GradleProjectPath}/{AndroidProjectGradle.LibrarySrcMainJniLibs}";
        private NPath LibrarySrcMainJniStaticLibs => $"{GradleProjectPath}/{AndroidProjectGradle.LibrarySrcMainJniStaticLibs}";

        private NPath Launcher => $"{GradleProjectPath}/{AndroidProjectGradle.LauncherName}";
        private NPath LauncherSrcMain => $"{GradleProjectPath}/{AndroidProjectGradle.LauncherSrcMain}";

        private NPath LibrarySymbols => $"{GradleProjectPath}/{AndroidProjectGradle.LibrarySymbols}";

        private NPath PlayerStreamingAssetsDir => $"{GradleProjectPath}/{AndroidProjectGradle.LibrarySrcMainAssets}";

        /// <summary>
        /// Computed once in the constructor from the configured architectures. Every per-ABI loop
        /// in this class (native libs, IL2CPP copies, static libs, libunity relink, symbols)
        /// iterates this list.
        /// </summary>
        private List<AndroidTargetDeviceType> DeviceTypes { get; }

        /// <summary>
        /// Player package folder that holds the prebuilt binaries for the chosen scripting backend
        /// and build type, for example PlayerPackage/Variations/il2cpp/Release for IL2CPP and a
        /// build type named Release.
        /// </summary>
        private NPath VariationDirectory { get; }

        protected override string Il2CppPlatformName { get; } = "Android";

        private NPath VariationLibsDirectory =>$"{VariationDirectory}/Libs";
        private NPath VariationStaticLibsDirectory =>$"{VariationDirectory}/StaticLibs";
        /// <summary>
        /// Resolves to a sibling of the build-type folder: for VariationDirectory
        /// .../Variations/il2cpp/Release this is .../Variations/il2cpp/Common/StaticLibs. It
        /// supplies libunityexternal.a, the note_unity section file and the
        /// $(UNITY_COMMONSTATICLIBS) template value.
        /// </summary>
        private NPath VariationCommonStaticLibsDirectory =>$"{VariationDirectory}/../Common/StaticLibs";

        /// <summary>
        /// True only for IL2CPP builds with linker engine stripping enabled. It switches libunity
        /// from a plain copy to a source relink: SetupCopyPlayerFiles skips libunity.so,
        /// SetupLibUnityLibrary builds it, and CollectSymbols takes its symbols from
        /// SharedLibraryArtifacts.
        /// </summary>
        private bool StripEngineCode =>
            AndroidConfig.ScriptingImplementation == AndroidScriptingImplementation.IL2CPP && m_Context.InputData.Get<LinkerConfig>().PerformEngineStripping;

        /// <summary>
        /// Passed to the platform build logic, to the IL2CPP compile settings and to
        /// GetCorrectDeviceType, where it can change which ABI folder prebuilt engine binaries are
        /// read from.
        /// </summary>
        private bool EnableArmv9SecurityFeatures => AndroidConfig.EnableArmv9SecurityFeatures;

        protected override string ArtifactsSubFolderName => "Android";
        /// <summary>
        /// Engine data lives under the library module's assets at bin/Data. Shadow-file
        /// declarations, the app guid file and IL2CPP data are all placed relative to this folder.
        /// </summary>
        protected override NPath PlayerDataDir => $"{LibrarySrcMainAssets}/bin/Data";
        protected override NPath PlayerPluginsDir => GradleProjectPath;
        protected override FeatureChecks FeatureChecks => new AndroidFeatureChecks();

        /// <summary>
        /// Produced files to list in the shadow-file declaration. Entries come from plugin copies,
        /// engine native libraries, IL2CPP libraries and StreamingAssets copies, but only those
        /// added before SetupPramShadowFilesDeclarationFile is enumerated are written.
        /// </summary>
        private List<NPath> ShadowFiles { get; } = new List<NPath>();
        /// <summary>
        /// Every data file that contributes to the app guid. The list is sealed by
        /// m_AppGuidSetupComplete; AddAppGuidInputFile throws once that flag is set.
        /// </summary>
        private readonly List<NPath> m_AppGuidInputFiles = new List<NPath>();
        private bool m_AppGuidSetupComplete = false;

        /// <summary>
        /// Set by SetupCopyAssetPackFiles. After that, AddFileToCoreAssetPack throws, because the
        /// distribution action has already received the full asset list.
        /// </summary>
        private bool m_FinishedSettingUpAssetPacks = false;
        private List<ActionAssetPackDistribution.AssetInputInformation> m_AssetPackAssets = new List<ActionAssetPackDistribution.AssetInputInformation>();

        /// <summary>
        /// Drops the first character of the UnityExp extension constant so it can be compared with
        /// NPath.Extension, which this class compares against bare names such as "xml", "meta" and
        /// "gradle".
        /// </summary>
        private readonly string UnityExpExtension = AndroidProjectExtensions.UnityExp.Substring(1);

        /// <summary>
        /// Converts a plugin architecture name to a Bee architecture. A null or empty name yields
        /// null; any name that is not an AndroidArchitecture member, or a member without a mapping
        /// here, throws NotImplementedException.
        /// </summary>
        protected override Architecture ParseArchitecture(string architectureName)
        {
            Architecture architecture = null;
            if (!string.IsNullOrEmpty(architectureName))
            {
                // The parse ignores case, so "arm64" becomes AndroidArchitecture.ARM64 and then
                // Architecture.Arm64.
                if (!Enum.TryParse(architectureName, true, out AndroidArchitecture androidArchitecture))
                    throw new NotImplementedException("Unsupported android architecture '" + architectureName + "'");

                switch (androidArchitecture)
                {
                    case AndroidArchitecture.ARMv7:
                        architecture = Architecture.Armv7;
                        break;
                    case AndroidArchitecture.ARM64:
                        architecture = Architecture.Arm64;
                        break;
                    case AndroidArchitecture.X86:
                        architecture = Architecture.x86;
                        break;
                    case AndroidArchitecture.X86_64:
                        architecture = Architecture.x64;
                        break;
                    default:
                        throw new NotImplementedException($"Conversion to Bee architecture not implemented for AndroidArchitecture.'{androidArchitecture}");
                }
            }

            return architecture;
        }

        /// <summary>
        /// Registers .png as hashed rather than timestamp-checked, then reads the Android and
        /// manifest configuration, derives the device types and fixes the variation directory. All
        /// later setup relies on these values.
        /// </summary>
        public AndroidPlayerBuildProgram(string[] args) : base(args)
        {
            ((Backend)m_Context.Backend).AddExtensionToBeScannedByHashInsteadOfTimeStamp(new[] { ".png" });
            AndroidConfig = m_Context.InputData.Get<AndroidPlayerBuildConfiguration>();
            AndroidManifestConfig = m_Context.InputData.Get<AndroidManifestConfiguration>();
            DeviceTypes = AndroidTargetDeviceType.GetTargetDeviceTypes(AndroidConfig.Architectures);
            // The scripting backend name is lowercased while the build type keeps its enum
            // spelling, e.g. IL2CPP plus a build type named Release gives
            // Variations/il2cpp/Release.
            VariationDirectory = new NPath(PlayerBuildConfig.PlayerPackage).Combine("Variations", AndroidConfig.ScriptingImplementation.ToString().ToLowerInvariant(), AndroidConfig.BuildType.ToString());
        }

        public override IEnumerable<NPath> SetupPlayerBuild()
        {
            // The base result is materialised with ToList, so its setup runs before the Android
            // steps. Each AddRange below also enumerates its iterator at once, so the side effects
            // on the shared lists happen in the written order.
            var outputFiles = base.SetupPlayerBuild().ToList();

            if (AndroidConfig.ScriptingImplementation == AndroidScriptingImplementation.IL2CPP &&
                PlayerBuildConfig.GenerateIdeProject)
            {
                // Runs before SetupGradleProject because it stores the IL2CPP configuration in
                // GradleProjectCreateInfo, which SetupGradleProjectFiles passes on to project
                // generation. It also adds the IL2CPP data files to the app guid inputs.
                outputFiles.AddRange(SetupIL2CPPForExportProject());
            }

            // Default resources go through SetupPlayerDataFile, so they are split and routed to
            // the OBB, asset packs or bin/Data like any other data file.
            outputFiles.AddRange(SetupCopyDefaultResources());

            // Has to follow every call that reaches AddFileToCoreAssetPack. It seals the asset
            // pack list, and any later data file routed to asset packs throws.
            if (AndroidConfig.ApplicationSplitMode == AndroidApplicationSplitMode.UsingAssetPacks)
                outputFiles.AddRange(SetupCopyAssetPackFiles());

            // Kept as a list because these files are both outputs of the build and, together with
            // the manifests, inputs of the user modification action set up further down.
            var gradleProjectFiles = SetupGradleProject().ToList();
            gradleProjectFiles.AddRange(GenerateManifests.Setup(
                m_Artifacts.Combine(AndroidProjectGradle.ManifestName),
                GradleProjectPath,
                PlayerBuildConfig,
                AndroidConfig,
                AndroidManifestConfig,
                m_FeaturesCheckedList));

            outputFiles.AddRange(gradleProjectFiles);
            outputFiles.AddRange(SetupGradleResources());
            // Registers the copied engine libraries as shadow files. This must happen before the
            // shadow-file declaration below is written, or they would be missing from it.
            outputFiles.AddRange(SetupCopyEngineNativeLibraryFilesAndRegisterShadowFiles());

            // Reads the OBB entries collected during data routing, so it comes after every
            // SetupPlayerDataFile call above.
            outputFiles.AddRange(SetupObbFile());
            // Only relinks libunity when engine code is stripped; otherwise the prebuilt
            // libunity.so was copied by the previous step.
            if (StripEngineCode) outputFiles.AddRange(SetupLibUnityLibrary());

            outputFiles.AddRange(SetupCopyCustomAssetPacks());

            outputFiles.AddRange(SetupSymbols());

            outputFiles.AddRange(SetupPramShadowFilesDeclarationFile());

            // Seals the app guid inputs. Any data file routed after this point throws in
            // AddAppGuidInputFile.
            outputFiles.AddRange(SetupAppGuid());
            outputFiles.AddRange(SetupBuildFingerprintFile());

            outputFiles.AddRange(SetupModifyGradleProjectFiles(gradleProjectFiles));
            // The result is kept in a field because CreateOutputData later builds the project
            // configuration analytics from it.
            m_EditorFeaturesCheckedList = SetupVerifyManagedEditorLibraries(AndroidConfig.ConfigurationManagerAssemblies.ToNPaths()).ToList();
            outputFiles.AddRange(m_EditorFeaturesCheckedList);

            return outputFiles;
        }

        /// <summary>
        /// Adds Android results to the base output. The OBB path is reported only in OBB split
        /// mode, and the symbols package and IL2CPP backup folder only when IfCreateSymbolsZip is
        /// true; otherwise these entries are null.
        /// </summary>
        public override void CreateOutputData()
        {
            base.CreateOutputData();
            m_Context.OutputData.Add(new AndroidPlayerBuildProgramOutput
            {
                GradleProjectDir = GradleProjectPath.ToString(),
                PlayerManagedAssembliesDir = LinkerOutput.ToString(),
                Obb =  AndroidConfig.ApplicationSplitMode == AndroidApplicationSplitMode.UsingObb ? ObbPath.ToString() : null,
                SymbolsPackage =  IfCreateSymbolsZip() ? SymbolsPath.ToString() : null,
                Il2CppBackupFolder =  IfCreateSymbolsZip() ? PlayerBackupDir.ToString() : null,
                UsedFeatures = RetrieveUsedFeaturesToTrack(),
                ProjectConfigurationAnalytics = GetAndroidProjectConfigurationOutput(),
            });
        }

        private IEnumerable<NPath> SetupCopyDefaultResources()
        {
            return SetupPlayerDataFile("unity default resources", $"{PlayerBuildConfig.PlayerPackage}/Data/unity default resources");
        }

        /// <summary>
        /// Writes the patch declaration only for patch-package builds. The first line is the data
        /// directory, and each following line is one shadow file; all paths are relative to the
        /// Gradle project.
        /// </summary>
        IEnumerable<NPath> SetupPramShadowFilesDeclarationFile()
        {
            if (!AndroidConfig.PatchPackage)
                yield break;

            var shadowFilesDeclaration = new StringBuilder();

            //First tell 'Pram' that we want to patch our Data directory. We'll apply shadow files over any existing files
            shadowFilesDeclaration.AppendLine(PlayerDataDir.RelativeTo(GradleProjectPath).ToString());

            //write out the declaration of our shadow files.
            foreach (var explicitShadowFile in ShadowFiles)
            {
                shadowFilesDeclaration.AppendLine(explicitShadowFile.RelativeTo(GradleProjectPath).ToString());
            }

            // The declaration is written at the root of the Gradle project as a plain text file
            // named pram-shadow-files.
            var pramShadowFilesDeclarationFile = GradleProjectPath.Combine("pram-shadow-files");
            yield return TextFile.Setup(pramShadowFilesDeclarationFile, shadowFilesDeclaration.ToString());
        }

        /// <summary>
        /// Routes one data file that is not split further. It returns an empty set when the file
        /// went into the OBB or asset pack lists, because those copies are produced later by
        /// SetupObbFile or SetupCopyAssetPackFiles.
        /// </summary>
        private IEnumerable<NPath> SetupNonSplittableDataFile(NPath dataRelativePath, NPath srcFile)
        {
            // Every data file counts towards the app guid, including those sent to the OBB or to
            // asset packs.
            AddAppGuidInputFile(srcFile);
            switch (AndroidConfig.ApplicationSplitMode)
            {
                case AndroidApplicationSplitMode.UsingObb:
                    // AddFileToObbArchive rejects first-scene resources, and those fall through to
                    // the direct project copy below.
                    if (AddFileToObbArchive(dataRelativePath, srcFile))
                        return Array.Empty<NPath>();
                    break;

                case AndroidApplicationSplitMode.UsingAssetPacks:
                    // In asset pack mode every file is only recorded here; the pack type and final
                    // location are decided later from the distribution information.
                    AddFileToCoreAssetPack(dataRelativePath, srcFile);
                    return Array.Empty<NPath>();
            }

            if (dataRelativePath.IsChildOf(AndroidProjectGradle.StreamingAssets))
            {
                // A path under the StreamingAssets root, e.g. <root>/videos/a.mp4, is copied to
                // PlayerStreamingAssetsDir/videos/a.mp4 and registered as a shadow file.
                var destination = $"{PlayerStreamingAssetsDir}/{dataRelativePath.RelativeTo(AndroidProjectGradle.StreamingAssets)}";
                var file = FilesHelper.SetupCopyFile(destination, srcFile);
                ShadowFiles.Add(file);
                return new[] {file};
            }
            else
            {
                return base.SetupPlayerDataFile(dataRelativePath, srcFile);
            }
        }

        /// <summary>
        /// Splittable files are cut into pieces under m_Artifacts/Split/&lt;dataRelativePath&gt;.
        /// Each piece is then routed on its own as dataRelativePath.Parent plus the piece file
        /// name, so the pieces stay in the original folder.
        /// </summary>
        protected override IEnumerable<NPath> SetupPlayerDataFile(NPath dataRelativePath, NPath srcFile)
        {
            if (ShouldSplitDataFile(dataRelativePath))
            {
                return SplitFile.Setup(
                    $"{m_Artifacts}/Split/{dataRelativePath}", srcFile).SelectMany(file => SetupNonSplittableDataFile($"{dataRelativePath.Parent}/{file.FileName}", file));
            }
            else
            {
                return SetupNonSplittableDataFile(dataRelativePath, srcFile);
            }
        }

        /// <summary>
        /// For example "sharedassets0.assets" and "level0" are split, while "data.unity3d" is not.
        /// Any file under the StreamingAssets root is never split, whatever its name.
        /// </summary>
        internal static bool ShouldSplitDataFile(NPath file)
        {
            return (file.HasExtension("assets") || file.FileName.StartsWith("level")) && !file.IsChildOf(AndroidProjectGradle.StreamingAssets);
        }

        /// <summary>
        /// Burst libraries, recognised by the "lib_burst" file-name prefix, are registered as
        /// shadow files so that patch builds include them.
        /// </summary>
        protected override IEnumerable<NPath> SetupCopyPlugin(NPath pluginPath, NPath pluginDest, Plugin plugin = null)
        {
            var outputs = base.SetupCopyPlugin(pluginPath, pluginDest, plugin).ToArray();
            ShadowFiles.AddRange(outputs.Where(p => p.FileName.StartsWith("lib_burst")));
            return base.SetupCopyPlugin(pluginPath, pluginDest, plugin);
        }

        private IEnumerable<NPath> SetupBuildFingerprintFile()
        {
            // Writes the fingerprint text given by the configuration into the library module's
            // resources folder.
            yield return TextFile.Setup(LibrarySrcMainBuildFingerprint, AndroidConfig.BuildFingerPrintContents);
        }

        protected override string[] GetPlatformLinkXmls()
        {
            // Adds the player package's Tools/AndroidNativeLink.xml to the linker descriptors.
            return new string[] { PlayerBuildConfig.PlayerPackage.ToNPath().Combine("Tools", "AndroidNativeLink.xml").ToString() };
        }

        /// <summary>
        /// Returns the tracked feature names that the validator finds used in the base
        /// feature-check output, in the configured order. The result is empty when none are used.
        /// </summary>
        private string[] RetrieveUsedFeaturesToTrack()
        {
            var featureValidator = new FeatureValidator(FeatureChecks.Features, m_FeaturesCheckedList);
            var usedFeatures = new List<string>();

            foreach (var feature in AndroidConfig.TrackedFeatures)
            {
                if (featureValidator.IsUsed(feature))
                {
                    usedFeatures.Add(feature);
                }
            }
            return usedFeatures.ToArray();
        }

        /// <summary>
        /// Produces the Android resource files in a fixed order, all read from the player package's
        /// Apk folder. Some are patched on the way and some are copied as they are.
        /// </summary>
        IEnumerable<NPath> SetupGradleResources()
        {
            var srcAPKResources = new NPath(PlayerBuildConfig.PlayerPackage).Combine("Apk");

            foreach (var file in CopyIdsXML(srcAPKResources))
                yield return file;

            foreach (var file in CopyStylesXML(srcAPKResources))
                yield return file;

            foreach (var file in CopyStringsXML(srcAPKResources))
                yield return file;

            foreach (var file in CopyFreeFormWindowForChromeOSInitialLaunchSize(srcAPKResources))
                yield return file;

            foreach (var file in CopyIcons(srcAPKResources))
                yield return file;

            foreach (var file in CopyMemoryAdvice(srcAPKResources))
                yield return file;

            foreach (var file in CopyGameModeConfigXML(srcAPKResources))
                yield return file;
        }

        /// <summary>
        /// Reads the API level from the parent folder's "-v" qualifier: ".../values-v28/styles.xml"
        /// gives 28 and ".../values/styles.xml" gives 0. If the text after the first "-v" is not an
        /// integer, it throws.
        /// </summary>
        int GetPathTargetAPI(NPath path)
        {
            var dir = path.Parent.FileName;
            var index = dir.IndexOf("-v", StringComparison.InvariantCultureIgnoreCase);
            if (index == -1) return 0;
            var apiStr = dir.Substring(index + 2);
            int api;
            if (int.TryParse(apiStr, out api)) return api;
            throw new Exception($"Failed to resolve target API for '{dir}'");
        }

        /// <summary>
        /// Copies each ids.xml whose folder API level is within the target SDK into the library's
        /// src/main, keeping the path relative to the Apk folder.
        /// </summary>
        IEnumerable<NPath> CopyIdsXML(NPath srcAPKResources)
        {
            foreach (var dstAPKResources in new[] {LibrarySrcMain})
            {
                foreach (var file in EnumerateAPILevelResources(srcAPKResources, dstAPKResources, "ids.xml"))
                {
                    yield return FilesHelper.SetupCopyFile(file.Value, file.Key);
                }
            }
        }

        /// <summary>
        /// Unlike the plain copies, each styles.xml is parsed, possibly edited, and written out as
        /// text, so the output reflects the edits below rather than the source bytes.
        /// </summary>
        IEnumerable<NPath> CopyStylesXML(NPath srcAPKResources)
        {
            // Styles as APIs go up drop down files and overwrite lower API parts. Add additional styles to the Base theme for the game activity.
            foreach (var dstAPKResources in new[] { LibrarySrcMain })
            {
                foreach (var file in EnumerateAPILevelResources(srcAPKResources, dstAPKResources, "styles.xml"))
                {
                    var apiLevel = GetPathTargetAPI(file.Key);
                    var apiDocument = AndroidXmlDocument.Parse(file.Key.ReadAllText());

                    // Temporary fix - Cutouts are not supported in fullscreen mode with api 28 so lock out when this option is used.
                    if (apiLevel == 28 && !AndroidManifestConfig.RenderOutsideSafeArea)
                    {
                        apiDocument.PatchStringRes("item", "android:windowLayoutInDisplayCutoutMode", "default");
                    }

                    // Remove base style from styles.xml if we don't need it.
                    bool removeBaseStyle = !AndroidConfig.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity);
                    if (removeBaseStyle)
                    {
                        var styleNode = apiDocument.GetStyleNode("BaseUnityGameActivityTheme");
                        if (styleNode != null)
                        {
                            styleNode.ParentNode.RemoveChild(styleNode);
                        }
                    }

                    // The destination keeps the same relative path, for example
                    // res/values-v28/styles.xml, under the library's src/main.
                    yield return TextFile.Setup(file.Value, apiDocument.GetContents());
                }
            }
        }

        /// <summary>
        /// Replaces the app_name string with the configured application name. The file goes to the
        /// launcher module, not the library module.
        /// </summary>
        IEnumerable<NPath> CopyStringsXML(NPath srcAPKResources)
        {
            var xmlDocument = AndroidXmlDocument.Parse(
                srcAPKResources.Combine("res", "values", "strings.xml").ReadAllText());
            xmlDocument.PatchStringRes("string", "app_name", AndroidConfig.ApplicationName);
            var target = LauncherSrcMain.Combine("res", "values", "strings.xml");
            yield return TextFile.Setup(target, xmlDocument.GetContents());
        }
        
        /// <summary>
        /// Only emitted when the manifest targets SDK 33 or higher and the scanned assemblies use
        /// the game mode getter. The file is parsed and written back without edits.
        /// </summary>
        IEnumerable<NPath> CopyGameModeConfigXML(NPath srcAPKResources)
        {
            if (AndroidManifestConfig.TargetSDKVersion < 33)
            {
                yield break;
            }
            
            var validator = new FeatureValidator(FeatureChecks.Features, m_FeaturesCheckedList);
            if (!validator.IsUsed("UnityEngine.Android.AndroidGame::get_GameMode"))
            {
                yield break;
            }
            
            var xmlDocument = AndroidXmlDocument.Parse(
                srcAPKResources.Combine("res", "xml", "game_mode_config.xml").ReadAllText());
            var target = LibrarySrcMain.Combine("res", "xml", "game_mode_config.xml");
            yield return TextFile.Setup(target, xmlDocument.GetContents());
        }

        IEnumerable<NPath> CopyFreeFormWindowForChromeOSInitialLaunchSize(NPath srcAPKResources)
        {
            //No need to copy file before API 30 as it is used to alter how windows appear on ChromeOS
            if (AndroidConfig.GradleResourcesInformation.TargetSDKVersion < 30)
                yield break;
            
            // Copied unchanged, subject to the same per-folder API filter as the other
            // level-qualified resources.
            foreach (var file in EnumerateAPILevelResources(srcAPKResources, LibrarySrcMain, "freeformwindow.xml"))
                yield return FilesHelper.SetupCopyFile(file.Value, file.Key);
        }

        /// <summary>
        /// Pairs every file named resourceName under the source tree with its destination. Files in
        /// folders qualified above the target SDK are skipped, and files without a "-v" qualifier
        /// count as level 0.
        /// </summary>
        IEnumerable<KeyValuePair<NPath,NPath>> EnumerateAPILevelResources(NPath srcAPKResources, NPath dstAPKResources, string resourceName)
        {
            var endIndex = srcAPKResources.ToString().Length;
            foreach (var file in srcAPKResources.Files(resourceName, true))
            {
                var pathTargetAPI = GetPathTargetAPI(file);

                // Discard files that refer to newer API's than what we're effectively targeting.
                // Since folders are alphabetical we can't trust that files in higher dpi folders
                // target valid API's if we iterate, so go through whole list of files.
                if (pathTargetAPI > AndroidConfig.GradleResourcesInformation.TargetSDKVersion)
                    continue;

                // endIndex + 1 also drops the separator. For source ".../Apk" and file
                // ".../Apk/res/values-v28/ids.xml" the remaining part is "res/values-v28/ids.xml",
                // which is appended to the destination root.
                var endPart = file.ToString().Substring(endIndex + 1);
                var target = dstAPKResources.Combine(endPart);
                yield return new KeyValuePair<NPath, NPath>(file, target);
            }
        }

        /// <summary>
        /// Collects the player package's default launcher resources: everything in
        /// mipmap-anydpi-v26 and mipmap-mdpi, plus drawable-xhdpi when TV compatibility and the
        /// banner are both enabled.
        /// </summary>
        private Dictionary<NPath, IconInfo> CollectBaseResources(NPath apkResources)
        {
            var resources = new Dictionary<NPath, IconInfo>();

            var qualities = new List<string> { "mipmap-anydpi-v26", "mipmap-mdpi" };
            if (AndroidManifestConfig.TVCompatibility && AndroidManifestConfig.BannerEnabled)
                qualities.Add("drawable-xhdpi");

            foreach (var quality in qualities)
            {
                foreach (var srcFile in apkResources.Combine("res", quality).Files())
                {
                    var dstFile = LauncherSrcMain.Combine("res", quality, srcFile.FileName);
                    // The map is keyed by destination, so CopyIcons can replace a default by
                    // writing a staged file to the same destination key.
                    resources[dstFile] = new IconInfo{ Path=srcFile, IsBaseResource=true };
                }
            }

            return resources;
        }

        /// <summary>
        /// When the user supplied an app_icon but no adaptive_icon- images, it drops every XML
        /// resource and every ic_launcher_ file. The checks look at source file names, so a staged
        /// res.mdpi.adaptive_icon-0.png keeps the defaults.
        /// </summary>
        private void RemoveDefaultAdaptiveIconsIfNeeded(ref Dictionary<NPath, IconInfo> resources)
        {
            bool hasSuppliedAppIcons = resources.Values.Where(resource => !resource.IsBaseResource && resource.Path.FileName.Contains("app_icon")).ToList().Count > 0;
            bool hasAdaptiveIcons = resources.Values.Where(resource => resource.Path.FileName.Contains("adaptive_icon-")).ToList().Count > 0;

            if (hasSuppliedAppIcons && !hasAdaptiveIcons)
            {
                foreach (var resource in resources.Where(resource => resource.Value.Path.Extension.Equals("xml") || resource.Value.Path.FileName.Contains("ic_launcher_")).ToList())
                {
                    resources.Remove(resource.Key);
                }
            }
        }

        /// <summary>
        /// Builds the final launcher icon set: defaults first, then the staged user images from
        /// StagingArea, then removal of default adaptive icons that no longer apply. Each remaining
        /// entry becomes one copy.
        /// </summary>
        IEnumerable<NPath> CopyIcons(NPath srcAPKResources)
        {
            var info = AndroidConfig.GradleResourcesInformation;
            var configData = m_Context.InputData.Get<ConfigurationData>();
            // A flat list of pairs: even entries are staged file names under StagingArea, odd
            // entries are destinations under the launcher's src/main. Round and adaptive entries
            // are added only when the resource information supports them.
            var replaceResource = new List<string>()
            {
                "res.ldpi.app_icon.png", "res/mipmap-ldpi/app_icon.png",
                "res.mdpi.app_icon.png", "res/mipmap-mdpi/app_icon.png",
                "res.hdpi.app_icon.png", "res/mipmap-hdpi/app_icon.png",
                "res.xhdpi.app_icon.png", "res/mipmap-xhdpi/app_icon.png",
                "res.xxhdpi.app_icon.png", "res/mipmap-xxhdpi/app_icon.png",
                "res.xxxhdpi.app_icon.png", "res/mipmap-xxxhdpi/app_icon.png",
                "res.drawable-xhdpi.app_banner.png", "res/drawable-xhdpi/app_banner.png",
                "app_splash.png", "res/drawable/unity_static_splash.png",
            };

            if (info.RoundIconsSupported)
            {
                replaceResource.AddRange(new[]
                {
                    "res.ldpi.app_icon_round.png", "res/mipmap-ldpi/app_icon_round.png",
                    "res.mdpi.app_icon_round.png", "res/mipmap-mdpi/app_icon_round.png",
                    "res.hdpi.app_icon_round.png", "res/mipmap-hdpi/app_icon_round.png",
                    "res.xhdpi.app_icon_round.png", "res/mipmap-xhdpi/app_icon_round.png",
                    "res.xxhdpi.app_icon_round.png", "res/mipmap-xxhdpi/app_icon_round.png",
                    "res.xxxhdpi.app_icon_round.png", "res/mipmap-xxxhdpi/app_icon_round.png",
                });
            }

            if (info.AdaptiveIconsSupported)
            {
                replaceResource.AddRange(new[]
                {
                    "res.ldpi.adaptive_icon-0.png", "res/mipmap-ldpi/ic_launcher_background.png",
                    "res.mdpi.adaptive_icon-0.png", "res/mipmap-mdpi/ic_launcher_background.png",
                    "res.hdpi.adaptive_icon-0.png", "res/mipmap-hdpi/ic_launcher_background.png",
                    "res.xhdpi.adaptive_icon-0.png", "res/mipmap-xhdpi/ic_launcher_background.png",
                    "res.xxhdpi.adaptive_icon-0.png", "res/mipmap-xxhdpi/ic_launcher_background.png",
                    "res.xxxhdpi.adaptive_icon-0.png", "res/mipmap-xxxhdpi/ic_launcher_background.png",

                    "res.ldpi.adaptive_icon-1.png", "res/mipmap-ldpi/ic_launcher_foreground.png",
                    "res.mdpi.adaptive_icon-1.png", "res/mipmap-mdpi/ic_launcher_foreground.png",
                    "res.hdpi.adaptive_icon-1.png", "res/mipmap-hdpi/ic_launcher_foreground.png",
                    "res.xhdpi.adaptive_icon-1.png", "res/mipmap-xhdpi/ic_launcher_foreground.png",
                    "res.xxhdpi.adaptive_icon-1.png", "res/mipmap-xxhdpi/ic_launcher_foreground.png",
                    "res.xxxhdpi.adaptive_icon-1.png", "res/mipmap-xxxhdpi/ic_launcher_foreground.png",
                });
            }

            if (configData.AdvancedLicense)
            {
                replaceResource.AddRange(new[]
                {
                    "res.drawable-xhdpi.app_banner.png", "res/drawable-xhdpi/app_banner.png",
                    "app_splash.png", "res/drawable/unity_static_splash.png",
                });
            }

            var resources = CollectBaseResources(srcAPKResources);

            // Steps through the pairs two at a time. A staged file that does not exist is skipped,
            // so the default at that destination, if any, stays.
            for (int i = 0; i < replaceResource.Count; i+=2)
            {
                var src = new NPath(PlayerBuildConfig.StagingArea).Combine(replaceResource[i]);

                if (src.Exists())
                {
                    var dst = LauncherSrcMain.Combine(replaceResource[i + 1]);
                    resources[dst] = new IconInfo {Path=src, IsBaseResource=false};
                }
            }

            RemoveDefaultAdaptiveIconsIfNeeded(ref resources);
            foreach (var resource in resources)
                yield return FilesHelper.SetupCopyFile(resource.Key, resource.Value.Path);
        }

        /// <summary>
        /// Copies the files found in the Apk/MemoryAdvice folder into the root of the library
        /// assets.
        /// </summary>
        IEnumerable<NPath> CopyMemoryAdvice(NPath srcAPKResources)
        {
            var src = srcAPKResources.Combine("MemoryAdvice");
            return FilesHelper.SetupCopyOfExistingFilesInDirectory(LibrarySrcMainAssets, src);
        }

        /// <summary>
        /// The copies are set up once with ToArray, and the same array is both registered as shadow
        /// files and returned.
        /// </summary>
        public IEnumerable<NPath> SetupCopyEngineNativeLibraryFilesAndRegisterShadowFiles()
        {
            var result = SetupCopyPlayerFiles().ToArray();
            ShadowFiles.AddRange(result);
            return result;
        }

        /// <summary>
        /// For each device type it copies every prebuilt .so of the variation into
        /// jniLibs/&lt;ABI&gt;, and adds the three Mono libraries when the backend is Mono.
        /// </summary>
        IEnumerable<NPath> SetupCopyPlayerFiles()
        {
            var stripEngineCode = StripEngineCode;
            foreach (var deviceType in DeviceTypes)
            {
                var abi = deviceType.ABI;
                var dst = LibrarySrcMain.Combine("jniLibs", abi);

                // The source folder comes from GetCorrectDeviceType with the Armv9 flag, so it can
                // differ from the destination ABI folder used for jniLibs.
                var srcAbi = AndroidTargetDeviceType.GetCorrectDeviceType(deviceType, EnableArmv9SecurityFeatures).ABI;
                var srcLibsDirectory = VariationLibsDirectory.Combine(srcAbi);
                foreach (var file in srcLibsDirectory.Files("so"))
                {
                    if (AndroidConfig.ScriptingImplementation==AndroidScriptingImplementation.IL2CPP
                        && stripEngineCode
                        && file.FileName.Equals("libunity.so", StringComparison.InvariantCultureIgnoreCase))
                    {
                        //later on in this method, we will setup libunity by ourselves from sources.
                        continue;
                    }

                    var finalFile = FilesHelper.SetupCopyFile(dst.Combine(file.FileName), file);
                    // The alias groups the engine binaries so other build steps can depend on all
                    // of them at once; libunity produced by SetupLibUnityLibrary is added to the
                    // same alias.
                    Backend.Current.AddAliasDependency(AndroidProjectGradle.SourceBuildPlayerFilesAlias, finalFile);
                    yield return finalFile;
                }

                if (AndroidConfig.ScriptingImplementation == AndroidScriptingImplementation.Mono)
                {
                    // The Mono libraries are read from MonoLibs/<ABI> using the destination ABI,
                    // not the corrected one.
                    var src = VariationDirectory.Combine("MonoLibs", abi);
                    yield return FilesHelper.SetupCopyFile(dst.Combine(MonoLibName), src.Combine(MonoLibName));
                    yield return FilesHelper.SetupCopyFile(dst.Combine(MonoPosixHelperName), src.Combine(MonoPosixHelperName));
                    yield return FilesHelper.SetupCopyFile(dst.Combine(MonoNativeName), src.Combine(MonoNativeName));
                }
            }
        }

        /// <summary>
        /// Throws once SetupAppGuid has been enumerated, so every guid input has to be added before
        /// that point in SetupPlayerBuild.
        /// </summary>
        private void AddAppGuidInputFile(NPath file)
        {
            if (m_AppGuidSetupComplete)
                throw new Exception($"App Guid setup was complete, cannot add additional input files");
            m_AppGuidInputFiles.Add(file);
        }

        private void AddAppGuidInputFiles(IEnumerable<NPath> files)
        {
            foreach (var file in files)
            {
                AddAppGuidInputFile(file);
            }
        }

        // Registers a guid that is computed from the set of asset file names. This is used to identify which asset pack
        // corresponds to which app build - ie on a server with digital game distribution, each time clients install a
        // version of the app, the server knows which asset packs need downloading. This relies on the content of the
        // assets not being modified in the gradle project that's copied to Artifacts for the upload. So once apks/aab's
        // are uploaded general guidelines for android users is to not alter them and instead upload new ones if changes
        // are required.
        private IEnumerable<NPath> SetupAppGuid()
        {
            // The flag is set only when the iterator is enumerated, which happens in the AddRange
            // call in SetupPlayerBuild.
            m_AppGuidSetupComplete = true;
            var name = "unity_app_guid";
            // The guid is generated from the accumulated list of input files and stored as
            // unity_app_guid inside the player data directory.
            yield return GuidGenerator.Setup($"{PlayerDataDir}/{name}", m_AppGuidInputFiles);
        }

        /// <summary>
        /// JSON file written by the asset pack distribution action. It maps each source file to its
        /// asset type and holds the pack delivery settings.
        /// </summary>
        private NPath AssetPackInformation => m_Artifacts.Combine("AssetPacks/assets_info.json");

        /// <summary>
        /// Loads the distribution information lazily from the JSON file. If the file is absent when
        /// asked, it returns null without caching, so a later access checks the disk again.
        /// </summary>
        private AssetPacksOutputInformation AssetPackDistribution
        {
            get
            {
                if (m_AssetPackDistribution != null) return m_AssetPackDistribution;
                if (!AssetPackInformation.Exists()) return null;
                var objectsFromDisk = new ObjectsFromDisk(AssetPackInformation.ToString());
                m_AssetPackDistribution = objectsFromDisk.Get<AssetPacksOutputInformation>();
                return m_AssetPackDistribution;
            }
        }

        // For dealing with distribution of asset packs. There's some strict file naming rules for android to understand
        // its supposed to push them to a streaming asset pack instead. Only files in the UnityDataAssetsPack can easily
        // be dynamically filtered to pack types with additional aapt arguments defined in the Gradle build file.
        private static NPath SrcMainAssets => "src/main/assets";

        /// <summary>
        /// Prefix for non-streaming asset pack destinations; AdjustDestinationFilePath puts every
        /// asset outside StreamingAssets under it.
        /// </summary>
        private static NPath BinData => "bin/Data";
        /// <summary>
        /// Each of these asset pack modules keeps its assets in its own src/main/assets folder
        /// directly under the Gradle project.
        /// </summary>
        private NPath CorePackSrcMainAssets => GradleProjectPath.Combine("UnityDataAssetPack", SrcMainAssets);
        private NPath StreamingPackSrcMainAssets => GradleProjectPath.Combine("UnityStreamingAssetsPack", SrcMainAssets);
        private NPath TextureCompressionsPackSrcMainAssets => GradleProjectPath.Combine("UnityTextureCompressionsAssetPack", SrcMainAssets);

        /// <summary>
        /// Records one file for asset pack distribution, renaming UnityExp files on the way. It
        /// throws once SetupCopyAssetPackFiles has sealed the list.
        /// </summary>
        private void AddFileToCoreAssetPack(NPath dataRelativePath, NPath srcFile)
        {
            if (m_FinishedSettingUpAssetPacks)
                throw new Exception($"Cannot add new file ('{srcFile}') to core asset packs, since we already set them up");

            // For example "data.unity3d.exp" becomes "data.unity3d" and then "datapack.unity3d" in
            // the same folder; any other file with this extension only loses the extension.
            if (dataRelativePath.Extension == UnityExpExtension)
            {
                // data.unity3d.exp -> data.unity3d
                dataRelativePath = dataRelativePath.ChangeExtension("");
                if (dataRelativePath.FileName == "data.unity3d")
                {
                    dataRelativePath = dataRelativePath.Parent.Combine("datapack.unity3d");
                }
            }

            m_AssetPackAssets.Add(new ActionAssetPackDistribution.AssetInputInformation
            {
                SourceFile = srcFile.ToString(),
                DestinationFile = dataRelativePath.ToString()
            });
        }

        /// <summary>
        /// StreamingAssets files keep only their path under that root; everything else is placed
        /// under bin/Data, e.g. "level0" becomes "bin/Data/level0".
        /// </summary>
        private NPath AdjustDestinationFilePath(NPath path) {
            if (path.IsChildOf(AndroidProjectGradle.StreamingAssets))
                return $"{path.RelativeTo(AndroidProjectGradle.StreamingAssets)}";
            else
                return BinData.Combine(path);
        }

        /// <summary>
        /// Seals the asset list, sets up the distribution action over all recorded sources, and
        /// then sets up one copy per asset into the module chosen by its asset type.
        /// </summary>
        private IEnumerable<NPath> SetupCopyAssetPackFiles()
        {
            m_FinishedSettingUpAssetPacks = true;
            ActionAssetPackDistribution.Setup(
                AssetPackInformation,
                m_AssetPackAssets.Select(a => a.SourceFile.ToNPath()).ToArray(),
                new ActionAssetPackDistribution.Arguments
                {
                    Assets= m_AssetPackAssets.ToArray(),
                    ApplicationSplitMode = AndroidConfig.ApplicationSplitMode,
                    TargetTextureCompression = AndroidConfig.TargetTextureCompression
                });
            // The map comes from the JSON file as it is on disk at setup time. If that file or an
            // entry is missing, the asset is treated as Builtin and copied into the library's own
            // assets.
            var assetMap = AssetPackDistribution?.Assets.ToDictionary(a => a.SourceFile, a => a.AssetType);
            foreach (var asset in m_AssetPackAssets)
            {
                if (assetMap == null || !assetMap.TryGetValue(asset.SourceFile, out var assetType))
                    assetType = AssetType.Builtin;

                var destination = AdjustDestinationFilePath(asset.DestinationFile.ToNPath());

                switch (assetType)
                {
                    case AssetType.Builtin:
                        destination = LibrarySrcMainAssets.Combine(destination);
                        break;
                    case AssetType.CoreAsset:
                        destination = CorePackSrcMainAssets.Combine(destination);
                        break;
                    case AssetType.StreamingAsset:
                        destination = StreamingPackSrcMainAssets.Combine(destination);
                        break;
                    case AssetType.TextureCompressionAsset:
                        destination = TextureCompressionsPackSrcMainAssets.Combine(destination);
                        break;
                }

                FilesHelper.SetupCopyFile(destination, asset.SourceFile);
                // Each copied file depends on the distribution JSON, so the copies are ordered
                // after the action that writes it.
                Backend.Current.AddDependency(destination, AssetPackInformation);
                yield return destination;
            }
        }

        /// <summary>
        /// Filter for directory copies: returns true to keep a file, and rejects .meta files,
        /// .gradle files and .DS_Store.
        /// </summary>
        private static bool SkipMetaAndGradleFiles(NPath path)
        {
            return path.Extension != "meta" && path.Extension != "gradle" && path.FileName!=".DS_Store";
        }

        /// <summary>
        /// Copies each custom asset pack folder into a Gradle module named after the folder,
        /// without its extension. Gradle files are filtered out of the bulk copy and copied
        /// separately, and only names listed in AssetPackValidGradleFiles are taken.
        /// </summary>
        private IEnumerable<NPath> SetupCopyCustomAssetPacks()
        {
            if (AndroidConfig.CustomAssetPacks == null)
                yield break;

            foreach (var pack in AndroidConfig.CustomAssetPacks)
            {
                // For a pack folder "Packs/Extra.pack" the module directory is
                // GradleProjectPath/Extra.
                var destination = GradleProjectPath.Combine(pack.ToNPath().FileNameWithoutExtension);
                var files = FilesHelper.SetupCopyOfExistingFilesInDirectory(
                    destination,
                    Packages.Resolve(pack),
                    SkipMetaAndGradleFiles
                ).ToArray();
                foreach (var file in files)
                {
                    yield return file;
                }

                // Check if any of the valid gradle files and copy it,
                foreach (var gradleFileName in AndroidProjectGradle.AssetPackValidGradleFiles)
                {
                    var gradleFilePath = pack.ToNPath().Combine(gradleFileName);
                    if (gradleFilePath.Exists())
                        yield return FilesHelper.SetupCopyFile(destination.Combine(gradleFileName), Packages.Resolve(gradleFilePath.ToString()));
                }
            }
        }

        protected override NPath GeneratedCodeLibraryExtension => ".so";

        /// <summary>
        /// With the .so extension above this is "libil2cpp.so", the name the IL2CPP library takes
        /// in every jniLibs ABI folder.
        /// </summary>
        protected override string GameAssemblyName => $"libil2cpp{GeneratedCodeLibraryExtension}";

        /// <summary>
        /// Any use throws, because on Android library paths depend on the ABI and are built per
        /// device type instead.
        /// </summary>
        protected override NPath PlayerLibDir => throw new NotImplementedException("PlayerLibDir shouldn't be used on Android, since it doesn't allow you to specify ABI");

        protected override NPath PlayerIl2CppDataDir => "Managed";

        protected override PlatformBuildLogic MakePlatformBuildLogic(EnvironmentData data) => new CustomAndroidBuildLogic(data, EnableArmv9SecurityFeatures);

        /// <summary>
        /// The backup folder is placed next to the build destination rather than inside it.
        /// </summary>
        protected override NPath PlayerBackupDir => $"{DestinationPath.Parent}/Il2CppBackup";
        protected override bool SupportsEngineStripping => AndroidConfig.ScriptingImplementation == AndroidScriptingImplementation.IL2CPP;
        protected override bool AddEngineStrippingSourcesToIl2CppOutput => false;
        protected override bool SupportsStaticLibraryPlugins => AndroidConfig.ScriptingImplementation == AndroidScriptingImplementation.IL2CPP;
        protected override bool Il2CppLibrariesAllowed => true;
        /// <summary>
        /// Baselib for IL2CPP is taken from the variation's StaticLibs folder.
        /// </summary>
        protected override NPath BaseLibDir => VariationStaticLibsDirectory;

        /// <summary>
        /// Maps each device type to a Bee architecture in DeviceTypes order; an unmapped target
        /// architecture throws.
        /// </summary>
        protected override Architecture[] Architectures
        {
            get
            {
                var architectures = new List<Architecture>();

                foreach (var deviceType in DeviceTypes)
                {
                    switch (deviceType.TargetArchitecture)
                    {
                        case AndroidArchitecture.ARM64:
                            architectures.Add(Architecture.Arm64);
                            break;
                        case AndroidArchitecture.ARMv7:
                            architectures.Add(Architecture.Armv7);
                            break;
                        case AndroidArchitecture.X86:
                            architectures.Add(Architecture.x86);
                            break;
                        case AndroidArchitecture.X86_64:
                            architectures.Add(Architecture.x64);
                            break;
                        default:
                            throw new NotImplementedException(deviceType.TargetArchitecture.ToString());
                    }
                }

                return architectures.ToArray();
            }
        }

        /// <summary>
        /// Chooses the NDK locator that matches the architecture and points it at the configured
        /// NDK path. Any other architecture throws.
        /// </summary>
        protected override ToolChain GetIl2CppToolChain(PlatformBuildLogic platform, Architecture architecture,
            NPath toolChainPath, NPath sysrootPath)
        {
            var ndkPath = AndroidConfig.GradleProjectCreateInfo.AndroidNDKPath;
            if (architecture is ARMv7Architecture)
                return new AndroidNdkToolchain(AndroidNdk.LocatorArmv7.UseSpecific(ndkPath));
            if (architecture is Arm64Architecture)
                return new AndroidNdkToolchain(AndroidNdk.LocatorArm64.UseSpecific(ndkPath));
            if (architecture is x86Architecture)
                return new AndroidNdkToolchain(AndroidNdk.Locatorx86.UseSpecific(ndkPath));
            if (architecture is x64Architecture)
                return new AndroidNdkToolchain(AndroidNdk.Locatorx64.UseSpecific(ndkPath));

            throw new Exception("Unknown Android Il2Cpp architecture " + architecture.DisplayName);
        }

        protected override IL2CPPExeBuildProgramData Il2CppDataFor(NPath libraryOutputFile, Architecture architecture)
        {
            var il2CppData = base.Il2CppDataFor(libraryOutputFile, architecture);
            // Turns on ARM pointer authentication and branch target identification in IL2CPP code
            // generation exactly when the Armv9 security option is set.
            il2CppData.CompilationRequest.Settings.EnableArmPacBti = EnableArmv9SecurityFeatures;
            return il2CppData;
        }

        /// <summary>
        /// IL2CPP symbol and support files per architecture, filled during IL2CPP deployment and
        /// read by CollectSymbols; architectures without an entry contribute no IL2CPP symbols.
        /// </summary>
        private readonly Dictionary<AndroidArchitecture, NPath[]> m_Il2CppSymbols = new Dictionary<AndroidArchitecture, NPath[]>();

        /// <summary>
        /// For each built program it records the symbols, deploys into deployDirectory/&lt;ABI&gt;,
        /// and sets up a copy that renames the deployed file to libil2cpp.so in the same folder.
        /// </summary>
        protected override IEnumerable<NPath> SetupPostProcessingAndDeploymentOfIl2CppPrograms(IReadOnlyDictionary<ToolChain, BuiltNativeProgram> builtNativePrograms, NPath deployDirectory)
        {
            foreach (var (toolchain, builtNativeProgram) in builtNativePrograms)
            {
                var deviceType = AndroidUtils.GetAndroidTargetDeviceType(toolchain);

                // Symbols and support files are stored together; CollectSymbols later keeps only
                // the .sym.so or .dbg.so entries.
                m_Il2CppSymbols[deviceType.TargetArchitecture] =
                    builtNativeProgram.Symbols.Files.Concat(builtNativeProgram.SupportFiles.Files).ToArray();

                var builtProgram = builtNativeProgram.DeployTo(deployDirectory.Combine(deviceType.ABI)).Path;
                var destination = $"{deployDirectory}/{deviceType.ABI}/{GameAssemblyName}";

                yield return CopyTool.Instance().Setup(destination, builtProgram);
            }
        }

        /// <summary>
        /// Copies each ABI's libil2cpp.so into jniLibs, and the usym file as libil2cpp.usym.so when
        /// usym generation is on. Both are registered as shadow files.
        /// </summary>
        protected override IEnumerable<NPath> SetupCopyIl2CppLibraries(NPath il2CppOutputPath)
        {
            foreach (var deviceType in DeviceTypes)
            {
                var il2CppGameAssembly = Backend.Current.SetupCopyFile($"{LibrarySrcMainJniLibs}/{deviceType.ABI}/{GameAssemblyName}",$"{il2CppOutputPath}/{deviceType.ABI}/{GameAssemblyName}");
                ShadowFiles.Add(il2CppGameAssembly);
                yield return il2CppGameAssembly;

                if (Il2CppConfig.GenerateUsymFile)
                {
                    var il2cppUsymFile = Backend.Current.SetupCopyFile($"{LibrarySrcMainJniLibs}/{deviceType.ABI}/libil2cpp.usym.so", $"{il2CppOutputPath}/{deviceType.ABI}/il2cpp.usym");
                    ShadowFiles.Add(il2cppUsymFile);
                    yield return il2cppUsymFile;
                }
            }
        }

        /// <summary>
        /// Only static-library plugins are linked, and only when their architecture parses to the
        /// requested one. A plugin with an empty architecture parses to null and does not match.
        /// </summary>
        private bool CanLinkPlugin(Plugin plugin, Architecture architecture)
        {
            if (!plugin.AssetPath.ToNPath().HasExtension(AndroidProjectExtensions.StaticLibrary))
                return false;

            return ParseArchitecture(plugin.Architecture) == architecture;
        }

        /// <summary>
        /// Runs IL2CPP setup once and builds an IDE compile command line per architecture. The
        /// output parameters return those lines and the build configuration, and the return value
        /// is the list of generated C++ sources.
        /// </summary>
        protected IEnumerable<NPath> SetupIl2CppIdeCommandLine(Architecture[] architectures, out Dictionary<Architecture, List<string>> arguments, out BuildConfiguration configuration)
        {
            arguments = new Dictionary<Architecture, List<string>>();

            var il2cppSetup = SetupIl2Cpp(GameAssemblyName);
            List<NPath> il2cppCodeGenOutputFiles = null;

            var plugins = m_Context.InputData.Get<PluginsData>().Plugins;

            configuration = il2cppSetup.Il2CppData.CompilationRequest.Settings.Configuration;

            foreach (var architecture in architectures)
            {
                // The same request object is reused for every architecture. Architecture and
                // AdditionalLibraries are overwritten before each command line is built, and
                // ToList captures that line before the next iteration changes them.
                var request = il2cppSetup.Il2CppData.CompilationRequest;
                request.Architecture = architecture.DisplayName;
                request.AdditionalLibraries = plugins.Where(p => CanLinkPlugin(p, architecture)).Select(p => p.DestinationPath).ToArray();

                var il2cppArguments = il2cppSetup.BuildLogic.IL2CPPCompileCppCommandLineFor(request, il2cppSetup.Il2CppData.SettingsForConversionAndCompilation).ToList();
                // Adds a relative generated-source folder that AdjustCommandLineForGradle later
                // re-roots under the library's src/main.
                il2cppArguments.Add("--generatedcppdir=\"Il2CppOutputProject/Source/il2cppOutput\"");

                arguments[architecture] = il2cppArguments;

                // The conversion result is shared, so the source list is taken once. With no
                // architectures the method returns null.
                if (il2cppCodeGenOutputFiles == null)
                    il2cppCodeGenOutputFiles = il2cppSetup.ConversionResult.GeneratedCode.Sources.ValuesWithoutCondition.ToList();
            }

            return il2cppCodeGenOutputFiles;
        }

        /// <summary>
        /// Removes surrounding quotes and keeps only the file name, e.g.
        /// "\"/plugins/arm64/libfoo.a\"" becomes "libfoo.a".
        /// </summary>
        private string ExtractFileName(string commandLineArgument)
        {
            commandLineArgument = commandLineArgument.Trim('"');
            return commandLineArgument.ToNPath().FileName;
        }

        /// <summary>
        /// Argument prefixes recognised by AdjustCommandLineForGradle and SetupCopyOfUsymTool;
        /// matching uses StartsWith, so each includes its "=".
        /// </summary>
        private readonly string IL2CppCmdArgArchitecture = "--architecture=";
        private readonly string IL2CppCmdArgAdditionalLibraries = "--additional-libraries=";
        private readonly string IL2CppCmdArgOutputPath = "--outputpath=";
        private readonly string IL2CppCmdArgCacheDirectory = "--cachedirectory=";
        private readonly string IL2CppCmdArgBaseLibDirectory = "--baselib-directory=";
        private readonly string IL2CppCmdArgBaseGenerateCppDir = "--generatedcppdir=";
        private readonly string IL2CppCmdArgConfiguration = "--configuration=";
        private readonly string IL2CppCmdArgProfilerOutputFile = "--profiler-output-file=";
        private readonly string IL2CppCmdArgDataFolder = "--data-folder=";
        private readonly string IL2CppCmdArgUsymToolPath = "--usymtool-path=";

        /// <summary>
        /// Turns the per-architecture IL2CPP arguments into one shared list of Gradle script
        /// expressions. Machine- and ABI-specific values are replaced with expressions built on
        /// workingDir, abi, architecture and configuration, so identical arguments must result for
        /// every architecture.
        /// </summary>
        private string[] AdjustCommandLineForGradle(Dictionary<Architecture, List<string>> arguments,
            string[] acceptableIl2CppTargets,
            out Dictionary<Architecture, List<string>> staticLibraryFileNames)
        {
            // Counts how often each translated argument appears across all architectures; the keys
            // of this map become the returned command line.
            var commandArgumentOccurenceCount = new Dictionary<string, int>();

            // Setup the names of the files to link against.
            staticLibraryFileNames = new Dictionary<Architecture, List<string>>();

            // The rooted file paths are trimmmed of the prefix used to make the project explicitly relative to the library.
            var libProjectRelativePathLength = AndroidProjectGradle.LibraryName.Length + 1;
            var libSrcMain = AndroidProjectGradle.LibrarySrcMain.Substring(libProjectRelativePathLength).ForwardSlashes();
            var libJniLib = AndroidProjectGradle.LibrarySrcMainJniLibs.Substring(libProjectRelativePathLength).ForwardSlashes();
            var libJniStaticLib = AndroidProjectGradle.LibrarySrcMainJniStaticLibs.Substring(libProjectRelativePathLength).ForwardSlashes();

            // Text of a script expression, not a path. It is embedded in later arguments, e.g. the
            // profiler file becomes workingDir + "/build/il2cpp_" + abi + "_" + configuration +
            // "/il2cpp_conv.traceevents".
            var buildTempDir = $"workingDir + \"/build/il2cpp_\"+ abi + \"_\" + configuration";

            foreach (var kv in arguments)
            {
                var architecture = kv.Key;
                staticLibraryFileNames[architecture] = new List<string>();

                foreach (var argument in kv.Value)
                {
                    string translatedArgument = argument;
                    if (translatedArgument.StartsWith(IL2CppCmdArgArchitecture))
                    {

                        var target = translatedArgument.Substring(IL2CppCmdArgArchitecture.Length);
                        // Rejects any architecture value that is not one of the configured device
                        // types' IL2CPP names or "arm32".
                        if (!acceptableIl2CppTargets.Contains(target))
                        {
                            throw new Exception($"Unrecognized il2cpp target '{target}', acceptable values are '{string.Join(", ", acceptableIl2CppTargets)}'");
                        }

                        translatedArgument = "\"" + IL2CppCmdArgArchitecture + "\" + architecture";
                    }
                    else if (translatedArgument.StartsWith(IL2CppCmdArgAdditionalLibraries))
                    {

                        // Additional libraries are dropped from the shared line and collected per
                        // architecture as bare file names, because they differ between ABIs.
                        staticLibraryFileNames[architecture].Add(ExtractFileName(translatedArgument.Substring(IL2CppCmdArgAdditionalLibraries.Length)));
                        continue;
                    }
                    else if (translatedArgument.StartsWith(IL2CppCmdArgOutputPath))
                    {
                        // The output path is rebuilt so each ABI writes its libil2cpp.so into the
                        // module's jniLibs/<abi> folder.
                        translatedArgument = $"\"{IL2CppCmdArgOutputPath}\" + workingDir + \"/{libJniLib}/\" + abi + \"/{GameAssemblyName}\"";
                    }
                    else if (translatedArgument.StartsWith(IL2CppCmdArgBaseLibDirectory))
                    {
                        translatedArgument = $"\"{IL2CppCmdArgBaseLibDirectory}\" + workingDir + \"/{libJniStaticLib}/\" + abi";
                    }
                    else if (translatedArgument.StartsWith(IL2CppCmdArgBaseGenerateCppDir))
                    {
                        var cppDestination = translatedArgument.Substring(IL2CppCmdArgBaseGenerateCppDir.Length).Trim('"');
                        translatedArgument = $"\"{IL2CppCmdArgBaseGenerateCppDir}\" + workingDir + \"/{libSrcMain}/{cppDestination}\"";
                    }
                    else if (translatedArgument.StartsWith(IL2CppCmdArgConfiguration))
                    {
                        translatedArgument = "\"" + IL2CppCmdArgConfiguration + "\" + configuration";
                    }
                    else if (translatedArgument.StartsWith(IL2CppCmdArgProfilerOutputFile))
                    {
                        translatedArgument = $"\"{IL2CppCmdArgProfilerOutputFile}\" + {buildTempDir} + \"/il2cpp_conv.traceevents\"";
                    }
                    else if (translatedArgument.StartsWith(IL2CppCmdArgDataFolder))
                    {
                        translatedArgument = $"\"{IL2CppCmdArgDataFolder}\" + workingDir + \"/{libSrcMain}/Il2CppOutputProject/Source/il2cppOutput/data\"";
                    }
                    else if (translatedArgument.StartsWith(IL2CppCmdArgUsymToolPath))
                    {
                        var usymToolFile = UsymToolPathFromIL2CppArgument(translatedArgument);
                        translatedArgument = $"\"{IL2CppCmdArgUsymToolPath}\" + workingDir + \"/{libSrcMain}/Il2CppOutputProject/{usymToolFile.FileName}\"";
                    }
                    else
                    {
                        // Any other argument becomes a quoted string literal with inner quotes
                        // escaped, e.g. --x="a b" becomes "--x=\"a b\"".
                        translatedArgument = $"\"{translatedArgument.Replace(@"""", @"\""")}\"";
                    }

                    if (!commandArgumentOccurenceCount.ContainsKey(translatedArgument))
                        commandArgumentOccurenceCount[translatedArgument] = 1;
                    else
                        ++commandArgumentOccurenceCount[translatedArgument];
                }
            }

            // Each translated argument must occur exactly once per architecture. With two
            // architectures, an argument seen only for arm64 has count 1 and throws; one repeated
            // in both lists has count 4 and throws too.
            var archCount = arguments.Keys.Count;
            foreach (var kv in commandArgumentOccurenceCount)
            {

                if (kv.Value != archCount)
                    throw new Exception("IL2CPP Command Line argument " + kv.Key + " was not used for all architectures,");
            }

            // Added after the check with the full count, because these arguments are not taken
            // from the IL2CPP command line and would otherwise fail it.
            var cacheDirectory = $"\"{IL2CppCmdArgCacheDirectory}\" + {buildTempDir} + \"/il2cpp_cache\"";
            commandArgumentOccurenceCount[cacheDirectory] = archCount;

            // Must set the NDK path as the host will possibly have a different one configured.
            string argNdkSdkPath = $"\"--tool-chain-path=\" + android.ndkDirectory";
            commandArgumentOccurenceCount[argNdkSdkPath] = archCount;

            // Returns each distinct translated argument once, which is the shared line for all
            // ABIs.
            return commandArgumentOccurenceCount.Keys.ToArray();
        }

        /// <summary>
        /// Copies baselib.a per device type from the corrected-ABI variation folder into the
        /// library's static jniLibs, where the exported command line's baselib directory points.
        /// </summary>
        private IEnumerable<NPath> SetupBuiltinStaticLibs()
        {
            var baseLib = "baselib.a";
            foreach (var deviceType in DeviceTypes)
            {
                var abi = AndroidTargetDeviceType.GetCorrectDeviceType(deviceType, EnableArmv9SecurityFeatures).ABI;
                yield return CopyTool.Instance().Setup(LibrarySrcMainJniStaticLibs.Combine(abi, baseLib), VariationStaticLibsDirectory.Combine(abi, baseLib));
            }
        }

        IEnumerable<NPath> SetupIL2CPPForExportProject()
        {
            List<NPath> outputFiles = new List<NPath>();

            outputFiles.AddRange(SetupBuiltinStaticLibs());

            // These are the only architecture values AdjustCommandLineForGradle accepts.
            var acceptableIl2CppTargets = DeviceTypes.Select(a => a.Il2CppArchitecture).Concat(new[] { "arm32" }).ToArray();
            var il2cppGeneratedSources = SetupIl2CppIdeCommandLine(Architectures, out var arguments, out var configuration).ToArray();

            var commandLine = AdjustCommandLineForGradle(arguments, acceptableIl2CppTargets, out var staticLibraryFileNames);
            // Generated sources keep their layout below Il2CppOutput/cpp, e.g.
            // <Il2CppOutput>/cpp/A/B.cpp becomes Il2CppOutputProject/Source/il2cppOutput/A/B.cpp.
            Func<NPath, NPath> mapPathToProject = (NPath p) => $"Il2CppOutputProject/Source/il2cppOutput/{p.RelativeTo($"{Il2CppOutput}/cpp")}";

            // Copy all the code for the Il2CppOutputProject
            outputFiles.AddRange(il2cppGeneratedSources.Select(p => CopyTool.Instance().Setup($"{LibrarySrcMain}/{mapPathToProject(p)}", p)));

            var il2cppOutputProjectDir = $"{LibrarySrcMain}/{"Il2CppOutputProject"}";
            outputFiles.AddRange(SetupCopyIl2CppContentsForIDEProject(il2cppOutputProjectDir, new[]
            {
                "build",
                "external",
                "libil2cpp",
                "libmono"
            }));

            // The usym tool is copied only when usym generation is on, because only then does the
            // command line carry its path.
            if (Il2CppConfig.GenerateUsymFile) outputFiles.Add(SetupCopyOfUsymTool(il2cppOutputProjectDir, arguments));
            
            // Copy the il2cpp library files.
            var il2cppRoot = (NPath)(il2cppOutputProjectDir + "/IL2CPP/il2cpp_root");
            outputFiles.Add(CopyTool.Instance().Setup(il2cppRoot, (NPath)(EditorConfig.Il2CppDir + "/" + il2cppRoot.FileName)));

            // Copy all the data the IL2CPP build needs.
            var il2CppData = PlayerBuildProgramLibrary.FilesHelper.SetupCopyOfGeneratedFilesInDirectory($"{PlayerDataDir}/{PlayerIl2CppDataDir}", $"{Il2CppOutput}/data").ToArray();
            AddAppGuidInputFiles(il2CppData);
            outputFiles.AddRange(il2CppData);

            // Bundles the exported command line, the configuration name and per-ABI static library
            // names into the form stored in GradleProjectCreateInfo.
            var abiConfiguredBuild = new AndroidIL2CppConfiguration
            {
                Name = configuration .ToString(),
                IL2CppBinaryPathWithoutExtension = "\"/src/main/Il2CppOutputProject/IL2CPP/build/deploy/il2cpp\"",
                IL2CppCommandLineArguments = commandLine,
                GenerateUsymFile = Il2CppConfig.GenerateUsymFile,
                ABI = staticLibraryFileNames.Select(a => new AndroidIL2CppConfigurationABI
                {
                    Architecture = AndroidUtils.GetAndroidArchitecture(a.Key),
                    StaticLibraries = a.Value.ToArray()
                }).ToArray()
            };
            AndroidConfig.GradleProjectCreateInfo.IL2CppConfiguration = abiConfiguredBuild;
            return outputFiles;
        }

        /// <summary>
        /// Copies the usym tool named by the first architecture's --usymtool-path argument into the
        /// output folder. It throws InvalidOperationException when that argument is absent.
        /// </summary>
        private NPath SetupCopyOfUsymTool(string outputDir, Dictionary<Architecture, List<string>> il2CppCommandLine)
        {
            //the value of the --usymtool-path will be the same across all architectures, so just look at whatever architecture is the first one
            var firstArchArgs = il2CppCommandLine.First().Value;
            foreach (var argument in firstArchArgs)
            {
                if (argument.StartsWith(IL2CppCmdArgUsymToolPath))
                {
                    var path = UsymToolPathFromIL2CppArgument(argument);
                    return FilesHelper.SetupCopyFile(outputDir.ToNPath().Combine(path.FileName), path);
                }
            }

            throw new InvalidOperationException("Required IL2CPP command line argument " + IL2CppCmdArgUsymToolPath + " was not found");
        }


        /// <summary>
        /// Takes the text after the first '=' and strips quotes, e.g.
        /// --usymtool-path="/tools/usymtool" gives /tools/usymtool.
        /// </summary>
        private static NPath UsymToolPathFromIL2CppArgument(string il2cppArgument)
        {
            var path = il2cppArgument.Substring(il2cppArgument.IndexOf('=') + 1).Trim('"');
            return path.ToNPath();
        }

        private NPath SharedLibraryArtifacts => m_Artifacts.Combine("libunity");

        /// <summary>
        /// Fills placeholders in response-file text. Library placeholders point at variation
        /// folders, and {HOST_EXE} becomes ".exe" only on a Windows host, e.g. "clang{HOST_EXE}"
        /// becomes "clang.exe" there.
        /// </summary>
        private string PathTemplateContents(string template, string abi)
        {
            template = template.Replace("$(UNITY_LIBS)", VariationLibsDirectory.Combine(abi).ToString());
            template = template.Replace("$(UNITY_COMMONSTATICLIBS)", VariationCommonStaticLibsDirectory.ToString());
            template = template.Replace("{HOST_EXE}", AndroidConfig.GradleProjectCreateInfo.HostPlatform == AndroidHostPlatform.Windows ? ".exe" : string.Empty);

            return template;
        }

        /// <summary>
        /// Sets up one clang compile into SharedLibraryArtifacts/&lt;corrected
        /// ABI&gt;/&lt;name&gt;.o. The source path must be non-empty or it throws.
        /// </summary>
        private NPath SetupCompile(AndroidSharedLibraryConfiguration config, string name, AndroidTargetDeviceType deviceType, NPath sourceFilePath)
        {
            var abi = AndroidTargetDeviceType.GetCorrectDeviceType(deviceType, EnableArmv9SecurityFeatures).ABI;
            var artifactsABI = SharedLibraryArtifacts.Combine(abi);
            var objectFile = artifactsABI.Combine(name + ".o");

            if (sourceFilePath == null || String.IsNullOrEmpty(sourceFilePath.ToString()))
                throw new Exception($"Failed to generate response file '{objectFile}', because the source file path was empty");

            // The output and input flags are listed first, followed by the variation's compile.rsp
            // with its placeholders filled in.
            var contents = $"-o \"{objectFile}\"" + "\n" + $"-c \"{sourceFilePath}\"" + "\n";

            var compileRsp = VariationStaticLibsDirectory.Combine(abi, "compile.rsp");

            contents += compileRsp.ReadAllText();
            contents = PathTemplateContents(contents, abi);
            // Each non-empty line becomes one argument to clang.
            var lines = contents.Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            Backend.Current.AddAction(
                "Compile " + objectFile.FileNameWithoutExtension,
                new[] { objectFile },
                new[] { compileRsp, sourceFilePath, config.ClangPath },
                config.ClangPath.InQuotes(),
                lines,
                true
            );
            return objectFile;
        }

        /// <summary>
        /// Links the inputs into an unstripped .so under the device type's ABI folder, using the
        /// corrected ABI's link.rsp. The inputs and the response file are action inputs, so a
        /// change to either relinks.
        /// </summary>
        private NPath SetupLink(AndroidSharedLibraryConfiguration config, string name, AndroidTargetDeviceType deviceType, IReadOnlyList<NPath> inputFiles)
        {
            var abi = deviceType.ABI;
            var correctedAbi = AndroidTargetDeviceType.GetCorrectDeviceType(deviceType, EnableArmv9SecurityFeatures).ABI;
            var artifactsABI = SharedLibraryArtifacts.Combine(abi);
            var resultFile = artifactsABI.Combine("unstripped", name + ".so");
            var contents = new StringBuilder();

            contents.AppendLine($"--output \"{resultFile}\"");
            foreach (var inputFile in inputFiles)
            {
                contents.AppendLine(inputFile.InQuotes(SlashMode.Forward));
            }

            var linkRsp = VariationStaticLibsDirectory.Combine(correctedAbi, "link.rsp");
            contents.AppendLine(PathTemplateContents(linkRsp.ReadAllText(), correctedAbi));
            var lines = contents.ToString().Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            Backend.Current.AddAction(
                "Link " + resultFile.FileNameWithoutExtension,
                new[] { resultFile },
                inputFiles.Concat(new[] { linkRsp, config.ClangPath }).ToArray(),
                config.ClangPath.InQuotes(),
                lines,
                true
            );
            return resultFile;
        }

        /// <summary>
        /// Chains four actions: keep only debug info in a .dbg.so, strip that into a .sym.so, strip
        /// the unstripped library, then add the note section and a debuglink to the .sym.so while
        /// writing the result into jniLibs.
        /// </summary>
        private IEnumerable<NPath> SetupStrip(AndroidSharedLibraryConfiguration config, string name, AndroidTargetDeviceType deviceType, NPath unstrippedSharedLibraryPath)
        {
            var abi = deviceType.ABI;
            var artifactsABI = SharedLibraryArtifacts.Combine(abi);

            var dbgFilePath = artifactsABI.Combine(name + ".dbg.so");
            var symFilePath = artifactsABI.Combine(name + ".sym.so");
            var outputFilePath = LibrarySrcMainJniLibs.Combine(abi, name + ".so");
            var strippedFilePath = artifactsABI.Combine("stripped", name + ".so");

            var noteFilePath = VariationCommonStaticLibsDirectory.Combine("note_unity");

            // In development builds only debug info is stripped; otherwise the strip tool runs
            // with its default options.
            var stripFlags = PlayerBuildConfig.Development
                ? "--strip-debug"
                : string.Empty;

            var abiTools = config.GetABITools(deviceType);

            Backend.Current.AddAction(
                $"Generate {dbgFilePath} from {unstrippedSharedLibraryPath}",
                new[] { dbgFilePath },
                new[] { unstrippedSharedLibraryPath, abiTools.ObjCopyPath },
                abiTools.ObjCopyPath.InQuotes(),
                new[]
                {
                    "--only-keep-debug",
                    unstrippedSharedLibraryPath.InQuotes(SlashMode.Forward),
                    dbgFilePath.InQuotes(SlashMode.Forward)
                }
            );

            Backend.Current.AddAction(
                $"Generate {symFilePath} from {dbgFilePath}",
                new[] { symFilePath },
                new[] { dbgFilePath, abiTools.ObjCopyPath },
                abiTools.ObjCopyPath.InQuotes(),
                new[]
                {
                    "--strip-debug",
                    dbgFilePath.InQuotes(SlashMode.Forward),
                    symFilePath.InQuotes(SlashMode.Forward)
                }
            );

            Backend.Current.AddAction(
                $"Stripping {unstrippedSharedLibraryPath} -> {strippedFilePath}",
                new[] { strippedFilePath },
                new[] { unstrippedSharedLibraryPath, abiTools.StripPath },
                abiTools.StripPath.InQuotes(),
                new[]
                {
                    stripFlags,
                    $"-o {strippedFilePath}",
                    unstrippedSharedLibraryPath.InQuotes(SlashMode.Forward),
                }
            );

            // The final copy depends on the .sym.so because the debuglink it adds names that file.
            Backend.Current.AddAction(
                $"Adding note {strippedFilePath} -> {outputFilePath}",
                new[] { outputFilePath },
                new[] { strippedFilePath, noteFilePath, symFilePath, abiTools.ObjCopyPath },
                abiTools.ObjCopyPath.InQuotes(),
                new[]
                {
                    strippedFilePath.InQuotes(SlashMode.Forward),
                    outputFilePath.InQuotes(SlashMode.Forward),
                    "--add-section .note.unity=" + noteFilePath.InQuotes(SlashMode.Forward),
                    "--add-gnu-debuglink=" + symFilePath.InQuotes(SlashMode.Forward)
                }
            );

            yield return outputFilePath;
        }
     
        /// <summary>
        /// For each device type it compiles the registration sources produced for code stripping,
        /// links them with libunityruntime.a and libunityexternal.a into libunity, strips the
        /// result, and adds it to the player-files alias.
        /// </summary>
        private IEnumerable<NPath> SetupLibUnityLibrary()
        {
            var config = m_Context.InputData.Get<AndroidSharedLibraryConfiguration>();
            var libunity = "libunity";

            foreach (var deviceType in DeviceTypes)
            {
                var linkInputFiles = new List<NPath>();

                foreach (var file in SetupRegistrationFilesForCodeStripping())
                    linkInputFiles.Add(SetupCompile(config, file.FileNameWithoutExtension, deviceType, file));

                var srcAbi = AndroidTargetDeviceType.GetCorrectDeviceType(deviceType, EnableArmv9SecurityFeatures).ABI;
                linkInputFiles.Add(VariationStaticLibsDirectory.Combine(srcAbi, "libunityruntime.a"));
                // The external library comes from the common StaticLibs folder under the device
                // type's own ABI, while the runtime library uses the corrected ABI.
                linkInputFiles.Add(VariationCommonStaticLibsDirectory.Combine(deviceType.ABI, "libunityexternal.a"));

                var unstripped = SetupLink(config, libunity, deviceType, linkInputFiles);

                foreach (var finalFile in SetupStrip(config, libunity ,deviceType, unstripped))
                {
                    Backend.Current.AddAliasDependency(AndroidProjectGradle.SourceBuildPlayerFilesAlias, finalFile);
                    yield return finalFile;
                }
            }
        }

        #region Obb-Setup

        /// <summary>
        /// One OBB entry: the source file, its path inside the archive, and whether it is stored or
        /// deflated.
        /// </summary>
        class ObbArchiveFile
        {
            public NPath SourcePath;
            public NPath DestinationRelativePath;
            public ZipArchiveContents.Compression Compression;
        }

        /// <summary>
        /// Staging tree in which OBB entries are copied to their archive paths before packing.
        /// </summary>
        NPath ObbIntermediatePath => m_Artifacts.Combine("Obb");

        private IReadOnlyList<string> BuiltinNoCompressExtensions
        {
            get
            {
                if (m_BuiltinNoCompressExtensions == null)
                {
                    // Modern presentation of compression settings for obb files does not use a ward char so strip this
                    m_BuiltinNoCompressExtensions = AndroidProjectGradle.BuiltinNoCompress
                        .Select(p => p.Substring(1))
                        .ToList();
                }

                return m_BuiltinNoCompressExtensions;
            }
        }

        /// <summary>
        /// Cached lazily from the no-compress options; these extensions make matching OBB entries
        /// stored rather than deflated.
        /// </summary>
        private IReadOnlyList<string> NoCompressFileExtensions
        {
            get
            {
                if (m_NoCompressFileExtensions == null)
                {
                    m_NoCompressFileExtensions = AndroidConfig.GradleProjectCreateInfo.NoCompressOptions.FileExtensions.ToList();
                }

                return m_NoCompressFileExtensions;
            }
        }

        private IReadOnlyList<string> NoCompressRelativeFilePaths
        {
            get
            {
                if (m_NoCompressRelativeFilePaths == null)
                {
                    // Prefixed with the Assets root so the paths match the destination paths built
                    // in AddFileToObbArchive, e.g. "a/b.bin" becomes Assets + "/a/b.bin".
                    m_NoCompressRelativeFilePaths = AndroidConfig.GradleProjectCreateInfo.NoCompressOptions.RelativeFilePaths
                        .Select(p => AndroidProjectGradle.Assets + "/" + p)
                        .ToList();
                }

                return m_NoCompressRelativeFilePaths;
            }
        }

        List<string> m_BuiltinNoCompressExtensions = null;
        List<string> m_NoCompressFileExtensions = null;
        List<string> m_NoCompressRelativeFilePaths = null;

        private readonly List<ObbArchiveFile> m_ObbFiles = new List<ObbArchiveFile>();

        /// <summary>
        /// An exported project puts the OBB in the library module; builds with one APK per CPU
        /// architecture put it inside the destination folder; any other build puts it next to the
        /// destination as &lt;name&gt;.main.obb.
        /// </summary>
        private NPath ObbPath
        {
            get
            {
                if (PlayerBuildConfig.GenerateIdeProject)
                    return $"{Library}/{PlayerBuildConfig.ProductName}.main.obb";
                if (AndroidConfig.GradleProjectCreateInfo.BuildApkPerCpuArchitecture)
                    return $"{DestinationPath}/{PlayerBuildConfig.ProductName}.main.obb";
                return $"{DestinationPath.Parent}/{DestinationPath.FileNameWithoutExtension}.main.obb";
            }
        }

        /// <summary>
        /// Builds a batch script that pushes the OBB with adb from the SDK platform-tools. It tries
        /// each mount point in order, jumps to Success on the first zero error level, and reports
        /// FAILURE after the last one fails.
        /// </summary>
        private string GenerateWindowsPushObbBatch()
        {
            var mountPointPossibilities = new[]
            {
                "/mnt/shell/emulated", "/mnt/shell/emulated/0/Android", "/sdcard/Android"
            };

            var config = AndroidConfig.GradleProjectCreateInfo;
            // The file name on the device is main.<versionCode>.<packageName>.obb, whatever the
            // local OBB file is called.
            var obbFileName = $"main.{config.VersionCode}.{config.PackageName}.obb";

            var builder = new StringBuilder();
            var adbExePath = Path.Combine(AndroidConfig.GradleProjectCreateInfo.AndroidSDKPath, "platform-tools/adb.exe").BackwardsSlashes();
            var obbFile = $"{ObbPath.FileName}";

            builder.AppendLine("echo off");
            foreach(var mountPoint in mountPointPossibilities)
            {
                var fullObbPath = Path.Combine(mountPoint, "obb", config.PackageName, obbFileName).ForwardSlashes();
                builder.AppendLine($"echo Attempting to push to {mountPoint}");
                builder.AppendLine($"{adbExePath} push {obbFile} {fullObbPath}");
                builder.AppendLine("if \"%ERRORLEVEL%\"==\"0\" GOTO Success");
                builder.AppendLine("echo ---------------------------------------------");
            }
            builder.AppendLine(":Failure");
            builder.AppendLine("echo FAILURE");
            builder.AppendLine("pause");
            builder.AppendLine("exit -1");
            builder.AppendLine(":Success");
            builder.AppendLine("echo SUCCESS");
            builder.AppendLine("pause");

            return builder.ToString();
        }

        /// <summary>
        /// Does nothing unless the split mode is OBB. It adds a guid entry, copies every entry into
        /// the staging tree at its archive path, and packs the tree with 7z as a zip.
        /// </summary>
        IEnumerable<NPath> SetupObbFile()
        {
            if (AndroidConfig.ApplicationSplitMode != AndroidApplicationSplitMode.UsingObb)
                yield break;

            // The push script is written next to the OBB, and only for exported projects on a
            // Windows host.
            if (AndroidConfig.GradleProjectCreateInfo.HostPlatform == AndroidHostPlatform.Windows && PlayerBuildConfig.GenerateIdeProject)
                yield return TextFile.Setup(ObbPath.Parent.Combine("PushObb.cmd"), GenerateWindowsPushObbBatch());

            var name = "unity_obb_guid";
            // The guid covers only the data entries gathered so far, because the guid entry itself
            // is added on the next line.
            var obbGuidFile = GuidGenerator.Setup($"{LibrarySrcMainAssets}/{name}", m_ObbFiles.Select(o => o.SourcePath));

            // The guid file is always stored uncompressed, at the archive root.
            m_ObbFiles.Add(new ObbArchiveFile {SourcePath = obbGuidFile, DestinationRelativePath = name, Compression = ZipArchiveContents.Compression.Store});
            // After copying, each entry only keeps its staged path and compression; the staged
            // path already encodes where it sits in the archive.
            var inputFiles = m_ObbFiles.Select(file => new ObbArchiveFile
                {
                    SourcePath = CopyTool.Instance().Setup(ObbIntermediatePath.Combine(file.DestinationRelativePath), file.SourcePath), 
                    Compression = file.Compression
                }).ToArray();

            // We use 7z to package the OBB because it is the only compression tool that supports both zip and zipaligned file formats.
            // Success will depend on the file system the build project is being placed.
            // Appears to work from HFS+(Darwin), and NTFS(windows)
            yield return SevenZip.SetupWithUncompressedInputs(
                this,
                ObbIntermediatePath,
                SevenZip.CompressionFormat.Zip,
                ObbPath,
                inputFiles.Where(o => o.Compression == ZipArchiveContents.Compression.Deflate).Select(o => o.SourcePath),
                inputFiles.Where(o => o.Compression == ZipArchiveContents.Compression.Store).Select(o => o.SourcePath)
                );
        }

        /// <summary>
        /// In OBB mode every UnityExp file goes into the OBB, and so does every other file except
        /// the resources of the first scene.
        /// </summary>
        private bool FileBelongsInObb(NPath dataRelativePath)
        {
            if (AndroidConfig.ApplicationSplitMode != AndroidApplicationSplitMode.UsingObb)
                return false;

            if (dataRelativePath.Extension == UnityExpExtension)
                return true;

            // This is going to be split into the main bin/Data so whatever it contains (filtered or unfiltered) will
            // eventually be included in the main apk.
            return !AndroidProjectGradle.IsFirstSceneResource(dataRelativePath.ToString());
        }

        /// <summary>
        /// A path is stored uncompressed when its extension is in the built-in or the configured
        /// no-compress list, or when its full archive path is listed.
        /// </summary>
        private bool ShouldNotBeCompressed(NPath path)
        {
            if (BuiltinNoCompressExtensions.Any(path.HasExtension) || NoCompressFileExtensions.Any(path.HasExtension))
                return true;

            return NoCompressRelativeFilePaths.Contains(path.ToString());
        }

        /// <summary>
        /// Returns false without recording anything when the file does not belong in the OBB.
        /// Otherwise it records the entry and returns true, and the caller then sets up no project
        /// copy.
        /// </summary>
        private bool AddFileToObbArchive(NPath dataRelativePath, NPath srcFile)
        {
            if (!FileBelongsInObb(dataRelativePath))
                return false;

            NPath destinationRelativePath;
            // StreamingAssets files go under the Assets root; all others go under the Assets
            // bin/Data root, with a UnityExp extension removed, e.g. "data.unity3d.exp" becomes
            // <AssetsBinData>/data.unity3d.
            if (dataRelativePath.IsChildOf(AndroidProjectGradle.StreamingAssets))
                destinationRelativePath = $"{AndroidProjectGradle.Assets}/{dataRelativePath.RelativeTo(AndroidProjectGradle.StreamingAssets)}";
            else
            {
                destinationRelativePath = $"{AndroidProjectGradle.AssetsBinData}/{dataRelativePath}";
                if (destinationRelativePath.HasExtension(UnityExpExtension))
                    destinationRelativePath = destinationRelativePath.ChangeExtension("");
            }

            var compression = ShouldNotBeCompressed(destinationRelativePath) ? ZipArchiveContents.Compression.Store : ZipArchiveContents.Compression.Deflate;
            m_ObbFiles.Add(new ObbArchiveFile {SourcePath = srcFile, DestinationRelativePath = destinationRelativePath, Compression = compression});
            return true;
        }
        #endregion

        #region Gradle-Setup

        /// <summary>
        /// Chains the Gradle project pieces in a fixed order: generated project files, proguard,
        /// built-in Java sources, the preloader class, jars, wrapper files and Play dependency
        /// reporting.
        /// </summary>
        IEnumerable<NPath> SetupGradleProject()
        {
            foreach (var file in SetupGradleProjectFiles())
                yield return file;

            foreach (var file in SetupProguardFiles())
                yield return file;

            foreach (var file in SetupBuiltinJavaFiles())
                yield return file;

            foreach (var file in SetupJavaPreloadCode())
                yield return file;

            foreach (var file in SetupJarFiles())
                yield return file;

            foreach (var file in SetupGradleWrapperFiles())
                yield return file;

            foreach (var file in SetupPlayDependenciesReportingFiles())
                yield return file;
        }

        /// <summary>
        /// Prepares the arguments for project generation and sets up the action. The input files
        /// are the templates and any pack or activity sources; null or empty entries are dropped
        /// before the action sees them.
        /// </summary>
        IEnumerable<NPath> SetupGradleProjectFiles()
        {
            var createProjectArgs = new ActionGenerateProjectFiles.Arguments
            {
                ProjectPath = ProjectPath.ToString(),
                Architectures = AndroidConfig.Architectures,
                BuildSystem = AndroidConfig.BuildSystem,
                GradleProjectCreateInfo = AndroidConfig.GradleProjectCreateInfo,
                VisualStudioCreateInfo = AndroidConfig.VisualStudioCreateInfo,
            };

            var gradleProjectCreateInfo = AndroidConfig.GradleProjectCreateInfo;
            // Package-relative paths in the shared configuration object are resolved in place, so
            // later readers of GradleProjectCreateInfo see resolved paths.
            foreach (var file in gradleProjectCreateInfo.JavaSourcePaths)
            {
                file.Path = Packages.Resolve(file.Path).ToString();
            }
            foreach (var file in gradleProjectCreateInfo.KotlinSourcePaths)
            {
                file.Path = Packages.Resolve(file.Path).ToString();
            }
            for (int i = 0; i < gradleProjectCreateInfo.AndroidLibraries.Count; i++)
            {
                gradleProjectCreateInfo.AndroidLibraries[i] = Packages.Resolve(gradleProjectCreateInfo.AndroidLibraries[i]).ToString();
            }
            for (int i = 0; i < gradleProjectCreateInfo.AARFiles.Count; i++)
            {
                gradleProjectCreateInfo.AARFiles[i] = Packages.Resolve(gradleProjectCreateInfo.AARFiles[i]).ToString();
            }

            // Template paths that are null are listed here too; the filter passed to the action
            // removes them.
            var filesToAdd = new List<NPath>
            {
                gradleProjectCreateInfo.UnityLibraryBuildGradleTemplatePath,
                gradleProjectCreateInfo.LauncherBuildGradleTemplatePath,
                gradleProjectCreateInfo.ProjectLevelBuildGradleTemplatePath,
                gradleProjectCreateInfo.GradlePropertiesTemplatePath,
                gradleProjectCreateInfo.GradleLibraryTemplatePath,
                gradleProjectCreateInfo.ProguardUserPath,
                gradleProjectCreateInfo.SettingsTemplatePath,
                gradleProjectCreateInfo.UnityProguardTemplatePath
            };

            // The asset pack list is built here from the configuration and the distribution file,
            // so any preset value throws.
            if (createProjectArgs.GradleProjectCreateInfo.AssetPacks != null)
            {
                throw new Exception("Asset Packs should be set only from build program, since we don't know core asset packs in advance");
            }
            var assetPacks = new List<AndroidAssetPack>();

            if (AndroidConfig.CustomAssetPacks != null)
            {
                foreach (var assetPack in AndroidConfig.CustomAssetPacks.Select(p => p.ToNPath()))
                {
                    // Custom packs are always on-demand. A Gradle file is generated only when the
                    // pack folder has no build.gradle of its own.
                    assetPacks.Add(new AndroidAssetPack
                    {
                        Name = assetPack.FileNameWithoutExtension,
                        CreateGradleFile = !assetPack.Exists("build.gradle"),
                        DeliveryType = AndroidAssetPackDeliveryType.OnDemand,
                    });
                    filesToAdd.Add(assetPack.Combine("build.gradle"));
                }
            }

            if (AndroidConfig.ApplicationSplitMode == AndroidApplicationSplitMode.UsingAssetPacks)
            {
                filesToAdd.Add(AssetPackInformation);
                // The built-in packs are declared only when distribution information is already on
                // disk; without it, no texture, core or streaming pack is added.
                if (AssetPackDistribution != null)
                {
                    if (AndroidConfig.TargetTextureCompression)
                    {
                        assetPacks.Add(new AndroidAssetPack
                        {
                            Name = "UnityTextureCompressionsAssetPack",
                            CreateGradleFile = true,
                            DeliveryType = AndroidAssetPackDeliveryType.InstallTime
                        });
                    }

                    if (AssetPackDistribution.IsCoreAssetPackAvailable())
                    {
                        assetPacks.Add(new AndroidAssetPack
                        {
                            Name = "UnityDataAssetPack",
                            CreateGradleFile = true,
                            DeliveryType = AssetPackDistribution.CoreAssetDeliveryType
                        });
                    }

                    if (AssetPackDistribution.IsStreamingAssetPackAvailable())
                    {
                        assetPacks.Add(new AndroidAssetPack
                        {
                            Name = "UnityStreamingAssetsPack",
                            CreateGradleFile = true,
                            DeliveryType = AssetPackDistribution.StreamingAssetDeliveryType
                        });
                    }
                }
            }

            if (AndroidConfig.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity))
            {
                var gameActivityDirectory = createProjectArgs.GradleProjectCreateInfo.PlayerPackage.ToNPath().Combine(AndroidProjectGradle.GameActivityDirectoryInPlayerPackage);
                filesToAdd.AddRange(gameActivityDirectory.Files());
            }

            if (createProjectArgs.GradleProjectCreateInfo.UseOptimizedFramePacing)
            {
                var framePacingDirectory = createProjectArgs.GradleProjectCreateInfo.PlayerPackage.ToNPath().Combine(AndroidProjectGradle.FramePacingDirectoryInPlayerPackage);
                filesToAdd.AddRange(framePacingDirectory.Files());
            }

            // An empty pack list is passed as null.
            createProjectArgs.GradleProjectCreateInfo.AssetPacks = assetPacks.Count > 0 ? assetPacks.ToArray() : null;
            createProjectArgs.GradleProjectCreateInfo.ArtifactsPath = Artifacts.ToString();
            var outputFiles = ActionGenerateProjectFiles.Setup(createProjectArgs, filesToAdd.Where(f => f != null && !f.IsCurrentDir));

            foreach (var file in outputFiles)
                yield return file;
        }

        /// <summary>
        /// Copies the user's proguard file, if one is configured, into Artifacts under the Gradle
        /// folder at the user proguard relative path.
        /// </summary>
        IEnumerable<NPath> SetupProguardFiles()
        {
            var userProguard = AndroidConfig.GradleProjectCreateInfo.ProguardUserPath;

            if (!string.IsNullOrEmpty(userProguard))
                yield return FilesHelper.SetupCopyFile(Artifacts.Combine(AndroidProjectGradle.GradleName, AndroidConfig.GradleProjectCreateInfo.UserProguardRelativePath), userProguard.ToNPath());
        }

        /// <summary>
        /// Copies each listed built-in Java source from the player package's Source folder to the
        /// same relative path under the library's Java sources.
        /// </summary>
        IEnumerable<NPath> SetupBuiltinJavaFiles()
        {
            foreach (var path in AndroidConfig.GradleProjectCreateInfo.BuiltinJavaSourcePaths)
            {
                yield return FilesHelper.SetupCopyFile(
                    LibrarySrcMainJava.Combine(path),
                    new NPath(PlayerBuildConfig.PlayerPackage).Combine("Source", path));
            }
        }

        /// <summary>
        /// Generates a Java class whose static initializer calls Class.forName for each configured
        /// class. Load errors are logged rather than thrown, and no file is produced when the list
        /// is empty.
        /// </summary>
        IEnumerable<NPath> SetupJavaPreloadCode()
        {
            var preloadedJavaClasses = AndroidConfig.PreloadedJavaClasses;
            if (preloadedJavaClasses.Length == 0)
                yield break;

            var sb = new StringBuilder();
            sb.Append(@"package com.unity3d;
public class JavaPluginPreloader {
    static {
");
            // Each entry is inserted as <name>.class, so it must be a class name that the Java
            // compiler can resolve.
            foreach (var preload in preloadedJavaClasses)
                sb.AppendLine($"        loadJavaClass({preload}.class.getName());");

            sb.Append(@"
    }
    private static void loadJavaClass(String name) {
        try {
            Class.forName(name);
        }
        catch (ClassNotFoundException ex) {
            android.util.Log.e(""Unity"", ""Failed to load class"", ex);
        }
        catch (LinkageError err) {
            android.util.Log.e(""Unity"", ""Failed to load class"", err);
        }
    }
}
");

            var destFile = LibrarySrcMainJava.Combine("com/unity3d/JavaPluginPreloader.java");
            yield return TextFile.Setup(destFile, sb.ToString());
        }

        /// <summary>
        /// Skipped for builds installed into the builds folder. Otherwise each variation jar is
        /// copied into the library's libs with a "unity-" prefix.
        /// </summary>
        private IEnumerable<NPath> SetupJarFiles()
        {
            if (PlayerBuildConfig.InstallIntoBuildsFolder)
                yield break;

            foreach (var jarFile in AndroidConfig.GradleProjectCreateInfo.JarFiles)
            {
                yield return PlayerBuildProgramLibrary.FilesHelper.SetupCopyFile(
                    LibraryLibs.Combine("unity-" + jarFile),
                    VariationDirectory.Combine("Classes", jarFile));
            }
        }

        /// <summary>
        /// Only the Visual Studio build system gets the Gradle wrapper script and jar copied from
        /// its template folder.
        /// </summary>
        private IEnumerable<NPath> SetupGradleWrapperFiles()
        {
            if (AndroidConfig.BuildSystem != AndroidBuildSystem.VisualStudio)
                yield break;

            var templatesDir = AndroidConfig.VisualStudioCreateInfo.GradleTemplates;
            yield return PlayerBuildProgramLibrary.FilesHelper.SetupCopyFile(GradleProjectPath.Combine("gradlew.bat"), Path.Combine(templatesDir, "gradlew.bat"));
            yield return PlayerBuildProgramLibrary.FilesHelper.SetupCopyFile(GradleProjectPath.Combine("gradle", "wrapper", "gradle-wrapper.jar"), Path.Combine(templatesDir, "gradle-wrapper.jar"));
        }

        /// <summary>
        /// When reporting is enabled, it writes launcher/app-metadata.properties with the engine
        /// version and sets up dependencies.pb from the configured protobuf, with the properties
        /// file as an input.
        /// </summary>
        private IEnumerable<NPath> SetupPlayDependenciesReportingFiles()
        {
            if (!AndroidConfig.GradleProjectCreateInfo.ReportGooglePlayAppDependencies)
                yield break;

            NPath launcherTargetPath = GradleProjectPath.Combine("launcher");
            Backend.Current.AddWriteTextAction(launcherTargetPath.Combine("app-metadata.properties"),
                "unityVersion=" + AndroidConfig.GradleProjectCreateInfo.UnityVersion);

            WritePlayDependencies.Setup(
                launcherTargetPath.Combine("dependencies.pb"),
                new NPath[] { launcherTargetPath.Combine("app-metadata.properties") },
                AndroidConfig.DependenciesProtobufForPlayStoreReporting
            );
            yield return launcherTargetPath.Combine("dependencies.pb");
            yield return launcherTargetPath.Combine("app-metadata.properties");
        }

        /// <summary>
        /// Builds the project analytics: which project files the scanned editor assemblies access
        /// through the API, which templates are in use, and whether the callbacks are used. It
        /// reads m_EditorFeaturesCheckedList, which SetupPlayerBuild sets.
        /// </summary>
        private AndroidProjectConfigurationAnalytics GetAndroidProjectConfigurationOutput()
        {
            var validator = new FeatureValidator(FeatureChecks.Features, m_EditorFeaturesCheckedList);
            var filesModifiedWithAPI = new List<string>();

            AddFileIfReferenced(validator, filesModifiedWithAPI, "ProjectLevelBuildGradle", AndroidProjectGradle.ProjectLevelBuildGradleRelativePath);
            AddFileIfReferenced(validator, filesModifiedWithAPI, "UnityLibraryBuildGradle", AndroidProjectGradle.UnityLibraryBuildGradleRelativePath);
            AddFileIfReferenced(validator, filesModifiedWithAPI, "LauncherBuildGradle", AndroidProjectGradle.LauncherBuildGradleRelativePath);
            AddFileIfReferenced(validator, filesModifiedWithAPI, "UnityLibraryManifest", AndroidProjectGradle.LibraryManifestRelativePath);
            AddFileIfReferenced(validator, filesModifiedWithAPI, "LauncherManifest", AndroidProjectGradle.LauncherManifestRelativePath);
            AddFileIfReferenced(validator, filesModifiedWithAPI, "GradleProperties", AndroidProjectGradle.GradlePropertiesRelativePath);
            AddFileIfReferenced(validator, filesModifiedWithAPI, "GradleSettings", AndroidProjectGradle.GradleSettingsRelativePath);

            var gradleProjectCreateInfo = AndroidConfig.GradleProjectCreateInfo;
            var templatesInUse = new List<string>();
            // Manifest templates are reported from manifest flags, and the others from whether
            // their template path is set.
            AddTemplateIfUsed(templatesInUse, AndroidProjectGradle.LibraryManifestRelativePath, AndroidManifestConfig.LibraryManifestCustomTemplateUsed);
            AddTemplateIfUsed(templatesInUse, AndroidProjectGradle.LauncherManifestRelativePath, AndroidManifestConfig.LauncherManifestTemplateUsed);
            AddTemplateIfUsed(templatesInUse, AndroidProjectGradle.UnityLibraryBuildGradleRelativePath, gradleProjectCreateInfo.UnityLibraryBuildGradleTemplatePath != null);
            AddTemplateIfUsed(templatesInUse, AndroidProjectGradle.LauncherBuildGradleRelativePath, gradleProjectCreateInfo.LauncherBuildGradleTemplatePath != null);
            AddTemplateIfUsed(templatesInUse, AndroidProjectGradle.ProjectLevelBuildGradleRelativePath, gradleProjectCreateInfo.ProjectLevelBuildGradleTemplatePath != null);
            AddTemplateIfUsed(templatesInUse, AndroidProjectGradle.GradlePropertiesRelativePath, gradleProjectCreateInfo.GradlePropertiesTemplatePath != null);
            AddTemplateIfUsed(templatesInUse, AndroidProjectGradle.GradleSettingsRelativePath, gradleProjectCreateInfo.SettingsTemplatePath != null);
            AddTemplateIfUsed(templatesInUse, AndroidProjectGradle.UserProguardRelativePath, gradleProjectCreateInfo.ProguardUserPath != null);

            return new AndroidProjectConfigurationAnalytics
            {
                AndroidProjectFilesModifierCallbackUsed = AndroidConfig.ConfigurationManagerAssemblies.Any(),
                FilesModifiedWithAPI = filesModifiedWithAPI.ToArray(),
                TemplatesInUse = templatesInUse.ToArray(),
                PostGenerateGradleCallbackUsed = AndroidConfig.PostGenerateGradleCallbackUsed,
            };
        }

        /// <summary>
        /// Adds relativePath when the validator sees the matching AndroidProjectFiles getter used.
        /// </summary>
        private void AddFileIfReferenced(FeatureValidator validator, List<string> referencedFiles, string propertyName, string relativePath)
        {
            if (validator.IsUsed(GetFileReferenceFullName(propertyName)))
                referencedFiles.Add(relativePath);
        }

        private void AddTemplateIfUsed(List<string> usedTemplates, string relativePath, bool isUsed)
        {
            if (isUsed)
                usedTemplates.Add(relativePath);
        }

        /// <summary>
        /// Runs feature extraction over the given assemblies into Artifacts/EditorFeatures and
        /// returns the produced files.
        /// </summary>
        IEnumerable<NPath> SetupVerifyManagedEditorLibraries(IEnumerable<NPath> assemblies)
        {
            var featuresArtifacts = $"{m_Artifacts}/EditorFeatures";
            foreach (var path in FeatureExtractor.Setup(FeatureChecks, assemblies, featuresArtifacts))
            {
                yield return path.Value;
            }
        }

        /// <summary>
        /// For example "GradleProperties" gives
        /// "UnityEditor.Android.AndroidProjectFiles::get_GradleProperties", the form the feature
        /// validator checks.
        /// </summary>
        private static string GetFileReferenceFullName(string fileName)
        {
            return $"{"UnityEditor.Android.AndroidProjectFiles"}::get_{fileName}";
        }

        #endregion

        #region Symbols-Setup

        private NPath VariationSymbolsDirectory => VariationDirectory.Combine("Symbols");

        /// <summary>
        /// Exported projects get a versioned name next to the destination, e.g.
        /// &lt;name&gt;-&lt;versionName&gt;-v&lt;versionCode&gt;.symbols.zip; other builds use
        /// symbols.zip next to the destination.
        /// </summary>
        private NPath SymbolsPath
        {
            get
            {
                var gradleCreateInfo = AndroidConfig.GradleProjectCreateInfo;
                var destinationFileName = DestinationPath.FileNameWithoutExtension;

                if (PlayerBuildConfig.GenerateIdeProject)
                    return DestinationPath.Parent.Combine($"{destinationFileName}-{gradleCreateInfo.VersionName}-v{gradleCreateInfo.VersionCode}.symbols.zip");
                return DestinationPath.Parent.Combine("symbols.zip");
            }
        }

        private const string kSoExt = ".so";
        private const string kSymSoExt = ".sym.so";
        private const string kDbgSoExt = ".dbg.so";

        /// <summary>
        /// The two-part extensions are checked before ".so" because both also end in ".so":
        /// "libmain.sym.so" gives "libmain", and a name with none of the three extensions throws.
        /// </summary>
        private string StripSymbolFileExtension(string file)
        {
            if (file.EndsWith(kSymSoExt))
                return file.Substring(0, file.Length - kSymSoExt.Length);
            if (file.EndsWith(kDbgSoExt))
                return file.Substring(0, file.Length - kDbgSoExt.Length);
            if (file.EndsWith(kSoExt))
                return file.Substring(0, file.Length - kSoExt.Length);

            throw new Exception("Unexpected symbol file extension: " + file);
        }

        /// <summary>
        /// Picks the first existing file in order of preference: Debugging prefers .dbg.so, and
        /// Public or any other value prefers .sym.so. When none exists it emits a warning and
        /// returns null.
        /// </summary>
        private NPath ResolveSymbol(AndroidCreateSymbols createSymbols, NPath filePathWithoutExtension)
        {
            string[] extensions;
            switch (createSymbols)
            {
                case AndroidCreateSymbols.Public:
                        extensions = new[] {".sym.so", ".so"};
                        break;
                case AndroidCreateSymbols.Debugging:
                        extensions  = new [] {".dbg.so", ".sym.so", ".so"};
                        break;
                default:
                    extensions = new string[] { ".sym.so", ".so" };
                    break;
            }

            NPath sourcePath = null;
            foreach (var ext in extensions)
            {
                var path = ($"{filePathWithoutExtension}{ext}").ToNPath();
                if (path.Exists())
                {
                    sourcePath = path;
                    break;
                }
            }

            if (sourcePath == null)
            {
                EmitWarning($"Failed to locate '{filePathWithoutExtension.FileName}.{{{string.Join(",", extensions)}}}' symbol in {filePathWithoutExtension.Parent}");
            }
            return sourcePath;
        }

        /// <summary>
        /// The destination is &lt;abi&gt;/&lt;base&gt;.so whatever the source extension, e.g.
        /// arm64-v8a with libmain.dbg.so gives arm64-v8a/libmain.so.
        /// </summary>
        private NPath ResolveSymbolDestinationPath(string abi, NPath sourceFilePath)
        {
            return abi.ToNPath().Combine(StripSymbolFileExtension(sourceFilePath.FileName) + ".so");
        }

        private NPath ResolveSymbolDestinationPath(AndroidTargetDeviceType deviceType, NPath sourceFilePath)
        {
            return ResolveSymbolDestinationPath(deviceType.ABI, sourceFilePath);
        }

        /// <summary>
        /// Yields source/destination pairs for every symbol to package: engine symbols per device
        /// type, IL2CPP symbols recorded at deployment, the relinked libunity when stripping, and
        /// user-supplied symbols.
        /// </summary>
        private IEnumerable<KeyValuePair<NPath, NPath>> CollectSymbols(AndroidCreateSymbols createSymbols)
        {
            //a list of symbols always generated
            var builtinSymbols = new List<string>() { "libmain" };
            if (AndroidConfig.ScriptingImplementation == AndroidScriptingImplementation.Mono)
                builtinSymbols.Add("libmonobdwgc-2.0");

            if (!StripEngineCode)
                builtinSymbols.Add("libunity");

            foreach (var deviceType in DeviceTypes)
            {
                foreach (var symbolFileName in builtinSymbols)
                {
                    // Sources are looked up under the corrected ABI, while destinations use the
                    // device type's own ABI.
                    var abi = AndroidTargetDeviceType.GetCorrectDeviceType(deviceType, EnableArmv9SecurityFeatures).ABI;
                    var srcFilePath = ResolveSymbol(createSymbols, VariationSymbolsDirectory.Combine(abi, symbolFileName));
                    if (srcFilePath == null)
                        continue;
                    yield return new KeyValuePair<NPath, NPath>(srcFilePath, ResolveSymbolDestinationPath(deviceType, srcFilePath));
                }

                if (AndroidConfig.ScriptingImplementation == AndroidScriptingImplementation.IL2CPP)
                {
                    if (m_Il2CppSymbols.TryGetValue(deviceType.TargetArchitecture, out var il2CppSymbols))
                    {
                        //extract relevant debug information, if any, from this particular il2cpp build.
                        NPath[] filteredIl2CppSymbols;
                        switch (createSymbols)
                        {
                            case AndroidCreateSymbols.Public:
                                filteredIl2CppSymbols = il2CppSymbols.Where(s => s.ToString().EndsWith(kSymSoExt)).ToArray();
                                break;
                            case AndroidCreateSymbols.Debugging:
                                filteredIl2CppSymbols = il2CppSymbols.Where(s => s.ToString().EndsWith(kDbgSoExt)).ToArray();
                                break;
                            default:
                                filteredIl2CppSymbols = il2CppSymbols.Where(s => s.ToString().EndsWith(kSymSoExt)).ToArray();
                                break;
                        }

                        foreach (var il2CppSymbol in filteredIl2CppSymbols)
                        {
                            yield return new KeyValuePair<NPath, NPath>(il2CppSymbol, ResolveSymbolDestinationPath(deviceType, il2CppSymbol));
                        }
                    }
                }

                //in the case we're stripping engine code, libunity is not copied from bee build.
                //it is compiled and stripped at the end of this action, so we need to take
                //symbol information from the artifacts dir.
                if (StripEngineCode)
                {
                    // No existence check is made here, because this file is an output of the strip
                    // actions set up by SetupLibUnityLibrary.
                    var symbolExt = createSymbols == AndroidCreateSymbols.Debugging ? kDbgSoExt : kSymSoExt;
                    var srcFilePath = SharedLibraryArtifacts.Combine(deviceType.ABI, $"libunity{symbolExt}");
                    yield return new KeyValuePair<NPath, NPath>(srcFilePath, ResolveSymbolDestinationPath(deviceType, srcFilePath));
                }
            }

            // User symbols are resolved through the package resolver, and their destination uses
            // the ABI given with each symbol.
            foreach (var symbol in AndroidConfig.UserSymbols)
            {
                yield return new KeyValuePair<NPath,NPath>(Packages.Resolve(symbol.AssetPath), ResolveSymbolDestinationPath(symbol.ABI, symbol.AssetPath.ToNPath()));
            }
        }

        /// <summary>
        /// Symbols go into the build when crash reporting is on, even if symbol creation is
        /// disabled; in that case CollectSymbols uses the public-style lookup.
        /// </summary>
        private bool IfCreateSymbols()
        {
            if (PlayerBuildConfig.Services.EnableCrashReporting)
                return true;

            if (AndroidConfig.CreateSymbols == AndroidCreateSymbols.Disabled)
                return false;

            return true;
        }

        /// <summary>
        /// A zip is produced only for builds that are neither installed into the builds folder nor
        /// exported as a project, and only when symbol creation is not disabled.
        /// </summary>
        private bool IfCreateSymbolsZip()
        {
            if (PlayerBuildConfig.InstallIntoBuildsFolder)
                return false;

            if (AndroidConfig.CreateSymbols == AndroidCreateSymbols.Disabled)
                return false;

            if (PlayerBuildConfig.GenerateIdeProject)
                return false;

            return true;
        }

        /// <summary>
        /// Copies for all collected symbols into the library's symbols folder are always set up.
        /// They are returned and aliased only when IfCreateSymbols is true, and zipped into
        /// SymbolsPath only when IfCreateSymbolsZip is true.
        /// </summary>
        private IEnumerable<NPath> SetupSymbols()
        {
            var inputFiles = new List<NPath>();
            var collectedSymbols = CollectSymbols(AndroidConfig.CreateSymbols).ToArray();
            foreach (var collectedSymbol in collectedSymbols)
                inputFiles.Add(CopyTool.Instance().Setup(LibrarySymbols.Combine(collectedSymbol.Value), collectedSymbol.Key));

            // Enabled if distribute with crash reporting or public/debug symbols releases
            if (IfCreateSymbols())
            {
                foreach (var symbol in inputFiles)
                {
                    Backend.Current.AddAliasDependency(AndroidProjectGradle.SourceBuildPlayerFilesAlias, symbol);
                    yield return symbol;
                }
            }

            // Disabled if install in place or generating ide project.
            if (IfCreateSymbolsZip())
                yield return SevenZip.Setup(this, LibrarySymbols, SevenZip.CompressionFormat.Zip, SymbolsPath, inputFiles);
        }
        #endregion

        #region Android project modification by user callbacks

        /// <summary>
        /// Sets up one RPC action that runs the user's project modification callback. The action's
        /// outputs are the standard project files plus any declared extra outputs, and its inputs
        /// are the intermediate files and declared extra inputs. The user copy destinations are
        /// appended afterwards.
        /// </summary>
        private IEnumerable<NPath> SetupModifyGradleProjectFiles(List<NPath> intermediateFiles)
        {
            var outputFiles = new List<NPath>
            {
                GradleProjectPath.Combine(AndroidManifestConfig.LauncherManifestPath),
                GradleProjectPath.Combine(AndroidManifestConfig.LibraryManifestPath),
                GradleProjectPath.Combine(AndroidConfig.GradleProjectCreateInfo.LauncherBuildGradleRelativePath),
                GradleProjectPath.Combine(AndroidConfig.GradleProjectCreateInfo.UnityLibraryBuildGradleRelativePath),
                GradleProjectPath.Combine(AndroidConfig.GradleProjectCreateInfo.BaseProjectBuildGradleRelativePath),
                GradleProjectPath.Combine(AndroidConfig.GradleProjectCreateInfo.GradlePropertiesRelativePath),
                GradleProjectPath.Combine(AndroidConfig.GradleProjectCreateInfo.GradleSettingsRelativePath),
                GradleProjectPath.Combine(AndroidConfig.GradleProjectCreateInfo.UnityProguardRelativePath),
                GradleProjectPath.Combine(AndroidConfig.GradleProjectCreateInfo.LocalPropertiesRelativePath),
            };

            if (!string.IsNullOrEmpty(AndroidConfig.GradleProjectCreateInfo.ProguardUserPath))
                outputFiles.Add(GradleProjectPath.Combine(AndroidConfig.GradleProjectCreateInfo.UserProguardRelativePath));

            var userCopyData = AndroidConfig.GradleProjectCreateInfo.UserCopyData;
            var additionalUserFiles = GetAdditionalUserFilesArray(AndroidConfig.GradleProjectCreateInfo.AdditionalUserOutputs);
            // Relative extra outputs are made relative to the Gradle project. The duplicate check
            // runs when this lazy sequence is enumerated, not here.
            var additionalProjectFiles = additionalUserFiles.Select(o =>
            {
                var outPath = new NPath(o);
                var adjusted = outPath.IsRelative ? GradleProjectPath.Combine(outPath) : outPath;

                if (outputFiles.Contains(adjusted))
                    throw new Exception($"Additional file defined in the Setup method already exists in the project: {outPath}");

                return adjusted;
            });

            Backend.Current.AddRPCAction(new RPCActionArgs<AndroidProjectFileArgs>
            {
                DisplayName = "Modifying Android Project Files",
                Name = "ModifyAndroidProjectCallback",
                Argument = new AndroidProjectFileArgs()
                {
                    // path to the project.
                    ProjectPath = GradleProjectPath.ToString(),
                    ArtifactsPath = Artifacts.ToString(),

                    // Full paths to the different files in the project, dependant on what we've decided in ActionGenerateProjectFiles
                    // to always create.
                    LauncherManifestPath = AndroidManifestConfig.LauncherManifestPath,
                    LibraryManifestPath = AndroidManifestConfig.LibraryManifestPath,
                    LauncherBuildGradlePath = AndroidConfig.GradleProjectCreateInfo.LauncherBuildGradleRelativePath,
                    LibraryBuildGradlePath = AndroidConfig.GradleProjectCreateInfo.UnityLibraryBuildGradleRelativePath,
                    ProjectLevelBuildGradlePath = AndroidConfig.GradleProjectCreateInfo.BaseProjectBuildGradleRelativePath,
                    GradlePropertiesPath = AndroidConfig.GradleProjectCreateInfo.GradlePropertiesRelativePath,
                    GradleSettingsPath = AndroidConfig.GradleProjectCreateInfo.GradleSettingsRelativePath,
                    UnityProguardPath = AndroidConfig.GradleProjectCreateInfo.UnityProguardRelativePath,
                    UserProguardPath = AndroidConfig.GradleProjectCreateInfo.UserProguardRelativePath,
                    LocalPropertiesPath = AndroidConfig.GradleProjectCreateInfo.LocalPropertiesRelativePath,
                    AdditionalLibrariesBuildGradlePaths = AndroidConfig.GradleProjectCreateInfo.AdditionalLibrariesRelativePaths,
                    AdditionalUserOutputs = AndroidConfig.GradleProjectCreateInfo.AdditionalUserOutputs,
                },
                Outputs = {
                    outputFiles,
                    additionalProjectFiles,
                },
                Inputs = {
                    intermediateFiles,
                    AndroidConfig.GradleProjectCreateInfo.AdditionalUserInputs.ToNPaths(),
                },
            });

            // The copy destinations are added after the RPC action is set up, so they are returned
            // as outputs but are not part of that action's outputs.
            outputFiles.AddRange(SetupFilesToCopy(userCopyData));
            return outputFiles;
        }
        /// <summary>
        /// Sets up copies of user files and directories into the Gradle project and returns all
        /// their destinations. Relative sources are resolved against the project folder.
        /// </summary>
        IEnumerable<NPath> SetupFilesToCopy(UserCopyData userCopyData)
        {
            var unityProjectPath = AndroidConfig.GradleProjectCreateInfo.UnityProjectPath.ToNPath();
            var copyFiles = userCopyData.FilesToCopy;
            // ToArray runs the check now, so a missing source file throws during graph setup.
            var sources = copyFiles.Select(f =>
            {
                var path = f.SourceFile.ToNPath();
                if (path.IsRelative)
                    path = unityProjectPath.Combine(path);
                if (!path.Exists())
                    throw new Exception($"Trying to copy file when the source file does not exist: {path}");
                return path;
            }).ToArray();
            var destinations = copyFiles.Select(f => GradleProjectPath.Combine(f.DestinationFile)).ToArray();

            AddCopyFilesAction(sources, destinations, null, "Copying user files to Gradle project");

            var copyDirectories = userCopyData.DirectoriesToCopy;
            var directorySources = new List<NPath>();
            foreach (var dir in copyDirectories)
            {
                var sourceDir = dir.SourceDirectory.ToNPath();
                if (sourceDir.IsRelative)
                    sourceDir = unityProjectPath.Combine(sourceDir);

                // Each source directory is listed recursively with its include and exclude
                // patterns. Every file keeps its path relative to that directory, rebased onto the
                // destination directory inside the Gradle project.
                var dirFiles = GetFilesInDirectoryRecursively(sourceDir, dir.IncludePattern, dir.ExcludePattern).ToNPaths().ToList();
                var outputFiles = dirFiles.Select(f => f.RelativeTo(sourceDir).MakeAbsolute(GradleProjectPath.Combine(dir.DestinationDirectory))).ToArray();
                directorySources.AddRange(outputFiles);
                AddCopyFilesAction(dirFiles.ToArray(), outputFiles.ToArray(), sourceDir.ToString(), "Copying user directory to Gradle project");
            }

            return destinations.Concat(directorySources);
        }

        /// <summary>
        /// Matching ignores case and is applied to the full path, not only the file name.
        /// </summary>
        private static bool IsFileAMatch(string fileName, string regex) =>
            Regex.IsMatch(fileName, regex, RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Lists files below a directory depth-first. A directory that is a link is returned as one
        /// entry without descending or applying the patterns; other files must match the include
        /// pattern, if any, and not the exclude pattern, if any.
        /// </summary>
        private IEnumerable<string> GetFilesInDirectoryRecursively(NPath path, string includePattern, string excludePattern)
        {
            var dirInfo = new DirectoryInfo(path.ToString());
            var directories = dirInfo.GetDirectories();
            var files = dirInfo.GetFiles();

            foreach (var dir in directories)
            {
                var cdir = new DirectoryInfo(dir.FullName);

                if (cdir.LinkTarget != null)
                {
                    yield return cdir.FullName;
                    continue;
                }

                foreach (var file in GetFilesInDirectoryRecursively(cdir.FullName, includePattern, excludePattern))
                    yield return file;
            }

            foreach (var file in files)
            {
                if ((includePattern == null || IsFileAMatch(file.FullName, includePattern))
                    && (excludePattern == null || !IsFileAMatch(file.FullName, excludePattern)))
                    yield return file.FullName;
            }
        }

        /// <summary>
        /// Merges the extra manifests, Gradle files, settings and properties into one list without
        /// duplicates.
        /// </summary>
        string[] GetAdditionalUserFilesArray(AdditionalUserOutputs additionalUserOutputs)
        {
            var userFiles = new HashSet<string>();
            userFiles.UnionWith(additionalUserOutputs.AdditionalManifests);
            userFiles.UnionWith(additionalUserOutputs.AdditionalBuildGradleFiles);
            userFiles.UnionWith(additionalUserOutputs.AdditionalGradleSettings);
            userFiles.UnionWith(additionalUserOutputs.AdditionalGradleProperties);

            return userFiles.ToArray();
        }


        /// <summary>
        /// Work item for RunCopyAction; SourceDirectory is null for single-file copies and is the
        /// copied root for directory copies.
        /// </summary>
        private record struct CopyData(string SourcePath, string DestinationPath, string SourceDirectory);

        /// <summary>
        /// Runs at build time. It copies plain entries and recreates symbolic links at the
        /// destination, retargeting each link relative to the copied root when a root is known.
        /// </summary>
        static void RunCopyAction(CSharpActionContext ctx, CopyData[] data)
        {
            foreach (var (SourcePath, DestinationPath, SourceDirectory) in data)
            {
                var source = new NPath(SourcePath);
                FileSystemInfo fileInfo;

                // A link to a directory carries the directory attribute, so DirectoryInfo is used
                // to read its LinkTarget.
                if (source.Attributes.HasFlag(FileAttributes.Directory))
                    fileInfo = new DirectoryInfo(source.ToString());
                else
                    fileInfo = new FileInfo(source.ToString());

                // This is not a symbolic link - Just copy it
                if (fileInfo.LinkTarget == null)
                {
                    source.Copy(DestinationPath);
                    continue;
                }

                //This is a symbolic link. Handle it as such.
                var destination = new NPath(DestinationPath);
                var target = new NPath(fileInfo.LinkTarget);

                //check for a symbolic link that is pointing to a relative path that points back to the root of what will
                //in reality be the "source path", and transform that relative link pointing back at the root to be relative
                //to the destination path, so when the files are copied over, the symbolic link will work correctly.
                if (SourceDirectory != null)
                {
                    //check to see if the link is in the form of an absolute path with in the sourcedirectory
                    if (!target.IsRelative && target.IsSameAsOrChildOf(SourceDirectory))
                        target = target.RelativeTo(SourceDirectory);
                    //or in the form of relative link that points to something outside the source android project dir.
                    else
                    {
                        // A relative target is resolved against the link's own folder. Targets
                        // outside the copied root are kept absolute; targets inside are made
                        // relative to the root.
                        var resolvedTarget = target.IsRelative
                            ? target.MakeAbsolute(source.Parent)
                            : target;

                        if (!resolvedTarget.IsSameAsOrChildOf(SourceDirectory))
                            target = resolvedTarget; // this was really a relative link pointing outside the gradle project
                        else
                            target = resolvedTarget.RelativeTo(SourceDirectory);
                    }
                }

                destination.CreateSymbolicLink(target, true);
            }
        }
        /// <summary>
        /// Does nothing when there are no sources. Otherwise it pairs sources and destinations by
        /// index and registers a single build action that declares them as inputs and outputs.
        /// </summary>
        void AddCopyFilesAction(NPath[] sources, NPath[] destinations, string sourceDirectory, string actionName)
        {
            if (sources.Length == 0) return;

            var data = sources.Select((t, i) => new CopyData(t.ToString(), destinations[i].ToString(), sourceDirectory));

            Backend.Current.AddCSharpAction(
                actionName,
                destinations,
                sources,
                RunCopyAction,
                data.ToArray());
        }
        #endregion
    }
}

/*
 * Turns one export description into a dictionary that maps output paths to file text for a Gradle
 * project: a launcher module, a unityLibrary module, optional library and asset-pack modules,
 * property files and CMake lists. GenerateFileContents must run first, because its
 * InitGenerateFiles call fills the ABI list, the minify flags and the token dictionary that the
 * private generators read and extend. For each file, a user template is filled by token
 * replacement when its path is set; otherwise a typed build-file object is rendered to text and
 * also serialized to an .xml companion. GetTargetFiles predicts the same paths without content.
 * Static helpers map plugin files to project paths, classify packaged data files, and run Gradle
 * through java.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
using NiceIO;
using Unity.Android.Types;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Holds per-export state. m_ABIs and m_GradleTemplateValues stay null until InitGenerateFiles
    /// runs, so the private generators depend on GenerateFileContents having started the run.
    /// </summary>
    class AndroidProjectGradle
    {
        /// <summary>
        /// Written only for builds installed into the builds folder, by AddAndroidStudioFiles, and
        /// listed by GetSourceBuildTargetFiles. It follows GradleProjectPath, so a subclass that
        /// overrides that property moves this file too.
        /// </summary>
        public string IdeaWorkspacePath =>  Path.Combine(GradleProjectPath, ".idea/workspace.xml");

        /// <summary>
        /// Anchored with ^ and $, so the whole relative path must match one alternative, and the
        /// separators it expects are '/'. For example "level0.resS" matches (level0, then .res,
        /// then S), "sharedassets0.assets.split3" matches, "Managed/Foo.dll" matches, and "level1"
        /// does not. Any name ending in ".resS" also matches.
        /// </summary>
        static readonly Regex FirstSceneResources = new Regex($"^(?:mainData|app\\.info|sharedassets0\\.assets(?:\\.res[GS]?)?(?:\\.split\\w+)?|sharedassets0\\.resource(?:\\.res[GS]?)?(?:\\.split\\w+)?|level0(?:\\.res[GS]?)?(?:\\.split\\w+)?|GI/level0/.*|globalgamemanagers(?:\\.assets)?(?:\\.split\\w+)?|unity default resources|Resources/unity_builtin_extra|boot\\.config|Managed/.+\\.dll|Managed/.+\\.mdb|Managed/.+\\.pdb|Managed/Resources/.*|Managed/Metadata/.*|.+\\.resS|data\\.unity3d(?:{Regex.Escape(AndroidProjectExtensions.UnityExp)})?|RuntimeInitializeOnLoads.json|ScriptingAssemblies.json|UnitySubsystems/UnityARCore/UnitySubsystemsManifest.json)$");
        /// <summary>
        /// A narrower set than FirstSceneResources, drawn from the same names: sharedassets0,
        /// level0, globalgamemanagers and data.unity3d with their optional .res and .split
        /// suffixes. BelongsToTextureCompressionsAssetPack tests paths against it.
        /// </summary>
        static readonly Regex TextureCompressionsAssetPackResources = new Regex($"^(?:sharedassets0\\.assets(?:\\.res[GS]?)?(?:\\.split\\w+)?|level0(?:\\.res[GS]?)?(?:\\.split\\w+)?|globalgamemanagers(?:\\.assets)?(?:\\.split\\w+)?|data\\.unity3d(?:{Regex.Escape(AndroidProjectExtensions.UnityExp)})?)$");

        /// <summary>
        /// This is a string.Format pattern: the doubled braces print as single braces, {0} becomes
        /// the pack name and {1} the delivery type name. SetupAssetPacks writes the result to
        /// &lt;project&gt;/&lt;pack&gt;/build.gradle.
        /// </summary>
        static readonly string AssetPackGradleFile = @"apply plugin: 'com.android.asset-pack'

assetPack {{
    packName = ""{0}""
    dynamicDelivery {{
        deliveryType = ""{1}""
    }}
}}
";

        /// <summary>
        /// The same value is used for the plugin entry in the project-level file and for the
        /// kotlin-stdlib dependency, so both stay on one version.
        /// </summary>
        static readonly string kKotlinVersion = "1.7.22";
        /// <summary>
        /// The two repository addresses are used only when the environment variable
        /// UNITY_THISISABUILDMACHINE equals "1". GetArtifactoryRepositories uses them for the
        /// object model and GetArtifactoryRepository for template text.
        /// </summary>
        static readonly string kGoogleArtifactoryRepositoryURL = "https://artifactory.example/artifactory/maven-google";
        static readonly string kJcenterArtifactoryRepositoryURL = "https://artifactory.example/artifactory/jcenter";
        /// <summary>
        /// The module name feeds paths such as LibraryLibs, but several generated strings spell
        /// ':unityLibrary' literally. Changing this constant alone does not update those strings.
        /// </summary>
        static readonly string kUnityLibrary = "unityLibrary";

        /// <summary>
        /// One ABI string per entry in m_DeviceTypes, in the same order with duplicates kept. It is
        /// filled by CreateABIs and read for ABI filters, splits and doNotStrip rules.
        /// </summary>
        protected List<string> m_ABIs;
        /// <summary>
        /// Maps template token names, written without the ** markers, to replacement text.
        /// InitGenerateFiles creates it, and later steps add keys such as DEPS, SPLITS, SIGN,
        /// SOURCE_BUILD_SETUP and LIBSDKTARGET.
        /// </summary>
        protected Dictionary<string, string> m_GradleTemplateValues;
        /// <summary>
        /// Both flags are derived from bits of CreateInfo.Minify in InitGenerateFiles and are read
        /// by the build-type generators.
        /// </summary>
        protected bool m_MinifyRelease;
        protected bool m_MinifyDebug;
        /// <summary>
        /// Its order decides the order of abiCodes entries, BuildIl2Cpp calls, product flavors and
        /// source-build configurations.
        /// </summary>
        protected readonly IReadOnlyList<AndroidTargetDeviceType> m_DeviceTypes;

        /// <summary>
        /// Carries the exit code and the captured stdout and stderr text from BuildProject. Empty
        /// lines are dropped from both texts during capture.
        /// </summary>
        internal class BuildProjectResult
        {
            internal int ExitCode { get; }
            internal string StdOut { get; }
            internal string StdError { get; }

            internal BuildProjectResult(int exitCode, string stdOut, string stdErr)
            {
                ExitCode = exitCode;
                StdOut = stdOut;
                StdError = stdErr;
            }
        }

        /// <summary>
        /// GetBuiltinNoCompress renders this array as a Groovy list for the aaptOptions noCompress
        /// setting, and the launcher and library files then append the streaming-assets list to it.
        /// </summary>
        static internal readonly string[] BuiltinNoCompress = new string[] {".unity3d", ".ress", ".resource", ".obb", ".bundle", AndroidProjectExtensions.UnityExp };

        static internal readonly string LibraryName = kUnityLibrary;
        static internal readonly string GradleName = "Gradle";
        static internal readonly string ManifestName = "Manifest";
        static internal readonly string IntermediateFiles = "IntermediateFiles.txt";
        static internal readonly string Assets = "assets";
        /// <summary>
        /// Path.Combine uses the host separator, so on Windows these constants contain backslashes.
        /// Where Groovy text needs '/', as in GetIL2CppBuildSetup, the code passes them through
        /// ForwardSlashes.
        /// </summary>
        static internal readonly string AssetsBinData = Path.Combine(Assets, "bin", "Data");
        static internal readonly string SrcMainAssets = Path.Combine("src", "main", Assets);
        static internal readonly string SrcMainJniLibs = Path.Combine("src", "main", "jniLibs");
        static internal readonly string LibraryLibs = Path.Combine(LibraryName, "libs");
        static internal readonly string LibrarySrcMain = Path.Combine(LibraryName, "src", "main");
        static internal readonly string LibrarySrcMainAssets = Path.Combine(LibrarySrcMain, Assets);
        static internal readonly string LibrarySrcMainJava = Path.Combine(LibrarySrcMain, "java");
        static internal readonly string LibrarySrcMainCpp = Path.Combine(LibrarySrcMain, "cpp");
        /// <summary>
        /// Resolves to unityLibrary/src/main/jniLibs. ResolvePluginPathInProject places shared
        /// libraries here under an ABI folder, and the IL2CPP Gradle script writes into the same
        /// tree.
        /// </summary>
        static internal readonly string LibrarySrcMainJniLibs = Path.Combine(LibraryName, SrcMainJniLibs);
        static internal readonly string LibrarySrcMainJniStaticLibs = Path.Combine(LibrarySrcMain, "jniStaticLibs");
        /// <summary>
        /// Shared-library symbol files resolve here per ABI. The IL2CPP script moves
        /// libil2cpp.dbg.so here, and the IDE workspace file points its native symbol directory at
        /// this folder.
        /// </summary>
        static internal readonly string LibrarySymbols = Path.Combine(LibraryName, "symbols");
        static internal readonly string SourceDirectoryInPlayerPackage = "Source";
        static internal readonly string GameActivityDirectoryInPlayerPackage = Path.Combine(SourceDirectoryInPlayerPackage, "GameActivity");
        static internal readonly string FramePacingDirectoryInPlayerPackage = Path.Combine(SourceDirectoryInPlayerPackage, "FramePacing");

        static internal readonly string LauncherName = "launcher";
        static internal readonly string LauncherSrcMain = Path.Combine(LauncherName, "src", "main");
        static internal readonly string AndroidManifestFileName = "AndroidManifest.xml";
        static internal readonly string[] AssetPackValidGradleFiles = { "build.gradle", "settings.gradle" };
        static internal readonly string StreamingAssets = "StreamingAssets";
        /// <summary>
        /// Used only when OverrideCMakeIntermdiateDirectory is set, as buildStagingDirectory under
        /// ${unityProjectPath}.
        /// </summary>
        static internal readonly string CMakeBuildStagingDirectory = ".utmp";

        static internal readonly string SourceBuildPlayerFilesAlias = "SourceBuildPlayerFiles";
        static internal readonly string BuildFingerprintFileName = "com.android.games.engine.build_fingerprint";
        /// <summary>
        /// Relative path of the fingerprint file under META-INF, built from
        /// BuildFingerprintFileName.
        /// </summary>
        static internal readonly string BuildFingerprint = Path.Combine("META-INF", BuildFingerprintFileName);

        // Only folder-based:
        static internal readonly string[] SupportedPluginFolderExtensions =
        {
            AndroidProjectExtensions.AndroidLibrary,
            AndroidProjectExtensions.Plugin,
        };

        /// <summary>
        /// The set includes the folder extensions from SupportedPluginFolderExtensions.
        /// IsPluginSupported looks up the lower-cased extension, so entries must be lower-case to
        /// match.
        /// </summary>
        static internal HashSet<string> SupportedPluginExtensions = new HashSet<string>( new string[]
        {
            AndroidProjectExtensions.Java,
            AndroidProjectExtensions.Kotlin,
            AndroidProjectExtensions.Jar,
            AndroidProjectExtensions.AAR,
            AndroidProjectExtensions.SharedLibrary,
            ".cpp",
            ".cc",
            ".c",
            ".h",
            ".hpp",
            AndroidProjectExtensions.StaticLibrary,
            ".dll"
        }.Concat(SupportedPluginFolderExtensions)
        );

        /// <summary>
        /// GetGradlePropertiesEntries writes this as the first properties line, giving
        /// "unityTemplateVersion=9".
        /// </summary>
        static internal int TemplateVersion => 9;

        static internal string TemplateVersionPrefix => "unityTemplateVersion=";

        protected string ProjectOutputPath { get; }
        protected string ArtifactsPath { get; }
        protected string ArtifactsGradlePath => Path.Combine(ArtifactsPath, GradleName);
        protected AndroidGradleProjectCreateInfo CreateInfo { get; }
        const string kUnityRootPath = "\"${unityRootPath}\"";
        /// <summary>
        /// When installing into the builds folder there is a single configuration named after
        /// CreateInfo.BuildType, such as "Release"; otherwise there are both "Debug" and "Release".
        /// This property drives configuration names, dependencies and build types for source
        /// builds.
        /// </summary>
        protected string[] SimpleConfigs => CreateInfo.InstallIntoBuildsFolder ? new string[] { CreateInfo.BuildType.ToString() } : new string[] { "Debug", "Release" };

        /// <summary>
        /// Used by ResolvePluginPathInProject when a native library is resolved with the enum's
        /// default architecture value.
        /// </summary>
        static internal AndroidArchitecture NativeLibraryCPUFallback => AndroidArchitecture.ARMv7;

        /// <summary>
        /// ArtifactsPath is read with ?., so a null createInfo does not throw here, but every
        /// generator dereferences CreateInfo afterwards.
        /// </summary>
        internal AndroidProjectGradle(string outputPath, AndroidGradleProjectCreateInfo createInfo, IReadOnlyList<AndroidTargetDeviceType> deviceTypes)
        {
            ProjectOutputPath = outputPath;
            ArtifactsPath = createInfo?.ArtifactsPath;
            CreateInfo = createInfo;
            m_DeviceTypes = deviceTypes;
        }

        void CreateABIs()
        {
            // Called from InitGenerateFiles, so each GenerateFileContents call rebuilds the list
            // from m_DeviceTypes.
            m_ABIs = new List<string>(m_DeviceTypes.Select(d => d.ABI));
        }

        /// <summary>
        /// The base class writes the Gradle project straight into the output path. Subclasses can
        /// move it, and every ResolveProjectPath result and the workspace path follow.
        /// </summary>
        virtual protected string GradleProjectPath => ProjectOutputPath;

        virtual protected string ResolveArtifactsPath(string path)
        {
            // Staging location <ArtifactsPath>/Gradle/<path>. The generated build.gradle, settings
            // and property files and the library build files are keyed here rather than in the
            // project folder.
            return Path.Combine(ArtifactsGradlePath, path);
        }

        virtual protected string ResolveProjectPath(string path)
        {
            // Files keyed here go straight into the project folder: CMake sources and lists, the
            // wrapper properties and asset-pack build files. The IDE workspace also lives under
            // GradleProjectPath but is built by combining with it directly.
            return Path.Combine(GradleProjectPath, path);
        }

        public string ProjectLevelBuildGradleIntermediatePath => ResolveArtifactsPath(ProjectLevelBuildGradleRelativePath);
        public string UnityLibraryGradleIntermediatePath => ResolveArtifactsPath(UnityLibraryBuildGradleRelativePath);
        public string LauncherBuildGradleIntermediatePath => ResolveArtifactsPath(LauncherBuildGradleRelativePath);
        public string SettingsGradleIntermediatePath => ResolveArtifactsPath(GradleSettingsRelativePath);
        public string GradlePropertiesIntermediatePath => ResolveArtifactsPath(GradlePropertiesRelativePath);
        public string GradlePropertiesPath => ResolveProjectPath(GradlePropertiesRelativePath);
        public string LocalPropertiesIntermediatePath => ResolveArtifactsPath(LocalPropertiesRelativePath);
        string UnityProguardIntermediatePath => ResolveArtifactsPath(UnityProguardRelativePath);
        /// <summary>
        /// Always written, with its content taken only from CreateInfo.GradleVersion.
        /// </summary>
        string GradleWrapperPropertiesPath => ResolveProjectPath("gradle/wrapper/gradle-wrapper.properties");

        string CMakeLists => "CMakeLists.txt";

        string ExternalSourcePath => Path.Combine(CreateInfo.PlayerPackage, SourceDirectoryInPlayerPackage);

        NPath GameActivitySourcePath => CreateInfo.PlayerPackage.ToNPath().Combine(GameActivityDirectoryInPlayerPackage);
        string GameActivityCMakeListsPath => Path.Combine(LibrarySrcMainCpp, "GameActivity", CMakeLists);

        protected NPath[] GatherExternalSourceFiles(NPath sourceFilesPath)
        {
            // Collects .cpp, .c, .h and .txt files from the source folder and drops any
            // readme.txt, compared case-insensitively. Other .txt files such as CMakeLists.txt are
            // kept.
            return sourceFilesPath.Files(new[] { "cpp", "c", "h", "txt" }).Where(f => !f.FileName.Equals("readme.txt", StringComparison.InvariantCultureIgnoreCase)).ToArray();
        }

        protected NPath[] GatherCopyableExternalSourceFiles(NPath[] sourceFilesPaths)
        {
            // In builds installed into the builds folder nothing is copied, because
            // GenerateTopLevelCMakeLists points CMake at the engine source tree through
            // UNITY_ROOT_DIRECTORY instead.
            if (CreateInfo.InstallIntoBuildsFolder) return Array.Empty<NPath>();

            // Otherwise it returns a new array holding the same paths.
            return new List<NPath>(sourceFilesPaths).ToArray();
        }

        protected NPath[] GameActivitySourceFiles => GatherExternalSourceFiles(GameActivitySourcePath);
        /// <summary>
        /// Each read of these properties scans the player package again. GenerateFileContents and
        /// GetTargetFiles both read them, so they see the folder contents at their own call times.
        /// </summary>
        protected NPath[] GameActivityCopyableFiles => GatherCopyableExternalSourceFiles(GameActivitySourceFiles);

        NPath FramePacingSourcePath => CreateInfo.PlayerPackage.ToNPath().Combine(FramePacingDirectoryInPlayerPackage);
        string FramePacingCMakeListsPath => Path.Combine(LibrarySrcMainCpp, "FramePacing", CMakeLists);

        protected NPath[] FramePacingSourceFiles => GatherExternalSourceFiles(FramePacingSourcePath);
        protected NPath[] FramePacingCopyableFiles => GatherCopyableExternalSourceFiles(FramePacingSourceFiles);

        public static string LauncherManifestRelativePath => Path.Combine(LauncherSrcMain, AndroidManifestFileName);
        public static string LibraryManifestRelativePath => Path.Combine(LibrarySrcMain, AndroidManifestFileName);
        public static string ProjectLevelBuildGradleRelativePath => "build.gradle";
        public static string UnityLibraryBuildGradleRelativePath => $"{LibraryName}/build.gradle";
        public static string LauncherBuildGradleRelativePath => $"{LauncherName}/build.gradle";
        public static string GradleSettingsRelativePath => "settings.gradle";
        public static string GradlePropertiesRelativePath => "gradle.properties";
        public static string LocalPropertiesRelativePath => "local.properties";
        public static string UnityProguardRelativePath => $"{LibraryName}/proguard-unity.txt";
        public static string UserProguardRelativePath => $"{LibraryName}/proguard-user.txt";

        protected NPath GameActivityDestinationPath => LibrarySrcMainCpp.ToNPath().Combine("GameActivity");
        protected NPath FramePacingDestinationPath => LibrarySrcMainCpp.ToNPath().Combine("FramePacing");
        /// <summary>
        /// This is unityLibrary/src/main/cpp. The top-level CMakeLists.txt goes here, and
        /// GetExternalSources points Gradle at it relative to the unityLibrary module.
        /// </summary>
        NPath TopLevelCMakeListsPath => LibrarySrcMainCpp.ToNPath();

        bool UsingAndroidXDependencies()
        {
            // True when GameActivity is among the entry flags or optimized frame pacing is on. It
            // adds the AndroidX-based dependencies and the android.useAndroidX=true property.
            return CreateInfo.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity) || CreateInfo.UseOptimizedFramePacing;
        }

        /// <summary>
        /// Callers reach this only after checking that neither GameActivity nor frame pacing is in
        /// use. It throws unless the entry is exactly Activity, and it returns true only for builds
        /// installed into the builds folder.
        /// </summary>
        bool UsingCMakeListsForActivity()
        {
            if (CreateInfo.ApplicationEntry != AndroidApplicationEntry.Activity)
                throw new Exception($"Expected application entry to be only {AndroidApplicationEntry.Activity}");

            return CreateInfo.InstallIntoBuildsFolder;
        }

        /// <summary>
        /// Runs in a fixed order. The minify flags are set before the dictionary reads them, and
        /// the dictionary exists before the Add* helpers append DEPS, BUILD_SCRIPT_DEPS and
        /// APPLY_PLUGINS or set SPLITS, SIGN, SIGNCONFIG, PACKAGING_OPTIONS and
        /// GOOGLE_PLAY_DEPENDENCIES. GetExternalSources and GetIL2CppBuildSetup run while the
        /// dictionary is being built, so their exceptions surface here.
        /// </summary>
        void InitGenerateFiles()
        {
            CreateABIs();

            // Bit 0x2 turns on release minification and bit 0x4 turns on debug minification. For
            // example, Minify = 6 sets both, and Minify = 2 sets release only.
            m_MinifyRelease = (CreateInfo.Minify & 2) > 0;
            m_MinifyDebug = (CreateInfo.Minify & 4) > 0;
            var userProguardPath = string.Empty;

            // Yields text such as ", 'proguard-user.txt'", built from the file name only. It is
            // appended after the proguard file list in templates and in SetupBuildVariants; with
            // no user file it stays empty.
            if (!string.IsNullOrEmpty(CreateInfo.ProguardUserPath))
                userProguardPath = ", '" + Path.GetFileName(CreateInfo.ProguardUserPath) + "'";

            // Keys that are never set, such as SPLITS when per-CPU APKs are off, are absent.
            // TemplateReplace then removes those tokens from the output.
            m_GradleTemplateValues = new Dictionary<string, string>
            {
                { "BUILDTOOLS", CreateInfo.BuildTools },
                { "BUILTIN_NOCOMPRESS", GetBuiltinNoCompress() },
                { "APIVERSION", GetCompileSdkVersion().ToString() },
                { "MINSDKVERSION", CreateInfo.MinSDKVersion.ToString() },
                { "TARGETSDKVERSION", CreateInfo.TargetSDKVersion.ToString() },
                { "APPLICATIONID", CreateInfo.PackageName },
                { "ABIFILTERS", CreateInfo.BuildApkPerCpuArchitecture ? "" : string.Join(", ", m_ABIs.Select(a => "'" + a + "'").ToArray()) },
                { "VERSIONCODE", CreateInfo.VersionCode.ToString() },
                { "VERSIONNAME", CreateInfo.VersionName },
                { "MINIFY_RELEASE", m_MinifyRelease ? "true" : "false" },
                { "MINIFY_DEBUG", m_MinifyDebug ? "true" : "false" },
                { "USER_PROGUARD", userProguardPath },
                { "DEFAULT_CONFIG_SETUP", GetDefaultConfigSetup() },
                { "PATH_STAGINGAREA", "" }, // empty as we don't use it
                { "NAMESPACE", CreateInfo.PackageName },
                { "PATH_BUILDTOOLS", CreateInfo.PlayerPackageTools },
                { "APPLY_PLUGINS", "" },
                { "BUILD_SCRIPT_DEPS", "" },
                { "ARTIFACTORYREPOSITORY", GetArtifactoryRepository()},
                { "EXTERNAL_SOURCES", GetExternalSources() },
                { "IL_CPP_BUILD_SETUP", GetIL2CppBuildSetup() },
                { "DEPS", "" },
                { "DIR_UNITYPROJECT", CreateInfo.UnityProjectPath },
                { "NDKPATH", CreateInfo.AndroidNDKPath.Replace("\\", "\\\\") },
            };

            if (CreateInfo.AssetPacks != null)
            {
                // For packs A and B, the join gives A", ":B, so the token holds assetPacks =
                // [":A", ":B"]. When AssetPacks is null the key is not set and the token is
                // removed.
                var assetPacksString = string.Join("\", \":", CreateInfo.AssetPacks.Select(p => p.Name));
                m_GradleTemplateValues["PLAY_ASSET_PACKS"] = $"\n\n    assetPacks = [\":{assetPacksString}\"]";
            }

            // DEPS first receives the library and AAR lines, then AddDependencies appends the
            // plain dependency list after them.
            AddAndroidLibraryDependenciesForTemplate();
            AddKotlinPlugins();
            AddDependencies();

            if (CreateInfo.BuildApkPerCpuArchitecture)
                AddSplits();

            AddSigningInfo();
            AddPackagingOptions();
            if (CreateInfo.ReportGooglePlayAppDependencies)
                AddGooglePlayDependencies();
        }

        string GetBuiltinNoCompress()
        {
            // For example, the output starts ['.unity3d', '.ress', ... and keeps the array's
            // order.
            var s = BuiltinNoCompress.Select(s => "'" + s + "'");
            return "[" + String.Join(", ", s) + "]";
        }

        int GetCompileSdkVersion()
        {
            // The compile SDK is never below 30. A target of 29 compiles against 30, and a target
            // of 33 compiles against 33.
            int minSdkVersion = 30;
            return Math.Max(minSdkVersion, CreateInfo.TargetSDKVersion);
        }

        string GetDefaultConfigSetup()
        {
            // Empty unless GameActivity or frame pacing needs CMake. The returned block is
            // indented to sit inside defaultConfig in a template.
            if (!CreateInfo.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity) && !CreateInfo.UseOptimizedFramePacing)
                return string.Empty;

            var builder = new StringBuilder();
            builder.AppendLine("        externalNativeBuild {");
            builder.AppendLine("            cmake {");
            builder.AppendLine("                arguments " + CombinedCMakeArguments());
            builder.AppendLine("            }");
            builder.AppendLine("        }");

            return builder.ToString();
        }

        IEnumerable<string> GetCMakeArguments()
        {
            // ${projectDir} and ${unityRootPath} are not expanded here. They are left for Gradle
            // to interpolate, which works because CombinedCMakeArguments wraps each one in double
            // quotes.
            yield return "-DBUILD_GRADLE_DIRECTORY=${projectDir}";
            yield return "-DANDROID_STL=c++_shared";

            // Only builds installed into the builds folder pass the engine root, which
            // GenerateTopLevelCMakeLists uses in its add_subdirectory paths.
            if (CreateInfo.InstallIntoBuildsFolder)
                yield return "-DUNITY_ROOT_DIRECTORY=${unityRootPath}";
        }

        string CombinedCMakeArguments()
        {
            // For a normal build this gives "-DBUILD_GRADLE_DIRECTORY=${projectDir}",
            // "-DANDROID_STL=c++_shared".
            return string.Join(", ", GetCMakeArguments().Select(x => @"""" + x + @"""").ToArray());
        }

        /// <summary>
        /// Returns absolute or output-rooted paths mapped to text, and the caller writes them.
        /// GetTargetFiles must name the same paths, so an output added here also needs an entry
        /// there.
        /// </summary>
        virtual public Dictionary<string, string> GenerateFileContents()
        {
            InitGenerateFiles();

            var files = new Dictionary<string, string>();

            if (CreateInfo.InstallIntoBuildsFolder)
            {
                // This runs before the templates below, so the SOURCE_BUILD_SETUP and
                // LAUNCHER_SOURCE_BUILD_SETUP tokens already hold text when TemplateReplace reads
                // them.
                AddSourceBuildInformation(files);
                AddAndroidStudioFiles(files);
            }

            // Collects one relative ".xml" name per line for each file built from the object
            // model. Files from user templates are not listed, and the text ends up in
            // IntermediateFiles.txt.
            var gradleFilesWritten = new StringBuilder();

            // Project level Gradle build file
            if (CreateInfo.ProjectLevelBuildGradleTemplatePath != null)
            {
                // Template mode writes only the filled text and no .xml companion. GetTargetFiles
                // applies the same rule.
                files[ProjectLevelBuildGradleIntermediatePath] = TemplateReplace(CreateInfo.ProjectLevelBuildGradleTemplatePath.ToNPath().ReadAllText(), m_GradleTemplateValues);
            }
            else
            {
                var prjBuildGradle = GenerateBaseBuildGradle();
                files[ProjectLevelBuildGradleIntermediatePath] = prjBuildGradle.ToString();
                // The .xml companion is written next to the text file, using the same relative
                // path plus ".xml".
                files[Path.Combine(ArtifactsGradlePath, $"{ProjectLevelBuildGradleRelativePath}.xml")] = AndroidGradleFileUtils.SerializeToXml(prjBuildGradle);
                gradleFilesWritten.AppendLine($"{AndroidProjectGradle.ProjectLevelBuildGradleRelativePath}.xml");
            }

            // Unity Library - Gradle build file
            if (CreateInfo.UnityLibraryBuildGradleTemplatePath != null)
            {
                files[UnityLibraryGradleIntermediatePath] = TemplateReplace(CreateInfo.UnityLibraryBuildGradleTemplatePath.ToNPath().ReadAllText(), m_GradleTemplateValues);
            }
            else
            {
                var unityBuildGradle = GenerateUnityLibraryBuildGradle();
                // Source-build additions apply only to the generated file; a user template gets
                // them through its tokens instead.
                if (CreateInfo.InstallIntoBuildsFolder)
                    AddSourceBuildInfoLibrary(unityBuildGradle);
                files[UnityLibraryGradleIntermediatePath] = unityBuildGradle.ToString();
                files[Path.Combine(ArtifactsGradlePath, $"{UnityLibraryBuildGradleRelativePath}.xml")] = AndroidGradleFileUtils.SerializeToXml(unityBuildGradle);
                gradleFilesWritten.AppendLine($"{AndroidProjectGradle.UnityLibraryBuildGradleRelativePath}.xml");
            }

            // Launcher - Gradle build file
            if (CreateInfo.LauncherBuildGradleTemplatePath != null)
            {
                files[LauncherBuildGradleIntermediatePath] = TemplateReplace(CreateInfo.LauncherBuildGradleTemplatePath.ToNPath().ReadAllText(), m_GradleTemplateValues);
            }
            else
            {
                var launcherBuildGradle = GenerateLauncherBuildGradle();
                if (CreateInfo.InstallIntoBuildsFolder)
                    AddSourceBuildInfoLauncher(launcherBuildGradle);
                files[LauncherBuildGradleIntermediatePath] = launcherBuildGradle.ToString();
                files[Path.Combine(ArtifactsGradlePath, $"{LauncherBuildGradleRelativePath}.xml")] = AndroidGradleFileUtils.SerializeToXml(launcherBuildGradle);
                gradleFilesWritten.AppendLine($"{AndroidProjectGradle.LauncherBuildGradleRelativePath}.xml");
            }

            // Local properties
            if (CreateInfo.LocalPropertiesRelativePath != null)
            {
                // The choice depends on CreateInfo.LocalPropertiesRelativePath rather than a
                // template path, and no file is read. Both branches produce the same sdk.dir line,
                // but only the else branch adds the .xml companion.
                files[LocalPropertiesIntermediatePath] = GenerateLocalPropertiesFile();
            }
            else
            {
                var localProperties = GenerateLocalProperties();
                files[LocalPropertiesIntermediatePath] = localProperties.ToString();
                files[Path.Combine(ArtifactsGradlePath, $"{LocalPropertiesRelativePath}.xml")] = AndroidGradleFileUtils.SerializeToXml(localProperties);
                gradleFilesWritten.AppendLine($"{AndroidProjectGradle.LocalPropertiesRelativePath}.xml");
            }

            // Gradle Properties
            if (CreateInfo.GradlePropertiesTemplatePath != null)
            {
                // A properties template is filled from its own small dictionary. Tokens that
                // appear only in m_GradleTemplateValues are removed, not filled.
                files[GradlePropertiesIntermediatePath] = GenerateGradleProperties(CreateInfo.GradlePropertiesTemplatePath.ToNPath().ReadAllText());
            }
            else
            {
                var gradleProperties = GenerateGradleProperties();
                files[GradlePropertiesIntermediatePath] = gradleProperties.ToString();
                files[Path.Combine(ArtifactsGradlePath, $"{GradlePropertiesRelativePath}.xml")] = AndroidGradleFileUtils.SerializeToXml(gradleProperties);
                gradleFilesWritten.AppendLine($"{AndroidProjectGradle.GradlePropertiesRelativePath}.xml");
            }

            // Settings.gradle
            if (CreateInfo.SettingsTemplatePath != null)
            {
                // This call also writes LIBSDKTARGET into the shared dictionary, and
                // SetupExtraForAndroidLibraries later reads that key when it fills the library
                // template.
                files[SettingsGradleIntermediatePath] = GenerateSettingsFile(CreateInfo.SettingsTemplatePath.ToNPath().ReadAllText());
            }
            else
            {
                var settingsGradle = GenerateGradleSettings();
                files[SettingsGradleIntermediatePath] = settingsGradle.ToString();
                files[Path.Combine(ArtifactsGradlePath, $"{GradleSettingsRelativePath}.xml")] = AndroidGradleFileUtils.SerializeToXml(settingsGradle);
                gradleFilesWritten.AppendLine($"{AndroidProjectGradle.GradleSettingsRelativePath}.xml");
            }

            // GetTargetFiles repeats this decision tree, so both lists match for each combination
            // of the two features.
            if (CreateInfo.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity) || CreateInfo.UseOptimizedFramePacing)
            {
                var cmakeDirectories = new List<string>();

                // setup Game Activity or dummy Game Activity CMakeLists
                if (CreateInfo.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity))
                {
                    foreach (var file in GameActivityCopyableFiles)
                    {
                        var destinationPath = GameActivityDestinationPath.Combine(file.FileName);
                        // Keyed by file name only, under unityLibrary/src/main/cpp/GameActivity.
                        // In builds installed into the builds folder the copy list is empty, so
                        // nothing is written here.
                        files[ResolveProjectPath(destinationPath.ToString())] = file.ReadAllText();
                    }

                    cmakeDirectories.Add("GameActivity");
                }
                else
                {
                    // Writes a placeholder CMakeLists at the GameActivity location, a path
                    // GetTargetFiles also lists.
                    files[ResolveProjectPath(GameActivityCMakeListsPath)] = @"# Empty since GameActivity is disabled";
                }

                // setup Frame Pacing or dummy Frame Pacing CMakeLists
                if (CreateInfo.UseOptimizedFramePacing)
                {
                    foreach (var file in FramePacingCopyableFiles)
                    {
                        var destinationPath = FramePacingDestinationPath.Combine(file.FileName);
                        files[ResolveProjectPath(destinationPath.ToString())] = file.ReadAllText();
                    }

                    cmakeDirectories.Add("FramePacing");
                }
                else
                {
                    files[ResolveProjectPath(FramePacingCMakeListsPath)] = @"# Empty since Optmized Frame Pacing is disabled";
                }

                // setup Top Level CMakeLists.txt
                var topLevelCMakeListsPath = TopLevelCMakeListsPath.Combine(CMakeLists);
                // Only the directories added above become add_subdirectory entries. For example,
                // with frame pacing only, the top file adds FramePacing.
                files[ResolveProjectPath(topLevelCMakeListsPath.ToString())] = GenerateTopLevelCMakeLists(cmakeDirectories);
            }
            // setup dummy Top Level CMakeLists.txt
            else if (UsingCMakeListsForActivity())
            {
                var topLevelCMakeListsPath = TopLevelCMakeListsPath.Combine(CMakeLists);
                files[ResolveProjectPath(topLevelCMakeListsPath.ToString())] = "# Dummy Top CMakeLists.txt";
            }

            // Template mode is chosen by whether GradleLibraryTemplatePath is set. Libraries that
            // already have their own build.gradle are skipped inside.
            SetupExtraForAndroidLibraries(files, CreateInfo.GradleLibraryTemplatePath != null);
            // Writes nothing when AssetPacks is null or when no pack has CreateGradleFile set.
            SetupAssetPacks(files);

            // The proguard template is read unconditionally, so UnityProguardTemplatePath must
            // name a readable file for every export.
            files[UnityProguardIntermediatePath] = GenerateUnityProguardFile(CreateInfo.UnityProguardTemplatePath.ToNPath().ReadAllText());
            files[GradleWrapperPropertiesPath] = GenerateGradleWrapperPropertiesFile();
            // For a build without any templates this holds six lines, such as build.gradle.xml and
            // unityLibrary/build.gradle.xml.
            files[Path.Combine(ArtifactsPath, IntermediateFiles)] = gradleFilesWritten.ToString();

            return files;
        }

        /// <summary>
        /// The application module depends on the unityLibrary project. It carries the app id,
        /// version, signing, packaging, splits, asset packs and bundle settings.
        /// </summary>
        ModuleBuildGradleFile GenerateLauncherBuildGradle()
        {
            ModuleBuildGradleFile launcherBuildGradle = new ModuleBuildGradleFile();
            launcherBuildGradle.ApplyPluginList.AddPluginByName("com.android.application");
            launcherBuildGradle.Dependencies.AddDependencyImplementationProject("unityLibrary");
            launcherBuildGradle.Dependencies.AddElementDependency(launcherBuildGradle.ApplyPluginList);

            var android = launcherBuildGradle.Android;
            android.Namespace.Set(CreateInfo.PackageName);

            {
                // Backslashes are doubled here for the same reason as the NDKPATH token.
                android.NdkPath.Set(CreateInfo.AndroidNDKPath.Replace("\\", "\\\\"));
                android.CompileSdkVersion.Set((uint)GetCompileSdkVersion());
                android.BuildToolsVersion.Set(CreateInfo.BuildTools);
                launcherBuildGradle.Android.AddElementDependency(launcherBuildGradle.ApplyPluginList);

                var compileOptions = android.CompileOptions;
                compileOptions.SourceCompatibility.Set(JavaVersion.Version_11);
                compileOptions.TargetCompatibility.Set(JavaVersion.Version_11);
                //end of CompileOptions

                var defaultConfig = android.DefaultConfig;
                {
                    defaultConfig.MinSdkVersion.Set((uint)CreateInfo.MinSDKVersion);
                    defaultConfig.TargetSdkVersion.Set((uint)CreateInfo.TargetSDKVersion);
                    defaultConfig.ApplicationId.Set(CreateInfo.PackageName);
                    // With per-CPU APKs the splits block lists the ABIs instead of this filter.
                    if (!CreateInfo.BuildApkPerCpuArchitecture)
                        defaultConfig.Ndk.AbiFilters.Set(m_ABIs.ToArray());
                    defaultConfig.VersionCode.Set((uint)CreateInfo.VersionCode);
                    defaultConfig.VersionName.Set(CreateInfo.VersionName);
                }
                //end of DefaultConfig

                android.LintOptions.AbortOnError.Set(false);
                // SetRaw keeps the Groovy expression as written. The built-in list is joined with
                // the unityStreamingAssets property from gradle.properties, split on ", ".
                android.AaptOptions.NoCompress.SetRaw(GetBuiltinNoCompress() + " + unityStreamingAssets.tokenize(', ')", AssignType.Equals);
                android.AaptOptions.IgnoreAssetsPattern.Set("!.svn:!.git:!.ds_store:!*.scc:!CVS:!thumbs.db:!picasa.ini:!*~");

                {
                    var buildTypeDebug = launcherBuildGradle.Android.BuildTypes.AddBuildTypeByName("debug");
                    buildTypeDebug.MinifyEnabled.Set(m_MinifyDebug);
                    buildTypeDebug.ProguardFiles.SetRaw("getDefaultProguardFile('proguard-android.txt')");
                    buildTypeDebug.JniDebuggable.Set(true);

                    var buildTypeRelease = launcherBuildGradle.Android.BuildTypes.AddBuildTypeByName("release");
                    buildTypeRelease.MinifyEnabled.Set(m_MinifyRelease);
                    buildTypeRelease.ProguardFiles.SetRaw("getDefaultProguardFile('proguard-android.txt')");
                    // Both build types share one signing config: debug without a custom keystore,
                    // release with one. AddSignConfigs defines the release config only in the
                    // custom case.
                    if (!CreateInfo.UseCustomKeystore)
                    {
                        buildTypeDebug.SigningConfig.Set("signingConfigs.debug");
                        buildTypeRelease.SigningConfig.Set("signingConfigs.debug");
                    }
                    else
                    {
                        buildTypeDebug.SigningConfig.Set("signingConfigs.release");
                        buildTypeRelease.SigningConfig.Set("signingConfigs.release");
                    }
                }

                //end of BuildType

            }
            //end of Android node

            AddSignConfigs(launcherBuildGradle);
            AddPackagingOptions(launcherBuildGradle.Android);

            if (CreateInfo.AssetPacks != null)
                android.AssetPacks.Set(CreateInfo.AssetPacks.Select(p => ":" + p.Name).ToArray());

            if (CreateInfo.BuildApkPerCpuArchitecture)
                AddSplits(launcherBuildGradle);

            // Language and density splits are turned off, while ABI and texture splits are turned
            // on for the bundle.
            var bundle = new Bundle();

            bundle.Language.EnableSplit.Set(false);
            bundle.Density.EnableSplit.Set(false);
            bundle.Abi.EnableSplit.Set(true);

            bundle.Texture.EnableSplit.Set(true);

            android.AddElement(bundle);

            if (CreateInfo.ReportGooglePlayAppDependencies)
            {
                var components = android.AndroidComponents;
                // Adds dependencies.pb and app-metadata.properties as bundle metadata under
                // "com.unity". AddGooglePlayDependencies gives the same hook in template text.
                components.AddMetadataFilesToBundleConfig("com.unity",
                    new List<string> { "dependencies.pb", "app-metadata.properties" });
            }

            return launcherBuildGradle;
        }

        /// <summary>
        /// The engine library module. It takes local jars from libs, the plain dependencies, Kotlin
        /// support, and library and AAR references, and adds the optional CMake and IL2CPP blocks.
        /// </summary>
        ModuleBuildGradleFile GenerateUnityLibraryBuildGradle()
        {
            ModuleBuildGradleFile unityLibraryBuildGradle = new ModuleBuildGradleFile();
            var element = unityLibraryBuildGradle.ApplyPluginList.AddPluginByName("com.android.library");
            unityLibraryBuildGradle.Dependencies.AddDependencyImplementationFileTree("libs", new string[] { "*.jar" });
            unityLibraryBuildGradle.Dependencies.AddElementDependency(unityLibraryBuildGradle.ApplyPluginList);

            // Dependencies are added in order: plain dependencies, then the Kotlin stdlib, then
            // library and AAR references.
            AddDependencies(unityLibraryBuildGradle.Dependencies);
            AddKotlinPluginsDependencies(unityLibraryBuildGradle, element);
            AddAndroidLibraryDependencies(unityLibraryBuildGradle.Dependencies);

            var android = unityLibraryBuildGradle.Android;
            
            android.NdkPath.Set(CreateInfo.AndroidNDKPath.Replace("\\", "\\\\"));
            // The namespace is fixed to com.unity3d.player and does not depend on PackageName,
            // unlike the launcher.
            android.Namespace.Set("com.unity3d.player");
            android.CompileSdkVersion.Set((uint)GetCompileSdkVersion());
            android.BuildToolsVersion.Set(CreateInfo.BuildTools);
            android.AddElementDependency(unityLibraryBuildGradle.ApplyPluginList);

            var compileOptions = android.CompileOptions;
            compileOptions.SourceCompatibility.Set(JavaVersion.Version_11);
            compileOptions.TargetCompatibility.Set(JavaVersion.Version_11);
            //end of CompileOptions

            var defaultConfig = android.DefaultConfig;
            defaultConfig.MinSdkVersion.Set((uint)CreateInfo.MinSDKVersion);
            defaultConfig.TargetSdkVersion.Set((uint)CreateInfo.TargetSDKVersion);

            if (CreateInfo.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity) || CreateInfo.UseOptimizedFramePacing)
            {
                var externalNativeBuild = new ExternalNativeBuild();
                // Uses the same arguments as the template's DEFAULT_CONFIG_SETUP, but passes them
                // as an array.
                externalNativeBuild.Cmake.Arguments.Set(GetCMakeArguments().ToArray());

                defaultConfig.AddElement(externalNativeBuild);
            }

            // Consumer proguard files always include proguard-unity.txt, plus the user file name
            // when one is given. SetupBuildVariants later reads this list back for the library's
            // build types.
            List<string> proguardFileStrs = new List<string>();
            proguardFileStrs.Add("proguard-unity.txt");

            if (!string.IsNullOrEmpty(CreateInfo.ProguardUserPath))
                proguardFileStrs.Add(Path.GetFileName(CreateInfo.ProguardUserPath));

            if (!CreateInfo.BuildApkPerCpuArchitecture)
                defaultConfig.Ndk.AbiFilters.Set(m_ABIs.ToArray());

            defaultConfig.VersionCode.Set((uint)CreateInfo.VersionCode);
            defaultConfig.VersionName.Set(CreateInfo.VersionName);
            defaultConfig.ConsumerProguardFiles.Set(proguardFileStrs.ToArray());

            android.LintOptions.AbortOnError.Set(false);
            android.AaptOptions.NoCompress.SetRaw(GetBuiltinNoCompress() + " + unityStreamingAssets.tokenize(', ')", AssignType.Equals);
            android.AaptOptions.IgnoreAssetsPattern.Set("!.svn:!.git:!.ds_store:!*.scc:!CVS:!thumbs.db:!picasa.ini:!*~");

            AddPackagingOptions(unityLibraryBuildGradle.Android);

            // Each raw block is added only when its generator returns text. The IL2CPP block is
            // added before the external-sources block.
            var externalSources = GetIL2CppBuildSetup();
            if (!string.IsNullOrEmpty(externalSources))
                unityLibraryBuildGradle.AddElement(new Element(externalSources));

            externalSources = GetExternalSources();
            if (!string.IsNullOrEmpty(externalSources))
                unityLibraryBuildGradle.AddElement(new Element(externalSources));

            return unityLibraryBuildGradle;
        }

        /// <summary>
        /// The root file declares the Android plugins with apply false, plus Kotlin only when
        /// Kotlin sources exist, and a clean task. The leading comment elements appear as comments
        /// in the output.
        /// </summary>
        ProjectLevelBuildGradleFile GenerateBaseBuildGradle()
        {
            ProjectLevelBuildGradleFile prjBuildGradle = new ProjectLevelBuildGradleFile();

            prjBuildGradle.Plugins.AddElement(new Element("// If you are changing the Android Gradle Plugin version, make sure it is compatible with the Gradle version preinstalled with Unity"));
            prjBuildGradle.Plugins.AddElement(new Element("// See which Gradle version is preinstalled with Unity here https://docs.example/Manual/android-gradle-overview.html"));
            prjBuildGradle.Plugins.AddElement(new Element("// See official Gradle and Android Gradle Plugin compatibility table here https://developer.android.com/studio/releases/gradle-plugin#updating-gradle"));
            prjBuildGradle.Plugins.AddElement(new Element("// To specify a custom Gradle version in Unity, go do \"Preferences > External Tools\", uncheck \"Gradle Installed with Unity (recommended)\" and specify a path to a custom Gradle version"));

            prjBuildGradle.Plugins.AddPlugin("com.android.application", "7.3.1", false);
            prjBuildGradle.Plugins.AddPlugin("com.android.library", "7.3.1", false);
            // KotlinSourcePaths is read with .Count, so it must be non-null.
            if (CreateInfo.KotlinSourcePaths.Count > 0)
                prjBuildGradle.Plugins.AddPlugin("org.jetbrains.kotlin.android", kKotlinVersion, false);

            var block = new Block("task clean(type: Delete)");
            block.AddElement(new Element("delete rootProject.buildDir"));
            prjBuildGradle.AddElement(block);

            return prjBuildGradle;
        }

        static List<Block> GetArtifactoryRepositories()
        {
            // The repository blocks are added only when UNITY_THISISABUILDMACHINE is exactly "1".
            if (Environment.GetEnvironmentVariable("UNITY_THISISABUILDMACHINE") == "1")
            {
                // Each call creates new Block instances, so the two repository lists in
                // GenerateGradleSettings get separate objects.
                var list = new List<Block>();
                list.Add(new Block("maven", "url '" + kGoogleArtifactoryRepositoryURL + "'"));
                list.Add(new Block("maven", "url '" + kJcenterArtifactoryRepositoryURL + "'"));
                return list;
            }

            // Callers treat null as "no extra repositories".
            return null;
        }

        /// <summary>
        /// Lists every path that GenerateFileContents writes, in a form that needs no file content,
        /// following the same template and feature choices. It also stores
        /// AdditionalLibrariesRelativePaths on CreateInfo as a side effect.
        /// </summary>
        public virtual IReadOnlyList<string> GetTargetFiles()
        {
            var files = new List<string>();

            // IntermediateFiles.txt is listed even when every file comes from a template, in which
            // case it is written with empty content.
            files.Add(Path.Combine(ArtifactsPath, AndroidProjectGradle.IntermediateFiles));

            if (CreateInfo.InstallIntoBuildsFolder)
                files.AddRange(GetSourceBuildTargetFiles());

            files.AddRange(new string[]
            {
                ProjectLevelBuildGradleIntermediatePath,
                UnityLibraryGradleIntermediatePath,
                LauncherBuildGradleIntermediatePath,
                GradlePropertiesIntermediatePath,
                LocalPropertiesIntermediatePath,
                SettingsGradleIntermediatePath
            }
            );

            // Each .xml companion is expected only when its file is generated rather than filled
            // from a template, matching GenerateFileContents.
            if (CreateInfo.LauncherBuildGradleTemplatePath == null)
                files.Add(Path.Combine(ArtifactsGradlePath, $"{LauncherBuildGradleRelativePath}.xml"));

            if (CreateInfo.UnityLibraryBuildGradleTemplatePath == null)
                files.Add(Path.Combine(ArtifactsGradlePath, $"{UnityLibraryBuildGradleRelativePath}.xml"));

            if (CreateInfo.ProjectLevelBuildGradleTemplatePath == null)
                files.Add(Path.Combine(ArtifactsGradlePath, $"{ProjectLevelBuildGradleRelativePath}.xml"));

            if (CreateInfo.SettingsTemplatePath == null)
                files.Add(Path.Combine(ArtifactsGradlePath, $"{GradleSettingsRelativePath}.xml"));

            if (CreateInfo.GradlePropertiesTemplatePath == null)
                files.Add(Path.Combine(ArtifactsGradlePath, $"{GradlePropertiesRelativePath}.xml"));

            if (CreateInfo.LocalPropertiesRelativePath == null)
                files.Add(Path.Combine(ArtifactsGradlePath, $"{LocalPropertiesRelativePath}.xml"));

            var additionalLibrariesRelativePaths = new List<string>();

            bool cmakeUsed = CreateInfo.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity) || CreateInfo.UseOptimizedFramePacing;
            if (cmakeUsed)
            {
                // add setup Game Activity files or dummy Game Activity CMakeLists
                if (CreateInfo.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity))
                {
                    foreach (var file in GameActivityCopyableFiles)
                    {
                        var destinationPath = GameActivityDestinationPath.Combine(file.FileName);
                        files.Add(ResolveProjectPath(destinationPath.ToString()));
                    }
                }
                else
                {
                    files.Add(ResolveProjectPath(GameActivityCMakeListsPath));
                }

                // add setup Frame Pacing files or dummy Frame Pacing CMakeLists
                if (CreateInfo.UseOptimizedFramePacing)
                {
                    foreach (var file in FramePacingCopyableFiles)
                    {
                        var destinationPath = FramePacingDestinationPath.Combine(file.FileName);
                        files.Add(ResolveProjectPath(destinationPath.ToString()));
                    }
                }
                else
                {
                    files.Add(ResolveProjectPath(FramePacingCMakeListsPath));
                }
            }

            // add setup Top Level CMakeLists.txt or dummy Top Level CMakeLists.txt
            if (cmakeUsed || UsingCMakeListsForActivity())
            {
                var topLevelCMakeListsPath = TopLevelCMakeListsPath.Combine(CMakeLists);
                files.Add(ResolveProjectPath(topLevelCMakeListsPath.ToString()));
            }

            // A library that already has a build.gradle gives an empty target and is left out of
            // both lists.
            foreach (string a in CreateInfo.AndroidLibraries)
            {
                String library_target = GetLibraryTargetGradleFilePath(a);
                if (string.IsNullOrEmpty(library_target))
                    continue;

                additionalLibrariesRelativePaths.Add(library_target);

                files.Add(ResolveArtifactsPath(library_target));
                // In library template mode no .xml is written, matching
                // SetupExtraForAndroidLibraries.
                if (CreateInfo.GradleLibraryTemplatePath == null)
                    files.Add(ResolveArtifactsPath(library_target) + ".xml");
            }
            // Records only libraries that get a generated build file, such as
            // "unityLibrary/MyLib.androidlib/build.gradle".
            CreateInfo.AdditionalLibrariesRelativePaths = additionalLibrariesRelativePaths.ToArray();

            if (CreateInfo.AssetPacks != null)
            {
                foreach (var p in CreateInfo.AssetPacks)
                {
                    if (!p.CreateGradleFile)
                        continue;

                    // Only packs with CreateGradleFile get a build.gradle, the same set
                    // SetupAssetPacks writes.
                    files.Add(Path.Combine(GradleProjectPath, p.Name, "build.gradle"));
                }
            }

            files.Add(UnityProguardIntermediatePath);
            files.Add(GradleWrapperPropertiesPath);

            return files;
        }

        /// <summary>
        /// For a library folder "Plugins/MyLib.androidlib" without a build.gradle, this returns
        /// "unityLibrary/MyLib.androidlib/build.gradle", always joined with '/'. It returns an
        /// empty string when build.gradle already exists there.
        /// </summary>
        string GetLibraryTargetGradleFilePath(String libraryPath)
        {
            // if library already contains gradle file gradle then no need to generate it
            NPath libraryGradleFile = libraryPath.ToNPath().Combine("build.gradle");
            if (libraryGradleFile.FileExists())
                return string.Empty;

            return LibraryName + "/" + (libraryPath.ToNPath().FileName) + "/build.gradle";
        }

        /// <summary>
        /// Gives each library without its own build.gradle a build file under the artifacts folder.
        /// In template mode every library gets the same filled template text.
        /// </summary>
        void SetupExtraForAndroidLibraries(Dictionary<string, string> files, bool useTemplate)
        {
            // region: In template-mode, read template and prepare it for reuse
            string template = null;
            string xmlText = null;
            // The template is filled once with the shared dictionary. Its LIBSDKTARGET value is
            // whatever GenerateSettingsFile last wrote, or absent if no settings template ran.
            if (useTemplate)
            {
                template = CreateInfo.GradleLibraryTemplatePath.ToNPath().ReadAllText();
                template = TemplateReplace(template, m_GradleTemplateValues);
            }
            // endregion

            foreach (string a in CreateInfo.AndroidLibraries)
            {
                // region: In default-mode, generate a build.gradle for the library
                if (!useTemplate)
                {
                    // In default mode a build file is generated before the target check below, so
                    // a skipped library still had one built and then discarded.
                    ModuleBuildGradleFile libraryBuildGradle = GenerateLibraryBuildGradle(a);
                    template = libraryBuildGradle.ToString();
                    xmlText = AndroidGradleFileUtils.SerializeToXml(libraryBuildGradle);
                }
                // endregion

                String library_target_file = GetLibraryTargetGradleFilePath(a);

                if (string.IsNullOrEmpty(library_target_file))
                    continue;

                String library_target_full_file = ResolveArtifactsPath(library_target_file);

                // In template mode the same string object is stored for every library key.
                files[library_target_full_file] = template;
                if (!useTemplate)
                    files[library_target_full_file + ".xml"] = xmlText;
            }
        }

        /// <summary>
        /// Builds a minimal library module: the android-library plugin, jars from bin and libs, a
        /// main source set with res, assets and jniLibs folders, and a target SDK read from
        /// project.properties.
        /// </summary>
        ModuleBuildGradleFile GenerateLibraryBuildGradle(string libraryPath)
        {
            ModuleBuildGradleFile libraryBuildGradle = new ModuleBuildGradleFile();
            libraryBuildGradle.ApplyPluginList.AddPluginByName("android-library");
            libraryBuildGradle.Dependencies.AddDependencyImplementationFileTree("bin", new string[] { "*.jar" });
            libraryBuildGradle.Dependencies.AddDependencyImplementationFileTree("libs", new string[] { "*.jar" });
            libraryBuildGradle.Dependencies.AddElementDependency(libraryBuildGradle.ApplyPluginList);

            var android = libraryBuildGradle.Android;
            string manifestPath = GetAndroidLibraryManifestPath(libraryPath);

            var main = new Block("main");
            {
                // When no manifest is found, a commented-out line is written, so Gradle falls back
                // to its own default manifest location.
                if (manifestPath != null)
                    main.AddElement(new Element("manifest.srcFile '" + manifestPath + "'"));
                else
                    main.AddElement(new Element("// manifest.srcFile 'AndroidManifest.xml' // AndroidManifest.xml was not found in the plugin during generation of this file"));

                main.AddElement(new Element("//java.srcDirs = ['src']"));
                main.AddElement(new Element("res.srcDirs = ['res']"));
                main.AddElement(new Element("assets.srcDirs = ['assets']"));
                main.AddElement(new Element("jniLibs.srcDirs = ['libs']"));
            }
            android.SourceSets.AddElement(main);

            android.CompileSdkVersion.Set((uint)GetCompileSdkVersion());
            android.BuildToolsVersion.Set(CreateInfo.BuildTools);
            android.AddElementDependency(libraryBuildGradle.ApplyPluginList);

            // Defaults to 22 when project.properties is missing or has no target line.
            android.DefaultConfig.TargetSdkVersion.Set(GetAndroidLibraryTargetSdk(libraryPath));

            android.LintOptions.AbortOnError.Set(false);

            return libraryBuildGradle;
        }

        void SetupAssetPacks(Dictionary<string, string> files)
        {
            if (CreateInfo.AssetPacks == null)
                return;

            foreach (var p in CreateInfo.AssetPacks)
            {
                if (!p.CreateGradleFile)
                    continue;

                var gradlePath = Path.Combine(GradleProjectPath, p.Name, "build.gradle");
                // For a pack named "Pack1" whose delivery type name is "install-time", the file
                // sets packName "Pack1" and deliveryType "install-time".
                files[gradlePath] = string.Format(AssetPackGradleFile, p.Name, p.DeliveryType.Name);
            }
        }

        /// <summary>
        /// Builds raw Groovy for the library module in up to three parts: an externalNativeBuild
        /// block when CMake is in use, a buildFeatures prefab block when a native feature is on,
        /// and, when SymlinkSources is set, extra source directories for Java and Kotlin.
        /// </summary>
        string GetExternalSources()
        {
            var externalSources = new StringBuilder();

            bool gameActivityUsed = CreateInfo.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity);
            bool optimizedFramePacingUsed = CreateInfo.UseOptimizedFramePacing;
            // The short-circuit keeps UsingCMakeListsForActivity, which can throw, from running
            // when either feature is on.
            bool cmakeUsed = gameActivityUsed || optimizedFramePacingUsed || UsingCMakeListsForActivity();
            if (cmakeUsed)
            {
                externalSources.AppendLine("android.externalNativeBuild {");
                externalSources.AppendLine("    cmake {");
                externalSources.AppendLine(string.Format("        version \"{0}\"", AndroidGradle.CMakeVersion));
                if (gameActivityUsed || optimizedFramePacingUsed)
                {
                    // The staging override applies only when a real native feature is in use; the
                    // placeholder Activity case never gets it.
                    if (CreateInfo.OverrideCMakeIntermdiateDirectory)
                    {
                        externalSources.AppendLine("        // Workaround for CMake long path issue on Windows, place CMake intermediate files next to Unity project");
                        externalSources.AppendLine("        buildStagingDirectory \"${unityProjectPath}/" + CMakeBuildStagingDirectory + "\"");
                    }
                }
                // The top-level CMake file sits under unityLibrary, and Gradle resolves the path
                // from that module's folder, so this gives src/main/cpp/CMakeLists.txt.
                string path = TopLevelCMakeListsPath.RelativeTo(LibraryName).Combine(CMakeLists).ToString();
                externalSources.AppendLine("        path \"" + path + "\"");
                externalSources.AppendLine("    }");
                externalSources.AppendLine("}");
            }

            if (gameActivityUsed || optimizedFramePacingUsed)
            {
                // enable prefab usage for native packages
                externalSources.AppendLine("android.buildFeatures {");
                externalSources.AppendLine("    prefab true");
                externalSources.AppendLine("}");
            }

            // Without symlinked sources, Java and Kotlin files are copied into the module, so no
            // extra source directories are needed.
            if (!CreateInfo.SymlinkSources)
                return externalSources.ToString();

            var javaAndKotlinLists = new List<List<AndroidSourceFile>>()
            {
                CreateInfo.JavaSourcePaths,
                CreateInfo.KotlinSourcePaths
            };
            var extensionStrings = new[]
            {
                "java",
                "kotlin"
            };

            // Index 0 pairs Java paths with the "java" source-set block, and index 1 pairs Kotlin
            // paths with "kotlin". The two arrays must stay in the same order.
            for (int i = 0; i < javaAndKotlinLists.Count; i++)
            {
                var currentList = javaAndKotlinLists[i];
                if (currentList == null || currentList.Count == 0)
                    continue;

                // Many files share a folder, and each directory should appear once in srcDirs, so
                // the set removes repeats.
                var uniqueSources = new HashSet<string>();

                for (int j = 0; j < currentList.Count; j++)
                {
                    string javaPath = Path.Combine(CreateInfo.UnityProjectPath, currentList[j].Path);

                    // A file "Assets/Plugins/A/X.java" in project root R adds the directory
                    // R/Assets/Plugins/A with forward slashes.
                    uniqueSources.Add(AndroidUtils.ForwardSlashes(Path.GetDirectoryName(javaPath)));
                }

                externalSources.AppendLine($"android.sourceSets.main.{extensionStrings[i]} {{");
                externalSources.AppendLine("    srcDirs += [");

                var first = true;
                foreach (string uniqueSource in uniqueSources)
                {
                    // A comma and a line break come before every entry except the first, so the
                    // list never ends with a trailing comma.
                    if (!first)
                        externalSources.AppendLine(",");

                    externalSources.Append($@"            '{uniqueSource}'");
                    first = false;
                }

                externalSources.AppendLine();
                externalSources.AppendLine("    ]");
                externalSources.AppendLine("}");
            }

            return externalSources.ToString();
        }

        /// <summary>
        /// For a normal export each feature folder is added by its relative name, such as
        /// add_subdirectory(GameActivity). For builds installed into the builds folder it points at
        /// &lt;root&gt;/PlatformDependent/AndroidPlayer/Source/&lt;name&gt;/Shared, with a binary
        /// directory named after the feature.
        /// </summary>
        string GenerateTopLevelCMakeLists(List<string> childCMakeDirectories)
        {
            StringBuilder cmakeLists = new StringBuilder();
            cmakeLists.AppendLine("cmake_minimum_required(VERSION 3.4.1)");
            cmakeLists.AppendLine("project(Unity)");

            if (!CreateInfo.InstallIntoBuildsFolder)
            {
                foreach (var cmakeDirectory in childCMakeDirectories)
                {
                    cmakeLists.AppendLine($"add_subdirectory({cmakeDirectory})");
                }
            }
            else // installing into builds folder
            {
                foreach (var cmakeDirectory in childCMakeDirectories)
                {
                    cmakeLists.AppendLine($@"add_subdirectory(${{UNITY_ROOT_DIRECTORY}}/PlatformDependent/AndroidPlayer/Source/{cmakeDirectory}/Shared ${{CMAKE_CURRENT_BINARY_DIR}}/{cmakeDirectory})");
                }
            }

            return cmakeLists.ToString();
        }

        /// <summary>
        /// Parsed case-insensitively from the configuration names in SimpleConfigs or the fixed
        /// Debug and Release list.
        /// </summary>
        enum ConfigurationType
        {
            Debug,
            Development,
            Release
        }

        struct Configuration
        {
            internal ConfigurationType type;
            internal string name;

            /// <summary>
            /// Null outside builds installed into the builds folder, so only source-build paths may
            /// read its members.
            /// </summary>
            internal AndroidTargetDeviceType deviceType;
        }

        /// <summary>
        /// For source builds it yields one configuration per SimpleConfigs entry and device type;
        /// otherwise only Debug and Release, with no device.
        /// </summary>
        IEnumerable<Configuration> GetConfigurations()
        {
            if (CreateInfo.InstallIntoBuildsFolder)
            {
                string scriptingImplementation = GetScriptingImplementationsForSourceBuild();

                foreach (var config in SimpleConfigs)
                foreach (var deviceType in m_DeviceTypes)
                {
                    // Skips Mono configurations for every architecture except ARMv7, matching the
                    // variantFilter in SetupBuildVariants, which ignores non-arm7 Mono variants.
                    if (deviceType.TargetArchitecture != AndroidArchitecture.ARMv7 && scriptingImplementation == "Mono")
                    {
                        continue;
                    }

                    string prefix = $"{deviceType.GradleProductFlavor}{config}_{scriptingImplementation}";
                    // The first letter is capitalized so the name fits Gradle task names. For
                    // example, flavor "arm7", config "Debug" and backend "Mono" give
                    // "Arm7Debug_Mono".
                    prefix = char.ToUpper(prefix[0]) + prefix.Substring(1);

                    yield return new Configuration()
                    {
                        type = (ConfigurationType)Enum.Parse(typeof(ConfigurationType), config, true),
                        name = prefix,
                        deviceType = deviceType
                    };
                }
            }
            else
            {
                string[] configs = new[] { "Debug", "Release"};
                foreach (var config in configs)
                {
                    yield return new Configuration()
                    {
                        type = (ConfigurationType)Enum.Parse(typeof(ConfigurationType), config, true),
                        name = config,
                        deviceType = null,
                    };
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no IL2CPP configuration is set. Otherwise it returns Groovy
        /// that defines an IL2CPP run per ABI, hooks it before the JNI-library merge tasks, and
        /// points jni sources at the IL2CPP output project.
        /// </summary>
        string GetIL2CppBuildSetup()
        {
            if (CreateInfo.IL2CppConfiguration == null)
                return string.Empty;

            // The host platform must be set; a value of -1 in it means unset, and the method stops
            // with an exception.
            if ((int)CreateInfo.HostPlatform == -1)
                throw new Exception("Host platform was not set");

            var setup = new StringBuilder();
            setup.AppendLine();
            // The generated getSdkDir reads sdk.dir from the local.properties file this class
            // writes, and its value becomes ANDROID_SDK_ROOT for the IL2CPP process.
            setup.AppendLine("def getSdkDir() {");
            setup.AppendLine("    Properties local = new Properties()");
            setup.AppendLine("    local.load(new FileInputStream(\"${rootDir}/local.properties\"))");
            setup.AppendLine("    return local.getProperty('sdk.dir')");
            setup.AppendLine("}");

            // This is written as a Groovy string literal, "/src/main/jniLibs/", with forward
            // slashes on any host.
            var jniLibsPath = "\"/" + AndroidUtils.ForwardSlashes(AndroidProjectGradle.SrcMainJniLibs) + "/\"";
            // Each argument is pasted in unquoted, so every entry must already be a valid Groovy
            // expression, such as a quoted string.
            var commandLineArguments = string.Join("\n", CreateInfo.IL2CppConfiguration.IL2CppCommandLineArguments.Select(a => "    commandLineArgs.add(" + a + ")"));

            setup.AppendLine();
            setup.AppendLine("def BuildIl2Cpp(String workingDir, String configuration, String architecture, String abi, String[] staticLibraries) {");
            setup.AppendLine("    def commandLineArgs = []");
            setup.AppendLine(commandLineArguments);
            setup.AppendLine("    staticLibraries.eachWithIndex {fileName, i->");
            // Each static library name becomes an --additional-libraries argument pointing into
            // src/main/jniStaticLibs/<abi>/, where ResolvePluginPathInProject places .a files.
            setup.AppendLine("        commandLineArgs.add(\"--additional-libraries=\" + workingDir + \"/src/main/jniStaticLibs/\" + abi + \"/\" + fileName)");
            setup.AppendLine("    }");
            setup.AppendLine("    def executableExtension = \"\"");
            setup.AppendLine("    if (org.gradle.internal.os.OperatingSystem.current().isWindows())");
            setup.AppendLine("        executableExtension = \".exe\"");
            setup.AppendLine("    exec {");
            // The binary path is also pasted raw into a Groovy expression, and ".exe" is added
            // only when Gradle runs on Windows.
            setup.AppendLine("        executable workingDir + " + CreateInfo.IL2CppConfiguration.IL2CppBinaryPathWithoutExtension + " + executableExtension");
            setup.AppendLine("        args commandLineArgs");
            setup.AppendLine("        environment \"ANDROID_SDK_ROOT\", getSdkDir()");
            setup.AppendLine("    }");

            // After the run, the .sym.so file is deleted and the .dbg.so is moved to
            // symbols/<abi>/libil2cpp.so, the folder the IDE workspace uses for native symbols.
            setup.AppendLine($"    delete workingDir + {jniLibsPath} + abi + \"/libil2cpp.sym.so\"");
            setup.AppendLine($"    ant.move(file: workingDir + {jniLibsPath} + abi + \"/libil2cpp.dbg.so\", tofile: workingDir + \"/symbols/\" + abi + \"/libil2cpp.so\")");
            // When a usym file is produced, it is renamed into the jniLibs ABI folder with a .so
            // suffix.
            if (CreateInfo.IL2CppConfiguration.GenerateUsymFile)
                setup.AppendLine($"    ant.move(file: workingDir + {jniLibsPath} + abi + \"/il2cpp.usym\", tofile: workingDir + {jniLibsPath} + abi + \"/libil2cpp.usym.so\")");

            setup.AppendLine("}");

            setup.AppendLine();
            setup.AppendLine("android {");
            setup.AppendLine("    task BuildIl2CppTask {");
            setup.AppendLine("        doLast {");

            string config = CreateInfo.IL2CppConfiguration.Name;
            // One BuildIl2Cpp call is emitted per device type, in m_DeviceTypes order, each with
            // that ABI's static libraries.
            foreach (var device in m_DeviceTypes)
            {
                var abi = CreateInfo.IL2CppConfiguration.GetABI(device.TargetArchitecture);
                var staticLibs = abi.StaticLibraries.Select(l => "'" + l + "'");
                var staticLibsStr = "[ " + String.Join(",", staticLibs) + " ]";

                // In C# the literal writes four backslashes. Groovy's single-quoted string reduces
                // them to two, which as a regex matches one backslash, so Windows separators in
                // projectDir become '/'.
                setup.AppendLine("              BuildIl2Cpp(projectDir.toString().replaceAll('\\\\\\\\', '/'), '" + config + "', '" + device.Il2CppArchitecture + "', '" + device.ABI + "', " + staticLibsStr + " as String[]);");
            }

            setup.AppendLine("        }");
            setup.AppendLine("    }");
            setup.AppendLine("    afterEvaluate {");
            // For a normal export this hooks mergeDebugJniLibFolders and
            // mergeReleaseJniLibFolders. findByName skips any task that does not exist for a
            // variant.
            foreach (var c in GetConfigurations())
            {
                setup.AppendLine("        if (project(':unityLibrary').tasks.findByName('merge" + c.name + "JniLibFolders'))");
                setup.AppendLine("            project(':unityLibrary').merge" + c.name + "JniLibFolders.dependsOn BuildIl2CppTask");
            }

            setup.AppendLine("    }");

            setup.AppendLine("    sourceSets {");
            setup.AppendLine("        main {");
            setup.AppendLine("            jni.srcDirs = [\"src/main/Il2CppOutputProject\"]");
            setup.AppendLine("        }");
            setup.AppendLine("    }");
            setup.AppendLine("}");

            return setup.ToString();
        }

        /// <summary>
        /// Fills the settings template's INCLUDES token with one include line per library and asset
        /// pack, then trims the result. The include list sits on a copy of the dictionary, but
        /// LIBSDKTARGET is written into the shared one.
        /// </summary>
        string GenerateSettingsFile(string settingsTemplate)
        {
            var includeList = new StringBuilder();
            var includeBuilder = new StringBuilder();
            foreach (var path in CreateInfo.AndroidLibraries)
            {
                // With several libraries each pass overwrites the key, so the last library's
                // target SDK remains.
                m_GradleTemplateValues["LIBSDKTARGET"] = GetAndroidLibraryTargetSdk(path).ToString();
                var libraryFile = Path.GetFileName(path);
                includeList.AppendFormat("    implementation project('{0}')\n", libraryFile);
                // A library folder "MyLib.androidlib" gives "include
                // 'unityLibrary:MyLib.androidlib'".
                includeBuilder.AppendFormat("include 'unityLibrary:{0}'\n", libraryFile);
            }

            if (CreateInfo.AssetPacks != null)
            {
                foreach (var p in CreateInfo.AssetPacks)
                {
                    includeBuilder.AppendFormat("include ':{0}'\n", p.Name);
                }
            }

            var copy = m_GradleTemplateValues.ToDictionary(d => d.Key, d => d.Value);
            copy["INCLUDES"] = includeBuilder.ToString();
            var template = TemplateReplace(settingsTemplate, copy);
            return template.Trim();
        }

        /// <summary>
        /// Builds settings.gradle: plugin repositories, project includes for launcher,
        /// unityLibrary, libraries and asset packs, and dependency repositories, with settings
        /// repositories preferred.
        /// </summary>
        GradleSettingsFile GenerateGradleSettings()
        {
            var settingsGradle = new GradleSettingsFile();

            var pluginMngRepos = settingsGradle.PluginManagement.Repositories;
            var artifactories = GetArtifactoryRepositories();
            if (artifactories != null)
            {
                foreach (var ar in artifactories)
                {
                    pluginMngRepos.AddElement(ar);
                }
            }

            // Any repositories from GetArtifactoryRepositories come first in the list, ahead of
            // the public plugin portal, google() and mavenCentral().
            pluginMngRepos.AddRepository("gradlePluginPortal()");
            pluginMngRepos.AddRepository("google()");
            pluginMngRepos.AddRepository("mavenCentral()");

            var includeList = settingsGradle.IncludeList;
            includeList.AddPluginByName(":launcher");
            includeList.AddPluginByName(":unityLibrary");
            includeList.AddElementDependency(settingsGradle.PluginManagement);

            foreach (var path in CreateInfo.AndroidLibraries)
            {
                var libraryFile = Path.GetFileName(path);
                // Libraries are nested projects under unityLibrary, named by folder, so the
                // include uses the form "unityLibrary:<folder>".
                includeList.AddPluginByName($"unityLibrary:{libraryFile}");
            }

            if (CreateInfo.AssetPacks != null)
            {
                foreach (var p in CreateInfo.AssetPacks)
                {
                    includeList.AddPluginByName($":{p.Name}");
                }
            }

            var dependencyResolutionManagement = settingsGradle.DependencyResolutionManagement;
            dependencyResolutionManagement.RepositoriesMode.Set(RepositoriesMode.PreferSettings, AssignType.SetFunction);
            Repositories depResMgmtRepositories = dependencyResolutionManagement.Repositories;

            artifactories = GetArtifactoryRepositories();
            if (artifactories != null)
            {
                foreach (var ar in artifactories)
                {
                    depResMgmtRepositories.AddElement(ar);
                }
            }
            depResMgmtRepositories.AddRepository("google()");
            depResMgmtRepositories.AddRepository("mavenCentral()");
            // The flatDir entry lets the implementation(name:, ext:'aar') lines from
            // GetAndroidLibraryDependencies resolve .aar files from unityLibrary/libs, where
            // ResolvePluginPathInProject places them.
            depResMgmtRepositories.AddElement(new Block("flatDir", "dirs \"${project(':unityLibrary').projectDir}/libs\""));
            depResMgmtRepositories.AddElementDependency(dependencyResolutionManagement.RepositoriesMode);
            dependencyResolutionManagement.AddElementDependency(includeList);

            return settingsGradle;
        }

        /// <summary>
        /// Template-mode counterpart of the Kotlin additions. It appends the plugin declaration to
        /// BUILD_SCRIPT_DEPS and an apply line to APPLY_PLUGINS, and does nothing without Kotlin
        /// sources.
        /// </summary>
        void AddKotlinPlugins()
        {
            if (CreateInfo.KotlinSourcePaths.Count == 0)
                return;

            var buildScriptDependenciesList = m_GradleTemplateValues["BUILD_SCRIPT_DEPS"];
            buildScriptDependenciesList += $"id 'org.jetbrains.kotlin.android' version '{kKotlinVersion}' apply false";
            m_GradleTemplateValues["BUILD_SCRIPT_DEPS"] = buildScriptDependenciesList;

            var applyPluginsList = m_GradleTemplateValues["APPLY_PLUGINS"];
            applyPluginsList += "apply plugin: 'kotlin-android'\n";
            m_GradleTemplateValues["APPLY_PLUGINS"] = applyPluginsList;
        }

        /// <summary>
        /// Template mode always sets SIGNCONFIG, pointing at debug or release signing. SIGN, the
        /// release signingConfigs block, is set only for a custom keystore; otherwise its token is
        /// removed.
        /// </summary>
        void AddSigningInfo()
        {
            if (!CreateInfo.UseCustomKeystore)
            {
                m_GradleTemplateValues["SIGNCONFIG"] = "\n            signingConfig signingConfigs.debug";
            }
            else
            {
                string keystorePath = CreateInfo.KeystorePath;
                // Backslashes become '/', so a Windows keystore path works inside Groovy's file().
                keystorePath = keystorePath.Replace('\\', '/');

                // Each value goes through EscapeString because it is placed inside single-quoted
                // Groovy strings. The store and key passwords end up as text in the generated
                // file.
                string configTemplate = string.Format(@"            storeFile file('{0}')
            storePassword '{1}'
            keyAlias '{2}'
            keyPassword '{3}'", EscapeString(keystorePath), EscapeString(CreateInfo.KeystorePassword), EscapeString(CreateInfo.KeystoreAliasName), EscapeString(CreateInfo.KeystoreAliasPassword));
                string extra = "";

                m_GradleTemplateValues["SIGN"] =
                    "\n"
                    + "\n    signingConfigs {"
                    + "\n        release {"
                    + "\n" + configTemplate + extra
                    + "\n        }"
                    + "\n    }";

                m_GradleTemplateValues["SIGNCONFIG"] = @"
            signingConfig signingConfigs.release";
            }
        }

        /// <summary>
        /// Object-model counterpart of AddKotlinPlugins. It adds the kotlin-stdlib dependency,
        /// applies kotlin-android after the Android plugin element, and adds mavenCentral to the
        /// module's repositories.
        /// </summary>
        void AddKotlinPluginsDependencies(ModuleBuildGradleFile buildGradle, BaseElement androidPlugin)
        {
            if (CreateInfo.KotlinSourcePaths.Count == 0)
                return;

            var kotlinDependencyTemplate = $"org.jetbrains.kotlin:kotlin-stdlib-jdk7:{kKotlinVersion}";
            {
                buildGradle.Dependencies.AddDependencyImplementationByName(kotlinDependencyTemplate);

                var kotlinPlugin = buildGradle.ApplyPluginList.AddPluginByName("kotlin-android");
                kotlinPlugin.AddElementDependency(androidPlugin);

                buildGradle.Repositories.AddRepository("mavenCentral()");
            }
        }

        /// <summary>
        /// Adds the release signing config for a custom keystore, with the same escaped fields as
        /// AddSigningInfo but without indentation.
        /// </summary>
        void AddSignConfigs(ModuleBuildGradleFile launcherBuildGradle)
        {
            if (!CreateInfo.UseCustomKeystore)
                return;

            string keystorePath = CreateInfo.KeystorePath;
            keystorePath = keystorePath.Replace('\\', '/');

            string configTemplate = string.Format(@"storeFile file('{0}')
storePassword '{1}'
keyAlias '{2}'
keyPassword '{3}'", EscapeString(keystorePath), EscapeString(CreateInfo.KeystorePassword), EscapeString(CreateInfo.KeystoreAliasName), EscapeString(CreateInfo.KeystoreAliasPassword));

            var signConfig = launcherBuildGradle.Android.SigningConfigs.AddSigningConfig("release");
            signConfig.SetRaw(configTemplate);

            launcherBuildGradle.Android.BuildTypes.AddElementDependency(launcherBuildGradle.Android.SigningConfigs);
        }

        String EscapeString(String pass)
        {
            // Backslashes are doubled before quotes are escaped, so the added escape characters
            // are not doubled again. For example, a'b\c becomes a\'b\\c.
            return pass.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        void AddPackagingOptions(Android android)
        {
            foreach (string abi in m_ABIs)
                android.PackagingOptions.AddDoNotStrip("*/" + abi + "/*.so");
        }

        void AddPackagingOptions()
        {
            var packagingOptions = new StringBuilder();
            // Builds the same doNotStrip rules as text for the PACKAGING_OPTIONS token, with the
            // leading blank lines and indentation needed inside an android block.
            packagingOptions.Append("\n\n    packagingOptions {\n");

            foreach (string abi in m_ABIs)
                packagingOptions.Append("        doNotStrip '*/" + abi + "/*.so'\n");

            packagingOptions.Append("    }");

            m_GradleTemplateValues["PACKAGING_OPTIONS"] = packagingOptions.ToString();
        }

        /// <summary>
        /// Object-model form: the raw splits block goes into android, and the version-code script
        /// goes at file level. Splits are enabled per ABI, reset, limited to m_ABIs, and no
        /// universal APK is built.
        /// </summary>
        void AddSplits(ModuleBuildGradleFile launcherGradle)
        {
            var splits = new StringBuilder();

            splits.Append("\n\n    splits {");
            splits.Append("\n        abi {");
            splits.Append("\n            enable true");
            splits.Append("\n            reset()");
            splits.Append("\n            include");
            splits.Append("'" + string.Join("', '", m_ABIs) + "'");
            splits.Append("\n            universalApk false");
            splits.Append("\n        }");
            splits.Append("\n    }");

            launcherGradle.Android.AddElement(new Element(splits.ToString()));

            AddSplitsVersionCode(launcherGradle);
        }

        /// <summary>
        /// Template-mode counterpart that fills SPLITS and SPLITS_VERSION_CODE with the same text
        /// as the object-model form.
        /// </summary>
        void AddSplits()
        {
            var splits = new StringBuilder();

            splits.Append("\n\n    splits {");
            splits.Append("\n        abi {");
            splits.Append("\n            enable true");
            splits.Append("\n            reset()");
            splits.Append("\n            include");
            splits.Append("'" + string.Join("', '", m_ABIs) + "'");
            splits.Append("\n            universalApk false");
            splits.Append("\n        }");
            splits.Append("\n    }");

            m_GradleTemplateValues["SPLITS"] = splits.ToString();

            AddSplitsVersionCode();
        }

        void AddSplitsVersionCode(ModuleBuildGradleFile launcherGradle)
        {
            // Each ABI's code base is multiplied by 100000 and the app version code is added, so
            // version codes of 100000 or more are rejected, since they would overlap the next ABI.
            if (CreateInfo.VersionCode >= 100000)
            {
                throw new Exception($"Android bundle version code should be less than {100000}. Split APKs might have invalid version codes.");
            }

            StringBuilder splits = new StringBuilder();
            splits.Append("\n\next.abiCodes = [");
            for (int i = 0; i < m_DeviceTypes.Count; i++)
            {
                var device = m_DeviceTypes[i];
                if (i > 0) splits.Append(", ");
                // Writes one 'abi': base pair per device type, for example ['a': 1, 'b': 2].
                splits.Append($@"'{device.ABI}': {device.VersionCodeBase}");
            }
            splits.Append(']');

            splits.Append("\n\nimport com.android.build.OutputFile");
            splits.Append("\n\nandroid.applicationVariants.all { variant ->");
            splits.Append("\n    variant.outputs.each { output ->");
            splits.Append("\n        def baseAbiVersionCode = project.ext.abiCodes.get(output.getFilter(OutputFile.ABI))");
            splits.Append("\n        if (baseAbiVersionCode != null) {");
            // For base 2 and version code 42, the split APK gets versionCodeOverride 200042.
            // Outputs with no ABI filter return null from the lookup and keep the variant code.
            splits.Append($"\n            output.versionCodeOverride = baseAbiVersionCode * {100000} + variant.versionCode");
            splits.Append("\n        }");
            splits.Append("\n    }");
            splits.Append("\n}");

            launcherGradle.AddElement(new Element(splits.ToString()));
        }

        void AddSplitsVersionCode()
        {
            if (CreateInfo.VersionCode >= 100000)
            {
                throw new Exception($"Android bundle version code should be less than {100000}. Split APKs might have invalid version codes.");
            }

            StringBuilder splits = new StringBuilder();
            splits.Append("\n\next.abiCodes = [");
            for (int i = 0; i < m_DeviceTypes.Count; i++)
            {
                var device = m_DeviceTypes[i];
                if (i > 0) splits.Append(", ");
                splits.Append($@"'{device.ABI}': {device.VersionCodeBase}");
            }
            splits.Append(']');

            splits.Append("\n\nimport com.android.build.OutputFile");
            splits.Append("\n\nandroid.applicationVariants.all { variant ->");
            splits.Append("\n    variant.outputs.each { output ->");
            splits.Append("\n        def baseAbiVersionCode = project.ext.abiCodes.get(output.getFilter(OutputFile.ABI))");
            splits.Append("\n        if (baseAbiVersionCode != null) {");
            splits.Append($"\n            output.versionCodeOverride = baseAbiVersionCode * {100000} + variant.versionCode");
            splits.Append("\n        }");
            splits.Append("\n    }");
            splits.Append("\n}");

            m_GradleTemplateValues["SPLITS_VERSION_CODE"] = splits.ToString();
        }

        /// <summary>
        /// Template-mode text for GOOGLE_PLAY_DEPENDENCIES, matching the
        /// AddMetadataFilesToBundleConfig call in the generated launcher.
        /// </summary>
        void AddGooglePlayDependencies()
        {
            var googlePlayDependencies = new StringBuilder();

            googlePlayDependencies.Append("\n    androidComponents {");
            googlePlayDependencies.Append("\n        onVariants(selector().all(), { variant ->");
            googlePlayDependencies.Append("\n            variant.bundleConfig.addMetadataFile(");
            googlePlayDependencies.Append("\n                \"com.unity\",");
            googlePlayDependencies.Append("\n                project.layout.file(project.providers.provider { new File(\"dependencies.pb\") })");
            googlePlayDependencies.Append("\n            )");
            googlePlayDependencies.Append("\n            variant.bundleConfig.addMetadataFile(");
            googlePlayDependencies.Append("\n                \"com.unity\",");
            googlePlayDependencies.Append("\n                project.layout.file(project.providers.provider { new File(\"app-metadata.properties\") })");
            googlePlayDependencies.Append("\n            )");
            googlePlayDependencies.Append("\n        })");
            googlePlayDependencies.Append("\n    }");

            m_GradleTemplateValues["GOOGLE_PLAY_DEPENDENCIES"] = googlePlayDependencies.ToString();
        }

        void AddDependencies(Dependencies dependencies)
        {
            if (CreateInfo.Dependencies == null)
                return;

            foreach (var p in CreateInfo.Dependencies)
            {
                // A null entry becomes an implementation dependency with an empty name.
                dependencies.AddDependencyImplementationByName(p ?? "");
            }
        }

        void AddDependencies()
        {
            if (CreateInfo.Dependencies == null)
                return;

            var dependenciesAsString = m_GradleTemplateValues["DEPS"];
            foreach (var p in CreateInfo.Dependencies)
            {
                // Each entry becomes a tab-indented line such as "\timplementation 'g:a:1'",
                // appended after the library lines already in DEPS.
                dependenciesAsString += "\timplementation '" + p + "'\n";
            }

            m_GradleTemplateValues["DEPS"] = dependenciesAsString;
        }

        /// <summary>
        /// Builds the dependency lines shared by both modes: each .aar by base name (resolved
        /// through the flatDir repository), each library as a project, and the GameActivity and
        /// frame-pacing packages when those features are on.
        /// </summary>
        List<string> GetAndroidLibraryDependencies()
        {
            var aarDependencies = new List<string>();

            // add aar files as dependency
            foreach (var aar in CreateInfo.AARFiles)
            {
                // For "libs/foo.aar", aarName is "foo", which gives implementation(name: 'foo',
                // ext:'aar').
                var aarName = Path.GetFileNameWithoutExtension(aar);
                aarDependencies.Add($"implementation(name: '{aarName}', ext:'aar')");
            }

            // add runtime dependencies of .aar files from libraries that were inside AndroidLibraries folder
            foreach (string libraryPath in CreateInfo.AndroidLibraries)
            {
                var libraryFile = Path.GetFileName(libraryPath);
                aarDependencies.Add($"implementation project('{libraryFile}')");
            }

            if (UsingAndroidXDependencies())
            {
                if (CreateInfo.ApplicationEntry.HasFlag(AndroidApplicationEntry.GameActivity))
                {
                    foreach (var dependency in AndroidGradle.GameActivityDependencies)
                    {
                        aarDependencies.Add($"implementation '{dependency}'");
                    }
                }

                if (CreateInfo.UseOptimizedFramePacing)
                {
                    foreach (var dependency in AndroidGradle.FramePacingDependencies)
                        aarDependencies.Add($"implementation '{dependency}'");
                }
            }

            return aarDependencies;
        }

        void AddAndroidLibraryDependencies(Dependencies dependencies)
        {
            List<String> aarDependencies = GetAndroidLibraryDependencies();

            foreach (var aar in aarDependencies)
            {
                dependencies.AddElement(new Element(aar));
            }
        }


        void AddAndroidLibraryDependenciesForTemplate()
        {
            List<String> aarDependencies = GetAndroidLibraryDependencies();

            var stringBuilder = new StringBuilder();
            foreach (var aar in aarDependencies)
            {
                stringBuilder.AppendLine("    " + aar);
            }
            stringBuilder.AppendLine();

            // Appends with +=, so the text lands after whatever DEPS held before. A blank line
            // follows the list.
            m_GradleTemplateValues["DEPS"] += stringBuilder.ToString();
        }

        /// <summary>
        /// Shared by both gradle.properties paths. The order is the template version, the engine
        /// root (only for builds installed into the builds folder, which throws when UnityPath is
        /// empty), the project path, then the bundle, AndroidX and welcome flags.
        /// </summary>
        List<string> GetGradlePropertiesEntries()
        {
            var entries = new List<string>();
            entries.Add(TemplateVersionPrefix + TemplateVersion.ToString());

            if (CreateInfo.InstallIntoBuildsFolder)
            {
                if (string.IsNullOrEmpty(CreateInfo.UnityPath))
                    throw new Exception("Unity path was not set for source builds");

                entries.Add("unityRootPath=" + CreateInfo.UnityPath);
            }

            entries.Add("unityProjectPath=" + CreateInfo.UnityProjectPath);

            if (CreateInfo.ApplicationType == AndroidApplicationType.AppBundle)
            {
                // Added only for app bundles; APK exports leave this property out.
                entries.Add("android.bundle.enableUncompressedNativeLibs=false");
            }

            if (UsingAndroidXDependencies())
                entries.Add("android.useAndroidX=true");

            entries.Add("org.gradle.welcome=never");

            return entries;
        }

        string GenerateGradleProperties(string propertiesTemplate)
        {
            var entries = GetGradlePropertiesEntries();
            var additionalProperties = new StringBuilder();

            foreach (var entry in entries)
                additionalProperties.AppendLine(entry);

            // Only these three tokens are filled; any other token in a properties template is
            // removed by TemplateReplace.
            var dictValue = new Dictionary<string, string>
            {
                {"JVM_HEAP_SIZE", CreateInfo.PreferredHeapSizeForJVM.ToString()},
                {"ADDITIONAL_PROPERTIES", additionalProperties.ToString()},
                {"STREAMING_ASSETS", string.Join(", ", CreateInfo.NoCompressOptions.FileExtensions.Concat(CreateInfo.NoCompressOptions.RelativeFilePaths).ToArray())},
            };
            var template = TemplateReplace(propertiesTemplate, dictValue);
            template = template.Trim();

            return template;
        }

        GradlePropertiesFile GenerateGradleProperties()
        {
            var gradlePropertiesFile = new GradlePropertiesFile();
            var entries = GetGradlePropertiesEntries();
            foreach (string x in entries)
            {
                gradlePropertiesFile.AddElement(new Element(x));
            }

            // A heap size of 4096 gives -Xmx4096M.
            gradlePropertiesFile.JvmArgs.Set("-Xmx" + CreateInfo.PreferredHeapSizeForJVM.ToString() + "M");
            gradlePropertiesFile.Parallel.Set(true);
            gradlePropertiesFile.UnityStreamingAssets.Set(
                string.Join(", ", CreateInfo.NoCompressOptions.FileExtensions.Concat(CreateInfo.NoCompressOptions.RelativeFilePaths).ToArray()));

            return gradlePropertiesFile;
        }

        string GenerateLocalPropertiesFile()
        {
            // Properties files treat backslashes and colons as escapes, so C:\sdk is written as
            // sdk.dir=C\:\\sdk.
            return "sdk.dir=" + CreateInfo.AndroidSDKPath.Replace("\\", "\\\\").Replace(":", "\\:");
        }

        LocalPropertiesFile GenerateLocalProperties()
        {
            var localFile = new LocalPropertiesFile();
            localFile.AddElement(new Element("sdk.dir=" + CreateInfo.AndroidSDKPath.Replace("\\", "\\\\").Replace(":", "\\:")));
            return localFile;
        }

        string GenerateUnityProguardFile(string template)
        {
            // With asset packs configured, the template is returned as is. Without them the
            // -dontwarn rules for the play-core asset-pack classes are appended.
            if (CreateInfo.AssetPacks != null)
                return template;

            StringBuilder proguard = new StringBuilder(template);
            proguard.Append(@"
# don't warn if playcore plugin wasn't added to project
-dontwarn com.google.android.play.core.assetpacks.AssetPackLocation
-dontwarn com.google.android.play.core.assetpacks.AssetPackManager
-dontwarn com.google.android.play.core.assetpacks.AssetPackManagerFactory
-dontwarn com.google.android.play.core.assetpacks.AssetPackState
-dontwarn com.google.android.play.core.assetpacks.AssetPackStateUpdateListener
-dontwarn com.google.android.play.core.assetpacks.AssetPackStates
-dontwarn com.google.android.play.core.tasks.OnCompleteListener
-dontwarn com.google.android.play.core.tasks.OnSuccessListener
-dontwarn com.google.android.play.core.tasks.RuntimeExecutionException
-dontwarn com.google.android.play.core.tasks.Task");
            return proguard.ToString();
        }

        string GenerateGradleWrapperPropertiesFile()
        {
            // The colon after "https" is escaped for the properties file format. A version "7.5.1"
            // gives .../gradle-7.5.1-bin.zip.
            return "distributionUrl=https\\://services.gradle.org/distributions/gradle-" + CreateInfo.GradleVersion + "-bin.zip";
        }

        /// <summary>
        /// Template-mode counterpart of GetArtifactoryRepositories. It returns two indented maven
        /// blocks for the ARTIFACTORYREPOSITORY token, or an empty string off the build machine.
        /// </summary>
        static string GetArtifactoryRepository()
        {
            if (Environment.GetEnvironmentVariable("UNITY_THISISABUILDMACHINE") == "1")
            {
                var repositories = new StringBuilder();
                repositories.Append(@"
        maven {
            url '" + kGoogleArtifactoryRepositoryURL + @"'
        }");
                repositories.Append(@"
        maven {
            url '" + kJcenterArtifactoryRepositoryURL + @"'
        }");

                return repositories.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Looks for AndroidManifest.xml first at the library root, then under src/main. It returns
        /// the path relative to the library, or null when neither exists.
        /// </summary>
        static string GetAndroidLibraryManifestPath(string libraryPath)
        {
            string manifestName = "AndroidManifest.xml";

            // path stored in mainfest.srcFile is relative to build.gradle
            if (Path.Combine(libraryPath, manifestName).ToNPath().FileExists())
                return manifestName;

            manifestName = Path.Combine("src", "main", manifestName);

            if (Path.Combine(libraryPath, manifestName).ToNPath().FileExists())
                return manifestName;

            return null;
        }

        static uint GetAndroidLibraryTargetSdk(string libraryPath)
        {
            uint targetSdk = 22;

            var projPropertiesFilePath = Path.Combine(libraryPath, "project.properties").ToNPath();
            if (projPropertiesFilePath.FileExists())
            {
                var text = projPropertiesFilePath.ReadAllText();
                // Reads the first line such as "target = android-28", which gives 28. Multiline
                // mode lets ^ and $ match at each line.
                Regex r = new Regex(@"^\s*target\s*=\s*android-(\d+)\s*$", RegexOptions.Multiline);
                var matches = r.Matches(text);
                if (matches.Count > 0)
                {
                    var targetSdkAsString = matches[0].Groups[1].Value;
                    // The capture is all digits, so parsing fails only on overflow, and then
                    // TryParse sets targetSdk to 0.
                    uint.TryParse(targetSdkAsString, out targetSdk);
                }
            }

            return targetSdk;
        }

        /// <summary>
        /// Replaces every **KEY** token whose name uses only A–Z and underscore. Known keys get
        /// their value and unknown keys are dropped. For example, "a **X** b **Y**" with X="1"
        /// becomes "a 1 b ". Lowercase tokens such as **abc** stay unchanged.
        /// </summary>
        public static string TemplateReplace(string template, Dictionary<string, string> values)
        {
            var result = new StringBuilder(template.Length);
            var matches = Regex.Matches(template, @"\*\*([A-Z_]+)\*\*");
            int lastIndex = 0;

            foreach (Match match in matches)
            {
                result.Append(template, lastIndex, match.Index - lastIndex);
                var key = match.Groups[1].Value;
                if (values.ContainsKey(key))
                    result.Append(values[key]);
                lastIndex = match.Index + match.Length;
            }

            result.Append(template, lastIndex, template.Length - lastIndex);
            return result.ToString();
        }

        public static bool IsPluginSupported(string sourceFilePath)
        {
            // The extension includes the dot and is lower-cased, so "Foo.JAR" is looked up as
            // ".jar".
            var extension = Path.GetExtension(sourceFilePath).ToLowerInvariant();
            return SupportedPluginExtensions.Contains(extension);
        }

        /// <summary>
        /// Maps a plugin file to its place in the Gradle project, relative to the project root. It
        /// returns an empty string for unsupported extensions, including the C and C++ source
        /// extensions that IsPluginSupported accepts.
        /// </summary>
        public static string ResolvePluginPathInProject(string sourceFilePath, bool isSymbolFile, AndroidArchitecture architecture = default)
        {
            var fileName = Path.GetFileName(sourceFilePath);
            var extension = Path.GetExtension(fileName).ToLowerInvariant();

            if (extension == AndroidProjectExtensions.Java || extension == AndroidProjectExtensions.Kotlin)
            {
                // Java and Kotlin files go under their package folders. A file X.java in package
                // a.b lands at unityLibrary/src/main/java/a/b/X.java, and a file with no package
                // lands directly under java.
                var javaPackage = AndroidUtils.ParseJavaPackage(sourceFilePath);
                return string.IsNullOrEmpty(javaPackage)
                    ? Path.Combine(LibrarySrcMainJava, fileName)
                    : Path.Combine(LibrarySrcMainJava, javaPackage.Replace('.', Path.DirectorySeparatorChar), fileName);
            }

            if (extension == AndroidProjectExtensions.Jar || extension == AndroidProjectExtensions.AAR)
                return Path.Combine(LibraryLibs, fileName);

            // Folder plugins, such as an .androidlib folder, are placed as folders directly under
            // unityLibrary.
            if (SupportedPluginFolderExtensions.Contains(extension))
                return Path.Combine(LibraryName, fileName);

            if (extension == AndroidProjectExtensions.SharedLibrary || extension == AndroidProjectExtensions.StaticLibrary)
            {
                // The enum's default value is treated as "no architecture given" and replaced by
                // NativeLibraryCPUFallback.
                if (architecture == default(AndroidArchitecture))
                    architecture = NativeLibraryCPUFallback;

                var deviceType = AndroidTargetDeviceType.GetTargetDeviceType(architecture);
                if (extension == AndroidProjectExtensions.SharedLibrary)
                {
                    if (isSymbolFile)
                        return Path.Combine(LibrarySymbols, deviceType.ABI, fileName);
                    return Path.Combine(LibrarySrcMainJniLibs, deviceType.ABI, fileName);
                }

                if (extension == AndroidProjectExtensions.StaticLibrary)
                    return Path.Combine(LibrarySrcMainJniStaticLibs, deviceType.ABI, fileName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Only Java and Kotlin sources change with SymlinkSources, because GetExternalSources then
        /// references their folders in place.
        /// </summary>
        public static bool IsAffectedBySymlinkSources(string sourceFilePath)
        {
            var extension = Path.GetExtension(sourceFilePath).ToLowerInvariant();
            return extension == AndroidProjectExtensions.Java || extension == AndroidProjectExtensions.Kotlin;
        }

        static string GetJVMArgs(string gradleProjectPath)
        {
            // Reads gradle.properties in the given folder and returns an empty string when the
            // file is missing.
            var propertiesPath = Path.Combine(gradleProjectPath, "gradle.properties");
            if (!File.Exists(propertiesPath))
                return string.Empty;

            var text = File.ReadAllText(propertiesPath);
            // \S+ stops at the first whitespace, so "org.gradle.jvmargs=-Xmx4096M -Dx=1" gives
            // only "-Xmx4096M".
            var regex = new Regex(@"org\.gradle\.jvmargs=(?<jvmargs>\S+)");
            var match = regex.Match(text);
            if (match.Success)
                return match.Groups["jvmargs"].Value;

            return string.Empty;
        }

        /// <summary>
        /// Runs Gradle's launcher class through java with the given build file and one task, then
        /// blocks until it exits. A non-zero exit code is returned, not thrown.
        /// </summary>
        internal static BuildProjectResult BuildProject(string workingDirectory, string javaBin, string gradleLauncherJarPath, string gradleFilePath, string gradleTask)
        {
            var arguments = string.Join(" ", new[]
            {
                "-classpath",
                "\"" + gradleLauncherJarPath + "\"",
                "org.gradle.launcher.GradleMain",
                "-b",
                "\"" + gradleFilePath + "\""
            });

            // The JVM arguments in the project's gradle.properties are passed on as a
            // -Dorg.gradle.jvmargs system property.
            var jvmArgs = GetJVMArgs(workingDirectory);
            if (!string.IsNullOrEmpty(jvmArgs))
                arguments += " \"-Dorg.gradle.jvmargs=" + jvmArgs + "\"";

            arguments += " \"" + gradleTask + "\"";

            var process = new Process();
            process.StartInfo.FileName = javaBin;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.WorkingDirectory = workingDirectory;
            process.StartInfo.CreateNoWindow = true;

            var output = new StringBuilder();
            process.OutputDataReceived += (sender, e) =>
            {
                // Empty lines are dropped, and so is the null Data value the runtime sends when a
                // stream closes.
                if (!string.IsNullOrEmpty(e.Data))
                    output.AppendLine(e.Data);
            };

            var error = new StringBuilder();
            process.ErrorDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                    error.AppendLine(e.Data);
            };

            process.Start();
            // Both redirected streams are read asynchronously, so a full pipe buffer cannot stall
            // the child. The parameterless WaitForExit also waits for that asynchronous output to
            // be handled before the texts are read.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();

            return new BuildProjectResult(process.ExitCode, output.ToString(), error.ToString());
        }

        internal static bool IsFirstSceneResource(string relativePath)
        {
            return FirstSceneResources.IsMatch(relativePath);
        }

        internal static bool BelongsToTextureCompressionsAssetPack(string relativePath)
        {
            return TextureCompressionsAssetPackResources.IsMatch(relativePath);
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default, so XDocument.Save would write encoding="utf-16"
        /// in the declaration. Overriding Encoding makes it write utf-8.
        /// </summary>
        public sealed class Utf8StringWriter : StringWriter
        {
            public Utf8StringWriter(StringBuilder builder) : base(builder)
            {
            }

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        protected string XDocumentToString(XDocument document)
        {
            var builder = new StringBuilder();
            using (var stringWriter = new Utf8StringWriter(builder))
            {
                document.Save(stringWriter);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Builds the IDE workspace file with one run configuration named "launcher" that uses a
        /// native debugger, a symbol directory and post-attach commands. It is called only for
        /// builds installed into the builds folder.
        /// </summary>
        virtual protected void AddAndroidStudioFiles(Dictionary<string, string> files)
        {
            XDeclaration declaration = new XDeclaration("1.0", "utf-8", null);
            XDocument workspaceFile = new XDocument(declaration);

            var projectTag = new XElement("project", new XAttribute("version", "4"));
            workspaceFile.Add(projectTag);

            var componentTag = new XElement("component", new XAttribute("name", "RunManager"));
            projectTag.Add(componentTag);

            var configurationTag = new XElement("configuration",
                new XAttribute("name", "launcher"),
                new XAttribute("type", "AndroidRunConfigurationType"),
                new XAttribute("factoryName", "Android App"),
                new XAttribute("activateToolWindowBeforeRun", "false"));
            componentTag.Add(configurationTag);

            // The module name is built from the project folder's name. For a folder "Proj" it is
            // "Proj.launcher.main".
            var modulePath = Path.GetFileName(GradleProjectPath);

            var moduleTag = new XElement("module", new XAttribute("name", modulePath + ".launcher.main"));
            configurationTag.Add(moduleTag);
            configurationTag.Add(new XElement("option", new XAttribute("name", "DEBUGGER_TYPE"), new XAttribute("value", "Native")));

            var nativeTag = new XElement("Native");
            configurationTag.Add(nativeTag);

            var playerPath = CreateInfo.PlayerPackage;
            var variationPath = Path.Combine(playerPath, "Variations/" + GetScriptingImplementationsForSourceBuild().ToLowerInvariant());

            // BuildType must be set; a value of -1 in it means unset, and the method stops with an
            // exception.
            if ((int)CreateInfo.BuildType == -1)
                throw new Exception("Build Type was not set");

            var symbolDirectoryPaths = new List<string>()
            {
                Path.Combine(GradleProjectPath, AndroidProjectGradle.kUnityLibrary, "symbols"),
            };

            foreach (var symbolPath in symbolDirectoryPaths)
            {
                // Paths are made absolute with Path.GetFullPath, so a relative output path is
                // resolved against the current directory at generation time.
                nativeTag.Add(new XElement("symbol_dirs", new XAttribute("symbol_path", Path.GetFullPath(symbolPath))));
            }

            // These are LLDB commands that make the debugger report SIGXCPU and SIGPWR and pass
            // them to the app without stopping (-n notify, -p pass, -s stop).
            String[] postAttachCommands =
            {
                "process handle SIGXCPU -n true -p true -s false",
                "process handle SIGPWR -n true -p true -s false",
            };
            foreach (var postAttachCommand in postAttachCommands)
                nativeTag.Add(new XElement("post_attach_commands", new XAttribute("post_attach_commands_attr", postAttachCommand)));

            files[IdeaWorkspacePath] = XDocumentToString(workspaceFile);
        }

        virtual protected IReadOnlyList<string> GetSourceBuildTargetFiles()
        {
            var targetFiles = new List<string>();
            targetFiles.Add(IdeaWorkspacePath);

            return targetFiles;
        }

        /// <summary>
        /// This is the same engine folder layout that GenerateTopLevelCMakeLists uses under
        /// UNITY_ROOT_DIRECTORY.
        /// </summary>
        protected NPath GameActivityRelativeDirectoryInSource => "PlatformDependent/AndroidPlayer/Source/GameActivity/Shared".ToNPath();
        NPath GameActivityDirectoryInSource => $"${{unityRootPath}}/{GameActivityRelativeDirectoryInSource}".ToNPath();

        protected NPath FramePacingRelativeDirectoryInSource => "PlatformDependent/AndroidPlayer/Source/FramePacing/Shared".ToNPath();
        NPath FramePacingDirectoryInSource => $"${{unityRootPath}}/{FramePacingRelativeDirectoryInSource}".ToNPath();

        protected string GetScriptingImplementationsForSourceBuild()
        {
            // The returned names "IL2CPP" and "Mono" are part of the configuration names such as
            // "Debug_Mono". Any other backend throws.
            switch (CreateInfo.ScriptingImplementation)
            {
                case AndroidScriptingImplementation.IL2CPP:
                    return "IL2CPP";
                case AndroidScriptingImplementation.Mono:
                    return "Mono";
                default:
                    throw new Exception("Unsupported scripting backend: " + CreateInfo.ScriptingImplementation);
            }
        }

        /// <summary>
        /// Yields names such as "Release_IL2CPP" for a single-config source build, or "Debug_Mono"
        /// and "Release_Mono" otherwise.
        /// </summary>
        protected IEnumerable<string> GetConfigsForSourceBuild()
        {
            foreach (string config in SimpleConfigs)
                yield return config + "_" + GetScriptingImplementationsForSourceBuild();
        }

        /// <summary>
        /// Adds a test source set whose res.srcDirs point at five engine source folders under
        /// ${unityRootPath}, each written as "${unityRootPath}" + '/Runtime'.
        /// </summary>
        private void AddUnityFiles(StringBuilder setup)
        {
            setup.Append("\n\n    sourceSets {");
            setup.Append("\n        test {");

            var paths = new string[]
            {
                "Configuration",
                "Modules",
                "PlatformDependent/AndroidPlayer/Source",
                "Platforms/Android",
                "Runtime",
            };

            setup.Append("\n            res.srcDirs = [");
            for (var idx=0; idx < paths.Length; idx++)
            {
                setup.Append("\"${unityRootPath}\" + '/" + paths[idx] + "'");
                if (idx < paths.Length-1) setup.Append(", ");
            }
            setup.Append("]");

            setup.Append("\n        }");
            setup.Append("\n    }");
        }

        /// <summary>
        /// Template-mode source build. It fills SOURCE_BUILD_SETUP with the library helpers,
        /// variants, jam tasks, engine paths, configurations and dependencies, and fills
        /// LAUNCHER_SOURCE_BUILD_SETUP with an android block that holds only the variants.
        /// </summary>
        void AddSourceBuildInformation(Dictionary<string, string> files)
        {
            if (string.IsNullOrEmpty(CreateInfo.PlayerPackage))
                throw new Exception("PlayerPackage needs to be set for source builds");

            var sourceBuildSetup = new StringBuilder();
            // The generated BuildUnityLibraries runs "perl jam.pl <target> -sCONFIG=<config>" in
            // the engine root.
            sourceBuildSetup.AppendLine(string.Join(Environment.NewLine, new []
            {
                "def BuildUnityLibraries(String unityTarget, String unityConfig) {",
                "   printf(\"\\nBuildUnityLibraries(target = '%s', unityConfig = '%s') \\n\", unityTarget, unityConfig)",
                "   exec {",
                "        workingDir \"${unityRootPath}\"",
                "        commandLine 'perl', 'jam.pl', unityTarget, '-sCONFIG=' + unityConfig",
                "    }",
                "}"
            }));


            // FinalizeUnityLibraries runs the BuildPlayerFiles script from the module folder, with
            // the Unity project as working directory; on Windows the script name gets ".cmd".
            sourceBuildSetup.AppendLine(string.Join(Environment.NewLine, new []
            {
                "def FinalizeUnityLibraries() {",
                "    printf(\"\\nFinalizeUnityLibraries\\n\")",
                "    def scriptExtension = \"\"",
                "    if (org.gradle.internal.os.OperatingSystem.current().isWindows())",
                "        scriptExtension = \".cmd\"",
                "    exec {",
                "        workingDir \"${unityProjectPath}\"",
                "        commandLine projectDir.toString() + '/BuildPlayerFiles' + scriptExtension",
                "    }",
                "}"
            }));
            sourceBuildSetup.Append("\nandroid {");

            StringBuilder gradleTemplateValue = new StringBuilder();
            gradleTemplateValue.Append("\n\nandroid {");

            // The same variants text goes into both tokens, so the library and launcher declare
            // matching build types and flavors.
            string variantsChunk = SetupBuildVariants();
            sourceBuildSetup.Append(variantsChunk);
            gradleTemplateValue.Append(variantsChunk);

            string scriptingImplementation = GetScriptingImplementationsForSourceBuild();
            sourceBuildSetup.Append(AddSourceBuildJamBuilding(scriptingImplementation));

            AddUnityFiles(sourceBuildSetup);
            sourceBuildSetup.Append("\n}");

            string configurationPostfix = "Implementation";
            sourceBuildSetup.Append("\n\nconfigurations {");
            sourceBuildSetup.Append(GetSourceBuildConfigurations(configurationPostfix));
            sourceBuildSetup.Append("\n}");
            sourceBuildSetup.Append("\n\ndependencies {\n");
            sourceBuildSetup.Append(GetSourceBuildDependencies(configurationPostfix, "    "));
            sourceBuildSetup.Append("\n}");
            gradleTemplateValue.Append("\n}");

            m_GradleTemplateValues["SOURCE_BUILD_SETUP"] = sourceBuildSetup.ToString();
            m_GradleTemplateValues["LAUNCHER_SOURCE_BUILD_SETUP"] = gradleTemplateValue.ToString();
        }

        void AddUnityFiles(ModuleBuildGradleFile buildGradle)
        {
            StringBuilder setup = new StringBuilder();
            AddUnityFiles(setup);
            buildGradle.Android.AddElement(new Element(setup.ToString()));
        }

        /// <summary>
        /// Object-model counterpart of the library part of AddSourceBuildInformation, applied to
        /// the generated unityLibrary file.
        /// </summary>
        void AddSourceBuildInfoLibrary(ModuleBuildGradleFile libraryBuildGradle)
        {
            if (string.IsNullOrEmpty(CreateInfo.PlayerPackage))
                throw new Exception("PlayerPackage needs to be set for source builds");

            SetupBuildUnityLibraries(libraryBuildGradle);
            SetupBuildVariants(libraryBuildGradle);

            string scriptingImplementation = GetScriptingImplementationsForSourceBuild();
            libraryBuildGradle.Android.AddElement(new Element(AddSourceBuildJamBuilding(scriptingImplementation)));

            AddUnityFiles(libraryBuildGradle);

            var configurationPostfix = "Implementation";
            var configuration = new Block("configurations");
            configuration.AddElement(new Element(GetSourceBuildConfigurations(configurationPostfix)));
            libraryBuildGradle.Android.AddElement(configuration);

            var dependencies = new Block("dependencies");
            dependencies.AddElement(new Element(GetSourceBuildDependencies(configurationPostfix)));
            libraryBuildGradle.Android.AddElement(dependencies);
            dependencies.AddElementDependency(configuration);
        }

        void SetupBuildUnityLibraries(ModuleBuildGradleFile buildGradle)
        {
            var sourceBuildSetup = new StringBuilder();
            sourceBuildSetup.AppendLine(string.Join(Environment.NewLine, new []
            {
                "def BuildUnityLibraries(String unityTarget, String unityConfig) {",
                "   printf(\"\\nBuildUnityLibraries(target = '%s', unityConfig = '%s') \\n\", unityTarget, unityConfig)",
                "   exec {",
                "        workingDir \"${unityRootPath}\"",
                "        commandLine 'perl', 'jam.pl', unityTarget, '-sCONFIG=' + unityConfig",
                "    }",
                "}"
            }));


            sourceBuildSetup.AppendLine(string.Join(Environment.NewLine, new []
            {
                "def FinalizeUnityLibraries() {",
                "    printf(\"\\nFinalizeUnityLibraries\\n\")",
                "    def scriptExtension = \"\"",
                "    if (org.gradle.internal.os.OperatingSystem.current().isWindows())",
                "        scriptExtension = \".cmd\"",
                "    exec {",
                "        workingDir \"${unityProjectPath}\"",
                "        commandLine projectDir.toString() + '/BuildPlayerFiles' + scriptExtension",
                "    }",
                "}"
            }));

            buildGradle.AddElement(new Element(sourceBuildSetup.ToString()));
        }

        void AddSourceBuildInfoLauncher(ModuleBuildGradleFile launcherBuildGradle)
        {
            if (string.IsNullOrEmpty(CreateInfo.PlayerPackage))
                throw new Exception("PlayerPackage needs to be set for source builds");

            // The launcher gets only the build variants, so its variant names match the library's.
            SetupBuildVariants(launcherBuildGradle);
        }

        /// <summary>
        /// Creates one build type per source-build config, adds a variantFilter, and adds one
        /// product flavor per device type, each filtered to its ABI.
        /// </summary>
        void SetupBuildVariants(ModuleBuildGradleFile buildGradle)
        {
            foreach (string config in GetConfigsForSourceBuild())
            {
                var buildType = buildGradle.Android.BuildTypes.AddBuildTypeCreate(config);
                bool isRelease = config.Contains("Release");
                var minify = isRelease ? m_MinifyRelease : m_MinifyDebug;
                buildType.MinifyEnabled.Set(minify);
                // Reads the consumer proguard list set on the same file. For the library this adds
                // 'proguard-unity.txt' and the user file; the launcher sets none, so it gets only
                // the default file.
                var consumerProguardFiles = buildGradle.Android.DefaultConfig.ConsumerProguardFiles.Get();
                var consumerProguardFilesStr = consumerProguardFiles != null ? ", " + string.Join(", ", consumerProguardFiles.Select(p => "'" + p + "'")) : string.Empty;
                buildType.ProguardFiles.SetRaw("getDefaultProguardFile('proguard-android.txt')" + consumerProguardFilesStr);
                buildType.JniDebuggable.Set(true);
                buildType.Debuggable.Set(true);
                // Every source-build variant is debuggable and signed with the debug config,
                // whatever the keystore settings.
                buildType.SigningConfig.Set("signingConfigs.debug");
            }
            {
                StringBuilder publishVariantsWithOnlyOnePerABI = new StringBuilder();
                // The filter ignores the plain debug and release build types and every non-arm7
                // flavor combined with Mono. For "Release_Mono", tokenize('_').get(1) gives
                // "Mono".
                publishVariantsWithOnlyOnePerABI.Append("\nvariantFilter { variant ->");
                publishVariantsWithOnlyOnePerABI.Append("\n    def buildType = variant.buildType.name");
                publishVariantsWithOnlyOnePerABI.Append("\n    if (buildType.equals('release') || buildType.equals('debug')) {");
                publishVariantsWithOnlyOnePerABI.Append("\n        variant.setIgnore(true)");
                publishVariantsWithOnlyOnePerABI.Append("\n    }");
                publishVariantsWithOnlyOnePerABI.Append("\n    else {");
                publishVariantsWithOnlyOnePerABI.Append("\n        def flavor = variant.getFlavors().get(0).name");
                publishVariantsWithOnlyOnePerABI.Append("\n        def scriptingBackend = buildType.tokenize('_').get(1)");
                publishVariantsWithOnlyOnePerABI.Append("\n        if (!flavor.equals('arm7') && scriptingBackend.equals('Mono')) {");
                publishVariantsWithOnlyOnePerABI.Append("\n            variant.setIgnore(true)");
                publishVariantsWithOnlyOnePerABI.Append("\n        }");
                publishVariantsWithOnlyOnePerABI.Append("\n    }");
                publishVariantsWithOnlyOnePerABI.Append("\n}");

                var uniqueElement = new Element(publishVariantsWithOnlyOnePerABI.ToString());
                buildGradle.Android.AddElement(uniqueElement);
            }

            // A single "abi" dimension means each variant is one flavor plus one build type, which
            // the filter's get(0) relies on.
            buildGradle.Android.FlavorDimensions.Set(new[] { "abi" });
            foreach (var device in m_DeviceTypes)
            {
                var productFlavor = buildGradle.Android.ProductFlavors.AddProductFlavor(device.GradleProductFlavor);
                productFlavor.Dimension.Set("abi");

                productFlavor.AddElement(new Element("ndk.abiFilter('" + device.ABI + "')"));
            }
        }

        /// <summary>
        /// Template-mode counterpart of SetupBuildVariants. It reads MINIFY_RELEASE, MINIFY_DEBUG
        /// and USER_PROGUARD from the dictionary and matches release configs by the "Release_"
        /// prefix.
        /// </summary>
        string SetupBuildVariants()
        {
            StringBuilder gradleSetup = new StringBuilder();
            gradleSetup.Append("\n    buildTypes {");

            foreach (string config in GetConfigsForSourceBuild())
            {
                gradleSetup.AppendFormat("\n        create('{0}') {{", config);

                string minify;
                if (config.StartsWith("Release_"))
                {
                    minify = m_GradleTemplateValues["MINIFY_RELEASE"];
                }
                else
                {
                    minify = m_GradleTemplateValues["MINIFY_DEBUG"];
                }

                gradleSetup.Append("\n            minifyEnabled " + minify);
                gradleSetup.Append("\n            proguardFiles getDefaultProguardFile('proguard-android.txt'), 'proguard-unity.txt'" + m_GradleTemplateValues["USER_PROGUARD"]);
                gradleSetup.Append("\n            jniDebuggable = true");
                gradleSetup.Append("\n            debuggable = true");
                gradleSetup.Append("\n            signingConfig signingConfigs.debug");

                gradleSetup.Append("\n        }");
            }
            gradleSetup.Append("\n    }");
            {
                StringBuilder publishVariantsWithOnlyOnePerABI = new StringBuilder();
                publishVariantsWithOnlyOnePerABI.Append("\n\n    variantFilter { variant ->");
                publishVariantsWithOnlyOnePerABI.Append("\n        def buildType = variant.buildType.name");
                publishVariantsWithOnlyOnePerABI.Append("\n        if (buildType.equals('release') || buildType.equals('debug')) {");
                publishVariantsWithOnlyOnePerABI.Append("\n            variant.setIgnore(true)");
                publishVariantsWithOnlyOnePerABI.Append("\n        }");
                publishVariantsWithOnlyOnePerABI.Append("\n        else {");
                publishVariantsWithOnlyOnePerABI.Append("\n            def flavor = variant.getFlavors().get(0).name");
                publishVariantsWithOnlyOnePerABI.Append("\n            def scriptingBackend = buildType.tokenize('_').get(1)");
                publishVariantsWithOnlyOnePerABI.Append("\n            if (!flavor.equals('arm7') && scriptingBackend.equals('Mono')) {");
                publishVariantsWithOnlyOnePerABI.Append("\n                variant.setIgnore(true)");
                publishVariantsWithOnlyOnePerABI.Append("\n            }");
                publishVariantsWithOnlyOnePerABI.Append("\n        }");
                publishVariantsWithOnlyOnePerABI.Append("\n    }");
                gradleSetup.Append(publishVariantsWithOnlyOnePerABI.ToString());
            }
            gradleSetup.Append("\n\n    flavorDimensions 'abi'");

            gradleSetup.Append("\n\n    productFlavors {");
            foreach (var device in m_DeviceTypes)
            {
                gradleSetup.Append("\n        " + device.GradleProductFlavor + " {");
                gradleSetup.Append("\n            dimension 'abi'");
                gradleSetup.AppendFormat("\n            ndk.abiFilter('{0}')", device.ABI);
                gradleSetup.Append("\n        }");
            }
            gradleSetup.Append("\n    }");

            return gradleSetup.ToString();
        }

        /// <summary>
        /// Emits one Build&lt;config&gt; task per configuration, which runs the engine build and
        /// then the finalize script. An afterEvaluate block makes each matching launcher
        /// pre&lt;config&gt;Build task depend on it.
        /// </summary>
        string AddSourceBuildJamBuilding(string scriptingImplementation)
        {
            StringBuilder builtImplementations = new StringBuilder();
            StringBuilder tasksToFind = new StringBuilder();

            builtImplementations.AppendLine();
            foreach (var config in GetConfigurations())
            {
                string configName = "Build" + config.name;
                builtImplementations.AppendLine("    task " + configName + " {");
                builtImplementations.AppendLine("        doLast {");
                // Only Debug maps to the "debug" build config; Development and Release both map to
                // "release".
                string unityConfig = config.type == ConfigurationType.Debug ? "debug" : "release";
                // The flag is false only for Release, so only Release targets get the
                // "NoDevelopment" suffix below.
                bool isDevelopment = config.type != ConfigurationType.Release;

                string libName = "AndroidPlayer";
                // ARMv7 and any other architecture not listed keep the plain name "AndroidPlayer".
                switch (config.deviceType.TargetArchitecture)
                {
                    case AndroidArchitecture.ARM64:
                        libName += "64";
                        break;
                    case AndroidArchitecture.X86:
                        libName += "X86";
                        break;
                    case AndroidArchitecture.X86_64:
                        libName += "X64";
                        break;
                }

                if (!scriptingImplementation.Equals("mono", StringComparison.InvariantCultureIgnoreCase))
                    libName += scriptingImplementation.ToUpper();
                if (!isDevelopment) libName += "NoDevelopment";
                // For example, ARM64, IL2CPP, Release and stripped engine code give
                // AndroidPlayer64IL2CPPNoDevelopmentStatic.
                if (CreateInfo.ScriptingImplementation == AndroidScriptingImplementation.IL2CPP &&
                    CreateInfo.InstallIntoBuildsFolderData.StripEngineCode)
                    libName += "Static";

                builtImplementations.AppendLine("           BuildUnityLibraries('" + libName + "', '" + unityConfig + "')");
                builtImplementations.AppendLine("           FinalizeUnityLibraries()");
                builtImplementations.AppendLine("        }");
                builtImplementations.AppendLine("    }");

                // For the configuration "Arm7Debug_Mono" this hooks preArm7Debug_MonoBuild to
                // BuildArm7Debug_Mono, and findByName skips variants the filter removed.
                String preBundleTaskName = "pre" + config.name + "Build";
                tasksToFind.Append("\n        if (depProject.tasks.findByName('" + preBundleTaskName + "')) {");
                tasksToFind.Append("\n            depProject." + preBundleTaskName + ".dependsOn " + configName);
                tasksToFind.Append("\n        }");
            }

            builtImplementations.Append("\n    afterEvaluate {");
            builtImplementations.Append("\n        def depProject = project(':launcher')");
            builtImplementations.Append(tasksToFind);
            builtImplementations.Append("\n    }");
            return builtImplementations.ToString();
        }

        protected string GetSourceBuildConfigurations(string configurationPostfix)
        {
            // Returns an empty string outside builds installed into the builds folder. Otherwise
            // it returns one configuration name per line, such as "Release_IL2CPPImplementation".
            if (!CreateInfo.InstallIntoBuildsFolder)
                return string.Empty;

            StringBuilder configurationBuilder = new StringBuilder();

            string scriptingImplementation = GetScriptingImplementationsForSourceBuild();
            foreach (var config in SimpleConfigs)
            {
                configurationBuilder.AppendFormat("\n    {0}_{1}{2}", config, scriptingImplementation, configurationPostfix);
            }

            return configurationBuilder.ToString();
        }

        protected string GetSourceBuildDependencies(string dependencyPostfix, string indentation="")
        {
            if (!CreateInfo.InstallIntoBuildsFolder)
                return string.Empty;

            StringBuilder outputDependencies = new StringBuilder();

            string scriptingImplementation = GetScriptingImplementationsForSourceBuild();
            // The jar names are quoted and joined, for example 'a.jar', 'b.jar', for the include
            // list of every fileTree line.
            var joinedStr = string.Join(", ", CreateInfo.JarFiles.Select(j => "'" + j + "'"));

            foreach (string config in SimpleConfigs)
            {
                // For Release with IL2CPP this gives 'Release_IL2CPPImplementation' fileTree(dir:
                // "${unityRootPath}" + '/build/AndroidPlayer/Variations/il2cpp/Release/Classes',
                // include: [...]).
                outputDependencies.AppendLine(indentation + "'" + config + "_" + scriptingImplementation + dependencyPostfix + "' fileTree(dir: \"${unityRootPath}\" + '/build/AndroidPlayer/Variations/" + scriptingImplementation.ToLowerInvariant() + "/" + config + "/Classes', include: [" + joinedStr + "])");
            }

            return outputDependencies.ToString();
        }
    }
}

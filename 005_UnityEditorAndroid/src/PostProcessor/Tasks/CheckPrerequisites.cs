/*
 * Checks an Android build before it is packaged, and stops it through CancelPostProcess.AbortBuild
 * when a requirement fails. Execute drives every check. Build options come from the shared
 * PostProcessorContext by string key, and the rest from PlayerSettings and the file system. For
 * Mono, Execute first narrows the target architectures and writes them back to the context, so the
 * library checks that follow read the narrowed set. Custom Gradle templates in the plugin folder
 * may be rewritten in place after a dialog, with a numbered backup kept beside each. Problems that
 * do not block the build go to Debug.LogWarning or a dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Android.PostProcessor.Tasks;
using UnityEditorInternal;
using UnityEngine;
using UnityEngine.Android;
using Unity.Android.Types;
using Unity.Android.Gradle;

namespace UnityEditor.Android.PostProcessor.Tasks
{
    using AndroidArchitecture = Unity.Android.Types.AndroidArchitecture;
    using AndroidBuildType = Unity.Android.Types.AndroidBuildType;
    using AndroidTargetDeviceType = Unity.Android.Types.AndroidTargetDeviceType;

    /// <summary>
    /// The only per-instance state is two regexes, built once and reused for every asset pack. The
    /// message strings are format templates whose {n} placeholders are filled with string.Format
    /// where each problem is raised.
    /// </summary>
    class CheckPrerequisites : IPostProcessorTask
    {
        /// <summary>
        /// Captures the quoted value after a packName assignment anywhere on a line. Match returns
        /// the first occurrence, so for packName = "extras" group 1 is extras.
        /// </summary>
        readonly Regex m_AssetPackNameRegex = new Regex(@".*packName\s+=\s+""(.*)""", RegexOptions.Compiled);
        /// <summary>
        /// Accepts a letter followed only by letters, digits or underscores: Pack_1 passes, while
        /// 1pack and my-pack fail. Both the pack directory name and the name declared in
        /// build.gradle are tested against it.
        /// </summary>
        readonly Regex m_ValidAssetPackName = new Regex(@"^[A-Za-z][a-zA-Z0-9_]*$", RegexOptions.Compiled);

        /// <summary>
        /// {0} is the full project path and {1} is the zero-based index of the first non-ASCII
        /// character, as returned by PathContainsNonAsciiCharacters.
        /// </summary>
        internal static readonly string ErrorMsgProjectPathContainsNonAsciiCharacters =
            "Project path '{0}' contains non-ASCII characters at position {1}, Android Tools don't work properly with non-ASCII paths. Please move your project to path containing only ASCII characters.";

        internal static readonly string AssetPacksWillNotBeIncludedWarning =
            "Directories ending with .androidpack are present in the project, however they will not be packed into the final application. To enable this, make sure 'Build App Bundle' or 'Export for App Bundle' is selected in Build Settings.";
        /// <summary>
        /// {0} is the path of the pack seen first under that name and {1} is the path of the later
        /// one.
        /// </summary>
        internal static readonly string AssetPacksWithSameNameErrorMessage =
            "Detected two custom Android asset packs with the same name. One is at '{0}' while another is at '{1}'. Rename one of them or merge them into one.";
        internal static readonly string AssetPacksReservedNameWarning =
            "Detected a custom Android asset pack at '{0}' which uses the same name as a core Unity Android asset pack. It is strongly recommended to rename it in order to avoid potential issues.";
        /// <summary>
        /// {1} receives the ignored .gradle paths joined with commas, with forward slashes.
        /// </summary>
        internal static readonly string AssetPacksGradleFilesIgnoredWarning =
            "Custom asset pack at '{0}' contains '{1}' files with .gradle extension which will be ignored. If you are adding a custom build file, make sure it is named 'build.gradle'.";
        internal static readonly string AssetPackNameMismatchWarning =
            "Custom asset pack at '{0}' contains a build.gradle file which specifies '{1}' asset pack name. The specified name does not match the directory name. It is recommended to have the same directory name and asset pack name specified in the build.gradle file.";
        internal static readonly string InvalidAssetPackDirectoryNameError =
            "Custom asset pack at '{0}' has an invalid name '{1}'. All characters in the asset pack name must be alphanumeric or an underscore. Also the first character must be a letter.";
        internal static readonly string InvalidAssetPackNameError =
            "'{0}' file specifies an invalid asset pack name '{1}'. All characters in the asset pack name must be alphanumeric or an underscore. Also the first character must be a letter.";

        internal static readonly string InvalidApplicationEntryNumber = "At least one application entry has to be selected.";

        public string Name
        {
            get { return "Checking prerequisites"; }
        }

        public event ProgressHandler OnProgress;

        /// <summary>
        /// The order matters: the Mono narrowing must come before the library checks that read
        /// TargetArchitectures. Signing is checked only when the build is not an export.
        /// </summary>
        public void Execute(PostProcessorContext context)
        {
            if (OnProgress != null)
                OnProgress(this, "Starting Android build");

            // Application.dataPath is the Assets folder, so adding .. and normalizing gives the
            // project root, and the whole root is checked.
            EnsureProjectPathContainsOnlyAsciiCharacters(Path.GetFullPath(Path.Combine(Application.dataPath, "..")));

            var scriptingBackend = context.Get<ScriptingImplementation>("ScriptingBackend");
            var architecture = context.Get<AndroidArchitecture>("TargetArchitectures");
            // The selected mask is intersected with ARMv7. ARMv7|ARM64 becomes ARMv7, while ARM64
            // alone becomes None, which EnsureUnityLibrariesAreAvailable then rejects.
            if (scriptingBackend == ScriptingImplementation.Mono2x)
            {
                architecture &= AndroidArchitecture.ARMv7;
                // Written back so that the checks below, and later tasks reading the same key, see
                // the narrowed mask instead of the Player Settings value.
                context.Set("TargetArchitectures", architecture);
                var deviceTypes = new List<AndroidTargetDeviceType>(context.Get<AndroidTargetDeviceType[]>("DeviceTypes"));
                for (int i = 0; i < deviceTypes.Count; i++)
                {
                    if (deviceTypes[i].TargetArchitecture != AndroidArchitecture.ARMv7)
                    {
                        deviceTypes.RemoveAt(i);
                        i--;
                    }
                }

                // Mono can target 64 bit architecture but the resulting library is 32 bit only
                context.Set("DeviceTypes", deviceTypes.ToArray());
            }

            // Only warns and never aborts, so it can run before the hard library checks.
            ValidateProjectPathLength(context);

            ValidateApplicationEntries(context);

            // Engine libraries are checked first, then the backend library for each selected
            // architecture. Both read the mask possibly narrowed above.
            EnsureUnityLibrariesAreAvailable(context);
            EnsureScriptingBackendLibrariesAreAvailable(context);

            var exportAndroidProject = context.Get<bool>("ExportAndroidProject");
            if (!exportAndroidProject) // only check if we're building APK
            {
                // With the default keystore both signing checks pass. A custom keystore needs both
                // passwords and an existing keystore file.
                if (!ArePasswordsProvided())
                    CancelPostProcess.AbortBuild("Can not sign the application", "Unable to sign the application; please provide passwords!");
                if (!KeystoreExists())
                    CancelPostProcess.AbortBuild("Can not sign the application", "Unable to sign the application; keystore file not found!");
            }

            // May rewrite custom templates on disk, or abort if the user declines a required
            // upgrade. This runs before the package name and asset packs are validated.
            DetectAndUpdateOldFiles(context);

            var packageName = context.Get<string>("PackageName");
            CheckPackageName(packageName);

            // Only a non-empty message is logged, and this warning never stops the build.
            var message = Utils.GetMissing64BitBuildWarningMessage();
            if (!string.IsNullOrEmpty(message))
                Debug.LogWarning(message);

            // Asset packs are checked before CMake. Either check can abort.
            ValidateAssetPacks(context);
            ValidateCMakeInstallation(context);
        }

        /// <summary>
        /// Warns, but never aborts, when a Windows build that uses GameActivity or optimized frame
        /// pacing could push CMake paths past the 260-character Windows path limit. Exported
        /// projects are skipped.
        /// </summary>
        void ValidateProjectPathLength(PostProcessorContext context)
        {
            if (Application.platform != RuntimePlatform.WindowsEditor)
                return;

            // We only need to check project path length when the project is to be built with Game Activity
            var gameActivityUsed = PlayerSettings.Android.applicationEntry.HasFlag(AndroidApplicationEntry.GameActivity) ||
                PlayerSettings.Android.optimizedFramePacing;
            if (!gameActivityUsed)
                return;

            var exportAndroidProject = context.Get<bool>("ExportAndroidProject");
            if (exportAndroidProject)
                return;

            var projectPath = Path.GetFullPath(Path.Combine(Application.dataPath, ".."));
            // A sample of a deep file under the CMake staging directory. Only its length of 129
            // characters matters, which leaves at most 260 - 129 = 131 characters for the staging
            // path.
            var fileWeCanFindUnderBuildDir = "/RelWithDebInfo/r2tg5s3p/prefab/armeabi-v7a/prefab/lib/arm-linux-androideabi/cmake/game-activity/game-activityConfigVersion.cmake";
            var lengthOfTheFileWeCanFind = fileWeCanFindUnderBuildDir.Length;
            var pathToCMakeBuildStagingDir = Path.Combine(projectPath, AndroidProjectGradle.CMakeBuildStagingDirectory);
            var lengthOfTheProjectPathAndCMakeBuildDir = pathToCMakeBuildStagingDir.Length;
            // Example: a 140-character staging path exceeds 131, and the message asks for at least
            // 140 + 129 - 260 = 9 fewer characters.
            if (lengthOfTheProjectPathAndCMakeBuildDir > 260 - lengthOfTheFileWeCanFind)
            {
                var amountFromMaxPathLength = lengthOfTheProjectPathAndCMakeBuildDir + lengthOfTheFileWeCanFind - 260;
                var message =
                    $"Project path '{projectPath}' is too long, tools like CMake might work incorrectly, consider moving your project to a shorter path. (At least by {amountFromMaxPathLength} symbols, max recommended project path length is {260 - lengthOfTheFileWeCanFind})";
                // Interactive sessions get a modal dialog. Batch mode cannot show one, so it logs
                // a warning instead.
                if (!InternalEditorUtility.inBatchMode)
                    EditorUtility.DisplayDialog("Project path is too long", message, "Ok");
                else
                    UnityEngine.Debug.LogWarning(message);
            }
        }

        /// <summary>
        /// Aborts when no application entry is selected. For Release builds it also counts the
        /// selected entry flags, and when more than one is set it asks at most once per Editor
        /// session whether to continue.
        /// </summary>
        void ValidateApplicationEntries(PostProcessorContext context)
        {
            // we already validate it in PlayerSettings GUI but also doing it in case when
            // the error happens we can warn about-to-be-built project.
            var applicationEntry = PlayerSettings.Android.applicationEntry;
            if (applicationEntry == 0)
                CancelPostProcess.AbortBuild("Error", InvalidApplicationEntryNumber);

            var buildType = context.Get<AndroidBuildType>("BuildType");
            // Development and other non-Release builds may select several entries without any
            // warning.
            if (buildType != AndroidBuildType.Release)
                return;

            int entries = 0;
            // Counts each defined enum value whose flag is set in applicationEntry, so two
            // selected entries give 2 and the message says 2.
            var availableApplicationEntries = (AndroidApplicationEntry[])Enum.GetValues(typeof(AndroidApplicationEntry));
            foreach (var entry in availableApplicationEntries)
            {
                if (applicationEntry.HasFlag(entry))
                    entries++;
            }

            if (entries == 1)
                return;

            // SessionState keeps the answer only until the Editor closes. Answering Yes stores
            // false, so later builds in the session skip the dialog but still log the warning
            // below.
            string showMultipleApplicatioEntriesDialog = "showMultipleApplicatioEntriesDialog";
            string message = $"You've specified {entries} application entries for Non Development build, multiple application entries should only be specified for development purposes.";
            // Answering No aborts without a second dialog, since the user has just seen one. In
            // batch mode, or once the flag is false, only the warning is logged.
            if (!InternalEditorUtility.inBatchMode &&
                SessionState.GetBool(showMultipleApplicatioEntriesDialog, true))
            {
                if (EditorUtility.DisplayDialog("Multiple application entries", message + " Continue? (This dialog won't appear again in this Editor session if you'll choose Yes)", "Yes", "No"))
                    SessionState.SetBool(showMultipleApplicatioEntriesDialog, false);
                else
                    CancelPostProcess.AbortBuildWithoutDialog(message + " Cancelling...");
            }

            Debug.LogWarning(message);
        }

        /// <summary>
        /// Checks the engine libraries for every device type whose architecture bit is in the
        /// selected mask. Aborts when no bit matches, for example when Mono narrowed an ARM64-only
        /// selection to None.
        /// </summary>
        void EnsureUnityLibrariesAreAvailable(PostProcessorContext context)
        {
            var architecture = context.Get<AndroidArchitecture>("TargetArchitectures");

            bool hasAtLeastOneArchitecture = false;

            foreach (var deviceType in AndroidTargetDeviceType.All)
            {
                if ((architecture & deviceType.TargetArchitecture) != AndroidArchitecture.None)
                {
                    CheckUnityLibraryForArchitecture(context, deviceType);
                    hasAtLeastOneArchitecture = true;
                }
            }

            if (!hasAtLeastOneArchitecture)
            {
                CancelPostProcess.AbortBuild("Target architecture not specified", "Select at least one Android CPU architecture in Player Settings.");
            }
        }

        /// <summary>
        /// The message reports the path and only the first offending index.
        /// </summary>
        void EnsureProjectPathContainsOnlyAsciiCharacters(string path)
        {
            int nonAsciiCharacterPosition;
            if (PathContainsNonAsciiCharacters(path, out nonAsciiCharacterPosition))
            {
                CancelPostProcess.AbortBuild(
                    "Invalid project path",
                    string.Format(ErrorMsgProjectPathContainsNonAsciiCharacters, path, nonAsciiCharacterPosition));
            }
        }

        /// <summary>
        /// Returns the index of the first UTF-16 code unit at or above 128, so for C:/Prøj the
        /// position is 5. Returns false with -1 when every character is ASCII, and also for an
        /// empty path.
        /// </summary>
        internal static bool PathContainsNonAsciiCharacters(string path, out int nonAsciiCharacterPosition)
        {
            nonAsciiCharacterPosition = -1;

            for (var i = 0; i < path.Length; ++i)
            {
                if (path[i] >= 128)
                {
                    nonAsciiCharacterPosition = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each .androidpack importer: a reserved name warns, a duplicate name aborts, the name
        /// is checked against the naming rule, and stray .gradle files are reported. With no packs
        /// it returns early, so the final app-bundle warning appears only when packs exist but the
        /// build is not an app bundle.
        /// </summary>
        void ValidateAssetPacks(PostProcessorContext context)
        {
            var assetPackImporters = AndroidAssetPackImporter.GetAllImporters();

            if (assetPackImporters.Length == 0)
                return;

            var processedAssetPacks = new Dictionary<string, string>();

            foreach (var assetPackImporter in assetPackImporters)
            {
                // The pack name is the directory name without its extension, so
                // Assets/Extras.androidpack yields Extras. Packs with the same name in different
                // folders therefore collide.
                var assetPackName = Path.GetFileNameWithoutExtension(assetPackImporter.assetPath);

                // A reserved name only warns; the pack is still processed below.
                if (assetPackName == AndroidAssetPacks.dataPackName || assetPackName == AndroidAssetPacks.streamingAssetsPackName)
                {
                    Debug.LogWarning(string.Format(AssetPacksReservedNameWarning, assetPackImporter.assetPath));
                }

                // The dictionary maps each name to the first path seen with it, so the error can
                // cite both locations.
                if (processedAssetPacks.ContainsKey(assetPackName))
                {
                    CancelPostProcess.AbortBuild(
                        "Android asset packs with the same name",
                        string.Format(AssetPacksWithSameNameErrorMessage, processedAssetPacks[assetPackName], assetPackImporter.assetPath));
                }

                processedAssetPacks.Add(assetPackName, assetPackImporter.assetPath);

                // Only .gradle files directly in the pack directory are listed, not those in
                // subfolders.
                var assetPackFileNames = Directory.GetFiles(assetPackImporter.assetPath, "*.gradle");

                // Enforce Unix directory separators because this string is part of a Gradle script
                for (var j = 0; j < assetPackFileNames.Length; j++)
                {
                    assetPackFileNames[j] = assetPackFileNames[j].Replace("\\", "/");
                }

                // Receives the unfiltered list, so build.gradle is still there for the name check.
                ValidateAssetPackName(assetPackImporter.assetPath, assetPackFileNames); // Look for the build.gradle in here first

                // Whatever remains after removing the accepted file names is not used. Those paths
                // are listed together in one warning.
                assetPackFileNames = assetPackFileNames.Where(f => !AndroidProjectGradle.AssetPackValidGradleFiles.Contains(Path.GetFileName(f))).ToArray();
                if (assetPackFileNames.Length > 0)
                {
                    Debug.LogWarning(string.Format(AssetPacksGradleFilesIgnoredWarning, assetPackImporter.assetPath, string.Join(", ", assetPackFileNames)));
                }
            }

            if (context.Get<bool>("BuildAppBundle"))
                return;

            Debug.LogWarning(AssetPacksWillNotBeIncludedWarning);
        }

        /// <summary>
        /// First aborts on an invalid directory name. Then, if a build.gradle exists and declares
        /// packName, it warns when that name differs from the directory name and aborts when it
        /// breaks the naming rule. A null list, a missing build.gradle or a missing assignment ends
        /// the check after the directory test.
        /// </summary>
        void ValidateAssetPackName(string assetPackPath, IEnumerable<string> gradleFiles)
        {
            var assetPackDirectoryName = Path.GetFileNameWithoutExtension(assetPackPath);

            if (!m_ValidAssetPackName.IsMatch(assetPackDirectoryName))
            {
                CancelPostProcess.AbortBuild(
                    $"'{assetPackDirectoryName}' is an invalid asset pack name",
                    string.Format(InvalidAssetPackDirectoryNameError,
                        assetPackPath, assetPackDirectoryName));
            }

            if (gradleFiles == null)
                return;

            // Only a file named exactly build.gradle is read; other .gradle files are ignored
            // here.
            var buildGradle = gradleFiles.FirstOrDefault(f => Path.GetFileName(f) == "build.gradle");
            if (string.IsNullOrEmpty(buildGradle))
                return; // we can skip further validation

            var buildGradleContents = File.ReadAllText(buildGradle);

            // A build.gradle without a matching packName line is accepted as is.
            var buildGradleAssetPackNameMatch = m_AssetPackNameRegex.Match(buildGradleContents);
            if (!buildGradleAssetPackNameMatch.Success)
                return;

            var buildGradleAssetPackName = buildGradleAssetPackNameMatch.Groups[1].Value;

            // A mismatch only warns. The rule check below still runs, so a declared name can both
            // differ and abort.
            if (buildGradleAssetPackName != assetPackDirectoryName)
            {
                Debug.LogWarning(string.Format(AssetPackNameMismatchWarning, assetPackPath, buildGradleAssetPackName));
            }

            if (!m_ValidAssetPackName.IsMatch(buildGradleAssetPackName))
            {
                CancelPostProcess.AbortBuild(
                    $"'{buildGradleAssetPackName}' is an invalid asset pack name",
                    string.Format(InvalidAssetPackNameError, buildGradle, buildGradleAssetPackName));
            }
        }

        /// <summary>
        /// Applies only when GameActivity or optimized frame pacing is on, and returns quietly when
        /// no SDK instance is available. CMake is expected at &lt;SDK root&gt;/cmake/&lt;required
        /// version&gt;. If it is absent, a build aborts but an exported project only gets a
        /// warning.
        /// </summary>
        void ValidateCMakeInstallation(PostProcessorContext context)
        {
            var gameActivityUsed = PlayerSettings.Android.applicationEntry.HasFlag(AndroidApplicationEntry.GameActivity) ||
                PlayerSettings.Android.optimizedFramePacing;
            if (!gameActivityUsed)
                return;

            var instance = AndroidSDKTools.GetInstance();
            if (instance == null)
                return;

            var cmakeVersion = Unity.Android.Gradle.AndroidGradle.CMakeVersion.ToString();
            var cmakePath = System.IO.Path.Combine(instance.SDKRootDir, "cmake", cmakeVersion);
            if (!System.IO.Directory.Exists(cmakePath))
            {
                // The manual install steps point at the bin folder under the SDK command-line
                // tools location, where sdkmanager is run.
                var sdkManagerDir = UnityEditor.Utils.Paths.Combine(
                    AndroidSDKTools.DetermineToolsLocation(instance.SDKRootDir, false), "bin");

                var message =
                    $"The build requires CMake {cmakeVersion} to be present.\n(Directory \"{cmakePath}\" is missing)\n" +
                    "You can install CMake manually:\n" +
                    "* Open terminal (might require administrative privileges depending on where Android SDK is installed)\n" +
                    $"* Navigate to \"{sdkManagerDir}\"\n" +
                    $"* Execute {Utils.Bat("sdkmanager")} --install \"cmake;{cmakeVersion}\"\n";

                var exportAndroidProject = context.Get<bool>("ExportAndroidProject");
                if (exportAndroidProject)
                    Debug.LogWarning(message);
                else
                    CancelPostProcess.AbortBuild($"Missing CMake {cmakeVersion}", message);
            }
        }

        /// <summary>
        /// Source builds skip this check. Stripped builds need the static runtime archive for the
        /// corrected ABI plus the external archive from the common folder. Other builds need
        /// libunity.so. Any missing file aborts.
        /// </summary>
        void CheckUnityLibraryForArchitecture(PostProcessorContext context, AndroidTargetDeviceType deviceType)
        {
            var sourceBuild = context.Get<bool>("SourceBuild");
            if (sourceBuild)
                return;

            // The runtime library's folder uses the ABI returned here, which depends on the Armv9
            // security-features setting. The common archive below keeps the original
            // deviceType.ABI.
            var correctDeviceType = AndroidTargetDeviceType.GetCorrectDeviceType(deviceType, PlayerSettings.Android.enableArmv9SecurityFeatures);
            var architectureName = correctDeviceType.ABI;
            string[] paths;
            var stripEngine = context.Get<bool>("StripEngineCode");
            if (stripEngine)
            {
                var architecturePath = UnityEditor.Utils.Paths.Combine(
                    TasksCommon.GetStaticLibsDirectory(context),
                    architectureName);
                var architecturePathCommon = UnityEditor.Utils.Paths.Combine(
                    TasksCommon.GetCommonStaticLibsDirectory(context),
                    deviceType.ABI);
                paths = new string[]
                {
                    UnityEditor.Utils.Paths.Combine(
                        architecturePath,
                        "libunityruntime.a"),
                    // CommonStaticLibs folder contain files common across all architectures.
                    UnityEditor.Utils.Paths.Combine(
                        architecturePathCommon,
                        "libunityexternal.a")
                };
            }
            else
            {
                var architecturePath = UnityEditor.Utils.Paths.Combine(
                    TasksCommon.GetLibsDirectory(context),
                    architectureName);
                paths = new string[]
                {
                    UnityEditor.Utils.Paths.Combine(
                        architecturePath,
                        "libunity.so")
                };
            }

            // Every expected path is checked, and the message names the corrected ABI and the
            // exact missing path.
            foreach (var path in paths)
            {
                if (!File.Exists(path))
                    CancelPostProcess.AbortBuild("Unable to package apk", "Unity library missing for the selected architecture " + architectureName + " (" + path + ") !");
            }
        }

        /// <summary>
        /// Builds the jam command for the missing player library, adding suffixes in a fixed order:
        /// architecture, IL2CPP, NoDevelopment, Static. Example: ARM64, IL2CPP, Release and
        /// stripping outside Windows gives ./jam AndroidPlayer64IL2CPPNoDevelopmentStatic
        /// -sCONFIG=release.
        /// </summary>
        public string GetBuildCommand(PostProcessorContext context, AndroidTargetDeviceType deviceType)
        {
            var buildType = context.Get<AndroidBuildType>("BuildType");
            var scriptingBackend = context.Get<ScriptingImplementation>("ScriptingBackend");
            var stripEngine = context.Get<bool>("StripEngineCode");
            var arch = deviceType.TargetArchitecture;
            // Outside the Windows Editor, jam is run from the current directory as ./jam.
            string jam = Application.platform == RuntimePlatform.WindowsEditor ? "jam" : "./jam";
            jam += " AndroidPlayer";
            // ARMv7 and any value not listed add no architecture suffix.
            switch (arch)
            {
                case AndroidArchitecture.X86:
                    jam += "X86";
                    break;
                case AndroidArchitecture.ARM64:
                    jam += "64";
                    break;
                case AndroidArchitecture.X86_64:
                    jam += "X64";
                    break;
            }
            if (scriptingBackend == ScriptingImplementation.IL2CPP)
                jam += "IL2CPP";
            if (buildType == AndroidBuildType.Release)
                jam += "NoDevelopment";
            // Static is added only for IL2CPP; stripping under Mono leaves the target unchanged.
            if (scriptingBackend == ScriptingImplementation.IL2CPP && stripEngine)
                jam += "Static";
            // Development builds also get -sCONFIG=release. Other build types get no config flag.
            if (buildType == AndroidBuildType.Release || buildType == AndroidBuildType.Development)
                jam += " -sCONFIG=release";
            return jam;
        }

        /// <summary>
        /// Mono checks libmonobdwgc-2.0.so in the Mono libs folder for ARMv7 only. IL2CPP checks
        /// libmain.so for each selected ABI. Any other backend checks nothing.
        /// </summary>
        void EnsureScriptingBackendLibrariesAreAvailable(PostProcessorContext context)
        {
            var architecture = context.Get<AndroidArchitecture>("TargetArchitectures");
            foreach (var deviceType in AndroidTargetDeviceType.All)
            {
                var scriptingBackend = context.Get<ScriptingImplementation>("ScriptingBackend");
                switch (scriptingBackend)
                {
                    case ScriptingImplementation.Mono2x:
                        if (deviceType.TargetArchitecture != AndroidArchitecture.ARMv7) // we don't need to check other architecture - mono doesn't support/need it
                            continue;
                        if ((architecture & deviceType.TargetArchitecture) != AndroidArchitecture.None)
                            CheckScriptingBackendLibraryForArchitecture(context, deviceType, UnityEditor.Utils.Paths.Combine(TasksCommon.GetMonoLibsDirectory(context), deviceType.ABI, "libmonobdwgc-2.0.so"));
                        break;
                    case ScriptingImplementation.IL2CPP:
                        if ((architecture & deviceType.TargetArchitecture) != AndroidArchitecture.None)
                            CheckScriptingBackendLibraryForArchitecture(context, deviceType, UnityEditor.Utils.Paths.Combine(TasksCommon.GetLibsDirectory(context), deviceType.ABI, "libmain.so"));
                        break;
                }
            }
        }

        /// <summary>
        /// Returns at once when the library exists. Otherwise it aborts with the backend name, the
        /// ABI and the path.
        /// </summary>
        void CheckScriptingBackendLibraryForArchitecture(PostProcessorContext context, AndroidTargetDeviceType deviceType, string libPath)
        {
            if (File.Exists(libPath))
                return;

            var scriptingBackend = context.Get<ScriptingImplementation>("ScriptingBackend");
            var message = $"{scriptingBackend} library missing for the selected architecture '{deviceType.ABI}' ('{libPath}')!";
            // In developer Editor builds, the jam command is also copied to the system clipboard
            // and appended to the message.
            if (Unsupported.IsDeveloperBuild())
            {
                var command = GetBuildCommand(context, deviceType);
                GUIUtility.systemCopyBuffer = command;
                message = $"{message}\nExecute (copied to clipboard):\n{command}";
            }

            CancelPostProcess.AbortBuild("Unable to package apk", message);
        }

        /// <summary>
        /// The default keystore needs no passwords. A custom one needs both the keystore password
        /// and the key alias password non-empty.
        /// </summary>
        bool ArePasswordsProvided()
        {
            return !PlayerSettings.Android.useCustomKeystore || (PlayerSettings.Android.keystorePass.Length != 0 && PlayerSettings.Android.keyaliasPass.Length != 0);
        }

        /// <summary>
        /// Only a custom keystore has to exist on disk, and its path is resolved to a full path
        /// first.
        /// </summary>
        bool KeystoreExists()
        {
            return !PlayerSettings.Android.useCustomKeystore || File.Exists(PlayerSettings.Android.GetAndroidKeystoreFullPath());
        }

        /// <summary>
        /// Each template in the plugin folder goes to the updater at the same index, so the two
        /// arrays must keep the same order. A missing file is skipped. A file is rewritten, with a
        /// backup, only when its updater returns different text.
        /// </summary>
        void DetectAndUpdateOldFiles(PostProcessorContext context)
        {
            var pluginPath = Constants.AndroidPluginPath;
            var updateDelegates = new[] {
                new Func<string, string, string, string>(UpdateMainTemplateFile),
                new Func<string, string, string, string>(UpdateLauncherTemplate),
                new Func<string, string, string, string>(UpdateGradleTemplate),
            };

            var files = new[] { "mainTemplate.gradle", "launcherTemplate.gradle", "gradleTemplate.properties" };
            for (var i = 0; i < files.Length; ++i)
            {
                var shortName = files[i];
                var filepath = Path.Combine(pluginPath, shortName);
                if (!File.Exists(filepath))
                    continue;

                var originalContents = File.ReadAllText(filepath);
                var updated = updateDelegates[i](shortName, filepath, originalContents);
                if (!originalContents.Equals(updated))
                    UpdateFileWithBackup(filepath, updated);
            }
        }

        /// <summary>
        /// Applies three upgrades in turn, each to the result of the one before. Declining, or
        /// running in batch mode, aborts for the library and compression upgrades but only logs an
        /// error for useProguard. If nothing is needed, the content comes back unchanged.
        /// </summary>
        static string UpdateMainTemplateFile(string fileName, string filePath, string content)
        {
            if (GradleTemplateUpdater.UpdateToLibraryNeeded(content))
            {
                var message = fileName + " file is using the old android application format and needs to be upgraded to function as an android library.";
                if (!InternalEditorUtility.inBatchMode &&
                    EditorUtility.DisplayDialog(CreateFileUpdateWindowTitle(fileName),
                        "We've detected that your custom " + message + " We can try to do this automatically, your current " + fileName + " file will be backed up. Continue?",
                        "Yes", "Cancel"))
                {
                    content = GradleTemplateUpdater.UpdateGradleTemplateToLibrary(content);
                }
                else
                {
                    CancelPostProcess.AbortBuild("Error", message);
                }
            }

            if (GradleTemplateUpdater.UpdateToControlProguardInPropertiesNeeded(content))
            {
                if (!InternalEditorUtility.inBatchMode &&
                    EditorUtility.DisplayDialog(CreateFileUpdateWindowTitle(fileName),
                        CreateMessageToAskToUpgradeGradleManifest(filePath, false),
                        "Yes", "Cancel"))
                {
                    content = GradleTemplateUpdater.RemoveUseProguardFromTemplate(content);
                }
                else
                {
                    Debug.LogError(CreateMessageToAskToUpgradeGradleManifest(filePath, true));
                }
            }

            if (GradleTemplateUpdater.UpdateCompressionSettingsNeeded(content))
            {
                // CanUpdate is checked before the dialog, so a template that cannot be rewritten
                // automatically aborts without asking.
                if (!InternalEditorUtility.inBatchMode &&
                    GradleTemplateUpdater.CanUpdateMainGradleCompressionSettings(content) &&
                    EditorUtility.DisplayDialog(CreateFileUpdateWindowTitle(fileName),
                        CreateMessageToAskToUpgradeAaptOptionsInGradleManifest(filePath, false),
                        "Yes", "Cancel"))
                {
                    content = GradleTemplateUpdater.UpdateMainGradleCompressionSettings(content);
                }
                else
                {
                    CancelPostProcess.AbortBuild("Error", CreateAaptOptionsUpdateErrorMessage(fileName));
                }
            }

            return content;
        }

        /// <summary>
        /// Runs the same useProguard and compression steps as the main template, without the
        /// library upgrade, using the launcher-specific compression helpers.
        /// </summary>
        static string UpdateLauncherTemplate(string fileName, string filePath, string content)
        {
            if (GradleTemplateUpdater.UpdateToControlProguardInPropertiesNeeded(content))
            {
                if (!InternalEditorUtility.inBatchMode &&
                    EditorUtility.DisplayDialog(CreateFileUpdateWindowTitle(fileName),
                        CreateMessageToAskToUpgradeGradleManifest(filePath, false),
                        "Yes", "Cancel"))
                {
                    content = GradleTemplateUpdater.RemoveUseProguardFromTemplate(content);
                }
                else
                {
                    Debug.LogError(CreateMessageToAskToUpgradeGradleManifest(filePath, true));
                }
            }

            if (GradleTemplateUpdater.UpdateCompressionSettingsNeeded(content))
            {
                if (!InternalEditorUtility.inBatchMode &&
                    GradleTemplateUpdater.CanUpdateLauncherGradleCompressionSettings(content) &&
                    EditorUtility.DisplayDialog(CreateFileUpdateWindowTitle(fileName),
                        CreateMessageToAskToUpgradeAaptOptionsInGradleManifest(filePath, false),
                        "Yes", "Cancel"))
                {
                    content = GradleTemplateUpdater.UpdateLauncherGradleCompressionSettings(content);
                }
                else
                {
                    CancelPostProcess.AbortBuild("Error", CreateAaptOptionsUpdateErrorMessage(fileName));
                }
            }

            return content;
        }

        /// <summary>
        /// Only the compression step applies here. Accepting adds the unityStreamingAssets
        /// constant, while declining or batch mode aborts.
        /// </summary>
        static string UpdateGradleTemplate(string fileName, string filePath, string content)
        {
            if (GradleTemplateUpdater.UpdateCompressionSettingsNeeded(content))
            {
                if (!InternalEditorUtility.inBatchMode &&
                    EditorUtility.DisplayDialog(CreateFileUpdateWindowTitle(fileName),
                        CreateMessageToAskToUpgradeAaptOptionsInGradleManifest(filePath, false),
                        "Yes", "Cancel"))
                {
                    content = GradleTemplateUpdater.AddStreamableAssetsConstant(content);
                }
                else
                {
                    CancelPostProcess.AbortBuild("Error", fileName + " should contain \"unityStreamingAssets=.unity3d**STREAMING_ASSETS**\" so that Unity engine could insert file types which should not be compressed during apk build procedure.");
                }
            }

            return content;
        }

        static string CreateFileUpdateWindowTitle(string fileName)
        {
            return fileName + " needs to be updated!";
        }

        /// <summary>
        /// A true returnShortMessage gives the form that is logged after a decline. False gives the
        /// dialog question, which offers the automatic fix and mentions the backup.
        /// </summary>
        static string CreateMessageToAskToUpgradeGradleManifest(string templateFile, bool returnShortMessage)
        {
            var message = templateFile + " file is using a deprecated way of controlling which tool should be used to do the minification. To fix this, remove \"useProguard\" entries yourself.";
            if (returnShortMessage)
            {
                return message + " If not fixed, your build can fail.";
            }
            else
                return "We've detected that your custom " + message + " We can also do this automatically, your current " + Path.GetFileName(templateFile) + " file will be backed up. Continue?";
        }

        /// <summary>
        /// Same two forms as the useProguard message: a short warning to log, or a dialog question
        /// offering the automatic fix.
        /// </summary>
        static string CreateMessageToAskToUpgradeAaptOptionsInGradleManifest(string templateFile, bool returnShortMessage)
        {
            var message = templateFile + " file is using a deprecated way of controlling which types of assets should not be compressed. To fix this you can update aaptOptions noCompress property yourself by adding unityStreamingAssets constant (like this: + unityStreamingAssets.tokenize(', ')) to it and also making sure that unityStreamingAssets constant is defined in gradle.properties file (like this: unityStreamingAssets=.unity3d**STREAMING_ASSETS**).";
            if (returnShortMessage)
            {
                return message + " If not fixed, your build might fail or suffer from increased loading times.";
            }
            else
                return "We've detected that your custom " + message + " We can also do this automatically, your current " + Path.GetFileName(templateFile) + " file will be backed up. Continue?";
        }

        static string CreateAaptOptionsUpdateErrorMessage(string fileName)
        {
            return fileName + " file is using the old aaptOptions noCompress property definition which does not include types defined by unityStreamingAssets constant.";
        }

        /// <summary>
        /// For an invalid identifier, selects the PlayerSettings asset so the inspector shows it,
        /// then aborts with the naming rules.
        /// </summary>
        static void CheckPackageName(string packageName)
        {
            if (!Utils.IsValidAndroidBundleIdentifier(packageName))
            {
                var sb = new StringBuilder("Please set the Package Name in the Player Settings.")
                    .Append(" The value must follow the convention 'com.YourCompanyName.YourProductName'")
                    .AppendLine(" and must contain only alphanumeric and underscore characters.")
                    .Append("Each segment must start with an alphabetical character.");

                // Trigger PlayerSettings GUI panel in case it is the reason of skipped build
                Selection.activeObject = Unsupported.GetSerializedAssetInterfaceSingleton("PlayerSettings");
                CancelPostProcess.AbortBuild("Package Name has not been set up correctly", sb.ToString());
            }
        }

        // Create a backup of the given file with extension ".backup" and
        // update the file with the given contents.
        // If more than one backup occurs, naming convention is filename.ext.backup2, filename.ext.backup3, etc.
        static void UpdateFileWithBackup(string path, string contents)
        {
            // Starts at 2 because the first backup has no number. If .backup and .backup2 already
            // exist, the loop settles on .backup3.
            var i = 2;
            var destPath = path + ".backup";

            while (true)
            {
                if (!File.Exists(destPath))
                    break;

                destPath = string.Format("{0}.backup{1}", path, i++);
            }

            // The copy comes first so the backup holds the old contents. The chosen name is always
            // free, so the copy never has to overwrite.
            File.Copy(path, destPath);
            File.WriteAllText(path, contents);
        }
    }
}

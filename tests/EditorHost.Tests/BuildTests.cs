/*
 * Drives the Android build end to end and checks its results on disk, in the combined output and
 * in the tools' command-line log. Projects are created in fresh temporary folders by NewProject
 * and its helpers, which add an editor script or an [InitializeOnLoad] settings script. Builds
 * then run one of two ways: in-process through Build and Program.Build, or in a separate process
 * through EditorProcess.Run, which returns the exit code and the joined stdout and stderr. The
 * in-process route lets a test see FailingModifier and Debug.Messages. The assembly attribute
 * turns off parallel test runs, so the static FailingModifier.Active flag and the shared
 * Debug.Messages are never touched by two tests at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Protobuf;
using Unity.Android.Gradle;
using UnityEditor.Android;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EditorHost.Tests
{
    /// <summary>A user's project-file modifier that fails, in the test that asks for it.</summary>
    public class FailingModifier : AndroidProjectFilesModifier
    {
        /// <summary>
        /// Static and shared by every in-process build in this assembly;
        /// Build_StopsWhenAUserModifierFails sets it around its own build and clears it in a
        /// finally block.
        /// </summary>
        public static bool Active;

        /// <summary>
        /// Runs during in-process builds, where the thrown message is expected to come back in
        /// Debug.Messages as "Modifying Android project files: no signing config".
        /// </summary>
        public override void OnModifyAndroidProjectFiles(AndroidProjectFiles projectFiles)
        {
            // While inactive the method returns without touching the project files, so the other
            // in-process builds (the export test and the SDK and package-name test) go through
            // unchanged.
            if (Active)
                throw new InvalidOperationException("no signing config");
        }
    }

    /// <summary>
    /// Tests that need a fresh editor session, or that load project scripts, use EditorProcess.Run;
    /// those that inspect exceptions or Debug.Messages call Build in-process.
    /// </summary>
    public class BuildTests
    {
        /// <summary>A new project in a temporary folder with one scene, Assets/Scenes/Main.unity.</summary>
        internal static string NewProject()
        {
            // CreateTempSubdirectory makes a new uniquely named folder on each call, so no two
            // tests share a project; nothing here deletes it afterwards.
            var project = Directory.CreateTempSubdirectory("project").FullName;
            Directory.CreateDirectory(Path.Combine(project, "Assets", "Scenes"));
            // The scene text is checked byte for byte later, when it shows up in the export as
            // level0.
            File.WriteAllText(Path.Combine(project, "Assets", "Scenes", "Main.unity"), "scene: Main\n");
            return project;
        }

        /// <summary>A new project, built by the editor start with the given options.</summary>
        static string Build(params string[] options)
        {
            // Each call gets its own new project, so repeated Build calls in one test never export
            // over each other.
            var project = NewProject();
            // --project and --output come first and the caller's options are appended after them;
            // the output is always the project's Build folder, and the return value of
            // Program.Build is what the callers treat as the export folder.
            return Program.Build(Options.Parse(new[] { "--project", project, "--output", Path.Combine(project, "Build") }.Concat(options)));
        }

        /// <summary>The build exports a Gradle project written through 001, with the scene as player data.</summary>
        [Fact]
        public void Build_ExportsTheGradleProject()
        {
            // Only --package is added, so every other value in the export comes from the defaults.
            var output = Build("--package", "com.acme.rocket");

            // The package name given on the command line appears as the launcher module's
            // applicationId.
            Assert.Contains("applicationId \"com.acme.rocket\"", File.ReadAllText(Path.Combine(output, "launcher", "build.gradle")));
            Assert.Contains("apply plugin: 'com.android.library'", File.ReadAllText(Path.Combine(output, "unityLibrary", "build.gradle")));
            Assert.Contains("include ':unityLibrary'", File.ReadAllText(Path.Combine(output, "settings.gradle")));
            // local.properties must begin with the SDK path entry, not merely contain it.
            Assert.StartsWith("sdk.dir=", File.ReadAllText(Path.Combine(output, "local.properties")));
            Assert.Contains("org.gradle.jvmargs", File.ReadAllText(Path.Combine(output, "gradle.properties")));
            Assert.Contains("UnityPlayerActivity", File.ReadAllText(Path.Combine(output, "unityLibrary", "src", "main", "AndroidManifest.xml")));
            // The single scene's text "scene: Main\n" arrives unchanged as the player data file
            // level0.
            Assert.Equal("scene: Main\n", File.ReadAllText(Path.Combine(output, "unityLibrary", "src", "main", "assets", "bin", "Data", "level0")));
        }

        /// <summary>The project's Android plugins go to their places in the library; another platform's stays out.</summary>
        [Fact]
        public void Build_CopiesTheProjectsAndroidPlugins()
        {
            var project = NewProject();
            var android = Path.Combine(project, "Assets", "Plugins", "Android");
            Directory.CreateDirectory(Path.Combine(android, "libs", "armeabi-v7a"));
            Directory.CreateDirectory(Path.Combine(project, "Assets", "Plugins", "iOS"));
            File.WriteAllText(Path.Combine(android, "billing.aar"), "aar");
            File.WriteAllText(Path.Combine(android, "B.java"), "package a;\nclass B {}\n");
            File.WriteAllText(Path.Combine(android, "libs", "armeabi-v7a", "libbar.so"), "so");
            File.WriteAllText(Path.Combine(project, "Assets", "Plugins", "iOS", "libios.so"), "so");

            var (exitCode, output) = EditorProcess.Run("build", "--project", project);

            // The combined output serves as the assertion message, so a failed build shows its
            // log.
            Assert.True(exitCode == 0, output);
            var library = Path.Combine(project, "Build", "unityLibrary");
            Assert.True(File.Exists(Path.Combine(library, "libs", "billing.aar")));
            // The expected java/a/B.java path follows the source's "package a;" line, not the
            // file's location under Plugins/Android.
            Assert.True(File.Exists(Path.Combine(library, "src", "main", "java", "a", "B.java")));
            // The ABI folder name armeabi-v7a is kept under jniLibs.
            Assert.True(File.Exists(Path.Combine(library, "src", "main", "jniLibs", "armeabi-v7a", "libbar.so")));
            Assert.Empty(Directory.GetFiles(Path.Combine(project, "Build"), "libios.so", SearchOption.AllDirectories));
        }

        /// <summary>The game's calls to the tracked Android members, in the player's assembly, are reported, and GameMode brings the game mode config.</summary>
        [Fact]
        public void Build_ReportsTheTrackedAndroidMembersTheGameUses()
        {
            var project = NewProject();
            Directory.CreateDirectory(Path.Combine(project, "Assets", "Scripts"));
            File.WriteAllText(Path.Combine(project, "Assets", "Scripts", "Game.cs"), @"
using UnityEngine.Android;
public class Game
{
    public void Load() => AndroidGame.SetGameState(true, AndroidGameState.Content);
    public AndroidGameMode Mode() => AndroidGame.GameMode;
    public void Ready() => DiagnosticsReporting.CallReportFullyDrawn();
}");

            var (exitCode, output) = EditorProcess.Run("build", "--project", project);

            Assert.True(exitCode == 0, output);
            // Each event must come with version 1 and the payload {"targetSdkVersion":34}; the
            // doubled braces in the interpolated string stand for literal braces.
            foreach (var name in new[] { "androidSetGameStateInUse", "androidGetGameModeInUse", "androidReportFullyDrawnOverrideInUse" })
                Assert.Contains($"Analytics event {name} v1: {{\"targetSdkVersion\":34}}", output);
            var main = Path.Combine(project, "Build", "unityLibrary", "src", "main");
            // game_mode_config.xml is present because the script reads AndroidGame.GameMode.
            Assert.True(File.Exists(Path.Combine(main, "res", "xml", "game_mode_config.xml")));
            // The script under Assets/Scripts is compiled into Assembly-CSharp.dll, the player
            // assembly in which the tracked calls were found.
            Assert.True(File.Exists(Path.Combine(main, "assets", "bin", "Data", "Managed", "Assembly-CSharp.dll")));
        }

        /// <summary>A new project with the given script in its Assets/Editor.</summary>
        static string ProjectWithScript(string name, string script)
        {
            var project = NewProject();
            Directory.CreateDirectory(Path.Combine(project, "Assets", "Editor"));
            // Assets/Editor is where these tests place modifier and settings scripts, which the
            // build compiles and loads.
            File.WriteAllText(Path.Combine(project, "Assets", "Editor", name), script);
            return project;
        }

        /// <summary>A user's modifier script in the project is compiled and loaded; it edits a generated file and writes the extra file it declared.</summary>
        [Fact]
        public void Build_RunsTheUsersProjectFilesModifier()
        {
            // Setup declares extra/gradle.properties as an output before the callback runs;
            // OnModifyAndroidProjectFiles then edits the generated gradle.properties and provides
            // the content of that declared file.
            var project = ProjectWithScript("ExtraPropertiesModifier.cs", @"
using Unity.Android.Gradle;
using UnityEditor.Android;

public class ExtraPropertiesModifier : AndroidProjectFilesModifier
{
    public override AndroidProjectFilesModifierContext Setup()
    {
        var context = new AndroidProjectFilesModifierContext();
        context.Outputs.AddGradlePropertiesFile(""extra/gradle.properties"");
        return context;
    }

    public override void OnModifyAndroidProjectFiles(AndroidProjectFiles projectFiles)
    {
        projectFiles.GradleProperties.JvmArgs.Set(""-Xmx1024M"");
        var extra = new GradlePropertiesFile();
        extra.Parallel.Set(false);
        projectFiles.SetGradlePropertiesFile(""extra/gradle.properties"", extra);
    }
}");

            var (exitCode, output) = EditorProcess.Run("build", "--project", project);

            Assert.True(exitCode == 0, output);
            // Properties are written as "key = value" with spaces, so the check must match that
            // exact spacing.
            Assert.Contains("org.gradle.jvmargs = -Xmx1024M", File.ReadAllText(Path.Combine(project, "Build", "gradle.properties")));
            // The declared extra file lands under Build/extra with the parallel flag the modifier
            // set to false.
            Assert.Contains("org.gradle.parallel = false", File.ReadAllText(Path.Combine(project, "Build", "extra", "gradle.properties")));
        }

        /// <summary>The Visual Studio build system exports the Gradle project into Build/Gradle under the ".template" names, which the user's modifier edits; an unknown build system stops the build.</summary>
        [Fact]
        public void Build_ExportsTheVisualStudioGradleProject()
        {
            // This modifier declares no outputs and only changes the JVM arguments, which must
            // reach the renamed gradle.properties.template.
            var project = ProjectWithScript("JvmArgsModifier.cs", @"
using UnityEditor.Android;

public class JvmArgsModifier : AndroidProjectFilesModifier
{
    public override void OnModifyAndroidProjectFiles(AndroidProjectFiles projectFiles) => projectFiles.GradleProperties.JvmArgs.Set(""-Xmx1024M"");
}");

            // --build-system VisualStudio moves the export into Build/Gradle and gives the Gradle
            // scripts a .template suffix.
            var (exitCode, output) = EditorProcess.Run("build", "--project", project, "--build-system", "VisualStudio");

            Assert.True(exitCode == 0, output);
            var gradle = Path.Combine(project, "Build", "Gradle");
            // gradlew.bat keeps its own name; only the Gradle scripts carry .template.
            foreach (var file in new[] { "build.gradle.template", "settings.gradle.template", "launcher/build.gradle.template", "unityLibrary/build.gradle.template", "gradlew.bat" })
                Assert.True(File.Exists(Path.Combine(gradle, file)), file);
            // The modifier still edits gradle.properties in this layout, and the file it writes is
            // named gradle.properties.template.
            Assert.Contains("org.gradle.jvmargs = -Xmx1024M", File.ReadAllText(Path.Combine(gradle, "gradle.properties.template")));
            (exitCode, output) = EditorProcess.Run("build", "--project", project, "--build-system", "Ant");
            // The same project with the unknown value Ant has to exit with code 1 and name the
            // rejected value.
            Assert.Equal(1, exitCode);
            Assert.Contains("Unknown build system 'Ant'", output);
        }

        /// <summary>A script that does not compile stops the build with the compiler's error.</summary>
        [Fact]
        public void Build_StopsOnAScriptThatDoesNotCompile()
        {
            // The field "int x" has no semicolon before "}"; counting from column 1, that "}" sits
            // in column 29, which is where the expected CS1002 error points.
            var project = ProjectWithScript("Broken.cs", "public class Broken { int x }\n");

            var (exitCode, output) = EditorProcess.Run("build", "--project", project);

            Assert.Equal(1, exitCode);
            // The error is reported with the script's path relative to the project, in compiler
            // format: file(line,column): error code: message.
            Assert.Contains(Path.Combine("Assets", "Editor", "Broken.cs") + "(1,29): error CS1002: ; expected", output);
            // A compile failure stops the build before the export starts, so no Build folder is
            // created.
            Assert.False(Directory.Exists(Path.Combine(project, "Build")));
        }

        /// <summary>A modifier that throws fails the callback's node; the editor logs the node's error and the build stops.</summary>
        [Fact]
        public void Build_StopsWhenAUserModifierFails()
        {
            // The flag is set only for this build and cleared in the finally block, so a failed
            // assertion cannot leave other in-process builds failing.
            FailingModifier.Active = true;
            try
            {
                // Build runs in-process, so the modifier's exception is expected to come out of
                // Program.Build as some exception.
                Assert.ThrowsAny<Exception>(() => Build());
            }
            finally
            {
                FailingModifier.Active = false;
            }

            // Debug.Messages gathers (LogType, text) pairs; the node's error is expected as a
            // single Error entry whose text is the modifier's message after the "Modifying Android
            // project files: " prefix.
            Assert.Contains(new KeyValuePair<LogType, string>(LogType.Error, "Modifying Android project files: no signing config"), Debug.Messages);
        }

        /// <summary>Build And Run: Gradle builds the package through java, it is copied to Build.apk, installed on the scanned device and started.</summary>
        [Fact]
        public void Build_WithApkAndRun_BuildsInstallsAndStartsThePackage()
        {
            var project = NewProject();

            // ToolsLog supplies an environment in which the tools write each command line they get
            // to the log file read below.
            var (exitCode, _) = EditorProcess.Run(EditorProcess.ToolsLog(out var log), "build", "--project", project, "--apk", "--run");

            Assert.Equal(0, exitCode);
            Assert.True(File.Exists(Path.Combine(project, "Build.apk")));
            var lines = File.ReadAllLines(log);
            // Gradle runs through java with GradleMain as the entry point and assembleRelease as
            // the last argument.
            Assert.Contains(lines, l => l.StartsWith("java ") && l.Contains("org.gradle.launcher.GradleMain") && l.EndsWith(" assembleRelease"));
            // The package is installed with -r on emulator-5554, the device the scan reports,
            // using the copied Build.apk path.
            Assert.Contains($"adb -s emulator-5554 install -r {Path.Combine(project, "Build.apk")}", lines);
            // Without --package the default identifier com.example.game is started with the
            // UnityPlayerActivity component.
            Assert.Contains("adb -s emulator-5554 shell am start -n com.example.game/com.unity3d.player.UnityPlayerActivity", lines);
        }

        /// <summary>The build program's symbols package moves beside the package, where 7-Zip drops the libraries the settings leave out; an unknown choice stops the build.</summary>
        [Fact]
        public void Build_WithSymbols_LeavesTheSymbolsPackageBesideThePackage()
        {
            var project = NewProject();

            var (exitCode, output) = EditorProcess.Run(EditorProcess.ToolsLog(out var log), "build", "--project", project, "--apk", "--symbols", "public");
            var (wrongExitCode, wrongOutput) = EditorProcess.Run("build", "--project", project, "--apk", "--symbols", "all");

            Assert.True(exitCode == 0, output);
            Assert.True(File.Exists(Path.Combine(project, "Build.apk")));
            using (var symbols = System.IO.Compression.ZipFile.OpenRead(Path.Combine(project, "Build-1.0-v1.symbols.zip")))
                Assert.Equal(new[] { "armeabi-v7a/libmain.so", "armeabi-v7a/libmonobdwgc-2.0.so", "armeabi-v7a/libunity.so" }, symbols.Entries.Select(e => e.FullName).OrderBy(n => n));
            Assert.Contains($"7za d {Path.Combine(project, "Build-1.0-v1.symbols.zip")} */libgame.so */libswappywrapper.so", File.ReadAllLines(log));
            Assert.Equal(1, wrongExitCode);
            Assert.Contains("Unknown symbols choice 'all'", wrongOutput);
        }

        /// <summary>A new project whose [InitializeOnLoad] script, Assets/Editor/ProjectSettings.cs, runs the given statements.</summary>
        static string ProjectWithSettings(string statements) => ProjectWithScript("ProjectSettings.cs", @"
using Unity.Android.Types;
using UnityEditor;
using UnityEditor.Build;

[InitializeOnLoad]
public static class ProjectSettings
{
    static ProjectSettings()
    {
" + statements + @"
    }
}");

        /// <summary>A new project whose script selects ARM64 with the given scripting backend.</summary>
        static string Arm64Project(string backend) => ProjectWithSettings(
            "PlayerSettings.SetScriptingBackend(NamedBuildTarget.Android, ScriptingImplementation." + backend + "); PlayerSettings.Android.targetArchitectures = AndroidArchitecture.ARM64;");

        /// <summary>An IL2CPP ARM64 project exports the generated sources and the IL2CPP command line for Gradle; with Mono the module refuses ARM64.</summary>
        [Fact]
        public void Build_ExportsTheIl2CppProject()
        {
            // The project script selects IL2CPP and sets ARM64 as the only target architecture.
            var project = Arm64Project("IL2CPP");
            File.WriteAllText(Path.Combine(project, "Assets", "Game.cs"), "public class Game { }\n");

            var (exitCode, output) = EditorProcess.Run("build", "--project", project);
            var (monoExitCode, monoOutput) = EditorProcess.Run("build", "--project", Arm64Project("Mono2x"));

            Assert.True(exitCode == 0, output);
            // The IL2CPP ARM64 build must print nothing that mentions 32-bit.
            Assert.DoesNotContain("32-bit", output);
            var library = Path.Combine(project, "Build", "unityLibrary");
            Assert.True(File.Exists(Path.Combine(library, "src", "main", "Il2CppOutputProject", "Source", "il2cppOutput", "Assembly-CSharp.cpp")));
            var gradle = File.ReadAllText(Path.Combine(library, "build.gradle"));
            // The exported Gradle script builds the IL2CPP command line itself and passes each
            // architecture to it.
            Assert.Contains("commandLineArgs.add(\"--architecture=\" + architecture)", gradle);
            Assert.Contains("'Release', 'arm64', 'arm64-v8a'", gradle);
            Assert.Equal(1, monoExitCode);
            Assert.Contains("Target architecture not specified: Select at least one Android CPU architecture in Player Settings.", monoOutput);
        }

        /// <summary>An IL2CPP ARM64 package holds the game library and the built engine library; its symbols package has the game library's symbols.</summary>
        [Fact]
        public void Build_PackagesTheIl2CppPlayer()
        {
            var project = Arm64Project("IL2CPP");

            var (exitCode, output) = EditorProcess.Run("build", "--project", project, "--apk", "--symbols", "public");

            Assert.True(exitCode == 0, output);
            Assert.True(File.Exists(Path.Combine(project, "Build.apk")));
            // The libraries are checked in the intermediate Gradle project under Library/Bee, not
            // in the Build folder, because this run packs an apk.
            var jniLibs = Path.Combine(project, "Library", "Bee", "Android", "Prj", "IL2CPP", "Gradle", "unityLibrary", "src", "main", "jniLibs", "arm64-v8a");
            Assert.True(File.Exists(Path.Combine(jniLibs, "libil2cpp.so")) && File.Exists(Path.Combine(jniLibs, "libunity.so")));
            // The symbols zip carries ABI-prefixed entry names, so the IL2CPP library shows up as
            // arm64-v8a/libil2cpp.so.
            using (var symbols = System.IO.Compression.ZipFile.OpenRead(Path.Combine(project, "Build-1.0-v1.symbols.zip")))
                Assert.Contains("arm64-v8a/libil2cpp.so", symbols.Entries.Select(e => e.FullName));
        }

        /// <summary>The build reports its custom asset pack to the analytics service, and no feature use when the player uses none.</summary>
        [Fact]
        public void Build_SendsTheAssetPacksBuildEvent()
        {
            var project = NewProject();
            // A folder ending in .androidpack, holding a build.gradle with the asset-pack plugin,
            // counts as one custom asset pack.
            Directory.CreateDirectory(Path.Combine(project, "Assets", "Pack.androidpack"));
            File.WriteAllText(Path.Combine(project, "Assets", "Pack.androidpack", "build.gradle"), "apply plugin: 'com.android.asset-pack'\n");

            var (exitCode, output) = EditorProcess.Run("build", "--project", project);

            Assert.Equal(0, exitCode);
            // The payload reports createCoreAssetPacks false and a count of 1 for the single pack
            // folder.
            Assert.Contains("Analytics event androidAssetPacksBuild v1: {\"createCoreAssetPacks\":false,\"customAssetPacksCount\":1}", output);
            // The project has no scripts, so the asset-packs event must be the only line that
            // starts with "Analytics event".
            Assert.Single(output.Split('\n'), l => l.StartsWith("Analytics event"));
        }

        /// <summary>A project's [InitializeOnLoad] script sets its player settings, which the export carries; --package wins over the script.</summary>
        [Fact]
        public void Build_TakesThePlayerSettingsOfTheProjectsScript()
        {
            // The script runs on load and sets the identifier and bundle version before the build
            // reads them.
            var project = ProjectWithSettings(@"
        PlayerSettings.SetApplicationIdentifier(NamedBuildTarget.Android, ""com.acme.settings"");
        PlayerSettings.bundleVersion = ""2.5"";");

            var (exitCode, output) = EditorProcess.Run("build", "--project", project);

            Assert.True(exitCode == 0, output);
            var launcher = File.ReadAllText(Path.Combine(project, "Build", "launcher", "build.gradle"));
            // The identifier comes from the script, because this run passes no --package.
            Assert.Contains("applicationId \"com.acme.settings\"", launcher);
            Assert.Contains("versionName \"2.5\"", launcher);
            (exitCode, output) = EditorProcess.Run("build", "--project", project, "--package", "com.other.app");
            // Rebuilding the same project with --package overwrites Build, and the command-line
            // value replaces the script's identifier.
            Assert.True(exitCode == 0, output);
            Assert.Contains("applicationId \"com.other.app\"", File.ReadAllText(Path.Combine(project, "Build", "launcher", "build.gradle")));
        }

        /// <summary>An app bundle reports the packages of Packages/manifest.json to the Play Store (none without it), and still builds to Build.aab.</summary>
        [Fact]
        public void Build_WithAab_WritesThePlayDependencies()
        {
            var project = NewProject();
            // The bare project has no Packages/manifest.json, so its dependency list has to decode
            // as empty.
            var bare = NewProject();
            Directory.CreateDirectory(Path.Combine(project, "Packages"));
            File.WriteAllText(Path.Combine(project, "Packages", "manifest.json"), "{ \"dependencies\": { \"com.acme.physics\": \"1.2.0\", \"com.acme.ui\": \"2.0.1\" } }");

            var (exitCode, output) = EditorProcess.Run("build", "--project", project, "--aab");
            var (bareExitCode, _) = EditorProcess.Run("build", "--project", bare, "--aab");

            Assert.True(exitCode == 0, output);
            // An app bundle export writes app-metadata.properties in the launcher module,
            // beginning with the unityVersion entry.
            Assert.StartsWith("unityVersion=", File.ReadAllText(Path.Combine(project, "Build", "launcher", "app-metadata.properties")));
            Assert.Equal(new[] { "com.acme.physics 1.2.0", "com.acme.ui 2.0.1" }, Libraries(project));
            Assert.Equal(0, bareExitCode);
            Assert.Empty(Libraries(bare));
            // With both --apk and --aab the build must succeed, and Build.aab is the file the test
            // then expects.
            Assert.Equal(0, EditorProcess.Run("build", "--project", project, "--apk", "--aab").exitCode);
            Assert.True(File.Exists(Path.Combine(project, "Build.aab")));
        }

        /// <summary>The name and version of each library in the export's launcher/dependencies.pb, an AppDependencies message.</summary>
        static List<string> Libraries(string project)
        {
            // dependencies.pb is parsed by hand at the wire level, with no generated message type.
            var message = new CodedInputStream(File.ReadAllBytes(Path.Combine(project, "Build", "launcher", "dependencies.pb")));
            var libraries = new List<string>();
            // Each top-level field 1 is a length-delimited library entry; ReadTag returns 0 at the
            // end of input, which ends the loop, and any other tag ends it as well.
            while (message.ReadTag() == WireFormat.MakeTag(1, WireFormat.WireType.LengthDelimited))
            {
                // The entry's bytes are parsed as a nested message of their own.
                var library = new CodedInputStream(message.ReadBytes().ToByteArray());
                // The first field of each entry must be field 4, length-delimited, which holds the
                // name and version message.
                Assert.Equal(WireFormat.MakeTag(4, WireFormat.WireType.LengthDelimited), library.ReadTag());
                var unityLibrary = new CodedInputStream(library.ReadBytes().ToByteArray());
                // The tags of the two string fields are read past without checking; the first
                // string is the name and the second the version.
                unityLibrary.ReadTag();
                var name = unityLibrary.ReadString();
                unityLibrary.ReadTag();
                // For example, a name with version 1.2.0 gives the string "<name> 1.2.0".
                libraries.Add(name + " " + unityLibrary.ReadString());
            }
            // IsAtEnd fails the test if the loop stopped on any tag other than field 1 before the
            // end of the data.
            Assert.True(message.IsAtEnd);
            return libraries;
        }

        /// <summary>The library and launcher manifests of a project's export.</summary>
        static (string library, string launcher) Manifests(string project) =>
            (File.ReadAllText(Path.Combine(project, "Build", "unityLibrary", "src", "main", "AndroidManifest.xml")),
             File.ReadAllText(Path.Combine(project, "Build", "launcher", "src", "main", "AndroidManifest.xml")));

        /// <summary>A plain build's manifests carry the default player settings.</summary>
        [Fact]
        public void Build_WritesThePlayerSettingsIntoTheManifests()
        {
            var project = NewProject();

            var (exitCode, output) = EditorProcess.Run("build", "--project", project);

            Assert.True(exitCode == 0, output);
            var (library, launcher) = Manifests(project);
            // Without a settings script the default orientation is written as fullUser.
            Assert.Contains("android:screenOrientation=\"fullUser\"", library);
            Assert.Contains("android:configChanges=\"mcc|mnc|locale|touchscreen|keyboard|keyboardHidden|navigation|orientation|screenLayout|uiMode|screenSize|smallestScreenSize|fontScale|layoutDirection\"", library);
            // The GL ES feature value is checked exactly as written.
            Assert.Contains("<uses-feature android:glEsVersion=\"0x00030000\" />", library);
            // installLocation and isGame belong to the launcher manifest, not the library
            // manifest.
            Assert.Contains("android:installLocation=\"preferExternal\"", launcher);
            Assert.Contains("android:isGame=\"true\"", launcher);
        }

        /// <summary>The settings a project's script sets reach the manifests; a custom library manifest keeps its own permission.</summary>
        [Fact]
        public void Build_WritesTheProjectsSettingsIntoTheManifests()
        {
            var project = ProjectWithSettings(@"
        PlayerSettings.defaultInterfaceOrientation = UIOrientation.Portrait;
        PlayerSettings.Android.forceInternetPermission = true;
        PlayerSettings.Android.androidTVCompatibility = true;
        PlayerSettings.Android.preferredInstallLocation = AndroidPreferredInstallLocation.ForceInternal;
        PlayerSettings.Android.supportedAspectRatioMode = AspectRatioMode.Custom;
        PlayerSettings.Android.maxAspectRatio = 2.1f;");
            Directory.CreateDirectory(Path.Combine(project, "Assets", "Plugins", "Android"));
            // The custom manifest is the player's own UnityManifest.xml with a CAMERA permission
            // inserted before <application>, so only that permission differs from the template.
            File.WriteAllText(Path.Combine(project, "Assets", "Plugins", "Android", "AndroidManifest.xml"),
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AndroidPlayer", "Apk", "UnityManifest.xml")).Replace("<application>", "<uses-permission android:name=\"android.permission.CAMERA\" /><application>"));

            var (exitCode, output) = EditorProcess.Run("build", "--project", project);

            Assert.True(exitCode == 0, output);
            var (library, launcher) = Manifests(project);
            Assert.Contains("android:screenOrientation=\"portrait\"", library);
            // The custom manifest's own permission survives the merge together with the one the
            // settings add.
            Assert.Contains("android.permission.CAMERA", library);
            Assert.Contains("android.permission.INTERNET", library);
            Assert.Contains("android.intent.category.LEANBACK_LAUNCHER", library);
            Assert.Contains("android:installLocation=\"internalOnly\"", launcher);
            Assert.Contains("android:maxAspectRatio=\"2.1\"", launcher);
        }

        /// <summary>With the GameActivity entry the export holds its Java file and native files and keeps its theme.</summary>
        [Fact]
        public void Build_ExportsTheGameActivityEntry()
        {
            // Switching the application entry to GameActivity is the only setting the script
            // makes.
            var project = ProjectWithSettings("PlayerSettings.Android.applicationEntry = AndroidApplicationEntry.GameActivity;");

            var (exitCode, output) = EditorProcess.Run("build", "--project", project);

            Assert.True(exitCode == 0, output);
            var main = Path.Combine(project, "Build", "unityLibrary", "src", "main");
            // The GameActivity Java player class is exported under the com.unity3d.player package
            // path.
            Assert.True(File.Exists(Path.Combine(main, "java", "com", "unity3d", "player", "UnityPlayerGameActivity.java")));
            Assert.True(File.Exists(Path.Combine(main, "cpp", "GameActivity", "GameActivity.cpp")));
            // styles.xml keeps the GameActivity theme name.
            Assert.Contains("BaseUnityGameActivityTheme", File.ReadAllText(Path.Combine(main, "res", "values", "styles.xml")));
        }

        /// <summary>A path that holds no SDK and a package name against the convention stop the build.</summary>
        [Fact]
        public void Build_StopsOnAMissingSdkOrABadPackageName()
        {
            // Both checks run in-process, so the messages are read from the thrown exceptions; a
            // nonexistent SDK folder is reported as not a valid path.
            Assert.Contains("is not valid Android SDK path", Assert.ThrowsAny<Exception>(() => Build("--sdk", "/nonexistent/sdk")).Message);
            // "1bad" starts with a digit; the message must begin with the Package Name text.
            Assert.StartsWith("Package Name has not been set up correctly", Assert.ThrowsAny<Exception>(() => Build("--package", "1bad")).Message);
        }

        /// <summary>The editor quits after each verb: the adb server is killed, and the Gradle daemons are stopped after a build that ran Gradle.</summary>
        [Fact]
        public void Quit_KillsTheAdbServerAndStopsGradleAfterAGradleBuild()
        {
            // The devices verb starts no build; its output must announce when the adb server will
            // be killed.
            var (_, devicesOutput) = EditorProcess.Run(EditorProcess.ToolsLog(out var devicesLog), "devices");
            // --apk makes this build run Gradle, so its log is expected to hold a Gradle stop
            // call.
            EditorProcess.Run(EditorProcess.ToolsLog(out var apkLog), "build", "--project", NewProject(), "--apk");
            // A plain export does not run Gradle, so no stop call is expected in its log.
            EditorProcess.Run(EditorProcess.ToolsLog(out var exportLog), "build", "--project", NewProject());

            Assert.Matches(@"Killing ADB server in \S+ seconds\.", devicesOutput);
            // The last adb command line in the devices log must be kill-server, so the server is
            // killed after every other adb call.
            Assert.Equal("adb kill-server", File.ReadAllLines(devicesLog).Last(l => l.StartsWith("adb ")));
            // Exactly two GradleMain lines are expected, in order: the assembleRelease build, then
            // the --stop that shuts the daemons down.
            Assert.Collection(File.ReadAllLines(apkLog).Where(l => l.Contains("org.gradle.launcher.GradleMain")),
                l => Assert.EndsWith(" assembleRelease", l), l => Assert.EndsWith(" --stop", l));
            Assert.DoesNotContain(File.ReadAllLines(exportLog), l => l.EndsWith(" --stop"));
        }
    }
}

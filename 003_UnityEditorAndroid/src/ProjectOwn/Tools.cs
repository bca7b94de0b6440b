/*
 * The project's own tool wrappers that no part holds, written from their callers: running a
 * command and its failure, the SDK, JDK and NDK tools found through their roots, the SDK component
 * lookup, the Gradle runner, the Windows registry lookup and the small helpers (Utils) the editor
 * module shares.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Unity.Android.Types;
using UnityEditor.Utils;
using UnityEngine;

namespace UnityEditor.Android
{
    /// <summary>
    /// Carries a failed tool run: the caller's message, the command line, the exit code and both
    /// output streams split into lines. The base message joins the message, command, exit code and
    /// standard error on separate lines, so it reads whole in a log.
    /// </summary>
    internal class CommandInvokationFailure : Exception
    {
        public string HighLevelMessage { get; }
        public string Command { get; }
        public int ExitCode { get; }
        public string[] StdOut { get; }
        public string[] StdErr { get; }

        public CommandInvokationFailure(string message, string command, int exitCode, string stdOut, string stdErr)
            : base($"{message}\n{command}\nExit code {exitCode}\n{stdErr}")
        {
            HighLevelMessage = message;
            Command = command;
            ExitCode = exitCode;
            // Splitting on '\n' with RemoveEmptyEntries drops blank lines but keeps the '\r' of
            // Windows line ends. Empty output gives an empty array.
            StdOut = stdOut.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            StdErr = stdErr.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Rejoins only the lines kept, so blank lines of the original stream do not come back.
        /// </summary>
        public string StdErrString() => string.Join("\n", StdErr);
    }

    /// <summary>Runs a tool to its end and gives its standard output; a non-zero exit throws CommandInvokationFailure.</summary>
    internal static class Command
    {
        /// <summary>
        /// Callback type for polling while a tool runs. Run invokes it with null rather than a
        /// program object.
        /// </summary>
        public delegate void WaitingForProcessToExit(Program program);

        /// <summary>
        /// Both string overloads end in the ProcessStartInfo form. A null working directory becomes
        /// "", which Process treats as the current directory.
        /// </summary>
        public static string Run(string command, string args, string workingDir, string errorMsg) =>
            Run(command, args, workingDir, null, errorMsg);

        public static string Run(string command, string args, string workingDir, WaitingForProcessToExit waitingForProcessToExit, string errorMsg) =>
            Run(new ProcessStartInfo(command, args) { WorkingDirectory = workingDir ?? "" }, waitingForProcessToExit, errorMsg);

        /// <summary>
        /// Redirection needs UseShellExecute false, so all four settings are forced on the
        /// ProcessStartInfo passed in, changing the caller's object.
        /// </summary>
        public static string Run(ProcessStartInfo psi, WaitingForProcessToExit waitingForProcessToExit, string errorMsg)
        {
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            // The asynchronous readers deliver lines on other threads, hence the lock around each
            // StringBuilder.
            var stdout = new StringBuilder();
            var stderr = new StringBuilder();
            using (var p = new Process { StartInfo = psi })
            {
                // A null Data marks the end of a stream and is skipped. Each real line is appended
                // with Environment.NewLine, so non-empty output always ends with a line break.
                p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (stdout) stdout.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (stderr) stderr.AppendLine(e.Data); };
                p.Start();
                // Both streams are read asynchronously from the start, so neither pipe fills up
                // while the process is being waited on.
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // Polls in 100 ms steps, so the callback runs about ten times a second while the
                // tool is alive. With no callback this is plain waiting.
                while (!p.WaitForExit(100))
                    waitingForProcessToExit?.Invoke(null);
                // The parameterless WaitForExit after a timed one is what lets the asynchronous
                // readers deliver their last lines before the builders are read.
                p.WaitForExit();
                // Only the exit code decides failure. Text on standard error with exit code 0
                // returns normally, and that standard error is dropped.
                if (p.ExitCode != 0)
                    throw new CommandInvokationFailure(errorMsg, $"{psi.FileName} {psi.Arguments}", p.ExitCode, stdout.ToString(), stderr.ToString());
                return stdout.ToString();
            }
        }

        /// <summary>Starts a tool through the shell and does not wait for it.</summary>
        public static void RunWithShellExecute(string command, string args, string workingDir, string errorMsg)
        {
            // Any exception while starting is rethrown as CommandInvokationFailure with exit code
            // -1 and the exception text as standard error, so callers catch one type for both
            // helpers.
            try
            {
                using (var p = new ProgramAsShellExecute())
                    p.Start(new ProcessStartInfo(command, args) { WorkingDirectory = workingDir ?? "", UseShellExecute = true });
            }
            catch (Exception e)
            {
                throw new CommandInvokationFailure(errorMsg, $"{command} {args}", -1, "", e.Message);
            }
        }
    }

    /// <summary>
    /// Holds a validated SDK root. Outside subclasses, GetInstance is the way to get one, since the
    /// constructor is protected.
    /// </summary>
    internal class AndroidSDKTools
    {
        public string SDKRootDir { get; }
        /// <summary>
        /// adb under platform-tools, with .exe added only on the Windows editor.
        /// </summary>
        public string ADB => Path.Combine(SDKRootDir, "platform-tools", Utils.Exe("adb"));

        protected AndroidSDKTools(string sdkRoot) { SDKRootDir = sdkRoot; }

        /// <summary>Null when the SDK root does not validate.</summary>
        public static AndroidSDKTools GetInstance()
        {
            var root = AndroidSDKRoot.GetInstance();
            // The instance is built from the directory in the validation result, not from
            // GetRootDirectory's value.
            var result = root.Validate(root.GetRootDirectory());
            return result.Success ? new AndroidSDKTools(result.RootDirectory) : null;
        }

        /// <summary>
        /// Turns GetInstance's null into an exception that tells the user where to set the folder.
        /// </summary>
        public static AndroidSDKTools GetInstanceOrThrow() =>
            GetInstance() ?? throw new Exception("Android SDK not found. Set the Android SDK folder in the External Tools preferences.");

        /// <summary>The command-line tools folder: cmdline-tools/latest when there, else the old tools folder.</summary>
        public static string DetermineToolsLocation(string sdkRoot, bool throwWhenMissing)
        {
            // Example: for sdkRoot /sdk with /sdk/cmdline-tools/latest present, that path is
            // returned. Otherwise /sdk/tools is returned, even when it is absent if
            // throwWhenMissing is false, so such callers must check it themselves.
            var latest = Path.Combine(sdkRoot, "cmdline-tools", "latest");
            if (Directory.Exists(latest))
                return latest;
            var tools = Path.Combine(sdkRoot, "tools");
            if (!Directory.Exists(tools) && throwWhenMissing)
                throw new DirectoryNotFoundException($"Android SDK command-line tools not found in {sdkRoot}.");
            return tools;
        }
    }

    /// <summary>The SDK tools of a Visual Studio build, which also know where MSBuild is.</summary>
    internal class VisualStudioAndroidSDKTools : AndroidSDKTools
    {
        public VisualStudioAndroidSDKTools(string sdkRoot) : base(sdkRoot) { }

        /// <summary>MSBuild from the MSBUILD variable, else the one on the path.</summary>
        public string GetMSBuildFilePath() => Environment.GetEnvironmentVariable("MSBUILD") ?? Utils.Exe("msbuild");
    }

    internal class AndroidJavaTools
    {
        public const string JdkNotFoundMessage = "Unable to find a Java Development Kit (JDK). Set its folder in the External Tools preferences, or choose the JDK installed with the editor.";
        const string k_HeapSizeKey = "JVMMaxHeapSize";

        /// <summary>
        /// In megabytes, as GradleWrapper.Run writes it after -Xmx with an m suffix. It is 4096 (4
        /// GB) when the preference was never saved.
        /// </summary>
        public static int PreferredHeapSizeForJVM
        {
            get => EditorPrefs.GetInt(k_HeapSizeKey, 4096);
            set => EditorPrefs.SetInt(k_HeapSizeKey, value);
        }

        public string Root { get; }
        public string JavaPath => AndroidJavaRoot.GetJavaBinToolPath(Root);

        AndroidJavaTools(string root) { Root = root; }

        /// <summary>Null when the JDK root does not validate.</summary>
        public static AndroidJavaTools GetInstance()
        {
            var root = AndroidJavaRoot.GetInstance();
            var result = root.Validate(root.GetRootDirectory());
            return result.Success ? new AndroidJavaTools(result.RootDirectory) : null;
        }

        public static AndroidJavaTools GetInstanceOrThrow() => GetInstance() ?? throw new Exception(JdkNotFoundMessage);

        /// <summary>
        /// Command.Run buffers everything, so progress sees the lines only after java exits, and
        /// never when it fails. Example: Windows output "a\r\nb\r\n" splits into "a\r", "b\r" and
        /// "", so progress gets "a", "b" and a final empty string.
        /// </summary>
        public string RunJava(string args, string workingDir, Action<string> progress, string error)
        {
            var output = Command.Run(JavaPath, args, workingDir, error);
            if (progress != null)
                foreach (var line in output.Split('\n'))
                    progress(line.TrimEnd('\r'));
            return output;
        }
    }

    internal class AndroidNDKTools
    {
        public const string NdkNotFoundMessage = "Unable to find the Android NDK. Set its folder in the External Tools preferences, or choose the NDK installed with the editor.";

        public string NDKRootDir { get; }
        /// <summary>
        /// Any host other than Windows and macOS, including None, falls to linux-x86_64. Example:
        /// the macOS editor gives &lt;ndk&gt;/toolchains/llvm/prebuilt/darwin-x86_64/bin.
        /// </summary>
        string LLVMBin => Path.Combine(NDKRootDir, "toolchains", "llvm", "prebuilt", Utils.GetAndroidHostPlatform(Application.platform) switch
        {
            AndroidHostPlatform.Windows => "windows-x86_64",
            AndroidHostPlatform.OSX => "darwin-x86_64",
            _ => "linux-x86_64"
        }, "bin");

        AndroidNDKTools(string root) { NDKRootDir = root; }

        /// <summary>Null when the NDK root does not validate.</summary>
        public static AndroidNDKTools GetInstance()
        {
            var root = AndroidNDKRoot.GetInstance();
            var result = root.Validate(root.GetRootDirectory());
            return result.Success ? new AndroidNDKTools(result.RootDirectory) : null;
        }

        public static AndroidNDKTools GetInstanceOrThrow() => GetInstance() ?? throw new Exception(NdkNotFoundMessage);

        /// <summary>
        /// Example: GetLLVMBinary("strip") on the Windows editor gives .../bin/llvm-strip.exe.
        /// Addr2LinePath uses the same naming.
        /// </summary>
        public string GetLLVMBinary(string tool) => Path.Combine(LLVMBin, Utils.Exe("llvm-" + tool));
        public string Clang => Path.Combine(LLVMBin, Utils.Exe("clang"));
        public string Addr2LinePath => GetLLVMBinary("addr2line");
    }

    /// <summary>The components installed in the SDK, read from its folders.</summary>
    internal class SDKManager
    {
        public enum Component { Platform, BuildTools }

        readonly string m_SdkRoot;
        SDKManager(string sdkRoot) { m_SdkRoot = sdkRoot; }

        /// <summary>
        /// Throws when the SDK does not validate, unlike the tool classes' GetInstance.
        /// </summary>
        public static SDKManager GetInstance() => new SDKManager(AndroidSDKTools.GetInstanceOrThrow().SDKRootDir);

        /// <summary>
        /// The highest version of a component: platforms/android-NN gives NN, build-tools/X.Y.Z
        /// gives X.Y.Z. A component with nothing installed gives 0.0.
        /// </summary>
        public Version HighestVersionInstalled(Component component)
        {
            // Platform reads the platforms folder. BuildTools reads build-tools.
            var folder = Path.Combine(m_SdkRoot, component == Component.Platform ? "platforms" : "build-tools");
            if (!Directory.Exists(folder))
                return new Version(0, 0);
            // Unparsable folder names are skipped rather than failing. Example: platforms
            // android-33, android-34 and android-preview give 33.0 and 34.0, so 34.0 wins.
            // Build-tools 30.0.3, 34.0.0 and 34.0.0-rc1 give 34.0.0, since the rc name does not
            // parse.
            var versions = Directory.GetDirectories(folder).Select(Path.GetFileName).Select(name =>
            {
                if (component == Component.Platform)
                    return int.TryParse(name.Replace("android-", ""), out var level) ? new Version(level, 0) : null;
                return Version.TryParse(name, out var v) ? v : null;
            }).Where(v => v != null).ToList();
            // The empty check is needed because Max throws on an empty sequence. Version's own
            // ordering picks the highest.
            return versions.Count == 0 ? new Version(0, 0) : versions.Max();
        }
    }

    /// <summary>Runs Gradle from the Gradle root with the JDK found.</summary>
    internal static class GradleWrapper
    {
        const string k_StopDaemonsKey = "AndroidGradleStopDaemonsOnExit";
        /// <summary>
        /// Static, so shared across every build in the editor session. They keep the project folder
        /// and JDK of the latest Run, so CleanupGradle can send --stop later with the same JDK and
        /// folder.
        /// </summary>
        static string s_LastProject;
        static AndroidJavaTools s_LastJava;

        /// <summary>
        /// Run never sets this. It must be set true by its callers for CleanupGradle to act.
        /// </summary>
        public static bool GradleNeedsCleanup { get; set; }
        public static bool StopDaemonsOnExit
        {
            // Defaults to true when the preference was never saved.
            get => EditorPrefs.GetBool(k_StopDaemonsKey, true);
            set => EditorPrefs.SetBool(k_StopDaemonsKey, value);
        }

        /// <summary>The Gradle launcher jar of the configured Gradle.</summary>
        public static string CreateGradleInstance()
        {
            // A validation failure throws with the validator's message appended. Success gives the
            // launcher jar inside the validated root.
            var root = AndroidGradleRoot.GetInstance();
            var result = root.Validate(root.GetRootDirectory());
            if (!result.Success)
                throw new Exception("Gradle not found. " + result.ErrorMessage);
            return AndroidGradleRoot.GetGradleLaunchJarPath(result.RootDirectory);
        }

        /// <summary>Runs the task in the project folder and reports each output line.</summary>
        public static string Run(AndroidJavaTools javaTools, string gradleLauncherJar, string workingDir, string task, Action<string> progress)
        {
            // Remembered before the run starts, so even a failed build is recorded for cleanup.
            s_LastProject = workingDir;
            s_LastJava = javaTools;
            // The heap size is given twice: -Xmx for the launcher JVM and org.gradle.jvmargs for
            // the Gradle daemon. With the default 4096 and task assembleRelease, this reads
            // -Xmx4096m -classpath "<jar>" org.gradle.launcher.GradleMain
            // "-Dorg.gradle.jvmargs=-Xmx4096m" assembleRelease. The task text is appended raw, so
            // several tasks or options go space-separated.
            var args = $"-Xmx{AndroidJavaTools.PreferredHeapSizeForJVM}m -classpath \"{gradleLauncherJar}\" org.gradle.launcher.GradleMain \"-Dorg.gradle.jvmargs=-Xmx{AndroidJavaTools.PreferredHeapSizeForJVM}m\" {task}";
            return javaTools.RunJava(args, workingDir, progress, "Gradle build failed. See the Console for details.");
        }

        /// <summary>On editor quit: stops the Gradle daemons a build started, when the preference asks for it.</summary>
        public static void CleanupGradle()
        {
            // Does nothing when no cleanup is flagged, the preference is off, or Run was never
            // called.
            if (!GradleNeedsCleanup || !StopDaemonsOnExit || s_LastJava == null)
                return;
            // Cleared before running, so a stop that fails is not tried again on a later call.
            GradleNeedsCleanup = false;
            try
            {
                // Goes through Run, so it rewrites the remembered values with the same ones. The
                // Gradle root is validated again here, and a validation failure throws into the
                // catch below.
                Run(s_LastJava, CreateGradleInstance(), s_LastProject, "--stop", null);
            }
            catch (Exception e)
            {
                // System.Console writes to standard output, not the editor Console window. Any
                // exception is swallowed so quitting goes on.
                Console.WriteLine("Failed to stop Gradle daemons: " + e.Message);
            }
        }
    }

    internal static class RegistryUtil
    {
        /// <summary>Reads a value under HKEY_LOCAL_MACHINE through reg.exe; the default when absent or off Windows.</summary>
        public static string GetRegistryStringValue(string subKey, string valueName, string defaultValue = null)
        {
            // Only the Windows editor queries the registry. Elsewhere the default comes back
            // without running anything.
            if (!Utils.IsWindows)
                return defaultValue;
            try
            {
                // reg query exits non-zero when the key or value is missing. Command.Run turns
                // that into CommandInvokationFailure, which is caught below.
                var output = Command.Run("reg", $"query \"HKLM\\{subKey}\" /v {valueName}", "", "");
                // Example: the output line "    InstallDir    REG_SZ    C:\Tools" with valueName
                // InstallDir gives "C:\Tools". The .* stops at the line end, and Trim removes the
                // trailing '\r'.
                var m = Regex.Match(output, valueName + @"\s+REG_\w+\s+(.*)");
                return m.Success ? m.Groups[1].Value.Trim() : defaultValue;
            }
            catch (CommandInvokationFailure)
            {
                return defaultValue;
            }
        }
    }

    internal static class Utils
    {
        /// <summary>
        /// These check the editor's own platform, not the build target.
        /// </summary>
        public static bool IsWindows => Application.platform == RuntimePlatform.WindowsEditor;
        public static bool IsMacOS => Application.platform == RuntimePlatform.OSXEditor;
        /// <summary>
        /// Each read builds a new instance.
        /// </summary>
        public static Version DefaultVersion => new Version(0, 0, 0);

        /// <summary>
        /// Example: Exe("adb") gives adb.exe on the Windows editor and adb elsewhere. Bat works the
        /// same with .bat.
        /// </summary>
        public static string Exe(string name) => IsWindows ? name + ".exe" : name;
        public static string Bat(string name) => IsWindows ? name + ".bat" : name;

        /// <summary>7-Zip of the editor's tools: 7z.exe on Windows, 7za elsewhere.</summary>
        public static string SevenZipPath => Path.Combine(BuildPipeline.GetBuildToolsDirectory(BuildTarget.Android), "..", "..", "Tools", IsWindows ? "7z.exe" : "7za");

        /// <summary>
        /// A null or unparsable string gives 0.0.0. Version needs at least major.minor, so "34"
        /// alone also gives 0.0.0.
        /// </summary>
        public static Version ParseVersion(string version) => Version.TryParse(version, out var v) ? v : DefaultVersion;

        /// <summary>
        /// A missing folder gives an empty sequence instead of an exception. Matches are enumerated
        /// lazily.
        /// </summary>
        public static IEnumerable<string> EnumerateMacOSAppFiles(string directory) =>
            Directory.Exists(directory) ? Directory.EnumerateDirectories(directory, "*.app") : Enumerable.Empty<string>();

        /// <summary>
        /// Any other editor platform maps to None.
        /// </summary>
        public static AndroidHostPlatform GetAndroidHostPlatform(RuntimePlatform platform) => platform switch
        {
            RuntimePlatform.WindowsEditor => AndroidHostPlatform.Windows,
            RuntimePlatform.OSXEditor => AndroidHostPlatform.OSX,
            RuntimePlatform.LinuxEditor => AndroidHostPlatform.Linux,
            _ => AndroidHostPlatform.None
        };

        /// <summary>
        /// Any backend other than Mono2x and IL2CPP maps to None.
        /// </summary>
        public static AndroidScriptingImplementation GetAndroidScriptingImplementation(ScriptingImplementation implementation) => implementation switch
        {
            ScriptingImplementation.Mono2x => AndroidScriptingImplementation.Mono,
            ScriptingImplementation.IL2CPP => AndroidScriptingImplementation.IL2CPP,
            _ => AndroidScriptingImplementation.None
        };

        /// <summary>
        /// Either the export setting or the AcceptExternalModificationsToPlayer flag makes the
        /// build an export.
        /// </summary>
        public static bool WillExportProject(BuildOptions options) =>
            EditorUserBuildSettings.exportAsGoogleAndroidProject || (options & BuildOptions.AcceptExternalModificationsToPlayer) != 0;

        /// <summary>Null when every target architecture is 64-bit; a warning when ARMv7 is the only one.</summary>
        public static string GetMissing64BitBuildWarningMessage() =>
            PlayerSettings.Android.targetArchitectures == AndroidArchitecture.ARMv7
                ? "Only the 32-bit ARMv7 architecture is selected. Google Play requires 64-bit (ARM64) support; select ARM64 in Player Settings."
                : null;

        /// <summary>Package names such as com.Company.Product: two or more segments of letters, digits and underscores, each starting with a letter.</summary>
        public static bool IsValidAndroidBundleIdentifier(string bundleIdentifier) =>
            !string.IsNullOrEmpty(bundleIdentifier) && Regex.IsMatch(bundleIdentifier, @"^[A-Za-z][A-Za-z0-9_]*(\.[A-Za-z][A-Za-z0-9_]*)+$");

        /// <summary>
        /// The project's keystore from Player Settings, or the debug keystore in the user's .android
        /// folder, made with the JDK's keytool the first time it is needed.
        /// </summary>
        public static void GetSigningInfo(AndroidJavaTools javaTools, AndroidSDKTools sdkTools, out string keystorePath, out string keystorePass, out string keystoreAlias, out string keyaliasPass)
        {
            // With a custom keystore, the four values come straight from Player Settings, without
            // checking that the file exists.
            if (PlayerSettings.Android.useCustomKeystore)
            {
                keystorePath = PlayerSettings.Android.GetAndroidKeystoreFullPath();
                keystorePass = PlayerSettings.Android.keystorePass;
                keystoreAlias = PlayerSettings.Android.keyaliasName;
                keyaliasPass = PlayerSettings.Android.keyaliasPass;
                return;
            }
            // Every out value is assigned before any return, as out parameters require. An
            // existing debug.keystore is used unchanged, and keytool runs only when the file is
            // absent.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android");
            keystorePath = Path.Combine(folder, "debug.keystore");
            keystorePass = keyaliasPass = "android";
            keystoreAlias = "androiddebugkey";
            if (File.Exists(keystorePath))
                return;
            // The .android folder is created first because keytool writes into it. A keytool
            // failure throws CommandInvokationFailure after the out values are already set.
            Directory.CreateDirectory(folder);
            Command.Run(Path.Combine(javaTools.Root, "bin", Exe("keytool")),
                $"-genkeypair -keystore \"{keystorePath}\" -storepass android -alias androiddebugkey -keypass android -keyalg RSA -validity 10000 -dname \"CN=Android Debug,O=Android,C=US\"",
                folder, "Failed to create the debug keystore.");
        }

        /// <summary>What the Visual Studio project is made from: the player's Gradle templates and classes.jar.</summary>
        public static AndroidVisualStudioProjectCreateInfo CreateVisualStudioProjectCreateInfo(AndroidScriptingImplementation scriptingImplementation, bool stripEngineCode, string classDirectory) =>
            new AndroidVisualStudioProjectCreateInfo
            {
                UnityPlayerDependencyProjectName = "UnityPlayer",
                SafeProductName = Regex.Replace(PlayerSettings.productName, "[^A-Za-z0-9_]", ""),
                GradleTemplates = Path.Combine(BuildPipeline.GetBuildToolsDirectory(BuildTarget.Android), "VisualStudioGradleTemplates"),
                ClassesJarPath = Path.Combine(classDirectory, "classes.jar"),
                GradleProjectRelativePath = "Gradle"
            };
    }
}

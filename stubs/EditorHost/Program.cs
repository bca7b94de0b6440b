/*
 * Stand-in for the editor: the start of the Android module. It compiles and loads the project's
 * scripts, loads the module the way the editor does (TargetExtension, OnLoad), takes the build
 * settings from the command line, registers the packages of the project's Packages/manifest.json
 * (the package manager's part), makes the importers of the project's plugins (the asset
 * database's part), writes the player data of the project's scenes and scripts into the staging
 * area (the engine's part), and runs the module's build post-processor to its end. The build
 * program the post-processor hands its data to is run through the build driver stand-in, in this
 * process, with the editor's RPC callbacks.
 *
 *   EditorHost build --project DIR --output DIR [--package ID] [--sdk DIR] [--jdk DIR] [--ndk DIR] [--gradle DIR] [--build-system Gradle|VisualStudio] [--apk [--run]] [--aab] [--symbols public|debugging]
 *
 * The other verbs run one editor job each (see Usage); they take the same --project and tool
 * folder options. The tool folders default to the stand-in Android player (stubs/AndroidPlayer), whose SDK, JDK,
 * NDK and Gradle hold small fakes of the tools, and MSBUILD defaults to its fake msbuild. --apk
 * builds the package instead of exporting, to Build.apk (Build.aab with --aab) unless --output is
 * given; --run then installs and starts it (Build And Run); --symbols makes the symbols package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidPlayerBuildProgram.Data;
using Bee.BeeDriver;
using Bee.Serialization;
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Build;
using UnityEditor.Build.Reporting;
using UnityEditor.Modules;
using UnityEditor.PackageManager;
using Unity.Android.Gradle;
using Unity.Android.Types;

namespace EditorHost
{
    public static partial class Program
    {
        const string Usage = @"usage: EditorHost VERB [options]
  build --project DIR --output DIR [--package ID] [--sdk DIR] [--jdk DIR] [--ndk DIR] [--gradle DIR] [--build-system Gradle|VisualStudio] [--apk [--run]] [--aab] [--symbols public|debugging]
  devices
  connect ADDRESS
  player-connection DEVICE_ID
  tools
  symbols FILE ADDR... [--aab FILE]
  textures FORMAT... [--project DIR] [--output DIR] [--texture-format F]
  icons [--project DIR]
  upgrade-templates FOLDER
  execute-method CLASS.METHOD [--project DIR]";

        public static int Main(string[] args)
        {
            try
            {
                var verb = args.Length > 0 ? args[0] : "build";
                var options = Options.Parse(args.Skip(1));
                switch (verb)
                {
                    case "build":
                        Console.WriteLine("Output: " + Build(options));
                        return 0;
                    case "devices":
                        return Devices(options);
                    case "connect":
                        return Connect(options);
                    case "player-connection":
                        return PlayerConnection(options);
                    case "tools":
                        return Tools(options);
                    case "symbols":
                        return Symbols(options);
                    case "textures":
                        return Textures(options);
                    case "icons":
                        return Icons(options);
                    case "upgrade-templates":
                        return UpgradeTemplates(options);
                    case "execute-method":
                        return ExecuteMethod(options);
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                // The editor quits at the end: the module's quit handlers run if it was loaded.
                EditorApplication.Quit();
            }
        }

        /// <summary>The Android player folder of the install; the stand-in one beside this program's sources.</summary>
        static string AndroidPlayer =>
            Environment.GetEnvironmentVariable("UNITY_ANDROID_PLAYER") ?? Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "AndroidPlayer"));

        /// <summary>The project folder the options name, the working folder by default.</summary>
        static string ProjectFolder(Options options) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(options.Get("project", Directory.GetCurrentDirectory())));

        /// <summary>Compiles and loads the project's scripts, loads the module and points the editor's settings at the project and the tool folders.</summary>
        internal static TargetExtension Load(Options options)
        {
            Environment.SetEnvironmentVariable("UNITY_ANDROID_PLAYER", AndroidPlayer);
            var project = ProjectFolder(options);
            UnityEngine.Application.dataPath = Path.Combine(project, "Assets");
            Directory.SetCurrentDirectory(project);
            // The package manager's part: the packages the manifest names, as registry packages.
            PackageInfo.Registered.Clear();
            var manifest = Path.Combine(project, "Packages", "manifest.json");
            if (File.Exists(manifest))
                PackageInfo.Registered.AddRange(System.Text.Json.JsonDocument.Parse(File.ReadAllText(manifest)).RootElement
                    .GetProperty("dependencies").EnumerateObject().Select(package => new PackageInfo { name = package.Name, version = package.Value.GetString(), source = PackageSource.Registry }));
            CompileProjectScripts(UnityEngine.Application.dataPath);
            AndroidExternalToolsSettings.sdkRootPath = Path.GetFullPath(options.Get("sdk", Path.Combine(AndroidPlayer, "SDK")));
            AndroidExternalToolsSettings.jdkRootPath = Path.GetFullPath(options.Get("jdk", Path.Combine(AndroidPlayer, "OpenJDK")));
            AndroidExternalToolsSettings.ndkRootPath = Path.GetFullPath(options.Get("ndk", Path.Combine(AndroidPlayer, "NDK")));
            AndroidExternalToolsSettings.gradlePath = Path.GetFullPath(options.Get("gradle", Path.Combine(AndroidPlayer, "Tools", "gradle")));
            var extension = new TargetExtension();
            extension.OnLoad();
            return extension;
        }

        /// <summary>Builds the project the options name; gives the folder of the exported project (or the package).</summary>
        public static string Build(Options options)
        {
            // The defaults come before the project's scripts, whose [InitializeOnLoad] classes may set their own.
            PlayerSettings.productName = Path.GetFileName(ProjectFolder(options));
            PlayerSettings.SetApplicationIdentifier(NamedBuildTarget.Android, "com.example.game");
            // Mono, ARMv7 and the Activity entry, unless a project's script sets others.
            PlayerSettings.SetScriptingBackend(NamedBuildTarget.Android, ScriptingImplementation.Mono2x);
            PlayerSettings.Android.targetArchitectures = AndroidArchitecture.ARMv7;
            PlayerSettings.Android.applicationEntry = AndroidApplicationEntry.Activity;
            var extension = Load(options);
            if (options.Has("package"))
                PlayerSettings.SetApplicationIdentifier(NamedBuildTarget.Android, options.Get("package", null));
            EditorUserBuildSettings.exportAsGoogleAndroidProject = !options.Has("apk");
            if (options.Has("aab"))
                EditorUserBuildSettings.buildAppBundle = true;
            EditorUserBuildSettings.androidCreateSymbols = options.Get("symbols", null) switch
            {
                null => AndroidCreateSymbols.Disabled,
                "public" => AndroidCreateSymbols.Public,
                "debugging" => AndroidCreateSymbols.Debugging,
                var symbols => throw new Exception($"Unknown symbols choice '{symbols}': public or debugging"),
            };
            var buildSystem = options.Get("build-system", "Gradle");
            EditorUserBuildSettings.androidBuildSystem = Enum.IsDefined(typeof(AndroidBuildSystem), buildSystem)
                ? Enum.Parse<AndroidBuildSystem>(buildSystem) : throw new Exception($"Unknown build system '{buildSystem}': Gradle or VisualStudio");
            Environment.SetEnvironmentVariable("MSBUILD", Environment.GetEnvironmentVariable("MSBUILD") ?? Path.Combine(AndroidPlayer, "Tools", "msbuild"));
            BeeBuildPostprocessor.RunBuildProgram = RunBuildProgram;
            var postprocessor = extension.CreateBuildPostprocessor();
            var buildOptions = options.Has("run") ? BuildOptions.AutoRunPlayer : BuildOptions.None;
            var extensionName = postprocessor.GetExtension(BuildTarget.Android, 0, buildOptions);
            var output = Path.GetFullPath(options.Get("output", extensionName == "" ? "Build" : "Build." + extensionName));
            var args = new BuildPostProcessArgs
            {
                target = BuildTarget.Android,
                stagingArea = Path.GetFullPath("Temp/StagingArea"),
                playerPackage = AndroidPlayer,
                installPath = output,
                productName = PlayerSettings.productName,
                companyName = PlayerSettings.companyName,
                options = buildOptions,
                report = new BuildReport(),
            };
            args.stagingAreaData = Path.Combine(args.stagingArea, "Data");
            PluginImporter.All.Clear();
            ImportPlugins(UnityEngine.Application.dataPath);
            postprocessor.PrepareForBuild(args.options, args.target);
            WritePlayerData(args.stagingAreaData);
            postprocessor.PostProcess(args, out _);
            if (options.Has("run"))
            {
                // Build And Run: the editor's loop has finished the device scan by now.
                EditorApplication.Update();
                postprocessor.LaunchPlayer(new BuildLaunchPlayerArgs { target = args.target, playerPackage = AndroidPlayer, installPath = output, productName = args.productName, options = buildOptions, report = args.report });
            }
            return output;
        }

        /// <summary>The engine's part: each scene of the project becomes one level file of the player data, its scripts outside Editor folders the player's assembly.</summary>
        static void WritePlayerData(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            var scenes = Directory.GetFiles(UnityEngine.Application.dataPath, "*.unity", SearchOption.AllDirectories).OrderBy(s => s).ToArray();
            for (var i = 0; i < scenes.Length; i++)
                File.Copy(scenes[i], Path.Combine(dataFolder, "level" + i), true);
            var scripts = Directory.GetFiles(UnityEngine.Application.dataPath, "*.cs", SearchOption.AllDirectories).OrderBy(s => s)
                .Where(s => !Path.GetRelativePath(UnityEngine.Application.dataPath, s).Split(Path.DirectorySeparatorChar).Contains("Editor")).ToArray();
            if (scripts.Length > 0)
                File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(dataFolder, "Managed")).FullName, "Assembly-CSharp.dll"), Compile(scripts));
        }

        /// <summary>
        /// The asset database's part: one plugin importer for each file or folder under the folder
        /// that 001 takes as a plugin (a plugin folder whole, a .dll as a managed plugin); a native
        /// library in an ABI folder gets that folder's CPU, as a new plugin does in the editor.
        /// </summary>
        static void ImportPlugins(string folder)
        {
            foreach (var path in Directory.GetFileSystemEntries(folder).OrderBy(p => p))
            {
                if (!AndroidProjectGradle.IsPluginSupported(path))
                {
                    if (Directory.Exists(path))
                        ImportPlugins(path);
                    continue;
                }
                var importer = new PluginImporter
                {
                    assetPath = Path.GetRelativePath(Directory.GetCurrentDirectory(), path).Replace('\\', '/'),
                    isNativePlugin = !string.Equals(Path.GetExtension(path), ".dll", StringComparison.OrdinalIgnoreCase),
                };
                var architecture = AndroidPluginImporterExtension.ResolveArchitecture(importer.assetPath, null);
                if (architecture != AndroidArchitecture.None)
                    importer.SetAndroidCPU(architecture);
                PluginImporter.All.Add(importer);
            }
        }

        /// <summary>
        /// The build system's driver: writes the data the module gives to the build program's
        /// input file, runs the program with the module's RPC callbacks and result processors, and
        /// reads its output back.
        /// </summary>
        static BeeDriverResult RunBuildProgram(BuildRequest request)
        {
            var data = new ObjectsToDisk();
            foreach (var item in request.DataForBuildProgram)
                data.Add(item);
            var input = Path.GetFullPath("Library/Bee/AndroidPlayerBuildProgram.input.json");
            data.Write(input);
            var callbacks = request.RPCCallbacks.ToDictionary(c => c.Key, c => c.Value.callback);
            var output = new ObjectsFromDisk(BuildDriver.Program.Run(input, Directory.GetCurrentDirectory(), callbacks, request.ResultProcessors).ToString());
            var result = new DataContainer();
            result.Items.Add(output.Get<AndroidPlayerBuildProgramOutput>());
            return new BeeDriverResult { Success = true, DataFromBuildProgram = result };
        }
    }

    /// <summary>Command-line options: --name value, or --name alone for a switch.</summary>
    public class Options
    {
        readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();
        public List<string> Arguments { get; } = new List<string>();

        public static Options Parse(IEnumerable<string> args)
        {
            var options = new Options();
            var list = args.ToList();
            for (var i = 0; i < list.Count; i++)
            {
                if (!list[i].StartsWith("--"))
                    options.Arguments.Add(list[i]);
                else if (i + 1 < list.Count && !list[i + 1].StartsWith("--"))
                    options.m_Values[list[i].Substring(2)] = list[++i];
                else
                    options.m_Values[list[i].Substring(2)] = "";
            }
            return options;
        }

        public bool Has(string name) => m_Values.ContainsKey(name);
        public string Get(string name, string defaultValue) => m_Values.TryGetValue(name, out var v) ? v : defaultValue;
    }
}

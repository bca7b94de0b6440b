// Stand-in for the build system's library (PlayerBuildProgramLibrary): the base of every player
// build program. Its own setup copies the plugins, the Burst plugins and every file of the staging
// area's Data folder (through SetupPlayerDataFile, which platforms override), and checks the
// managed assemblies for the platform's features. IL2CPP is a host toolchain this stand-in does
// not have: its conversion and its native build are fake actions writing placeholders (one C++
// source a managed assembly of the Data folder's Managed, the IL2CPP data, and per architecture
// the game library with its symbols), which a player not exported as a project deploys itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.Core;
using Bee.NativeProgramSupport;
using BeeBuildProgramCommon;
using NiceIO;
using PlayerBuildProgramLibrary.Data;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.BuildLogic;
using Unity.IL2CPP.Bee.IL2CPPExeCompileCppBuildProgram.Data;

namespace PlayerBuildProgramLibrary
{
    /// <summary>What setting up IL2CPP gives back.</summary>
    public class Il2CppSetup
    {
        public IL2CPPExeBuildProgramData Il2CppData { get; set; }
        public PlatformBuildLogic BuildLogic { get; set; }
        public Il2CppConversionResult ConversionResult { get; set; }
    }

    public class Il2CppConversionResult
    {
        public Il2CppGeneratedCode GeneratedCode { get; set; }
    }

    public class Il2CppGeneratedCode
    {
        public ConditionalFiles Sources { get; set; }
    }

    public class ConditionalFiles
    {
        public NPath[] ValuesWithoutCondition { get; set; }
    }

    public abstract class PlayerBuildProgramBase
    {
        protected readonly BuildProgramContext m_Context;
        protected readonly NPath m_Artifacts;
        /// <summary>Files listing the features the player's managed assemblies use.</summary>
        protected List<NPath> m_FeaturesCheckedList = new List<NPath>();

        public BuildProgramContext Context => m_Context;

        protected PlayerBuildProgramBase(string[] args)
        {
            m_Context = new BuildProgramContext(args);
            Backend.Current = (Backend)m_Context.Backend;
            m_Artifacts = new NPath("Library/Bee/artifacts").Combine(ArtifactsSubFolderName);
        }

        protected NPath Artifacts => m_Artifacts;
        protected PlayerBuildConfig PlayerBuildConfig => m_Context.InputData.Get<PlayerBuildConfig>();
        protected Il2CppConfig Il2CppConfig => m_Context.InputData.Get<Il2CppConfig>();
        protected EditorConfig EditorConfig => m_Context.InputData.Get<EditorConfig>();
        protected NPath DestinationPath => PlayerBuildConfig.DestinationPath;
        /// <summary>Where the linked managed assemblies go.</summary>
        protected NPath LinkerOutput => m_Artifacts.Combine("ManagedStripped");
        protected NPath Il2CppOutput => m_Artifacts.Combine("il2cppOutput");

        protected abstract string ArtifactsSubFolderName { get; }
        protected abstract NPath PlayerDataDir { get; }
        protected abstract NPath PlayerPluginsDir { get; }
        protected abstract FeatureChecks FeatureChecks { get; }
        protected abstract NPath BurstPluginSourcePath { get; }
        protected abstract NPath BurstPluginDestinationPath { get; }

        protected abstract string Il2CppPlatformName { get; }
        protected abstract NPath GeneratedCodeLibraryExtension { get; }
        protected abstract string GameAssemblyName { get; }
        protected abstract NPath PlayerLibDir { get; }
        protected abstract NPath PlayerIl2CppDataDir { get; }
        protected abstract NPath PlayerBackupDir { get; }
        protected abstract NPath BaseLibDir { get; }
        protected abstract Architecture[] Architectures { get; }
        protected abstract bool SupportsEngineStripping { get; }
        protected abstract bool AddEngineStrippingSourcesToIl2CppOutput { get; }
        protected abstract bool SupportsStaticLibraryPlugins { get; }
        protected abstract bool Il2CppLibrariesAllowed { get; }
        protected abstract Architecture ParseArchitecture(string architectureName);
        protected abstract string[] GetPlatformLinkXmls();
        protected abstract PlatformBuildLogic MakePlatformBuildLogic(EnvironmentData data);
        protected abstract ToolChain GetIl2CppToolChain(PlatformBuildLogic platform, Architecture architecture, NPath toolChainPath, NPath sysrootPath);
        protected abstract IEnumerable<NPath> SetupPostProcessingAndDeploymentOfIl2CppPrograms(IReadOnlyDictionary<ToolChain, BuiltNativeProgram> builtNativePrograms, NPath deployDirectory);
        protected abstract IEnumerable<NPath> SetupCopyIl2CppLibraries(NPath il2CppOutputPath);

        public virtual IEnumerable<NPath> SetupPlayerBuild()
        {
            var outputs = new List<NPath>();
            if (m_Context.InputData.TryGet<PluginsData>(out var pluginsData))
            {
                foreach (var plugin in pluginsData.Plugins)
                    outputs.AddRange(SetupCopyPlugin(plugin.AssetPath, PlayerPluginsDir.Combine(plugin.DestinationPath), plugin));
            }

            if (BurstPluginSourcePath.DirectoryExists())
            {
                foreach (var file in BurstPluginSourcePath.Files(true))
                    outputs.AddRange(SetupCopyPlugin(file, BurstPluginDestinationPath.Combine(file.RelativeTo(BurstPluginSourcePath)), null));
            }

            var dataDir = new NPath(PlayerBuildConfig.StagingArea).Combine("Data");
            var dataFiles = dataDir.DirectoryExists() ? dataDir.Files(true) : Array.Empty<NPath>();
            foreach (var file in dataFiles.OrderBy(f => f.ToString(), StringComparer.Ordinal))
                outputs.AddRange(SetupPlayerDataFile(file.RelativeTo(dataDir), file));

            m_FeaturesCheckedList = FeatureExtractor.Setup(FeatureChecks, ManagedAssemblies, m_Artifacts.Combine("Features")).Select(p => p.Value).ToList();
            outputs.AddRange(m_FeaturesCheckedList);
            if (m_Context.InputData.TryGet<Il2CppConfig>(out _) && !PlayerBuildConfig.GenerateIdeProject)
                outputs.AddRange(SetupIl2CppPlayer());
            return outputs;
        }

        /// <summary>The managed assemblies of the staging area's Data folder: the feature checks read them, IL2CPP converts them.</summary>
        NPath[] ManagedAssemblies
        {
            get
            {
                var managed = new NPath(PlayerBuildConfig.StagingArea).Combine("Data", "Managed");
                return managed.DirectoryExists() ? managed.Files("*.dll").OrderBy(f => f.ToString(), StringComparer.Ordinal).ToArray() : Array.Empty<NPath>();
            }
        }

        /// <summary>The player's IL2CPP part: the game library built for each architecture, deployed and copied, and the IL2CPP data.</summary>
        IEnumerable<NPath> SetupIl2CppPlayer()
        {
            var il2CppSetup = SetupIl2Cpp(GameAssemblyName);
            var sources = il2CppSetup.ConversionResult.GeneratedCode.Sources.ValuesWithoutCondition;
            var builtPrograms = new Dictionary<ToolChain, BuiltNativeProgram>();
            foreach (var architecture in Architectures)
            {
                var library = Il2CppOutput.Combine("build", architecture.DisplayName, GameAssemblyName);
                var symbols = new[] { library.ChangeExtension(".sym.so"), library.ChangeExtension(".dbg.so") };
                Backend.Current.AddCSharpAction($"IL2CPP compile {library}", symbols.Prepend(library).ToArray(), sources, (context, _) => WritePlaceholders(context), Il2CppDataFor(library, architecture));
                builtPrograms[GetIl2CppToolChain(il2CppSetup.BuildLogic, architecture, null, null)] = new BuiltNativeProgram(library, symbols, Array.Empty<NPath>());
            }

            var deployDirectory = Il2CppOutput.Combine("deploy");
            var outputs = SetupPostProcessingAndDeploymentOfIl2CppPrograms(builtPrograms, deployDirectory).ToList();
            outputs.AddRange(SetupCopyIl2CppLibraries(deployDirectory));
            outputs.AddRange(FilesHelper.SetupCopyOfGeneratedFilesInDirectory(PlayerDataDir.Combine(PlayerIl2CppDataDir), Il2CppOutput.Combine("data")));
            return outputs;
        }

        static void WritePlaceholders(CSharpActionContext context)
        {
            foreach (var target in context.Targets)
                target.WriteAllText("stand-in IL2CPP output\n");
        }

        /// <summary>The base program hands back no output data of its own.</summary>
        public virtual void CreateOutputData()
        {
        }

        protected virtual IEnumerable<NPath> SetupPlayerDataFile(NPath dataRelativePath, NPath srcFile)
        {
            return new[] { FilesHelper.SetupCopyFile(PlayerDataDir.Combine(dataRelativePath), srcFile) };
        }

        protected virtual IEnumerable<NPath> SetupCopyPlugin(NPath pluginPath, NPath pluginDest, Plugin plugin = null)
        {
            return new[] { FilesHelper.SetupCopyFile(pluginDest, pluginPath) };
        }

        protected virtual IL2CPPExeBuildProgramData Il2CppDataFor(NPath libraryOutputFile, Architecture architecture) => new IL2CPPExeBuildProgramData
        {
            CompilationRequest = new CompilationRequest
            {
                Architecture = architecture.DisplayName,
                Settings = new CompilationSettings { Configuration = PlayerBuildConfig.Development ? BuildConfiguration.Debug : BuildConfiguration.Release },
            },
        };

        /// <summary>Sets up the conversion, which writes one C++ source a managed assembly under the IL2CPP output's cpp and the IL2CPP data under its data.</summary>
        protected Il2CppSetup SetupIl2Cpp(string gameAssemblyName)
        {
            var assemblies = ManagedAssemblies;
            var sources = assemblies.Select(a => Il2CppOutput.Combine("cpp", a.FileNameWithoutExtension + ".cpp")).ToArray();
            Backend.Current.AddCSharpAction("IL2CPP conversion", sources.Append(Il2CppOutput.Combine("data", "metadata.dat")).ToArray(), assemblies, WritePlaceholders);
            return new Il2CppSetup
            {
                Il2CppData = Il2CppDataFor(Il2CppOutput.Combine(gameAssemblyName), Architectures[0]),
                BuildLogic = MakePlatformBuildLogic(new EnvironmentData { Il2CppDirectory = EditorConfig.Il2CppDir }),
                ConversionResult = new Il2CppConversionResult { GeneratedCode = new Il2CppGeneratedCode { Sources = new ConditionalFiles { ValuesWithoutCondition = sources } } },
            };
        }

        /// <summary>The source that registers the engine classes the stripped player keeps: a placeholder.</summary>
        protected IEnumerable<NPath> SetupRegistrationFilesForCodeStripping() => new[] { TextFile.Setup(LinkerOutput.Combine("ClassRegistration.cpp"), "stand-in class registration\n") };

        /// <summary>Copies the named folders of the editor's IL2CPP folder into <paramref name="destination"/>.</summary>
        protected IEnumerable<NPath> SetupCopyIl2CppContentsForIDEProject(NPath destination, string[] folders)
        {
            var il2CppDir = new NPath(EditorConfig.Il2CppDir);
            return folders.SelectMany(f => FilesHelper.SetupCopyOfExistingFilesInDirectory(destination.Combine(f), il2CppDir.Combine(f))).ToList();
        }

        protected void EmitWarning(string message) => Console.Error.WriteLine("warning: " + message);
    }
}

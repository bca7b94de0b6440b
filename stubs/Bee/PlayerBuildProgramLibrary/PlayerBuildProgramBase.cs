// Stand-in for the build system's library (PlayerBuildProgramLibrary): the base of every player
// build program. Its own setup copies the plugins, the Burst plugins and every file of the staging
// area's Data folder (through SetupPlayerDataFile, which platforms override), and checks the
// managed assemblies for the platform's features. IL2CPP builds need the IL2CPP toolchain, which
// this stand-in does not have.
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
            if (m_Context.InputData.TryGet<Il2CppConfig>(out _))
                throw Il2CppToolchain.Missing();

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

            var assemblies = dataFiles.Where(f => f.Parent.FileName == "Managed" && f.HasExtension("dll"));
            m_FeaturesCheckedList = FeatureExtractor.Setup(FeatureChecks, assemblies, m_Artifacts.Combine("Features")).Select(p => p.Value).ToList();
            outputs.AddRange(m_FeaturesCheckedList);
            return outputs;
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

        protected virtual IL2CPPExeBuildProgramData Il2CppDataFor(NPath libraryOutputFile, Architecture architecture) => throw Il2CppToolchain.Missing();

        protected Il2CppSetup SetupIl2Cpp(string gameAssemblyName) => throw Il2CppToolchain.Missing();

        protected IEnumerable<NPath> SetupRegistrationFilesForCodeStripping() => throw Il2CppToolchain.Missing();

        /// <summary>Copies the named folders of the editor's IL2CPP folder into <paramref name="destination"/>.</summary>
        protected IEnumerable<NPath> SetupCopyIl2CppContentsForIDEProject(NPath destination, string[] folders)
        {
            var il2CppDir = new NPath(EditorConfig.Il2CppDir);
            return folders.SelectMany(f => FilesHelper.SetupCopyOfExistingFilesInDirectory(destination.Combine(f), il2CppDir.Combine(f))).ToList();
        }

        protected void EmitWarning(string message) => Console.Error.WriteLine("warning: " + message);
    }
}

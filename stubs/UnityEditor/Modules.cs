// Stands in for the editor's platform-module API (UnityEditor.Modules): the base classes and
// interfaces a platform module implements, the build post-processing arguments, and the Bee build
// post-processor base. Its PostProcess runs the module's own overrides in the editor's order and
// hands the data they give to a build program runner the caller sets (RunBuildProgram).
using System;
using System.Collections.Generic;
using System.IO;
using Bee.BeeDriver;
using Bee.BinLog;
using NiceIO;
using PlayerBuildProgramLibrary.Data;
using UnityEditor.Build.Reporting;
using UnityEditor.DeploymentTargets;
using UnityEditor.Scripting.ScriptCompilation;

namespace UnityEditor
{
    public class BootConfigData
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
        public void Set(string key, string value) => Values[key] = value;
    }

    /// <summary>The player settings' list of a platform's texture compression formats: the formats offered, by their display names.</summary>
    public class PlayerSettingsDefaultTextureCompressionHandler
    {
        readonly Func<TextureCompressionFormat[]> m_Available;
        public PlayerSettingsDefaultTextureCompressionHandler(Func<TextureCompressionFormat[]> availableFormats) { m_Available = availableFormats; }
        protected virtual string PlatformName => "";
        protected virtual TextureCompressionFormat[] CurrentPlatformGlobalEditorTextureFormat { get; set; }
        protected virtual string ToString(TextureCompressionFormat textureCompression) => textureCompression.ToString();
        public TextureCompressionFormat[] AvailableFormats => m_Available();
        public string DisplayName(TextureCompressionFormat format) => ToString(format);

        /// <summary>The stored formats; setting one the list does not offer is refused.</summary>
        public TextureCompressionFormat[] Formats
        {
            get => CurrentPlatformGlobalEditorTextureFormat;
            set
            {
                var available = AvailableFormats;
                foreach (var format in value)
                    if (Array.IndexOf(available, format) < 0)
                        throw new ArgumentException($"{format} is not a texture compression format for {PlatformName}; offered: {string.Join(", ", Array.ConvertAll(available, DisplayName))}");
                CurrentPlatformGlobalEditorTextureFormat = value;
            }
        }
    }
}

namespace UnityEditor.Modules
{
    public enum Compression { None = 0, Lz4 = 2, Lz4HC = 3 }

    public class BuildPostProcessArgs
    {
        public BuildTarget target;
        public int subtarget;
        public string stagingArea;
        public string stagingAreaData;
        public string playerPackage;
        public string installPath;
        public string companyName;
        public string productName;
        public BuildOptions options;
        public BuildReport report;
    }

    public class BuildLaunchPlayerArgs
    {
        public BuildTarget target;
        public string playerPackage;
        public string installPath;
        public string productName;
        public BuildOptions options;
        public BuildReport report;
    }

    public class BuildProperties : UnityEngine.ScriptableObject
    {
        public DeploymentTargetRequirements GetTargetRequirements() => null;
    }

    public interface IBuildPostprocessor
    {
        void LaunchPlayer(BuildLaunchPlayerArgs args);
        void PostProcess(BuildPostProcessArgs args, out BuildProperties outProperties);
        bool SupportsInstallInBuildFolder();
        bool SupportsLz4Compression();
        Compression GetDefaultCompression();
        string PrepareForBuild(BuildOptions options, BuildTarget target);
        void UpdateBootConfig(BuildTarget target, BootConfigData config, BuildOptions options);
        string GetExtension(BuildTarget target, int subtarget, BuildOptions options);
    }

    public abstract class DefaultBuildPostprocessor : IBuildPostprocessor
    {
        public virtual void LaunchPlayer(BuildLaunchPlayerArgs args) => throw new NotSupportedException();
        public virtual void PostProcess(BuildPostProcessArgs args, out BuildProperties outProperties) => outProperties = null;
        public virtual bool SupportsInstallInBuildFolder() => false;
        public virtual bool SupportsLz4Compression() => false;
        public virtual Compression GetDefaultCompression() => Compression.None;
        public virtual string PrepareForBuild(BuildOptions options, BuildTarget target) => null;
        public virtual void UpdateBootConfig(BuildTarget target, BootConfigData config, BuildOptions options) { }
        public virtual string GetExtension(BuildTarget target, int subtarget, BuildOptions options) => string.Empty;
    }

    public abstract class BeeBuildPostprocessor : DefaultBuildPostprocessor
    {
        /// <summary>Runs the build program on the data the module gives and returns its result; set by the host's driver.</summary>
        public static Func<BuildRequest, BeeDriverResult> RunBuildProgram { get; set; }

        protected BeeDriverResult BeeDriverResult { get; set; }
        protected Dictionary<string, Action<NodeFinishedMessage>> ResultProcessors { get; } = new Dictionary<string, Action<NodeFinishedMessage>>();

        protected virtual RunnableProgram BeeBackendProgram(BuildPostProcessArgs args) => UnityBeeDriver.UnityBeeBackendProgram(UnityBeeDriver.CacheMode.ReadWrite, StdOutMode.Stream);
        protected virtual void CleanBuildOutput(BuildPostProcessArgs args) => new NPath(args.stagingArea).DeleteIfExists(DeleteMode.Soft);
        protected virtual NPath EditorBuildOutputPathFor(BuildPostProcessArgs args) => null;
        protected virtual StrippingInfo GetStrippingInfoFromBuild(BuildPostProcessArgs args) => null;
        protected virtual PluginsData PluginsDataFor(BuildPostProcessArgs args) => new PluginsData();
        protected virtual bool GetCreateSolution(BuildPostProcessArgs args) => false;
        protected virtual string GetInstallPathFor(BuildPostProcessArgs args) => args.installPath;
        protected virtual IEnumerable<object> GetDataForBuildProgramFor(BuildPostProcessArgs args) { yield break; }
        protected virtual BuildRequest SetupBuildRequest(BuildPostProcessArgs args, ILPostProcessingProgram ilpp) =>
            new BuildRequest { BuildProgram = BeeBackendProgram(args), DataForBuildProgram = new List<object>() };

        protected bool GetInstallingIntoBuildsFolder(BuildPostProcessArgs args) =>
            (args.options & BuildOptions.InstallInBuildFolder) != 0 || EditorUserBuildSettings.installInBuildFolder;
        protected string GetIl2CppDataBackupFolderName(BuildPostProcessArgs args) => $"{args.productName}_BackUpThisFolder_ButDontShipItWithYourGame";
        protected string GetDataFolderFor(BuildPostProcessArgs args) => args.stagingAreaData ?? Path.Combine(args.stagingArea ?? "", "Data");

        /// <summary>
        /// The editor's flow: cleans the output when asked, sets up the request, gathers the plugin
        /// data, the player's build settings (with the IL2CPP settings for an IL2CPP build and the
        /// editor's folders) and the module's data for the build program, and runs it.
        /// </summary>
        public override void PostProcess(BuildPostProcessArgs args, out BuildProperties outProperties)
        {
            if ((args.options & BuildOptions.CleanBuildCache) != 0)
                CleanBuildOutput(args);
            var request = SetupBuildRequest(args, null);
            request.DataForBuildProgram.Add(PluginsDataFor(args));
            args.installPath = GetInstallPathFor(args);
            request.DataForBuildProgram.Add(new PlayerBuildConfig
            {
                DestinationPath = args.installPath,
                StagingArea = args.stagingArea,
                PlayerPackage = args.playerPackage,
                ProductName = args.productName,
                Development = (args.options & BuildOptions.Development) != 0,
                GenerateIdeProject = GetCreateSolution(args),
                InstallIntoBuildsFolder = GetInstallingIntoBuildsFolder(args),
            });
            request.DataForBuildProgram.Add(new LinkerConfig { PerformEngineStripping = PlayerSettings.stripEngineCode });
            if (PlayerSettings.GetScriptingBackend(Build.NamedBuildTarget.Android) == ScriptingImplementation.IL2CPP)
                request.DataForBuildProgram.Add(new Il2CppConfig());
            // The editor's IL2CPP folder sits beside its player folders.
            request.DataForBuildProgram.Add(new EditorConfig { Il2CppDir = Path.GetFullPath(Path.Combine(args.playerPackage, "..", "il2cpp")) });
            request.DataForBuildProgram.Add(new BeeBuildProgramCommon.Data.ConfigurationData());
            request.DataForBuildProgram.AddRange(GetDataForBuildProgramFor(args));
            request.ResultProcessors = ResultProcessors;
            // With no runner set, the result is a failed BeeDriverResult and no build program
            // runs, unlike the editor, which runs the Bee backend itself.
            BeeDriverResult = RunBuildProgram?.Invoke(request) ?? new BeeDriverResult { Success = false };
            outProperties = UnityEngine.ScriptableObject.CreateInstance<BuildProperties>();
        }
    }

    public interface ISettingEditorExtension { }
    public interface IPreferenceWindowExtension { }
    public interface IBuildWindowExtension { }
    public interface IPluginImporterExtension { }
    public interface ITextureImportSettingsExtension
    {
        void ShowImportSettings(BaseTextureImportPlatformSettings baseEditor);
    }

    public interface IScriptingImplementations
    {
        ScriptingImplementation[] Supported();
        ScriptingImplementation[] Enabled();
    }

    public class DefaultScriptingImplementations : IScriptingImplementations
    {
        public virtual ScriptingImplementation[] Supported() => new[] { ScriptingImplementation.Mono2x };
        public virtual ScriptingImplementation[] Enabled() => Supported();
    }

    public class RemoteAddress
    {
        public string ip;
        public int port;
    }

    public interface IDevice
    {
        RemoteAddress StartRemoteSupport();
        void StopRemoteSupport();
        RemoteAddress StartPlayerConnectionSupport();
        void StopPlayerConnectionSupport();
    }

    public enum CPUArchitecture { AnyCPU, x86, x86_64, ARMv7, ARM64 }

    public class PluginDesc
    {
        public string pluginPath;
        public CPUArchitecture architecture;
    }

    public abstract class DefaultPlatformSupportModule
    {
        protected ITextureImportSettingsExtension textureSettingsExtension;

        public abstract string TargetName { get; }
        public abstract string JamTarget { get; }
        public virtual string[] AssemblyReferencesForUserScripts => new string[0];
        public virtual string[] AssemblyReferencesForEditorCsharpProject => new string[0];
        public virtual void OnLoad() { }
        public virtual void OnUnload() { }
        public virtual IBuildPostprocessor CreateBuildPostprocessor() => null;
        public virtual ISettingEditorExtension CreateSettingsEditorExtension() => null;
        public virtual IPreferenceWindowExtension CreatePreferenceWindowExtension() => null;
        public virtual IScriptingImplementations CreateScriptingImplementations() => null;
        public virtual IPluginImporterExtension CreatePluginImporterExtension() => null;
        public virtual IBuildWindowExtension CreateBuildWindowExtension() => null;
        public virtual IDeploymentTargetsExtension CreateDeploymentTargetsExtension() => null;
        public virtual ITextureImportSettingsExtension CreateTextureImportSettingsExtension() => textureSettingsExtension;
        public virtual IDevice CreateDevice(string id) => throw new NotSupportedException();
    }
}

namespace UnityEditor.DeploymentTargets
{
    public class DeploymentTargetRequirements { }

    public interface IDeploymentTargetsMainThreadContext { }

    public struct DeploymentTargetId
    {
        public string id;
        public DeploymentTargetId(string id) { this.id = id; }
    }

    public enum DeploymentTargetStatus { Ready, NotReady, Unavailable, Unknown }

    public struct DeploymentTargetIdAndStatus
    {
        public DeploymentTargetId id;
        public DeploymentTargetStatus status;
    }

    public delegate void ProgressHandler(string title, string message, float progress);

    public interface IDeploymentTargetsExtension
    {
        IDeploymentTargetsMainThreadContext GetMainThreadContext(bool throwOnFailure);
        List<DeploymentTargetIdAndStatus> GetKnownTargets(IDeploymentTargetsMainThreadContext context, ProgressHandler progressHandler = null);
    }
}

namespace UnityEditor.Hardware
{
    public enum DevDeviceState { Disconnected = 0, Connected = 1 }

    [Flags]
    public enum DevDeviceFeatures { None = 0, PlayerConnection = 1 << 0, RemoteConnection = 1 << 1 }

    public struct DevDevice
    {
        public readonly string id, name, type, module;
        public readonly DevDeviceState state;
        public readonly DevDeviceFeatures features;

        public DevDevice(string id, string name, string type, string module, DevDeviceState state, DevDeviceFeatures features)
        {
            this.id = id; this.name = name; this.type = type; this.module = module; this.state = state; this.features = features;
        }
    }

    public static class DevDeviceList
    {
        static readonly Dictionary<string, DevDevice[]> s_Devices = new Dictionary<string, DevDevice[]>();

        public static void Update(string target, DevDevice[] devices)
        {
            lock (s_Devices) s_Devices[target] = devices;
        }

        public static DevDevice[] GetDevices(string target)
        {
            lock (s_Devices) return s_Devices.TryGetValue(target, out var d) ? d : new DevDevice[0];
        }
    }

    public struct UsbDevice
    {
        public int vendorId, productId, revision;
        public string serialNumber, name;
    }

    public static class Usb
    {
        public delegate void OnDevicesChangedHandler(UsbDevice[] devices);
        public static event OnDevicesChangedHandler DevicesChanged;
        public static void OnDevicesChanged(UsbDevice[] devices) => DevicesChanged?.Invoke(devices);
    }
}

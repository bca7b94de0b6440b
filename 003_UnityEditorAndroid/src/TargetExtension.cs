/*
 * Adds mobile-platform support to the editor through factory overrides that return importer,
 * settings, build and deployment helpers, several of them cached so repeated calls share one
 * instance. On load it registers an icon provider, quit-time cleanup handlers and listeners for
 * SDK-path and USB-device changes, and on unload it removes them and disposes the scanner. Both
 * listeners lead to OnUsbDevicesChanged, which scans again when the shared extension data calls
 * for a refresh. CreateDevice then looks up a scanned proxy by its id.
 */
using System.IO;

using UnityEngine;
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Build;
using UnityEditor.Hardware;
using UnityEditor.Modules;
using UnityEditor.DeploymentTargets;

using Unity.Android.Types;

namespace UnityEditor.Android
{
    internal class TargetExtension : DefaultPlatformSupportModule
    {
        /// <summary>
        /// Static fields are initialized before instance field initializers run, so the assembly
        /// paths below can be built from this directory.
        /// </summary>
        static readonly string m_PlayerPackage = BuildPipeline.GetPlaybackEngineDirectory(UnityEditor.BuildTarget.Android, 0);

        private AndroidPluginImporterExtension m_PluginImporterExtension;
        private AndroidDeploymentTargetsExtension m_DeploymentTargetsExtension;
        /// <summary>
        /// Created in OnLoad and disposed in OnUnload, so it is null before OnLoad runs, and
        /// OnUsbDevicesChanged checks for that.
        /// </summary>
        private TargetScanWorker m_TargetScanner;

        private string[] m_AdditionalAssemblies =
        {
            Path.Combine(m_PlayerPackage, "Unity.Android.Types.dll"),
            Path.Combine(m_PlayerPackage, "Unity.Android.Gradle.dll"),
            Path.Combine(m_PlayerPackage, "Unity.Android.GradleProject.dll")
        };
        /// <summary>
        /// A new SDK root makes the known device list stale, so this forces a rescan; passing null
        /// counts as zero devices.
        /// </summary>
        void OnRootPathChanged(AndroidRoot root)
        {
            OnUsbDevicesChanged(null);
        }

        public override string[] AssemblyReferencesForUserScripts => m_AdditionalAssemblies;
        /// <summary>
        /// User scripts and the editor C# project reference the same three assemblies.
        /// </summary>
        public override string[] AssemblyReferencesForEditorCsharpProject => AssemblyReferencesForUserScripts;

        public override void OnLoad()
        {
            PlayerSettings.RegisterPlatformIconProvider(NamedBuildTarget.Android, new AndroidPlatformIconProvider());

            // OnUnload removes these same delegates, so a later OnLoad does not register them
            // twice.
            EditorApplication.editorApplicationQuit += GradleWrapper.CleanupGradle;
            EditorApplication.editorApplicationQuit += ADB.CleanupADB;

            AndroidSDKRoot.GetInstance().OnRootPathChanged += OnRootPathChanged;

            Hardware.Usb.DevicesChanged += OnUsbDevicesChanged;
            // The deployment-targets extension is cached, so the scanner and OnUsbDevicesChanged
            // share one instance.
            m_TargetScanner = new TargetScanWorker(TargetName, CreateDeploymentTargetsExtension());
            // SessionState survives domain reloads within one editor session. The first load in a
            // session reads the default of true and runs the initial scan, and later reloads skip
            // it.
            var inStartup = SessionState.GetBool(k_ExtensionEditorStartupKey, true);
            if (inStartup)
            {
                SessionState.SetBool(k_ExtensionEditorStartupKey, false);
                OnUsbDevicesChanged(null);
            }
        }

        public override void OnUnload()
        {
            m_TargetScanner.Dispose();
            EditorApplication.editorApplicationQuit -= GradleWrapper.CleanupGradle;
            EditorApplication.editorApplicationQuit -= ADB.CleanupADB;
            Hardware.Usb.DevicesChanged -= OnUsbDevicesChanged;
            AndroidSDKRoot.GetInstance().OnRootPathChanged -= OnRootPathChanged;
        }

        public void OnUsbDevicesChanged(UsbDevice[] usbDevices)
        {
            IDeploymentTargetsExtension tmpTargetExt = CreateDeploymentTargetsExtension();
            // The explicit cast throws if the context is non-null but of another type. A null
            // context means no device can be reached, so the stored proxies and the published
            // device list are both emptied.
            AndroidDeploymentTargetsExtension.AndroidDeploymentTargetsMainThreadContext context = (AndroidDeploymentTargetsExtension.AndroidDeploymentTargetsMainThreadContext)tmpTargetExt.GetMainThreadContext(true);
            if (context == null)
            {
                AndroidExtensionData.Proxies.Clear();
                DevDeviceList.Update(TargetName, new DevDevice[0]);
                return;
            }

            // A null array, as sent from OnRootPathChanged and the startup scan, counts as zero
            // devices.
            var devicesCount = usbDevices == null ? 0 : usbDevices.Length;

            if (!AndroidExtensionData.ShouldRefresh(devicesCount))
                return;

            // call scan async only if we are in interactive mode
            if (m_TargetScanner != null)
            {
                // Interactive sessions scan asynchronously. Batch or automated runs use the
                // synchronous scan.
                if (Application.isHumanControllingUs)
                    m_TargetScanner.ScanAsync();
                else
                    m_TargetScanner.ScanSync();
            }
        }

        public override IDevice CreateDevice(string deviceId)
        {
            // Proxies come from the last scan, so an id seen only after it is not found, and the
            // call throws instead of returning null.
            var proxy = AndroidExtensionData.Proxies.Find(x => x.Id == deviceId );
            if (proxy == null)
                throw new AndroidDeviceNotFoundException("Requested Android Device ({0}) could not be found. Are you sure it is connected?", deviceId);

            return proxy;
        }

        public override string TargetName => "Android";
        public override string JamTarget => "AndroidEditorExtensions";

        public override IBuildPostprocessor CreateBuildPostprocessor()
        {
            return new AndroidBuildPostprocessor();
        }

        public override ISettingEditorExtension CreateSettingsEditorExtension()
        {
            return new PlayerSettingsEditorExtension();
        }

        public override IPreferenceWindowExtension CreatePreferenceWindowExtension()
        {
            return new AndroidPreferenceWindowExtension();
        }

        public override IScriptingImplementations CreateScriptingImplementations()
        {
            return new AndroidScriptingImplementations();
        }

        public override IPluginImporterExtension CreatePluginImporterExtension()
        {
            // Created on first request and reused by this module instance afterwards.
            return m_PluginImporterExtension ?? (m_PluginImporterExtension = new AndroidPluginImporterExtension());
        }
        private const string k_ExtensionEditorStartupKey = "AndroidExtensionModuleStartupUsbScan";

        /// <summary>
        /// Static, so every instance of this module returns the same build window extension.
        /// </summary>
        private static AndroidBuildWindowExtension s_BuildWindow;
        public override IBuildWindowExtension CreateBuildWindowExtension()
        {
            return s_BuildWindow ?? (s_BuildWindow = new AndroidBuildWindowExtension());
        }

        public override IDeploymentTargetsExtension CreateDeploymentTargetsExtension()
        {
            return m_DeploymentTargetsExtension ?? (m_DeploymentTargetsExtension = new AndroidDeploymentTargetsExtension());
        }

        public override ITextureImportSettingsExtension CreateTextureImportSettingsExtension()
        {
            // The cache field is inherited, and the first call fills it.
            return textureSettingsExtension ?? (textureSettingsExtension = new AndroidTextureImportSettingsExtension());
        }
    }
}

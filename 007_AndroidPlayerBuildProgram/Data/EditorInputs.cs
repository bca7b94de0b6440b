/*
 * What the editor module also hands the build program, written from its callers in the editor
 * assembly (002-005): the rest of the manifest settings and the packages reported to the Play Store.
 */
using Unity.Android.Types;

namespace AndroidPlayerBuildProgram.Data
{
    public partial class AndroidManifestConfiguration
    {
        public string PackageName { get; set; }
        public bool IsGame { get; set; }
        public AndroidPreferredInstallLocation PreferredInstallLocation { get; set; }
        public AndroidTextureSupport TextureSupport { get; set; }
        public AndroidGamepadSupportLevel GamepadSupportLevel { get; set; }
        public AndroidTargetDevices TargetDevices { get; set; }
        /// <summary>The editor's aspect ratio mode: 0 legacy wide screen, 1 super wide screen, 2 native, 3 custom (MaxAspectRatio).</summary>
        public int SupportedAspectRatioMode { get; set; }
        public float MaxAspectRatio { get; set; }
        public bool ForceInternetPermission { get; set; }
        public bool UseLowAccuracyLocation { get; set; }
        public bool ForceSDCardPermission { get; set; }
        public bool PreserveFramebufferAlpha { get; set; }
        public AndroidOrientation DefaultInterfaceOrientation { get; set; }
        public bool AllowedAutorotateToPortrait { get; set; }
        public bool AllowedAutorotateToPortraitUpsideDown { get; set; }
        public bool AllowedAutorotateToLandscapeLeft { get; set; }
        public bool AllowedAutorotateToLandscapeRight { get; set; }
        public bool ARCoreEnabled { get; set; }
        public AndroidSplashScreenScale SplashScreenScale { get; set; }
        public AndroidGraphicsDeviceType[] GraphicsDevices { get; set; } = new AndroidGraphicsDeviceType[0];
        public bool OpenGLRequireES31 { get; set; }
        public bool OpenGLRequireES31AEP { get; set; }
        public bool OpenGLRequireES32 { get; set; }
        public bool StartInFullscreen { get; set; }
        public bool ChromeOSInputEmulation { get; set; }
        public int DefaultWindowWidth { get; set; }
        public int DefaultWindowHeight { get; set; }
        public int MinimumWindowWidth { get; set; }
        public int MinimumWindowHeight { get; set; }
        public bool ResizableWindow { get; set; }
        public AndroidFullScreenMode FullScreenMode { get; set; }
        public bool VREnabled { get; set; }
        public bool StripEngineCode { get; set; }
        public AndroidApplicationEntry ApplicationEntry { get; set; }
        /// <summary>File names of the Java classes the application has, built-in and from plugins.</summary>
        public string[] JavaFileNames { get; set; } = new string[0];
    }

    /// <summary>Where a package comes from; the values follow the editor's package sources, with the Asset Store last.</summary>
    public enum AndroidUnityPackageSource
    {
        Unknown, BuiltIn, Registry, Embedded, Local, LocalTarball, Git, AssetStore
    }

    public partial class AndroidUnityPackageInfo
    {
        public string name;
        public string version;
        public string resolvedPath;
        public string location;
        public AndroidUnityPackageSource source;
        public AndroidUnityDependencyInfo[] dependencies = new AndroidUnityDependencyInfo[0];
    }

    public partial class AndroidUnityDependencyInfo
    {
        public string name;
        public string version;
    }
}

// Stands in for the editor's project settings (UnityEditor: PlayerSettings, PlayerSettings.Android,
// EditorUserBuildSettings, platform icons) and the enums they use. Every setting is kept in memory
// with the editor's default; Android-side values use the shared Unity.Android.Types enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Android.Types;
using UnityEditor.Build;
using UnityEngine.Rendering;

namespace UnityEditor
{
    /// <summary>
    /// Holds only two of Unity's build targets, with the same values Unity gives them.
    /// </summary>
    public enum BuildTarget { NoTarget = -2, Android = 13 }
    public enum BuildTargetGroup { Unknown = 0, Android = 7 }

    [Flags]
    public enum BuildOptions
    {
        None = 0, Development = 1 << 0, AutoRunPlayer = 1 << 2, AcceptExternalModificationsToPlayer = 1 << 11,
        InstallInBuildFolder = 1 << 12, PatchPackage = 1 << 23, CleanBuildCache = 1 << 30
    }

    public enum ScriptingImplementation { Mono2x = 0, IL2CPP = 1 }
    public enum Il2CppCompilerConfiguration { Debug = 0, Release = 1, Master = 2 }
    public enum UIOrientation { Portrait = 0, PortraitUpsideDown = 1, LandscapeRight = 2, LandscapeLeft = 3, AutoRotation = 4 }
    public enum AspectRatioMode { LegacyWideScreen = 0, SuperWideScreen = 1, NativeAspectRatio = 2, Custom = 3 }
    public enum MobileTextureSubtarget { Generic = 0, DXT = 1, PVRTC = 2, ETC = 4, ETC2 = 5, ASTC = 6 }
    public enum TextureCompressionFormat { Unknown = 0, ETC = 1, ETC2 = 2, ASTC = 3, PVRTC = 4, DXTC = 5, BPTC = 6, DXTC_RGTC = 7 }

    public enum AndroidSdkVersions
    {
        AndroidApiLevelAuto = 0, AndroidApiLevel22 = 22, AndroidApiLevel23 = 23, AndroidApiLevel24 = 24, AndroidApiLevel25 = 25,
        AndroidApiLevel26 = 26, AndroidApiLevel27 = 27, AndroidApiLevel28 = 28, AndroidApiLevel29 = 29, AndroidApiLevel30 = 30,
        AndroidApiLevel31 = 31, AndroidApiLevel32 = 32, AndroidApiLevel33 = 33, AndroidApiLevel34 = 34
    }

    public class PlatformIconKind
    {
        public string Name { get; }
        public PlatformIconKind(string name) { Name = name; }
        public override string ToString() => Name;
    }

    public enum IconKind { Any = -1, Application = 0, Settings = 1, Notification = 2, Spotlight = 3, Store = 4 }

    public class PlatformIcon
    {
        public int width, height, minLayerCount, maxLayerCount;
        public string description, iconSubKind;
        public PlatformIconKind kind;
        public bool draggable;
        public string[] Textures;

        public PlatformIcon(int width, int height, int minLayerCount, int maxLayerCount, string description, string iconSubKind, PlatformIconKind kind, bool draggable = false)
        {
            this.width = width; this.height = height; this.minLayerCount = minLayerCount; this.maxLayerCount = maxLayerCount;
            this.description = description; this.iconSubKind = iconSubKind; this.kind = kind; this.draggable = draggable;
            Textures = new string[maxLayerCount];
        }

        /// <summary>Set when at least one layer has a texture; valid when at least the minimum count of layers has one.</summary>
        internal bool IsEmpty => Textures.All(string.IsNullOrEmpty);
        internal bool IsValid => Textures.Count(t => !string.IsNullOrEmpty(t)) >= minLayerCount;
    }

    public interface IPlatformIconProvider
    {
        Dictionary<PlatformIconKind, PlatformIcon[]> GetRequiredPlatformIcons();
        PlatformIconKind GetPlatformIconKindFromEnumValue(IconKind kind);
    }

    public static class PlayerSettings
    {
        static readonly Dictionary<NamedBuildTarget, IPlatformIconProvider> s_IconProviders = new Dictionary<NamedBuildTarget, IPlatformIconProvider>();
        static readonly Dictionary<string, PlatformIcon[]> s_Icons = new Dictionary<string, PlatformIcon[]>();
        static readonly Dictionary<NamedBuildTarget, ScriptingImplementation> s_Backends = new Dictionary<NamedBuildTarget, ScriptingImplementation>();
        static readonly Dictionary<NamedBuildTarget, string> s_Identifiers = new Dictionary<NamedBuildTarget, string>();
        static readonly Dictionary<NamedBuildTarget, Il2CppCompilerConfiguration> s_Il2CppConfigurations = new Dictionary<NamedBuildTarget, Il2CppCompilerConfiguration>();

        public static string productName { get; set; } = "My Project";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string bundleVersion { get; set; } = "1.0";
        public static bool stripEngineCode { get; set; } = true;
        public static bool preserveFramebufferAlpha { get; set; }
        public static UIOrientation defaultInterfaceOrientation { get; set; } = UIOrientation.AutoRotation;
        public static bool allowedAutorotateToPortrait { get; set; } = true;
        public static bool allowedAutorotateToPortraitUpsideDown { get; set; } = true;
        public static bool allowedAutorotateToLandscapeLeft { get; set; } = true;
        public static bool allowedAutorotateToLandscapeRight { get; set; } = true;
        public static bool openGLRequireES31 { get; set; }
        public static bool openGLRequireES31AEP { get; set; }
        public static bool openGLRequireES32 { get; set; }
        public static GraphicsDeviceType[] GraphicsAPIs { get; set; } = { GraphicsDeviceType.Vulkan, GraphicsDeviceType.OpenGLES3 };

        /// <summary>
        /// Ignores the target and returns one shared array, unlike Unity, which keeps a separate
        /// graphics API list for each build target.
        /// </summary>
        public static GraphicsDeviceType[] GetGraphicsAPIs(BuildTarget target) => GraphicsAPIs;
        public static ScriptingImplementation GetScriptingBackend(NamedBuildTarget target) => s_Backends.TryGetValue(target, out var b) ? b : ScriptingImplementation.IL2CPP;
        public static void SetScriptingBackend(NamedBuildTarget target, ScriptingImplementation backend) => s_Backends[target] = backend;
        public static string GetApplicationIdentifier(NamedBuildTarget target) => s_Identifiers.TryGetValue(target, out var id) ? id : $"com.{companyName}.{productName}".Replace(" ", "");
        public static void SetApplicationIdentifier(NamedBuildTarget target, string identifier) => s_Identifiers[target] = identifier;
        public static void SetIl2CppCompilerConfiguration(NamedBuildTarget target, Il2CppCompilerConfiguration configuration) => s_Il2CppConfigurations[target] = configuration;
        public static Il2CppCompilerConfiguration GetIl2CppCompilerConfiguration(NamedBuildTarget target) => s_Il2CppConfigurations.TryGetValue(target, out var c) ? c : Il2CppCompilerConfiguration.Release;

        public static void RegisterPlatformIconProvider(NamedBuildTarget target, IPlatformIconProvider provider) => s_IconProviders[target] = provider;
        public static IPlatformIconProvider GetPlatformIconProvider(NamedBuildTarget target) => s_IconProviders.TryGetValue(target, out var p) ? p : null;

        /// <summary>The icons of a kind: those set before, else the provider's required slots, empty.</summary>
        public static PlatformIcon[] GetPlatformIcons(NamedBuildTarget target, PlatformIconKind kind)
        {
            if (s_Icons.TryGetValue(target.TargetName + kind, out var icons))
                return icons;
            var required = GetPlatformIconProvider(target)?.GetRequiredPlatformIcons();
            return required != null && required.TryGetValue(kind, out icons) ? icons : new PlatformIcon[0];
        }
        public static void SetPlatformIcons(NamedBuildTarget target, PlatformIconKind kind, PlatformIcon[] icons) => s_Icons[target.TargetName + kind] = icons;
        public static int GetNonEmptyPlatformIconCount(PlatformIcon[] icons) => icons.Count(i => !i.IsEmpty);
        public static int GetValidPlatformIconCount(PlatformIcon[] icons) => icons.Count(i => i.IsValid);

        public static class Android
        {
            public static AndroidSdkVersions targetSdkVersion { get; set; } = AndroidSdkVersions.AndroidApiLevelAuto;
            public static AndroidSdkVersions minSdkVersion { get; set; } = AndroidSdkVersions.AndroidApiLevel23;
            public static AndroidArchitecture targetArchitectures { get; set; } = AndroidArchitecture.ARM64;
            public static AndroidApplicationEntry applicationEntry { get; set; } = AndroidApplicationEntry.GameActivity;
            public static TextureCompressionFormat[] textureCompressionFormats { get; set; } = { TextureCompressionFormat.ASTC };
            public static int bundleVersionCode { get; set; } = 1;
            public static bool buildApkPerCpuArchitecture { get; set; }
            public static int appBundleSizeToValidate { get; set; } = 150;
            public static bool useCustomKeystore { get; set; }
            public static string keystoreName { get; set; } = "";
            public static string keystorePass { get; set; } = "";
            public static string keyaliasName { get; set; } = "";
            public static string keyaliasPass { get; set; } = "";
            public static bool ARCoreEnabled { get; set; }
            public static bool androidBannerEnabled { get; set; }
            public static bool androidIsGame { get; set; } = true;
            public static bool androidTVCompatibility { get; set; }
            public static AndroidGamepadSupportLevel androidGamepadSupportLevel { get; set; }
            public static AndroidTargetDevices androidTargetDevices { get; set; }
            public static AndroidPreferredInstallLocation preferredInstallLocation { get; set; } = AndroidPreferredInstallLocation.PreferExternal;
            public static AspectRatioMode supportedAspectRatioMode { get; set; } = AspectRatioMode.NativeAspectRatio;
            public static float maxAspectRatio { get; set; } = 2.4f;
            public static bool forceInternetPermission { get; set; }
            public static bool useLowAccuracyLocation { get; set; }
            public static bool forceSDCardPermission { get; set; }
            public static AndroidSplashScreenScale splashScreenScale { get; set; }
            public static bool startInFullscreen { get; set; } = true;
            public static bool renderOutsideSafeArea { get; set; } = true;
            public static bool chromeosInputEmulation { get; set; } = true;
            public static int defaultWindowWidth { get; set; } = 1920;
            public static int defaultWindowHeight { get; set; } = 1080;
            public static int minimumWindowWidth { get; set; } = 400;
            public static int minimumWindowHeight { get; set; } = 300;
            public static bool resizableWindow { get; set; }
            public static AndroidFullScreenMode fullscreenMode { get; set; } = AndroidFullScreenMode.FullScreenWindow;
            public static bool optimizedFramePacing { get; set; }
            public static bool enableArmv9SecurityFeatures { get; set; }
            public static bool reportGooglePlayAppDependencies { get; set; } = true;
            public static bool minifyRelease { get; set; }
            public static bool minifyDebug { get; set; }

            /// <summary>The keystore name as a full path: relative names sit in the project folder.</summary>
            public static string GetAndroidKeystoreFullPath() =>
                string.IsNullOrEmpty(keystoreName) ? "" : Path.GetFullPath(Path.Combine(UnityEngine.Application.dataPath, "..", keystoreName)).Replace('\\', '/');
        }
    }

    public static class EditorUserBuildSettings
    {
        public static bool symlinkSources { get; set; }
        public static bool buildAppBundle { get; set; }
        public static bool exportAsGoogleAndroidProject { get; set; }
        public static bool installInBuildFolder { get; set; }
        public static MobileTextureSubtarget androidBuildSubtarget { get; set; } = MobileTextureSubtarget.Generic;
        public static AndroidBuildSystem androidBuildSystem { get; set; } = AndroidBuildSystem.Gradle;
        public static AndroidCreateSymbols androidCreateSymbols { get; set; } = AndroidCreateSymbols.Disabled;
        public static Build.OverrideTextureCompression overrideTextureCompression { get; set; }
        public static bool development { get; set; }
    }
}

namespace UnityEditor.Build
{
    public readonly struct NamedBuildTarget : IEquatable<NamedBuildTarget>
    {
        public string TargetName { get; }
        NamedBuildTarget(string name) { TargetName = name; }
        public static NamedBuildTarget Android => new NamedBuildTarget("Android");
        public bool Equals(NamedBuildTarget other) => TargetName == other.TargetName;
        public override bool Equals(object obj) => obj is NamedBuildTarget o && Equals(o);
        public override int GetHashCode() => TargetName?.GetHashCode() ?? 0;
    }

    public enum OverrideTextureCompression { NoOverride = 0, ForceUncompressed = 1, ForceFastCompressor = 2 }

    public class BuildFailedException : Exception
    {
        public BuildFailedException(string message) : base(message) { }
    }

    public interface IOrderedCallback
    {
        int callbackOrder { get; }
    }
}

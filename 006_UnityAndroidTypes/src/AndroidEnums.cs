/*
 * Enumerations for build, packaging, display, input, scripting and graphics options. Several set
 * explicit values, so their numbers do not follow declaration position, and two are marked as flag
 * sets.
 */
using System;

namespace Unity.Android.Types
{
    public enum AndroidApplicationSplitMode
    {
        Disabled,       // Generates a single APK.
        UsingObb,       // Generates an APK and an OBB.
        UsingAssetPacks // Generates an App Bundle containing AssetPacks.
    }

    public enum AndroidApplicationType
    {
        /// <summary>
        /// None takes -1 so that APK and AppBundle keep 0 and 1.
        /// </summary>
        None = -1,      // Generates nothing.
        APK = 0,        // Builds an AndroidManifest.xml for an *.apk
        AppBundle = 1,  // Builds an AndroidManifest.xml for an *.aab
    }

    /// <summary>
    /// Each named architecture is one bit so values can be combined. All is every bit of the uint
    /// (0xFFFFFFFF), not just the four named bits, which together make 15.
    /// </summary>
    [Flags]
    public enum AndroidArchitecture : uint
    {
        None    = 0,
        ARMv7   = (1 << 0),
        ARM64   = (1 << 1),
        X86     = (1 << 2),
        X86_64  = (1 << 3),
        All     = ~0u,
    }

    /// <summary>
    /// Only 1 and 3 are defined, so the default value 0 is not a named member.
    /// </summary>
    public enum AndroidBuildSystem
    {
        Gradle = 1,
        VisualStudio = 3,
    }

    /// <summary>
    /// With None at -1, Debug, Development and Release take 0, 1 and 2.
    /// </summary>
    public enum AndroidBuildType
    {
        None = -1,  // Generates Nothing.
        Debug,      // Generates a debug APK.
        Development,// Generates a release APK with debug symbols.
        Release,    // Generates a release APK.
    }

    public enum AndroidCreateSymbols
    {
        Disabled,   // No symbols.
        Public,     // Only public.
        Debugging,  // Public & Private
    }

    public enum AndroidFullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed,
    }

    public enum AndroidGamepadSupportLevel
    {
        SupportsDPad,
        SupportsGamepad,
        RequiresGamepad,
    }

    public enum AndroidHostPlatform
    {
        None = -1,
        Windows = 0,
        OSX = 1,
        Linux = 2,
    }

    public enum AndroidOrientation
    {
        Portrait,               // Portrait
        PortraitUpsideDown,     // Portrait Upside Down
        LandscapeRight,         // Landscape
        LandscapeLeft,          // Landscape 
        AutoRotation,           // Depends on Screen Orientation (icon bar on the left/right)
    }

    public enum AndroidPreferredInstallLocation
    {
        Auto,           // installLocation="auto"   (system will install in internal storage or an guaranteed free space)       
        PreferExternal, // installLocation="preferExternal" (In case of lack of internal free space, external space should be used if app manifest location support it)
        ForceInternal,  // installLocation="internalOnly" (Always installs in internal storage)
    }

    /// <summary>
    /// Mono is 0 and None is -1 (every bit set), so values are compared with == rather than tested
    /// as bits. (x &amp; Mono) is 0 for every x.
    /// </summary>
    [Flags]
    public enum AndroidScriptingImplementation
    {
        None    = -1,
        Mono    = 0,
        IL2CPP  = 1,
    }

    public enum AndroidSplashScreenScale
    {
        Center,
        ScaleToFit,
        ScaleToFill
    }

    public enum AndroidTargetDevices
    {
        AllDevices = 0,
        PhonesTabletsAndTVDevicesOnly = 1,
        ChromeOSDevicesOnly = 2,
    }

    /// <summary>
    /// Values are set explicitly and are not consecutive.
    /// </summary>
    public enum AndroidGraphicsDeviceType
    {
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        Vulkan = 21,
    };

    public enum AndroidTextureSupport
    {
        Generic,    // Generic texture compression.
        DXT,        // S3TC (Tegra).
        PVRTC,      // PVR* texture compression.
        /// <summary>
        /// Set to 4, so 3 has no member, and ETC2 and ASTC follow as 5 and 6.
        /// </summary>
        ETC = 4,    // ETC 1.
        ETC2,       // ETC 2.
        ASTC,       // ASTC texture compression     
    }
}

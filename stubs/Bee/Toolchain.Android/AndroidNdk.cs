// Stand-in for the build system's library (Bee.Toolchain.Android): the Android NDK per
// architecture and the toolchain that compiles with it.
using System;
using Bee.NativeProgramSupport;
using NiceIO;

namespace Bee.Toolchain.Android
{
    public class AndroidNdkLocator
    {
        public Architecture Architecture { get; }

        public AndroidNdkLocator(Architecture architecture)
        {
            Architecture = architecture;
        }

        /// <summary>The NDK installed at <paramref name="path"/>, which must exist.</summary>
        public AndroidNdk UseSpecific(NPath path)
        {
            if (path == null || !path.DirectoryExists())
                throw new ArgumentException($"No Android NDK at '{path}'");
            return new AndroidNdk(path, Architecture);
        }
    }

    public class AndroidNdk
    {
        public static readonly AndroidNdkLocator LocatorArmv7 = new AndroidNdkLocator(Architecture.Armv7);
        public static readonly AndroidNdkLocator LocatorArm64 = new AndroidNdkLocator(Architecture.Arm64);
        public static readonly AndroidNdkLocator Locatorx86 = new AndroidNdkLocator(Architecture.x86);
        public static readonly AndroidNdkLocator Locatorx64 = new AndroidNdkLocator(Architecture.x64);

        public NPath Path { get; }
        public Architecture Architecture { get; }

        public AndroidNdk(NPath path, Architecture architecture)
        {
            Path = path;
            Architecture = architecture;
        }
    }

    public class AndroidNdkToolchain : ToolChain
    {
        public AndroidNdk Ndk { get; }

        public AndroidNdkToolchain(AndroidNdk ndk) : base(ndk.Architecture)
        {
            Ndk = ndk;
        }
    }
}

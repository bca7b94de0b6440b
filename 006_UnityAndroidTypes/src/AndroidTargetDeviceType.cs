/*
 * Maps each Android processor architecture to the names various tools use for it. These are the
 * ABI, Gradle flavor, Visual Studio platform, NDK toolchain, architecture and binary prefix,
 * IL2CPP architecture, and a small version code base. An abstract base declares these, and four
 * subclasses return fixed values. The static All array holds one shared instance of each. Two
 * lookups resolve a single architecture flag or a combined flag set into those instances. The base
 * also rejects Mono scripting by default, which only the ARMv7 descriptor overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Types
{
    public abstract class AndroidTargetDeviceType
    {
        /// <summary>
        /// The value APILevel returns, since none of the four descriptors here overrides APILevel.
        /// </summary>
        public const int MinSupportedAPILevel = 22;

        public abstract string Architecture { get; }
        public abstract string Il2CppArchitecture { get; }

        public virtual int APILevel { get { return MinSupportedAPILevel; } }

        public abstract string ABI { get; }
        public abstract string GradleProductFlavor { get; }
        public abstract string VisualStudioPlatform { get; }
        public abstract string NDKToolchain { get; }
        public abstract string NDKArchitecture { get; }
        public abstract string NDKBinPrefix { get; }

        public abstract AndroidArchitecture TargetArchitecture { get; }
        /// <summary>
        /// A distinct small number per descriptor: 1 for ARMv7, 2 for ARM64, 3 for x86 and 4 for
        /// x86_64.
        /// </summary>
        public abstract int VersionCodeBase { get; }

        /// <summary>
        /// Each single bit of AndroidArchitecture needs exactly one entry here, because
        /// GetTargetDeviceTypes uses Single. The order is ARMv7, ARM64, x86, x86_64.
        /// </summary>
        public static readonly AndroidTargetDeviceType[] All =
        {
            new AndroidTargetDeviceARMv7(),
            new AndroidTargetDeviceARM64(),
            new AndroidTargetDevicex86(),
            new AndroidTargetDevicex86_64(),
        };

        /// <summary>
        /// Refers to the same array object as All, so both expose the same four descriptors.
        /// </summary>
        public static readonly AndroidTargetDeviceType[] AllSupported = All;

        /// <summary>
        /// Expects a single architecture bit. None, All or a combined value like ARMv7|X86 matches
        /// no descriptor's TargetArchitecture and throws.
        /// </summary>
        public static AndroidTargetDeviceType GetTargetDeviceType(AndroidArchitecture architecture)
        {
            var d = All.FirstOrDefault(t => t.TargetArchitecture == architecture);
            if (d == null)
                throw new Exception(string.Format("Could resolve device descriptor for '{0}' architecture", architecture));

            return d;
        }

        /// <summary>
        /// Walks the AndroidArchitecture values in declaration order and keeps each one whose bit
        /// is set in the argument. For example, ARM64|X86 (binary 0110) yields the ARM64 then x86
        /// descriptors. All (~0u) yields all four, and None yields an empty list.
        /// </summary>
        public static List<AndroidTargetDeviceType> GetTargetDeviceTypes(AndroidArchitecture targetArchitectures)
        {
            var r = new List<AndroidTargetDeviceType>();

            // None and All are dropped because neither has a descriptor. All would pass any
            // nonzero mask, and Single would then throw on it.
            var architectures = ((AndroidArchitecture[])Enum.GetValues(typeof(AndroidArchitecture))).Where(a => a != AndroidArchitecture.None && a != AndroidArchitecture.All);
            foreach (var architecture in architectures)
            {
                if ((targetArchitectures & architecture) == 0)
                    continue;

                // Single throws if an enum bit has no descriptor in All or if two descriptors
                // claim the same bit.
                r.Add(All.Single(t => t.TargetArchitecture == architecture));
            }

            return r;
        }

        /// <summary>
        /// The descriptor whose ABI names the engine library folder: with the Armv9 security
        /// features on, ARM64 uses the libraries built for them; every other type is kept.
        /// </summary>
        public static AndroidTargetDeviceType GetCorrectDeviceType(AndroidTargetDeviceType deviceType, bool enableArmv9SecurityFeatures)
        {
            if (enableArmv9SecurityFeatures && deviceType.TargetArchitecture == AndroidArchitecture.ARM64)
                return ARM64Armv9SecurityFeatures;
            return deviceType;
        }

        static readonly AndroidTargetDeviceType ARM64Armv9SecurityFeatures = new AndroidTargetDeviceARM64Armv9();

        /// <summary>
        /// Rejects Mono and accepts every other value, including None and IL2CPP. The comparison
        /// uses == because Mono is 0 and cannot be tested as a bit.
        /// </summary>
        public virtual bool SupportsScriptingImplementation(AndroidScriptingImplementation scriptingImplementation)
        {
            if (scriptingImplementation == AndroidScriptingImplementation.Mono)
                return false;
            return true;
        }
    }

    public class AndroidTargetDeviceARMv7 : AndroidTargetDeviceType
    {
        public override string Architecture { get { return "ARMv7"; } }
        public override string Il2CppArchitecture { get { return "armv7"; } }

        public override string ABI { get { return "armeabi-v7a"; } }
        public override string GradleProductFlavor { get { return "arm7"; } }
        public override string VisualStudioPlatform { get { return "ARM"; } }
        public override string NDKToolchain { get { return "arm-linux-androideabi"; } }
        public override string NDKArchitecture { get { return "arm"; } }
        public override string NDKBinPrefix { get { return "arm-linux-androideabi"; } }

        public override AndroidArchitecture TargetArchitecture { get { return AndroidArchitecture.ARMv7; } }
        public override int VersionCodeBase { get { return 1; } }

        /// <summary>
        /// ARMv7 accepts every backend, Mono included, unlike the base rule the other three
        /// inherit.
        /// </summary>
        public override bool SupportsScriptingImplementation(AndroidScriptingImplementation scriptingImplementation)
        {
            return true;
        }
    }

    public class AndroidTargetDeviceARM64 : AndroidTargetDeviceType
    {
        public override string Architecture { get { return "ARM64"; } }
        public override string Il2CppArchitecture { get { return "arm64"; } }

        public override string ABI { get { return "arm64-v8a"; } }
        /// <summary>
        /// The ARM64 Gradle flavor is arm8, not arm64, while the NDK architecture is arm64.
        /// </summary>
        public override string GradleProductFlavor { get { return "arm8"; } }
        public override string VisualStudioPlatform { get { return "ARM64"; } }
        public override string NDKToolchain { get { return "aarch64-linux-android"; } }
        public override string NDKArchitecture { get { return "arm64"; } }
        public override string NDKBinPrefix { get { return "aarch64-linux-android"; } }

        public override AndroidArchitecture TargetArchitecture { get { return AndroidArchitecture.ARM64; } }
        public override int VersionCodeBase { get { return 2; } }
    }

    public class AndroidTargetDevicex86 : AndroidTargetDeviceType
    {
        public override string Architecture { get { return "x86"; } }
        public override string Il2CppArchitecture { get { return "x86"; } }

        public override string ABI { get { return "x86"; } }
        public override string GradleProductFlavor { get { return "x86"; } }
        public override string VisualStudioPlatform { get { return "x86"; } }
        public override string NDKToolchain { get { return "x86"; } }
        public override string NDKArchitecture { get { return "x86"; } }
        /// <summary>
        /// For x86, the binary prefix i686-linux-android differs from the NDK toolchain name.
        /// </summary>
        public override string NDKBinPrefix { get { return "i686-linux-android"; } }

        public override AndroidArchitecture TargetArchitecture { get { return AndroidArchitecture.X86; } }
        public override int VersionCodeBase { get { return 3; } }
    }

    public class AndroidTargetDevicex86_64 : AndroidTargetDeviceType
    {
        public override string Architecture { get { return "x86_64"; } }
        /// <summary>
        /// IL2CPP and Visual Studio name this architecture x64, while the ABI, Gradle flavor and
        /// NDK use x86_64.
        /// </summary>
        public override string Il2CppArchitecture { get { return "x64"; } }

        public override string ABI { get { return "x86_64"; } }
        public override string GradleProductFlavor { get { return "x86_64"; } }
        public override string VisualStudioPlatform { get { return "x64"; } }
        public override string NDKToolchain { get { return "x86_64"; } }
        public override string NDKArchitecture { get { return "x86_64"; } }
        public override string NDKBinPrefix { get { return "x86_64-linux-android"; } }

        public override AndroidArchitecture TargetArchitecture { get { return AndroidArchitecture.X86_64; } }
        public override int VersionCodeBase { get { return 4; } }
    }

    /// <summary>ARM64 built with the Armv9 security features; its libraries sit in their own folder.</summary>
    public class AndroidTargetDeviceARM64Armv9 : AndroidTargetDeviceARM64
    {
        public override string ABI { get { return "arm64-v8a-armv9"; } }
    }
}

/*
 * Maps Bee toolchain architectures to Android types. ARMv7, Arm64, x86 and x64 each match one
 * AndroidArchitecture value, and any other architecture throws. GetAndroidTargetDeviceType is an
 * extension on ToolChain that returns the first entry in AndroidTargetDeviceType.All with the
 * matching architecture. The order of All therefore decides the result when several device types
 * share one architecture.
 */
using System;
using System.Linq;
using Bee.Core;
using Bee.NativeProgramSupport;
using Unity.Android.Types;

namespace AndroidPlayerBuildProgram
{
    static class AndroidUtils
    {
        internal static AndroidTargetDeviceType GetAndroidTargetDeviceType(this ToolChain toolChain)
        {
            var devices = AndroidTargetDeviceType.All;
            AndroidTargetDeviceType device = null;
            if (toolChain.Architecture is ARMv7Architecture)
                device = devices.FirstOrDefault(d => d.TargetArchitecture == AndroidArchitecture.ARMv7);
            else if (toolChain.Architecture is Arm64Architecture)
                device = devices.FirstOrDefault(d => d.TargetArchitecture == AndroidArchitecture.ARM64);
            else if (toolChain.Architecture is x86Architecture)
                device = devices.FirstOrDefault(d => d.TargetArchitecture == AndroidArchitecture.X86);
            else if (toolChain.Architecture is x64Architecture)
                device = devices.FirstOrDefault(d => d.TargetArchitecture == AndroidArchitecture.X86_64);

            // Null means either the architecture matched no branch, or no device type in All
            // targets it. The message lists the architectures of all known device types.
            if (device == null)
            {
                var availableDeviceTypes = string.Join(",", devices.Select(d => d.TargetArchitecture));
                throw new Exception($"Couldn\'t resolve android device type from toolchain \'{toolChain.Architecture.DisplayName}\', available device types \'{availableDeviceTypes}\'");
            }

            return device;
        }

        /// <summary>
        /// Unlike the method above, this does not look in the device type list, so the result
        /// depends only on the architecture class.
        /// </summary>
        internal static AndroidArchitecture GetAndroidArchitecture(Architecture architecture)
        {
            if (architecture is ARMv7Architecture) return AndroidArchitecture.ARMv7;
            if (architecture is Arm64Architecture) return AndroidArchitecture.ARM64;
            if (architecture is x86Architecture) return AndroidArchitecture.X86;
            if (architecture is x64Architecture) return AndroidArchitecture.X86_64;

            throw new Exception("Couldn\'t resolve android architecture from Bee architecture \'" + architecture.DisplayName + "\'");
        }
    }
}

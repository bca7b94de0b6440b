/*
 * Overrides AndroidBuildLogic so that baselib precompiled libraries are looked up in a per-ABI
 * subdirectory of the baselib directory. The ABI comes from the toolchain's device type after it
 * is adjusted for the Armv9 security features flag given to the constructor.
 */
using Bee.NativeProgramSupport;
using Bee.Core;
using NiceIO;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.BuildLogic.Android;

namespace AndroidPlayerBuildProgram
{
    class CustomAndroidBuildLogic : AndroidBuildLogic
    {
        private readonly bool EnableArmv9SecurityFeatures;

        public CustomAndroidBuildLogic(EnvironmentData data, bool enableArmv9SecurityFeatures) : base(data)
        {
            EnableArmv9SecurityFeatures = enableArmv9SecurityFeatures;
        }

        protected override PrecompiledLibrary[] GetBaseLibLibrariesForBaselibDirPath(NPath baseLibDir, NativeProgramConfiguration configuration)
        {
            var deviceType = AndroidUtils.GetAndroidTargetDeviceType(configuration.ToolChain);
            // The ABI of the device type returned here, rather than that of the toolchain's own
            // device type, names the subdirectory.
            var correctDeviceType = Unity.Android.Types.AndroidTargetDeviceType.GetCorrectDeviceType(deviceType, EnableArmv9SecurityFeatures);
            var abi = correctDeviceType.ABI;
            return base.GetBaseLibLibrariesForBaselibDirPath(baseLibDir + "/" + abi, configuration);
        }
    }
}

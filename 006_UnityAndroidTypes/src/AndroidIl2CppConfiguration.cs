/*
 * Holds the IL2CPP build settings: per-architecture static library lists, the IL2CPP binary path
 * and its arguments, and a flag for stripping engine code.
 */
using System;
namespace Unity.Android.Types
{
    public class AndroidIL2CppConfigurationABI
    {
        public AndroidArchitecture Architecture { get; set; }
        public string[] StaticLibraries { get; set; }
    }

    public class InstallIntoBuildsFolderData
    {
        public bool StripEngineCode { get; set; }
    }

    public class AndroidIL2CppConfiguration
    {
        public string Name { get; set; }
        public AndroidIL2CppConfigurationABI[] ABI { get; set; }
        public string IL2CppBinaryPathWithoutExtension { get; set; }
        public string[] IL2CppCommandLineArguments { get; set; }
        public bool GenerateUsymFile { get; set; }

        /// <summary>
        /// Scans ABI in order and returns the first entry whose architecture equals the argument
        /// exactly. A combined flag such as ARMv7|ARM64 matches no single entry and throws. A null
        /// ABI array throws in the foreach.
        /// </summary>
        public AndroidIL2CppConfigurationABI GetABI(AndroidArchitecture architecture)
        {
            foreach (var a in ABI)
            {
                if (a.Architecture == architecture)
                    return a;
            }

            throw new Exception(string.Format("Couldn't locate IL2CPP configuration for ABI '{0}'", architecture));
        }
    }
}

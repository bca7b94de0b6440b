/*
 * The NDK tools used to build the engine library from its parts when engine code is stripped.
 */
using System;
using System.Linq;
using NiceIO;
using Unity.Android.Types;

namespace AndroidPlayerBuildProgram.Data
{
    public partial class ABITools
    {
        public AndroidArchitecture Architecture { get; set; }
        public NPath ObjCopyPath { get; set; }
        public NPath StripPath { get; set; }
    }

    public partial class AndroidSharedLibraryConfiguration
    {
        public NPath ClangPath { get; set; }
        public ABITools[] ABITools { get; set; }

        /// <summary>The tools for <paramref name="deviceType"/>'s architecture.</summary>
        public ABITools GetABITools(AndroidTargetDeviceType deviceType)
        {
            var tools = ABITools.FirstOrDefault(t => t.Architecture == deviceType.TargetArchitecture);
            if (tools == null)
                throw new Exception($"No ABI tools given for '{deviceType.TargetArchitecture}'");
            return tools;
        }
    }
}

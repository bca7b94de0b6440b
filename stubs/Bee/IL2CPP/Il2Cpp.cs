// Stand-in for the build system's library (Unity.IL2CPP.*): the IL2CPP build logic and the data
// passed to the IL2CPP compiler. IL2CPP itself is a host toolchain this stand-in does not have: the
// command line it gives is built from the request alone (see PlayerBuildProgramBase for the fake
// conversion and compilation).
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.NativeProgramSupport;
using NiceIO;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.IL2CPPExeCompileCppBuildProgram.Data;

namespace Unity.IL2CPP.Api
{
    public enum BuildConfiguration
    {
        Debug,
        Release,
    }

    /// <summary>Where the build runs; handed to the platform build logic.</summary>
    public class EnvironmentData
    {
        public NPath Il2CppDirectory { get; set; }
    }
}

namespace Unity.IL2CPP.Bee.IL2CPPExeCompileCppBuildProgram.Data
{
    public class CompilationSettings
    {
        public BuildConfiguration Configuration { get; set; }
        public bool EnableArmPacBti { get; set; }
    }

    public class CompilationRequest
    {
        public string Architecture { get; set; }
        public string[] AdditionalLibraries { get; set; }
        public CompilationSettings Settings { get; set; } = new CompilationSettings();
    }

    public class ConversionAndCompilationSettings
    {
    }

    public class IL2CPPExeBuildProgramData
    {
        public CompilationRequest CompilationRequest { get; set; } = new CompilationRequest();
        public ConversionAndCompilationSettings SettingsForConversionAndCompilation { get; set; } = new ConversionAndCompilationSettings();
    }
}

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public abstract class PlatformBuildLogic
    {
        protected EnvironmentData Environment { get; }

        protected PlatformBuildLogic(EnvironmentData data)
        {
            Environment = data;
        }

        /// <summary>The request's architecture (by IL2CPP's name, the lower-case one), configuration and libraries as IL2CPP arguments.</summary>
        public IEnumerable<string> IL2CPPCompileCppCommandLineFor(CompilationRequest request, ConversionAndCompilationSettings settings) =>
            new[] { "--architecture=" + request.Architecture.ToLowerInvariant(), "--configuration=" + request.Settings.Configuration }
                .Concat(request.AdditionalLibraries.Select(l => "--additional-libraries=" + l));
    }
}

namespace Unity.IL2CPP.Bee.BuildLogic.Android
{
    public class AndroidBuildLogic : PlatformBuildLogic
    {
        public AndroidBuildLogic(EnvironmentData data) : base(data)
        {
        }

        /// <summary>The static libraries (.a) directly in <paramref name="baseLibDir"/>.</summary>
        protected virtual PrecompiledLibrary[] GetBaseLibLibrariesForBaselibDirPath(NPath baseLibDir, NativeProgramConfiguration configuration) =>
            baseLibDir.Files("*.a").Select(f => new PrecompiledLibrary(f)).ToArray();
    }
}

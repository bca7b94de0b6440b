// Stand-in for the build system's library (Bee.NativeProgramSupport): toolchains, the
// configuration a native program is built with, and what a built native program gives back.
using System.Linq;
using Bee.Core;
using NiceIO;

namespace Bee.NativeProgramSupport
{
    public abstract class ToolChain
    {
        public Architecture Architecture { get; }

        protected ToolChain(Architecture architecture)
        {
            Architecture = architecture;
        }
    }

    public class NativeProgramConfiguration
    {
        public ToolChain ToolChain { get; }

        public NativeProgramConfiguration(ToolChain toolChain)
        {
            ToolChain = toolChain;
        }
    }

    public class PrecompiledLibrary
    {
        public NPath Path { get; }

        public PrecompiledLibrary(NPath path)
        {
            Path = path;
        }
    }

    public class FileList
    {
        public NPath[] Files { get; }

        public FileList(NPath[] files)
        {
            Files = files;
        }
    }

    public class DeployedProgram
    {
        public NPath Path { get; }

        public DeployedProgram(NPath path)
        {
            Path = path;
        }
    }

    public class BuiltNativeProgram
    {
        public NPath Path { get; }
        public FileList Symbols { get; }
        public FileList SupportFiles { get; }

        public BuiltNativeProgram(NPath path, NPath[] symbols, NPath[] supportFiles)
        {
            Path = path;
            Symbols = new FileList(symbols);
            SupportFiles = new FileList(supportFiles);
        }

        /// <summary>Copies the program and its support files into <paramref name="directory"/>.</summary>
        public DeployedProgram DeployTo(NPath directory)
        {
            foreach (var file in SupportFiles.Files)
                Backend.Current.SetupCopyFile(directory.Combine(file.FileName), file);
            return new DeployedProgram(Backend.Current.SetupCopyFile(directory.Combine(Path.FileName), Path));
        }
    }
}

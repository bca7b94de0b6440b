// Stand-in for the build system's library (BeeBuildProgramCommon): what a build program is given
// when it starts. The first command-line argument is the JSON file holding its input data; the
// backend records the actions the program sets up; the output data is what the program hands back.
using Bee.Core;
using Bee.Serialization;

namespace BeeBuildProgramCommon
{
    public class BuildProgramContext
    {
        /// <summary>The concrete backend is the build system's choice; callers cast it.</summary>
        public object Backend { get; } = new Backend();
        public ObjectsFromDisk InputData { get; }
        public ObjectsToDisk OutputData { get; } = new ObjectsToDisk();

        public BuildProgramContext(string[] args)
        {
            InputData = new ObjectsFromDisk(args[0]);
        }
    }
}

namespace BeeBuildProgramCommon.Data
{
    /// <summary>Facts about the editor running the build.</summary>
    public partial class ConfigurationData
    {
        public bool AdvancedLicense;
    }
}

// Stand-in for the build system's library (Bee.Tools): the copy tool, which registers an action
// copying one file (or a folder) to a target.
using Bee.Core;
using NiceIO;

namespace Bee.Tools
{
    public class CopyTool
    {
        static readonly CopyTool s_Instance = new CopyTool();

        public static CopyTool Instance() => s_Instance;

        public NPath Setup(NPath target, NPath source) => Backend.Current.SetupCopyFile(target, source);
    }
}

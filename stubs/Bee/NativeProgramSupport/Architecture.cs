// Stand-in for the build system's library (Bee.NativeProgramSupport): processor architectures.
namespace Bee.NativeProgramSupport
{
    public abstract class Architecture
    {
        public abstract string DisplayName { get; }

        public static readonly Architecture Armv7 = new ARMv7Architecture();
        public static readonly Architecture Arm64 = new Arm64Architecture();
        public static readonly Architecture x86 = new x86Architecture();
        public static readonly Architecture x64 = new x64Architecture();

        public override string ToString() => DisplayName;
    }

    public class ARMv7Architecture : Architecture { public override string DisplayName => "ARMv7"; }
    public class Arm64Architecture : Architecture { public override string DisplayName => "Arm64"; }
    public class x86Architecture : Architecture { public override string DisplayName => "x86"; }
    public class x64Architecture : Architecture { public override string DisplayName => "x64"; }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace EditorHost.Tests
{
    public class DeviceVerbTests
    {
        /// <summary>The module's scan lists the emulator adb reports, named from its properties.</summary>
        [Fact]
        public void Devices_ListsWhatAdbReports()
        {
            var (exitCode, output) = EditorProcess.Run("devices");

            Assert.Equal(0, exitCode);
            Assert.Contains("emulator-5554\tAndroidPlayer(Generic_Emulator 34@ADB:emulator-5554)", output);
        }

        /// <summary>The Enter IP window hands the address to adb connect; with no address its Add button is disabled.</summary>
        [Fact]
        public void Connect_ConnectsTheAddressAndRefusesAnEmptyOne()
        {
            var environment = EditorProcess.ToolsLog(out var log);

            Assert.Equal(0, EditorProcess.Run(environment, "connect", "localhost:5555").exitCode);
            Assert.Equal(1, EditorProcess.Run(environment, "connect").exitCode);
            Assert.Single(File.ReadAllLines(log), l => l.StartsWith("adb connect"));
            Assert.Contains("adb connect localhost:5555", File.ReadAllLines(log));
        }

        /// <summary>The profiler's connection forwards its port to the resumed app's socket and reverses it on release; an unknown device is refused.</summary>
        [Fact]
        public void PlayerConnection_ForwardsToTheResumedAppAndRefusesAnUnknownDevice()
        {
            var environment = EditorProcess.ToolsLog(out var log);

            var (exitCode, output) = EditorProcess.Run(environment, "player-connection", "emulator-5554");
            var lines = File.ReadAllLines(log).TakeLast(8);
            var (unknownExitCode, unknownOutput) = EditorProcess.Run("player-connection", "nosuchdevice");

            Assert.Equal(0, exitCode);
            Assert.Contains("127.0.0.1:34999", output);
            Assert.Equal(new[]
            {
                "adb -s emulator-5554 reverse --remove-all",
                "adb -s emulator-5554 forward --remove-all",
                "adb -s emulator-5554 shell dumpsys activity activities",
                "adb -s emulator-5554 forward tcp:34999 localabstract:Unity-com.example.game",
                "adb -s emulator-5554 reverse --remove-all",
                "adb -s emulator-5554 forward --remove-all",
                "adb -s emulator-5554 reverse tcp:34998 tcp:34999",
                "adb kill-server",
            }, lines);
            Assert.Equal(1, unknownExitCode);
            Assert.Contains("Requested Android Device (nosuchdevice) could not be found. Are you sure it is connected?", unknownOutput);
        }

        /// <summary>The configured folders pass their roots' checks; an NDK of another revision is refused.</summary>
        [Fact]
        public void Tools_ChecksTheConfiguredFolders()
        {
            var ndk = Directory.CreateTempSubdirectory("ndk").FullName;
            File.WriteAllText(Path.Combine(ndk, "source.properties"), "Pkg.Desc = Android NDK\nPkg.Revision = 21.4.7075529\n");

            var (exitCode, output) = EditorProcess.Run("tools");
            var (wrongExitCode, wrongOutput) = EditorProcess.Run("tools", "--ndk", ndk);

            Assert.Equal(0, exitCode);
            Assert.Equal(4, output.Split('\n').Count(l => l.EndsWith("(valid)")));
            Assert.Equal(1, wrongExitCode);
            Assert.Contains("NDK 21.4.7075529 detected", wrongOutput);
        }
    }
}

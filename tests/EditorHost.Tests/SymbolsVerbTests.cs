/*
 * Runs the symbols verb on a fake library with one known and one unknown address. It checks both
 * the tool call, logged through ANDROID_TOOLS_LOG, and the printed results.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EditorHost.Tests
{
    public class SymbolsVerbTests
    {
        /// <summary>The addresses go through addr2line with the library; the bundle through bundletool's build-apks.</summary>
        [Fact]
        public void Symbols_ResolvesTheAddressesAndBuildsTheBundletoolCommand()
        {
            var dir = Directory.CreateTempSubdirectory("symbols").FullName;
            var lib = Path.Combine(dir, "libgame.so");
            File.WriteAllText(lib, "0x1234 PlayerLoop()\n");
            var log = Path.Combine(dir, "tools.log");
            var env = new Dictionary<string, string> { ["ANDROID_TOOLS_LOG"] = log, ["HOME"] = dir };

            var (exitCode, output) = EditorProcess.Run(env, "symbols", lib, "0x1234", "0x9999", "--project", dir, "--aab", Path.Combine(dir, "game.aab"));

            Assert.Equal(0, exitCode);
            // Matching against the array of log lines needs one whole line, so both addresses go
            // to addr2line in a single call.
            Assert.Contains($"addr2line -C -f -p -e {lib} 0x1234 0x9999", File.ReadAllLines(log));
            Assert.Contains("PlayerLoop() at libgame.so:0x1234", output);
            // The address with no symbol is printed as ??.
            Assert.Contains("?? at libgame.so:0x9999", output);
            Assert.Contains($"bundletool-all-1.15.6.jar build-apks --bundle={dir}/game.aab --output={dir}/Temp/StagingArea/bundle.apks", output);
        }
    }
}

/*
 * Runs the icons verb on an empty temporary project and checks the sizes listed for each icon
 * kind, the SDK 34 support flags and the banner size. Each density is a fixed multiple of mdpi:
 * adaptive 108 gives 432 at 4x, 162 at 1.5x and 81 at 0.75x.
 */
using System.IO;
using Xunit;

namespace EditorHost.Tests
{
    public class IconsVerbTests
    {
        /// <summary>The provider's icon slots per kind, the SDK's support for them, and the imprinted banner.</summary>
        [Fact]
        public void Icons_ListsTheKindsSizesAndBanner()
        {
            var project = Directory.CreateTempSubdirectory("project").FullName;

            var (exitCode, output) = EditorProcess.Run("icons", "--project", project);

            Assert.Equal(0, exitCode);
            Assert.Contains("Adaptive: xxxhdpi 432x432, xxhdpi 324x324, xhdpi 216x216, hdpi 162x162, mdpi 108x108, ldpi 81x81", output);
            Assert.Contains("Round: xxxhdpi 192x192, xxhdpi 144x144, xhdpi 96x96, hdpi 72x72, mdpi 48x48, ldpi 36x36", output);
            // Contains matches only the start of this text, so more legacy densities may follow
            // it.
            Assert.Contains("Legacy: xxxhdpi 192x192", output);
            Assert.Contains("Target SDK 34: adaptive icons True, round icons True", output);
            Assert.Contains("Banner: 320x180", output);
        }
    }
}

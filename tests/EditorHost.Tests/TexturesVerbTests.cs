using System.IO;
using Xunit;

namespace EditorHost.Tests
{
    public class TexturesVerbTests
    {
        /// <summary>An app bundle with two formats is built once per format; each format's data gets its own folder.</summary>
        [Fact]
        public void Textures_KeepsEachFormatsDataApart()
        {
            var project = BuildTests.NewProject();
            Directory.CreateDirectory(Path.Combine(project, "Assets", "Pack.androidpack"));
            File.WriteAllText(Path.Combine(project, "Assets", "Pack.androidpack", "build.gradle"), "apply plugin: 'com.android.asset-pack'\n");

            var (exitCode, output) = EditorProcess.Run("textures", "ASTC", "ETC2", "--project", project, "--texture-format", "ASTC_HDR_4x4");

            Assert.Equal(0, exitCode);
            Assert.Contains("Warning: ASTC HDR formats are supported only on GPUs", output);
            Assert.Contains("Formats: ASTC, ETC2", output);
            Assert.Contains("Targeting: True", output);
            Assert.Contains("UnityTextureCompressionsAssetPack: Data#tcf_astc (1 files)", output);
            Assert.Contains("UnityTextureCompressionsAssetPack: Data#tcf_etc2 (1 files)", output);
        }

        /// <summary>The player settings' handler refuses a format it does not offer and lists the offered ones by their display names.</summary>
        [Fact]
        public void Textures_RefusesAFormatTheHandlerDoesNotOffer()
        {
            var (exitCode, output) = EditorProcess.Run("textures", "PVRTC", "--project", Directory.CreateTempSubdirectory("project").FullName);

            Assert.Equal(1, exitCode);
            Assert.Contains("PVRTC is not a texture compression format for Android; offered: ETC, ETC2, ASTC, DXTC, DXT + RGTC(BC4, BC5)", output);
        }
    }
}

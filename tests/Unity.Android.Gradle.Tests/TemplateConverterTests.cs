/*
 * Writes a stock template and an edited copy of it to temporary files and converts the pair with
 * TemplateConverter. It checks that the generated C# calls redo only the edits and leave out
 * unchanged content.
 */
using System.IO;
using Xunit;

namespace Unity.Android.Gradle.Tests
{
    // A stock template and a customised copy of it become a script that redoes the customisation.
    public class TemplateConverterTests
    {
        /// <summary>
        /// Both files go into a fresh temporary folder with the given extension; the tuple returns
        /// the stock path first, then the changed one.
        /// </summary>
        static (string, string) Write(string ext, string original, string changed)
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var a = Path.Combine(dir, "original" + ext);
            var b = Path.Combine(dir, "changed" + ext);
            File.WriteAllText(a, original);
            File.WriteAllText(b, changed);
            return (a, b);
        }

        [Fact]
        public void GradleTemplate_ConvertedToScript()
        {
            const string stock = "apply plugin: 'com.android.library'\n\ndependencies {\n**DEPS**}\n\nandroid {\n    defaultConfig {\n        minSdkVersion **MINSDKVERSION**\n    }\n}\n";
            // The DEPS marker stays, followed by two dependencies, one single-quoted and one
            // double-quoted, and the min SDK placeholder is filled with 26.
            var (original, changed) = Write(".gradle", stock, stock.Replace("**DEPS**", "**DEPS**    implementation 'x:y:1.0'\n    implementation \"z:w:2.0\"\n").Replace("**MINSDKVERSION**", "26"));

            var script = TemplateConverter.ConvertGradleFile("projectFiles.UnityLibraryBuildGradle", original, changed, typeof(ModuleBuildGradleFile), out _);

            Assert.Contains("projectFiles.UnityLibraryBuildGradle.Dependencies.AddDependencyImplementationRaw(\"'x:y:1.0'\");", script);
            // Dependencies are passed raw with their quotes, so the double quotes appear escaped
            // inside the generated string literal.
            Assert.Contains("projectFiles.UnityLibraryBuildGradle.Dependencies.AddDependencyImplementationRaw(\"\\\"z:w:2.0\\\"\");", script);
            Assert.Contains("projectFiles.UnityLibraryBuildGradle.Android.DefaultConfig.MinSdkVersion.Set(26);", script);
            Assert.DoesNotContain("apply plugin", script);
        }

        [Fact]
        public void ManifestTemplate_ConvertedToScript()
        {
            var changedText = MergeTests.Manifest
                .Replace("<application", "<uses-permission android:name=\"android.permission.VIBRATE\" />\n  <application")
                .Replace("android:exported=\"true\"", "android:exported=\"true\" android:screenOrientation=\"portrait\"");
            var (original, changed) = Write(".xml", MergeTests.Manifest, changedText);

            var script = TemplateConverter.ConvertManifest("projectFiles.LauncherManifest", original, changed);

            Assert.Contains("projectFiles.LauncherManifest.Manifest.Application.ActivityList.GetElement(", script);
            // The activity is reached through a null-conditional lookup, and the portrait text
            // becomes the ScreenOrientation.Portrait enum value.
            Assert.Contains("?.Attributes.ScreenOrientation.Set(ScreenOrientation.Portrait);", script);
            Assert.Contains("projectFiles.LauncherManifest.Manifest.UsesPermissionList.AddElement(", script);
            Assert.Contains(".Attributes.Name.Set(\"android.permission.VIBRATE\");", script);
            // The INTERNET permission is in both files, so no code is generated for it.
            Assert.DoesNotContain("INTERNET", script);
        }
    }
}

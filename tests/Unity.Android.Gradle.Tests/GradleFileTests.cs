/*
 * Parses Gradle build scripts, properties, settings and local.properties files into their typed
 * models, edits them through those models and checks the text that ToString writes back. Edited
 * values are rewritten, while unedited lines, plugins and comments are kept.
 */
using Unity.Android.Gradle;
using Xunit;

// Element IDs and generated variable names come from static counters that are not thread-safe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Unity.Android.Gradle.Tests
{
    public class GradleFileTests
    {
        [Fact]
        public void ModuleBuildGradle_ParsedEditedAndWrittenBack()
        {
            // The trailing comment holds non-ASCII characters, which are checked to survive the
            // round trip.
            const string text = @"apply plugin: 'com.android.application'

dependencies {
    implementation project(':unityLibrary')
}

android {
    namespace 'com.example.game' // Spiel für alle
    defaultConfig {
        minSdkVersion 23
        targetSdkVersion 34
    }
}
";
            var file = new ModuleBuildGradleFile();
            Parser.ParseFile(text, file);

            // Setting the parsed property replaces its value in place, so 23 no longer appears in
            // the output.
            file.Android.DefaultConfig.MinSdkVersion.Set(26);
            file.Dependencies.AddDependencyImplementationByName("androidx.core:core:1.9.0");
            // x needs y and w, and w needs z: z, found through x's second dependency, comes first.
            var x = file.Android.AddElement(new Block("x", "1"));
            var z = file.Android.AddElement(new Block("z", "2"));
            var y = file.Android.AddElement(new Block("y", "3"));
            var w = file.Android.AddElement(new Block("w", "4"));
            x.AddElementDependency(y);
            x.AddElementDependency(w);
            w.AddElementDependency(z);
            var written = file.ToString();

            Assert.Contains("minSdkVersion 26", written);
            Assert.DoesNotContain("minSdkVersion 23", written);
            Assert.Contains("targetSdkVersion 34", written);
            Assert.Contains("com.android.application", written);
            Assert.Contains("// Spiel für alle", written);
            // Carriage returns are stripped before matching, so the check holds for both \r\n and
            // \n line endings. The new dependency is written after the parsed one and before the
            // closing brace.
            Assert.Contains("implementation project(':unityLibrary')\n    implementation 'androidx.core:core:1.9.0'\n}", written.Replace("\r", ""));
            // Children of android are indented four more spaces and separated by a blank line, and
            // x, which depends on the others, is written last.
            Assert.Contains("z {\n        2\n    }\n\n    y {\n        3\n    }\n\n    w {\n        4\n    }\n\n    x {", written.Replace("\r", ""));
        }

        [Fact]
        public void ProjectLevelBuildGradle_ParsedEditedAndWrittenBack()
        {
            var file = new ProjectLevelBuildGradleFile();
            Parser.ParseFile("plugins {\n    id 'com.android.application' version '8.3.0' apply false\n}\n\nallprojects {\n    repositories {\n        google()\n    }\n}\n", file);

            // Adding with false writes the same id, version and apply false form as the parsed
            // line, directly after it.
            file.Plugins.AddPlugin("com.android.library", "8.3.0", false);
            var written = file.ToString().Replace("\r", "");

            Assert.Contains("id 'com.android.application' version '8.3.0' apply false\n    id 'com.android.library' version '8.3.0' apply false\n}", written);
            Assert.Contains("allprojects {\n    repositories {\n        google()", written);
        }

        [Fact]
        public void PropertiesSettingsAndLocalProperties_ReadChangedAndWritten()
        {
            var properties = new GradlePropertiesFile();
            Parser.ParseFile("org.gradle.jvmargs=-Xmx4096M\norg.gradle.parallel=true\nandroid.useAndroidX=true\n", properties);
            // GetRaw returns the text after the equals sign as it was parsed.
            Assert.Equal("-Xmx4096M", properties.JvmArgs.GetRaw());
            Assert.True(properties.Parallel.Get());
            properties.Parallel.Set(false);
            var written = properties.ToString();
            // Lines set through the model are written as key = value with spaces, while the
            // untouched android.useAndroidX line keeps its parsed key=value form.
            Assert.Contains("org.gradle.parallel = false", written);
            Assert.Contains("org.gradle.jvmargs = -Xmx4096M", written);
            Assert.Contains("android.useAndroidX=true", written);

            var settings = new GradleSettingsFile();
            Parser.ParseFile("pluginManagement {\n    repositories {\n        gradlePluginPortal()\n    }\n}\n\ninclude ':launcher'\n", settings);
            // The include list writes a new include line beside the parsed one.
            settings.IncludeList.AddPluginByName(":extra");
            written = settings.ToString();
            Assert.Contains("gradlePluginPortal()", written);
            Assert.Contains("include ':launcher'", written);
            Assert.Contains("include ':extra'", written);

            var local = new LocalPropertiesFile();
            Parser.ParseFile("sdk.dir=/opt/sdk\n", local);
            Assert.Equal("/opt/sdk", local.SdkDir.GetRaw());
            local.SdkDir.Set("/new/sdk");
            // An edited sdk.dir is written in the same spaced form.
            Assert.Contains("sdk.dir = /new/sdk", local.ToString());
        }
    }
}

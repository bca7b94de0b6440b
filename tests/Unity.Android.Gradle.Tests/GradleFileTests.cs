using Unity.Android.Gradle;
using Xunit;

namespace Unity.Android.Gradle.Tests
{
    public class GradleFileTests
    {
        [Fact]
        public void ModuleBuildGradle_ParsedEditedAndWrittenBack()
        {
            const string text = @"apply plugin: 'com.android.application'

dependencies {
    implementation project(':unityLibrary')
}

android {
    namespace 'com.example.game'
    defaultConfig {
        minSdkVersion 23
        targetSdkVersion 34
    }
}
";
            var file = new ModuleBuildGradleFile();
            Parser.ParseFile(text, file);

            file.Android.DefaultConfig.MinSdkVersion.Set(26);
            var written = file.ToString();

            Assert.Contains("minSdkVersion 26", written);
            Assert.DoesNotContain("minSdkVersion 23", written);
            Assert.Contains("targetSdkVersion 34", written);
            Assert.Contains("com.android.application", written);
            Assert.Contains("implementation project(':unityLibrary')", written);
        }
    }
}

/*
 * Clones a parsed Gradle file or manifest, edits the clone and merges it back into the original.
 * It then checks the merged text, the merge log and the conflicts recorded in a shared merge
 * state. A later merge that changes an element an earlier merge already changed is recorded as a
 * conflict. Resolving that element under its file name clears the conflict, and resolving it a
 * second time throws.
 */
using System.Linq;
using Unity.Android.Gradle.Manifest;
using Xunit;
using GradleMerger = Unity.Android.Gradle.Merger;
using GradleMergeState = Unity.Android.Gradle.MergeState;
using ManifestMerger = Unity.Android.Gradle.Manifest.Merger;
using ManifestMergeState = Unity.Android.Gradle.Manifest.MergeState;

namespace Unity.Android.Gradle.Tests
{
    // Each edit is made on a clone and merged back into the original, as for project modifiers.
    public class MergeTests
    {
        /// <summary>
        /// Shared with the converter and error path tests: one permission and an application
        /// holding one activity.
        /// </summary>
        internal const string Manifest = @"<?xml version=""1.0"" encoding=""utf-8""?>
<manifest xmlns:android=""http://schemas.android.com/apk/res/android"">
  <uses-permission android:name=""android.permission.INTERNET"" />
  <application android:extractNativeLibs=""true"">
    <activity android:name=""com.example.MainActivity"" android:exported=""true"" />
  </application>
</manifest>";

        [Fact]
        public void GradleFile_MergedWithLogThenConflict()
        {
            var file = new ModuleBuildGradleFile();
            Parser.ParseFile("dependencies {\n    implementation 'a:b:1.0'\n}\n\nandroid {\n    defaultConfig {\n        minSdkVersion 23\n    }\n}\n", file);
            // The same state is reused for every merge in this test, which is how a later edit is
            // compared with earlier ones.
            var state = new GradleMergeState();

            var first = (ModuleBuildGradleFile)file.Clone();
            first.Android.DefaultConfig.MinSdkVersion.Set(26);
            first.Dependencies.AddDependencyImplementationByName("c:d:2.0");
            GradleMerger.MergeElements(file, first, state);

            Assert.Contains("implementation 'a:b:1.0'\n    implementation 'c:d:2.0'", file.ToString().Replace("\r", ""));
            Assert.Contains("minSdkVersion 26", file.ToString());
            // Two edits give two log entries: the new dependency as Adding and the changed
            // minSdkVersion as Modifying.
            Assert.Equal(new[] { MergeStateInfoEvent.Adding, MergeStateInfoEvent.Modifying }, state.Log.Select(l => l.Event));
            Assert.Empty(state.Conflicts);

            var second = (ModuleBuildGradleFile)file.Clone();
            second.Android.DefaultConfig.MinSdkVersion.Set(28);
            GradleMerger.MergeElements(file, second, state);

            // The conflicting value is still applied: 26 becomes 28.
            Assert.Contains("minSdkVersion 28", file.ToString());
            var conflict = Assert.Single(state.Conflicts);
            Assert.Equal(MergeStateInfoEvent.Modifying, conflict.Event);
            // The conflict is reported under the ID of the clone's minSdkVersion, the element the
            // second edit changed.
            Assert.Equal(second.Android.DefaultConfig.MinSdkVersion.GetID(), conflict.ElementId);

            second.Android.DefaultConfig.MinSdkVersion.ResolveConflict();
            // Marking the element resolved on the clone puts it in ResolvedElements. Passing those
            // together with the file name clears the matching conflict.
            state.ResolveConflicts("build.gradle", second.ResolvedElements);
            Assert.Empty(state.Conflicts);
            Assert.Contains("already resolved by another AndroidProjectFilesModifier",
                Assert.ThrowsAny<System.Exception>(() => state.ResolveConflicts("build.gradle", second.ResolvedElements)).Message);

            // One edit leaves the block as raw text; a later one replaces it with an added property.
            var third = (ModuleBuildGradleFile)file.Clone();
            third.Android.DefaultConfig.SetRaw("minSdkVersion 29");
            GradleMerger.MergeElements(file, third, state);
            var fourth = (ModuleBuildGradleFile)file.Clone();
            fourth.Android.DefaultConfig.Clear();
            fourth.Android.DefaultConfig.AddElement(new Property<string>("testInstrumentationRunner", "'x.Runner'"));
            GradleMerger.MergeElements(file, fourth, state);
            Assert.Contains("testInstrumentationRunner 'x.Runner'", file.ToString());
            // After the raw edit, clearing the block and adding a property removes the raw
            // minSdkVersion text entirely.
            Assert.DoesNotContain("minSdkVersion 29", file.ToString());
        }

        [Fact]
        public void LibraryManifest_ParsedMergedAndSerialized()
        {
            var file = AndroidManifestUtils.Parse(Manifest);
            var state = new ManifestMergeState();

            var edit = file.Clone();
            edit.Manifest.AddUsesPermission("android.permission.VIBRATE");
            edit.Manifest.Application.Attributes.ExtractNativeLibs.Set(false);
            ManifestMerger.MergeElements(file.Manifest, edit.Manifest, state);

            var xml = AndroidManifestUtils.GetXmlString(file);
            Assert.Contains(@"<uses-permission android:name=""android.permission.INTERNET"" />", xml);
            Assert.Contains(@"<uses-permission android:name=""android.permission.VIBRATE"" />", xml);
            Assert.Contains(@"<application android:extractNativeLibs=""false"">", xml);
            Assert.Contains(@"android:name=""com.example.MainActivity""", xml);
            // The added VIBRATE permission and the changed extractNativeLibs attribute make the
            // two log entries.
            Assert.Equal(2, state.Log.Count);
            Assert.Empty(state.Conflicts);

            var second = file.Clone();
            second.Manifest.Application.Attributes.ExtractNativeLibs.Set(true);
            ManifestMerger.MergeElements(file.Manifest, second.Manifest, state);
            // extractNativeLibs was already changed by the first merge, so changing it back is a
            // conflict.
            Assert.Single(state.Conflicts);

            second.Manifest.Application.Attributes.ExtractNativeLibs.ResolveConflict();
            // Manifest conflicts are resolved the same way, under the manifest's file name.
            state.ResolveConflicts("AndroidManifest.xml", second.Manifest.ResolvedElements);
            Assert.Empty(state.Conflicts);
            Assert.Contains("already resolved by another AndroidProjectFilesModifier",
                Assert.ThrowsAny<System.Exception>(() => state.ResolveConflicts("AndroidManifest.xml", second.Manifest.ResolvedElements)).Message);
        }
    }
}

/*
 * Checks that malformed Gradle text, merges of unrelated trees and resolving an element that has
 * no conflict each fail with the expected exception type and message.
 */
using System;
using Unity.Android.Gradle.Manifest;
using Xunit;

namespace Unity.Android.Gradle.Tests
{
    public class ErrorPathTests
    {
        /// <summary>
        /// Each case breaks one rule: a single- or double-quoted string running into a line end, an
        /// if block with no closing brace, and a condition missing its opening parenthesis.
        /// </summary>
        [Theory]
        [InlineData("android {\n    namespace 'a\n}\n", "new-line")]
        [InlineData("android {\n    namespace \"a\n}\n", "new-line")]
        [InlineData("android {\n    if (x)\n", "'if' block")]
        [InlineData("if x) y\n", "parentheses")]
        public void GradleParser_RejectsMalformedText(string text, string message)
        {
            var error = Assert.Throws<FormatException>(() => Parser.ParseFile(text, new ModuleBuildGradleFile()));
            Assert.Contains(message, error.Message);
        }

        [Fact]
        public void Mergers_RejectUnrelatedTreesAndUnknownConflicts()
        {
            // The two files are built separately, not cloned, so the merger rejects them; the
            // manifest merger does the same.
            Assert.Throws<ArgumentException>(() => Merger.MergeElements(new ModuleBuildGradleFile(), new ModuleBuildGradleFile(), new MergeState()));

            var one = AndroidManifestUtils.Parse(MergeTests.Manifest);
            var other = AndroidManifestUtils.Parse(MergeTests.Manifest);
            Assert.Throws<ArgumentException>(() => Manifest.Merger.MergeElements(one.Manifest, other.Manifest, new Manifest.MergeState()));

            var file = new ModuleBuildGradleFile();
            var error = Assert.Throws<Exception>(() => new MergeState().ResolveConflicts("build.gradle", new[] { file.GetID() }));
            Assert.Contains("does not have a conflict", error.Message);
        }
    }
}

/*
 * Builds the argument string for a Java process that runs Gradle from its launcher classpath with
 * a capped JVM heap, then adds an optional build-file switch and the task name from an
 * AndroidGradleConfiguration. The constructor rejects a null or empty launcher path.
 */
using System;

namespace Unity.Android.Gradle
{
    internal class AndroidGradle
    {
        internal static Version CMakeVersion => new Version(3, 22, 1);
        /// <summary>
        /// Expression-bodied, so each read builds a new array, and changing one copy leaves later
        /// reads unaffected.
        /// </summary>
        internal static string[] GameActivityDependencies => new string[]
        {
            "androidx.appcompat:appcompat:1.5.1",
            "androidx.games:games-activity:1.2.2",
            "androidx.core:core:1.8.0",
            "androidx.constraintlayout:constraintlayout:2.1.4",
        };

        internal static string[] FramePacingDependencies => new string[]
        {
            "androidx.games:games-frame-pacing:1.10.0",
        };

        public string GradleLauncherPath { get; }
        public int JVMHeapSize { get; }

        public AndroidGradle(string gradleLauncherPath, int jvmHeapSize)
        {
            if (string.IsNullOrEmpty(gradleLauncherPath))
                throw new Exception("Gradle install not valid");

            GradleLauncherPath = gradleLauncherPath;
            JVMHeapSize = jvmHeapSize;
        }

        internal string GetBuildCmdArguments(AndroidGradleConfiguration gradleConfig, string gradleFilePath = null)
        {
            // With a path the switch ends in a space before the quoted task; with null or empty
            // the task follows the base arguments directly.
            string gradleFile = string.IsNullOrEmpty(gradleFilePath) ? "" : $"-b \"{gradleFilePath}\" ";
            return $"{BaseCmdArguments} {gradleFile}\"{gradleConfig.TaskName}\"";
        }

        /// <summary>
        /// Example: a heap size of 4096 gives -Xmx4096m inside the quoted JVM option.
        /// </summary>
        internal string BaseCmdArguments => $"-classpath \"{GradleLauncherPath}\" org.gradle.launcher.GradleMain \"-Dorg.gradle.jvmargs=-Xmx{JVMHeapSize}m\"";
    }
}

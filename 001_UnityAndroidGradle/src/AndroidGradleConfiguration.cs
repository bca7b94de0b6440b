/*
 * Maps a build type and an application type to a Gradle task name, an output folder and an output
 * file path, all relative to the launcher project. Each derived property switches on the enums and
 * throws NotImplementedException for values it does not handle. BuildType stays settable, so these
 * results are recomputed on every read and can change between reads.
 */
using System;
using System.IO;
using Unity.Android.Types;

namespace Unity.Android.Gradle
{
    internal class AndroidGradleConfiguration
    {
        public AndroidBuildType BuildType { get; set; }
        public AndroidApplicationType ApplicationType { get; }

        /// <summary>
        /// Readonly instance field that begins every output path and output file name below.
        /// </summary>
        public readonly string k_MainProjectName = "launcher";

        internal AndroidGradleConfiguration(AndroidBuildType buildType, AndroidApplicationType applicationType)
        {
            BuildType = buildType;
            ApplicationType = applicationType;
        }

        // this is the name of the task (eg: assembleRelease)
        internal string TaskName
        {
            get
            {
                // APKs use the assemble verb and bundles use bundle. Example: ReleaseBundle with
                // Release gives bundleRelease, and DevelopmentAPK with Development gives
                // assembleDebug, because Development maps to the Debug variant.
                var taskName = ApplicationType switch
                {
                    AndroidApplicationType.APK => "assemble",
                    AndroidApplicationType.AppBundle => "bundle",
                    _ => throw new NotImplementedException(ApplicationType.ToString()),
                };

                // Debug and Development both map to the same suffix, so they share one Gradle
                // variant.
                taskName += BuildType switch
                {
                    AndroidBuildType.Debug => "Debug",
                    AndroidBuildType.Development => "Debug",
                    AndroidBuildType.Release => "Release",
                    _ => throw new NotImplementedException(BuildType.ToString()),
                };
                return taskName;
            }
        }

        // this is the name of the dir where it will be stored (eg: debug or release)
        internal string ConfigName => BuildType switch
        {
            AndroidBuildType.Debug => "debug",
            AndroidBuildType.Development => "debug",
            AndroidBuildType.Release => "release",
            _ => throw new NotImplementedException(BuildType.ToString()),
        };

        internal string OutputDirectory
        {
            get
            {
                string configName = ConfigName;
                // Example: DevelopmentAPK with Release gives launcher/build/outputs/apk/release,
                // joined with the platform separator by Path.Combine.
                return ApplicationType switch
                {
                    AndroidApplicationType.AppBundle => Path.Combine(k_MainProjectName, "build", "outputs", "bundle", configName),
                    AndroidApplicationType.APK => Path.Combine(k_MainProjectName, "build", "outputs", "apk", configName),
                    _ => throw new NotImplementedException(ApplicationType.ToString()),
                };
            }
        }

        internal string OutputFilePath
        {
            get
            {
                string configName = ConfigName;
                // The file name repeats the project and config names. Example: ReleaseBundle with
                // Debug gives launcher-debug.aab inside the bundle/debug folder.
                return ApplicationType switch
                {
                    AndroidApplicationType.AppBundle => Path.Combine(OutputDirectory, $"{k_MainProjectName}-{configName}.aab"),
                    AndroidApplicationType.APK => Path.Combine(OutputDirectory, $"{k_MainProjectName}-{configName}.apk"),
                    _ => throw new NotImplementedException(ApplicationType.ToString()),
                };
            }
        }
    }
}

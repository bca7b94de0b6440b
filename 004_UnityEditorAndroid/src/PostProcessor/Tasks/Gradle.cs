/*
 * Runs the Gradle task for the chosen build type and output kind in the generated project's
 * launcher module, forwarding task names as progress. It then records in the shared context where
 * the output is. An App Bundle gets one result holding the bundle path, and a non-exported APK
 * build gets one result or one per ABI. An exported project with autorun stores InstallPath
 * instead. In GradleBuildResult, ABI is set only for per-architecture APKs and Path is the
 * expected output file.
 */
using System.IO;
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Utils;
using Unity.Android.Types;

namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class GradleBuildResult
    {
        public string ABI { get; set; }
        public string Path { get; set; }
    }

    internal class BuildGradleProject : IPostProcessorTask
    {
        const string k_ProjectName = "launcher";
        
        public event ProgressHandler OnProgress;
        public string Name { get { return "Building Gradle project"; } }

        public void Execute(PostProcessorContext context)
        {
            OnProgress?.Invoke(this, "Building Gradle project");

            bool buildAppBundle = context.Get<bool>("BuildAppBundle");
            bool exportAndroidProject = context.Get<bool>("ExportAndroidProject");
            bool autorunPlayer = context.Get<bool>("AutoRunPlayer");
            Unity.Android.Types.AndroidBuildType buildType = context.Get<Unity.Android.Types.AndroidBuildType>("BuildType");
            string projectPath = context.Get<string>("GradleProjectOutput");
            string launcherPath = Path.Combine(projectPath, k_ProjectName);
            // TaskName, OutputFilePath, OutputDirectory and ConfigName used below all come from
            // this configuration, which is built from the build type and whether an App Bundle is
            // requested.
            var gradleConfig = new Unity.Android.Gradle.AndroidGradleConfiguration(buildType, buildAppBundle ? Unity.Android.Types.AndroidApplicationType.AppBundle : Unity.Android.Types.AndroidApplicationType.APK);
            var javaTools = context.Get<AndroidJavaTools>("JavaTools");
            var gradle = GradleWrapper.CreateGradleInstance();
            GradleWrapper.GradleNeedsCleanup = true;
            // Empty lines are skipped before task[0] is read, so that index cannot fail.
            // ":processArm64ReleaseResources" is reported as "Task processArm64ReleaseResources",
            // and lines without a leading colon are ignored.
            GradleWrapper.Run(javaTools, gradle, launcherPath, gradleConfig.TaskName, task =>
            {
                // Example output: ":processArm64ReleaseResources"
                if (OnProgress != null && task != "" && task[0] == ':')
                    OnProgress(this, "Task " + task.Substring(1) );
            });

            string stagingArea = context.Get<string>("StagingArea");
            // Branch order matters: an App Bundle result is stored even for exported projects. An
            // exported APK build stores InstallPath only when autorun is on, and otherwise stores
            // nothing.
            if (buildAppBundle)
            {
                context.Set("GradleBuildResult", new GradleBuildResult[1] {
                    new GradleBuildResult { Path =  Path.Combine(projectPath, gradleConfig.OutputFilePath) }
                });
            }
            else if (!exportAndroidProject)
            {
                context.Set("GradleBuildResult", GetAPKs(context, gradleConfig,  Path.Combine(projectPath, gradleConfig.OutputDirectory)));
            }
            else if (exportAndroidProject && autorunPlayer)
            {
                // Gradle copy aab to the build path so we take it from there
                context.Set("InstallPath", Path.Combine(projectPath, gradleConfig.OutputFilePath));
            }
        }

        /// <summary>
        /// Builds the expected APK paths under root without checking that the files exist. With
        /// ConfigName "release" and no split, this gives root/launcher-release.apk. With the split
        /// enabled, ABI arm64-v8a gives root/launcher-arm64-v8a-release.apk.
        /// </summary>
        static GradleBuildResult[] GetAPKs(PostProcessorContext context,
            Unity.Android.Gradle.AndroidGradleConfiguration gradleConfig,  string root)
        {
            var buildtype = gradleConfig.ConfigName;
            bool splitAPKs = context.Get<bool>("BuildApkPerCpuArchitecture");
            if (!splitAPKs)
                return new GradleBuildResult[1]
                {
                    new GradleBuildResult
                    {
                        Path = Path.Combine(root, "launcher-" + buildtype + ".apk")
                    }
                };

            var filteredDevices =
                context.Get<Unity.Android.Types.AndroidTargetDeviceType[]>("FilteredDeviceTypes");
            // There is one entry per filtered device type, in the same order, so an empty device
            // list yields an empty array.
            GradleBuildResult[] result = new GradleBuildResult[filteredDevices.Length];

            for (int index = 0; index < filteredDevices.Length; ++index)
            {
                var abi = filteredDevices[index].ABI;
                result[index] = new GradleBuildResult
                {
                    ABI = abi, Path = Path.Combine(root, "launcher-" + abi + "-" + buildtype + ".apk")
                };
            }
            return result;
        }
    }
}

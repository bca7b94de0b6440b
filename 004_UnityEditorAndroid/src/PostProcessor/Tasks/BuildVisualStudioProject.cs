/*
 * Builds the generated Visual Studio solution with MSBuild and copies the produced APK into the
 * staging area as Package.apk. DevelopmentPlayer selects Debug or Release. The platform comes from
 * the first device type in AndroidTargetDeviceType.All whose architecture overlaps the filtered
 * target architectures. RunAndWait starts the build process with redirected standard output and
 * waits for it. It hands back the output and exit code, and a nonzero code is turned into an
 * exception containing the full command line and output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Utils;

namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class BuildVisualStudioProject : IPostProcessorTask
    {
        public event ProgressHandler OnProgress;

        public string Name
        {
            get { return "Building Visual Studio project"; }
        }

        public void Execute(PostProcessorContext context)
        {
            if (OnProgress != null)
                OnProgress(this, "Building");

            // Build using Visual Studios
            string projectPath = context.Get<string>("GradleProjectOutput");
            var sdkTools = context.Get<VisualStudioAndroidSDKTools>("SDKTools");
            string vsInstallerPath = sdkTools.GetMSBuildFilePath();
            string config = context.Get<bool>("DevelopmentPlayer") ? "Debug" : "Release";
            string platform = "";
            // Only one platform is built: the first match in All order wins, even when several
            // architectures are selected.
            var targetArch = context.Get<Unity.Android.Types.AndroidArchitecture>("FilteredTargetArchitectures");
            foreach (var device in Unity.Android.Types.AndroidTargetDeviceType.All)
            {
                if ((targetArch & device.TargetArchitecture) == 0)
                    continue;

                platform = device.VisualStudioPlatform;
                break;
            }

            // This is reached when no device type's architecture overlaps targetArch, for example
            // when it is zero.
            if (string.IsNullOrEmpty(platform))
                throw new NotSupportedException($"Platform {targetArch} is not supported.");

            // The solution is expected at projectPath\productName.sln. For SolutionDir, each
            // backslash is doubled and a doubled backslash is added at the end, so C:\out\Proj is
            // passed as "C:\\out\\Proj\\". The trailing backslashes then do not escape the closing
            // quote.
            string args = string.Format(
                "\"{0}\\{1}.sln\" /nologo /maxcpucount /p:Configuration={2} /p:Platform={3} /p:SolutionDir=\"{4}\\\\\" /t:Build /clp:Verbosity=minimal",
                projectPath,
                PlayerSettings.productName,
                config,
                platform,
                projectPath.Replace("\\", "\\\\"));

            Console.WriteLine(" " + vsInstallerPath + " " + args);
            string output;
            int result = RunAndWait(vsInstallerPath, args, out output);

            if (result != 0)
            {
                output = string.Format("Failed to build Visual Studio project using arguments '{0} {1}'.\nOutput:{2}\n", vsInstallerPath, args, output);
                throw new Exception(output);
            }

            // The APK is expected at
            // projectPath/productName/build/platform/config/productName.apk. File.Copy is called
            // without the overwrite flag, so it throws if Package.apk already exists.
            string apkSource = Paths.Combine(projectPath, PlayerSettings.productName, "build", platform, config, PlayerSettings.productName + ".apk");
            string stagingArea = context.Get<string>("StagingArea");
            File.Copy(apkSource, Paths.Combine(stagingArea, "Package.apk"));
        }

        /// <summary>
        /// Blocks until the process exits. Extra environment variables are added to the inherited
        /// set, and StringDictionary.Add throws on a key that is already present.
        /// </summary>
        public static int RunAndWait(string fileName, string arguments, out string result, IDictionary<string, string> environmentVariables = null)
        {
            var psi = new System.Diagnostics.ProcessStartInfo(fileName, arguments)
            {
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };

            if (environmentVariables != null)
            {
                foreach (var pair in environmentVariables)
                {
                    psi.EnvironmentVariables.Add(pair.Key, pair.Value);
                }
            }
            using (var p = new UnityEditor.Utils.Program(psi))
            {
                p.Start();
                p.WaitForExit();
                result = p.GetStandardOutputAsString();
                return p.ExitCode;
            }
        }
    }
}

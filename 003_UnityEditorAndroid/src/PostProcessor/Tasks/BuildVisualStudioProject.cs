/*
 * Builds an exported Visual Studio Android solution with MSBuild and copies the built APK into the
 * staging area as Package.apk. Execute reads the project folder, SDK tools, development flag,
 * target architectures and staging path from the shared context. It then picks one Visual Studio
 * platform, runs MSBuild through RunAndWait, and throws when the exit code is nonzero. RunAndWait
 * blocks until the child process ends and returns its exit code together with its captured
 * standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using Unity.Android.Gradle;
using UnityEngine;
using UnityEditor.Utils;
using Unity.Android.Types;

namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class BuildVisualStudioProject : IPostProcessorTask
    {
        public string Name { get { return "Building Visual Studio project"; } }
        public event ProgressHandler OnProgress;

        public void Execute(PostProcessorContext context)
        {
            if (OnProgress != null)
                OnProgress(this, "Building");


            var projectPath = context.Get<string>(Constants.GradleProjectOutput);
            var sdkTools = context.Get<VisualStudioAndroidSDKTools>(Constants.SDKTools);
            string msbuildPath = sdkTools.GetMSBuildFilePath();

            // Development builds use the Debug configuration and all others use Release. The same
            // string is also a folder in the APK path built after MSBuild runs, so both uses must
            // agree.
            string build_type = context.Get<bool>(Constants.DevelopmentPlayer) ? "Debug" : "Release";
            string platform = "";
            var androidTargetArchitectures = context.Get<AndroidArchitecture>(Constants.TargetArchitectures);
            // Takes the first device type in AndroidTargetDeviceType.All whose architecture bit is
            // set in the selected flags. When several architectures are selected, only that first
            // match becomes the MSBuild platform.
            foreach (var target in AndroidTargetDeviceType.All)
            {
                if ((androidTargetArchitectures & target.TargetArchitecture) != 0)
                {
                    platform = target.VisualStudioPlatform;
                    break;
                }
            }

            if (string.IsNullOrEmpty(platform))
                throw new NotSupportedException($"Platform {androidTargetArchitectures} is not supported.");

            // The solution file is expected to be named after the product name. SolutionDir has
            // every backslash doubled and ends with an escaped separator.
            var buildArgs = $@"""{projectPath}\{PlayerSettings.productName}.sln"" /nologo /maxcpucount /p:Configuration={build_type} /p:Platform={platform} /p:SolutionDir=""{projectPath.Replace(@"\", @"\\")}\\"" /t:Build /clp:Verbosity=minimal";

            System.Console.WriteLine(" " + msbuildPath + " " + buildArgs);
            int result = RunAndWait(msbuildPath, buildArgs, out string stdOutput);
            if (result != 0)
            {
                string msg = $"Failed to build Visual Studio project using arguments '{msbuildPath} {buildArgs}'.\nOutput:{stdOutput}\n";
                throw new Exception(msg);
            }

            //Copy Apk to StagingArea named "Package.apk"
            string builtApk = Paths.Combine(projectPath, PlayerSettings.productName, "build", platform, build_type, PlayerSettings.productName + ".apk");
            var stagingArea = context.Get<string>(Constants.StagingArea);
            var outApk = Paths.Combine(stagingArea, "Package.apk");
            // File.Copy is called without the overwrite flag, so it throws if Package.apk already
            // exists in the staging area. It also throws if the APK is not at the path built from
            // the project folder, product name, platform and configuration.
            File.Copy(builtApk, outApk);
        }

        /// <summary>
        /// Standard output is read only after WaitForExit returns. Given environment variables are
        /// added to the child's environment, and StringDictionary.Add throws if a key is already
        /// present.
        /// </summary>
        public static int RunAndWait(string fileName, string arguments, out string result, IDictionary<string, string> environmentVariables = null)
        {
            var psi = new ProcessStartInfo(fileName, arguments)
            {
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };

            if (environmentVariables != null)
            {
                foreach (var kvp in environmentVariables)
                {
                    psi.EnvironmentVariables.Add(kvp.Key, kvp.Value);
                }
            }

            using (var p = new Program(psi))
            {
                p.Start();
                p.WaitForExit();
                result = p.GetStandardOutputAsString();
                return p.ExitCode;
            }
        }
    }
}

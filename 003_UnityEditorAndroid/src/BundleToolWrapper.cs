/*
 * Runs the bundletool jar through Java to turn an app bundle into a bundle.apks set in the staging
 * area, install that set on a device, and read its download size. All three public methods derive
 * the same apks path from the staging area. BuildApks must therefore run first, because the
 * install and size calls throw when the file is missing. The jar path is found once and cached for
 * later calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor.Utils;

namespace UnityEditor.Android
{
    class BundleToolException : Exception
    {
        public BundleToolException(string message) : base(message) {}
    }

    class BundleToolWrapper
    {
        static string bundleToolJarPath;
        /// <summary>
        /// On first use, looks for the jar in the Android build tools directory and caches the
        /// path. If the lookup fails it throws and the cache stays null, so the next access
        /// searches again.
        /// </summary>
        static string bundleToolJar {
            get {
                if (bundleToolJarPath == null) {
                    var buildPath = BuildPipeline.GetBuildToolsDirectory(BuildTarget.Android);
#pragma warning disable 612
                    bundleToolJarPath = AndroidFileLocator.Find(Path.Combine(buildPath, "bundletool-all*.jar")).FirstOrDefault();
#pragma warning restore 612
                    if (bundleToolJarPath == null)
                        throw new BundleToolException("BundleTool install not valid");
                }

                return bundleToolJarPath;
            }
        }

        static string GetApksName(string stagingArea)
        {
            return Paths.Combine(stagingArea, "bundle.apks");
        }

        public static string BuildApks(AndroidJavaTools javaTools, AndroidSDKTools sdkTools, string installPath, string stagingArea, Action<string> progress = null)
        {
            var apksPath = GetApksName(stagingArea);
            // An existing set is reused unchanged and reported as an empty result, so the file
            // must be deleted to force a rebuild.
            if (File.Exists(apksPath))
                return ""; // Already built
            string keystorePath;
            string keystorePass;
            string keystoreAlias;
            string keyaliasPass;
            try {
                 Utils.GetSigningInfo(javaTools, sdkTools, out keystorePath, out keystorePass, out keystoreAlias, out keyaliasPass);
            } catch (Exception e) {
                // Signing lookup failures are rewrapped with their original message, so callers
                // only need to catch BundleToolException.
                throw new BundleToolException("Problem with signing APKs file: " + e.Message);
            }

            // bundletool requires a pass as a file https://github.com/google/bundletool/blob/master/README.md#signing-configuration
            var keystorePassFilePath = Path.Combine(stagingArea, "keystore.pass");
            var keyaliasPassFilePath = Path.Combine(stagingArea, "keyalias.pass");

            // The passwords go into files because the command line refers to them with file:
            // references.
            string result;
            try {
                File.WriteAllText(keystorePassFilePath, keystorePass);
                File.WriteAllText(keyaliasPassFilePath, keyaliasPass);
                var toolArgs = String.Format(
                    "-jar \"{0}\" build-apks --bundle=\"{1}\" --output=\"{2}\" --ks=\"{3}\" --ks-pass=file:\"{4}\" --ks-key-alias=\"{5}\" --key-pass=file:\"{6}\" --local-testing",
                    bundleToolJar, installPath, apksPath, keystorePath,keystorePassFilePath, keystoreAlias, keyaliasPassFilePath);

                result = javaTools.RunJava(toolArgs, "", progress, "BundleTool build apks failed. ");
            } finally {
                // The password files are removed after Java returns or fails, before the output
                // is passed back.
                File.Delete(keystorePassFilePath);
                File.Delete(keyaliasPassFilePath);
            }
            return result;
        }

        public static string InstallApks(AndroidJavaTools javaTools, ADB adb, string stagingArea, AndroidDevice device, Action<string> progress = null)
        {
            var apksPath = GetApksName(stagingArea);
            if (!File.Exists(apksPath))
                throw new BundleToolException("Can't find APKs to install " + apksPath);
            // This is checked up front because bundletool is given this adb path explicitly.
            if (!adb.IsADBAvailable())
                throw new BundleToolException("Unable locate adb.exe");

            var toolArgs =
                String.Format(
                    "-jar \"{0}\" install-apks --apks=\"{1}\" --device-id=\"{2}\" --adb=\"{3}\"",
                    bundleToolJar, apksPath, device.Id, adb.GetADBPath());

            return javaTools.RunJava(toolArgs, "", progress, "BundleTool install apks failed. ");
        }

        public static Tuple<int, int> CheckApksSize(AndroidJavaTools javaTools, string stagingArea, bool onlyBaseModule = false, Action<string> progress = null)
        {
            var apksPath = GetApksName(stagingArea);
            if (!File.Exists(apksPath))
                throw new BundleToolException("Can't find APKs to check size " + apksPath);

            var toolArgs =
                String.Format("-jar \"{0}\" get-size total --apks=\"{1}\"{2}", bundleToolJar, apksPath, onlyBaseModule ? " --modules=base" : "");

            var line = javaTools.RunJava(toolArgs, "", progress, "BundleTool get apks size failed. ");
            // Reads the MIN,MAX row of the output. For example, "MIN,MAX 1048576,2097152" yields
            // (1048576, 2097152).
            var sizeRegex = new Regex(@"MIN,MAX\s+(\d+),(\d+)", RegexOptions.IgnoreCase);
            var match = sizeRegex.Match(line);
            if (!match.Success)
                throw new BundleToolException("Can't parse get-size result");
            // Item1 is the minimum and Item2 the maximum. Convert.ToInt32 throws an
            // OverflowException for sizes above int.MaxValue.
            return new Tuple<int, int>(Convert.ToInt32(match.Groups[1].Value), Convert.ToInt32(match.Groups[2].Value));
        }
    }
}

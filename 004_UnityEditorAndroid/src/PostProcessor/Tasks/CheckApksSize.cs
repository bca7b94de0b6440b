/*
 * Compares the App Bundle at InstallPath with the size threshold from Player Settings. When the
 * bundle is larger and the user agrees, bundletool builds an APK set in the staging area and is
 * queried twice for minimum and maximum download sizes. The result is shown in a dialog and the
 * log. The range for the onlyBaseModule-true query is labeled as the base module. The other
 * range is added, labeled as base plus install-time asset packs, only when either end differs.
 * Failures of those bundletool calls abort the build.
 */
using System.IO;
using UnityEngine;
using UnityEditor;
using static UnityEditor.Android.PostProcessor.CancelPostProcess;

namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class CheckApksSize : IPostProcessorTask
    {
        const string k_ErrorTitle = "Checking APKs size failed";

        const int MegaByte = 1024 * 1024;
        /// <summary>
        /// Player Settings give the threshold in megabytes, so a setting of 150 becomes 157,286,400
        /// bytes.
        /// </summary>
        long MaxBundleSize => PlayerSettings.Android.appBundleSizeToValidate * MegaByte;

        public event ProgressHandler OnProgress;

        public string Name { get => "Checking APKs size"; }

        public void Execute(PostProcessorContext context)
        {
            OnProgress?.Invoke(this, "Checking APKs size");

            string aabPath = context.Get<string>("InstallPath");
            // FileInfo.Length throws FileNotFoundException if no file exists at InstallPath.
            var aabInfo = new FileInfo(aabPath);
            if (aabInfo.Length > MaxBundleSize)
            {
                // Choosing Cancel skips the computation and lets the build continue unchanged.
                if (EditorUtility.DisplayDialog("App Bundle size warning",
                    $"Your release App Bundle is bigger than {PlayerSettings.Android.appBundleSizeToValidate} MB." +
                    $"\nDo you want to compute the min and max download sizes of APKs generated from your App Bundle?" +
                    $"\n\nYou can turn off this warning or adjust threshold value in Android Player Settings.",
                    "Compute sizes", "Cancel"))
                {
                    string stagingArea = context.Get<string>("StagingArea");
                    var javaTools = AndroidJavaTools.GetInstanceOrThrow();
                    var sdkTools = AndroidSDKTools.GetInstanceOrThrow();
                    try
                    {
                        OnProgress?.Invoke(this, "Preparing APKs");
                        BundleToolWrapper.BuildApks(javaTools, sdkTools, aabPath, stagingArea);
                        OnProgress?.Invoke(this, "Checking APK sizes");
                        // Each call returns a pair that is read as (min, max) bytes and shown
                        // divided by MegaByte.
                        var allModulesSizes = BundleToolWrapper.CheckApksSize(javaTools, stagingArea, onlyBaseModule: false);
                        var baseModuleSizes = BundleToolWrapper.CheckApksSize(javaTools, stagingArea, onlyBaseModule: true);
                        var msg = new System.Text.StringBuilder("The download sizes of APKs generated from your App Bundle will be ")
                            .Append(baseModuleSizes.Item1 / MegaByte).Append('-').Append(baseModuleSizes.Item2 / MegaByte)
                            .Append(" MB for \"base\" module");
                        // If both ends of the two ranges are equal, only the base range is printed
                        // and the sentence ends with a period.
                        if (allModulesSizes.Item1 != baseModuleSizes.Item1 || allModulesSizes.Item2 != baseModuleSizes.Item2)
                            msg.Append(" and ").Append(allModulesSizes.Item1 / MegaByte).Append('-').Append(allModulesSizes.Item2 / MegaByte)
                                .AppendLine(" MB for \"base\" module + install-time delivered asset packs.");
                        else
                            msg.AppendLine(".");

                        msg.AppendLine().Append("Google Play store accepts apps with \"base\" module up to 150 MB.");

                        EditorUtility.DisplayDialog("App Bundle size", msg.ToString(), "OK");
                        Debug.Log(msg);
                    }
                    catch (CommandInvokationFailure ex)
                    {
                        // Only these two exception types are turned into aborts; any other
                        // exception propagates out of Execute.
                        CancelPostProcess.AbortBuild("Checking APKs size failed", ex.StdErrString());
                    }
                    catch (BundleToolException e)
                    {
                        CancelPostProcess.AbortBuild("Checking APKs size failed", e.Message);
                    }
                }
            }
        }
    }
}

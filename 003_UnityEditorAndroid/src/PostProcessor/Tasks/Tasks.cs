/*
 * Runs three post-build checks that share a PostProcessorContext: two make sure the JDK and
 * Android NDK can be found and abort the build if not, and one warns about a large release App
 * Bundle. The JDK check stores the located Java tools under the JavaTools key for later tasks,
 * while the NDK check stores nothing. Both toolkit checks first sync preferences. In unattended
 * runs they also turn off the bundled location when its folder is missing, so the lookup can move
 * on to other locations. The size check compares the bundle at InstallPath with the
 * player-settings threshold and, if the user agrees, builds APKs from it and reports their
 * download size ranges.
 */
namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class CheckAndroidJDK : IPostProcessorTask
    {
        public string Name                         { get => "Detect Java Development Kit (JDK)"; }
        public event ProgressHandler     OnProgress;

        public void Execute(PostProcessorContext context)
        {
            if (OnProgress != null)
                OnProgress(this, "Checking Java Development Kit (JDK)...");

            // Get Java root and preferences
            AndroidJavaRoot javaRoot = AndroidJavaRoot.GetInstance();
            javaRoot.SyncPreferences();

            // Applies only when no human is driving the editor. If the bundled JDK folder is
            // absent, UseEmbedded is switched off and preferences are synced again, so GetInstance
            // below sees the changed setting.
            if (!UnityEditorInternal.InternalEditorUtility.isHumanControllingUs
                    && javaRoot.UseEmbedded && !System.IO.Directory.Exists(javaRoot.GetRootDirectory()))
            {
                UnityEngine.Debug.LogWarning("JDK was not installed with Unity at " + javaRoot.GetRootDirectory()+ ", disabling \"Installed with Unity\" checkbox to look for alternative locations.");
                javaRoot.UseEmbedded =  false;
                javaRoot.SyncPreferences();
            }

            var tools = AndroidJavaTools.GetInstance();
            // A null result means no JDK was located, and the build is aborted with the not-found
            // message.
            if (tools == null)
            {
                CancelPostProcess.AbortBuild("JDK not found", AndroidJavaTools.JdkNotFoundMessage);
            }

            // Later tasks read the Java tools from the context under this key.
            context.Set(Constants.JavaTools, tools);
        }
    }

    internal class CheckAndroidNDK : IPostProcessorTask
    {
        public string Name                         { get { return "Detect Android NDK"; } }
        public event ProgressHandler     OnProgress;

        public void Execute(PostProcessorContext context)
        {
            // Get Android NDK root and preferences
            AndroidNDKRoot ndkRoot = AndroidNDKRoot.GetInstance();
            ndkRoot.SyncPreferences();

            // Same rule as the JDK check: in unattended runs, a missing bundled NDK folder turns
            // off UseEmbedded before the lookup.
            if (!UnityEditorInternal.InternalEditorUtility.isHumanControllingUs && ndkRoot.UseEmbedded && !System.IO.Directory.Exists(ndkRoot.GetRootDirectory()))
            {
                UnityEngine.Debug.LogWarning("Android NDK was not installed with Unity at " + ndkRoot.GetRootDirectory()+ ", disabling \"Installed with Unity\" checkbox to look for alternative locations.");
                ndkRoot.UseEmbedded = false;
                ndkRoot.SyncPreferences();
            }

            // This task reports progress after the preference sync, while the JDK check reports it
            // first.
            if (OnProgress != null)
                OnProgress(this, "Checking Android NDK...");

            var tools = AndroidNDKTools.GetInstance();
            // Nothing is stored in the context; this task only checks that the NDK can be located.
            if (tools == null)
                CancelPostProcess.AbortBuild("Android NDK not found", AndroidNDKTools.NdkNotFoundMessage);
        }
    }

    internal class CheckApksSize : IPostProcessorTask
    {
        public string Name => "Checking APKs size";
        public event ProgressHandler OnProgress;

        const string k_ErrorTitle = "Checking APKs size failed";

        public void Execute(PostProcessorContext context)
        {
            OnProgress?.Invoke(this, "Checking APKs size");
            var aabFile = context.Get<string>(Constants.InstallPath);
            // FileInfo.Length gives the bundle size in bytes, and the megabyte threshold is scaled
            // by 1024 * 1024 to match. For example, a setting of 150 compares against 157,286,400
            // bytes. At or below the threshold the task does nothing.
            if (new System.IO.FileInfo(aabFile).Length > (PlayerSettings.Android.appBundleSizeToValidate * 1024 * 1024))
            {
                // Size computation runs only when the user picks Compute sizes. Choosing Cancel
                // ends the task with no further work.
                if (EditorUtility.DisplayDialog("App Bundle size warning",
                    $"Your release App Bundle is bigger than {PlayerSettings.Android.appBundleSizeToValidate} MB.\n" +
                    "Do you want to compute the min and max download sizes of APKs generated from your App Bundle?\n\n" +
                    "You can turn off this warning or adjust threshold value in Android Player Settings.",
                    "Compute sizes", "Cancel"))
                {
                    var stagingArea = context.Get<string>(Constants.StagingArea);
                    // Both tool lookups sit outside the try, so an exception from them is not
                    // caught by the handlers below and does not abort with k_ErrorTitle.
                    var jdkTools = AndroidJavaTools.GetInstanceOrThrow();
                    var sdkTools = AndroidSDKTools.GetInstanceOrThrow();
                    try
                    {
                        OnProgress?.Invoke(this, "Preparing APKs");
                        // Writes the generated APK set into the staging area, where both
                        // CheckApksSize calls read it.
                        BundleToolWrapper.BuildApks(jdkTools, sdkTools, aabFile, stagingArea, null);
                        OnProgress?.Invoke(this, "Checking APK sizes");
                        // The boolean argument selects which of two measurements is made. The
                        // message reports the true result as the "base" module range and the false
                        // result as base plus install-time asset packs.
                        var minMaxSize = BundleToolWrapper.CheckApksSize(jdkTools, stagingArea, false, null);
                        var minMaxSizeWithAssets = BundleToolWrapper.CheckApksSize(jdkTools, stagingArea, true, null);
                        // mb equals 1024 * 1024, the same factor used for the threshold check, so
                        // sizes are shown in the same megabyte unit.
                        const int mb = 1048576;
                        var message = new System.Text.StringBuilder($"The download sizes of APKs generated from your App Bundle will be {minMaxSizeWithAssets.Item1/mb}-{minMaxSizeWithAssets.Item2/mb} MB for \"base\" module");
                        // The second range is added only when the two measurements differ in
                        // either bound. Otherwise the sentence just ends with a period.
                        if (minMaxSize.Item1 != minMaxSizeWithAssets.Item1 || minMaxSize.Item2 != minMaxSizeWithAssets.Item2)
                            message.AppendLine($" and {minMaxSize.Item1/mb}-{minMaxSize.Item2/mb} MB for \"base\" module + install-time delivered asset packs.");
                        else
                            message.AppendLine(".");
                        message.AppendLine().Append(@"Google Play store accepts apps with ""base"" module up to 150 MB.");
                        EditorUtility.DisplayDialog("App Bundle size", message.ToString(), "OK");
                        // The same text is also logged, so it stays in the console after the
                        // dialog closes.
                        UnityEngine.Debug.Log(message);
                    }
                    catch (CommandInvokationFailure failure)
                    {
                        // Both failure types abort the build under the same title. A command
                        // failure reports its standard-error text, and a bundle tool exception
                        // reports its message.
                        CancelPostProcess.AbortBuild(k_ErrorTitle, failure.StdErrString());
                    }
                    catch (BundleToolException exception)
                    {
                        CancelPostProcess.AbortBuild(k_ErrorTitle, exception.Message);
                    }
                }
            }
        }
    }
}

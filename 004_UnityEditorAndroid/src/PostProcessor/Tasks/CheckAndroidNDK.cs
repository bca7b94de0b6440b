/*
 * Checks for the Android NDK the same way as the JDK check. In unattended runs it drops the
 * missing embedded NDK location and syncs preferences again. It aborts the build when no NDK tools
 * can be found.
 */
using System.IO;
using UnityEditor;

namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class CheckAndroidNDK : IPostProcessorTask
    {
        public event ProgressHandler OnProgress;

        public string Name { get { return "Detect Android NDK"; } }

        public void Execute(PostProcessorContext context)
        {
            AndroidNDKRoot androidNdkRoot = AndroidNDKRoot.GetInstance();
            androidNdkRoot.SyncPreferences();
            // Unlike the JDK check, this fallback runs before any progress is reported.
            if (!UnityEditorInternal.InternalEditorUtility.isHumanControllingUs && androidNdkRoot.UseEmbedded && !Directory.Exists(androidNdkRoot.GetRootDirectory()))
            {
                UnityEngine.Debug.LogWarning($"Android NDK was not installed with Unity at {androidNdkRoot.GetRootDirectory()}, disabling \"Installed with Unity\" checkbox to look for alternative locations.");
                androidNdkRoot.UseEmbedded = false;
                androidNdkRoot.SyncPreferences();
            }

            if (OnProgress != null)
                OnProgress(this, "Checking Android NDK...");

            // Only presence is checked here; the NDK tools instance is not stored in the context.
            if (AndroidNDKTools.GetInstance() == null)
                CancelPostProcess.AbortBuild("Android NDK not found", AndroidNDKTools.NdkNotFoundMessage);
        }
    }
}

/*
 * Locates a JDK and stores the resulting AndroidJavaTools in the context under "JavaTools" for
 * later tasks such as the Gradle build. When no human is controlling the editor and the JDK
 * directory installed with Unity is missing, it turns off the embedded option and syncs
 * preferences again so that other locations are searched. If no tools are found, the build is
 * aborted with the standard JDK-not-found message.
 */
using System.IO;
using UnityEditor;

namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class CheckAndroidJDK : IPostProcessorTask
    {
        public event ProgressHandler OnProgress;

        public string Name { get => "Detect Java Development Kit (JDK)"; }

        public void Execute(PostProcessorContext context)
        {
            if (OnProgress != null)
                OnProgress(this, "Checking Java Development Kit (JDK)...");

            // disable if JDK not found
            AndroidJavaRoot javaRoot = AndroidJavaRoot.GetInstance();
            javaRoot.SyncPreferences();
            // The fallback applies only to unattended editor runs; interactive sessions keep the
            // embedded setting even when its directory is missing.
            if (!UnityEditorInternal.InternalEditorUtility.isHumanControllingUs && javaRoot.UseEmbedded && !Directory.Exists(javaRoot.GetRootDirectory()))
            {
                UnityEngine.Debug.LogWarning($"JDK was not installed with Unity at {javaRoot.GetRootDirectory()}, disabling \"Installed with Unity\" checkbox to look for alternative locations.");
                javaRoot.UseEmbedded = false;
                javaRoot.SyncPreferences();
            }

            var javaTools = AndroidJavaTools.GetInstance();
            if (javaTools == null)
            {
                CancelPostProcess.AbortBuild("JDK not found",AndroidJavaTools.JdkNotFoundMessage);
            }
            context.Set("JavaTools", javaTools);
        }
    }
}

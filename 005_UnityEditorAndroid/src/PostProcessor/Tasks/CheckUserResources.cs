/*
 * Stops the build by throwing an exception when the Android plugin folder still contains a res or
 * assets directory, a layout this task rejects.
 */
using System;
using System.IO;
using UnityEditor.Android;
using UnityEditor.Android.PostProcessor;
using UnityEditor.Android.PostProcessor.Tasks;
using UnityEditorInternal;

namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class CheckUserResources : IPostProcessorTask
    {
        public string Name
        {
            get { return "Check resources"; }
        }

        public event ProgressHandler OnProgress;

        /// <summary>
        /// Both folder names are checked in order under the plugin path. The first one found
        /// throws, so if both exist only res is reported.
        /// </summary>
        public void Execute(PostProcessorContext context)
        {
            if (OnProgress != null)
                OnProgress(this, "Checking user-provided Android resources");
            var pluginPath = Constants.AndroidPluginPath;
            var dirs = new[] { "res", "assets" };
            foreach (var dir in dirs)
            {
                var resourceDir = Path.Combine(pluginPath, dir);
                if (Directory.Exists(resourceDir))
                {
                    throw new Exception("OBSOLETE - Providing Android resources in Assets/Plugins/Android/" + dir + " was removed, please move your resources to an AAR or an Android Library. See \"AAR plug-ins and Android Libraries\" section of the Manual for more details.");
                }
            }
        }
    }
}

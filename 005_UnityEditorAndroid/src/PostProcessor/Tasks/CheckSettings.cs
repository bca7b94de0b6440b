/*
 * Warns, without stopping the build, when Android TV compatibility is enabled but the default
 * screen orientation is not a landscape one.
 */
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Android.PostProcessor;
using UnityEditor.Android.PostProcessor.Tasks;
using UnityEditorInternal;
using UnityEngine;
using UnityEngine.Android;

namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class CheckSettings : IPostProcessorTask
    {
        public string Name
        {
            get { return "Check Android Player Settings"; }
        }

        public event ProgressHandler OnProgress;

        /// <summary>
        /// Orientation is checked only when Android TV compatibility is on. The result is only a
        /// log warning.
        /// </summary>
        public void Execute(PostProcessorContext context)
        {
            if (OnProgress != null)
                OnProgress(this, "Validating settings for device");

            // warning on invalid Android TV setting
            if (PlayerSettings.Android.androidTVCompatibility && !IsOrientationAndroidTVCompatible())
            {
                Debug.LogWarning("The orientation specified is not compatible with Android TV.\nPlease select Landscape or AutoRotation with Landscape enabled orientation, or disable Android TV compatibility in Player Settings.");
            }
        }

        /// <summary>
        /// Fixed LandscapeLeft or LandscapeRight passes. AutoRotation passes when either landscape
        /// direction is allowed. Portrait and any other value fail, so AutoRotation with only
        /// portrait directions allowed triggers the warning.
        /// </summary>
        bool IsOrientationAndroidTVCompatible()
        {
            UIOrientation orientation = PlayerSettings.defaultInterfaceOrientation;
            if (orientation == UIOrientation.LandscapeRight || orientation == UIOrientation.LandscapeLeft)
                return true;
            else if (orientation == UIOrientation.AutoRotation)
            {
                //Android is allowing AutoRotateToLandscape and AutoRotateToReversedLandscape as AutoRotateToLandscape
                return PlayerSettings.allowedAutorotateToLandscapeLeft || PlayerSettings.allowedAutorotateToLandscapeRight;
            }
            return false;
        }
    }
}

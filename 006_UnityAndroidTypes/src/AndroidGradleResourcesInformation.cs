/*
 * Plain fields recording the target SDK level and whether round and adaptive icons are supported
 * and available.
 */
namespace Unity.Android.Types
{
    public class AndroidGradleResourcesInformation
    {
        public int TargetSDKVersion;
        public bool RoundIconsAvailable;
        public bool RoundIconsSupported;
        public bool AdaptiveIconsSupported;
        public bool AdaptiveIconsAvailable;
    }
}

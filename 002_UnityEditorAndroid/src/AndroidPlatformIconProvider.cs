/*
 * Supplies the Android launcher icon slots the editor expects, grouped by icon kind. It also
 * reports whether the target SDK level allows adaptive and round icons. That level is looked up
 * lazily on the first read of either support property and cached in a nullable field. It comes
 * from the player setting or, when that is unset, from the highest installed platform. Every
 * request for the required icons builds a new dictionary.
 */
using UnityEditor;
using UnityEngine;
using System.Collections.Generic;

namespace UnityEditor.Android
{
    /* Unity Editor gets pre-built platform icons from this provider.
     * In general, the Editor checks what icons are valid for the target.
     * In Android, we support Legacy + Adaptive + Round icons depending on the SDK version
     */

    internal class AndroidPlatformIconProvider : IPlatformIconProvider
    {
        /// <summary>
        /// Cached SDK level; null means it has not been looked up yet or the lookup failed, so each
        /// support-property read retries UpdateSDKVersion until a value sticks.
        /// </summary>
        int? m_TargetSDKVersion = null;

        public bool targetSDKSupportsAdaptiveIcons
        {
            get
            {
                if (!m_TargetSDKVersion.HasValue)
                    UpdateSDKVersion();

                // Adaptive icons need level 26 or higher; 25 gives false, and a failed lookup also
                // gives false.
                return m_TargetSDKVersion.HasValue ? m_TargetSDKVersion.Value >= 26 : false;
            }
        }

        public bool targetSDKSupportsRoundIcons
        {
            get
            {
                if (!m_TargetSDKVersion.HasValue)
                    UpdateSDKVersion();

                // Round icons need level 25 or higher, so a project at level 25 gets round but not
                // adaptive icons.
                return m_TargetSDKVersion.HasValue ? m_TargetSDKVersion.Value >= 25 : false;
            }
        }

        private static Dictionary<PlatformIconKind, PlatformIcon[]> GetNewPlatformIconsInstance()
        {
            var icons = new Dictionary<PlatformIconKind, PlatformIcon[]>();

            // Adaptive sizes scale a 108 px mdpi base by density: 432 is 4x, 324 is 3x, 216 is 2x,
            // 162 is 1.5x and 81 is 0.75x.
            icons.Add(AndroidPlatformIconKind.Adaptive, new PlatformIcon[6] {
                    new PlatformIcon(432, 432, 2, 2, "", "xxxhdpi", AndroidPlatformIconKind.Adaptive),
                    new PlatformIcon(324, 324, 2, 2, "", "xxhdpi", AndroidPlatformIconKind.Adaptive),
                    new PlatformIcon(216, 216, 2, 2, "", "xhdpi", AndroidPlatformIconKind.Adaptive),
                    new PlatformIcon(162, 162, 2, 2, "", "hdpi", AndroidPlatformIconKind.Adaptive),
                    new PlatformIcon(108, 108, 2, 2, "", "mdpi", AndroidPlatformIconKind.Adaptive),
                    new PlatformIcon(81, 81, 2, 2, "", "ldpi", AndroidPlatformIconKind.Adaptive) });

            // Round and legacy icons share a 48 px mdpi base with the same 4x, 3x, 2x, 1.5x and
            // 0.75x density steps.
            icons.Add(AndroidPlatformIconKind.Round, new PlatformIcon[6] {
                    new PlatformIcon(192, 192, 1, 1, "", "xxxhdpi", AndroidPlatformIconKind.Round, true),
                    new PlatformIcon(144, 144, 1, 1, "", "xxhdpi", AndroidPlatformIconKind.Round, true),
                    new PlatformIcon(96, 96, 1, 1, "", "xhdpi", AndroidPlatformIconKind.Round, true),
                    new PlatformIcon(72, 72, 1, 1, "", "hdpi", AndroidPlatformIconKind.Round, true),
                    new PlatformIcon(48, 48, 1, 1, "", "mdpi", AndroidPlatformIconKind.Round, true),
                    new PlatformIcon(36, 36, 1, 1, "", "ldpi", AndroidPlatformIconKind.Round,true) });

            icons.Add(AndroidPlatformIconKind.Legacy, new PlatformIcon[6] {
                    new PlatformIcon(192, 192, 1, 1, "", "xxxhdpi", AndroidPlatformIconKind.Legacy, true),
                    new PlatformIcon(144, 144, 1, 1, "", "xxhdpi", AndroidPlatformIconKind.Legacy, true),
                    new PlatformIcon(96, 96, 1, 1, "", "xhdpi", AndroidPlatformIconKind.Legacy, true),
                    new PlatformIcon(72, 72, 1, 1, "", "hdpi", AndroidPlatformIconKind.Legacy, true),
                    new PlatformIcon(48, 48, 1, 1, "", "mdpi", AndroidPlatformIconKind.Legacy, true),
                    new PlatformIcon(36, 36, 1, 1, "", "ldpi", AndroidPlatformIconKind.Legacy, true) });

            return icons;
        }

        public Dictionary<PlatformIconKind, PlatformIcon[]> GetRequiredPlatformIcons()
        {
            // A new dictionary is built per call, so a caller editing the returned arrays does not
            // affect later calls.
            return GetNewPlatformIconsInstance();
        }

        public PlatformIconKind GetPlatformIconKindFromEnumValue(IconKind kind)
        {
            // The argument is ignored; every IconKind maps to the legacy kind.
            return AndroidPlatformIconKind.Legacy;
        }

        public void UpdateSDKVersion()
        {
            try
            {
                // On CommandInvokationFailure the message is logged and the cached value is left
                // as it was, so a never-set value stays null and the next property read tries
                // again.
                m_TargetSDKVersion = GetCurrentSetAndroidSDKVersion();
            }
            catch (CommandInvokationFailure e)
            {
                Debug.LogError(e.HighLevelMessage);
            }
        }

        // Returns target SDK version or highest installed version
        public static int GetCurrentSetAndroidSDKVersion()
        {
            // A positive player-setting value wins outright; otherwise the major version of the
            // highest installed platform is used.
            var version = PlayerSettings.Android.targetSdkVersion;
            if (version > 0)
                return (int)version;

            int installedSDK = SDKManager.GetInstance().HighestVersionInstalled(SDKManager.Component.Platform).Major;

            // A zero or negative installed major collapses to 0, which fails both the adaptive and
            // round checks.
            return installedSDK > 0 ? installedSDK : 0;
        }

        /// <summary>
        /// Returns true when no icon of this kind is set, since there is nothing to validate; once
        /// any icon is set, at least one of them must be valid.
        /// </summary>
        public bool ValidIconsAvailableForKindIfAnySet(PlatformIconKind kind)
        {
            PlatformIcon[] icons = PlayerSettings.GetPlatformIcons(UnityEditor.Build.NamedBuildTarget.Android, kind);

            bool any = PlayerSettings.GetNonEmptyPlatformIconCount(icons) > 0;
            if (any)
            {
                return PlayerSettings.GetValidPlatformIconCount(icons) > 0;
            }

            return true;
        }
    }
}

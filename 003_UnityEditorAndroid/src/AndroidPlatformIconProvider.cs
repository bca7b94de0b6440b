/*
 * Supplies the Android icon slots the editor asks for: Adaptive, Round and Legacy kinds, each with
 * six screen densities. It also reports whether the target API level allows adaptive or round
 * icons. That level is read once from player settings, or from the highest installed SDK platform
 * when set to auto, and cached in m_TargetSDKVersion. It also checks whether the icons assigned to
 * a kind include a valid one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
using UnityEditor.Build;

namespace UnityEditor.Android
{
    class AndroidPlatformIconProvider : IPlatformIconProvider
    {
        /// <summary>
        /// Null until UpdateSDKVersion succeeds; a failed read leaves it null, so the next property
        /// access tries again.
        /// </summary>
        private int? m_TargetSDKVersion = null;

        public bool targetSDKSupportsAdaptiveIcons
        {
            get
            {
                if (!m_TargetSDKVersion.HasValue)
                    UpdateSDKVersion();

                // False while the level is unknown; otherwise true only when the cached level
                // reaches that of AndroidApiLevel26.
                return m_TargetSDKVersion != null ? m_TargetSDKVersion >= AndroidSdkVersions.AndroidApiLevel26.GetHashCode() : false;
            }
        }

        public bool targetSDKSupportsRoundIcons
        {
            get
            {
                if (!m_TargetSDKVersion.HasValue)
                    UpdateSDKVersion();

                // Same rule as above, with AndroidApiLevel25 as the threshold.
                return m_TargetSDKVersion != null ? m_TargetSDKVersion >= AndroidSdkVersions.AndroidApiLevel25.GetHashCode() : false;
            }
        }

        /// <summary>
        /// Sizes scale from the mdpi base by 0.75, 1.5, 2, 3 and 4 for the other densities. For
        /// adaptive icons 108 gives 81, 162, 216, 324 and 432; for the others 48 gives 36 up to
        /// 192. Adaptive entries pass 2 where the others pass 1 and omit the trailing true.
        /// </summary>
        private static Dictionary<PlatformIconKind, PlatformIcon[]> GetNewPlatformIconsInstance()
        {
            var dictionary = new Dictionary<PlatformIconKind, PlatformIcon[]>();
            dictionary.Add(AndroidPlatformIconKind.Adaptive,
                new PlatformIcon[]
                {
                new PlatformIcon(432, 432, 2, 2, "", "xxxhdpi", AndroidPlatformIconKind.Adaptive  ),
                new PlatformIcon(324, 324, 2, 2, "", "xxhdpi", AndroidPlatformIconKind.Adaptive ),
                new PlatformIcon(216, 216, 2, 2, "", "xhdpi", AndroidPlatformIconKind.Adaptive ),
                new PlatformIcon(162, 162, 2, 2, "", "hdpi", AndroidPlatformIconKind.Adaptive ),
                new PlatformIcon(108, 108, 2, 2, "", "mdpi", AndroidPlatformIconKind.Adaptive ),
                new PlatformIcon(81, 81, 2, 2, "", "ldpi", AndroidPlatformIconKind.Adaptive )
                });
            dictionary.Add(AndroidPlatformIconKind.Round,
                new PlatformIcon[]
                {
                new PlatformIcon(192, 192, 1, 1, "", "xxxhdpi", AndroidPlatformIconKind.Round , true),
                new PlatformIcon(144, 144, 1, 1, "", "xxhdpi", AndroidPlatformIconKind.Round , true),
                new PlatformIcon(96, 96, 1, 1, "", "xhdpi", AndroidPlatformIconKind.Round , true),
                new PlatformIcon(72, 72, 1, 1, "", "hdpi", AndroidPlatformIconKind.Round , true),
                new PlatformIcon(48, 48, 1, 1, "", "mdpi", AndroidPlatformIconKind.Round , true),
                new PlatformIcon(36, 36, 1, 1, "", "ldpi", AndroidPlatformIconKind.Round , true)
                });
            dictionary.Add(AndroidPlatformIconKind.Legacy,
                new PlatformIcon[]
                {
                new PlatformIcon(192, 192, 1, 1, "", "xxxhdpi", AndroidPlatformIconKind.Legacy, true ),
                new PlatformIcon(144, 144, 1, 1, "", "xxhdpi", AndroidPlatformIconKind.Legacy, true ),
                new PlatformIcon(96, 96, 1, 1, "", "xhdpi", AndroidPlatformIconKind.Legacy, true ),
                new PlatformIcon(72, 72, 1, 1, "", "hdpi", AndroidPlatformIconKind.Legacy, true ),
                new PlatformIcon(48, 48, 1, 1, "", "mdpi", AndroidPlatformIconKind.Legacy, true ),
                new PlatformIcon(36, 36, 1, 1, "", "ldpi", AndroidPlatformIconKind.Legacy, true )
                });
            return dictionary;
        }

        public Dictionary<PlatformIconKind, PlatformIcon[]> GetRequiredPlatformIcons()
        {
            // A new dictionary on every call, so a caller that edits the arrays leaves other
            // callers unaffected.
            return GetNewPlatformIconsInstance();
        }

        public PlatformIconKind GetPlatformIconKindFromEnumValue(IconKind kind)
        {
            // Ignores kind and maps every value to Legacy.
            return AndroidPlatformIconKind.Legacy;
        }

        public void UpdateSDKVersion()
        {
            try
            {
                m_TargetSDKVersion = GetCurrentSetAndroidSDKVersion();
            }
            catch (CommandInvokationFailure e)
            {
                // Only this exception type is logged and swallowed; any other propagates to the
                // caller.
                Debug.LogError(e.HighLevelMessage);
            }
        }

        public static int GetCurrentSetAndroidSDKVersion()
        {
            var androidTargetSdk = PlayerSettings.Android.targetSdkVersion;
            if (androidTargetSdk != AndroidSdkVersions.AndroidApiLevelAuto)
                return (int) androidTargetSdk;
            var currentVersion = SDKManager.GetInstance().HighestVersionInstalled(SDKManager.Component.Platform).Major;
            // In auto mode the highest installed platform's major number is used, and anything not
            // above zero becomes 0.
            return currentVersion > 0 ? currentVersion : 0;
        }

        /// <summary>
        /// True when no icon of this kind is set; once any is set, at least one of them must be
        /// valid.
        /// </summary>
        public bool ValidIconsAvailableForKindIfAnySet(PlatformIconKind kind)
        {
            var icons = PlayerSettings.GetPlatformIcons(NamedBuildTarget.Android, kind);
            var iconsSet = PlayerSettings.GetNonEmptyPlatformIconCount(icons) > 0;
            if (iconsSet)
            {
                return PlayerSettings.GetValidPlatformIconCount(icons) > 0;
            }

            return true;
        }
    }
}

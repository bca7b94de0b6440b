/*
 * Loads an Android manifest from text or a file into the manifest object model, edits it, and
 * turns it back into indented XML text. The editing helpers mostly act on activities reported as
 * having a launcher intent, adding categories, meta-data, layout sizes and feature entries to the
 * Manifest object passed in. Those changes reach text only when the owning file is serialized with
 * GetXmlString.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

using Unity.Android.Types;

namespace Unity.Android.Gradle.Manifest
{
    static class AndroidManifestUtils
    {
        /// <summary>
        /// Returns the first launcher activity of the manifest at manifestPath, or null when there
        /// is none; file read and XML errors propagate to the caller.
        /// </summary>
        internal static Activity GetActivityWithLauncherIntent(string manifestPath)
        {
            var manifestRawText = File.ReadAllText(manifestPath);
            var manifest = Parse(manifestRawText);
            var activities = manifest.Manifest.GetActivitiesWithLauncherIntent();

            if (activities.Length == 0)
                return null;

            return activities[0];
        }

        /// <summary>
        /// LoadXml throws XmlException on malformed text before Parser sees anything.
        /// </summary>
        internal static AndroidManifestFile Parse(string text)
        {
            var document = new XmlDocument();
            document.LoadXml(text);
            return Parser.Parse(document);
        }

        /// <summary>
        /// Adds the leanback category to each launcher activity's launcher intent filter. It
        /// returns false without changes when any activity already has that category, even one that
        /// is not a launcher. It also returns false when no launcher activity yields a filter, so
        /// true means at least one category was added.
        /// </summary>
        internal static bool AddLeanbackLauncherActivities(Manifest manifest)
        {
            if (manifest.Application.ActivityList.Any(a => a.IntentFilterList.Any(i => i.CategoryList.Any(c => c.Attributes.Name.Get().Equals("android.intent.category.LEANBACK_LAUNCHER", StringComparison.InvariantCulture)))))
                return false;

            var activities = manifest.GetActivitiesWithLauncherIntent();
            var addedLeanbackCategory = false;
            foreach (var activity in activities)
            {
                var launcherIntentFilter = activity.GetLauncherIntentFilter();
                if (launcherIntentFilter == null)
                {
                    continue;
                }

                var category = new Category();
                category.Attributes.Name.Set("android.intent.category.LEANBACK_LAUNCHER");
                launcherIntentFilter.CategoryList.AddElement(category);
                addedLeanbackCategory = true;
            }

            return addedLeanbackCategory;
        }

        /// <summary>
        /// Adds a notch_support meta-data entry to every launcher activity. The application-level
        /// notch.config entry is added even when there are no launcher activities.
        /// </summary>
        internal static void EnableNotchSupport(Manifest manifest)
        {
            var activities = manifest.GetActivitiesWithLauncherIntent();

            foreach (var activity in activities)
            {
                var metaData = new MetaData();
                metaData.Attributes.Name.Set("notch_support");
                metaData.Attributes.Value.Set("true");
                activity.MetaDataList.AddElement(metaData);
            }
            manifest.Application.AddMetaDataValue("notch.config", "portrait|landscape");
        }

        /// <summary>
        /// Appends a new uses-feature on each call without checking for an existing one, so two
        /// calls leave two entries.
        /// </summary>
        internal static void AddGLESVersion(Manifest manifest, string glesVersion)
        {
            var usesFeature = new UsesFeature();
            usesFeature.Attributes.GlEsVersion.Set(glesVersion);
            manifest.UsesFeatureList.AddElement(usesFeature);
        }

        internal static void AddSupportsGLTexture(Manifest manifest, string name)
        {
            var supportsGlTexture = new SupportsGlTexture();
            supportsGlTexture.Attributes.Name.Set(name);
            manifest.SupportsGlTextureList.AddElement(supportsGlTexture);
        }

        internal static bool SetChromeOSInitialLaunchSize(Manifest manifest, AndroidFullScreenMode fullScreenMode, string orientation)
        {
            if (fullScreenMode != AndroidFullScreenMode.Windowed && fullScreenMode != AndroidFullScreenMode.FullScreenWindow)
            {
                return false;
            }

            var size = "maximize";
            if (fullScreenMode == AndroidFullScreenMode.Windowed)
                size = string.Equals(orientation, OrientationNames.Portrait) ? "phone" : "tablet";

            var activities = manifest.GetActivitiesWithLauncherIntent();
            foreach (var activity in activities)
            {
                activity.AddMetaDataValue("WindowManagerPreference:FreeformWindowSize", "@string/FreeformWindowSize_" + size);
                activity.AddMetaDataValue("WindowManagerPreference:FreeformWindowOrientation", "@string/FreeformWindowOrientation_" + orientation);
            }

            return true;
        }

        /// <summary>
        /// Returns false for a null activity or when all four sizes are zero. Otherwise it replaces
        /// any existing Layout and writes all four values in pixels, so (800, 600, 0, 0) stores a
        /// minimum width and height of 0px.
        /// </summary>
        internal static bool SetFixedWindowSize(Activity activity, int defaultWidth, int defaultHeight, int minimumWidth, int minimumHeight)
        {
            if (activity == null || (defaultHeight == 0 && defaultWidth == 0 && minimumHeight == 0 && minimumWidth == 0))
            {
                return false;
            }

            activity.Layout = new Layout();
            activity.Layout.Attributes.DefaultWidth.Set(defaultWidth, Unit.Px);
            activity.Layout.Attributes.DefaultHeight.Set(defaultHeight, Unit.Px);
            activity.Layout.Attributes.MinWidth.Set(minimumWidth, Unit.Px);
            activity.Layout.Attributes.MinHeight.Set(minimumHeight, Unit.Px);

            return true;
        }

        internal static string GetXmlString(AndroidManifestFile manifestFile)
        {
            var xmlDocument = Serializer.Serialize(manifestFile);
            using (var sw = new StringWriter())
            {
                using (var xmlTextWriter = new XmlTextWriter(sw))
                {
                    xmlTextWriter.Formatting = Formatting.Indented;
                    xmlDocument.WriteTo(xmlTextWriter);
                    // Flush pushes buffered output into the StringWriter before its text is read.
                    xmlTextWriter.Flush();
                    return sw.GetStringBuilder().ToString();
                }
            }
        }

        /// <summary>
        /// Orientation values as the manifest spells them; Portrait is compared exactly in
        /// SetChromeOSInitialLaunchSize.
        /// </summary>
        public static class OrientationNames
        {
            public const string Portrait = "portrait";
            public const string ReversePortrait = "reversePortrait";
            public const string UserPortrait = "userPortrait";
            public const string Landscape = "landscape";
            public const string ReverseLandscape = "reverseLandscape";
            public const string UserLandscape = "userLandscape";
            public const string FullUser = "fullUser";
            public const string Unspecified = "unspecified";
        }

        /// <summary>
        /// Configuration change names as written in the manifest's configChanges attribute.
        /// </summary>
        public static readonly string[] AndroidConfigChanges = new string[]
        {
            "mcc",
            "mnc",
            "locale",
            "touchscreen",
            "keyboard",
            "keyboardHidden",
            "navigation",
            "orientation",
            "screenLayout",
            "uiMode",
            "screenSize",
            "smallestScreenSize",
            "fontScale",
            "layoutDirection"
        };
    }
}

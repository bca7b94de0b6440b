/*
 * The project's own upgrader of old custom Gradle templates, which no part holds, written from its
 * caller (CheckPrerequisites): it tells whether a template still uses a format the build no longer
 * takes and rewrites it. A main template applying the application plugin becomes a library; the
 * removed useProguard setting goes; the noCompress list of aaptOptions takes the built-in list plus
 * the streaming assets, which gradle.properties declares as unityStreamingAssets.
 */
using System.Text.RegularExpressions;

namespace UnityEditor.Android
{
    internal static class GradleTemplateUpdater
    {
        const string k_NoCompress = "noCompress = **BUILTIN_NOCOMPRESS** + unityStreamingAssets.tokenize(', ')";
        const string k_StreamingAssetsProperty = "unityStreamingAssets=.unity3d**STREAMING_ASSETS**";

        static readonly Regex s_ApplicationPlugin = new Regex(@"(apply\s+plugin\s*:\s*|id\s*\(?\s*)(['""])com\.android\.application\2");
        static readonly Regex s_ApplicationId = new Regex(@"^[ \t]*applicationId\b.*\r?\n", RegexOptions.Multiline);
        static readonly Regex s_UseProguard = new Regex(@"^[ \t]*useProguard\b.*\r?\n?", RegexOptions.Multiline);
        static readonly Regex s_NoCompress = new Regex(@"noCompress\s*(=\s*)?\[[^\]]*\]");

        public static bool UpdateToLibraryNeeded(string content) => s_ApplicationPlugin.IsMatch(content);

        /// <summary>The library plugin in place of the application plugin; a library has no applicationId.</summary>
        public static string UpdateGradleTemplateToLibrary(string content) =>
            s_ApplicationId.Replace(s_ApplicationPlugin.Replace(content, m => m.Groups[1].Value + m.Groups[2].Value + "com.android.library" + m.Groups[2].Value), "");

        public static bool UpdateToControlProguardInPropertiesNeeded(string content) => s_UseProguard.IsMatch(content);

        public static string RemoveUseProguardFromTemplate(string content) => s_UseProguard.Replace(content, "");

        /// <summary>A build file with a noCompress list, or a properties file, that does not name the streaming assets.</summary>
        public static bool UpdateCompressionSettingsNeeded(string content) =>
            !content.Contains("unityStreamingAssets") && (content.Contains("noCompress") || content.Contains("org.gradle."));

        /// <summary>Only one plain noCompress list can be rewritten safely.</summary>
        public static bool CanUpdateMainGradleCompressionSettings(string content) => s_NoCompress.Matches(content).Count == 1;
        public static bool CanUpdateLauncherGradleCompressionSettings(string content) => CanUpdateMainGradleCompressionSettings(content);

        public static string UpdateMainGradleCompressionSettings(string content) => s_NoCompress.Replace(content, k_NoCompress);
        public static string UpdateLauncherGradleCompressionSettings(string content) => UpdateMainGradleCompressionSettings(content);

        public static string AddStreamableAssetsConstant(string content) =>
            content.TrimEnd('\r', '\n') + "\n" + k_StreamingAssetsProperty + "\n";
    }
}

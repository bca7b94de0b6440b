/*
 * Holds the generated Android project files that modifier callbacks read and replace. There are
 * seven fixed files behind null-checked properties, plus four dictionaries of extra files keyed by
 * path. Each fixed getter passes its backing field through ValidateNotNull, which throws a
 * MemberAccessException naming a player setting from MapTemplateSettingName when the field is
 * null. The Set methods only replace entries whose path key is already present, so extra files
 * must be in the dictionaries before a callback can set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Android.Gradle;
using Unity.Android.Gradle.Manifest;

namespace UnityEditor.Android
{
    /// <summary>
    /// Holder class for all the Android project files used in the build process.
    /// These file objects can be edited and saved freely in Android build process.
    /// </summary>
    public class AndroidProjectFiles
    {
        AndroidManifestFile m_LauncherManifest;
        AndroidManifestFile m_UnityLibraryManifest;
        ModuleBuildGradleFile m_LauncherBuildGradle;
        ModuleBuildGradleFile m_UnityLibraryBuildGradle;
        ProjectLevelBuildGradleFile m_ProjectLevelBuildGradle;
        GradleSettingsFile m_GradleSettings;
        GradlePropertiesFile m_GradleProperties;

        /// <summary>
        /// Keyed by file path; the Set methods below replace values here but never add a new key.
        /// </summary>
        internal Dictionary<string, AndroidManifestFile> AdditionalManifestsDictionary { get; } =
            new Dictionary<string, AndroidManifestFile>();

        internal Dictionary<string, ModuleBuildGradleFile> AdditionalBuildGradleFilesDictionary { get; } =
            new Dictionary<string, ModuleBuildGradleFile>();

        internal Dictionary<string, GradleSettingsFile> AdditionalGradleSettingsDictionary { get; } =
            new Dictionary<string, GradleSettingsFile>();

        internal Dictionary<string, GradlePropertiesFile> AdditionalGradlePropertiesDictionary { get; } =
            new Dictionary<string, GradlePropertiesFile>();

        /// <summary>
        /// The only fixed file with a public setter, so a modifier can swap the whole launcher
        /// manifest; assigning null makes every later read of this getter throw.
        /// </summary>
        public AndroidManifestFile LauncherManifest
        {
            get => ValidateNotNull(m_LauncherManifest, nameof(LauncherManifest));
            set => m_LauncherManifest = value;
        }

        public AndroidManifestFile UnityLibraryManifest
        {
            get => ValidateNotNull(m_UnityLibraryManifest, nameof(UnityLibraryManifest));
            internal set => m_UnityLibraryManifest = value;
        }

        public ModuleBuildGradleFile LauncherBuildGradle
        {
            get => ValidateNotNull(m_LauncherBuildGradle, nameof(LauncherBuildGradle));
            internal set => m_LauncherBuildGradle = value;
        }

        public ModuleBuildGradleFile UnityLibraryBuildGradle
        {
            get => ValidateNotNull(m_UnityLibraryBuildGradle, nameof(UnityLibraryBuildGradle));
            internal set => m_UnityLibraryBuildGradle = value;
        }

        public ProjectLevelBuildGradleFile ProjectLevelBuildGradle
        {
            get => ValidateNotNull(m_ProjectLevelBuildGradle, nameof(ProjectLevelBuildGradle));
            internal set => m_ProjectLevelBuildGradle = value;
        }

        public GradleSettingsFile GradleSettings
        {
            get => ValidateNotNull(m_GradleSettings, nameof(GradleSettings));
            internal set => m_GradleSettings = value;
        }

        public GradlePropertiesFile GradleProperties
        {
            get => ValidateNotNull(m_GradleProperties, nameof(GradleProperties));
            internal set => m_GradleProperties = value;
        }

        /// <summary>
        /// Unlike the file properties above, this is returned without a null check, so it stays
        /// null until internal code assigns it.
        /// </summary>
        public IReadOnlyDictionary<string, ModuleBuildGradleFile> AdditionalLibrariesBuildGradleFiles { get; internal set; }

        /// <summary>
        /// Throws ArgumentException unless path is already a key; the All call scans every key with
        /// ordinal, case-sensitive string inequality, and a null manifest is stored as given.
        /// </summary>
        public void SetManifestFile(string path, AndroidManifestFile manifest)
        {
            if (AdditionalManifestsDictionary.All(f => f.Key != path))
                throw new ArgumentException("Additional Android Manifest file was not declared in the Setup: " + path);
            AdditionalManifestsDictionary[path] = manifest;
        }

        /// <summary>
        /// Same rule as SetManifestFile: the path must already be a key, or ArgumentException is
        /// thrown before anything is stored.
        /// </summary>
        public void SetBuildGradleFile(string path, ModuleBuildGradleFile buildGradle)
        {
            if (AdditionalBuildGradleFilesDictionary.All(f => f.Key != path))
                throw new ArgumentException("Additional Android Build Gradle file was not declared in the Setup: " + path);
            AdditionalBuildGradleFilesDictionary[path] = buildGradle;
        }

        public void SetGradleSettingsFile(string path, GradleSettingsFile gradleSettings)
        {
            if (AdditionalGradleSettingsDictionary.All(f => f.Key != path))
                throw new ArgumentException("Additional Android Gradle Settings file was not declared in the Setup: " + path);
            AdditionalGradleSettingsDictionary[path] = gradleSettings;
        }

        /// <summary>
        /// Same declared-path rule as the other Set methods, applied to the properties dictionary
        /// only.
        /// </summary>
        public void SetGradlePropertiesFile(string path, GradlePropertiesFile gradleProperties)
        {
            if (AdditionalGradlePropertiesDictionary.All(f => f.Key != path))
                throw new ArgumentException("Additional Android Gradle Properties file was not declared in the Setup: " + path);
            AdditionalGradlePropertiesDictionary[path] = gradleProperties;
        }

        /// <summary>
        /// Turns a missing file into a MemberAccessException whose message names the player setting
        /// to turn off; for example, a null m_GradleProperties yields a message pointing to "Custom
        /// Gradle Properties Template".
        /// </summary>
        static T ValidateNotNull<T>(T file, string name)
        {
            if (file == null)
                throw new MemberAccessException($"Cannot access property {name} because template is used for the underlying file. Remove {MapTemplateSettingName(name)} template in the player settings to use this property.");
            return file;
        }

        /// <summary>
        /// Maps a property name to the quoted label of its player setting; any name not listed
        /// falls through to default and is returned unchanged.
        /// </summary>
        static string MapTemplateSettingName(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(LauncherManifest): return "\"Custom Launcher Manifest\"";
                case nameof(UnityLibraryManifest): return "\"Custom Main Manifest\"";
                case nameof(UnityLibraryBuildGradle): return "\"Custom Main Gradle Template\"";
                case nameof(LauncherBuildGradle): return "\"Custom Launcher Gradle Template\"";
                case nameof(ProjectLevelBuildGradle): return "\"Custom Base Gradle Template\"";
                case nameof(GradleProperties): return "\"Custom Gradle Properties Template\"";
                case nameof(GradleSettings): return "\"Custom Gradle Settings Template\"";
                default: return propertyName;
            }
        }
    }
}

/*
 * Defines the extension point for changing the generated Android project: a subclass overrides
 * OnModifyAndroidProjectFiles and may return from Setup a context that lists extra dependencies
 * and extra files. The context's AdditionalOutputs keeps one list of paths per file kind:
 * manifests, build.gradle, settings and properties. OutputFiles merges them into one set of
 * distinct paths. Each Add method rejects a path already listed for the same kind, but the same
 * path may be added under different kinds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor.Build;

namespace UnityEditor.Android
{
    /// <summary>
    /// Extendable pipeline for modifying native Android project after its' been generated but before compiled by the Android Build System.
    /// Use these extensions to edit or replace any Unity generated file for Android build.
    /// </summary>
    public abstract class AndroidProjectFilesModifier : IOrderedCallback
    {
        /// <summary>
        /// Callback for when the builder is ready to pass Android project files
        /// </summary>
        /// <param name="projectFiles">Android project files inside Gradle project.</param>
        public abstract void OnModifyAndroidProjectFiles(AndroidProjectFiles projectFiles);

        /// <summary>
        /// Callback order for this extension. Default is 0.
        /// </summary>
        public virtual int callbackOrder => 0;

        /// <summary>
        /// Optional override for <see cref="Setup"></see>.
        /// Optional method to setup additional files added or editable by <see cref="OnModifyAndroidProjectFiles"></see>.
        /// If not overridden, modifier will not be able to create any new files, and modify only existing ones.
        /// </summary>
        /// <returns>New context if Additional Android files needs to be added to the project before triggering the Build process.</returns>
        public virtual AndroidProjectFilesModifierContext Setup() => null;
    }

    /// <summary>
    /// Modifier context define what additional input\output or dependencies are required to perform <see cref="AndroidProjectFilesModifier.OnModifyAndroidProjectFiles"/>
    /// Only relative paths are allowed.
    /// </summary>
    public class AndroidProjectFilesModifierContext
    {
        /// <summary>
        /// Defines Android Build dependencies that must be acquired before
        /// starting the Android Build process.
        /// </summary>
        public AdditionalDependencies Dependencies { get; internal set; } = new AdditionalDependencies();

        /// <summary>
        /// Define additional files that has to be created before calling <see cref="AndroidProjectFilesModifier.OnModifyAndroidProjectFiles"/> method. Only relative paths are allowed.
        /// </summary>
        public AdditionalOutputs Outputs { get; internal set; } = new AdditionalOutputs();

        public class AdditionalDependencies
        {
            /// <summary>
            /// Left null unless the modifier assigns it; nothing in this class checks the entries.
            /// </summary>
            public string[] DependencyFiles { get; set; }
            /// <summary>
            /// Also null by default, and the strings are stored without any format check.
            /// </summary>
            public string[] DependencyFilesAsGUIDs { get; set; }
        }

        public class AdditionalOutputs
        {
            /// <summary>
            /// One list per file kind; a path is unique within its own list but may appear in
            /// several lists.
            /// </summary>
            internal List<string> AdditionalManifests { get; } = new List<string>();
            internal List<string> AdditionalBuildGradleFiles { get; } = new List<string>();
            internal List<string> AdditionalGradleSettings { get; } = new List<string>();
            internal List<string> AdditionalGradleProperties { get; } = new List<string>();

            /// <summary>
            /// Built fresh on every read, so an array taken earlier does not reflect paths added
            /// afterwards.
            /// </summary>
            internal string[] OutputFiles
            {
                get
                {
                    // The HashSet drops paths listed under more than one kind, so a path added
                    // both as a manifest and as a settings file appears once; the order of the
                    // resulting array is not guaranteed.
                    var ret = new HashSet<string>();
                    ret.UnionWith(AdditionalManifests);
                    ret.UnionWith(AdditionalBuildGradleFiles);
                    ret.UnionWith(AdditionalGradleSettings);
                    ret.UnionWith(AdditionalGradleProperties);

                    return ret.ToArray();
                }
            }

            /// <summary>
            /// Throws ArgumentException on an exact repeat of path; List.Contains compares strings
            /// case-sensitively, so paths differing only in case or separators are both added.
            /// </summary>
            public void AddManifestFile(string path)
            {
                if (AdditionalManifests.Contains(path))
                    throw new System.ArgumentException("Additional Android Manifest file already exists: " + path);
                AdditionalManifests.Add(path);
            }

            /// <summary>
            /// Same duplicate rule as AddManifestFile, checked only against other build.gradle
            /// paths.
            /// </summary>
            public void AddBuildGradleFile(string path)
            {
                if (AdditionalBuildGradleFiles.Contains(path))
                    throw new System.ArgumentException("Additional Android Build Gradle file already exists: " + path);
                AdditionalBuildGradleFiles.Add(path);
            }

            /// <summary>
            /// Duplicates are checked only within the settings list, not against the other three
            /// kinds.
            /// </summary>
            public void AddGradleSettingsFile(string path)
            {
                if (AdditionalGradleSettings.Contains(path))
                    throw new System.ArgumentException("Additional Android Gradle Settings file already exists: " + path);
                AdditionalGradleSettings.Add(path);
            }

            /// <summary>
            /// Same per-kind duplicate check, here against the properties list alone.
            /// </summary>
            public void AddGradlePropertiesFile(string path)
            {
                if (AdditionalGradleProperties.Contains(path))
                    throw new System.ArgumentException("Additional Android Gradle Properties file already exists: " + path);
                AdditionalGradleProperties.Add(path);
            }
        }
    }
}

/*
 * Values of the repositoriesMode property in dependencyResolutionManagement. Each member renders
 * through its Description as the Gradle RepositoriesMode constant, for example PreferSettings as
 * RepositoriesMode.PREFER_SETTINGS. The zero member stands for unset, which PropertyEnum refuses
 * to store.
 */
using System.ComponentModel;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// How repositories declared in settings relate to those declared in projects.
    /// </summary>
    public enum RepositoriesMode
    {
        /// <summary>
        /// No mode; reserved as the unset value.
        /// </summary>
        [Description("null")]
        None = 0,

        /// <summary>
        /// Project repositories override the settings repositories.
        /// </summary>
        [Description("RepositoriesMode.PREFER_PROJECT")]
        PreferProject,

        /// <summary>
        /// Settings repositories are used and project repositories are ignored.
        /// </summary>
        [Description("RepositoriesMode.PREFER_SETTINGS")]
        PreferSettings,

        /// <summary>
        /// A repository declared in a project fails the build.
        /// </summary>
        [Description("RepositoriesMode.FAIL_ON_PROJECT_REPOS")]
        FailOnProjectRepos
    }
}

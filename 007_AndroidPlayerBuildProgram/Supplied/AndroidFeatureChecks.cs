/*
 * Supplied: the program calls this class, which the repository does not have. It is written from
 * its callers: the features the Android program asks the feature validator about.
 */
using System.Linq;
using PlayerBuildProgramLibrary;

namespace AndroidPlayerBuildProgram
{
    class AndroidFeatureChecks : FeatureChecks
    {
        static readonly string[] ProjectFileProperties =
        {
            "ProjectLevelBuildGradle", "UnityLibraryBuildGradle", "LauncherBuildGradle", "UnityLibraryManifest",
            "LauncherManifest", "GradleProperties", "GradleSettings",
        };

        public override string[] Features { get; } = new[]
            {
                "UnityEngine.Android.AndroidGame::SetGameState", "UnityEngine.Android.AndroidGame::get_GameMode",
                "UnityEngine.Android.DiagnosticsReporting::CallReportFullyDrawn",
            }
            .Concat(ProjectFileProperties.Select(p => $"UnityEditor.Android.AndroidProjectFiles::get_{p}"))
            .ToArray();
    }
}

/*
 * Supplied: the program calls this class, which the repository does not have. It is written from
 * its callers: it sets up the launcher and library manifests under the artifacts' manifest folder,
 * at the paths the project-files callback (AndroidProjectFileArgs) reads them from. This version
 * places the manifest templates there as they are.
 */
using System.Collections.Generic;
using AndroidPlayerBuildProgram.Data;
using NiceIO;
using PlayerBuildProgramLibrary;
using PlayerBuildProgramLibrary.Data;

namespace AndroidPlayerBuildProgram
{
    static class GenerateManifests
    {
        public static IEnumerable<NPath> Setup(
            NPath manifestArtifacts,
            NPath gradleProjectPath,
            PlayerBuildConfig playerBuildConfig,
            AndroidPlayerBuildConfiguration androidConfig,
            AndroidManifestConfiguration manifestConfig,
            List<NPath> featuresCheckedList)
        {
            yield return FilesHelper.SetupCopyFile(manifestArtifacts.Combine(manifestConfig.LauncherManifestPath), manifestConfig.LauncherManifestTemplatePath);
            yield return FilesHelper.SetupCopyFile(manifestArtifacts.Combine(manifestConfig.LibraryManifestPath), manifestConfig.LibraryManifestTemplatePath);
        }
    }
}

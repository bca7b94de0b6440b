/*
 * The argument of the editor callback that modifies the generated Android project files. Paths
 * are relative to the Gradle project, except ProjectPath and ArtifactsPath.
 */
using Unity.Android.Types;

namespace AndroidPlayerBuildProgram.Data
{
    public partial class AndroidProjectFileArgs
    {
        public string ProjectPath { get; set; }
        public string ArtifactsPath { get; set; }
        public string LauncherManifestPath { get; set; }
        public string LibraryManifestPath { get; set; }
        public string LauncherBuildGradlePath { get; set; }
        public string LibraryBuildGradlePath { get; set; }
        public string ProjectLevelBuildGradlePath { get; set; }
        public string GradlePropertiesPath { get; set; }
        public string GradleSettingsPath { get; set; }
        public string UnityProguardPath { get; set; }
        public string UserProguardPath { get; set; }
        public string LocalPropertiesPath { get; set; }
        public string[] AdditionalLibrariesBuildGradlePaths { get; set; }
        public AdditionalUserOutputs AdditionalUserOutputs { get; set; }
    }
}

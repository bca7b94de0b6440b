/*
 * What the manifests of the launcher and library modules are made from: their templates, where
 * they go in the Gradle project, and the settings the build program reads while setting up.
 */
namespace AndroidPlayerBuildProgram.Data
{
    public partial class AndroidManifestConfiguration
    {
        public string LauncherManifestTemplatePath { get; set; }
        public string LibraryManifestTemplatePath { get; set; }
        /// <summary>Relative to the Gradle project.</summary>
        public string LauncherManifestPath { get; set; }
        /// <summary>Relative to the Gradle project.</summary>
        public string LibraryManifestPath { get; set; }
        public bool LauncherManifestTemplateUsed { get; set; }
        public bool LibraryManifestCustomTemplateUsed { get; set; }
        public int TargetSDKVersion { get; set; }
        public bool TVCompatibility { get; set; }
        public bool BannerEnabled { get; set; }
        public bool RenderOutsideSafeArea { get; set; }
    }
}

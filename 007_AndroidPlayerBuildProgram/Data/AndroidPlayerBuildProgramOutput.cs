/*
 * What the Android player build program hands back to the editor.
 */
namespace AndroidPlayerBuildProgram.Data
{
    public partial class AndroidProjectConfigurationAnalytics
    {
        public bool AndroidProjectFilesModifierCallbackUsed { get; set; }
        public string[] FilesModifiedWithAPI { get; set; }
        public string[] TemplatesInUse { get; set; }
        public bool PostGenerateGradleCallbackUsed { get; set; }
    }

    public partial class AndroidPlayerBuildProgramOutput
    {
        public string GradleProjectDir { get; set; }
        public string PlayerManagedAssembliesDir { get; set; }
        /// <summary>Null unless the player is split with an obb.</summary>
        public string Obb { get; set; }
        public string SymbolsPackage { get; set; }
        public string Il2CppBackupFolder { get; set; }
        public string[] UsedFeatures { get; set; }
        public AndroidProjectConfigurationAnalytics ProjectConfigurationAnalytics { get; set; }
    }
}

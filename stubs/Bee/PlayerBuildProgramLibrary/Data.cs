// Stand-in for the build system's library (PlayerBuildProgramLibrary.Data): the input data every
// player build program gets from the editor.
namespace PlayerBuildProgramLibrary.Data
{
    public partial class ServicesData
    {
        public bool EnableCrashReporting;
    }

    public partial class PlayerBuildConfig
    {
        /// <summary>Where the player is built to (for an exported project, its folder).</summary>
        public string DestinationPath;
        public string StagingArea;
        public string PlayerPackage;
        public string ProductName;
        public bool Development;
        public bool GenerateIdeProject;
        public bool InstallIntoBuildsFolder;
        public ServicesData Services = new ServicesData();
    }

    public partial class Plugin
    {
        public string AssetPath;
        /// <summary>Relative to the player's plugin folder.</summary>
        public string DestinationPath;
        public string Architecture;
    }

    public partial class PluginsData
    {
        public Plugin[] Plugins = new Plugin[0];
    }

    public partial class LinkerConfig
    {
        public bool PerformEngineStripping;
    }

    /// <summary>Present in the input data only for IL2CPP builds.</summary>
    public partial class Il2CppConfig
    {
        public bool GenerateUsymFile;
    }

    public partial class EditorConfig
    {
        public string Il2CppDir;
    }
}

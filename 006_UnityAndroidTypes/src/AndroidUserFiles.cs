/*
 * The files the user's project-file modifiers add to the Gradle project: extra outputs they
 * create, extra inputs they read, and files and folders copied in from the game project.
 */
namespace Unity.Android.Types
{
    public class AdditionalUserOutputs
    {
        public string[] AdditionalManifests { get; set; } = new string[0];
        public string[] AdditionalBuildGradleFiles { get; set; } = new string[0];
        public string[] AdditionalGradleSettings { get; set; } = new string[0];
        public string[] AdditionalGradleProperties { get; set; } = new string[0];
    }

    public class UserFileToCopy
    {
        /// <summary>Relative to the game project, unless absolute.</summary>
        public string SourceFile { get; set; }
        /// <summary>Relative to the Gradle project.</summary>
        public string DestinationFile { get; set; }
    }

    public class UserDirectoryToCopy
    {
        public string SourceDirectory { get; set; }
        public string DestinationDirectory { get; set; }
        /// <summary>Regular expressions on the full path; null means no filter.</summary>
        public string IncludePattern { get; set; }
        public string ExcludePattern { get; set; }
    }

    public class UserCopyData
    {
        public UserFileToCopy[] FilesToCopy { get; set; } = new UserFileToCopy[0];
        public UserDirectoryToCopy[] DirectoriesToCopy { get; set; } = new UserDirectoryToCopy[0];
    }
}

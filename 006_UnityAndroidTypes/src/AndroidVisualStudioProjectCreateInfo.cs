/*
 * Carries the names and paths used to generate a Visual Studio project around the Gradle project:
 * dependency and product names, Gradle version and templates, jar path and relative project path.
 */
namespace Unity.Android.Types
{
    public class AndroidVisualStudioProjectCreateInfo
    {
        public string UnityPlayerDependencyProjectName { get; set; }
        public string SafeProductName { get; set; }
        public string GradleVersion { get; set; }
        public string GradleTemplates { get; set; }
        public string ClassesJarPath { get; set; }
        public string GradleProjectRelativePath { get; set; }
    }
}

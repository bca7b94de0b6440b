/*
 * Describes where the Gradle tool lives. A single lazily created instance supplies its preference
 * keys and a default directory under the Android build tools folder. A directory is accepted only
 * if the base checks pass and its lib folder holds exactly one gradle-launcher jar.
 */
namespace UnityEditor.Android
{
    internal class AndroidGradleRoot : AndroidRoot
    {
        private static AndroidGradleRoot s_Instance = null;

        public override string Name { get { return "Android Gradle"; } }
        public override string ShortName { get { return "Gradle"; } }
        protected override string EmbeddedPreferenceKey { get { return "GradleUseEmbedded"; } }
        protected override string DirectoryPreferenceKey { get { return "GradlePath"; } }
        protected override string EnvironmentVarName { get { return null; } }

        public static AndroidGradleRoot GetInstance()
        {
            // Creates the instance on the first call and returns that same instance afterwards.
            return s_Instance ?? (s_Instance = new AndroidGradleRoot());
        }

        private AndroidGradleRoot() : base()
        {
        }

        internal override string GetDefaultDirectory()
        {
            // The default is the Android build tools directory plus the lowercased short name,
            // "gradle", converted to the OS path form.
            return ConvertToOSPath(Utils.Paths.Combine(BuildPipeline.GetBuildToolsDirectory(BuildTarget.Android), ShortName.ToLower()));
        }

        protected override string GuessDirectory()
        {
            return null;
        }

        public override string ValidateWithErrorMessage(string directory)
        {
            // Base validation runs first, and its error is returned as is before the
            // Gradle-specific check.
            string error = base.ValidateWithErrorMessage(directory);
            if (!string.IsNullOrEmpty(error))
                return error;

            string path = GetGradleLaunchJarPath(directory);
            if (string.IsNullOrEmpty(path))
                return string.Format("Unable to detect {0} in the selected directory.", ShortName);

            return null;
        }

        internal static string GetGradleLaunchJarPath(string directory)
        {
            var libDirectory = Utils.Paths.Combine(directory, "lib");
            var paths = AndroidFileLocator.Find(System.IO.Path.Combine(libDirectory, "gradle-launcher-*.jar"));
            // Both zero and several matching jars give null, so an ambiguous lib folder fails
            // validation just like an empty one.
            if (paths.Length == 1)
                return paths[0];

            return null;
        }
    }
}

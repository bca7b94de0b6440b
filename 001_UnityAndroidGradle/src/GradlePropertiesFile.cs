/*
 * Models a properties file with six fixed keys, such as org.gradle.jvmargs, each registered as a
 * default element and written with AssignType.Equals. A copy clones the same six properties from
 * its source, and GradleUtils.SetCopiedDependencies runs on it only after every element has been
 * copied.
 */
namespace Unity.Android.Gradle
{
    public sealed class GradlePropertiesFile : BaseGradleFile
    {
        public Property<string> JvmArgs { get; }
        public PropertyBoolean Parallel { get; }
        public Property<string> UnityStreamingAssets { get; }
        public PropertyString UnityRootPath { get; }
        public PropertyString UnityProjectPath { get; }
        public PropertyBoolean EnableUncompressedNativeLibs { get; }
        
        public GradlePropertiesFile()
        {
            JvmArgs = InitDefaultElement(new Property<string>("org.gradle.jvmargs", AssignType.Equals));
            Parallel = InitDefaultElement(new PropertyBoolean("org.gradle.parallel", AssignType.Equals));
            UnityStreamingAssets = InitDefaultElement(new Property<string>("unityStreamingAssets", AssignType.Equals));
            UnityRootPath = InitDefaultElement(new PropertyString("unityRootPath", AssignType.Equals));
            UnityProjectPath = InitDefaultElement(new PropertyString("unityProjectPath", AssignType.Equals));
            EnableUncompressedNativeLibs = InitDefaultElement(new PropertyBoolean("android.bundle.enableUncompressedNativeLibs", AssignType.Equals));
        }

        /// <summary>
        /// Each default element is cloned in the same order in which the public constructor
        /// registers it.
        /// </summary>
        private GradlePropertiesFile(GradlePropertiesFile gradlePropertiesFile) : base(gradlePropertiesFile)
        {
            JvmArgs = CloneDefaultElement(gradlePropertiesFile.JvmArgs);
            Parallel = CloneDefaultElement(gradlePropertiesFile.Parallel);
            UnityStreamingAssets = CloneDefaultElement(gradlePropertiesFile.UnityStreamingAssets);
            UnityRootPath = CloneDefaultElement(gradlePropertiesFile.UnityRootPath);
            UnityProjectPath = CloneDefaultElement(gradlePropertiesFile.UnityProjectPath);
            EnableUncompressedNativeLibs = CloneDefaultElement(gradlePropertiesFile.EnableUncompressedNativeLibs);
        }

        internal override BaseElement Clone()
        {
            var clone = new GradlePropertiesFile(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }
}

/*
 * Models a local properties file with the SDK, CMake and NDK symlink directory keys, written with
 * AssignType.None rather than Equals.
 */
namespace Unity.Android.Gradle
{
    public class LocalPropertiesFile : BaseGradleFile
    {
        public Property<string> SdkDir { get; }
        public Property<string> CMakeDir { get; }
        public Property<string> NdkSymlinkDir { get; }

        public LocalPropertiesFile()
        {
            SdkDir = InitDefaultElement(new Property<string>("sdk.dir", AssignType.None));
            CMakeDir = InitDefaultElement(new Property<string>("cmake.dir", AssignType.None));
            NdkSymlinkDir = InitDefaultElement(new Property<string>("ndk.symlinkdir", AssignType.None));
        }
        
        /// <summary>
        /// Copies follow the same pattern as the other files: the three defaults are cloned here,
        /// and Clone then restores the dependencies.
        /// </summary>
        private LocalPropertiesFile(LocalPropertiesFile localPropertiesFile) : base(localPropertiesFile)
        {
            SdkDir = CloneDefaultElement(localPropertiesFile.SdkDir);
            CMakeDir = CloneDefaultElement(localPropertiesFile.CMakeDir);
            NdkSymlinkDir = CloneDefaultElement(localPropertiesFile.NdkSymlinkDir);
        }

        internal override BaseElement Clone()
        {
            var clone = new LocalPropertiesFile(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }
}

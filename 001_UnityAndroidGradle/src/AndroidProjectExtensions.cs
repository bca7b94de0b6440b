/*
 * Lists file extensions, each with its leading dot, for Android library folders, plugins,
 * archives, sources, native libraries and .unityexp. They are static readonly rather than const,
 * so they are read at run time.
 */
namespace Unity.Android.Gradle
{
    public class AndroidProjectExtensions
    {
        public static readonly string AndroidLibrary = ".androidlib";
        public static readonly string Plugin = ".plugin";
        public static readonly string AAR = ".aar";
        public static readonly string Jar = ".jar";
        public static readonly string Kotlin = ".kt";
        public static readonly string Java = ".java";
        public static readonly string SharedLibrary = ".so";
        public static readonly string StaticLibrary = ".a";
        public static readonly string UnityExp = ".unityexp";
    }
}

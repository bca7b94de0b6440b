/*
 * Pairs a source file path with its package name.
 */
namespace Unity.Android.Types
{
    public class AndroidSourceFile
    {
        public string Path { get; set; }
        public string PackageName { get; set; }
    }
}

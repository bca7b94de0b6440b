// Stand-in for the build system's library (Bee.BuildTools): how an entry of a zip archive is stored.
namespace Bee.BuildTools
{
    public static class ZipArchiveContents
    {
        public enum Compression
        {
            Store,
            Deflate,
        }
    }
}

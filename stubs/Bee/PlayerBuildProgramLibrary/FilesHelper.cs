// Stand-in for the build system's library (PlayerBuildProgramLibrary): helpers that set up file
// copies, and the lookup of files that an earlier run of the actions may have produced.
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.Core;
using NiceIO;

namespace PlayerBuildProgramLibrary
{
    public static class FilesHelper
    {
        public static NPath SetupCopyFile(NPath destination, NPath source) => Backend.Current.SetupCopyFile(destination, source);

        /// <summary>
        /// Copies each file found now under <paramref name="sourceDirectory"/> (none when it does
        /// not exist) to the same relative path under <paramref name="destinationDirectory"/>.
        /// </summary>
        public static IEnumerable<NPath> SetupCopyOfExistingFilesInDirectory(NPath destinationDirectory, NPath sourceDirectory, Func<NPath, bool> filter = null)
        {
            if (!sourceDirectory.DirectoryExists())
                return Array.Empty<NPath>();
            return sourceDirectory.Files(true)
                .Where(f => filter == null || filter(f))
                .Select(f => SetupCopyFile(destinationDirectory.Combine(f.RelativeTo(sourceDirectory)), f))
                .ToList();
        }

        /// <summary>
        /// Like SetupCopyOfExistingFilesInDirectory, for a folder that actions fill: what they
        /// wrote in an earlier run is copied.
        /// </summary>
        public static IEnumerable<NPath> SetupCopyOfGeneratedFilesInDirectory(NPath destinationDirectory, NPath sourceDirectory) =>
            SetupCopyOfExistingFilesInDirectory(destinationDirectory, sourceDirectory);

        /// <summary>
        /// The files matching <paramref name="pattern"/> in <paramref name="directory"/>, or, while
        /// there are none, the single path <paramref name="directory"/>/<paramref name="dummyName"/>,
        /// which does not exist: whatever depends on it waits until the files are there.
        /// </summary>
        public static NPath[] FilesIfNotEmptyOrDummy(NPath directory, bool recurse, string pattern, string dummyName)
        {
            var files = directory.DirectoryExists() ? directory.Files(pattern, recurse) : Array.Empty<NPath>();
            return files.Length > 0
                ? files.OrderBy(f => f.ToString(), StringComparer.Ordinal).ToArray()
                : new[] { directory.Combine(dummyName) };
        }
    }

    /// <summary>
    /// Resolves asset and package paths. Paths are taken relative to the working directory, the
    /// game project's folder, where its Packages folder is.
    /// </summary>
    public static class Packages
    {
        public static NPath Resolve(string path) => new NPath(path);
    }
}

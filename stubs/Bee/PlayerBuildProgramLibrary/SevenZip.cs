// Stand-in for the build system's library (PlayerBuildProgramLibrary): archiving files. The
// archive is written with System.IO.Compression; entries are named by their path relative to the
// source folder.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Bee.BuildTools;
using Bee.Core;
using NiceIO;

namespace PlayerBuildProgramLibrary
{
    public static class SevenZip
    {
        public enum CompressionFormat
        {
            Zip,
        }

        public class Arguments
        {
            public string SourceDirectory;
            public string Archive;
            public string[] Deflated;
            public string[] Stored;
        }

        public static NPath Setup(PlayerBuildProgramBase program, NPath sourceDirectory, CompressionFormat format, NPath archive, IEnumerable<NPath> inputs) =>
            SetupWithUncompressedInputs(program, sourceDirectory, format, archive, inputs, Enumerable.Empty<NPath>());

        /// <summary>The <paramref name="deflated"/> files are compressed, the <paramref name="stored"/> ones stored as they are.</summary>
        public static NPath SetupWithUncompressedInputs(PlayerBuildProgramBase program, NPath sourceDirectory, CompressionFormat format, NPath archive, IEnumerable<NPath> deflated, IEnumerable<NPath> stored)
        {
            var deflatedFiles = deflated.ToArray();
            var storedFiles = stored.ToArray();
            Backend.Current.AddCSharpAction(
                $"Archive {archive}",
                new[] { archive },
                deflatedFiles.Concat(storedFiles).ToArray(),
                Run,
                new Arguments
                {
                    SourceDirectory = sourceDirectory.ToString(),
                    Archive = archive.ToString(),
                    Deflated = deflatedFiles.Select(f => f.ToString()).ToArray(),
                    Stored = storedFiles.Select(f => f.ToString()).ToArray(),
                });
            return archive;
        }

        static void Run(CSharpActionContext context, Arguments arguments)
        {
            using var zip = ZipFile.Open(arguments.Archive, ZipArchiveMode.Create);
            void Add(string file, ZipArchiveContents.Compression compression) =>
                zip.CreateEntryFromFile(file, new NPath(file).RelativeTo(arguments.SourceDirectory).ToString(),
                    compression == ZipArchiveContents.Compression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
            foreach (var file in arguments.Deflated)
                Add(file, ZipArchiveContents.Compression.Deflate);
            foreach (var file in arguments.Stored)
                Add(file, ZipArchiveContents.Compression.Store);
        }
    }
}

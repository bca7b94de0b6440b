/*
 * Copies a source file into a target directory, cutting it into numbered pieces of at most 1 MiB
 * when it reaches that size. Setup registers Run as a build action with no fixed target files but
 * allows any output inside the target directory, because the number of pieces depends on the file
 * size. Run first removes earlier output for the same source, then either copies the file whole or
 * streams it into pieces with a .splitN suffix.
 */
using System.Collections.Generic;
using System.IO;
using AndroidPlayerBuildProgram.Data;
using Bee.Core;
using NiceIO;
using PlayerBuildProgramLibrary;

namespace AndroidPlayerBuildProgram.Actions
{
    // due to max file size constraint of 1M for gradle we need to split files that are over that limit
    internal class SplitFile
    {
        /// <summary>
        /// 1,048,576 bytes; a file strictly smaller is copied whole, while a file of exactly this
        /// size already becomes one piece, split0.
        /// </summary>
        private const int SizeThreshold = 1024 * 1024; // 1M

        public static NPath[] Setup(NPath targetDir, NPath sourceFile)
        {
            Backend.Current.AddCSharpAction(
                setup: nameof(SplitFile),
                targetFiles: System.Array.Empty<NPath>(),
                inputs: new[] {sourceFile},
                action: Run,
                actionData: new Arguments()
                {
                    SourceFile = sourceFile.ToString(),
                    TargetDirectory = targetDir.ToString()
                },
                allowUnexpectedOutput: new[]
                {
                    targetDir
                });
            
            return FilesHelper.FilesIfNotEmptyOrDummy(targetDir, false, "*", "dummy_" + sourceFile.FileName);
        }

        internal class Arguments
        {
            public string SourceFile;
            public string TargetDirectory;
        }

        /// <summary>
        /// Without a piece number the path keeps the source file name; piece 2 of lib.so in out
        /// gives out/lib.so.split2.
        /// </summary>
        static string GeneratePath(NPath targetDirectory, NPath sourceFile, long splitNr = -1)
        {
            return splitNr == -1 ? $"{targetDirectory}/{sourceFile.FileName}" : $"{targetDirectory}/{sourceFile.FileName}.split{splitNr}";
        }

        public static void Run(CSharpActionContext context, Arguments arguments)
        {
            var buffer = new byte[SizeThreshold];
            NPath targetDir = arguments.TargetDirectory;
            NPath sourceFile = arguments.SourceFile;
            long fileSize = sourceFile.GetFileSize();
            // Removes the unsplit copy and every .split* piece of this source from an earlier run,
            // so pieces from a larger previous file do not linger; File.Delete does nothing when
            // the file is absent.
            if (targetDir.DirectoryExists())
            {
                File.Delete(GeneratePath(targetDir, sourceFile));
                foreach (var stalePiece in targetDir.Files(sourceFile.FileName + ".split*"))
                    stalePiece.Delete();
            }
            if (fileSize < SizeThreshold)
            {
                var targetPath = GeneratePath(targetDir, sourceFile);
                File.Copy(sourceFile.ToString(), targetPath);
                File.SetLastWriteTimeUtc(targetPath, System.DateTime.UtcNow);
                return;
            }
            using (var inFile = File.OpenRead(sourceFile.ToString()))
            {
                // For a 2.5 MiB file the loop writes split0 and split1 of 1 MiB each and split2 of
                // 0.5 MiB, after which bytesLeftInFile drops below zero and ends it.
                for (long bytesLeftInFile = fileSize, splitNr = 0; bytesLeftInFile > 0; bytesLeftInFile -= SizeThreshold, splitNr++)
                {
                    var remainingForSegment = System.Math.Min(bytesLeftInFile, SizeThreshold);
                    using (var outFile = File.Create(GeneratePath(targetDir, sourceFile, splitNr)))
                    {
                        // Because the buffer is SizeThreshold long, each piece is copied with a
                        // single read and write.
                        for (long remainingToCopy = remainingForSegment; remainingToCopy > 0; remainingToCopy-= buffer.Length)
                        {
                            var toCopy = (int) System.Math.Min(remainingToCopy, buffer.Length); 
                            inFile.Read(buffer, 0, toCopy);
                            outFile.Write(buffer, 0, toCopy);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Predicts the same paths Run produces, using the same size test and piece numbering.
        /// </summary>
        static NPath[] GetTargetFiles(NPath targetDir, NPath sourceFile)
        {
            long fileSize = sourceFile.GetFileSize();
            if (fileSize < SizeThreshold)
                return new[] { GeneratePath(targetDir, sourceFile).ToNPath() };
            
            var splittedFiles = new List<NPath>();
            for (long bytesLeftInFile = fileSize, splitNr = 0; bytesLeftInFile > 0; bytesLeftInFile -= SizeThreshold, splitNr++)
            {
                splittedFiles.Add(GeneratePath(targetDir, sourceFile, splitNr));
            }
            return splittedFiles.ToArray();
        }
    }
}

/*
 * Supplied: the program calls this class, which the repository does not have. It would write the
 * project's package dependencies as the protocol buffer the Play Store reads; that message format
 * is not in the repository, so setting it up fails with NotSupportedException.
 */
using System;
using AndroidPlayerBuildProgram.Data;
using NiceIO;

namespace AndroidPlayerBuildProgram
{
    static class WritePlayDependencies
    {
        public static NPath Setup(NPath targetFile, NPath[] inputFiles, AndroidUnityPackageInfo[] packages) =>
            throw new NotSupportedException($"Writing '{targetFile}' needs the Play Store dependency format, which is not in this repository");
    }
}

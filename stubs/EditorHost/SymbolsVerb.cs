/*
 * Stand-in for the editor's symbol jobs: resolves addresses in a native library through the NDK
 * addr2line and builds the bundletool command that turns an app bundle into an APK set.
 *
 *   EditorHost symbols FILE ADDR... [--aab FILE] [--project DIR]
 *
 * FILE is taken from the working folder; the bundle, like the build's --output, from the project
 * (default Build.aab there).
 */
using System;
using System.IO;
using System.Linq;
using UnityEditor.Android;

namespace EditorHost
{
    public static partial class Program
    {
        /// <summary>Prints the addr2line lines of the addresses, then the bundletool output for the bundle.</summary>
        static int Symbols(Options options)
        {
            var file = Path.GetFullPath(options.Arguments[0]);
            Load(options);
            var aab = Path.GetFullPath(options.Get("aab", "Build.aab"));
            foreach (var line in Addr2LineWrapper.Run(file, options.Arguments.Skip(1)))
                Console.WriteLine(line);
            var stagingArea = Directory.CreateDirectory("Temp/StagingArea").FullName;
            Console.Write(BundleToolWrapper.BuildApks(AndroidJavaTools.GetInstanceOrThrow(), AndroidSDKTools.GetInstanceOrThrow(), aab, stagingArea));
            return 0;
        }
    }
}

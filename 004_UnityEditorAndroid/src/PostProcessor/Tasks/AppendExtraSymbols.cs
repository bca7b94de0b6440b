/*
 * Updates the symbols archive at the context's FinalSymbolsPath with 7-Zip so that its optional
 * native libraries match the current player settings. For each filtered device type, libgame.so
 * and libswappywrapper.so are added from that ABI's folder under the Gradle project's library
 * symbols directory when GameActivity entry or optimized frame pacing is on. When a setting is
 * off, the matching library is deleted from the archive. Nothing happens when the project is
 * exported or symbol creation is disabled.
 */
using System.IO;
using UnityEditor;
using UnityEditor.Android;
using static UnityEditor.Android.Command;

using Unity.Android.Types;

namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class AppendExtraSymbols : IPostProcessorTask
    {
        const string k_ErrorTitle = "Appending additional symbols failed";

        public event ProgressHandler OnProgress;

        public string Name { get => "Appending additional symbols"; }

        public void Execute(PostProcessorContext context)
        {
            OnProgress?.Invoke(this, "Appending additional symbols");

            bool exportAndroidProject = context.Get<bool>("ExportAndroidProject");
            AndroidCreateSymbols createSymbols = context.Get<AndroidCreateSymbols>("CreateSymbols");
            // early out if we export or don't create symbols
            if (exportAndroidProject || createSymbols == AndroidCreateSymbols.Disabled)
                return;

            var buildOutput = context.Get<AndroidPlayerBuildProgram.Data.AndroidPlayerBuildProgramOutput>("BuildProgramOutput");
            string libUnityPath = Path.Combine(buildOutput.GradleProjectDir, Unity.Android.Gradle.AndroidProjectGradle.LibrarySymbols);

            string destSymbolsPath = context.Get<string>("FinalSymbolsPath");

            var deviceTypes = context.Get<Unity.Android.Types.AndroidTargetDeviceType[]>("FilteredDeviceTypes");

            // With ABIs arm64-v8a and armeabi-v7a and only GameActivity on, this becomes "
            // arm64-v8a/libgame.so armeabi-v7a/libgame.so". The paths are relative to
            // libUnityPath, which is 7-Zip's working directory.
            string args4Add = string.Empty; // empty or  arm64-v8a/libgame.so (and others)
            foreach (var type in deviceTypes)
            {
                if (PlayerSettings.Android.applicationEntry.HasFlag(AndroidApplicationEntry.GameActivity))
                {
                    args4Add += " " + type.ABI + "/libgame.so";
                }
                if (PlayerSettings.Android.optimizedFramePacing)
                {
                    args4Add += " " + type.ABI + "/libswappywrapper.so";
                }
            }

            string args4Remove = string.Empty;
            if (!PlayerSettings.Android.applicationEntry.HasFlag(AndroidApplicationEntry.GameActivity))
            {
                args4Remove += " */libgame.so";
            }
            if (!PlayerSettings.Android.optimizedFramePacing)
            {
                args4Remove += " */libswappywrapper.so";
            }

            // The 7-Zip command "u" adds or refreshes the listed files and "d" deletes matching
            // entries; each command runs only when it has something to process.
            if (!string.IsNullOrEmpty(args4Add))
                Run(Utils.SevenZipPath, $"u \"{destSymbolsPath}\" {args4Add}", libUnityPath, "Failed to append symbols");
            if (!string.IsNullOrEmpty(args4Remove))
                Run(Utils.SevenZipPath, $"d \"{destSymbolsPath}\" {args4Remove}", libUnityPath, "Failed to remove symbols");
        }
    }
}

/*
 * Prepares player settings for Android play mode test runs. Each entry point sets the application
 * entry, then forces the Debug IL2CPP compiler configuration for the Android target, and logs both
 * changes to the console.
 */
using UnityEditor;
using Unity.Android.Types;

namespace UnityEditor.Android
{
    internal class AndroidTests
    {
        private static void SetupPlaymodeTestsShared(AndroidApplicationEntry entry)
        {
            System.Console.WriteLine("AndroidTests.SetupPlaymodeTests: ");
            System.Console.WriteLine($"    PlayerSettings.Android.applicationEntry = {entry}");
            PlayerSettings.Android.applicationEntry = entry;

            // Debug is applied whichever application entry was chosen by the caller.
            var cfg = Il2CppCompilerConfiguration.Debug;
            System.Console.WriteLine($"    PlayerSettings.SetIl2CppCompilerConfiguration(Il2CppCompilerConfiguration.{cfg})");
            PlayerSettings.SetIl2CppCompilerConfiguration(UnityEditor.Build.NamedBuildTarget.Android, cfg);
        }

        internal static void SetupPlaymodeTests()
        {
            // Combines every defined enum value with bitwise OR, starting from Activity, so a
            // single setting enables all application entries at once.
            AndroidApplicationEntry[] values = (AndroidApplicationEntry[])System.Enum.GetValues(typeof(AndroidApplicationEntry));
            AndroidApplicationEntry total = AndroidApplicationEntry.Activity;
            foreach (var x in values)
                total |= x;

            SetupPlaymodeTestsShared(total);
        }

        internal static void SetupPlaymodeTestsForActivity()
        {
            SetupPlaymodeTestsShared(AndroidApplicationEntry.Activity);
        }

        internal static void SetupPlaymodeTestsForGameActivity()
        {
            SetupPlaymodeTestsShared(AndroidApplicationEntry.GameActivity);
        }
    }
}

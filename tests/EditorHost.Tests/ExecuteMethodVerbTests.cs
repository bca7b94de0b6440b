/*
 * Runs a static method given by its full name through the execute-method verb and checks that the
 * play-mode setup switches the application entry to Activity and prints its settings. A misspelt
 * method name must make the process exit with code 1.
 */
using System.IO;
using Xunit;

namespace EditorHost.Tests
{
    public class ExecuteMethodVerbTests
    {
        /// <summary>The module's play mode test setup runs by its full name; a misspelt name stops with the message.</summary>
        [Fact]
        public void ExecuteMethod_RunsTheAndroidTestsSetup()
        {
            // The empty project folder is reused for the second run.
            var project = Directory.CreateTempSubdirectory("project").FullName;

            var (exitCode, output) = EditorProcess.Run("execute-method", "UnityEditor.Android.AndroidTests.SetupPlaymodeTestsForActivity", "--project", project);

            Assert.True(exitCode == 0, output);
            Assert.Contains("PlayerSettings.Android.applicationEntry = Activity", output);
            Assert.Contains("Application entry: Activity", output);
            Assert.Contains("IL2CPP compiler configuration: Debug", output);

            (exitCode, output) = EditorProcess.Run("execute-method", "UnityEditor.Android.AndroidTests.SetupPlaymodeTest", "--project", project);

            Assert.Equal(1, exitCode);
            // The whole unmatched full name is quoted in the error.
            Assert.Contains("no static method 'UnityEditor.Android.AndroidTests.SetupPlaymodeTest'", output);
        }
    }
}

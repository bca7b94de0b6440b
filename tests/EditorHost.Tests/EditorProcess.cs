using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace EditorHost.Tests
{
    /// <summary>Starts the editor stand-in as its own process, so each run starts a fresh editor session.</summary>
    static class EditorProcess
    {
        public static (int exitCode, string output) Run(IDictionary<string, string> environment, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "EditorHost.dll"));
            foreach (var a in args) psi.ArgumentList.Add(a);
            foreach (var e in environment ?? new Dictionary<string, string>()) psi.Environment[e.Key] = e.Value;
            using var process = Process.Start(psi);
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output + error.Result);
        }

        public static (int exitCode, string output) Run(params string[] args) => Run(null, args);

        /// <summary>An environment in which the fake tools log their command lines to a new file, <paramref name="log"/>.</summary>
        public static Dictionary<string, string> ToolsLog(out string log)
        {
            log = Path.Combine(Directory.CreateTempSubdirectory("tools").FullName, "tools.log");
            return new Dictionary<string, string> { ["ANDROID_TOOLS_LOG"] = log };
        }
    }
}

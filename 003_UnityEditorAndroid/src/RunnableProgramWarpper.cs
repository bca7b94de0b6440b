/*
 * Wraps the build backend program and records how it was launched. The constructor picks a cache
 * mode from the build options, stores the backend executable path and creates the inner program.
 * Starting it saves the working directory and arguments, then hands the start to the inner
 * program.
 */
using System.Collections.Generic;
using Bee.BeeDriver;
using UnityEditor.Scripting.ScriptCompilation;

namespace UnityEditor.Android
{
    class RunnableProgramWarpper : RunnableProgram
    {
        public string Executable { get; private set; }
        public string WorkingDirectory { get; private set; }
        public string[] Arguments { get; private set; }

        public RunnableProgramWarpper(Modules.BuildPostProcessArgs args)
        {
            // When the options include CleanBuildCache the backend gets WriteOnly cache mode; any
            // other options give ReadWrite.
            var cacheMode = (args.options & BuildOptions.CleanBuildCache) == BuildOptions.CleanBuildCache ? UnityBeeDriver.CacheMode.WriteOnly : UnityBeeDriver.CacheMode.ReadWrite ;
            Executable = UnityBeeDriver.BeeBackendExecutable;
            m_WrappedProgram = UnityBeeDriver.UnityBeeBackendProgram(cacheMode, StdOutMode.WithUnityStructuredLogPrefixAndRedirectedStdoutToStderr);
        }

        protected override RunningProgram StartImpl(string workingDirectory, string[] arguments, Dictionary<string, string> environmentVariables)
        {
            // Saved before delegating so the last launch details stay readable afterwards; both
            // stay null until the first start.
            WorkingDirectory = workingDirectory;
            Arguments = arguments;

            return m_WrappedProgram.Start(workingDirectory, arguments, environmentVariables);
        }

        private RunnableProgram  m_WrappedProgram;
    }
}

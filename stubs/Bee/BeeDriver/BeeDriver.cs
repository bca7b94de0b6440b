// Stands in for the build system's editor-side driver library (Bee.BeeDriver, Bee.BinLog): a
// program the driver can start as a real process, the request handed to a build program, its result
// data, and the message that tells one build node finished.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Bee.BeeDriver
{
    public enum StdOutMode { Stream, LogStartArgumentsAndExitcode, WithUnityStructuredLogPrefixAndRedirectedStdoutToStderr }

    public abstract class RunningProgram : IDisposable
    {
        public abstract void WaitForExit();
        public abstract int ExitCode { get; }
        public virtual void Dispose() { }
    }

    public abstract class RunnableProgram
    {
        public RunningProgram Start(string workingDirectory, string[] arguments, Dictionary<string, string> environmentVariables = null) =>
            StartImpl(workingDirectory, arguments, environmentVariables ?? new Dictionary<string, string>());

        protected abstract RunningProgram StartImpl(string workingDirectory, string[] arguments, Dictionary<string, string> environmentVariables);
    }

    /// <summary>An executable started as a system process.</summary>
    public class SystemProcessRunnableProgram : RunnableProgram
    {
        public string Executable { get; }
        public SystemProcessRunnableProgram(string executable) { Executable = executable; }

        protected override RunningProgram StartImpl(string workingDirectory, string[] arguments, Dictionary<string, string> environmentVariables)
        {
            var psi = new ProcessStartInfo(Executable) { WorkingDirectory = workingDirectory, UseShellExecute = false };
            foreach (var a in arguments) psi.ArgumentList.Add(a);
            foreach (var e in environmentVariables) psi.Environment[e.Key] = e.Value;
            return new SystemProcess(Process.Start(psi));
        }

        class SystemProcess : RunningProgram
        {
            readonly Process m_Process;
            public SystemProcess(Process p) { m_Process = p; }
            public override void WaitForExit() => m_Process.WaitForExit();
            public override int ExitCode => m_Process.ExitCode;
            public override void Dispose() => m_Process.Dispose();
        }
    }

    /// <summary>Objects handed between the editor and a build program, found by their type.</summary>
    public class DataContainer
    {
        public List<object> Items { get; } = new List<object>();

        public bool TryGet<T>(out T value)
        {
            var found = Items.Find(i => i is T);
            value = found is T t ? t : default;
            return found != null;
        }

        public T Get<T>() => TryGet<T>(out var v) ? v : throw new KeyNotFoundException($"The build program gave no {typeof(T).Name}.");
    }

    public class BuildRequest
    {
        public RunnableProgram BuildProgram;
        public List<object> DataForBuildProgram = new List<object>();
        public Dictionary<string, Action<BinLog.NodeFinishedMessage>> ResultProcessors = new Dictionary<string, Action<BinLog.NodeFinishedMessage>>();
        public Dictionary<string, (Type argsType, Delegate callback)> RPCCallbacks { get; } = new Dictionary<string, (Type, Delegate)>();

        public void RegisterRPCCallback<T>(string name, Action<T> callback) => RPCCallbacks[name] = (typeof(T), callback);
    }

    public class BeeDriverResult
    {
        public bool Success;
        public DataContainer DataFromBuildProgram;
    }
}

namespace Bee.BinLog
{
    public class NodeFinishedMessage
    {
        public string Annotation;
        public string Output;
        public int ExitCode;
    }
}

// Stand-in for the build system's library (Bee.TundraBackend): runs the actions a backend recorded,
// in the order they were added. An action whose targets exist and whose signature (what it does
// plus the stamps of its inputs) is the one recorded when it last ran is up to date and skipped.
// Signatures and targets are kept in a JSON state file between runs; once a run completes, the
// targets of recorded actions that the current setup no longer holds are deleted (stale outputs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Bee.BinLog;
using Bee.Core;
using Bee.Serialization;
using NiceIO;

namespace Bee.TundraBackend
{
    public enum RunResult
    {
        /// <summary>Every action ran or was up to date.</summary>
        Completed,
        /// <summary>
        /// An action's input is missing after earlier actions of this run changed files: the build
        /// program has to set up its actions again from what is on disk now.
        /// </summary>
        SetupIsStale,
    }

    public class Tundra
    {
        class ActionState
        {
            public string Signature;
            public NPath[] Targets;
        }

        readonly NPath m_StateFile;
        readonly Dictionary<string, ActionState> m_States;

        /// <summary>Told when an RPC node finished, with its RPC name, output and exit code.</summary>
        public event Action<NodeFinishedMessage> NodeFinished;

        /// <summary>Names of the actions the last Run carried out (up-to-date ones are not listed).</summary>
        public List<string> RanActions { get; } = new List<string>();

        public Tundra(NPath stateFile)
        {
            m_StateFile = stateFile;
            m_States = stateFile.FileExists()
                ? BeeJson.Deserialize<Dictionary<string, ActionState>>(stateFile.ReadAllText())
                : new Dictionary<string, ActionState>();
        }

        public RunResult Run(Backend backend)
        {
            RanActions.Clear();
            try
            {
                foreach (var action in backend.Actions)
                {
                    var inputs = backend.InputsOf(action);
                    var missing = inputs.FirstOrDefault(i => !i.Exists());
                    if (missing != null)
                    {
                        if (RanActions.Count > 0)
                            return RunResult.SetupIsStale;
                        throw new Exception($"Action '{action.Name}' needs '{missing}', which does not exist and no earlier action produced");
                    }

                    var key = Key(action);
                    var state = new ActionState { Signature = Signature(backend, action, inputs), Targets = Outputs(action).ToArray() };
                    if (action.Targets.All(t => t.Exists()) && action.AllowUnexpectedOutput.All(d => d.DirectoryExists())
                        && m_States.TryGetValue(key, out var last) && last.Signature == state.Signature)
                        continue;

                    if (action.Kind == ActionKind.RPC)
                    {
                        if (RunRPC(backend, action))
                            m_States[key] = state;
                        continue;
                    }

                    // The outputs belong to the action, so old ones are removed before it runs.
                    foreach (var output in Outputs(action))
                        output.DeleteIfExists();
                    foreach (var target in action.Targets)
                        target.EnsureParentDirectoryExists();
                    foreach (var directory in action.AllowUnexpectedOutput)
                        directory.CreateDirectory();

                    Console.WriteLine($"[{RanActions.Count + 1}] {action.Name}");
                    action.Run(new CSharpActionContext(action.Targets, inputs));
                    RanActions.Add(action.Name);

                    var notWritten = action.Targets.FirstOrDefault(t => !t.Exists());
                    if (notWritten != null)
                        throw new Exception($"Action '{action.Name}' did not write its target '{notWritten}'");
                    m_States[key] = state;
                }
                DeleteStaleOutputs(backend);
                return RunResult.Completed;
            }
            finally
            {
                m_StateFile.WriteAllText(BeeJson.Serialize(m_States));
            }
        }

        /// <summary>What an action writes: its target files and the folders it may write anything into.</summary>
        static IEnumerable<NPath> Outputs(BackendAction action) => action.Targets.Concat(action.AllowUnexpectedOutput);

        static string Key(BackendAction action) => action.Name + "|" + string.Join("|", Outputs(action));

        /// <summary>Deletes what recorded actions that the setup no longer holds wrote, but for what a held action writes too.</summary>
        void DeleteStaleOutputs(Backend backend)
        {
            var held = backend.Actions.SelectMany(Outputs).Select(t => t.ToString()).ToHashSet();
            foreach (var stale in m_States.Keys.Except(backend.Actions.Select(Key)).ToList())
            {
                foreach (var target in m_States[stale].Targets.Where(t => !held.Contains(t.ToString())))
                    target.DeleteIfExists();
                m_States.Remove(stale);
            }
        }

        /// <summary>False when nothing registered a handler, so the action stays to be run.</summary>
        bool RunRPC(Backend backend, BackendAction action)
        {
            if (!backend.TryGetRPCCallback(action.RpcName, out var callback))
            {
                Console.WriteLine($"Skipping '{action.Name}': nothing registered a handler for '{action.RpcName}'");
                return false;
            }
            // The callback edits files that other actions wrote, so it is not counted as work
            // that could make the build program's setup stale.
            Console.WriteLine($"[rpc] {action.Name}");
            // What the handler prints is the node's output; a handler that throws fails the node
            // with an "error:" line, and the build stops once the node is reported.
            var console = Console.Out;
            var output = new StringWriter();
            var exitCode = 0;
            Console.SetOut(output);
            try
            {
                action.RpcInvoker(callback)();
            }
            catch (Exception e)
            {
                output.WriteLine("error: " + e.Message);
                exitCode = 1;
            }
            finally
            {
                Console.SetOut(console);
            }
            console.Write(output);
            NodeFinished?.Invoke(new NodeFinishedMessage { Annotation = action.RpcName, Output = output.ToString(), ExitCode = exitCode });
            if (exitCode != 0)
                throw new Exception($"Action '{action.Name}' failed");
            return true;
        }

        static string Signature(Backend backend, BackendAction action, NPath[] inputs)
        {
            var parts = new List<string> { action.Description };
            foreach (var input in inputs)
            {
                string stamp;
                if (input.DirectoryExists())
                    stamp = Directory.GetLastWriteTimeUtc(input.ToString()).Ticks.ToString();
                else if (backend.HashScannedExtensions.Contains(input.Extension))
                    stamp = Convert.ToHexString(SHA256.HashData(input.ReadAllBytes()));
                else
                    stamp = File.GetLastWriteTimeUtc(input.ToString()).Ticks + ":" + input.GetFileSize();
                parts.Add(input + "=" + stamp);
            }
            return Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(string.Join("\n", parts))));
        }
    }
}

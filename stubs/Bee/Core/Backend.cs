// Stand-in for the build system's library (Bee.Core): the backend that build programs register
// their actions with. It records each action in the order it was added; the runner in
// Bee.TundraBackend executes them. Action data is written to JSON when the action is added and read
// back when it runs, so an action sees its data as it was at setup time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bee.Serialization;
using NiceIO;

namespace Bee.Core
{
    public enum ActionKind { CSharp, CommandLine, WriteText, RPC }

    /// <summary>One recorded action.</summary>
    public class BackendAction
    {
        public ActionKind Kind;
        public string Name;
        public NPath[] Targets;
        public NPath[] Inputs;
        public NPath[] AllowUnexpectedOutput;
        /// <summary>What the action does, as JSON (data, command line or text); part of its signature.</summary>
        public string Description;
        internal Action<CSharpActionContext> Run;
        internal string RpcName;
        internal Func<Delegate, Action> RpcInvoker;
    }

    public class CSharpActionContext
    {
        public NPath[] Targets { get; }
        public NPath[] Inputs { get; }

        public CSharpActionContext(NPath[] targets, NPath[] inputs)
        {
            Targets = targets;
            Inputs = inputs;
        }
    }

    /// <summary>A list of paths filled by collection initializers with whole sequences.</summary>
    public class NPathList : IEnumerable<NPath>
    {
        readonly List<NPath> m_Paths = new List<NPath>();
        public void Add(IEnumerable<NPath> paths) => m_Paths.AddRange(paths);
        public IEnumerator<NPath> GetEnumerator() => m_Paths.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// An action carried out by a callback that the party driving the build registered under
    /// Name (see Backend.RegisterRPCCallback). It edits its outputs in place.
    /// </summary>
    public class RPCActionArgs<T>
    {
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public T Argument { get; set; }
        public NPathList Outputs { get; } = new NPathList();
        public NPathList Inputs { get; } = new NPathList();
    }

    public class Backend
    {
        public static Backend Current { get; set; }

        readonly List<BackendAction> m_Actions = new List<BackendAction>();
        readonly Dictionary<NPath, List<NPath>> m_ExtraDependencies = new Dictionary<NPath, List<NPath>>();
        readonly Dictionary<string, List<NPath>> m_Aliases = new Dictionary<string, List<NPath>>();
        readonly Dictionary<string, Delegate> m_RpcCallbacks = new Dictionary<string, Delegate>();
        readonly HashSet<string> m_HashScannedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyList<BackendAction> Actions => m_Actions;
        public IReadOnlyDictionary<string, List<NPath>> Aliases => m_Aliases;
        public IReadOnlyCollection<string> HashScannedExtensions => m_HashScannedExtensions;

        /// <summary>Inputs with these extensions count as changed only when their content changes.</summary>
        public void AddExtensionToBeScannedByHashInsteadOfTimeStamp(string[] extensions)
        {
            foreach (var e in extensions)
                m_HashScannedExtensions.Add(e.TrimStart('.'));
        }

        public void AddCSharpAction<T>(string setup, NPath[] targetFiles, NPath[] inputs, Action<CSharpActionContext, T> action, T actionData, NPath[] allowUnexpectedOutput = null)
        {
            var json = BeeJson.Serialize(actionData);
            Add(new BackendAction
            {
                Kind = ActionKind.CSharp,
                Name = setup,
                Targets = targetFiles,
                Inputs = inputs,
                AllowUnexpectedOutput = allowUnexpectedOutput ?? Array.Empty<NPath>(),
                Description = action.Method.DeclaringType + "." + action.Method.Name + " " + json,
                Run = ctx => action(ctx, BeeJson.Deserialize<T>(json)),
            });
        }

        public void AddCSharpAction(string setup, NPath[] targetFiles, NPath[] inputs, Action<CSharpActionContext> action)
        {
            Add(new BackendAction
            {
                Kind = ActionKind.CSharp,
                Name = setup,
                Targets = targetFiles,
                Inputs = inputs,
                AllowUnexpectedOutput = Array.Empty<NPath>(),
                Description = action.Method.DeclaringType + "." + action.Method.Name,
                Run = action,
            });
        }

        /// <summary>
        /// Runs an executable. With supportResponseFile the arguments go one per line into a
        /// response file beside the first target, passed as @file.
        /// </summary>
        public void AddAction(string actionName, NPath[] targetFiles, NPath[] inputs, string executableStringFor, string[] commandLineArguments, bool supportResponseFile = false)
        {
            Add(new BackendAction
            {
                Kind = ActionKind.CommandLine,
                Name = actionName,
                Targets = targetFiles,
                Inputs = inputs,
                AllowUnexpectedOutput = Array.Empty<NPath>(),
                Description = executableStringFor + " " + string.Join(" ", commandLineArguments),
                Run = ctx => CommandLine.Run(executableStringFor, commandLineArguments, supportResponseFile ? targetFiles[0] + ".rsp" : null),
            });
        }

        public void AddWriteTextAction(NPath file, string text)
        {
            Add(new BackendAction
            {
                Kind = ActionKind.WriteText,
                Name = "WriteText " + file,
                Targets = new[] { file },
                Inputs = Array.Empty<NPath>(),
                AllowUnexpectedOutput = Array.Empty<NPath>(),
                Description = text ?? string.Empty,
                Run = ctx => file.WriteAllText(text ?? string.Empty),
            });
        }

        public void AddRPCAction<T>(RPCActionArgs<T> args)
        {
            var json = BeeJson.Serialize(args.Argument);
            Add(new BackendAction
            {
                Kind = ActionKind.RPC,
                Name = args.DisplayName,
                Targets = args.Outputs.ToArray(),
                Inputs = args.Inputs.ToArray(),
                AllowUnexpectedOutput = Array.Empty<NPath>(),
                Description = args.Name + " " + json,
                RpcName = args.Name,
                RpcInvoker = callback => () => ((Action<T>)callback)(BeeJson.Deserialize<T>(json)),
            });
        }

        /// <summary>Registers the handler that RPC actions named <paramref name="name"/> call.</summary>
        public void RegisterRPCCallback<T>(string name, Action<T> callback) => m_RpcCallbacks[name] = callback;
        public void RegisterRPCCallback(string name, Delegate callback) => m_RpcCallbacks[name] = callback;

        internal bool TryGetRPCCallback(string name, out Delegate callback) => m_RpcCallbacks.TryGetValue(name, out callback);

        /// <summary>Makes the action that produces <paramref name="from"/> depend on <paramref name="to"/> too.</summary>
        public void AddDependency(NPath from, NPath to)
        {
            if (!m_ExtraDependencies.TryGetValue(from, out var list))
                m_ExtraDependencies[from] = list = new List<NPath>();
            list.Add(to);
        }

        public void AddAliasDependency(string alias, NPath path)
        {
            if (!m_Aliases.TryGetValue(alias, out var list))
                m_Aliases[alias] = list = new List<NPath>();
            list.Add(path);
        }

        public NPath SetupCopyFile(NPath target, NPath source)
        {
            // A file is its own copy.
            if (target == source)
                return target;
            AddCSharpAction($"Copy {target}", new[] { target }, new[] { source }, CopyFile, new[] { source.ToString(), target.ToString() });
            return target;
        }

        static void CopyFile(CSharpActionContext context, string[] sourceAndTarget)
        {
            new NPath(sourceAndTarget[0]).Copy(sourceAndTarget[1]);
        }

        /// <summary>The declared inputs of <paramref name="action"/> and those added by AddDependency.</summary>
        public NPath[] InputsOf(BackendAction action) =>
            action.Inputs.Concat(action.Targets.SelectMany(t => m_ExtraDependencies.TryGetValue(t, out var extra) ? extra : Enumerable.Empty<NPath>())).ToArray();

        void Add(BackendAction action) => m_Actions.Add(action);
    }

    /// <summary>Runs an executable and fails when it exits with a non-zero code.</summary>
    static class CommandLine
    {
        internal static void Run(string executable, string[] arguments, NPath responseFile)
        {
            string argumentText;
            if (responseFile != null)
            {
                responseFile.WriteAllText(string.Join("\n", arguments));
                argumentText = "@" + responseFile.InQuotes();
            }
            else
                argumentText = string.Join(" ", arguments);

            var startInfo = new System.Diagnostics.ProcessStartInfo(executable.Trim('"'), argumentText)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using var process = System.Diagnostics.Process.Start(startInfo);
            var output = new StringBuilder();
            process.OutputDataReceived += (_, e) => { if (e.Data != null) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { if (e.Data != null) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new Exception($"{executable} {argumentText} exited with code {process.ExitCode}\n{output}");
        }
    }

    /// <summary>Writes a text file as an action.</summary>
    public static class TextFile
    {
        public static NPath Setup(NPath path, string contents)
        {
            Backend.Current.AddWriteTextAction(path, contents);
            return path;
        }
    }
}

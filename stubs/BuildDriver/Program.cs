/*
 * Stand-in for the build system's driver: the start of the Android player build program. It reads the
 * program's input data (the JSON file named on the command line), creates the program, lets it
 * set up its actions and runs them in the order they were set up. The working directory is the
 * input file's folder, the game project, so relative paths in the input are taken from there.
 *
 * Some of the setup reads what actions write (split data files, the asset pack distribution), so
 * after a run that did any work the program is set up again from what is on disk now, until a run
 * finds everything up to date. The output data is then written to
 * Library/Bee/AndroidPlayerBuildProgram.output.json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bee.BinLog;
using Bee.Core;
using Bee.TundraBackend;
using NiceIO;

namespace BuildDriver
{
    public static class Program
    {
        const int MaxSetups = 10;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: BuildDriver <input.json>");
                return 2;
            }
            try
            {
                Console.WriteLine("Output data: " + Run(args[0]).MakeAbsolute());
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
        }

        /// <summary>
        /// Builds from <paramref name="inputFile"/> in <paramref name="projectFolder"/> (by default
        /// the input file's folder), with the RPC handlers of the party that started the build and
        /// its processors of the finished RPC nodes, by RPC name; gives the output data file.
        /// </summary>
        public static NPath Run(string inputFile, string projectFolder = null, IReadOnlyDictionary<string, Delegate> rpcCallbacks = null,
            IReadOnlyDictionary<string, Action<NodeFinishedMessage>> resultProcessors = null)
        {
            var input = Path.GetFullPath(inputFile);
            var previousDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(projectFolder ?? Path.GetDirectoryName(input));
            try
            {
                var tundra = new Tundra("Library/Bee/tundra-state.json");
                tundra.NodeFinished += node =>
                {
                    if (resultProcessors != null && resultProcessors.TryGetValue(node.Annotation, out var process))
                        process(node);
                };
                for (var setup = 1; setup <= MaxSetups; setup++)
                {
                    Console.WriteLine($"Setting up the build program ({setup})");
                    var program = new AndroidPlayerBuildProgram.AndroidPlayerBuildProgram(new[] { input });
                    foreach (var callback in rpcCallbacks ?? new Dictionary<string, Delegate>())
                        Backend.Current.RegisterRPCCallback(callback.Key, callback.Value);
                    program.SetupPlayerBuild().ToList();
                    if (tundra.Run(Backend.Current) == RunResult.Completed && tundra.RanActions.Count == 0)
                    {
                        program.CreateOutputData();
                        var output = new NPath("Library/Bee/AndroidPlayerBuildProgram.output.json").MakeAbsolute();
                        program.Context.OutputData.Write(output.ToString());
                        return output;
                    }
                }
                throw new Exception($"The build did not settle after {MaxSetups} setups");
            }
            finally
            {
                Directory.SetCurrentDirectory(previousDirectory);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Bee.Core;
using NiceIO;

namespace AndroidPlayerBuildProgram.Actions
{
    /// <summary>
    /// Generates a guid.
    /// Subsequent incremental builds will result in the same guid as long as the input does not change.
    /// </summary>
    internal class GuidGenerator
    {
        /// <summary>
        /// A fresh guid is written on every run, so the value only stays stable because the action
        /// reruns only when its inputs change.
        /// </summary>
        public static void Run(CSharpActionContext context)
        {
            context.Targets[0].WriteAllText(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Changing any of the input files triggers a new guid.
        /// </summary>
        public static NPath Setup(NPath targetFile, IEnumerable<NPath> inputFiles)
        {
            Backend.Current.AddCSharpAction(
                setup: nameof(GuidGenerator),
                targetFiles: new[]
                {
                    targetFile
                },
                inputs: inputFiles.ToArray(),
                action: Run);

            return targetFile;
        }
    }
}

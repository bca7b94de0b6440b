/*
 * Registers and runs a build action that writes the generated files of an Android project. Setup
 * builds the project model from the arguments, asks it for its target file paths, and registers
 * Run with the build backend against those targets and the given inputs, passing the same
 * arguments as action data. When the action runs, Run rebuilds the model from those arguments,
 * generates the text of every file and writes it to disk. Both calls must therefore see identical
 * arguments, or the declared targets and the written files will not agree.
 */
using AndroidPlayerBuildProgram.Data;
using Bee.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using NiceIO;
using Unity.Android.Gradle;
using Unity.Android.Types;

namespace AndroidPlayerBuildProgram.Actions
{
    class ActionGenerateProjectFiles
    {
        /// <summary>
        /// Handed unchanged from Setup to Run as action data; the Gradle create info is used for
        /// both build systems, the Visual Studio info only for VisualStudio.
        /// </summary>
        internal class Arguments
        {
            public string ProjectPath;
            public AndroidArchitecture Architectures;
            public AndroidBuildSystem BuildSystem;
            public AndroidGradleProjectCreateInfo GradleProjectCreateInfo;
            public AndroidVisualStudioProjectCreateInfo VisualStudioCreateInfo;
        }

        public static void Run(CSharpActionContext context, Arguments arguments)
        {
            var project = CreateProject(arguments);
            var files = project.GenerateFileContents();

            // Only the number of generated files is compared with the declared targets, not their
            // paths; on a mismatch the exception lists both sets, one path per line.
            if (files.Count != context.Targets.Length)
            {
                throw new Exception($"Android Gradle project produced incorrect number of files '{files.Count}', expected the number of files to be '{context.Targets.Length}'\n" +
                                    $"Expected:\n{string.Join("\n", context.Targets.Select(p => p.ToString()))}\n" +
                                    $"Was:\n{string.Join("\n", files.Select(p => p.Key.ToString()))}\n");
            }

            foreach (var entry in files)
            {
                entry.Key.ToNPath().WriteAllText(entry.Value);
            }
        }

        public static IEnumerable<NPath> Setup(
            Arguments arguments,
            IEnumerable<NPath> inputFiles)
        {
            var project = CreateProject(arguments);
            var targets = project.GetTargetFiles().Select(p => p.ToNPath()).ToArray();

            Backend.Current.AddCSharpAction(
                setup: nameof(ActionGenerateProjectFiles),
                targetFiles: targets,
                inputs: inputFiles.ToArray(),
                action: Run,
                actionData: arguments);

            return targets;
        }

        private static AndroidProjectGradle CreateProject(Arguments arguments)
        {
            // The device types are derived from the architecture flags and passed to whichever
            // project kind is built.
            var supportedTargetDeviceTypes = AndroidTargetDeviceType.GetTargetDeviceTypes(arguments.Architectures);
            switch (arguments.BuildSystem)
            {
                case AndroidBuildSystem.Gradle:
                    return new AndroidProjectGradle(
                        arguments.ProjectPath,
                        arguments.GradleProjectCreateInfo,
                        supportedTargetDeviceTypes);

                case AndroidBuildSystem.VisualStudio:
                    return new AndroidProjectVisualStudioGradle(
                        arguments.ProjectPath,
                        arguments.VisualStudioCreateInfo,
                        arguments.GradleProjectCreateInfo,
                        supportedTargetDeviceTypes);

                default:
                    throw new NotImplementedException($"Unknown android build system: {arguments.BuildSystem}");
            }
        }
    }
}

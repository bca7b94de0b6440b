/*
 * Supplied: the program calls this class, which the repository does not have. It sets up one action
 * that writes the project's packages as the AppDependencies protocol buffer the Play Store reads:
 * a unity_library (name, version) for each package, and for each package with dependencies the
 * indexes of those in the list. It is written field by field with Google.Protobuf's CodedOutputStream.
 */
using System;
using System.IO;
using System.Linq;
using AndroidPlayerBuildProgram.Data;
using Bee.Core;
using Google.Protobuf;
using NiceIO;

namespace AndroidPlayerBuildProgram
{
    static class WritePlayDependencies
    {
        public static NPath Setup(NPath targetFile, NPath[] inputFiles, AndroidUnityPackageInfo[] packages)
        {
            Backend.Current.AddCSharpAction(nameof(WritePlayDependencies), new[] { targetFile }, inputFiles, Run, packages);
            return targetFile;
        }

        static void Run(CSharpActionContext context, AndroidUnityPackageInfo[] packages)
        {
            var names = packages.Select(package => package.name).ToList();
            context.Targets[0].WriteAllBytes(Message(output =>
            {
                foreach (var package in packages)
                    Field(output, 1, Message(library => Field(library, 4, Message(unityLibrary =>
                    {
                        Field(unityLibrary, 1, ByteString.CopyFromUtf8(package.name));
                        Field(unityLibrary, 2, ByteString.CopyFromUtf8(package.version));
                    }))));
                for (var i = 0; i < packages.Length; i++)
                    if (packages[i].dependencies.Length > 0)
                        Field(output, 2, Message(dependencies =>
                        {
                            dependencies.WriteTag(1, WireFormat.WireType.Varint);
                            dependencies.WriteInt32(i);
                            Field(dependencies, 2, Message(indexes =>
                            {
                                foreach (var index in packages[i].dependencies.Select(dependency => names.IndexOf(dependency.name)).Where(index => index >= 0))
                                    indexes.WriteInt32(index);
                            }));
                        }));
            }).ToByteArray());
        }

        /// <summary>The bytes a message's fields make.</summary>
        static ByteString Message(Action<CodedOutputStream> write)
        {
            var stream = new MemoryStream();
            using (var output = new CodedOutputStream(stream, true))
                write(output);
            return ByteString.CopyFrom(stream.ToArray());
        }

        /// <summary>A length-delimited field: a string, a message or packed numbers.</summary>
        static void Field(CodedOutputStream output, int number, ByteString bytes)
        {
            output.WriteTag(number, WireFormat.WireType.LengthDelimited);
            output.WriteBytes(bytes);
        }
    }
}

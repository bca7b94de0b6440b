// Stand-in for the build system's library (PlayerBuildProgramLibrary): finding which of a
// platform's features (members written "Namespace.Type::member") managed assemblies reference.
// An action reads each assembly's metadata and writes the features it references, one a line;
// a validator reads those files back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Bee.Core;
using NiceIO;

namespace PlayerBuildProgramLibrary
{
    /// <summary>The features a platform looks for.</summary>
    public abstract class FeatureChecks
    {
        public abstract string[] Features { get; }
    }

    public class FeatureValidator
    {
        readonly HashSet<string> m_Features;
        readonly HashSet<string> m_Used = new HashSet<string>();

        /// <summary>Reads the files of <paramref name="checkedFiles"/> that exist.</summary>
        public FeatureValidator(IEnumerable<string> features, IEnumerable<NPath> checkedFiles)
        {
            m_Features = new HashSet<string>(features);
            foreach (var file in (checkedFiles ?? Enumerable.Empty<NPath>()).Where(f => f.FileExists()))
                m_Used.UnionWith(file.ReadAllLines().Where(l => l.Length > 0));
        }

        /// <summary>Whether <paramref name="feature"/> is one of the checked features and some assembly references it.</summary>
        public bool IsUsed(string feature) => m_Features.Contains(feature) && m_Used.Contains(feature);
    }

    public static class FeatureExtractor
    {
        public class Arguments
        {
            public string Assembly;
            public string[] Features;
        }

        /// <summary>One action per assembly; gives each assembly with the file its action writes.</summary>
        public static IEnumerable<KeyValuePair<NPath, NPath>> Setup(FeatureChecks checks, IEnumerable<NPath> assemblies, NPath artifactsDirectory)
        {
            var result = new List<KeyValuePair<NPath, NPath>>();
            foreach (var assembly in assemblies)
            {
                var target = artifactsDirectory.Combine(assembly.FileName + ".features.txt");
                Backend.Current.AddCSharpAction(
                    $"FeatureExtractor {assembly.FileName}",
                    new[] { target },
                    new[] { assembly },
                    Run,
                    new Arguments { Assembly = assembly.ToString(), Features = checks.Features });
                result.Add(new KeyValuePair<NPath, NPath>(assembly, target));
            }
            return result;
        }

        static void Run(CSharpActionContext context, Arguments arguments)
        {
            var wanted = new HashSet<string>(arguments.Features);
            var found = new SortedSet<string>(StringComparer.Ordinal);
            using (var stream = File.OpenRead(arguments.Assembly))
            using (var pe = new PEReader(stream))
            {
                var reader = pe.GetMetadataReader();
                foreach (var handle in reader.MemberReferences)
                {
                    var member = reader.GetMemberReference(handle);
                    var name = TypeName(reader, member.Parent) + "::" + reader.GetString(member.Name);
                    if (wanted.Contains(name))
                        found.Add(name);
                }
            }
            context.Targets[0].WriteAllText(string.Join("\n", found) + (found.Count > 0 ? "\n" : ""));
        }

        static string TypeName(MetadataReader reader, EntityHandle handle)
        {
            switch (handle.Kind)
            {
                case HandleKind.TypeReference:
                    var reference = reader.GetTypeReference((TypeReferenceHandle)handle);
                    var ns = reader.GetString(reference.Namespace);
                    return (ns.Length > 0 ? ns + "." : "") + reader.GetString(reference.Name);
                case HandleKind.TypeDefinition:
                    var definition = reader.GetTypeDefinition((TypeDefinitionHandle)handle);
                    var dns = reader.GetString(definition.Namespace);
                    return (dns.Length > 0 ? dns + "." : "") + reader.GetString(definition.Name);
                default:
                    return string.Empty;
            }
        }
    }
}

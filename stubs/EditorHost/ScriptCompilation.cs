/*
 * Stand-in for the editor's script compilation: every C# script under the project's Assets is
 * compiled into one assembly, against the assemblies the editor has loaded, and loaded into the
 * editor, so the project's own classes (a user's AndroidProjectFilesModifier) are found like the
 * module's; the static constructors of its [InitializeOnLoad] classes run then. A script that does
 * not compile stops the verb with the compiler's errors. The scripts outside any Editor folder are
 * the player's assembly, which the engine writes into the staging area.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using UnityEditor;
using UnityEditor.Android;

namespace EditorHost
{
    public static partial class Program
    {
        static void CompileProjectScripts(string assets)
        {
            var scripts = Directory.Exists(assets) ? Directory.GetFiles(assets, "*.cs", SearchOption.AllDirectories).OrderBy(s => s).ToArray() : Array.Empty<string>();
            if (scripts.Length == 0)
                return;
            // The editor has its module's libraries loaded before it compiles the project.
            foreach (var name in typeof(TargetExtension).Assembly.GetReferencedAssemblies())
                Assembly.Load(name);
            var assembly = Assembly.Load(Compile(scripts));
            foreach (var type in assembly.GetTypes().Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        /// <summary>The image of the assembly Assembly-CSharp compiled from <paramref name="scripts"/>.</summary>
        static byte[] Compile(string[] scripts)
        {
            var references = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.Location != "")
                .Select(a => MetadataReference.CreateFromFile(a.Location));
            var trees = scripts.Select(s => CSharpSyntaxTree.ParseText(File.ReadAllText(s), path: Path.GetRelativePath(Directory.GetCurrentDirectory(), s)));
            var compilation = CSharpCompilation.Create("Assembly-CSharp", trees, references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using var image = new MemoryStream();
            var result = compilation.Emit(image);
            if (!result.Success)
                throw new Exception("Scripts have compiler errors:\n" + string.Join("\n", result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
            return image.ToArray();
        }
    }
}

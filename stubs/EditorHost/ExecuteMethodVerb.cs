/*
 * The editor's execute-method command-line option: execute-method CLASS.METHOD calls a static
 * method of the loaded assemblies by its full name, as the editor does for its test runners (the
 * module's AndroidTests entry points). What the method logs is printed, then the player settings
 * that those entry points prepare: the application entry and the IL2CPP compiler configuration.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.Build;

namespace EditorHost
{
    public static partial class Program
    {
        static int ExecuteMethod(Options options)
        {
            Load(options);
            var name = options.Arguments.FirstOrDefault() ?? "";
            var dot = name.LastIndexOf('.');
            var type = dot < 0 ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name.Substring(0, dot))).FirstOrDefault(t => t != null);
            var method = type?.GetMethod(name.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method == null)
                throw new Exception($"executeMethod: no static method '{name}' without parameters in the loaded assemblies");
            method.Invoke(null, null);
            Console.WriteLine("Application entry: " + PlayerSettings.Android.applicationEntry);
            Console.WriteLine("IL2CPP compiler configuration: " + PlayerSettings.GetIl2CppCompilerConfiguration(NamedBuildTarget.Android));
            return 0;
        }
    }
}

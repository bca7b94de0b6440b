/*
 * Turns native addresses in a shared library into demangled function names with source locations
 * by running the NDK addr2line once for all addresses (-C demangle, -f functions, -p one line
 * each).
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace UnityEditor.Android
{
    public class Addr2LineWrapper
    {
        public static string[] Run(string libPath, IEnumerable<string> addresses)
        {
            var toolPath = AndroidNDKTools.GetInstanceOrThrow().Addr2LinePath;

            var psi = new ProcessStartInfo
            {
                FileName = toolPath,
                Arguments = $"-C -f -p -e \"{libPath}\" " + string.Join(" ", addresses.ToArray()),
                WorkingDirectory = "",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                StandardOutputEncoding = Encoding.UTF8
            };
            // Splitting only on '\n' leaves any '\r' in place and yields a trailing empty entry
            // when the output ends with a newline.
            return Command.Run(psi, null, null).Split('\n');
        }
    }
}

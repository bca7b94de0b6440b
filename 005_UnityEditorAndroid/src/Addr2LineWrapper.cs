/*
 * Runs the NDK addr2line tool on a native library to turn addresses into demangled function names
 * with source locations, returning its output split into lines.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace UnityEditor.Android
{
    public class Addr2LineWrapper
    {
        public static string[] Run(string libPath, IEnumerable<string> addresses)
        {
            var addr2Line = AndroidNDKTools.GetInstanceOrThrow().Addr2LinePath;

            // The -C, -f and -p flags ask for demangled names, function names and one readable
            // line per address; GetInstanceOrThrow throws when the NDK tools cannot be found.
            var startInfo = new ProcessStartInfo(addr2Line)
            {
                Arguments = "-C -f -p -e \"" + libPath + "\" " + string.Join(" ", addresses.ToArray()),
                WorkingDirectory = "",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                StandardOutputEncoding = Encoding.UTF8
            };

            string output = Command.Run(startInfo, null, null);
            // Output is split only on '\n', so a trailing newline leaves a final empty element.
            return output.Split(new[] { '\n' });
        }
    }
}

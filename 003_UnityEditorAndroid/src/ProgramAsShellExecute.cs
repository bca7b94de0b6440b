/*
 * Lets a caller start the inherited process with a ProcessStartInfo it has fully prepared itself.
 */
using System.Diagnostics;
using UnityEditor.Utils;

namespace UnityEditor.Android
{
    class ProgramAsShellExecute : Program
    {
        public void Start(ProcessStartInfo psi)
        {
            _process.StartInfo = psi;
            _process.Start();
        }
    }
}

/*
 * Declares Mono and IL2CPP as the supported scripting back ends for this platform.
 */
using UnityEditor.Modules;

namespace UnityEditor.Android
{
    class AndroidScriptingImplementations : DefaultScriptingImplementations
    {
        public override ScriptingImplementation[] Supported()
        {
            return new[] { ScriptingImplementation.Mono2x, ScriptingImplementation.IL2CPP };
        }

        /// <summary>
        /// Enables exactly the supported set, so each call builds a new array.
        /// </summary>
        public override ScriptingImplementation[] Enabled()
        {
            return Supported();
        }
    }
}

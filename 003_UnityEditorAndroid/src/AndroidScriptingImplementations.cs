/*
 * Declares Mono and IL2CPP as the back-ends Android builds support.
 */
using UnityEditor.Modules;

namespace UnityEditor.Android
{
    internal class AndroidScriptingImplementations : DefaultScriptingImplementations
    {
        public override ScriptingImplementation[] Supported()
        {
            return new[] { ScriptingImplementation.Mono2x, ScriptingImplementation.IL2CPP };
        }

        public override ScriptingImplementation[] Enabled()
        {
            // Returning Supported() keeps the enabled list identical to the supported one.
            return Supported();
        }
    }

}

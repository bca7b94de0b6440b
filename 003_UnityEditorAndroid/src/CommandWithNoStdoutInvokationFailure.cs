/*
 * Declares an exception type whose only data is the message given to its constructor.
 */
using System;

namespace UnityEditor.Android
{
    class CommandWithNoStdoutInvokationFailure : Exception
    {
        public CommandWithNoStdoutInvokationFailure(string message)
            : base(message)
        {
        }
    }
}

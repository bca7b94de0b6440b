/*
 * Exception that carries only a message string, passed unchanged to the base Exception.
 */
using System;

namespace UnityEditor.Android
{
    class ProcessAbortedException : Exception
    {
        public ProcessAbortedException(string message) : base(message)
        {
        }
    }
}

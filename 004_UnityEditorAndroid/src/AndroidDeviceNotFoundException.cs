/*
 * An exception whose message is built from a format string and its arguments by string.Format.
 */
using System;

namespace UnityEditor.Android
{
    class AndroidDeviceNotFoundException : Exception
    {
        public AndroidDeviceNotFoundException(string message, params object[] args)
            : base(string.Format(message, args)) {}
    }
}

/*
 * Defines the exception raised when a deployment's device goes away, with its message built from a
 * format string.
 */
using System;

namespace UnityEditor.Android
{
    /// <summary>
    /// Exception class that is thrown when a device being used in an Android deployment
    /// exits prematurely, for example it is disconnected or killed before a deployment
    /// completes.
    /// VS Tools for Unity catches this exception specifically when we wait for task
    /// completion to identify when a device has unexpectedly disconnected.  We should not rename
    /// this unless we have coordinated rename with VS Tools for Unity.
    /// </summary>
    internal class AndroidDeviceNotFoundException : Exception
    {
        /// <summary>
        /// String.Format fills placeholders from args, so ("Device {0} lost", "X") yields "Device X
        /// lost"; a placeholder index beyond args throws FormatException.
        /// </summary>
        public AndroidDeviceNotFoundException(string message, params object[] args) : base(String.Format(message, args))
        { }
    }
}

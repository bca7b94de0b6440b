/*
 * Writes informational and warning messages to standard output, each prefixed with its severity
 * label.
 */
using System;

namespace Unity.Android.Gradle
{
    public static class Logging
    {
        public static void LogInfo(string message)
        {
            Console.WriteLine($"info: {message}");
        }

        public static void LogWarning(string message)
        {
            Console.WriteLine($"warning: {message}");
        }
    }
}

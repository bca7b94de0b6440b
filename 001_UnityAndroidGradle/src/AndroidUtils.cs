/*
 * Extension helpers that swap path separator characters, plus a reader that pulls the declared
 * package name out of a source file by scanning it line by line.
 */
using NiceIO;

namespace Unity.Android.Gradle
{
    internal static class AndroidUtils
    {
        public static string ForwardSlashes(this string path)
        {
            return path.Replace("\\", "/");
        }

        public static string BackwardsSlashes(this string path)
        {
            return path.Replace("/", "\\");
        }

        /// <summary>
        /// Returns what follows the first trimmed line that starts with the keyword, cut at the
        /// first semicolon. For example, "package com.example.app;" gives "com.example.app". If no
        /// line matches, the result is an empty string.
        /// </summary>
        public static string ParseJavaPackage(string path)
        {
            string package = string.Empty;
            var lines = path.ToNPath().ReadAllLines();
            foreach (var line in lines)
            {
                var trimmedLine = line?.Trim() ?? "";
                if (trimmedLine.StartsWith("package"))
                {
                    package = trimmedLine.Substring("package".Length).TrimStart();

                    var splitIndex = package.IndexOf(';');
                    if (splitIndex > 0)
                        package = package.Substring(0, splitIndex).TrimEnd();

                    break;
                }
            }

            return package;
        }
    }
}

/*
 * Finds and validates a 64-bit JDK whose major version is 11 for Android builds. A single shared
 * instance supplies the names, preference keys, environment variable and embedded subpath through
 * its overrides. GetDefaultDirectory prefers the embedded copy. GuessDirectory tries JAVA_HOME,
 * then the registry on Windows, then wildcard install folders, and returns the first directory
 * that passes Validate. Validate applies the base check, requires java and javac under bin, and
 * finally runs "java -version" to check its version and bitness.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditorInternal;

namespace UnityEditor.Android
{
    internal class AndroidJavaRoot : AndroidRoot
    {
        /// <summary>
        /// Only Major (11) is compared with the parsed Java version; the full value is exposed as
        /// RequiredVersion.
        /// </summary>
        static readonly Version k_version = new Version(11, 0, 14, 1);
        private static AndroidJavaRoot s_Instance;

        public override string Name => "Java Development Kit (JDK)";

        public override string ShortName => "JDK";

        public override Version RequiredVersion => k_version;

        public string Version => "11.0.14.1+1";

        protected override string EmbeddedPreferenceKey => "JdkUseEmbedded";

        protected override string DirectoryPreferenceKey => "Jdk11Path";

        protected override string BrowseErrorMessageDetails => "Android development requires JDK 11 64-bit. Having Java Runtime Environment (JRE) installed is not sufficient.";

        protected override string EnvironmentVarName => "JAVA_HOME";

        protected override string EmbeddedDirSubPath => "artifacts/OpenJDK";

        public static AndroidJavaRoot GetInstance()
        {
            // Created on the first call and reused afterwards; the private constructor below keeps
            // other code from making more instances.
            return s_Instance ?? (s_Instance = new AndroidJavaRoot());
        }

        AndroidJavaRoot()
        {
        }

        internal override string GetDefaultDirectory()
        {
            var embeddedCandidate = GetEmbeddedDirectory();

            // When the embedded folder is absent, the result is an OpenJDK folder under the
            // Android player install directory, and that folder's existence is not checked here.
            return System.IO.Directory.Exists(embeddedCandidate)
                ? ConvertToOSPath(embeddedCandidate)
                : ConvertToOSPath(System.IO.Path.Combine(GetAndroidPlayerInstallDirectory(), "OpenJDK"));
        }

        protected override string GuessDirectory()
        {
            // JAVA_HOME takes priority over every other source whenever it points at a kit that
            // passes Validate.
            var dir = Environment.GetEnvironmentVariable(EnvironmentVarName);
            var v = Validate(dir);
            if (v.Success)
                return v.RootDirectory;

            string[] candidates;

            if (Utils.IsWindows)
            {
                // On Windows the registry key for JDK 11 is tried next, before any folder
                // patterns.
                dir = RegistryUtil.GetRegistryStringValue(@"SOFTWARE\JavaSoft\Java Development Kit\11", "JavaHome");
                v = Validate(dir);
                if (v.Success)
                    return v.RootDirectory;

                candidates = new[]
                {
                    Environment.GetEnvironmentVariable("ProgramFiles") + @"\Java*\jdk*\"
                };
            }
            else
            {
                candidates = new[]
                {
                    "/System/Library/Frameworks/JavaVM.framework/Versions/CurrentJDK/Home/",
                    "/System/Library/Frameworks/JavaVM.framework/Versions/Current/Home/",
                    "/Library/Java/JavaVirtualMachines/*/Contents/Home/",
                    "/System/Library/Java/JavaVirtualMachines/*/Contents/Home/",
                    "/System/Library/Frameworks/JavaVM.framework/Versions/*/Home/",
                    "/usr/lib/jvm/default-java",
                    "/etc/alternatives/java_sdk",
                    "/usr/lib/jvm/java",
                    "/usr/lib/jvm/*/",
                    "/opt/java*"
                };
            }

            // Each pattern is expanded into candidate paths, and the first one that validates is
            // returned, so the order of the arrays above sets the search priority.
            foreach (var p in candidates.SelectMany(AndroidFileLocator.Find))
            {
                v = Validate(p);
                if (v.Success)
                    return v.RootDirectory;
            }

            // An empty string tells the caller that no suitable kit was found.
            return string.Empty;
        }

        internal static string GetJavaBinToolPath(string directory)
        {
            return UnityEditor.Utils.Paths.Combine(directory, "bin", Utils.Exe("java"));
        }

        internal static string GetJavacBinToolPath(string directory)
        {
            return UnityEditor.Utils.Paths.Combine(directory, "bin", Utils.Exe("javac"));
        }

        public override ValidationResult Validate(string directory)
        {
            var result = base.Validate(directory);

            if (!result.Success)
            {
                return result;
            }

            // Both tools must exist, because a runtime-only install has java but no javac.
            if (!System.IO.File.Exists(GetJavaBinToolPath(directory))
                || !System.IO.File.Exists(GetJavacBinToolPath(directory)))
            {
                return ValidationResult.GetWithError("Unable to detect " + ShortName + " in the selected directory.");
            }

            return ValidateJavaVersion(directory);
        }

        static ValidationResult ValidateJavaVersion(string directory)
        {
            try
            {
                var javaVersionOutput = Command.Run(GetJavaBinToolPath(directory), "-version", "", "Failed to determine java version");

                if (string.IsNullOrEmpty(javaVersionOutput))
                {
                    return ValidationResult.GetWithError("Unable to detect Java version.");
                }

                var pattern1 = new Regex("version \"1.(\\d+)", RegexOptions.IgnoreCase);
                var pattern2 = new Regex("version \"(\\d+)", RegexOptions.IgnoreCase);
                // The version stays 0 when neither pattern matches, which fails the check below
                // and is reported as version '0'.
                int javaVersion = 0;
                Match match = pattern1.Match(javaVersionOutput);
                if (match.Success)
                {
                    javaVersion = Convert.ToInt32(match.Groups[1].Value);
                }
                else
                {
                    match = pattern2.Match(javaVersionOutput);
                    if (match.Success)
                    {
                        javaVersion = Convert.ToInt32(match.Groups[1].Value);
                    }
                }

                // The output must also contain "64-Bit" with that exact casing, so a matching
                // 32-bit kit is still rejected.
                if (javaVersion == k_version.Major && javaVersionOutput.Contains("64-Bit"))
                {
                    return ValidationResult.GetValid(directory);
                }

                return ValidationResult.GetWithError($"Incompatible Java version '{javaVersion}'.");
            }
            catch
            {
                // Any exception from running the tool or converting the number becomes an error
                // result instead of propagating to the caller.
                return ValidationResult.GetWithError("Failed to detect Java version.");
            }
        }
    }
}

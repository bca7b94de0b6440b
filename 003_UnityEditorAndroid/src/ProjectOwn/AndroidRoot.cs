/*
 * The project's own classes that no part holds, written from their callers: the base of the SDK,
 * NDK, JDK and Gradle roots (where a tool lives, from the embedded copy, a folder the user chose or
 * a guess, kept in editor preferences), its validation result, the SDK and keystore roots, the
 * component properties an Android tool folder carries, and the glob file finder the roots use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEditor.Android
{
    /// <summary>
    /// Holds one of two outcomes: on success RootDirectory is set and ErrorMessage stays null; on
    /// failure ErrorMessage is set and RootDirectory stays null.
    /// </summary>
    internal class ValidationResult
    {
        public bool Success { get; private set; }
        public string RootDirectory { get; private set; }
        public string ErrorMessage { get; private set; }

        public static ValidationResult GetValid(string directory) => new ValidationResult { Success = true, RootDirectory = directory };
        public static ValidationResult GetWithError(string error) => new ValidationResult { Success = false, ErrorMessage = error };
    }

    /// <summary>
    /// Keeps two editor preferences per tool: whether to use the embedded copy, and a folder the
    /// user chose. Because the base constructor reads the preference keys, subclasses must return
    /// keys that do not depend on their own constructor having run.
    /// </summary>
    internal abstract class AndroidRoot
    {
        public abstract string Name { get; }
        public abstract string ShortName { get; }
        public virtual Version RequiredVersion => null;
        protected abstract string EmbeddedPreferenceKey { get; }
        protected abstract string DirectoryPreferenceKey { get; }
        protected abstract string EnvironmentVarName { get; }
        protected virtual string BrowseErrorMessageDetails => string.Empty;
        protected virtual string EmbeddedDirSubPath => string.Empty;
        protected virtual string MacOSAppSubPath => string.Empty;

        /// <summary>
        /// Raised by the two setters only when a value actually changes, and by SyncPreferences
        /// only when the resolved root moves.
        /// </summary>
        public event Action<AndroidRoot> OnRootPathChanged;

        bool m_UseEmbedded;
        string m_CustomDirectory;

        protected AndroidRoot()
        {
            ReadPreferences();
        }

        void ReadPreferences()
        {
            // With no stored preferences, the embedded copy is used and the custom folder is
            // empty.
            m_UseEmbedded = EditorPrefs.GetBool(EmbeddedPreferenceKey, true);
            m_CustomDirectory = EditorPrefs.GetString(DirectoryPreferenceKey, string.Empty);
        }

        public bool UseEmbedded
        {
            get => m_UseEmbedded;
            set
            {
                // Returning early on an unchanged value avoids both the preference write and a
                // spurious event.
                if (m_UseEmbedded == value) return;
                m_UseEmbedded = value;
                EditorPrefs.SetBool(EmbeddedPreferenceKey, value);
                OnRootPathChanged?.Invoke(this);
            }
        }

        public string CustomDirectory
        {
            get => m_CustomDirectory;
            set
            {
                if (m_CustomDirectory == value) return;
                // Null is stored as empty, so GetRootDirectory treats it as unset and falls back
                // to guessing.
                m_CustomDirectory = value ?? string.Empty;
                EditorPrefs.SetString(DirectoryPreferenceKey, m_CustomDirectory);
                OnRootPathChanged?.Invoke(this);
            }
        }

        /// <summary>Takes in the preferences changed elsewhere; tells the listeners when the root moved.</summary>
        public void SyncPreferences()
        {
            // Compares the resolved root rather than the raw preferences. For example, a changed
            // custom folder while the embedded copy is in use raises no event.
            var before = GetRootDirectory();
            ReadPreferences();
            if (before != GetRootDirectory())
                OnRootPathChanged?.Invoke(this);
        }

        /// <summary>The embedded folder when chosen, else the user's folder, else a guessed one.</summary>
        public string GetRootDirectory()
        {
            // For example, with UseEmbedded false and an empty CustomDirectory, the SDK root comes
            // from GuessDirectory's environment variable lookup.
            if (UseEmbedded)
                return GetDefaultDirectory();
            return string.IsNullOrEmpty(CustomDirectory) ? GuessDirectory() : CustomDirectory;
        }

        internal abstract string GetDefaultDirectory();
        protected abstract string GuessDirectory();

        public virtual ValidationResult Validate(string directory)
        {
            // TrimEnd drops the trailing space when there are no details, leaving "SDK directory
            // is not set."
            if (string.IsNullOrEmpty(directory))
                return ValidationResult.GetWithError($"{ShortName} directory is not set. {BrowseErrorMessageDetails}".TrimEnd());
            if (!Directory.Exists(directory))
                return ValidationResult.GetWithError($"{ShortName} directory '{directory}' does not exist.");
            return ValidationResult.GetValid(directory);
        }

        protected virtual string FindMacOSAppPath(string directory) => string.Empty;
        protected string GetRootPathInsideMacOSApp(string appPath) => Path.Combine(appPath, MacOSAppSubPath);
        protected string GetEmbeddedDirectory() => Path.Combine(Unsupported.GetBaseUnityDeveloperFolder(), EmbeddedDirSubPath);
        protected static string GetAndroidPlayerInstallDirectory() => BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.Android, BuildOptions.None);
        protected static string ConvertToOSPath(string path) => path?.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
    }

    internal class AndroidSDKRoot : AndroidRoot
    {
        static AndroidSDKRoot s_Instance;
        /// <summary>
        /// Created lazily on first call without a lock; the private constructor keeps this the only
        /// instance.
        /// </summary>
        public static AndroidSDKRoot GetInstance() => s_Instance ?? (s_Instance = new AndroidSDKRoot());
        AndroidSDKRoot() { }

        public override string Name => "Android SDK";
        public override string ShortName => "SDK";
        protected override string EmbeddedPreferenceKey => "SdkUseEmbedded";
        protected override string DirectoryPreferenceKey => "AndroidSdkRoot";
        protected override string EnvironmentVarName => "ANDROID_SDK_ROOT";

        /// <summary>
        /// The SDK folder inside the Android playback engine folder, with both slash kinds turned
        /// into the platform separator.
        /// </summary>
        internal override string GetDefaultDirectory() => ConvertToOSPath(Path.Combine(GetAndroidPlayerInstallDirectory(), ShortName));

        protected override string GuessDirectory()
        {
            // ANDROID_SDK_ROOT is tried before ANDROID_HOME, and the first one that validates
            // wins. An unset variable gives null, which Validate rejects, so the loop moves on. An
            // empty result means neither variable pointed at an existing folder.
            foreach (var name in new[] { EnvironmentVarName, "ANDROID_HOME" })
            {
                var result = Validate(Environment.GetEnvironmentVariable(name));
                if (result.Success)
                    return result.RootDirectory;
            }
            return string.Empty;
        }
    }

    /// <summary>The folder the project's keystores are kept in, an editor preference.</summary>
    internal class AndroidKeystoresDedicatedLocationRoot
    {
        const string k_PreferenceKey = "AndroidKeystoresDedicatedLocation";
        static AndroidKeystoresDedicatedLocationRoot s_Instance;
        public static AndroidKeystoresDedicatedLocationRoot GetInstance() => s_Instance ?? (s_Instance = new AndroidKeystoresDedicatedLocationRoot());

        public string Path
        {
            // Read from preferences on every access, not cached; the default is the user's profile
            // folder in Unity separators.
            get => EditorPrefs.GetString(k_PreferenceKey, UnityEditor.Utils.Paths.ConvertSeparatorsToUnity(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)));
            set => EditorPrefs.SetString(k_PreferenceKey, UnityEditor.Utils.Paths.ConvertSeparatorsToUnity(value));
        }
    }

    /// <summary>The source.properties file an Android SDK component folder carries.</summary>
    internal class AndroidComponentProperties
    {
        public string PackageDescription { get; private set; }
        public Version PackageRevision { get; private set; }

        /// <summary>Null when the folder has no source.properties.</summary>
        public static AndroidComponentProperties Read(string directory)
        {
            var file = string.IsNullOrEmpty(directory) ? null : Path.Combine(directory, "source.properties");
            if (file == null || !File.Exists(file))
                return null;
            // Each line is split at its first '=' only, so a value may itself contain '='; lines
            // without '=' are skipped. A key repeated in the file makes ToDictionary throw.
            var values = File.ReadAllLines(file).Select(l => l.Split('=', 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            values.TryGetValue("Pkg.Desc", out var description);
            values.TryGetValue("Pkg.Revision", out var revision);
            // The part after the first '-' is dropped, so "30.0.3-rc1" gives 30.0.3. A lone "30"
            // does not parse, since Version needs at least two parts. Any revision that fails to
            // parse becomes 0.0.
            Version.TryParse((revision ?? "").Split('-')[0], out var version);
            return new AndroidComponentProperties { PackageDescription = description, PackageRevision = version ?? new Version() };
        }
    }

    /// <summary>Finds the files or folders a path with * wildcards in its parts names.</summary>
    internal static class AndroidFileLocator
    {
        public static string[] Find(string searchPattern)
        {
            if (string.IsNullOrEmpty(searchPattern))
                return new string[0];
            var full = searchPattern.Replace('\\', '/');
            var rooted = full.StartsWith("/");
            var parts = full.Split('/', StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<string> current = new[] { rooted ? "/" : (Path.IsPathRooted(full) ? "" : ".") };
            if (!rooted && Path.IsPathRooted(full))
            {
                current = new[] { parts[0] + "/" };
                parts = parts.Skip(1).ToArray();
            }
            foreach (var part in parts)
            {
                // Each level is gathered into a list before the next part is applied. Paths that
                // do not exist yield nothing on the next step.
                current = current.SelectMany(dir =>
                {
                    if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
                    // A part without '*' is joined without checking that it exists; a wildcard
                    // part matches files and folders in that one directory only.
                    if (!part.Contains('*')) return new[] { Path.Combine(dir, part) };
                    return Directory.EnumerateFileSystemEntries(dir, part);
                }).ToList();
            }
            // Drops literal trailing names that do not exist on disk.
            return current.Where(p => File.Exists(p) || Directory.Exists(p)).ToArray();
        }
    }
}

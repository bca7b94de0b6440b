/*
 * Finds and validates the Android NDK install the build uses. A single lazily created instance
 * picks candidate directories from several places: the player install folder, the embedded copy in
 * source builds, and the ANDROID_NDK_HOME and ANDROID_NDK_ROOT environment variables. Each
 * candidate goes through Validate. Validate accepts a directory only when its component properties
 * name "Android NDK" and match k_PackageRevision exactly. On macOS, when those properties are
 * missing, Validate falls back to searching app bundles inside the selected directory.
 */
using System;
using System.IO;
using UnityEditor;
using UnityEngine;

namespace UnityEditor.Android
{
    internal class AndroidNDKRoot : AndroidRoot
    {
        /// <summary>
        /// Exact revision every check compares against; any other revision fails, newer ones
        /// included.
        /// </summary>
        private static readonly System.Version k_PackageRevision = new System.Version(23, 1, 7779620);
        private const string k_Version = "r23b";
        public string VersionString { get { return k_Version + " (64-bit)"; } }

        protected const string k_PackageDescription = "Android NDK";

        static AndroidNDKRoot s_Instance;

        public static AndroidNDKRoot GetInstance()
        {
            // Created on the first call and reused for every later call.
            return s_Instance != null ? s_Instance : (s_Instance = new AndroidNDKRoot());
        }

        /// <summary>
        /// Protected so callers go through GetInstance, while subclasses can still override the
        /// virtual hooks below.
        /// </summary>
        protected AndroidNDKRoot()
        {

        }

        public override string Name { get { return k_PackageDescription; } }

        public override string ShortName { get { return "NDK"; } }

        public override Version RequiredVersion { get { return k_PackageRevision; } }

        /// <summary>
        /// Keys and subpaths handed to the AndroidRoot base class through these overrides.
        /// </summary>
        protected override string DirectoryPreferenceKey { get { return "AndroidNdkRootR23B"; } }

        protected override string EnvironmentVarName { get { return "ANDROID_NDK_ROOT"; } }

        protected override string EmbeddedPreferenceKey { get { return "NdkUseEmbedded"; } }

        protected override string EmbeddedDirSubPath { get { return "External/NonRedistributable/Android ndk/builds"; } }

        protected override string MacOSAppSubPath { get { return "Contents/NDK"; } }

        /// <summary>
        /// Starts from the "NDK" folder under the player install directory and uses the validated
        /// root when it checks out. If it fails, the unvalidated path is still returned.
        /// </summary>
        internal override string GetDefaultDirectory()
        {
            string directory = Path.Combine(GetAndroidPlayerInstallDirectory(), ShortName);
            ValidationResult result = Validate(directory);
            if (result.Success)
            {
                directory = result.RootDirectory;
            }

            // If building from editor source, always use embedded NDK.
            if (IsSourceBuild())
            {
                // In source builds the embedded NDK replaces the earlier choice, but only when it
                // validates itself.
                result = Validate(GetEmbeddedDirectory());
                if (result.Success)
                {
                    directory = result.RootDirectory;
                }
            }

            return ConvertToOSPath(directory);
        }

        /// <summary>
        /// Tries ANDROID_NDK_HOME before ANDROID_NDK_ROOT, and the first variable whose location
        /// validates wins. Returns an empty string when neither does.
        /// </summary>
        protected override string GuessDirectory()
        {
            // https://developer.android.com/studio/command-line/variables.html#envar
            // https://developer.android.com/ndk/guides/other_build_systems#overview
            string[] platformVarNames = new string[] {
                "ANDROID_NDK_HOME",
                EnvironmentVarName
            };

            foreach (var varName in platformVarNames)
            {
                var location = System.Environment.GetEnvironmentVariable(varName);
                ValidationResult result = Validate(location);
                if (result.Success) return result.RootDirectory;
            }

            return string.Empty;
        }

        public override ValidationResult Validate(string directory)
        {
            // With validation turned off, any directory is reported valid without being inspected.
            if (ValidationIsDisabled()) return ValidationResult.GetValid(directory);

            var baseValidation = base.Validate(directory);
            // A base-class failure is returned unchanged, before any properties file is read.
            if (!baseValidation.Success) return baseValidation;

            string hintString = string.Format("Unity requires {0} {1} ({2}).", ShortName, VersionString, k_PackageRevision);
            string RequirementError = "Unable to detect " + ShortName + " in the selected directory. " + hintString;
            // Properties found directly in the directory decide the result here, and no app-bundle
            // search happens.
            AndroidComponentProperties properties = AndroidComponentProperties.Read(directory);
            if (properties != null)
            {
                if (properties.PackageDescription != k_PackageDescription)
                    return ValidationResult.GetWithError(RequirementError);

                if (properties.PackageRevision != k_PackageRevision)
                    return ValidationResult.GetWithError(string.Format("{0} {1} detected. {2}",
                        ShortName, properties.PackageRevision, hintString));

                return ValidationResult.GetValid(directory);
            }

            // No properties were found, so look inside a macOS app bundle. Off macOS this returns
            // empty, and the directory fails with the generic error.
            var macOsAppPath = FindMacOSAppPath(directory);
            if (string.IsNullOrEmpty(macOsAppPath)) return ValidationResult.GetWithError(RequirementError);

            var rootPath = GetRootPathInsideMacOSApp(macOsAppPath);
            properties = AndroidComponentProperties.Read(rootPath);
            // On success the valid root is the folder inside the bundle, not the directory the
            // user selected.
            if (properties.PackageRevision == k_PackageRevision) return ValidationResult.GetValid(rootPath);

            return ValidationResult.GetWithError(string.Format("{0} {1} detected. {2}",
                ShortName, properties.PackageRevision, hintString));
        }

        protected virtual bool ValidationIsDisabled()
        {
            if (EditorPrefs.GetBool("NdkDisableSettingValidation"))
            {
                Debug.LogWarning("You have disabled NDK validation. This is not supported, continue at your own risk!");
                return true;
            }

            return false;
        }

        protected virtual bool IsSourceBuild()
        {
        return Unsupported.IsSourceBuild();
        }

        /// <summary>
        /// Returns the first NDK bundle whose revision matches exactly. Otherwise it returns the
        /// bundle with the highest revision, so Validate can report which version it found. For
        /// example, bundles at 21.4 and 22.1 with no exact match yield the 22.1 bundle, which
        /// Validate then rejects.
        /// </summary>
        protected override string FindMacOSAppPath(string directory)
        {
            if (!Utils.IsMacOS) return string.Empty;

            string maxPath = String.Empty;
            // An empty Version is 0.0, so any revision that is read beats it.
            Version maxVersion = new Version();
            foreach (var appPath in Utils.EnumerateMacOSAppFiles(directory))
            {
                AndroidComponentProperties properties = AndroidComponentProperties.Read(GetRootPathInsideMacOSApp(appPath));
                if (properties != null && properties.PackageDescription == k_PackageDescription)
                {
                    if (properties.PackageRevision == k_PackageRevision)
                        return appPath;

                    if (maxVersion < properties.PackageRevision)
                    {
                        maxVersion = properties.PackageRevision;
                        maxPath = appPath;
                    }
                }
            }
            return maxPath;
        }
    }
}

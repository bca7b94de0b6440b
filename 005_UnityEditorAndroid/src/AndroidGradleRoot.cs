/*
 * Describes the Gradle install as a lazily created singleton root. It has no environment variable
 * and never guesses a location, so Gradle is either the embedded copy or a directory the user
 * chose. The default is the "gradle" folder under the platform build tools directory. Validation
 * runs the base checks first and then requires the directory to contain a single Gradle launcher
 * jar in its lib folder.
 */
using System;
using System.IO;
using UnityEditor.Utils;

namespace UnityEditor.Android
{
	class AndroidGradleRoot : AndroidRoot
	{
		static AndroidGradleRoot s_Instance;

		public override string Name
		{
			get { return "Android Gradle"; }
		}

		public override string ShortName
		{
			get { return "Gradle"; }
		}

		protected override string EmbeddedPreferenceKey
		{
			get { return "GradleUseEmbedded"; }
		}

		protected override string DirectoryPreferenceKey
		{
			get { return "GradlePath"; }
		}

		protected override string EnvironmentVarName
		{
			get { return null; }
		}

		public static AndroidGradleRoot GetInstance()
		{
			return s_Instance ?? (s_Instance = new AndroidGradleRoot());
		}

		AndroidGradleRoot(){}

		internal override string GetDefaultDirectory()
		{
			// ShortName lowercased gives "gradle", the name of the default subfolder.
			return ConvertToOSPath(Paths.Combine(BuildPipeline.GetBuildToolsDirectory(BuildTarget.Android), ShortName.ToLower()));
		}

		protected override string GuessDirectory()
		{
			//gradle is expected to be installed in specific directory or embedded
			return null;
		}

		public override ValidationResult Validate(string directory)
		{
			var baseValidation = base.Validate(directory);
			if (!baseValidation.Success)
				return baseValidation;

			string gradleLaunchJar = GetGradleLaunchJarPath(directory);
			if (string.IsNullOrEmpty(gradleLaunchJar))
				return ValidationResult.GetWithError("Unable to detect " + ShortName + " in the selected directory.");
			
			return ValidationResult.GetValid(directory);
		}

		/// <summary>
		/// Returns a path only when exactly one jar matches. For example,
		/// lib/gradle-launcher-7.5.1.jar alone is returned, while no match or two matches give
		/// null, which Validate turns into an error.
		/// </summary>
		internal static string GetGradleLaunchJarPath(string directory)
		{
			var libFolder = Paths.Combine(directory, "lib");
			string[] candidates = AndroidFileLocator.Find(System.IO.Path.Combine(libFolder, "gradle-launcher-*.jar"));
			if (candidates.Length == 1)
				return candidates[0];

			return null;
		}
	}
}

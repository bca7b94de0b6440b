/*
 * Describes the JDK as a lazily created singleton root and decides which folders count as a usable
 * JDK 11. GuessDirectory checks candidates in order: JAVA_HOME, then on Windows a registry key and
 * a Program Files glob, and elsewhere a fixed list of macOS and Linux paths. It returns the first
 * candidate that passes Validate, or an empty string. Validate runs the base checks, requires both
 * java and javac under bin, then runs java -version and accepts only major version 11 with
 * "64-Bit" in the output.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditorInternal;
using UnityEditor.Utils;

namespace UnityEditor.Android
{
	class AndroidJavaRoot : AndroidRoot
	{
		/// <summary>
		/// Only Major is used in the version check; the Version string property below is a separate
		/// display value.
		/// </summary>
		private static readonly Version k_version = new Version(11, 0, 14, 1);
		static AndroidJavaRoot s_Instance;

		public override string Name
		{
			get { return "Java Development Kit (JDK)"; }
		}

		public override string ShortName
		{
			get { return "JDK"; }
		}

		public override Version RequiredVersion
		{
			get { return k_version; }
		}

		public string Version
		{
			get { return "11.0.14.1+1"; }
		}

		protected override string EmbeddedPreferenceKey
		{
			get { return "JdkUseEmbedded"; }
		}

		protected override string DirectoryPreferenceKey
		{
			get { return "Jdk11Path"; }
		}

		protected override string BrowseErrorMessageDetails
		{
			get
			{
				return
					"Android development requires JDK 11 64-bit. Having Java Runtime Environment (JRE) installed is not sufficient.";
			}
		}

		protected override string EnvironmentVarName
		{
			get { return "JAVA_HOME"; }
		}

		protected override string EmbeddedDirSubPath
		{
			get { return "artifacts/OpenJDK"; }
		}

		public static AndroidJavaRoot GetInstance()
		{
			return s_Instance ?? (s_Instance = new AndroidJavaRoot());
		}

		AndroidJavaRoot(){}

		internal override string GetDefaultDirectory()
		{
			// The embedded JDK is preferred when its folder exists; otherwise the default is
			// OpenJDK under the platform player install folder.
			var defaultDir = GetEmbeddedDirectory();
			if (Directory.Exists(defaultDir))
				return ConvertToOSPath(defaultDir);

			return ConvertToOSPath(Path.Combine(GetAndroidPlayerInstallDirectory(), "OpenJDK"));
		}

		protected override string GuessDirectory()
		{
			var javaInstallDir = System.Environment.GetEnvironmentVariable(EnvironmentVarName);


			// The environment value is passed to Validate as read, even when the variable is
			// unset.
			var validationResult = Validate(javaInstallDir);
			if (validationResult.Success)
				return validationResult.RootDirectory;

			string[] globPatterns;
			if (Utils.IsWindows)
			{
				//try to load from registry
				javaInstallDir = RegistryUtil.GetRegistryStringValue(@"SOFTWARE\JavaSoft\Java Development Kit\11", "JavaHome", string.Empty);
				validationResult = Validate(javaInstallDir);
				if (validationResult.Success)
					return validationResult.RootDirectory;

				//Program Files should be correct in most cases
				globPatterns = new []
				{
					System.Environment.GetEnvironmentVariable("ProgramFiles") + "\\Java*\\jdk*\\",
				};
			}
			else
			{
				globPatterns = new[]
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
					"/opt/java*",
				};
			}
			
			// The patterns are tried in listed order and each glob is expanded lazily, so once a
			// directory validates, later patterns are never searched.
			foreach (var resolvedJavaDir in globPatterns.SelectMany(AndroidFileLocator.Find))
			{
				validationResult = Validate(resolvedJavaDir);
				if (validationResult.Success)
					return validationResult.RootDirectory;
			}

			// Unlike the Gradle root, failure here gives an empty string rather than null.
			return string.Empty;
		}

		internal static string GetJavaBinToolPath(string directory)
		{
			return Paths.Combine(directory, "bin", Utils.Exe("java"));
		}

		internal static string GetJavacBinToolPath(string directory)
		{
			return Paths.Combine(directory, "bin", Utils.Exe("javac"));
		}

		public override ValidationResult Validate(string directory)
		{
			var baseValidation = base.Validate(directory);
			if (!baseValidation.Success)
				return baseValidation;

			// A runtime-only install without javac fails at this point, before any process is
			// started.
			if (!File.Exists(GetJavaBinToolPath(directory)) || !File.Exists(GetJavacBinToolPath(directory)))
				return ValidationResult.GetWithError("Unable to detect " + ShortName + " in the selected directory.");
			
			return ValidateJavaVersion(directory);
		}
		
		static ValidationResult ValidateJavaVersion(string directory)
		{
			try
			{
				string result = Command.Run(GetJavaBinToolPath(directory), "-version", "", "Failed to determine java version");
				if (string.IsNullOrEmpty(result))
					return ValidationResult.GetWithError("Unable to detect Java version.");

				//result will be something like "java version "1.5.0_02"
				Regex versionNumber = new Regex("version \"1.(\\d+)", RegexOptions.Multiline);
				Regex versionValueString = new Regex("version \"(\\d+)", RegexOptions.Multiline);
				// Stays 0 when neither regex matches, which produces the "Incompatible Java
				// version '0'" error.
				int versionValue = 0;
				var match = versionNumber.Match(result);
				if (match.Success)
				{
					versionValue = Convert.ToInt32(match.Groups[1].Value);
				}
				else
				{
					match = versionValueString.Match(result);
					if (match.Success)
						versionValue = Convert.ToInt32(match.Groups[1].Value);
				}

				// JDK-11 is 64bit only
				if (versionValue == k_version.Major && result.Contains("64-Bit"))
					return ValidationResult.GetValid(directory);

				return ValidationResult.GetWithError($"Incompatible Java version '{versionValue}'.");
			}
			catch
			{
				// Any exception, including a failed process start or a number too large for
				// Convert.ToInt32, becomes a validation error instead of escaping to the caller.
				return ValidationResult.GetWithError("Failed to detect Java version.");
			}
		}
	}
}

/*
 * Exposes the editor's external-tool settings as static properties, each forwarding to a singleton
 * root object or to a static setting on another class. The SDK, NDK, JDK and Gradle setters all go
 * through SetAndroidRootPath: an empty value switches that tool back to its embedded copy, and any
 * other value must pass the root's own validation first. The keystore folder setter also updates
 * the player's keystore name when the current keystore sits under the old or the new folder.
 */
using System;
using UnityEditor.Utils;

namespace UnityEditor.Android
{
	public static class AndroidExternalToolsSettings
	{
		public static string ndkRootPath
		{
			get
			{
				return AndroidNDKRoot.GetInstance().GetRootDirectory();
			}
			set
			{
				SetAndroidRootPath(AndroidNDKRoot.GetInstance(), value);
			}
		}

		public static string sdkRootPath
		{
			get
			{
				return AndroidSDKRoot.GetInstance().GetRootDirectory();
			}
			set
			{
				SetAndroidRootPath(AndroidSDKRoot.GetInstance(), value);
			}
		}

		public static string jdkRootPath
		{
			get
			{
				return AndroidJavaRoot.GetInstance().GetRootDirectory();
			}
			set
			{
				SetAndroidRootPath(AndroidJavaRoot.GetInstance(), value);
			}
		}

		public static string gradlePath
		{
			get
			{
				return AndroidGradleRoot.GetInstance().GetRootDirectory();
			}
			set
			{
				SetAndroidRootPath(AndroidGradleRoot.GetInstance(), value);
			}
		}

		public static string keystoresDedicatedLocation
		{
			get
			{
				return AndroidKeystoresDedicatedLocationRoot.GetInstance().Path;
			}
			set
			{
				// A folder that does not exist is ignored without any error, and nothing changes.
				if (System.IO.Directory.Exists(value))
				{
					// Both values are read before Path is reassigned, because the prefix test
					// below needs the old location.
					string currentFullKeystorePath = PlayerSettings.Android.GetAndroidKeystoreFullPath();
					string currentKeystoresDedicatedLocation = AndroidKeystoresDedicatedLocationRoot.GetInstance().Path;

					AndroidKeystoresDedicatedLocationRoot.GetInstance().Path = value;
					// Re-stores the full path captured above, so the keystore reference stays
					// complete after the base folder moves; keystores outside both folders are
					// left untouched.
					if (currentFullKeystorePath.StartsWith(currentKeystoresDedicatedLocation) ||
					    currentFullKeystorePath.StartsWith(Paths.ConvertSeparatorsToUnity(value)))
					{
						PlayerSettings.Android.keystoreName = currentFullKeystorePath;
					}
				}
			}
		}

		public static int maxJvmHeapSize
		{
			get
			{
				return AndroidJavaTools.PreferredHeapSizeForJVM;
			}
			set
			{
				AndroidJavaTools.PreferredHeapSizeForJVM = value;
			}
		}

		public static bool stopGradleDaemonsOnExit
		{
			get { return GradleWrapper.StopDaemonsOnExit; }
			set { GradleWrapper.StopDaemonsOnExit = value; }
		}
		
		/// <summary>
		/// The stored directory is the validated RootDirectory rather than the raw argument, and a
		/// failed validation throws, leaving the previous setting in place.
		/// </summary>
		static void SetAndroidRootPath(AndroidRoot root, string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				UnityEngine.Debug.Log("Switching " + root.Name + " to use embedded path.");
				root.UseEmbedded = true;
				return;
			}
		
			var r = root.Validate(path);
			if (r.Success)
			{
				root.UseEmbedded = false;
				root.CustomDirectory = r.RootDirectory;
			}
			else
			{
				throw new Exception("Provided path \"" + path + "\" is not valid " + root.Name + " path. " + r.ErrorMessage);
			}
		}
	}
}

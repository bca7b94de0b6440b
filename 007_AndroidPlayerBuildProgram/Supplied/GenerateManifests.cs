/*
 * Supplied: the program calls this class, which the repository does not have. It is written from
 * its callers: it sets up the launcher and library manifests under the artifacts' manifest folder,
 * at the paths the project-files callback (AndroidProjectFileArgs) reads them from. Each manifest
 * is one action that reads its template with 001, applies the player settings that 001's helpers,
 * its manifest attributes or 006's comments name, and writes the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AndroidPlayerBuildProgram.Data;
using Bee.Core;
using NiceIO;
using PlayerBuildProgramLibrary.Data;
using Unity.Android.Gradle.Manifest;
using Unity.Android.Types;

namespace AndroidPlayerBuildProgram
{
    static class GenerateManifests
    {
        /// <summary>
        /// The method is an iterator, so neither action is registered until the caller enumerates
        /// the result, and each path is yielded only after its action has been added. Both
        /// manifests share one AndroidManifestConfiguration, and each target is the manifest's
        /// configured relative path joined onto manifestArtifacts.
        /// </summary>
        public static IEnumerable<NPath> Setup(
            NPath manifestArtifacts,
            NPath gradleProjectPath,
            PlayerBuildConfig playerBuildConfig,
            AndroidPlayerBuildConfiguration androidConfig,
            AndroidManifestConfiguration manifestConfig,
            List<NPath> featuresCheckedList)
        {
            yield return SetupManifest(manifestArtifacts.Combine(manifestConfig.LauncherManifestPath), manifestConfig.LauncherManifestTemplatePath, manifestConfig, GenerateLauncherManifest);
            yield return SetupManifest(manifestArtifacts.Combine(manifestConfig.LibraryManifestPath), manifestConfig.LibraryManifestTemplatePath, manifestConfig, GenerateLibraryManifest);
        }

        static NPath SetupManifest(NPath target, NPath template, AndroidManifestConfiguration config, Action<CSharpActionContext, AndroidManifestConfiguration> action)
        {
            // The template is the action's only input and the target its only output, which is why
            // Generate can read Inputs[0] and write Targets[0]. The config is passed as the
            // action's data, and the description is built as "Generate " followed by the target
            // path.
            Backend.Current.AddCSharpAction($"Generate {target}", new[] { target }, new[] { template }, action, config);
            return target;
        }

        /// <summary>
        /// Each manifest is handled the same way: parse the template text, let apply edit the
        /// parsed Manifest in place, then write the XML string to the target. The template file
        /// itself is never changed.
        /// </summary>
        static void Generate(CSharpActionContext context, Action<Manifest> apply)
        {
            var file = AndroidManifestUtils.Parse(context.Inputs[0].ReadAllText());
            apply(file.Manifest);
            context.Targets[0].WriteAllText(AndroidManifestUtils.GetXmlString(file));
        }

        static void GenerateLauncherManifest(CSharpActionContext context, AndroidManifestConfiguration config) => Generate(context, manifest =>
        {
            // Auto and PreferExternal map to the matching value, and every other value falls to
            // InternalOnly through the default arm.
            manifest.Attributes.InstallLocation.Set(config.PreferredInstallLocation switch
            {
                AndroidPreferredInstallLocation.Auto => InstallLocation.Auto,
                AndroidPreferredInstallLocation.PreferExternal => InstallLocation.PreferExternal,
                _ => InstallLocation.InternalOnly,
            });
            manifest.Application.Attributes.IsGame.Set(config.IsGame);
            // Only mode 3 writes maxAspectRatio, and any other mode leaves the template's
            // attributes as they are. The value is formatted with the invariant culture, so 2.1 is
            // written as "2.1" even on a machine whose locale uses a decimal comma.
            if (config.SupportedAspectRatioMode == 3)
                manifest.Application.SetCustomAttribute("android:maxAspectRatio", config.MaxAspectRatio.ToString(CultureInfo.InvariantCulture));
        });

        static void GenerateLibraryManifest(CSharpActionContext context, AndroidManifestConfiguration config) => Generate(context, manifest =>
        {
            // These two flags feed only the default arm below, which is used when
            // DefaultInterfaceOrientation is none of the four fixed values.
            var portrait = config.AllowedAutorotateToPortrait || config.AllowedAutorotateToPortraitUpsideDown;
            var landscape = config.AllowedAutorotateToLandscapeLeft || config.AllowedAutorotateToLandscapeRight;
            // If portrait and landscape are both allowed, the result is FullUser. Example: only
            // PortraitUpsideDown and LandscapeRight allowed gives portrait = true and landscape =
            // true, so FullUser. Only portrait allowed gives UserPortrait, and nothing allowed
            // gives Unspecified.
            var orientation = config.DefaultInterfaceOrientation switch
            {
                AndroidOrientation.Portrait => AndroidManifestUtils.OrientationNames.Portrait,
                AndroidOrientation.PortraitUpsideDown => AndroidManifestUtils.OrientationNames.ReversePortrait,
                AndroidOrientation.LandscapeLeft => AndroidManifestUtils.OrientationNames.Landscape,
                AndroidOrientation.LandscapeRight => AndroidManifestUtils.OrientationNames.ReverseLandscape,
                _ => portrait && landscape ? AndroidManifestUtils.OrientationNames.FullUser : portrait ? AndroidManifestUtils.OrientationNames.UserPortrait
                    : landscape ? AndroidManifestUtils.OrientationNames.UserLandscape : AndroidManifestUtils.OrientationNames.Unspecified,
            };
            // Only activities that carry the launcher intent get these attributes. Each one gets
            // the same orientation, the config changes joined with "|", the resizeable flag and
            // the window sizes.
            foreach (var activity in manifest.GetActivitiesWithLauncherIntent())
            {
                activity.SetCustomAttribute("android:screenOrientation", orientation);
                activity.SetCustomAttribute("android:configChanges", string.Join("|", AndroidManifestUtils.AndroidConfigChanges));
                activity.Attributes.ResizeableActivity.Set(config.ResizableWindow);
                AndroidManifestUtils.SetFixedWindowSize(activity, config.DefaultWindowWidth, config.DefaultWindowHeight, config.MinimumWindowWidth, config.MinimumWindowHeight);
            }
            // This reuses the orientation chosen above, so the ChromeOS launch size follows the
            // same default or auto-rotate choice as the activities.
            AndroidManifestUtils.SetChromeOSInitialLaunchSize(manifest, config.FullScreenMode, orientation);
            if (config.TVCompatibility)
                AndroidManifestUtils.AddLeanbackLauncherActivities(manifest);
            if (config.RenderOutsideSafeArea)
                AndroidManifestUtils.EnableNotchSupport(manifest);
            // A GLES version is added only when OpenGLES3 is in the list. ES32 is checked first,
            // so it wins over ES31 and AEP. Example: ES32 false and AEP true gives "0x00030001",
            // and no flags gives "0x00030000".
            if (config.GraphicsDevices.Contains(AndroidGraphicsDeviceType.OpenGLES3))
                AndroidManifestUtils.AddGLESVersion(manifest, config.OpenGLRequireES32 ? "0x00030002" : config.OpenGLRequireES31 || config.OpenGLRequireES31AEP ? "0x00030001" : "0x00030000");
            // The default arm gives null, and then the check below adds no texture entry at all.
            var texture = config.TextureSupport switch
            {
                AndroidTextureSupport.DXT => "GL_EXT_texture_compression_s3tc",
                AndroidTextureSupport.PVRTC => "GL_IMG_texture_compression_pvrtc",
                AndroidTextureSupport.ETC => "GL_OES_compressed_ETC1_RGB8_texture",
                AndroidTextureSupport.ETC2 => "GL_COMPRESSED_RGBA8_ETC2_EAC",
                AndroidTextureSupport.ASTC => "GL_KHR_texture_compression_astc_ldr",
                _ => null,
            };
            if (texture != null)
                AndroidManifestUtils.AddSupportsGLTexture(manifest, texture);
            // These permissions are only ever added, never removed, so any permission already in
            // the template stays whatever these flags say.
            if (config.ForceInternetPermission)
                manifest.AddUsesPermission("android.permission.INTERNET");
            if (config.ForceSDCardPermission)
                manifest.AddUsesPermission("android.permission.WRITE_EXTERNAL_STORAGE");
        });
    }
}

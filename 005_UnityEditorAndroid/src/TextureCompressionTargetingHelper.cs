/*
 * Splits per-format texture data into separate folders inside the texture and core data asset
 * packs, then sizes the packs and picks their delivery modes. PostProcess runs after a build for
 * the subtarget currently set in the editor. It copies that pass's Data files into a
 * "Data#tcf_<format>" folder and, if the subtarget matches the last listed format, first clears
 * such folders from an earlier build. Only on the pass for the first listed format does it measure
 * the packs, rewrite their build.gradle delivery types, and warn when download limits are
 * exceeded.
 */
using AndroidPlayerBuildProgram.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Unity.Android.Gradle;
using Unity.Android.Types;
using UnityEngine;

namespace UnityEditor.Android
{
    static class TextureCompressionTargetingHelper
    {
        /// <summary>
        /// Relative folder inside each asset pack that holds the "Data" folder and the per-format
        /// "Data#tcf_*" folders.
        /// </summary>
        static readonly string k_PathToData = $"{AndroidProjectGradle.SrcMainAssets}/bin";

        /// <summary>
        /// Download limits in bytes: 1 GiB for all install-time packs together and 512 MiB for each
        /// fast-follow pack.
        /// </summary>
        const long k_MaxDownloadSizeForInstallTimeDelivery = 1024L * 1024 * 1024;
        const long k_MaxDownloadSizeForFastFollow = 512L * 1024 * 1024;

        /// <summary>
        /// Gives the folder suffix for a format, for example ASTC gives "Data#tcf_astc"; a value
        /// with no arm throws SwitchExpressionException.
        /// </summary>
        static string TcfPostfix(MobileTextureSubtarget subtarget)
        {
            return subtarget switch
            {
                MobileTextureSubtarget.ETC => "#tcf_etc1",
                MobileTextureSubtarget.ETC2 => "#tcf_etc2",
                MobileTextureSubtarget.ASTC => "#tcf_astc",
                MobileTextureSubtarget.PVRTC => "#tcf_pvrtc",
                MobileTextureSubtarget.DXT => "#tcf_dxt1"
            };
        }

        /// <summary>
        /// Both DXTC and DXTC_RGTC map to DXT, so they share the "#tcf_dxt1" folder.
        /// </summary>
        internal static MobileTextureSubtarget ConvertToMobileTextureSubtarget(TextureCompressionFormat compression)
        {
            return compression switch
            {
                TextureCompressionFormat.ETC => MobileTextureSubtarget.ETC,
                TextureCompressionFormat.ETC2 => MobileTextureSubtarget.ETC2,
                TextureCompressionFormat.ASTC => MobileTextureSubtarget.ASTC,
                TextureCompressionFormat.PVRTC => MobileTextureSubtarget.PVRTC,
                TextureCompressionFormat.DXTC => MobileTextureSubtarget.DXT,
                TextureCompressionFormat.DXTC_RGTC => MobileTextureSubtarget.DXT
            };
        }

        /// <summary>
        /// Targeting needs an app bundle build, more than one configured compression format, and no
        /// forced-uncompressed override.
        /// </summary>
        internal static bool EnabledTextureCompressionTargeting => 
            EditorUserBuildSettings.buildAppBundle &&
            PlayerSettings.Android.textureCompressionFormats.Length > 1 &&
            EditorUserBuildSettings.overrideTextureCompression != Build.OverrideTextureCompression.ForceUncompressed;

        /// <summary>
        /// Auto-run builds are excluded, so PostProcess does no per-format copying or pack sizing
        /// for them.
        /// </summary>
        internal static bool EnabledTextureCompressionTargetingForBuild(BuildOptions options) => 
            !options.HasFlag(BuildOptions.AutoRunPlayer) && EnabledTextureCompressionTargeting;

        /// <summary>
        /// Deletes the per-format folders, then deletes the whole pack if its remaining files total
        /// zero bytes; a pack holding only empty files is removed too.
        /// </summary>
        static void CleanTCF(string packPath)
        {
            if (!Directory.Exists(packPath))
                return;
            var pathToData = Path.Combine(packPath, k_PathToData);
            if (Directory.Exists(pathToData))
            {
                foreach (var dir in Directory.EnumerateDirectories(pathToData, "Data#tcf*"))
                {
                    Directory.Delete(dir, true);
                }
            }

            var totalDataSize = new DirectoryInfo(packPath).EnumerateFiles("*", SearchOption.AllDirectories).Sum(fi => fi.Length);
            if (totalDataSize == 0)
            {
                Directory.Delete(packPath, true);
            }
        }

        /// <summary>
        /// Clears per-format data from both the texture compressions pack and the core data pack
        /// under the Gradle project.
        /// </summary>
        internal static void CleanTextureCompressions(string gradleProjectPath)
        {
            var textureCompressionFormatsPath = Path.Combine(gradleProjectPath, "UnityTextureCompressionsAssetPack");
            CleanTCF(textureCompressionFormatsPath);
            var coreDataPath = Path.Combine(gradleProjectPath, "UnityDataAssetPack");
            CleanTCF(coreDataPath);
        }

        /// <summary>
        /// Sets every `deliveryType = "..."` assignment in the pack's build.gradle to the chosen
        /// type's name.
        /// </summary>
        static void UpdateAssetPackType(string path, AndroidAssetPackDeliveryType deliveryType)
        {
            var gradleFilePath = Path.Combine(path, "build.gradle");
            var gradleFileText = System.IO.File.ReadAllText(gradleFilePath);
            gradleFileText = Regex.Replace(gradleFileText, "deliveryType = \".*\"", "deliveryType = \"" + deliveryType.Name + "\"");
            System.IO.File.WriteAllText(gradleFilePath, gradleFileText);
        }

        /// <summary>
        /// Uses the largest per-format size as the worst case for each pack, because each pass
        /// copies one format's data into its own folder.
        /// </summary>
        static void UpdateAssetPacks(string gradleProjectDir)
        {
            var formats = PlayerSettings.Android.textureCompressionFormats;

            long maxSizeOfTextureCompressionsAssetPack = 0;
            long maxSizeOfCoreDataAssetPack = 0;
            long maxSizeOfBothAssetPacks = 0;
            var textureCompressionFormatsPath = Path.Combine(gradleProjectDir, "UnityTextureCompressionsAssetPack", k_PathToData);
            var coreDataPath = Path.Combine(gradleProjectDir, "UnityDataAssetPack", k_PathToData);
            // The core data pack is optional, so its per-format sizes stay 0 when its data folder
            // is absent.
            var hasCoreDataAssetPack = Directory.Exists(coreDataPath);
            for (int i = 0; i != formats.Length; i++)
            {
                var subtarget = ConvertToMobileTextureSubtarget(formats[i]);
                string pathToTCF = Path.Combine(textureCompressionFormatsPath, "Data" + TcfPostfix(subtarget));
                long sizeOfTCF = 0;
                // Only files directly in the format folder are counted, not subfolders.
                foreach (var file in Directory.EnumerateFiles(pathToTCF))
                {
                    sizeOfTCF += new FileInfo(file).Length;
                }

                var coreTCFPath = Path.Combine(coreDataPath, "Data" + TcfPostfix(subtarget));
                long coreSizeOfTCF = 0;
                if (hasCoreDataAssetPack)
                {
                    foreach (var file in Directory.EnumerateFiles(coreTCFPath))
                    {
                        coreSizeOfTCF += new FileInfo(file).Length;
                    }
                }

                maxSizeOfTextureCompressionsAssetPack = System.Math.Max(maxSizeOfTextureCompressionsAssetPack, sizeOfTCF);
                maxSizeOfCoreDataAssetPack = System.Math.Max(maxSizeOfCoreDataAssetPack, coreSizeOfTCF);
                // Takes the largest sum for a single format, not the sum of the two separate
                // maxima.
                maxSizeOfBothAssetPacks = System.Math.Max(maxSizeOfBothAssetPacks, sizeOfTCF + coreSizeOfTCF);
            }

            var hasStreamingAssets = false;
            long streamingAssetsSize = 0;
            // Streaming assets are counted recursively across the whole pack folder, with no
            // per-format split.
            var streamingPath = Path.Combine(gradleProjectDir, "UnityStreamingAssetsPack");
            if (Directory.Exists(streamingPath))
            {
                hasStreamingAssets = true;
                foreach (var file in Directory.EnumerateFiles(streamingPath, "*", SearchOption.AllDirectories))
                {
                    streamingAssetsSize += new FileInfo(file).Length;
                }
            }



            var installTimeSize = 0L;
            var fastFollowSize = 0L;
            var streamingAssetsDeliveryType = AndroidAssetPackDeliveryType.InstallTime;
            var dataAssetsDeliveryType = AndroidAssetPackDeliveryType.InstallTime;
            // The branches are tried in order. First, everything goes install-time. Next, only
            // streaming assets move to fast-follow, and only when core data is larger than them.
            // Next, only core data moves to fast-follow. Otherwise both move, and just the texture
            // data stays install-time. Example: texture 600 MB, core 300 MB, streaming 200 MB
            // gives 900 + 200 ≥ 1024, and 300 > 200 with 900 < 1024, so install-time is 900 MB and
            // streaming is 200 MB fast-follow.
            if (maxSizeOfBothAssetPacks + streamingAssetsSize < k_MaxDownloadSizeForInstallTimeDelivery)
            {
                installTimeSize = maxSizeOfBothAssetPacks + streamingAssetsSize;
            }
            else if (maxSizeOfCoreDataAssetPack > streamingAssetsSize && maxSizeOfBothAssetPacks < k_MaxDownloadSizeForInstallTimeDelivery)
            {
                installTimeSize = maxSizeOfBothAssetPacks;
                fastFollowSize = streamingAssetsSize;
                streamingAssetsDeliveryType = AndroidAssetPackDeliveryType.FastFollow;
            }
            else if (maxSizeOfTextureCompressionsAssetPack + streamingAssetsSize < k_MaxDownloadSizeForInstallTimeDelivery)
            {
                installTimeSize = maxSizeOfTextureCompressionsAssetPack + streamingAssetsSize;
                fastFollowSize = maxSizeOfCoreDataAssetPack;
                dataAssetsDeliveryType = AndroidAssetPackDeliveryType.FastFollow;
            }
            else
            {
                installTimeSize = maxSizeOfTextureCompressionsAssetPack;
                // Each fast-follow pack has its own limit, so the larger of the two is checked.
                fastFollowSize = System.Math.Max(maxSizeOfCoreDataAssetPack, streamingAssetsSize);
                streamingAssetsDeliveryType = AndroidAssetPackDeliveryType.FastFollow;
                dataAssetsDeliveryType = AndroidAssetPackDeliveryType.FastFollow;
            }

            // A build.gradle is only rewritten for packs that exist, so missing packs are not
            // created.
            if (hasCoreDataAssetPack)
            {
                UpdateAssetPackType(Path.Combine(gradleProjectDir, "UnityDataAssetPack"), dataAssetsDeliveryType);
            }

            if (hasStreamingAssets)
            {
                UpdateAssetPackType(Path.Combine(gradleProjectDir, "UnityStreamingAssetsPack"), streamingAssetsDeliveryType);
            }

            // The warning is skipped only when both limits hold. Example: texture 300 MB, core 800
            // MB, streaming 500 MB ends in the third branch with 800 MB install-time and 800 MB
            // core fast-follow, which is over 512 MB, so it warns.
            if (fastFollowSize < k_MaxDownloadSizeForFastFollow && installTimeSize < k_MaxDownloadSizeForInstallTimeDelivery)
                return;
            // Sizes are shown in whole MB using integer division, so 1,610,612,736 bytes prints as
            // 1536MB.
            var bundleCoreText = $"{(maxSizeOfTextureCompressionsAssetPack / (1024 * 1024))}MB of texture compressions data assets into the {AndroidAssetPackDeliveryType.InstallTime.Name} delivery type asset pack";
            var andString = hasStreamingAssets ? "," : "and";
            var bundleDataText = hasCoreDataAssetPack ? $"{andString} {(maxSizeOfCoreDataAssetPack / (1024 * 1024))}MB of core data assets into the {dataAssetsDeliveryType.Name} delivery type asset pack" : "";
            var bundleStreamingText = hasStreamingAssets ? $"and {(streamingAssetsSize / (1024 * 1024))}MB of streaming assets into the {streamingAssetsDeliveryType.Name} delivery type asset pack" : "";
            var warningMessage = $"The total size of core Unity asset packs went over the maximum asset pack size allowed by the Google Play Store. Most likely the app upload to the Play Store will fail. You should try to reduce the size of your assets or move some of them into the custom asset pack. Unity is packing {bundleCoreText} {bundleDataText} {bundleStreamingText}. Play Store has a {k_MaxDownloadSizeForInstallTimeDelivery / (1024 * 1024)}MB size limit for all install-time asset packs and {k_MaxDownloadSizeForFastFollow / (1024 * 1024)}MB size limit for each fast-follow asset pack. See https://developer.android.com/guide/playcore/asset-delivery#download-size-limits for more details.";
            Debug.LogWarning(warningMessage);
        }

        /// <summary>
        /// Returns false on any pass whose subtarget is not the first listed format, because pack
        /// sizing and delivery updates happen only on that pass.
        /// </summary>
        internal static bool PostProcess(BuildOptions options, AndroidPlayerBuildProgramOutput buildProgramOutput)
        {
            var gradleProjectDir = buildProgramOutput.GradleProjectDir;
            var formats = PlayerSettings.Android.textureCompressionFormats;
            // Stale per-format folders are cleared when only one format is configured or when the
            // current subtarget is the last listed format.
            if (formats.Length == 1 || ConvertToMobileTextureSubtarget(formats[formats.Length - 1]) == EditorUserBuildSettings.androidBuildSubtarget)
            {
                // Clean up build from old files after builds
                CleanTextureCompressions(gradleProjectDir);
            }

            if (EnabledTextureCompressionTargetingForBuild(options))
            {
                var textureCompressionFormatsPath = Path.Combine(gradleProjectDir, "UnityTextureCompressionsAssetPack", k_PathToData);
                var coreDataPath = Path.Combine(gradleProjectDir, "UnityDataAssetPack", k_PathToData);

                // Copy files from the source Data path to the path of the current texture compression
                foreach (var dataPath in Directory.EnumerateFiles(Path.Combine(textureCompressionFormatsPath, "Data")))
                {
                    var fileName = new FileInfo(dataPath).Name;
                    // Copy files that belong to texture compressions
                    if (AndroidProjectGradle.BelongsToTextureCompressionsAssetPack(fileName) ||
                        !AndroidProjectGradle.IsFirstSceneResource(fileName))
                    {
                        var dstPath = Path.Combine(textureCompressionFormatsPath, "Data" + TcfPostfix(EditorUserBuildSettings.androidBuildSubtarget));
                        Directory.CreateDirectory(dstPath);
                        File.Copy(dataPath, Path.Combine(dstPath, fileName), true);
                    }
                }

                // Every file in the core data "Data" folder is copied, with no filtering.
                if (Directory.Exists(coreDataPath))
                    foreach (var dataPath in Directory.EnumerateFiles(Path.Combine(coreDataPath, "Data")))
                {
                    var fileName = new FileInfo(dataPath).Name;
                    var dstPath = Path.Combine(coreDataPath, "Data" + TcfPostfix(EditorUserBuildSettings.androidBuildSubtarget));
                    Directory.CreateDirectory(dstPath);
                    File.Copy(dataPath, Path.Combine(dstPath, fileName), true);
                }

                // The first listed format's pass is the only one that sizes the packs.
                if (ConvertToMobileTextureSubtarget(formats[0]) != EditorUserBuildSettings.androidBuildSubtarget)
                {
                    return false;
                }
                UpdateAssetPacks(gradleProjectDir);
            }

            return true;
        }
    }
}

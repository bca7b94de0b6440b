/*
 * Collects asset files by category along with their byte sizes, then decides whether the core and
 * streaming groups are delivered install-time or fast-follow, warning when a group goes over its
 * pack size limit. Callers register assets first and then call GetOutputInformation. That call
 * either forces both groups to install-time when texture compression targeting is on or runs
 * CalculateDistribution, and then lists every asset with the pack type it lands in. The two
 * delivery-type properties are state shared with NothingToPack, PackCoreAssets,
 * PackStreamingAssets and PackTogether, so those predicates reflect the most recent calculation.
 */
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle
{
    internal class AssetPacksDistribution
    {
        internal const long k_Megabyte = 1024 * 1024;
        /// <summary>
        /// Install-time packs are limited to 1024 MiB (1,073,741,824 bytes) and fast-follow packs
        /// to 512 MiB. CalculateDistribution requires summed byte sizes to be strictly below these
        /// limits.
        /// </summary>
        internal const long k_InstallTimeMaxPackSize = 1024 * k_Megabyte;
        internal const long k_FastFollowMaxPackSize = 512 * k_Megabyte;

        /// <summary>
        /// Holds one dictionary per AssetType, indexed by the enum's integer value and keyed by
        /// source path. Within a category, each path has one entry holding its latest size.
        /// </summary>
        private Dictionary<NiceIO.NPath, AssetData>[] m_Assets;

        public IReadOnlyDictionary<NiceIO.NPath, AssetData> BuiltinAssets => m_Assets[(int)AssetType.Builtin];
        public IReadOnlyDictionary<NiceIO.NPath, AssetData> TextureCompressionAssets => m_Assets[(int)AssetType.TextureCompressionAsset];
        public IReadOnlyDictionary<NiceIO.NPath, AssetData> CoreAssets => m_Assets[(int)AssetType.CoreAsset];
        public IReadOnlyDictionary<NiceIO.NPath, AssetData> StreamingAssets => m_Assets[(int)AssetType.StreamingAsset];

        public bool UseTextureCompressionTargeting { get; }

        public Types.AndroidAssetPackDeliveryType CoreAssetPackDeliveryType { get; private set; } = Types.AndroidAssetPackDeliveryType.None;
        public Types.AndroidAssetPackDeliveryType StreamingAssetPackDeliveryType { get; private set; } = Types.AndroidAssetPackDeliveryType.None;

        public AssetPacksDistribution(bool useTextureCompressionTargeting)
        {
            // Sizes the array from the enum's value count, which only lines up with the indexing
            // because AssetType values run from 0 to 3 without gaps.
            m_Assets = new Dictionary<NiceIO.NPath, AssetData>[System.Enum.GetValues(typeof(AssetType)).Length];
            foreach (var at in (AssetType[])System.Enum.GetValues(typeof(AssetType)))
                m_Assets[(int)at] = new Dictionary<NiceIO.NPath, AssetData>();
            UseTextureCompressionTargeting = useTextureCompressionTargeting;
        }

        public void RegisterAsset(NiceIO.NPath srcPath, AssetType assetType)
        {
            // Reads the file size from disk at registration time, so later changes to the file are
            // not reflected in the distribution.
            RegisterAssetInternal(srcPath.ToString(), assetType, (ulong)srcPath.GetFileSize());
        }

        internal void RegisterAssetInternal(string srcPath, AssetType assetType, ulong fileSize)
        {
            var assetData = new AssetData(fileSize);
            // Indexer assignment replaces an existing entry for the same path instead of throwing.
            // A path registered under two different categories appears in both.
            m_Assets[(int)assetType][(NiceIO.NPath)srcPath] = assetData;
        }

        internal class AssetOutputInformation
        {
            public string SourceFile;
            public AssetType AssetType;

            public override string ToString()
            {
                return $"{SourceFile} Type: {AssetType}";
            }
        }

        internal class AssetPacksOutputInformation
        {
            public AssetOutputInformation[] Assets;
            public Types.AndroidAssetPackDeliveryType CoreAssetDeliveryType;
            public Types.AndroidAssetPackDeliveryType StreamingAssetDeliveryType;

            public bool IsTextureCompressionsAssetPackAvailable()
            {
                // A null Assets array makes the null-conditional yield null, so the check returns
                // false.
                return Assets?.FirstOrDefault(p => p.AssetType == AssetType.TextureCompressionAsset) != null;
            }

            public bool IsCoreAssetPackAvailable()
            {
                return Assets?.FirstOrDefault(p => p.AssetType == AssetType.CoreAsset) != null;
            }

            /// <summary>
            /// When PackTogether holds, streaming files are output as CoreAsset, so this returns
            /// false even if streaming assets were registered.
            /// </summary>
            public bool IsStreamingAssetPackAvailable()
            {
                return Assets?.FirstOrDefault(p => p.AssetType == AssetType.StreamingAsset) != null;
            }
        }

        public AssetPacksOutputInformation GetOutputInformation()
        {
            var assets = new System.Collections.Generic.List<AssetOutputInformation>();
            var info = new AssetPacksOutputInformation();
            // With targeting on, both groups are set to install-time regardless of size, and no
            // size check or warning runs.
            if (UseTextureCompressionTargeting)
            {
                CoreAssetPackDeliveryType = Types.AndroidAssetPackDeliveryType.InstallTime;
                StreamingAssetPackDeliveryType = Types.AndroidAssetPackDeliveryType.InstallTime;
            }
            else
            {
                CalculateDistribution();
            }
            info.CoreAssetDeliveryType = CoreAssetPackDeliveryType;
            info.StreamingAssetDeliveryType = StreamingAssetPackDeliveryType;

            // Builtin assets are listed first and are included even when nothing else is packed.
            foreach (var fileSizePairs in BuiltinAssets)
            {
                assets.Add(new AssetOutputInformation()
                {
                    SourceFile = fileSizePairs.Key.ToString(),
                    AssetType = AssetType.Builtin
                });
            }

            // Both types are None only when targeting is off and no core or streaming bytes were
            // registered. In that case texture compression assets are left out of the output too.
            if (NothingToPack())
            {
                info.Assets = assets.ToArray();
                return info;
            }

            foreach (var fileSizePairs in TextureCompressionAssets)
            {
                assets.Add(new AssetOutputInformation()
                {
                    SourceFile = fileSizePairs.Key.ToString(),
                    AssetType = AssetType.TextureCompressionAsset
                });
            }

            foreach (var fileSizePairs in CoreAssets)
            {
                assets.Add(new AssetOutputInformation()
                {
                    SourceFile = fileSizePairs.Key.ToString(),
                    AssetType = AssetType.CoreAsset
                });
            }

            // When both groups are install-time and targeting is off, every streaming file is
            // relabelled CoreAsset so they share one pack. For example, 300 MB core plus 200 MB
            // streaming totals under 1024 MB, so both groups become install-time and merge.
            var packTogether = PackTogether();
            foreach (var fileSizePairs in StreamingAssets)
            {
                assets.Add(new AssetOutputInformation()
                {
                    SourceFile = fileSizePairs.Key.ToString(),
                    AssetType = packTogether ? AssetType.CoreAsset : AssetType.StreamingAsset
                });
            }

            info.Assets = assets.ToArray();

            return info;
        }

        public bool NothingToPack()
        {
            return CoreAssetPackDeliveryType == Types.AndroidAssetPackDeliveryType.None &&
                   StreamingAssetPackDeliveryType == Types.AndroidAssetPackDeliveryType.None;
        }

        public bool PackCoreAssets()
        {
            return CoreAssetPackDeliveryType != Types.AndroidAssetPackDeliveryType.None;
        }

        public bool PackStreamingAssets()
        {
            return StreamingAssetPackDeliveryType != Types.AndroidAssetPackDeliveryType.None;
        }

        /// <summary>
        /// Texture compression targeting keeps the groups in separate packs even though both are
        /// install-time.
        /// </summary>
        public bool PackTogether()
        {
            if (UseTextureCompressionTargeting)
                return false;

            return CoreAssetPackDeliveryType == Types.AndroidAssetPackDeliveryType.InstallTime &&
                   StreamingAssetPackDeliveryType == Types.AndroidAssetPackDeliveryType.InstallTime;
        }

        internal void CalculateDistribution()
        {
            // Resets both types to None first so a repeated call does not keep an earlier result.
            // An empty group stays None.
            CoreAssetPackDeliveryType = Types.AndroidAssetPackDeliveryType.None;
            StreamingAssetPackDeliveryType = Types.AndroidAssetPackDeliveryType.None;

            ulong assetPackFilesSize = 0;
            ulong streamingAssetsPackFilesSize = 0;

            foreach (var assetData in CoreAssets)
                assetPackFilesSize += assetData.Value.FileSize;

            foreach (var assetData in StreamingAssets)
                streamingAssetsPackFilesSize += assetData.Value.FileSize;

            var totalSize = assetPackFilesSize + streamingAssetsPackFilesSize;
            // With no core or streaming bytes at all, both types stay None, which NothingToPack
            // then reports.
            if (totalSize == 0)
                return;

            // All assets are small and can be packed into a single install time asset pack.
            if (totalSize < k_InstallTimeMaxPackSize)
            {
                // Only non-empty groups get a delivery type, so an empty group produces no pack.
                if (assetPackFilesSize != 0)
                {
                    CoreAssetPackDeliveryType = Types.AndroidAssetPackDeliveryType.InstallTime;
                }
                if (streamingAssetsPackFilesSize != 0)
                {
                    StreamingAssetPackDeliveryType = Types.AndroidAssetPackDeliveryType.InstallTime;
                }
            }
            else
            {
                // The total size is too great that we can't fit the data into a single pack. However, we can fit
                // all the core assets into one pack and all the streaming assets into either install time or fast follow
                // pack.

                bool withinPackSizeLimits = false;

                // The larger group goes install-time and the smaller one fast-follow, with core
                // winning ties. For example, 900 MB core and 300 MB streaming total 1200 MB, so
                // core is install-time and streaming fast-follow. Both fit under 1024 and 512 MB,
                // so no warning is issued.
                if (assetPackFilesSize >= streamingAssetsPackFilesSize)
                {
                    CoreAssetPackDeliveryType = Types.AndroidAssetPackDeliveryType.InstallTime;

                    if (streamingAssetsPackFilesSize != 0)
                    {
                        // We need to establish which asset pack will contain the
                        //  Streaming Assets - Fast Follow or Install Time
                        StreamingAssetPackDeliveryType = Types.AndroidAssetPackDeliveryType.FastFollow;
                    }

                    withinPackSizeLimits = assetPackFilesSize < k_InstallTimeMaxPackSize && streamingAssetsPackFilesSize < k_FastFollowMaxPackSize;
                }
                else
                {
                    if (assetPackFilesSize != 0)
                    {
                        CoreAssetPackDeliveryType = Types.AndroidAssetPackDeliveryType.FastFollow;
                    }
                    // Streaming is strictly larger here, so it is non-empty and gets install-time
                    // unconditionally.
                    StreamingAssetPackDeliveryType = Types.AndroidAssetPackDeliveryType.InstallTime;

                    // For example, 200 MB core and 1100 MB streaming: core fits as fast-follow,
                    // but streaming exceeds 1024 MB, so the warning is issued.
                    withinPackSizeLimits = assetPackFilesSize < k_FastFollowMaxPackSize && streamingAssetsPackFilesSize < k_InstallTimeMaxPackSize;
                }

                if (withinPackSizeLimits)
                    return;

                // Sizes are shown in whole megabytes through integer division, so 1,600,000,000
                // bytes prints as 1525MB. An empty group contributes no text.
                string packCAssetsInformation = assetPackFilesSize == 0
                    ? ""
                    : $"{assetPackFilesSize / k_Megabyte}MB of core data assets into the {CoreAssetPackDeliveryType.Name} delivery type asset pack";

                string packSAssetsInformation = streamingAssetsPackFilesSize == 0
                    ? ""
                    : $"{streamingAssetsPackFilesSize / k_Megabyte}MB of streaming assets into the {StreamingAssetPackDeliveryType.Name} delivery type asset pack";

                // Adds the connector only when both groups are non-empty, so a single-group
                // message reads without a stray joiner.
                var additionalAllignment = assetPackFilesSize > 0 && streamingAssetsPackFilesSize > 0 ? " and " : "";

                var message = $"The size of core Unity asset packs went over the maximum asset pack size allowed by the Google Play Store. " +
                    $"Most likely the app upload to the Play Store will fail. You should try to reduce " +
                    $"the size of your assets or move some of them into the custom asset pack. Unity is packing {packCAssetsInformation}{additionalAllignment}{packSAssetsInformation}. " +
                    $"Play Store has a {k_InstallTimeMaxPackSize/k_Megabyte}MB size limit for install-time asset pack and {k_FastFollowMaxPackSize/k_Megabyte}MB size limit for fast-follow asset pack. " +
                    $"See https://developer.android.com/guide/playcore/asset-delivery#download-size-limits for more details.";
                WarnAboutSizeLimits(message);
            }
        }

        /// <summary>
        /// Being virtual, a subclass can override this to capture or redirect the warning instead
        /// of logging it to the console.
        /// </summary>
        protected virtual void WarnAboutSizeLimits(string message)
        {
            Logging.LogWarning(message);
        }

        /// <summary>
        /// The explicit values double as indices into m_Assets, so they must stay contiguous
        /// starting from zero.
        /// </summary>
        internal enum AssetType
        {
            Builtin = 0,
            CoreAsset = 1,
            StreamingAsset = 2,
            TextureCompressionAsset = 3,
        }

        internal class AssetData
        {
            /// <summary>
            /// Size in bytes, summed per group by CalculateDistribution and compared against the
            /// pack limits.
            /// </summary>
            internal ulong FileSize { get; }
            internal AssetData(ulong size)
            {
                FileSize = size;
            }

            public override string ToString()
            {
                return base.ToString();
            }
        }
    }
}

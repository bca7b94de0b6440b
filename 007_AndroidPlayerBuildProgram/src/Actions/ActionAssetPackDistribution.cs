/*
 * Sorts each asset into a pack type by its destination path, registers its source file with an
 * AssetPacksDistribution builder, and serializes the builder's output to the action's target file.
 * Setup registers Run with the backend as a C# action that has one output and the given inputs.
 * The Arguments object passed to Setup is what the backend later hands to Run, together with the
 * context that holds the target.
 */
using Bee.Core;
using Bee.NativeProgramSupport;
using NiceIO;
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.Serialization;
using Unity.Android.Gradle;
using Unity.Android.Types;

namespace AndroidPlayerBuildProgram.Actions
{
    class ActionAssetPackDistribution
    {
        public static void Run(CSharpActionContext context, Arguments arguments)
        {
            var assetPackBuilder = new AssetPacksDistribution(arguments.TargetTextureCompression);

            foreach (var asset in arguments.Assets)
            {
                AssetPacksDistribution.AssetType assetType;

                // The checks run in order and the first match wins: streaming assets, then the
                // texture-compression pack (only when TargetTextureCompression is set), then
                // first-scene resources as Builtin, with everything else falling to CoreAsset.
                var belongsToStreamingAssets = asset.DestinationFile.ToNPath().IsChildOf(AndroidProjectGradle.StreamingAssets);
                if (belongsToStreamingAssets)
                    assetType = AssetPacksDistribution.AssetType.StreamingAsset;
                else if (arguments.TargetTextureCompression && AndroidProjectGradle.BelongsToTextureCompressionsAssetPack(asset.DestinationFile))
                    assetType = AssetPacksDistribution.AssetType.TextureCompressionAsset;
                else
                    assetType = AndroidProjectGradle.IsFirstSceneResource(asset.DestinationFile) ? AssetPacksDistribution.AssetType.Builtin : AssetPacksDistribution.AssetType.CoreAsset;

                // Only the source file is registered; the destination path is used only to choose
                // the pack type.
                assetPackBuilder.RegisterAsset(asset.SourceFile, assetType);
            }

            var result = assetPackBuilder.GetOutputInformation();
            // Setup declares exactly one target, so Targets[0] is the output file.
            WriteResult(context.Targets[0], result);
        }

        static void WriteResult(NPath path, AssetPacksDistribution.AssetPacksOutputInformation result)
        {
            var serializer = new ObjectsToDisk();
            serializer.Add(result);
            serializer.Write(path.ToString());
            // This runs after Write, so the write itself cannot replace the timestamp set here.
            path.SetLastWriteTimeUtc(DateTime.UtcNow);
        }

        public static NPath Setup(NPath targetFile, IEnumerable<NPath> inputFiles, Arguments arguments)
        {
            Backend.Current.AddCSharpAction(
                "ActionAssetPackDistribution",
                new[] { targetFile },
                inputFiles.ToArray(),
                Run,
                arguments,
                null);
            return targetFile;
        }

        internal class AssetInputInformation
        {
            public string SourceFile;
            public string DestinationFile;

            public override string ToString ()
            {
                return SourceFile + " -> " + DestinationFile;
            }
        }

        internal class Arguments
        {
            public AssetInputInformation[] Assets;
            public AndroidApplicationSplitMode ApplicationSplitMode;
            public bool TargetTextureCompression;
        }
    }
}

/*
 * The editor's texture compression targeting: textures FORMAT... [--texture-format F]. The formats
 * become the player's texture compression formats, for an app bundle build. The editor builds the
 * player once per format, the last listed first, with that format as the build subtarget; after each
 * build the module's TextureCompressionTargetingHelper keeps that format's data in its own folder of
 * the asset packs (made when the project has a custom pack, an Assets folder ending in .androidpack).
 * The formats are set through the module's player settings handler, which refuses a format it does
 * not offer and names the formats by their display names.
 * The verb prints the helper's check and the per-format folders it left. First it shows the
 * module's Android texture import settings for a texture of --texture-format.
 */
using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Android;

namespace EditorHost
{
    public static partial class Program
    {
        static int Textures(Options options)
        {
            var extension = Load(options);
            var texture = new BaseTextureImportPlatformSettings();
            texture.model.platformTextureSettings.format = Enum.Parse<TextureImporterFormat>(options.Get("texture-format", "Automatic"));
            extension.CreateTextureImportSettingsExtension().ShowImportSettings(texture);
            Console.WriteLine("ETC2 fallback: " + texture.model.platformTextureSettings.androidETC2FallbackOverride);

            // The player settings' list of formats, the module's handler found as the editor finds it.
            var handler = (PlayerSettingsDefaultTextureCompressionHandler)Activator.CreateInstance(
                TypeCache.GetTypesDerivedFrom<PlayerSettingsDefaultTextureCompressionHandler>().Single());
            var formats = options.Arguments.Select(Enum.Parse<TextureCompressionFormat>).ToArray();
            handler.Formats = formats;
            Console.WriteLine("Formats: " + string.Join(", ", handler.Formats.Select(handler.DisplayName)));
            EditorUserBuildSettings.buildAppBundle = true;
            Console.WriteLine("Targeting: " + TextureCompressionTargetingHelper.EnabledTextureCompressionTargeting);
            var output = "";
            foreach (var format in formats.Reverse())
            {
                EditorUserBuildSettings.androidBuildSubtarget = TextureCompressionTargetingHelper.ConvertToMobileTextureSubtarget(format);
                output = Build(options);
            }
            foreach (var pack in new[] { "UnityTextureCompressionsAssetPack", "UnityDataAssetPack" })
            {
                var bin = Path.Combine(output, pack, "src", "main", "assets", "bin");
                foreach (var folder in Directory.Exists(bin) ? Directory.GetDirectories(bin, "Data#tcf*").OrderBy(f => f) : Enumerable.Empty<string>())
                    Console.WriteLine($"{pack}: {Path.GetFileName(folder)} ({Directory.GetFiles(folder).Length} files)");
            }
            return 0;
        }
    }
}

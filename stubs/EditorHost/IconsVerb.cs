/*
 * The editor's icon slots: icons [--project DIR]. Prints the icon kinds and sizes the module's icon
 * provider requires, whether the target SDK allows adaptive and round icons, and the banner: the
 * player's banner with the product name imprinted by the module, as a TV build prepares it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Build;

namespace EditorHost
{
    public static partial class Program
    {
        static int Icons(Options options)
        {
            Load(options);
            var provider = (AndroidPlatformIconProvider)PlayerSettings.GetPlatformIconProvider(NamedBuildTarget.Android);
            foreach (var kind in provider.GetRequiredPlatformIcons())
                Console.WriteLine($"{kind.Key}: " + string.Join(", ", kind.Value.Select(i => $"{i.iconSubKind} {i.width}x{i.height}")));
            Console.WriteLine($"Target SDK {AndroidPlatformIconProvider.GetCurrentSetAndroidSDKVersion()}: adaptive icons {provider.targetSDKSupportsAdaptiveIcons}, round icons {provider.targetSDKSupportsRoundIcons}");
            var banner = Path.GetFullPath("Temp/StagingArea/banner.png");
            Directory.CreateDirectory(Path.GetDirectoryName(banner));
            AndroidBannerUtility.ImprintProductName(Path.Combine(AndroidPlayer, "Apk", "banner.png"), banner, PlayerSettings.productName);
            var image = new UnityEngine.Texture2D(2, 2);
            image.LoadImage(File.ReadAllBytes(banner));
            Console.WriteLine($"Banner: {image.width}x{image.height} {banner}");
            return 0;
        }
    }
}

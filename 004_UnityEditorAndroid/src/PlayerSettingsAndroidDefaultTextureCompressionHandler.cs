/*
 * Handles this platform's texture compression in player settings: its platform key, the formats it
 * offers, readable names for them, and reading and writing the formats stored in player settings.
 */
namespace UnityEditor.Android
{
    class PlayerSettingsAndroidDefaultTextureCompressionHandler : PlayerSettingsDefaultTextureCompressionHandler
    {
        private const string k_AndroidtKey = "Android";
        private const string k_DXTC_RGTC_NAME = "DXT + RGTC(BC4, BC5)";

        protected override string PlatformName
            => k_AndroidtKey;

        protected override TextureCompressionFormat[] CurrentPlatformGlobalEditorTextureFormat {
            get => PlayerSettings.Android.textureCompressionFormats;
            set => PlayerSettings.Android.textureCompressionFormats = value;
        }

        /// <summary>
        /// Only DXTC_RGTC gets a custom label that lists its block formats; any other value uses
        /// its enum name, so ASTC shows as "ASTC".
        /// </summary>
        protected override string ToString(TextureCompressionFormat textureCompression)
        {
            return textureCompression == TextureCompressionFormat.DXTC_RGTC ? k_DXTC_RGTC_NAME : textureCompression.ToString();
        }

        /// <summary>
        /// The base class receives a factory that returns a new array of the five offered formats
        /// on each call.
        /// </summary>
        public PlayerSettingsAndroidDefaultTextureCompressionHandler()
            : base(() => new[]
            {
                TextureCompressionFormat.ETC,
                TextureCompressionFormat.ETC2,
                TextureCompressionFormat.ASTC,
                TextureCompressionFormat.DXTC,
                TextureCompressionFormat.DXTC_RGTC
            })
        {
        }
    }
}

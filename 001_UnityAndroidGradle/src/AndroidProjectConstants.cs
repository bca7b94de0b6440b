/*
 * Holds compile-time string constants: three asset pack names, the fully qualified names of two
 * player activity classes, and one flag name. Being const, their values are copied into
 * referencing code when it is compiled.
 */
namespace Unity.Android.Gradle
{
    internal class AndroidProjectConstants
    {
        internal const string kUnityAssetPackTextureCompressions = "UnityTextureCompressionsAssetPack";
        internal const string kUnityAssetPackCore = "UnityDataAssetPack";
        internal const string kUnityAssetPackStreamingAssets = "UnityStreamingAssetsPack";
        internal const string kUnityPlayerActivity = "com.unity3d.player.UnityPlayerActivity";
        internal const string kUnityPlayerGameActivity = "com.unity3d.player.UnityPlayerGameActivity";
        internal const string kUnityThisIsABuildMachine = "UNITY_THISISABUILDMACHINE";
    }
}

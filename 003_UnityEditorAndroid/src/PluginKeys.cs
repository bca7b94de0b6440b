/*
 * Key under which the shared-library type is stored as platform data.
 */
namespace UnityEditor.Android
{
    internal class PluginKeys
    {
        public const string AndroidSharedLibraryType = "AndroidSharedLibraryType";
    }
}

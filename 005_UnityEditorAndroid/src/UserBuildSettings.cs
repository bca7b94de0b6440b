/*
 * Keeps an obsolete Android-only symlinkSources property that reads and writes
 * EditorUserBuildSettings.symlinkSources, so both names always share one value.
 */
using System;

namespace UnityEditor.Android
{
    public static class UserBuildSettings
    {
        [Obsolete("UserBuildSettings.symlinkSources is obsolete. Use EditorUserBuildSettings.symlinkSources instead (UnityUpgradable) -> [UnityEditor] EditorUserBuildSettings.symlinkSources", false)]
        public static bool symlinkSources
        {
            get {
                return EditorUserBuildSettings.symlinkSources;
            }
            set {
                EditorUserBuildSettings.symlinkSources = value;
            }
        }
    }
}

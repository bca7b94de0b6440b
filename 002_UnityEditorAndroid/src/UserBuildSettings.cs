/*
 * Keeps an old Android-scoped symlinkSources property that forwards both reads and writes to the
 * editor-wide build setting, marked obsolete with the replacement named for automatic upgrade.
 */
using System;
using UnityEditor;
using UnityEditor.Android;
using UnityEngine;


namespace UnityEditor.Android
{
    public static class UserBuildSettings
    {
        [Obsolete("UserBuildSettings.symlinkSources is obsolete. Use EditorUserBuildSettings.symlinkSources instead (UnityUpgradable) -> [UnityEditor] EditorUserBuildSettings.symlinkSources")]
        public static bool symlinkSources
        {
            get
            {
                return EditorUserBuildSettings.symlinkSources;
            }
            set
            {
                EditorUserBuildSettings.symlinkSources = value;
            }
        }
    }
}

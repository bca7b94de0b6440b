/*
 * Keeps the old UserBuildSettings.symlinkSources working by forwarding get and set to
 * EditorUserBuildSettings.symlinkSources; the UnityUpgradable marker lets the script updater
 * rewrite callers.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityEditor.Android
{
    
    public static class UserBuildSettings
    {
        [Obsolete("UserBuildSettings.symlinkSources is obsolete. Use EditorUserBuildSettings.symlinkSources instead (UnityUpgradable) -> [UnityEditor] EditorUserBuildSettings.symlinkSources")]
        public static bool symlinkSources
        {
            get => EditorUserBuildSettings.symlinkSources;
            set => EditorUserBuildSettings.symlinkSources = value;
        }
    }
}

/*
 * Sends anonymous usage events from the Android editor module. SendAssetPacksBuildEvent packs its
 * two arguments into a serializable payload, and SendEvent forwards a caller-built one; both go
 * through Send at version 1. Send and RegisterEvent each return early unless canSendAnalytics
 * holds, so nothing is registered or sent when analytics are off, during test runs or in source
 * builds.
 */
using System;
using UnityEngine.Analytics;

namespace UnityEditor.Android
{
    /// <summary>
    /// A class that allows sending anonymous usage analytics for the Android module.
    /// </summary>
    internal static class AndroidEditorAnalytics
    {
        [Serializable]
        private class AndroidAssetPacksBuildEventData
        {
            public bool createCoreAssetPacks;
            public int customAssetPacksCount;
        }

        private const string k_AndroidAssetPacksBuild = "androidAssetPacksBuild";

        internal static void SendAssetPacksBuildEvent(bool createCoreAssetPacks, int customAssetPacksCount)
        {
            AndroidAssetPacksBuildEventData data = new AndroidAssetPacksBuildEventData();
            data.createCoreAssetPacks = createCoreAssetPacks;
            data.customAssetPacksCount = customAssetPacksCount;

            Send(k_AndroidAssetPacksBuild, data);
        }

        internal static void SendEvent(string eventName, object eventData)
        {
            Send(eventName, eventData);
        }

        internal static void RegisterEvent(string eventName)
        {
            if (!canSendAnalytics)
                return;

            EditorAnalytics.RegisterEventWithLimit(eventName, 100, 10, "unity.android", 1);
        }

        /// <summary>
        /// A result other than Ok is only written to the console, so a failed send never throws
        /// into the caller.
        /// </summary>
        static void Send(string eventName, object eventData, int version = 1)
        {
            if (!canSendAnalytics)
                return;

            var result = EditorAnalytics.SendEventWithLimit(eventName, eventData, version);

            if (result != AnalyticsResult.Ok)
            {
                Console.WriteLine($"Failed to send event {eventName}. Result: {result}");
            }
        }

        /// <summary>
        /// Evaluated on every call rather than cached, so turning analytics off takes effect on the
        /// next event.
        /// </summary>
        static bool canSendAnalytics
        {
            get { return EditorAnalytics.enabled && !UnityEngine.Application.isTestRun && !Unsupported.IsSourceBuild(); }
        }
    }
} // UnityEditor.Android

/*
 * Maps the qualified names of three platform API members to the analytics event names that report
 * their use. The static constructor builds the lookup and registers each event name before any
 * method here can run. GetFeaturesToTrack returns the member names to look for.
 * SendUsedFeaturesEvent takes the names actually found and sends one event for each name it
 * recognises, tagged with the target SDK version.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Android;

namespace UnityEditor.Android
{
    static class AndroidFeatureTracker
    {
        const string k_AndroidGameModeInUse = "androidGetGameModeInUse";
        const string k_AndroidGameStateInUse = "androidSetGameStateInUse";
        const string k_AndroidReportFullyDrawnOverrideInUse = "androidReportFullyDrawnOverrideInUse";

        [System.Serializable]
        class AndroidFeatureUsageEventData
        {
            public int targetSdkVersion;
        };

        static Dictionary<string, string> m_FeaturesTrackedEventsLookup;

        static AndroidFeatureTracker()
        {
            Type androidGameType = typeof(AndroidGame);
            Type diagnosticsReportingType = typeof(DiagnosticsReporting);

            // Keys have the form "<type full name>::<member>". For the GameMode property, the
            // member part is the getter's method name, get_GameMode, so it matches a call to the
            // getter rather than the property name.
            m_FeaturesTrackedEventsLookup = new Dictionary<string, string>()
            {
                {GetFeatureMethodFullyQualifiedName(androidGameType, "SetGameState"), k_AndroidGameStateInUse},
                {GetFeaturePropertyFullyQualifiedNameForGetter(androidGameType, nameof(AndroidGame.GameMode)), k_AndroidGameModeInUse},
                {GetFeatureMethodFullyQualifiedName(diagnosticsReportingType, "CallReportFullyDrawn"), k_AndroidReportFullyDrawnOverrideInUse}
            };

            foreach (var featureEventName in m_FeaturesTrackedEventsLookup.Values)
            {
                AndroidEditorAnalytics.RegisterEvent(featureEventName);
            }
        }

        internal static void SendUsedFeaturesEvent(string[] featuresInUse, int targetSDKVersion)
        {
            // An empty array sends nothing, so no event data is built.
            if (featuresInUse.Length == 0)
            {
                return;
            }

            // A single payload object is shared by every event sent in this call.
            var eventData = new AndroidFeatureUsageEventData()
            {
                targetSdkVersion = targetSDKVersion
            };

            foreach (var featureName in featuresInUse)
            {
                // Names missing from the lookup are skipped silently, so callers may pass extra
                // names.
                if (!m_FeaturesTrackedEventsLookup.ContainsKey(featureName))
                {
                    continue;
                }

                var eventName = m_FeaturesTrackedEventsLookup[featureName];

                AndroidEditorAnalytics.SendEvent(eventName, eventData);
            }
        }

        internal static string[] GetFeaturesToTrack()
        {
            if (m_FeaturesTrackedEventsLookup == null)
            {
                return new string[0]{};
            }

            // Copies the keys, so changing the returned array does not affect the lookup; the
            // order follows dictionary enumeration.
            return new List<string>(m_FeaturesTrackedEventsLookup.Keys).ToArray();
        }

        private static string GetFeatureMethodFullyQualifiedName(Type type, string methodName)
        {
            return type.FullName + "::" + methodName;
        }

        private static string GetFeaturePropertyFullyQualifiedNameForGetter(Type type, string propertyName)
        {
            return type.FullName + "::" + type.GetProperty(propertyName).GetMethod.Name;
        }
    }
}

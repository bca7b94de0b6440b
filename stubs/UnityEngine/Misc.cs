// Stands in for small engine runtime namespaces the editor module names: Unity.Profiling
// (ProfilerMarker, timing scopes that measure nothing), UnityEngine.Analytics (results of
// analytics calls) and UnityEngine.Android (the player-side Android API whose member names are tracked).
using System;

namespace Unity.Profiling
{
    public struct ProfilerMarker
    {
        public string Name { get; }
        public ProfilerMarker(string name) { Name = name; }
        public AutoScope Auto() => default;

        public struct AutoScope : IDisposable
        {
            public void Dispose() { }
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2 }
}

namespace UnityEngine.Android
{
    public enum AndroidGameMode { Unsupported = 0, Standard = 1, Performance = 2, Battery = 3 }
    public enum AndroidGameState { Unknown = 0, None = 1, GamePlayInterruptible = 2, GamePlayUninterruptible = 3, Content = 4 }

    public static class AndroidGame
    {
        public static AndroidGameMode GameMode => AndroidGameMode.Unsupported;
        public static void SetGameState(bool isLoading, AndroidGameState gameState) { }
    }

    public static class DiagnosticsReporting
    {
        public static void CallReportFullyDrawn() { }
    }
}

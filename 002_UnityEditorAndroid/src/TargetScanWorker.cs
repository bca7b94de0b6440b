/*
 * Scans for connected Android devices, either blocking the caller or on a background task, and
 * hands the results to the editor main thread. ScanAsync only raises a flag, and the per-tick
 * handler then starts a task that queries the known targets. The task stores their ids in a shared
 * TargetProcessor under a lock, and a later tick applies them. The pending request, flags,
 * timestamp and retry counter live in a ScriptableSingleton rather than in worker fields. When a
 * scan yields as many targets as there are current proxies, the tick rescans after a one-second
 * wait, at most three times, before applying the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEditor.DeploymentTargets;
using System.Threading;
using System.Threading.Tasks;
using UnityEditor.Scripting.ScriptCompilation;
using UnityEditor.Scripting.Compilers;
using System.Diagnostics;
using Unity.Profiling;

namespace UnityEditor.Android
{
    internal class TargetScanWorker : IDisposable
    {
        static readonly ProfilerMarker s_SchedulePerfMarker = new ProfilerMarker("Android.TargetScanWorker.Schedule");
        static readonly ProfilerMarker s_ProcessingPerfMarker = new ProfilerMarker("Android.TargetScanWorker.Processing");
        static readonly ProfilerMarker s_ADBQueryPerfMarker = new ProfilerMarker("Android.TargetScanWorker.ADB.Query");

        [Serializable]
        class PersistentData : ScriptableSingleton<PersistentData>
        {
            [SerializeField]
            private string m_TargetName = string.Empty;
            [SerializeField]
            private TargetProcessor m_TargetsFlushRequest = new TargetProcessor();
            [SerializeField]
            private bool m_HasPendingAsyncRequest = false;
            [SerializeField]
            private int m_AsyncRequestRetry = 0;
            /// <summary>
            /// Start time of the latest background scan; the retry delay is measured from it.
            /// </summary>
            [SerializeField]
            private System.DateTime m_AsyncRequestTimestamp = DateTime.Now;

            internal static string TargetName { get => instance.m_TargetName; set => instance.m_TargetName = value; }
            internal static TargetProcessor Request { get => instance.m_TargetsFlushRequest; }
            internal static bool HasPendingAsyncRequest { get => instance.m_HasPendingAsyncRequest; set => instance.m_HasPendingAsyncRequest = value; }
            internal static DateTime AsyncRequestTimestamp { get => instance.m_AsyncRequestTimestamp; set => instance.m_AsyncRequestTimestamp = value; }
            internal static int AsyncRequestRetry { get => instance.m_AsyncRequestRetry; set => instance.m_AsyncRequestRetry = value; }
        }
        
        /// <summary>
        /// Caps the consecutive rescans triggered by an unchanged target count; ScanAsync resets
        /// the counter to 0.
        /// </summary>
        const int k_MaxRetries = 3;
        const int k_AsyncRequestRetryDelay = 1000; // delay between projected update time and next time we check if anything has to be update

        IDeploymentTargetsExtension m_AndroidExtension = null;
        CancellationTokenSource m_CancelCmd = null;
        Task m_Task = null;

        public TargetScanWorker(string targetName, IDeploymentTargetsExtension extension)
        {
            m_AndroidExtension = extension;
            PersistentData.TargetName = targetName;

            // The tick handler stays subscribed until Dispose removes it.
            EditorApplication.tick += MainThreadProcessing;
        }

        public void Dispose()
        {
            EditorApplication.tick -= MainThreadProcessing;

            Stop();
        }

        /// <summary>
        /// Blocks the caller during the query, then queues the result exactly as the background
        /// path does, so the device list is updated on a later tick.
        /// </summary>
        public void ScanSync()
        {
            using (s_ADBQueryPerfMarker.Auto())
            {
                // Cancels a running background scan so its token marks any result it still stores
                // as one to skip in Execute.
                if (m_Task != null)
                    Stop();

                Stopwatch sw = Stopwatch.StartNew();
                var ctx = m_AndroidExtension.GetMainThreadContext(true);
                var targets = m_AndroidExtension.GetKnownTargets(ctx, null);
                sw.Stop();
                System.Console.WriteLine($"Android Extension - Scanning For ADB Devices {sw.ElapsedMilliseconds} ms");

                // A fresh source is needed because the queued request carries this token and
                // Execute skips work once it is cancelled.
                m_CancelCmd = new CancellationTokenSource();
                AddNewTargets(targets, m_CancelCmd.Token);
            }
        }

        public void ScanAsync()
        {
            // Only sets flags; the scan itself starts on the next editor tick.
            PersistentData.HasPendingAsyncRequest = true;
            PersistentData.AsyncRequestRetry = 0;
        }

        private void Stop()
        {
            if (m_Task == null)
                return;

            try
            {
                // Cancelling only signals the token; the task keeps running its blocking ADB work
                // until it next checks.
                m_CancelCmd.Cancel();
                    
                // NOTE: Wait until task is complete, otherwise dispose will fail when we'll kill main thread 
                // (most likely because of race condition issues)
                // Task does android stuff (adb calls, blocking ones) and it's pretty tricky to cancel it, so we do it in background
                var task = m_Task;
                var cancelCmd = m_CancelCmd;
                // Uses the local copies because the fields are cleared in finally before the
                // continuation runs; the source is disposed only after the task has finished.
                EditorApplication.CallDelayed(() => Task.Factory.ContinueWhenAll(new Task[] { task }, prev => cancelCmd.Dispose()), 0);
            }
            catch (ObjectDisposedException)
            {
                Console.WriteLine($"Attempted to call .Dispose on an already disposed CancellationTokenSource");
            }
            finally
            {
                // Cleared even if cancelling throws, so the next scan always starts with a new
                // source and task.
                m_Task = null;
                m_CancelCmd = null;
            }
        }
        private void DoScan(IDeploymentTargetsExtension extension, IDeploymentTargetsMainThreadContext ctx, CancellationToken cancelToken)
        {
            using (s_ADBQueryPerfMarker.Auto())
            {
                List<DeploymentTargetIdAndStatus> targets = null;

                try
                {
                    // The token is checked only before and after the blocking query, so a cancel
                    // during the query takes effect once it returns.
                    cancelToken.ThrowIfCancellationRequested();

                    Stopwatch sw = Stopwatch.StartNew();
                    targets = extension.GetKnownTargets(ctx, null);
                    sw.Stop();
                    Console.WriteLine($"Android Extension - Scanning For ADB Devices {sw.ElapsedMilliseconds} ms");

                    cancelToken.ThrowIfCancellationRequested();

                    AddNewTargets(targets, cancelToken);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Android Extension - Scanning For ADB Devices failed: {e}");
                }
            }
        }
        void AddNewTargets(List<DeploymentTargetIdAndStatus> targets, CancellationToken cancelToken)
        {
            // dump this\will be required by main thread, have to store anyway
            List<string> targetsClean = new List<string>();
            // Keeps only the id strings; for example, two reported devices give two ids for the
            // main thread.
            for (int i = 0; i < targets.Count; i++)
                targetsClean.Add(targets[i].id.id);

            // Schedule Target Flush to the main thread
            lock (PersistentData.Request)
            {
                PersistentData.Request.Assign(targetsClean, cancelToken);
            }
        }

        void MainThreadProcessing()
        {
            // Starting a requested scan takes the whole tick; its results are handled on a later
            // tick.
            if (PersistentData.HasPendingAsyncRequest)
            {
                using (s_SchedulePerfMarker.Auto())
                {
                    // in progress, cancel for now
                    if (m_Task != null)
                        Stop();

                    var ctx = m_AndroidExtension.GetMainThreadContext(true);
                    m_CancelCmd = new CancellationTokenSource();
                    var cancelToken = m_CancelCmd.Token;
                    m_Task = Task.Factory.StartNew(() => DoScan(m_AndroidExtension, ctx, cancelToken), cancelToken);

                    PersistentData.HasPendingAsyncRequest = false;
                    // Recording the start time lets a rescan wait at least the retry delay after
                    // this scan began.
                    PersistentData.AsyncRequestTimestamp = DateTime.Now;
                }
                return;
            }

            // Nothing has been queued, or the last request was already consumed.
            if (!PersistentData.Request.IsActive)
                return;

            using (s_ProcessingPerfMarker.Auto())
            {
                lock (PersistentData.Request)
                {
                    // Example: with Size 2, 2 proxies and a retry count of 1, the tick waits until
                    // 1000 ms have passed since the scan started, then requests a rescan and the
                    // count becomes 2. With a count of 3, Execute runs instead.
                    if (PersistentData.Request.Size == AndroidExtensionData.Proxies.Count && PersistentData.AsyncRequestRetry < k_MaxRetries)
                    {

                        // count the time lost in between
                        double elapsedMs = (DateTime.Now - PersistentData.AsyncRequestTimestamp).TotalMilliseconds;
                        // Returning before Reset keeps the request queued, so it is checked again
                        // on the next tick.
                        if (elapsedMs < k_AsyncRequestRetryDelay)
                            return;

                        PersistentData.HasPendingAsyncRequest = true;
                        ++PersistentData.AsyncRequestRetry;
                    }
                    else
                    {
                        PersistentData.Request.Execute(PersistentData.TargetName, m_AndroidExtension);
                    }

                    // Reset runs after either branch: a rescan discards these results, while
                    // Execute consumes them.
                    PersistentData.Request.Reset();
                }
            }
        }
    }
}

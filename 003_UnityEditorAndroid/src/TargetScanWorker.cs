/*
 * Finds ADB targets and queues their serials for main-thread processing, either at once on the
 * calling thread or on a background task that polls until the count changes. Both paths add a
 * request to a shared queue under a lock, and the editor tick handler runs only the newest
 * request. The target name and the queue sit in one shared singleton. Starting a new async scan
 * first stops the running one, and Dispose unhooks the tick handler before stopping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEditor.DeploymentTargets;
using UnityEngine;

namespace UnityEditor.Android
{
    class TargetScanWorker : IDisposable
    {
        /// <summary>
        /// The static accessors go through the single shared instance, so every worker reads and
        /// writes the same target name and queue.
        /// </summary>
        class TargetWorkerPersistentData : ScriptableSingleton<TargetWorkerPersistentData>
        {
            [SerializeField] string m_TargetName = string.Empty;

            internal static string TargetName
            {
                get { return instance.m_TargetName; }
                set { instance.m_TargetName = value; }
            }

            [SerializeField] List<TargetProcessor> m_ProcessRequests = new List<TargetProcessor>();

            internal static List<TargetProcessor> RequestList { get { return instance.m_ProcessRequests; } }
        }

        /// <summary>
        /// With a 500 ms delay the poll runs at most 7 times, since retryCount++ &lt; 6 passes for
        /// 0 through 5, so about 3.5 s before giving up.
        /// </summary>
        const int k_MaxRetries = 6;
        const int k_RetryDelay = 500;

        public TargetScanWorker(string targetName, IDeploymentTargetsExtension ex)
        {
            m_AndroidExtension = ex;
            TargetWorkerPersistentData.TargetName = targetName;
            EditorApplication.tick += MainThreadProcessing;
        }

        public void Dispose()
        {
            // Unhooking first means no queued request is run by this worker afterwards.
            EditorApplication.tick -= MainThreadProcessing;
            Stop();
        }

        public void ScanSync()
        {
            if (m_Task != null)
                Stop();

            var stopWatch = Stopwatch.StartNew();
            var threadCtx = m_AndroidExtension.GetMainThreadContext(true);
            var targets = m_AndroidExtension.GetKnownTargets(threadCtx);
            stopWatch.Stop();

            Console.WriteLine($"Android Extension - Scanning For ADB Devices {stopWatch.ElapsedMilliseconds} ms");

            m_CancelCmd = new CancellationTokenSource();
            AddNewTargets(targets, m_CancelCmd.Token);
        }

        public void ScanAsync()
        {
            if (m_Task != null)
                Stop();

            // The context is fetched on the calling thread and handed to the background task.
            var ctx = m_AndroidExtension.GetMainThreadContext(true);
            m_CancelCmd = new CancellationTokenSource();
            var cancelToken = m_CancelCmd.Token;
            m_Task = Task.Factory.StartNew(() => DoScan(m_AndroidExtension, ctx, cancelToken), cancelToken);
        }

        void Stop()
        {
            if (m_Task == null)
                return;

            var task = m_Task;
            var cancelCmd = m_CancelCmd;
            try
            {
                // Signals the running scan to stop; the remaining cleanup is deferred to a later
                // editor update.
                m_CancelCmd.Cancel();

                EditorApplication.CallDelayed(
                    () => Task.Factory.ContinueWhenAll(new[] { task }, prev => cancelCmd.Dispose())
                    , 0.0
                );
            }
            catch (ObjectDisposedException)
            {
                Console.WriteLine("Attempted to call .Dispose on an already disposed CancellationTokenSource");
            }
            finally
            {
                // Cleared in every case so the next scan starts with no task.
                m_Task = null;
                m_CancelCmd = null;
            }
        }

        void DoScan(IDeploymentTargetsExtension ex, IDeploymentTargetsMainThreadContext ctx, CancellationToken cancelToken)
        {
            var progressHandle = Progress.Start("AndroidExtension.ScanForAdbDevices", "Pooling ADB for connected devices.", Progress.Options.Managed);
            List<DeploymentTargetIdAndStatus> targets = null;

            try
            {
                var stopWatch = Stopwatch.StartNew();

                // Continue querying until the device count changes or we reach a timeout
                int retryCount = 0;
                // Polling stops as soon as the target count differs from the proxy count, or when
                // the retries run out.
                do
                {
                    Progress.Report(progressHandle, retryCount / (float)k_MaxRetries);
                    Thread.Sleep(k_RetryDelay);
                    targets = ex.GetKnownTargets(ctx);
                    // On cancellation this throws, so nothing is queued; the finally still removes
                    // the progress entry.
                    cancelToken.ThrowIfCancellationRequested();
                }
                while (targets.Count == AndroidExtensionData.Proxies.Count && retryCount++ < k_MaxRetries);

                stopWatch.Stop();
                Console.WriteLine($"Android Extension - Scanning For ADB Devices {stopWatch.ElapsedMilliseconds} ms");
            }
            finally
            {
                Progress.Remove(progressHandle);
            }

            AddNewTargets(targets, cancelToken);
        }

        void AddNewTargets(List<DeploymentTargetIdAndStatus> targets, CancellationToken cancelToken)
        {
            // Locked because the background task adds requests while the tick handler reads and
            // clears them.
            lock (TargetWorkerPersistentData.RequestList)
            {
                List<string> serials = new List<string>();
                for (int iTarget = 0; iTarget < targets.Count; ++iTarget)
                    serials.Add(targets[iTarget].id.id);

                TargetWorkerPersistentData.RequestList.Add(new TargetProcessor(serials, cancelToken));
            }
        }

        void MainThreadProcessing()
        {
            // Cheap check without the lock, so ticks with nothing queued return at once.
            if (TargetWorkerPersistentData.RequestList.Count == 0)
                return;

            lock (TargetWorkerPersistentData.RequestList)
            {
                // Each request holds a full serial list, so only the newest one runs and the older
                // ones are dropped by the Clear.
                TargetWorkerPersistentData.RequestList.Last().Execute(TargetWorkerPersistentData.TargetName, m_AndroidExtension);
                TargetWorkerPersistentData.RequestList.Clear();
            }
        }

        IDeploymentTargetsExtension m_AndroidExtension;
        CancellationTokenSource m_CancelCmd;
        Task m_Task;
    }
}

/*
 * Holds a pending list of device ids from a scan and, when executed, turns them into
 * connected-device entries for the deployment list. Assign arms it with ids and a cancel token,
 * and Reset disarms it. Execute rebuilds the shared proxy list, keeping proxies for ids that
 * already had one and setting up port reversal for new ones. The fields are serializable so the
 * pending state can be kept with its owner.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using UnityEngine;
using UnityEditor;
using UnityEditor.DeploymentTargets;
using UnityEditor.Android;
using UnityEditor.Scripting;
using UnityEditor.Scripting.ScriptCompilation;
using UnityEditor.Scripting.Compilers;
using UnityEditor.Hardware;
using UnityEditorInternal;
using System.Diagnostics;
using Bee.BeeDriver;
using Unity.Profiling;

namespace UnityEditor.Android
{
    [Serializable]
    internal class TargetProcessor
    {
        [SerializeField]
        private bool m_Active = false;
        [SerializeField]
        private List<string> m_Targets;
        [SerializeField]
        private CancellationToken m_CancelToken;

        public bool IsActive { get { return m_Active; } }
        /// <summary>
        /// Reports 0 while inactive, even if a list was assigned earlier.
        /// </summary>
        public int Size { get { return m_Active ? m_Targets.Count : 0; } }

        public TargetProcessor() { }

        /// <summary>Creates a processor already armed with the given targets, as Assign does.</summary>
        public TargetProcessor(List<string> targets, CancellationToken cancelToken)
        {
            Assign(targets, cancelToken);
        }

        public void Assign(List<string> targets, CancellationToken cancelToken)
        {
            // A null list leaves the processor inactive, so Execute then does nothing.
            m_Active = targets != null;
            m_Targets = targets;
            m_CancelToken = cancelToken;
        }

        public void Reset()
        {
            m_Active = false;
            m_Targets = null;
        }

        public void Execute(string target, IDeploymentTargetsExtension extension)
        {
            if (!m_Active)
                return;

            // Results from a cancelled scan are dropped, and the shown device list stays as it
            // was.
            if (m_CancelToken.IsCancellationRequested)
                return;

            // Snapshots and clears the shared proxies; only those re-added in the loop survive, so
            // proxies for devices no longer reported are dropped.
            AndroidDeviceProxy[] proxies = AndroidExtensionData.Proxies.ToArray();
            AndroidExtensionData.Proxies.Clear();
            List<DevDevice> devices = new List<DevDevice>();
            AndroidDeploymentTargetsExtension.AndroidDeploymentTargetsMainThreadContext ctx =
                (AndroidDeploymentTargetsExtension.AndroidDeploymentTargetsMainThreadContext)extension.GetMainThreadContext(true);
            for (int i = 0; i < m_Targets.Count; i++)
            {
                string targetAddr = m_Targets[i];
                AndroidDeviceInfo adi = new AndroidDeviceInfo(ctx.ADB, targetAddr);
                string deviceName = AndroidDeviceInfoHelper.GetBrandDisplayName(adi);
                string deviceModelName = AndroidDeviceInfoHelper.GetModelDisplayName(adi);
                string targetName = "AndroidPlayer(" + deviceName + "_" + deviceModelName + "@ADB:" + adi.Device.Id + ")";
                DevDevice device = new DevDevice(targetAddr, targetName, target, target, DevDeviceState.Connected, DevDeviceFeatures.PlayerConnection);
                // Matching by id reuses an existing proxy, so ports are reversed only for devices
                // that have no proxy yet.
                AndroidDeviceProxy proxy = proxies.Where(p => p.Id == device.id).FirstOrDefault();
                if (proxy != null)
                {
                    AndroidExtensionData.Proxies.Add(proxy);
                }
                else
                {
                    try
                    {
                        // The profiler port sits one below the direct connection port; for example
                        // 34999 gives "tcp:34998" and "tcp:34999".
                        uint port = uint.Parse(ProfilerDriver.directConnectionPort);
                        string remoteProfilerPort = "tcp:" + (port - 1);
                        string remoteDebuggerPort = "tcp:" + port;

                        adi.Device.Reverse(remoteProfilerPort, remoteDebuggerPort);
                        AndroidExtensionData.Proxies.Add(new AndroidDeviceProxy(device.id));
                    }
                    catch (Exception e)
                    {
                        // A parse or reverse failure only logs; the device is still listed but
                        // gets no proxy, so the next Execute tries again.
                        UnityEngine.Debug.LogWarning("Connection to Android device failed: " + e.Message);
                    }
                }

                devices.Add(device);
            }

            // Replaces the whole device list for this target name with the devices found in this
            // pass.
            DevDeviceList.Update(target, devices.ToArray());
        }
    }
}

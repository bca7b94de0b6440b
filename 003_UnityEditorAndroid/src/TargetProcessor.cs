/*
 * Turns one list of device serials into the editor's device list for a target and keeps a reverse
 * port link per device. The proxy list is rebuilt on each run: devices that already had a proxy
 * keep it, and new ones get a reverse link and a new proxy. Devices missing from the serial list
 * lose their proxy. It ends by replacing the target's whole device list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEditor.DeploymentTargets;
using UnityEditor.Hardware;
using UnityEditorInternal;
using UnityEngine;

namespace UnityEditor.Android
{
    [System.Serializable]
    internal struct TargetProcessor
    {
        [SerializeField] List<string> m_Targets;
        [SerializeField] CancellationToken m_CancelToken;

        public TargetProcessor(List<string> targets, CancellationToken cancelToken)
        {
            m_Targets = targets;
            m_CancelToken = cancelToken;
        }

        public void Execute(string target, IDeploymentTargetsExtension extension)
        {
            // A cancelled request leaves the proxies and the device list untouched.
            if (m_CancelToken.IsCancellationRequested)
                return;

            // Snapshot then clear, so only proxies matched by a current serial are re-added below.
            var proxies = AndroidExtensionData.Proxies.ToArray();
            AndroidExtensionData.Proxies.Clear();

            var devices = new List<DevDevice>();
            var deploymentThreadContext = (AndroidDeploymentTargetsExtension.AndroidDeploymentTargetsMainThreadContext)extension.GetMainThreadContext(true);
            for (int i = 0; i < m_Targets.Count; ++i)
            {
                var serial = m_Targets[i];
                var deviceInfo = new AndroidDeviceInfo(deploymentThreadContext.ADB, serial);

                var brand = AndroidDeviceInfoHelper.GetBrandDisplayName(deviceInfo);
                var model = AndroidDeviceInfoHelper.GetModelDisplayName(deviceInfo);

                // For example brand "Acme", model "X1" and device id "123" give
                // "AndroidPlayer(Acme_X1@ADB:123)".
                var devName = "AndroidPlayer(" + brand + "_" + model + "@ADB:" + deviceInfo.Device.Id + ")" ;
                var device = new DevDevice(serial, devName, target, target, DevDeviceState.Connected, DevDeviceFeatures.PlayerConnection);
                var proxy = proxies.Where(p => p.Id == device.id).FirstOrDefault();

                if (proxy != null)
                {
                    AndroidExtensionData.Proxies.Add(proxy);
                }
                else
                {
                    try
                    {
                        // For a direct connection port of "55000" the device reverses tcp:54999 to
                        // tcp:55000; a port string that fails to parse ends in the catch below.
                        var port = uint.Parse(ProfilerDriver.directConnectionPort);
                        var serverSocket = "tcp:" + (port - 1);
                        var clientSocket = "tcp:" + port;
                        deviceInfo.Device.Reverse(serverSocket, clientSocket);

                        AndroidExtensionData.Proxies.Add(new AndroidDeviceProxy(device.id));
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogWarning("Connection to Android device failed: " + e.Message);
                    }
                }

                // Added even when the reverse link failed, so the device is still listed, only
                // without a proxy.
                devices.Add(device);
            }

            DevDeviceList.Update(target, devices.ToArray());
        }
    }
}

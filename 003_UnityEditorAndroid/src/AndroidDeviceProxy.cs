/*
 * Implements IDevice for one Android device, identified by a serialised id.
 * StartPlayerConnectionSupport clears existing port mappings and forwards the profiler port to the
 * Unity socket of the last resumed app. StopPlayerConnectionSupport clears the mappings and sets
 * up a reverse mapping instead. Remote support is not available.
 */
using System;
using UnityEditor.Modules;
using UnityEngine;
using UnityEditorInternal;

namespace UnityEditor.Android
{
    [Serializable]
    internal class AndroidDeviceProxy : IDevice
    {
        [SerializeField]
        string m_Id;

        public string Id { get => m_Id; }

        internal enum PortForwardingMode
        {
            Reverse,
            Forward
        }

        internal const string k_TcpToken = "tcp:";
        internal const string k_EndpointToken = "localabstract:Unity-";
        internal const string k_LocalHost = "127.0.0.1";

        public AndroidDeviceProxy(string id)
        {
            m_Id = id;
        }

        public RemoteAddress StartPlayerConnectionSupport()
        {
            var address = new RemoteAddress();
            address.ip = k_LocalHost;
            // int.Parse throws if directConnectionPort is not numeric, and that exception, like
            // any adb failure here, propagates to the caller.
            address.port = int.Parse(ProfilerDriver.directConnectionPort);

            var device = new AndroidDevice(ADB.GetInstance(), m_Id);
            device.ClearReverseConnections();
            device.ClearForwardConnections();

            var devicePort = k_TcpToken + ProfilerDriver.directConnectionPort;
            // Yields "localabstract:Unity-" followed by the package name.
            var hostEndpoint = k_EndpointToken + device.LastResumedApplicationPkgName;
            device.Forward(devicePort, hostEndpoint);
            return address;
        }

        public RemoteAddress StartRemoteSupport()
        {
            throw new NotSupportedException();
        }

        public void StopPlayerConnectionSupport()
        {
            try
            {
                var device = new AndroidDevice(ADB.GetInstance(), m_Id);
                device.ClearReverseConnections();
                device.ClearForwardConnections();

                // tell the device to create a reverse port forward
                uint port = uint.Parse(ProfilerDriver.directConnectionPort);
                // For a port of 34999 this gives tcp:34998 then tcp:34999, because the decrement
                // and increment both change port in place.
                var remoteProfilerPort = k_TcpToken + --port;
                var remoteDebuggerPort = k_TcpToken + ++port;
                device.Reverse(remoteProfilerPort, remoteDebuggerPort);
            }
            catch (Exception ex)
            {
                // Failures are only logged as a warning, unlike in StartPlayerConnectionSupport.
                Debug.LogWarningFormat("Connection to Android device failed: {0}", ex.Message);
            }
        }

        public void StopRemoteSupport()
        {
            throw new NotSupportedException();
        }
    }
}

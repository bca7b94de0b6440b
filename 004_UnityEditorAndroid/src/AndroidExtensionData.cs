/*
 * Holds the device proxy list and the last polled USB device count in an editor singleton.
 * ShouldRefresh returns true only when the count changes, and stores the new count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor.Android
{
    class AndroidExtensionData : ScriptableSingleton<AndroidExtensionData>
    {
        const int k_InvalidCount = -1;

        /// <summary>
        /// Starting at -1 makes the first poll report a change, even when it finds zero devices.
        /// </summary>
        [SerializeField] int m_LastUsbDevicePollCount = k_InvalidCount;
        [SerializeField] List<AndroidDeviceProxy> m_DeviceProxies = new List<AndroidDeviceProxy>();

        internal static List<AndroidDeviceProxy> Proxies => instance.m_DeviceProxies;

        public static bool ShouldRefresh(int newDeviceCount)
        {
            if (instance.m_LastUsbDevicePollCount != newDeviceCount)
            {
                instance.m_LastUsbDevicePollCount = newDeviceCount;
                return true;
            }

            return false;
        }
    }
}

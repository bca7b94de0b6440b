/*
 * Keeps serialized singleton state: the device proxy list and the count from the last USB poll,
 * which ShouldRefresh compares and updates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor.Android
{
    internal class AndroidExtensionData : ScriptableSingleton<AndroidExtensionData>
    {
        /// <summary>
        /// No real count is negative, so the first ShouldRefresh call reports a change even with
        /// zero devices.
        /// </summary>
        private const int k_InvalidCount = -1;

        [SerializeField] private int m_LastUsbDevicePollCount = k_InvalidCount;
        [SerializeField] private List<AndroidDeviceProxy> m_DeviceProxies = new List<AndroidDeviceProxy>();

        internal static List<AndroidDeviceProxy> Proxies
        {
            get { return instance.m_DeviceProxies; }
        }

        public static bool ShouldRefresh(int newDeviceCount)
        {
            // Polling 2, 2, 3 returns true, false, true.
            if (instance.m_LastUsbDevicePollCount != newDeviceCount)
            {
                instance.m_LastUsbDevicePollCount = newDeviceCount;
                return true;
            }

            return false;
        }
    }
}

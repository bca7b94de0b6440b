/*
 * The project's own device classes that no part holds, written from their callers: one device
 * reached through adb (port links, properties), its display names, the deployment-targets
 * extension that lists the devices adb knows, and the build window extension that adds a device
 * by its network address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.DeploymentTargets;
using UnityEditor.Modules;

namespace UnityEditor.Android
{
    internal class AndroidDevice
    {
        readonly ADB m_ADB;
        Dictionary<string, string> m_Properties;

        public string Id { get; }

        public AndroidDevice(ADB adb, string id)
        {
            m_ADB = adb;
            Id = id;
        }

        string Run(string what, params string[] args) =>
            m_ADB.Run(new[] { "-s", Id }.Concat(args).ToArray(), $"Unable to {what} on device {Id}.");

        public void Forward(string devicePort, string hostEndpoint) => Run("forward a port", "forward", devicePort, hostEndpoint);
        public void Reverse(string remote, string local) => Run("reverse a port", "reverse", remote, local);
        public void ClearForwardConnections() => Run("remove port forwards", "forward", "--remove-all");
        public void ClearReverseConnections() => Run("remove port reverses", "reverse", "--remove-all");

        /// <summary>The device's system properties from getprop, read once.</summary>
        public IReadOnlyDictionary<string, string> Properties
        {
            get
            {
                if (m_Properties == null)
                {
                    m_Properties = new Dictionary<string, string>();
                    foreach (var line in Run("read properties", "shell", "getprop").Split('\n'))
                    {
                        var m = System.Text.RegularExpressions.Regex.Match(line, @"^\[(.+?)\]: \[(.*)\]");
                        if (m.Success)
                            m_Properties[m.Groups[1].Value] = m.Groups[2].Value;
                    }
                }
                return m_Properties;
            }
        }

        /// <summary>The package of the activity last resumed, from the activity manager's dump.</summary>
        public string LastResumedApplicationPkgName
        {
            get
            {
                var output = Run("read the resumed activity", "shell", "dumpsys", "activity", "activities");
                var m = System.Text.RegularExpressions.Regex.Match(output, @"(?:mResumedActivity|ResumedActivity):.*?\s([\w.]+)/");
                return m.Success ? m.Groups[1].Value : string.Empty;
            }
        }
    }

    internal class AndroidDeviceInfo
    {
        public AndroidDevice Device { get; }
        public AndroidDeviceInfo(ADB adb, string serial) { Device = new AndroidDevice(adb, serial); }
        public string GetProperty(string name) => Device.Properties.TryGetValue(name, out var v) ? v : string.Empty;
    }

    internal static class AndroidDeviceInfoHelper
    {
        /// <summary>The brand as shown, e.g. "samsung" gives "Samsung"; "Unknown" when the device tells none.</summary>
        public static string GetBrandDisplayName(AndroidDeviceInfo info)
        {
            var brand = info.GetProperty("ro.product.brand");
            return string.IsNullOrEmpty(brand) ? "Unknown" : char.ToUpperInvariant(brand[0]) + brand.Substring(1);
        }

        public static string GetModelDisplayName(AndroidDeviceInfo info)
        {
            var model = info.GetProperty("ro.product.model");
            return string.IsNullOrEmpty(model) ? "Unknown" : model;
        }
    }

    internal class AndroidDeploymentTargetsExtension : IDeploymentTargetsExtension
    {
        internal class AndroidDeploymentTargetsMainThreadContext : IDeploymentTargetsMainThreadContext
        {
            public ADB ADB { get; set; }
        }

        /// <summary>Null when adb cannot be found.</summary>
        public IDeploymentTargetsMainThreadContext GetMainThreadContext(bool throwOnFailure)
        {
            var adb = ADB.GetInstance();
            return adb == null ? null : new AndroidDeploymentTargetsMainThreadContext { ADB = adb };
        }

        /// <summary>The devices "adb devices" lists; those not in the device state are unavailable.</summary>
        public List<DeploymentTargetIdAndStatus> GetKnownTargets(IDeploymentTargetsMainThreadContext context, ProgressHandler progressHandler = null)
        {
            var targets = new List<DeploymentTargetIdAndStatus>();
            var adb = ((AndroidDeploymentTargetsMainThreadContext)context)?.ADB;
            if (adb == null)
                return targets;
            foreach (var line in adb.Run(new[] { "devices" }, "Unable to list connected devices.").Split('\n').Skip(1))
            {
                var parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                    continue;
                targets.Add(new DeploymentTargetIdAndStatus
                {
                    id = new DeploymentTargetId(parts[0]),
                    status = parts[1] == "device" ? DeploymentTargetStatus.Ready : DeploymentTargetStatus.Unavailable
                });
            }
            return targets;
        }
    }

    internal class AndroidBuildWindowExtension : IBuildWindowExtension
    {
        /// <summary>Connects adb to a device at a network address, which then lists it.</summary>
        public void AddIPToTargetList(string ip)
        {
            var adb = ADB.GetInstance();
            if (adb == null)
            {
                UnityEngine.Debug.LogError("Unable to connect to " + ip + ": adb not found.");
                return;
            }
            UnityEngine.Debug.Log(adb.Connect(ip).Trim());
        }
    }
}

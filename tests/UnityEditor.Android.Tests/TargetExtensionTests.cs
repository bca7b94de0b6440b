/*
 * Points the Android SDK path at a temporary folder whose adb is a shell script, then loads the
 * target extension and runs one editor update. It checks the registered icon provider, the listed
 * device and the profiler port forward.
 */
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Build;
using UnityEditor.Hardware;
using Xunit;

namespace UnityEditor.Android.Tests
{
    public class TargetExtensionTests
    {
        /// <summary>
        /// Loading the module registers the icon provider and, on the first load of the session,
        /// scans adb for devices; the next editor tick lists them for the Android target and links
        /// their profiler port.
        /// </summary>
        [Fact]
        public void OnLoad_RegistersIconProviderAndListsTheDevicesAdbReports()
        {
            var sdk = Directory.CreateTempSubdirectory("sdk").FullName;
            var tools = Directory.CreateDirectory(Path.Combine(sdk, "platform-tools")).FullName;
            var log = Path.Combine(sdk, "adb.log");
            var adb = Path.Combine(tools, "adb");
            // The fake adb appends each argument list to the log and answers only devices and
            // getprop; any other command prints nothing.
            File.WriteAllText(adb, $$"""
                #!/bin/sh
                echo "$@" >> "{{log}}"
                case "$*" in
                  devices) printf 'List of devices attached\nemulator-5554\tdevice\n' ;;
                  *getprop*) printf '[ro.product.brand]: [acme]\n[ro.product.model]: [X1]\n' ;;
                esac
                """);
            // Without the execute bit the script cannot be run as adb.
            File.SetUnixFileMode(adb, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            AndroidExternalToolsSettings.sdkRootPath = sdk;

            var extension = new TargetExtension();
            extension.OnLoad();
            EditorApplication.Update();

            Assert.IsType<AndroidPlatformIconProvider>(PlayerSettings.GetPlatformIconProvider(NamedBuildTarget.Android));
            var device = Assert.Single(DevDeviceList.GetDevices("Android"));
            Assert.Equal("emulator-5554", device.id);
            // The name is built from the brand, capitalised from acme, then the model and the
            // serial.
            Assert.Equal("AndroidPlayer(Acme_X1@ADB:emulator-5554)", device.name);
            // The reverse forward from device port 34998 to host port 34999 appears as one whole
            // log line.
            Assert.Contains("-s emulator-5554 reverse tcp:34998 tcp:34999", File.ReadAllLines(log));
            Assert.Equal("emulator-5554", AndroidExtensionData.Proxies.Single().Id);
            extension.OnUnload();
        }
    }
}

// The editor stand-in's device and tool verbs: the devices adb lists, a device added by its
// network address through the Enter IP window, the profiler's player connection to a device, and
// the configured tool folders.
using System;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Hardware;
using UnityEngine;

namespace EditorHost
{
    public static partial class Program
    {
        /// <summary>The module's first load scans adb; the next editor tick lists the devices.</summary>
        static int Devices(Options options)
        {
            Load(options);
            EditorApplication.Update();
            var devices = DevDeviceList.GetDevices("Android");
            foreach (var device in devices)
                Console.WriteLine($"{device.id}\t{device.name}");
            Console.WriteLine($"{devices.Length} Android device(s)");
            return 0;
        }

        /// <summary>
        /// The profiler attaches to a scanned device's player (CreateDevice,
        /// StartPlayerConnectionSupport) and lets go of it again (StopPlayerConnectionSupport).
        /// </summary>
        static int PlayerConnection(Options options)
        {
            var extension = Load(options);
            EditorApplication.Update();
            var device = extension.CreateDevice(options.Arguments.FirstOrDefault() ?? "");
            var address = device.StartPlayerConnectionSupport();
            Console.WriteLine($"{address.ip}:{address.port}");
            device.StopPlayerConnectionSupport();
            return 0;
        }

        /// <summary>Opens the Enter IP window, types the address and clicks Add, as a person would.</summary>
        static int Connect(Options options)
        {
            var extension = Load(options);
            AndroidEnterIPWindow.Show((AndroidBuildWindowExtension)extension.CreateBuildWindowExtension(), new Rect(0, 0, 100, 20));
            var window = EditorWindow.GetWindow<AndroidEnterIPWindow>();
            EditorGUILayout.typedText = options.Arguments.FirstOrDefault() ?? "";
            GUILayout.clickedButton = "Add";
            try
            {
                window.SendMessage("OnGUI");
            }
            catch (TargetInvocationException e) when (e.InnerException is ExitGUIException)
            {
            }
            if (!window.IsOpen)
                return 0;
            Console.Error.WriteLine("The Add button is disabled: no address was entered.");
            return 1;
        }

        /// <summary>Reads each configured tool folder and checks it as its root does.</summary>
        static int Tools(Options options)
        {
            Load(options);
            var roots = new (AndroidRoot root, string path)[]
            {
                (AndroidSDKRoot.GetInstance(), AndroidExternalToolsSettings.sdkRootPath),
                (AndroidNDKRoot.GetInstance(), AndroidExternalToolsSettings.ndkRootPath),
                (AndroidJavaRoot.GetInstance(), AndroidExternalToolsSettings.jdkRootPath),
                (AndroidGradleRoot.GetInstance(), AndroidExternalToolsSettings.gradlePath),
            };
            var valid = true;
            foreach (var (root, path) in roots)
            {
                var result = root.Validate(path);
                valid &= result.Success;
                Console.WriteLine($"{root.Name}: {path} ({(result.Success ? "valid" : result.ErrorMessage)})");
            }
            return valid ? 0 : 1;
        }
    }
}

/*
 * Wraps the adb executable of the Android SDK set in the editor, keeping one cached instance per
 * SDK root. Every command runs under the SDK tools read lock. Run also starts the server first on
 * Windows, while kill and reconnect go straight to the executable. Other code can inspect running
 * adb processes to tell apart none, one Unity-owned process, an external one, or several. An
 * editor preference, which defaults to true, decides whether the server is killed on exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEditor.Profiling;
using Debug = UnityEngine.Debug;

namespace UnityEditor.Android
{
    public class ADB
    {
        const string k_Message = "Please make sure the Android SDK is installed and is properly configured in the Editor. " +
            "See the Console for more details.";
        /// <summary>
        /// Error messages passed to the command runner; the reconnect and connect texts are
        /// formatted with the device ID or address.
        /// </summary>
        const string k_KillServerError = "Unable to kill ADB server. " + k_Message;
        const string k_StartServerError = "Unable to start ADB server. " + k_Message;
        const string k_ConnectError = "Unable to connect to address {0}. " + k_Message;
        const string k_Reconnect = "Unable to refresh device connection, device ID {0}. " + k_Message;
        const string k_KillADBServerOnExit = "AndroidADBKillServerOnExit";

        private readonly AndroidSDKTools k_Tools;
        /// <summary>
        /// Cached instance, replaced whenever the configured SDK root changes.
        /// </summary>
        static ADB s_Instance;

        public static ADB GetInstance()
        {
            var sdkRoot = AndroidSDKRoot.GetInstance().GetRootDirectory();
            // Reuses the cache only if it was built for the same SDK root. Otherwise it builds a
            // new one, or returns null when the SDK tools are unavailable or the adb file is
            // missing.
            if (s_Instance?.k_Tools != null && s_Instance.k_Tools.SDKRootDir == sdkRoot)
                return s_Instance;

            var androidSDKTools = AndroidSDKTools.GetInstance();
            if (androidSDKTools == null || !File.Exists(androidSDKTools.ADB))
                return null;

            return s_Instance = new ADB(androidSDKTools);
        }

        internal ADB(AndroidSDKTools tools)
        {
            k_Tools = tools;
        }

        internal bool IsADBAvailable()
        {
            return File.Exists(k_Tools.ADB);
        }

        public static bool KillServerOnExit
        {
            get
            {
                // The first read stores true, so killing on exit is on by default.
                if (!EditorPrefs.HasKey(k_KillADBServerOnExit))
                    EditorPrefs.SetBool(k_KillADBServerOnExit, true);
                return EditorPrefs.GetBool(k_KillADBServerOnExit);
            }
            set => EditorPrefs.SetBool(k_KillADBServerOnExit, value);
        }

        public static void CleanupADB()
        {
            if (!KillServerOnExit)
                return;

            if (GetInstance() == null)
                return;

            var content = "Killing ADB server";
            using (new EditorPerformanceMarker(content).Auto())
            {
                // The elapsed time is written in a finally block, so it is printed even if the
                // kill throws.
                var startTime = DateTime.Now;
                try
                {
                    // A wait of 0 skips the post-kill sleep.
                    GetInstance().KillServer(0);
                }
                finally
                {
                    System.Console.WriteLine($"{content} in {(DateTime.Now - startTime).TotalSeconds} seconds.");
                }
            }
        }

        internal enum ProcessStatus
        {
            Offline = 0,
            External = 1, // An ADB process, external to Unity, is running
            MultiInstance = 2, // More than one ADB process (needs to be killed)
            Online = 3, // Single ADB process and it is the same used by Unity
        };

        internal struct ADBStatus
        {
            public ADBProc[] processes;
            /// <summary>
            /// No processes gives Offline, more than one gives MultiInstance, and a single one
            /// gives External or Online depending on whether its path differs from Unity's adb
            /// path.
            /// </summary>
            public ProcessStatus status
            {
                get
                {
                    if (processes == null || processes.Length == 0)
                        return ProcessStatus.Offline;

                    if (processes.Length != 1)
                        return ProcessStatus.MultiInstance;

                    return processes[0].external ? ProcessStatus.External : ProcessStatus.Online;
                }
            }
        };

        internal struct ADBProc
        {
            public Process procHandle;
            public string fullPath;
            public bool external;
        }

        internal ADBStatus GetADBProcessStatus()
        {
            var adbInstanceStatus = new ADBStatus();

            var processes = Process.GetProcessesByName("adb");
            var adbProcTable = new List<ADBProc>();
            // A process may exit between listing and reading its main module; such exceptions are
            // logged and that process is left out of the table.
            foreach (var proc in processes)
            {
                try
                {
                    if (proc.HasExited)
                        continue;
                    var path = Path.GetFullPath(proc.MainModule.FileName);
                    var sdkPath = Path.GetFullPath(GetADBPath());
                    adbProcTable.Add(new ADBProc()
                    {
                        procHandle = proc,
                        fullPath = path,
                        external = path.CompareTo(sdkPath) != 0
                    });
                }
                catch (Exception e)
                {
                    System.Console.WriteLine($"An ADB process has shut down when we were accessing it, the following {e.GetType()} has been thrown: {e.Message}.");
                }
            }

            adbInstanceStatus.processes = adbProcTable.ToArray();

            return adbInstanceStatus;
        }

        public string GetADBPath()
        {
            return k_Tools.ADB;
        }

        void StartServer()
        {
            using (AndroidSDKToolsLock.AcquireReadLock())
            {
                Command.RunWithShellExecute(k_Tools.ADB, "start-server", k_Tools.SDKRootDir, k_StartServerError);
            }
        }

        /// <summary>
        /// The default overload waits 5 seconds after the kill command.
        /// </summary>
        internal void KillServer() { KillServer(5000); }
        internal void KillServer(int waitTimeAfterKillMS)
        {
            // All ADB release need to call KillServer so ensure no check on Exception.
            RunInternal(new[] { "kill-server" }, null, k_KillServerError);
            if (waitTimeAfterKillMS > 0)
                Thread.Sleep(waitTimeAfterKillMS); // give it some time to be killed so we don't hit a conflict
        }

        internal void Reconnect(string deviceID)
        {
            RunInternal(new[] { "-s", deviceID, "reconnect" }, null, string.Format(k_Reconnect, deviceID));
        }

        internal string Connect(string address)
        {
            return Run(new[] { "connect", address }, null, string.Format(k_ConnectError, address));
        }

        public string Run(string[] command, string errorMsg)
        {
            return Run(command, null, errorMsg);
        }

        internal string Run(string[] command, Command.WaitingForProcessToExit waitingForProcessToExit, string errorMsg)
        {
            // On Windows the server is started through shell execute before each command.
            if (Utils.IsWindows)
            {
                StartServer();
            }

            return RunInternal(command, waitingForProcessToExit, errorMsg);
        }

        string RunInternal(string[] command, Command.WaitingForProcessToExit waitingForProcessToExit, string errorMsg)
        {
            // The read lock lets adb commands run alongside each other while holding back any
            // writer of the SDK tools.
            using (AndroidSDKToolsLock.AcquireReadLock())
            {
                return Command.Run(k_Tools.ADB, string.Join(" ", command), k_Tools.SDKRootDir, waitingForProcessToExit, errorMsg);
            }
        }
    }
}

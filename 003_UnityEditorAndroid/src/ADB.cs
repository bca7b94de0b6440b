/*
 * Wraps the adb executable from the configured Android SDK. A single cached instance is reused
 * while the SDK root stays the same. Every command runs under the SDK tools read lock. On Windows,
 * the public Run path first starts the adb server, while kill-server and reconnect skip that step.
 * The class can also kill the server when the editor exits, if the editor preference allows it. It
 * inspects running processes named adb to tell whether none, one, several, or a foreign copy of
 * the server is running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using UnityEditor;
using UnityEditor.Profiling;

namespace UnityEditor.Android
{
    public class ADB
    {
        private const string k_Message = "Please make sure the Android SDK is installed and is properly configured in the Editor. See the Console for more details.";
        private const string k_KillServerError = "Unable to kill ADB server. " + k_Message;
        private const string k_StartServerError = "Unable to start ADB server. " + k_Message;
        private const string k_ConnectError = "Unable to connect to address {0}. " + k_Message;
        private const string k_Reconnect = "Unable to refresh device connection, device ID {0}. " + k_Message;
        private const string k_KillADBServerOnExit = "AndroidADBKillServerOnExit";
        /// <summary>
        /// Supplies the adb executable path and the SDK root, which is used as the working
        /// directory for every command.
        /// </summary>
        private readonly AndroidSDKTools k_Tools;
        private static ADB s_Instance;

        public static ADB GetInstance()
        {
            // The cached instance is kept only while its tools point at the current SDK root.
            // Otherwise a new one is built, and null is returned when there are no tools or no adb
            // binary, so callers must handle null.
            var sdkRootDir = AndroidSDKRoot.GetInstance().GetRootDirectory();
            if (s_Instance?.k_Tools != null && s_Instance.k_Tools.SDKRootDir == sdkRootDir)
            {
                return s_Instance;
            }
            var tools = AndroidSDKTools.GetInstance();
            if (tools == null || !File.Exists(tools.ADB))
                return null;
            s_Instance = new ADB(tools);
            return s_Instance;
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
                // The preference defaults to true: the first read writes true if the key is
                // absent.
                if (!EditorPrefs.HasKey(k_KillADBServerOnExit))
                    EditorPrefs.SetBool(k_KillADBServerOnExit, true);
                return EditorPrefs.GetBool(k_KillADBServerOnExit);
            }
            set
            {
                EditorPrefs.SetBool(k_KillADBServerOnExit, value);
            }
        }

        public static void CleanupADB()
        {
            if (!KillServerOnExit)
            {
                return;
            }

            var instance = GetInstance();
            if (instance == null)
                return;

            const string date = "Killing ADB server";
            using (new EditorPerformanceMarker(date).Auto())
            {
                var now = DateTime.Now;
                try
                {
                    // A wait of 0 skips the 5000 ms sleep that the parameterless KillServer adds,
                    // so exit is not delayed. The finally block logs the elapsed time even if the
                    // kill throws.
                    instance.KillServer(0);
                }
                finally
                {
                    Console.WriteLine(String.Format("{0} in {1} seconds.", date, (DateTime.Now - now).TotalSeconds));
                }
            }
        }

        internal ADBStatus GetADBProcessStatus()
        {
            var result = new ADBStatus();
            var allProcesses = Process.GetProcessesByName("adb");
            var processes = new List<ADBProc>();
            for (var i = 0; i < allProcesses.Length; i++)
            {
                var proc = allProcesses[i];

                try
                {
                    // Processes that have exited, or that throw while their module path is read,
                    // are skipped rather than failing the whole scan.
                    if (proc.HasExited)
                        continue;

                    // Raises exception when process is terminated when we are accessing it...
                    string fullPath = Path.GetFullPath(proc.MainModule.FileName);
                    // Both paths are normalised with GetFullPath so that equivalent spellings of
                    // the same adb path compare equal. Any process whose path differs is marked
                    // external.
                    string expectedPath = Path.GetFullPath(GetADBPath());
                    processes.Add(new ADBProc()
                    {
                        procHandle = proc,
                        fullPath = fullPath,
                        external = (fullPath.CompareTo(expectedPath) != 0)
                    });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(String.Format("An ADB process has shut down when we were accessing it, the following {0} has been thrown: {1}.", ex.GetType(), ex.Message));
                    continue;
                }
            }
            result.processes = processes.ToArray();
            return result;
        }

        public string GetADBPath()
        {
            return k_Tools.ADB;
        }

        void StartServer()
        {
            using (AndroidSDKToolsLock.AcquireReadLock())
            {
                // Runs start-server through shell execute rather than through Command.Run.
                Command.RunWithShellExecute(k_Tools.ADB, "start-server", k_Tools.SDKRootDir, k_StartServerError);
            }
        }

        internal void KillServer()
        {
            KillServer(5000);
        }

        internal void KillServer(int waitTimeAfterKillMS)
        {
            // Uses RunInternal, not Run, so no start-server is issued on Windows just before the
            // kill. A value of 0 or less returns without sleeping.
            RunInternal(new string[] { "kill-server" }, null, k_KillServerError);
            // Need a timeout to wait for ADB authentication to completely shutdown
            if (waitTimeAfterKillMS > 0)
                System.Threading.Thread.Sleep(waitTimeAfterKillMS);
        }

        internal void Reconnect(string deviceID)
        {
            // Also bypasses Run, so a reconnect never starts the server first.
            RunInternal(new string[] { "-s", deviceID, "reconnect" }, null, String.Format(k_Reconnect, deviceID));
        }

        internal struct ADBStatus
        {
            public ADBProc[] processes;
            public ProcessStatus status
            {
                get
                {
                    // Zero processes gives Offline, two or more give MultiInstance whatever their
                    // paths are, and exactly one gives External or Online depending on its path.
                    if (processes == null || processes.Length == 0)
                        return ProcessStatus.Offline;
                    else if (processes.Length > 1)
                        return ProcessStatus.MultiInstance;
                    else
                        return processes[0].external ? ProcessStatus.External : ProcessStatus.Online;
                }
            }
        }

        internal enum ProcessStatus
        {
            Offline,
            External,
            MultiInstance,
            Online
        }

        internal struct ADBProc
        {
            public Process procHandle;
            public string fullPath;
            public bool external;
        }

        internal void Connect(string address)
        {
            Run(new string[] { "connect", address }, null, String.Format(k_ConnectError, address));
        }

        /// <summary>
        /// Run the given command using this ADB instance.
        /// </summary>
        public string Run(string[] command, string errorMsg)
        {
            return Run(command, null, errorMsg);
        }

        internal string Run(string[] command, Command.WaitingForProcessToExit waitingForProcessToExit, string errorMsg)
        {
            // On Windows the server is started before every command. On other platforms the
            // command runs directly.
            if (Utils.IsWindows)
            {
                StartServer();
            }
            return RunInternal(command, waitingForProcessToExit, errorMsg);
        }

        private string RunInternal(string[] command, Command.WaitingForProcessToExit waitingForProcessToExit, String errorMsg)
        {
            using (AndroidSDKToolsLock.AcquireReadLock())
            {
                // Arguments are joined with single spaces and not quoted, so an element containing
                // a space reaches adb as several arguments.
                return Command.Run(k_Tools.ADB, String.Join(" ", command), k_Tools.SDKRootDir, waitingForProcessToExit, errorMsg);
            }
        }
    }
}

using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AsInstCommomLibrary
{
    /// <summary>
    /// The log, the error stop, restarts and the file helpers that every part of the program uses.
    /// </summary>
    public static class CommonFunc
    {
        private const int WM_MINIMIZE = 0x04C9;
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private static readonly object LogLock = new object();
        private static readonly StringBuilder ScreenLog = new StringBuilder();

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "FindWindowW")]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetDiskFreeSpaceExW")]
        private static extern bool GetDiskFreeSpaceEx(string directory, out ulong freeToCaller, out ulong total, out ulong totalFree);

        /// <summary>
        /// The lines queued for the screen since the last read; reading hands them over once.
        /// </summary>
        public static string LogMsg
        {
            get
            {
                lock (LogLock)
                {
                    string text = ScreenLog.ToString();
                    ScreenLog.Clear();
                    return text;
                }
            }
        }

        /// <summary>
        /// Appends a line to the log file in LogDir; when show is true the message is also queued
        /// for the on-screen log.
        /// </summary>
        public static void ShowLogMsg(string cls, string func, string msg, bool show, string stage)
        {
            string line = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]" + (stage.Equals("") ? "" : "[Item " + stage + "]") +
                "[" + cls + "][" + func + "] " + msg;
            lock (LogLock)
            {
                try
                {
                    Directory.CreateDirectory(FilePath.LogDir);
                    File.AppendAllText(Path.Combine(FilePath.LogDir, "AsInst.log"), line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                if (show)
                    ScreenLog.Append(msg + Environment.NewLine);
            }
        }

        public static string GetAssemblyVersion()
        {
            string version = Assembly.GetEntryAssembly()?.GetName().Version.ToString() ?? "";
            ShowLogMsg("CommonFunc", "GetAssemblyVersion", "Version : " + version, false, "");
            return version;
        }

        /// <summary>
        /// Sends WM_MINIMIZE to the top-level window with that title, if there is one.
        /// </summary>
        public static void SendMessage_MINIMIZE(string title)
        {
            IntPtr hWnd = FindWindow(null, title);
            if (hWnd != IntPtr.Zero)
            {
                ShowLogMsg("CommonFunc", "SendMessage_MINIMIZE", "Minimize : " + title, false, "");
                SendMessage(hWnd, WM_MINIMIZE, UIntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// The error stop: logs the message and shows it in a window; once the operator has closed
        /// it, the program ends with exit code 0, so nothing after the stop runs.
        /// </summary>
        public static void ShowSERROR(string dirPath, string message)
        {
            ShowLogMsg("CommonFunc", "ShowSERROR", "SERROR : " + message + " (" + dirPath + ")", true, "");
            MessageBox.Show(message, "SERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            ShowLogMsg("CommonFunc", "ShowSERROR", "INST Error--------------------------------------", false, "");
            // Ends on the window's thread, as EXEForm does when the flow is over: under Mono, an
            // exit from the flow's thread frees drawing objects while the window may still paint,
            // and the program then sometimes crashed with exit code 255 or 134.
            Form window = Application.OpenForms.Cast<Form>().FirstOrDefault();
            if (window != null && window.InvokeRequired)
            {
                window.Invoke(new Action(() => Environment.Exit(0)));
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// False when the System event log holds the event id (41: restarted without a clean
        /// shutdown).
        /// </summary>
        public static bool ExceptionReboot(string eventId)
        {
            try
            {
                using (EventLog log = new EventLog("System"))
                {
                    if (log.Entries.Cast<EventLogEntry>().Any(entry => entry.InstanceId.ToString().Equals(eventId)))
                    {
                        ShowLogMsg("CommonFunc", "ExceptionReboot", "Event " + eventId + " found.", false, "");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                ShowLogMsg("CommonFunc", "ExceptionReboot", "Exception. Message : " + e.Message, false, "");
            }
            return true;
        }

        /// <summary>
        /// Asks Windows to restart after the given seconds; the flow does not go on.
        /// </summary>
        public static void Reboot(int seconds)
        {
            ShowLogMsg("CommonFunc", "Reboot", "Reboot", true, "");
            Process.Start(new ProcessStartInfo("shutdown.exe", "/r /f /t " + seconds) { UseShellExecute = false });
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Registers the exe to start again after the restart.
        /// </summary>
        public static bool RestartHandler(string exePath)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RunKey))
                {
                    key.SetValue(FilePath.RunKeyName, "\"" + exePath + "\"");
                }
                return true;
            }
            catch (Exception e)
            {
                ShowLogMsg("CommonFunc", "RestartHandler", "Exception. Message : " + e.Message, false, "");
                return false;
            }
        }

        public static bool DeleteRestartHandler(string runKeyName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RunKey))
                {
                    key.DeleteValue(runKeyName, false);
                }
                return true;
            }
            catch (Exception e)
            {
                ShowLogMsg("CommonFunc", "DeleteRestartHandler", "Exception. Message : " + e.Message, false, "");
                return false;
            }
        }

        public static void DeleteFileInFolder(string file)
        {
            if (File.Exists(file))
                File.Delete(file);
        }

        public static void DeleteFolderFuction(string dir)
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// Copies the folder's files and subfolders into dst, overwriting; false on failure.
        /// </summary>
        public static bool CopyFolderToFolder(string src, string dst)
        {
            try
            {
                Directory.CreateDirectory(dst);
                foreach (string file in Directory.GetFiles(src))
                    File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
                return Directory.GetDirectories(src).All(dir => CopyFolderToFolder(dir, Path.Combine(dst, Path.GetFileName(dir))));
            }
            catch (Exception e)
            {
                ShowLogMsg("CommonFunc", "CopyFolderToFolder", "Exception. Message : " + e.Message, false, "");
                return false;
            }
        }

        /// <summary>
        /// True when every file under src stands under dst with the same content.
        /// </summary>
        public static bool CompareDirs(string src, string dst)
        {
            foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dst, file.Substring(src.Length).TrimStart(Path.DirectorySeparatorChar));
                if (!File.Exists(target) || !File.ReadAllBytes(file).SequenceEqual(File.ReadAllBytes(target)))
                {
                    ShowLogMsg("CommonFunc", "CompareDirs", "Different : " + target, false, "");
                    return false;
                }
            }
            return true;
        }

        public static bool StringMatchList(string[] list, string value)
        {
            return list.Any(item => item.Trim().Equals(value.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when the drive has at least that many gigabytes free.
        /// </summary>
        public static bool GetSystemFreeSpace(string drive, int gigabytes)
        {
            if (!GetDiskFreeSpaceEx(drive, out ulong free, out ulong total, out ulong totalFree))
                return false;
            ShowLogMsg("CommonFunc", "GetSystemFreeSpace", drive + " free : " + free, false, "");
            return free >= (ulong)gigabytes * 1024 * 1024 * 1024;
        }
    }
}

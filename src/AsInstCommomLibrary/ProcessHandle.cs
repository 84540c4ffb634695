using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace AsInstCommomLibrary
{
    /// <summary>
    /// Runs the install items' programs with a timeout and hands back their exit codes.
    /// </summary>
    public static class ProcessHandle
    {
        /// <summary>
        /// Shows the programs' windows and their command lines and exit codes on screen.
        /// </summary>
        public static bool DebugMod = false;
        /// <summary>
        /// Process names that waitChild does not wait for.
        /// </summary>
        public static List<string> IgnoreProcess = new List<string>();
        public static string selfFileName = "";

        public class Process_Paramete
        {
            public string workingDirectory = "";
            public string fileName = "";
            public string argument = "";
            /// <summary>
            /// Seconds.
            /// </summary>
            public int ProcessTimeout;
            /// <summary>
            /// Ends the program when the timeout runs out, with waitChild the ones it started too.
            /// </summary>
            public bool KillTimeOut;
            /// <summary>
            /// Also waits for the programs it started, less IgnoreProcess and selfFileName.
            /// </summary>
            public bool waitChild;
            public bool admin;
        }

        public static void Start(string dir, string file, string param, int timeout, bool waitChild, bool KillTimeOut, bool admin)
        {
            StartAndKillTimeOut(dir, file, param, timeout, waitChild, KillTimeOut, admin);
        }

        /// <summary>
        /// Returns the exit code, -1 when the timeout ran out.
        /// </summary>
        public static int StartAndKillTimeOut(string dir, string file, string param, int timeout, bool waitChild, bool KillTimeOut, bool admin)
        {
            return Execute(new Process_Paramete
            {
                workingDirectory = dir,
                fileName = file,
                argument = param,
                ProcessTimeout = timeout,
                KillTimeOut = KillTimeOut,
                waitChild = waitChild,
                admin = admin
            });
        }

        public static int Execute(Process_Paramete paramete)
        {
            // A file in the working folder is started by its full path; any other name (cmd.exe)
            // is found as Windows finds it.
            string fileName = Path.Combine(paramete.workingDirectory, paramete.fileName);
            // Mono on Unix splits the argument string by shell rules, where a backslash escapes the
            // next character; doubled, each backslash reaches the program as written, as on Windows.
            string argument = Path.DirectorySeparatorChar == '\\' ? paramete.argument : paramete.argument.Replace("\\", "\\\\");
            ProcessStartInfo info = new ProcessStartInfo(File.Exists(fileName) ? fileName : paramete.fileName, argument)
            {
                WorkingDirectory = paramete.workingDirectory,
                UseShellExecute = paramete.admin,
                CreateNoWindow = !DebugMod
            };
            if (paramete.admin)
                info.Verb = "runas";
            CommonFunc.ShowLogMsg("ProcessHandle", "Execute", "Run : " + info.FileName + " " + paramete.argument, DebugMod, "");
            DateTime deadline = DateTime.Now.AddSeconds(paramete.ProcessTimeout);
            HashSet<int> before = new HashSet<int>(Process.GetProcesses().Select(p => p.Id));
            Process process;
            try
            {
                process = Process.Start(info);
            }
            catch (Win32Exception e)
            {
                CommonFunc.ShowLogMsg("ProcessHandle", "Execute", "Exception. Message : " + e.Message, true, "");
                return e.NativeErrorCode;
            }
            List<Process> running = new List<Process> { process };
            while (running.Count > 0)
            {
                if (DateTime.Now > deadline)
                {
                    CommonFunc.ShowLogMsg("ProcessHandle", "Execute", "Time out : " + info.FileName, DebugMod, "");
                    if (paramete.KillTimeOut)
                        running.Concat(paramete.waitChild ? Started(before) : new List<Process>()).ToList().ForEach(p => { try { p.Kill(); } catch (Exception) { } });
                    return -1;
                }
                Thread.Sleep(100);
                running = running.Where(p => !p.HasExited).ToList();
                if (running.Count == 0 && paramete.waitChild)
                    running = Started(before);
            }
            CommonFunc.ShowLogMsg("ProcessHandle", "Execute", "Exit code : " + process.ExitCode, DebugMod, "");
            return process.ExitCode;
        }

        /// <summary>
        /// The programs started since the snapshot, less IgnoreProcess and selfFileName.
        /// </summary>
        private static List<Process> Started(HashSet<int> before)
        {
            return Process.GetProcesses().Where(p => !before.Contains(p.Id) && !Ignored(p)).ToList();
        }

        private static bool Ignored(Process process)
        {
            try
            {
                string name = process.ProcessName;
                return process.HasExited || name.Equals(Path.GetFileNameWithoutExtension(selfFileName), StringComparison.OrdinalIgnoreCase) ||
                    IgnoreProcess.Any(item => Path.GetFileNameWithoutExtension(item).Equals(name, StringComparison.OrdinalIgnoreCase));
            }
            catch (InvalidOperationException)
            {
                return true;
            }
        }
    }

    public static class Thread_STA
    {
        /// <summary>
        /// Runs the program on an STA thread and returns its exit code (-1 on timeout), boxed.
        /// </summary>
        public static object Execute_Thread_STA(ProcessHandle.Process_Paramete paramete)
        {
            object result = -1;
            Thread thread = new Thread(() => result = ProcessHandle.Execute(paramete));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result;
        }
    }

    public static class Wow64FsRedirection
    {
        [DllImport("kernel32.dll", EntryPoint = "Wow64EnableWow64FsRedirection")]
        private static extern bool Wow64EnableWow64FsRedirection(bool enable);

        public static bool EnableWow64FsRedirection(bool enable)
        {
            return Wow64EnableWow64FsRedirection(enable);
        }
    }
}

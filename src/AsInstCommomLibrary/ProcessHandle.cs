using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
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
            /// Ends the program when the timeout runs out, with waitChild its children too.
            /// </summary>
            public bool KillTimeOut;
            /// <summary>
            /// Also waits for the programs it started and theirs in turn, less IgnoreProcess and
            /// selfFileName.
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
            HashSet<int> family = new HashSet<int> { process.Id };
            List<int> running;
            while ((running = Running(process, paramete.waitChild, family)).Count > 0)
            {
                if (DateTime.Now > deadline)
                {
                    CommonFunc.ShowLogMsg("ProcessHandle", "Execute", "Time out : " + info.FileName, DebugMod, "");
                    if (paramete.KillTimeOut)
                        running.ForEach(id => { try { Process.GetProcessById(id).Kill(); } catch (Exception) { } });
                    return -1;
                }
                Thread.Sleep(100);
            }
            CommonFunc.ShowLogMsg("ProcessHandle", "Execute", "Exit code : " + process.ExitCode, DebugMod, "");
            return process.ExitCode;
        }

        /// <summary>
        /// The ids of the started program while it runs and, with waitChild, of the programs it
        /// started and theirs in turn, less IgnoreProcess and selfFileName. Children are found by
        /// parent process id through WMI; each one seen is kept in family while it runs, so that one
        /// whose parent has already exited still counts.
        /// </summary>
        private static List<int> Running(Process process, bool waitChild, HashSet<int> family)
        {
            List<int> running = new List<int>();
            if (!process.HasExited)
                running.Add(process.Id);
            if (!waitChild)
                return running;
            var processes = new ManagementObjectSearcher(@"root\CIMV2", "SELECT ProcessId, ParentProcessId, Name FROM Win32_Process").Get().Cast<ManagementObject>()
                .Select(mo => new { Id = Convert.ToInt32(mo["ProcessId"]), Parent = Convert.ToInt32(mo["ParentProcessId"]), Name = Convert.ToString(mo["Name"]) }).ToList();
            for (int count = 0; count != family.Count; )
            {
                count = family.Count;
                family.UnionWith(processes.Where(p => family.Contains(p.Parent) && !Ignored(p.Name)).Select(p => p.Id).ToList());
            }
            // Ended ones leave family, so that a process id the system gives out again is not taken
            // for a child.
            family.IntersectWith(processes.Select(p => p.Id));
            running.AddRange(family.Where(id => id != process.Id));
            return running;
        }

        private static bool Ignored(string name)
        {
            name = Path.GetFileNameWithoutExtension(name);
            return name.Equals(Path.GetFileNameWithoutExtension(selfFileName), StringComparison.OrdinalIgnoreCase) ||
                IgnoreProcess.Any(item => Path.GetFileNameWithoutExtension(item).Equals(name, StringComparison.OrdinalIgnoreCase));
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

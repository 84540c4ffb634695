using InstClassLibrary;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace InstWorkflow.Tests
{
    /// <summary>
    /// A fresh folder for one test: it stands for the driver CD and is the working folder, where
    /// the program's C:\ paths land under Mono. It holds the WMI store; one registry folder
    /// serves the test process and the programs it starts.
    /// </summary>
    public sealed class TestMachine : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "InstWorkflow.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string OldDir = Environment.CurrentDirectory;

        static TestMachine()
        {
            string registry = Path.Combine(Path.GetTempPath(), "InstWorkflow.Tests.registry");
            if (Directory.Exists(registry))
                Directory.Delete(registry, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        public TestMachine()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "wmi"));
            Directory.CreateDirectory(Path.Combine(Dir, @"C:\Windows"));
            Environment.SetEnvironmentVariable("WMI_STORE", Path.Combine(Dir, "wmi"));
            Environment.CurrentDirectory = Dir;
            Property_Inst.DirPath = Dir;
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\BRIVERIA", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft", false);
            InstFilePath.Init();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = OldDir;
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Writes a file under Dir (a name such as C:\eSupport\OSInfo.ini stays one name).
        /// </summary>
        public string Write(string name, string text)
        {
            string file = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text.Replace("\r\n", "\n"));
            return file;
        }

        /// <summary>
        /// Writes an executable shell script.
        /// </summary>
        public string Script(string name, string body)
        {
            string file = Write(name, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
            return file;
        }

        public void Wmi(string className, string instances)
        {
            Write(Path.Combine("wmi", className + ".txt"), instances);
        }

        /// <summary>
        /// The values a started program left under the HKLM key, read from Mono's registry
        /// folder (this process keeps its own copy of keys it has read); null when the key is gone.
        /// </summary>
        public static string SavedValues(string key)
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public string Log
        {
            get
            {
                string file = Path.Combine(Dir, @"C:\eSupport\Factory\Log", "AsInst.log");
                return File.Exists(file) ? File.ReadAllText(file) : "";
            }
        }

        /// <summary>
        /// Starts the built program in Dir as a user does (stubs/ on PATH) and returns its exit
        /// code; once the log shows serror, the error window is raised (Xvfb has no window manager
        /// to keep it above the main window) and its OK clicked, as the operator does.
        /// </summary>
        public int Run(string serror = null, int seconds = 60)
        {
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => Path.GetFileName(f).StartsWith("InstWorkflow.exe") || Path.GetFileName(f).StartsWith("System.") || f.EndsWith(".so")))
                File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)), true);
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "InstWorkflow.exe") { WorkingDirectory = Dir, UseShellExecute = false };
            info.EnvironmentVariables["PATH"] = stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process program = Process.Start(info))
            {
                for (int i = 0; i < seconds * 10 && !program.WaitForExit(100); i++)
                {
                    if (serror != null && i % 10 == 9 && Log.Contains(serror))
                        Process.Start("sh", "-c 'for w in $(xdotool search --name ^SERROR$); do eval $(xdotool getwindowgeometry --shell $w); xdotool windowraise $w mousemove --window $w $((WIDTH/2)) $((HEIGHT-21)) click 1; done'").WaitForExit();
                }
                if (!program.HasExited)
                    program.Kill();
                program.WaitForExit();
                return program.ExitCode;
            }
        }
    }
}

using AsInstCommomLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace InstClassLibrary
{
    public class OSInfo
    {
        public string Name;
        /// <summary>
        /// "64" or "32".
        /// </summary>
        public string OSPlatform;
    }

    /// <summary>
    /// The driver CD (the folder the program runs from), its main INI's [Setting] values, and
    /// this machine's model and OS.
    /// </summary>
    public class Property_Inst
    {
        public static string DirPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        public static string FilePath = Path.Combine(DirPath, AppDomain.CurrentDomain.FriendlyName);

        public string ModelName = "";
        public string INIPath;
        public bool DebugModFlag;
        /// <summary>
        /// Timeouts in seconds: Time for items, FinalTime for item 499.
        /// </summary>
        public int Time;
        public int FinalTime;
        public string HDILanguageGroup;
        /// <summary>
        /// Item folders inside it are never deleted.
        /// </summary>
        public string PatchDir;
        public int CustomizeMS;
        public OSInfo OS;

        public Property_Inst()
        {
            INIPath = Path.Combine(DirPath, "AsInst.ini");
            INIReadHandle INIReader = new INIReadHandle();
            INIReader.SetReadInIPath(INIPath);
            DebugModFlag = INIValue.Flag(INIReader.IniReadValue("Setting", "DebugMod"));
            Time = INIValue.Number(INIReader.IniReadValue("Setting", "Time"), 1800);
            FinalTime = INIValue.Number(INIReader.IniReadValue("Setting", "FinalTime"), 3600);
            PatchDir = Path.Combine(DirPath, INIValue.Or(INIReader.IniReadValue("Setting", "PatchDir"), "Patch"));
            CustomizeMS = INIValue.Number(INIReader.IniReadValue("Setting", "CustomizeMS"), 0);

            INIReadHandle OSReader = new INIReadHandle();
            OSReader.SetReadInIPath(InstFilePath.OSInfoINI);
            HDILanguageGroup = OSReader.IniReadValue("Info", "LangGroup");
            OS = new OSInfo { Name = OSReader.IniReadValue("Info", "Name"), OSPlatform = Environment.Is64BitOperatingSystem ? "64" : "32" };
            try
            {
                foreach (ManagementObject system in new ManagementObjectSearcher(@"root\CIMV2", "SELECT Model FROM Win32_ComputerSystem").Get())
                {
                    if (system["Model"] != null)
                        ModelName = system["Model"].ToString();
                }
            }
            catch (ManagementException err)
            {
                CommonFunc.ShowLogMsg("Property_Inst", "Property_Inst", "Exception. Message : " + err.Message, false, "");
            }
        }

        /// <summary>
        /// Process names listed in IgnoreProcess.txt of the folder, one a line.
        /// </summary>
        public static List<string> LoadIgnoreProcess(string dir)
        {
            string file = Path.Combine(dir, "IgnoreProcess.txt");
            if (!File.Exists(file))
                return new List<string>();
            return File.ReadAllLines(file).Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
        }

        /// <summary>
        /// The driver CD holds its main INI and its project INI.
        /// </summary>
        public bool Run_Property_Inst_Check_Exec()
        {
            foreach (string file in new[] { INIPath, Path.Combine(DirPath, AsInstCommomLibrary.FilePath.DriverCDProjectInfoName) })
            {
                if (!File.Exists(file))
                {
                    CommonFunc.ShowLogMsg("Property_Inst", "Run_Property_Inst_Check_Exec", "Missing : " + file, true, "");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when [OS] Support of the main INI lists this OS.
        /// </summary>
        public bool SetOS(INIReadHandle InstINI)
        {
            string support = InstINI.IniReadValue("OS", "Support");
            CommonFunc.ShowLogMsg("Property_Inst", "SetOS", "OS : " + OS.Name + " " + OS.OSPlatform + " bit, Support : " + support, false, "");
            return CommonFunc.StringMatchList(support.Split(','), OS.Name);
        }
    }

    /// <summary>
    /// How the INI values are read: flags are "1" or "true", lists are comma-separated.
    /// </summary>
    internal static class INIValue
    {
        internal static bool Flag(string value)
        {
            return value.Equals("1") || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        internal static int Number(string value, int defaultValue)
        {
            return int.TryParse(value, out int number) ? number : defaultValue;
        }

        internal static string Or(string value, string defaultValue)
        {
            return value.Equals("") ? defaultValue : value;
        }

        internal static List<string> List(string value)
        {
            return value.Equals("") ? new List<string>() : value.Split(',').Select(item => item.Trim()).ToList();
        }

        /// <summary>
        /// An item's OS (a list) and Platform keys, when given, must fit this machine.
        /// </summary>
        internal static bool FitsOS(string os, string platform, Property_Inst IP)
        {
            return (os.Equals("") || CommonFunc.StringMatchList(os.Split(','), IP.OS.Name)) &&
                (platform.Equals("") || platform.Equals(IP.OS.OSPlatform));
        }
    }
}

/*
 * Gathers operating system, installed software version and hardware details into one text block,
 * shows it in a label and saves the same text to a file. The constructor reads OS values from an
 * INI file through INIProperty_GetOS, the first line of several version text files under
 * C:\Windows, and the results of three WMI queries. It then appends the sections in a fixed order.
 * Each WMI helper runs its query on a separate thread and joins it, rethrowing a
 * ManagementException on the calling thread. There the exception is logged and replaced by an
 * empty result.
 */
using AsInstCommomLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Forms;

namespace ElvoZa.ProjectInfo
{
    public partial class ComputerInfo : UserControl
    {
        /// <summary>
        /// Filled from the [Info] section of the OS INI file. They stay null when that file cannot
        /// be opened, and string concatenation then prints them as empty text after their captions.
        /// </summary>
        private string OSName;
        private string OSVersion;
        private string OSEdition;
        private string OSLangGroup;

        /// <summary>
        /// First line of each version file, or null when the file is missing. A null value prints
        /// as an empty line under its caption.
        /// </summary>
        private string AsHDIVer;
        private string AsToolCDVer;
        private string AsDCDVer;
        private string AsKitVer;

        /// <summary>
        /// Builds the whole summary once at construction and writes the exact label text to
        /// ComputerInfoFilePath, so the saved file matches the screen. Each version file
        /// contributes only its first line; a file that exists but is empty gives an empty value.
        /// </summary>
        public ComputerInfo()
        {
            InitializeComponent();

            // OS values are read only when SetReadInIPath accepts the path; otherwise the four OS
            // fields keep their null defaults.
            INIReadHandle getOSINI = new INIReadHandle();
            if (getOSINI.SetReadInIPath(InstClassLibrary.InstFilePath.OSInfoINI))
                INIProperty_GetOS(getOSINI);
            if (new FileInfo(InstClassLibrary.InstFilePath.AsHDIVer).Exists)
            {
                AsHDIVer = File.ReadAllLines(InstClassLibrary.InstFilePath.AsHDIVer).FirstOrDefault();
            }
            if (new FileInfo(@"C:\Windows\AsToolCDVer.txt").Exists)
            {
                AsToolCDVer = File.ReadAllLines(@"C:\Windows\AsToolCDVer.txt").FirstOrDefault();
            }
            if (new FileInfo(@"C:\Windows\AsDCDVer.txt").Exists)
            {
                AsDCDVer = File.ReadAllLines(@"C:\Windows\AsDCDVer.txt").FirstOrDefault();
            }
            if (new FileInfo(@"C:\Windows\AsKitVer.txt").Exists)
            {
                AsKitVer = File.ReadAllLines(@"C:\Windows\AsKitVer.txt").FirstOrDefault();
            }

            // Both hardware lists are fetched before any text is built, so the queries and their
            // joins finish before the label is filled.
            List<string> CapacityList = GetMemory_Win32_PhysicalMemory();
            List<string> DiskList = GetWin32_DiskDrive();


            // Each Text += rebuilds the whole string. The section order here is the order of the
            // saved file.
            ComputerInfo_label.Text += "[OS Information]" + Environment.NewLine;
            ComputerInfo_label.Text += "OS : " + OSName + Environment.NewLine;
            ComputerInfo_label.Text += "Edition : " + OSEdition + Environment.NewLine;
            ComputerInfo_label.Text += "Version : " + OSVersion + Environment.NewLine;
            ComputerInfo_label.Text += "LangGroup : " + OSLangGroup + Environment.NewLine;

            ComputerInfo_label.Text += "[Software Information]" + Environment.NewLine;
            ComputerInfo_label.Text += "AsHDIVer : " + Environment.NewLine;
            ComputerInfo_label.Text += AsHDIVer + Environment.NewLine;
            ComputerInfo_label.Text += "AsToolCDVer : " + Environment.NewLine;
            ComputerInfo_label.Text += AsToolCDVer + Environment.NewLine;
            ComputerInfo_label.Text += "AsDCDVer : " + Environment.NewLine;
            ComputerInfo_label.Text += AsDCDVer + Environment.NewLine;
            ComputerInfo_label.Text += "AsKitVer : " + Environment.NewLine;
            ComputerInfo_label.Text += AsKitVer + Environment.NewLine;
            // Every file matching the pattern becomes an extra software entry, in the order
            // GetFiles returns them. The caption is the name cut at the first ".txt", e.g.
            // "AsCom_Audio_Ver.txt" gives "AsCom_Audio_Ver".
            DirectoryInfo d = new DirectoryInfo(@"C:\Windows");
            foreach (var file in d.GetFiles("AsCom_*_Ver.txt"))
            {
                if (file.Exists)
                {
                    // IndexOf(".txt") finds the first occurrence, so a name with ".txt" earlier in
                    // it is cut at that point.
                    ComputerInfo_label.Text += file.Name.Substring(0, file.Name.IndexOf(".txt")) + " : " + Environment.NewLine;
                    ComputerInfo_label.Text += File.ReadAllLines(file.FullName).FirstOrDefault() + Environment.NewLine;
                }
            }

            ComputerInfo_label.Text += "[Hardware Information]" + Environment.NewLine;
            // The processor query runs here, while the text is being built, unlike the memory and
            // disk queries above. A failed query leaves "CPU : " with nothing after it.
            ComputerInfo_label.Text += "CPU : " + GetProcessorName_Win32_Processor() + Environment.NewLine;
            // Entries are numbered from 1. With two modules of 8 GiB each, this gives "Memory 1.
            // Capacity : 8G" and "Memory 2. Capacity : 8G". An empty list writes no memory lines
            // at all.
            for (int i = 0; i < CapacityList.Count; i++)
                ComputerInfo_label.Text += "Memory " + (i + 1) + ". Capacity : " + CapacityList[i] + Environment.NewLine;
            for (int b = 0; b < DiskList.Count; b++)
                ComputerInfo_label.Text += "Disk " + (b + 1) + ". : " + DiskList[b] + Environment.NewLine;
            // Overwrites any earlier file at this path with exactly the label's text.
            File.WriteAllText(FilePath.ComputerInfoFilePath, ComputerInfo_label.Text);
        }

        /// <summary>
        /// Reads the Name, Version, Edition and LangGroup keys from the [Info] section into the OS
        /// fields.
        /// </summary>
        private void INIProperty_GetOS(INIReadHandle getOSINI)
        {
            OSName = getOSINI.IniReadValue("Info", "Name");
            OSVersion = getOSINI.IniReadValue("Info", "Version");
            OSEdition = getOSINI.IniReadValue("Info", "Edition");
            OSLangGroup = getOSINI.IniReadValue("Info", "LangGroup");
        }

        public static string GetProcessorName_Win32_Processor()
        {
            try
            {
                // The lambda captures these locals. The worker thread writes them and the caller
                // reads them only after Join, so the caller sees the finished values.
                string ProcessorName = "";
                ManagementException error = null;
                Thread queryThread = new Thread(() => {//avoid abnormal tmp file
                    try
                    {
                        ManagementObjectSearcher mosSystemDevices = new ManagementObjectSearcher(@"root\CIMV2", @" SELECT Name FROM Win32_Processor");
                        foreach (ManagementObject moSystemDevice in mosSystemDevices.Get())
                        {
                            // When several processors are returned, each one with a name
                            // overwrites the previous, so the last one reported is shown.
                            if (moSystemDevice["Name"] != null)
                            {
                                ProcessorName = moSystemDevice["Name"].ToString();
                            }
                        }
                    }
                    catch (ManagementException err)
                    {
                        // An exception on this thread would end the process, so it is handed to
                        // the caller's thread, whose catch below logs it.
                        error = err;
                    }
                });
                // Start followed straight away by Join keeps the call synchronous: the caller
                // blocks until the query thread ends.
                queryThread.Start();
                queryThread.Join();
                // Re-raising the captured exception sends it to the catch below, so a query
                // failure is logged and returns "" instead of a partial name.
                if (error != null)
                    throw error;
                return ProcessorName;
            }
            catch (ManagementException err)
            {
                AsInstCommomLibrary.CommonFunc.ShowLogMsg("ComputerInfo", "GetProcessorName_Win32_Processor()",
                    "Exception. Message : " + err.Message, true, "");
                return "";
            }
        }

        /// <summary>
        /// Returns one entry per memory module that reports a Capacity. An empty list means no
        /// module reported one, or the query failed.
        /// </summary>
        public static List<string> GetMemory_Win32_PhysicalMemory()
        {
            try
            {
                List<string> Capacity = new List<string>();
                ManagementException error = null;
                Thread queryThread = new Thread(() => {//avoid abnormal tmp file
                    try
                    {
                        ManagementObjectSearcher mosSystemDevices = new ManagementObjectSearcher(@"root\CIMV2", @" SELECT Capacity FROM Win32_PhysicalMemory");
                        foreach (ManagementObject moSystemDevice in mosSystemDevices.Get())
                        {
                            if (moSystemDevice["Capacity"] != null)
                            {
                                // Converts bytes to GiB by dividing by 1024 three times. For
                                // example, 4294967296 / 1073741824 = 4 gives "4G", and 2147483648
                                // gives "2G".
                                double capacity = double.Parse(moSystemDevice["Capacity"].ToString()) / 1024 / 1024 / 1024;
                                Capacity.Add(capacity + "G");
                            }
                        }
                    }
                    catch (ManagementException err)
                    {
                        error = err;
                    }
                });
                queryThread.Start();
                queryThread.Join();
                if (error != null)
                    throw error;
                return Capacity;
            }
            catch (ManagementException err)
            {
                AsInstCommomLibrary.CommonFunc.ShowLogMsg("ComputerInfo", "GetMemory_Win32_PhysicalMemory()",
                    "Exception. Message : " + err.Message, true, "");
                // A fresh empty list is returned, so any modules already added before the failure
                // are dropped.
                return new List<string>();
            }
        }
        public static List<string> GetWin32_DiskDrive()
        {
            try
            {
                List<string> Disks = new List<string>();
                ManagementException error = null;
                Thread queryThread = new Thread(() => {//avoid abnormal tmp file
                    try
                    {
                        // Only Caption is requested. Each drive that reports one adds one entry,
                        // in the order WMI returns them.
                        ManagementObjectSearcher mosSystemDevices = new ManagementObjectSearcher(@"root\CIMV2", @" SELECT Caption FROM Win32_DiskDrive");
                        foreach (ManagementObject moSystemDevice in mosSystemDevices.Get())
                        {
                            if (moSystemDevice["Caption"] != null)
                            {
                                Disks.Add(moSystemDevice["Caption"].ToString());
                            }
                        }
                    }
                    catch (ManagementException err)
                    {
                        error = err;
                    }
                });
                queryThread.Start();
                queryThread.Join();
                if (error != null)
                    throw error;
                return Disks;
            }
            catch (ManagementException err)
            {
                AsInstCommomLibrary.CommonFunc.ShowLogMsg("ComputerInfo", "GetWin32_DiskDrive()",
                    "Exception. Message : " + err.Message, true, "");
                // Failure returns an empty list, which prints no disk lines.
                return new List<string>();
            }
        }
    }

}

using AsInstCommomLibrary;
using System;
using System.Collections.Generic;
using System.Management;

namespace Inst_ClassLibrary
{
    /// <summary>
    /// The machine's devices and their drivers, read through WMI.
    /// </summary>
    public class DeviceData
    {
        private class Device
        {
            public string HardWareID, DriverVersion, DriverDate, IsSigned;
        }

        private readonly List<Device> devices = new List<Device>();

        public DeviceData()
        {
        }

        /// <summary>
        /// Reads every signed-driver device from WMI and logs each one to Device.log.
        /// </summary>
        public void LoadDeviceList()
        {
            devices.Clear();
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT DeviceID, HardWareID, DriverVersion, DriverDate, IsSigned FROM Win32_PnPSignedDriver");
                foreach (ManagementObject mo in searcher.Get())
                {
                    Device device = new Device
                    {
                        HardWareID = Convert.ToString(mo["HardWareID"]),
                        DriverVersion = Convert.ToString(mo["DriverVersion"]),
                        DriverDate = Convert.ToString(mo["DriverDate"]),
                        IsSigned = Convert.ToString(mo["IsSigned"])
                    };
                    devices.Add(device);
                    Log.Device_Write("DeviceData", "LoadDeviceList", Convert.ToString(mo["DeviceID"]) + " | " + device.HardWareID + " | " + device.DriverVersion + " | " + device.DriverDate + " | Signed " + device.IsSigned, false);
                }
            }
            catch (ManagementException err)
            {
                Log.Device_Write("DeviceData", "LoadDeviceList", "WMI error : " + err.Message, false);
            }
        }

        /// <summary>
        /// Reads the machine's drivers as they are now (LoadDeviceList), so that one installed since
        /// the start counts. True when a device of HWList has a signed driver of the listed version
        /// and date (same index; missing or empty entry = any), and, when extensionId is given, a
        /// signed device of that extension id exists. flag: 2 wrong driver, 0 not installed.
        /// </summary>
        public bool Driver_CheckDigitalSignature(List<string> HWDateList, List<string> HWVersionList, List<string> HWList, string extensionId, ref int flag, out string version)
        {
            LoadDeviceList();
            version = "";
            bool found = false;
            bool matched = false;
            for (int i = 0; i < HWList.Count && !matched; i++)
            {
                foreach (Device device in devices)
                {
                    if (!device.HardWareID.Equals(HWList[i], StringComparison.OrdinalIgnoreCase))
                        continue;
                    found = true;
                    version = device.DriverVersion;
                    if (IsSigned(device) && Fits(HWVersionList, i, device.DriverVersion) && Fits(HWDateList, i, device.DriverDate))
                    {
                        matched = true;
                        break;
                    }
                }
            }
            if (!matched)
            {
                flag = found ? 2 : 0;
                Log.Device_Write("DeviceData", "Driver_CheckDigitalSignature", (found ? "Driver incorrect : " + version : "Device driver not installed"), false);
                return false;
            }
            if (!string.IsNullOrEmpty(extensionId) && !devices.Exists(d => IsSigned(d) && d.HardWareID.IndexOf(extensionId, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                flag = 0;
                Log.Device_Write("DeviceData", "Driver_CheckDigitalSignature", "Extension driver not installed : " + extensionId, false);
                return false;
            }
            Log.Device_Write("DeviceData", "Driver_CheckDigitalSignature", "Driver correct : " + version, false);
            return true;
        }

        /// <summary>
        /// True when any device's HardWareID equals an entry of hwList (ignore case).
        /// </summary>
        public bool HWExist(List<string> hwList)
        {
            return devices.Exists(d => hwList.Exists(hw => d.HardWareID.Equals(hw, StringComparison.OrdinalIgnoreCase)));
        }

        private static bool IsSigned(Device device)
        {
            return device.IsSigned.Equals("True", StringComparison.OrdinalIgnoreCase);
        }

        private static bool Fits(List<string> list, int i, string value)
        {
            return list == null || i >= list.Count || list[i].Equals("") || list[i].Equals(value, StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Answers whether the wanted software is already present: hotfixes through a WMI query, desktop
 * applications through one registry value, and store applications through the package names under
 * the Appx all-user store. The two software checks return true only on a version match; otherwise
 * they set the caller's flag to 0 when nothing was found or 2 when another version was. On a match
 * the flag is left as it was.
 */
using AsInstCommomLibrary;
using Microsoft.Win32;
using System;
using System.Management;

namespace InstClassLibrary
{
    /// <summary>
    /// Checks whether a hotfix, a desktop application or a store application is installed.
    /// flag: 2 wrong version, 0 not installed.
    /// </summary>
    public static class VersionCheckFunction
    {
        private const string AppxApplications = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Appx\AppxAllUserStore\Applications";

        /// <summary>
        /// True when WMI lists the hotfix kb.
        /// </summary>
        public static bool HotfixCheck(string kb)
        {
            try
            {
                // The kb goes inside single quotes in the WQL, so HotFixID must equal it exactly.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT HotFixID FROM Win32_QuickFixEngineering WHERE HotFixID = '" + kb + "'");
                bool installed = searcher.Get().Count > 0;
                CommonFunc.ShowLogMsg("VersionCheckFunction", "HotfixCheck", kb + " installed : " + installed, false, "");
                return installed;
            }
            catch (ManagementException err)
            {
                // A WMI failure counts as not installed instead of stopping the flow.
                CommonFunc.ShowLogMsg("VersionCheckFunction", "HotfixCheck", "WMI error : " + err.Message, false, "");
                return false;
            }
        }

        /// <summary>
        /// Reads the registry value named by path (key\value) and compares it with version.
        /// </summary>
        public static bool Software_Desktop_Check(string path, string version, ref int flag, out string found)
        {
            // Splits at the last backslash: HKEY_LOCAL_MACHINE\SOFTWARE\Tool\Version gives the key
            // HKEY_LOCAL_MACHINE\SOFTWARE\Tool and the value name Version.
            int split = path.LastIndexOf('\\');
            object value = Registry.GetValue(path.Substring(0, split), path.Substring(split + 1), null);
            // Null covers both a missing value and a missing key, and counts as not installed.
            if (value == null)
            {
                CommonFunc.ShowLogMsg("VersionCheckFunction", "Software_Desktop_Check", "Not found : " + path, false, "");
                flag = 0;
                found = "";
                return false;
            }
            found = value.ToString();
            CommonFunc.ShowLogMsg("VersionCheckFunction", "Software_Desktop_Check", path + " : " + found + ", expected : " + version, false, "");
            // Both sides are trimmed and compared ignoring case, so " 1.2.0 " matches "1.2.0".
            if (found.Trim().Equals(version.Trim(), StringComparison.OrdinalIgnoreCase))
                return true;
            flag = 2;
            return false;
        }

        /// <summary>
        /// Looks for the store application appid (architecture systemType, empty = any) among the
        /// package full names Name_Version_Architecture_ResourceId_PublisherId and compares its version.
        /// </summary>
        public static bool Software_StoreApp_Check(string appid, string version, string systemType, ref int flag, out string found)
        {
            found = "";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AppxApplications))
            {
                if (key != null)
                {
                    foreach (string name in key.GetSubKeyNames())
                    {
                        string[] parts = name.Split('_');
                        if (parts.Length < 3 || !parts[0].Equals(appid, StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (!string.IsNullOrEmpty(systemType) && !parts[2].Equals(systemType, StringComparison.OrdinalIgnoreCase))
                            continue;
                        // After no match, found holds the version of the last candidate checked.
                        found = parts[1];
                        if (found.Equals(version.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            CommonFunc.ShowLogMsg("VersionCheckFunction", "Software_StoreApp_Check", name + " installed", false, "");
                            return true;
                        }
                    }
                }
            }
            // found stays empty only when the Appx key is missing or no package of this appid and
            // architecture exists, which gives flag 0; otherwise another version was seen and flag
            // is 2.
            flag = found.Equals("") ? 0 : 2;
            CommonFunc.ShowLogMsg("VersionCheckFunction", "Software_StoreApp_Check", appid + " " + version + " not installed, found : " + found, false, "");
            return false;
        }
    }
}

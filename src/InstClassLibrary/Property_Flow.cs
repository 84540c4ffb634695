/*
 * Keeps the installer's resume point in HKLM\SOFTWARE\BRIVERIA\InstWorkflow: the constructor loads
 * the saved values into public fields, the flow changes them, and SaveRegistry writes them all
 * back at once, while WriteInstStageKey writes a single value. A missing key leaves every field at
 * zero, false or empty, so FirstRun is true. Reset clears only the per-item step values in memory,
 * and DeleteRegistry removes the key itself.
 */
using AsInstCommomLibrary;
using Microsoft.Win32;
using System;

namespace InstClassLibrary
{
    /// <summary>
    /// The flow's place, kept in the registry so that a restart resumes at the saved item
    /// (StageFlag) and step (RBTFlag).
    /// </summary>
    public class Property_Flow
    {
        private const string FlowKey = @"SOFTWARE\BRIVERIA\InstWorkflow";

        public int StageFlag;
        public int RBTFlag;
        public int RetryFlag;
        /// <summary>
        /// [Setting] CommercialMode of the main INI.
        /// </summary>
        public bool IsCommialMode;
        public bool InstallTag;
        public bool OfflineInstalled;
        public string Installed_APP_Name = "";
        public string Installed_Type = "";
        public string Installed_Vendor = "";

        /// <summary>
        /// Nothing has run yet.
        /// </summary>
        public bool FirstRun
        {
            get { return StageFlag == 0; }
        }

        public Property_Flow(Property_Inst IP)
        {
            INIReadHandle INIReader = new INIReadHandle();
            INIReader.SetReadInIPath(IP.INIPath);
            IsCommialMode = INIValue.Flag(INIReader.IniReadValue("Setting", "CommercialMode"));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FlowKey))
            {
                if (key != null)
                {
                    // The casts expect the DWORD values SaveRegistry writes; a missing value falls
                    // back to the boxed int 0 given as default.
                    StageFlag = (int)key.GetValue("Stage", 0);
                    RBTFlag = (int)key.GetValue("RBTFlag", 0);
                    RetryFlag = (int)key.GetValue("RetryFlag", 0);
                    // Booleans are stored as 1 or 0, so only a stored 1 reads back as true.
                    InstallTag = (int)key.GetValue("InstallTag", 0) == 1;
                    OfflineInstalled = (int)key.GetValue("OfflineInstalled", 0) == 1;
                    Installed_APP_Name = (string)key.GetValue("Installed_APP_Name", "");
                    Installed_Type = (string)key.GetValue("Installed_Type", "");
                    Installed_Vendor = (string)key.GetValue("Installed_Vendor", "");
                }
            }
            CommonFunc.ShowLogMsg("Property_Flow", "Property_Flow", "Stage : " + StageFlag + " RBTFlag : " + RBTFlag + " RetryFlag : " + RetryFlag, false, "");
        }

        public bool WriteInstStageKey(string name, int value)
        {
            try
            {
                // CreateSubKey opens the key or creates it when absent, so this works before any
                // SaveRegistry.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(FlowKey))
                {
                    key.SetValue(name, value);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as false instead of thrown.
                CommonFunc.ShowLogMsg("Property_Flow", "WriteInstStageKey", "Exception. Message : " + e.Message, true, "");
                return false;
            }
        }

        /// <summary>
        /// Unlike WriteInstStageKey, this catches nothing, so a failing write reaches the caller.
        /// </summary>
        public void SaveRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(FlowKey))
            {
                key.SetValue("Stage", StageFlag);
                key.SetValue("RBTFlag", RBTFlag);
                key.SetValue("RetryFlag", RetryFlag);
                key.SetValue("InstallTag", InstallTag ? 1 : 0);
                key.SetValue("OfflineInstalled", OfflineInstalled ? 1 : 0);
                key.SetValue("Installed_APP_Name", Installed_APP_Name);
                key.SetValue("Installed_Type", Installed_Type);
                key.SetValue("Installed_Vendor", Installed_Vendor);
            }
        }

        /// <summary>
        /// Removes the saved place: the next start is a first run.
        /// </summary>
        public void DeleteRegistry()
        {
            // The false argument makes a missing key no error, so a second call does nothing.
            Registry.LocalMachine.DeleteSubKeyTree(FlowKey, false);
        }

        /// <summary>
        /// Puts the per-item state back to the start; the installed records stay.
        /// </summary>
        public void Reset()
        {
            // StageFlag and the Installed_ fields stay, so once saved the flow resumes at the same
            // item from its first step.
            RBTFlag = 0;
            RetryFlag = 0;
            InstallTag = false;
            OfflineInstalled = false;
        }
    }
}

using AsInstCommomLibrary;
using Inst_ClassLibrary;
using System.Collections.Generic;
using System.IO;

namespace InstClassLibrary
{
    /// <summary>
    /// [Scd_Inst] of the main INI: ItemDir, the driver CD's folder that holds the items.
    /// </summary>
    public class INIProperty_ScdInst
    {
        public string ItemDir;

        public INIProperty_ScdInst(INIReadHandle InstINI, Property_Inst IP)
        {
            ItemDir = Path.Combine(Property_Inst.DirPath, InstINI.IniReadValue("Scd_Inst", "ItemDir"));
        }

        public bool Run_INIProperty_ScdInst_Check_Exec()
        {
            if (Directory.Exists(ItemDir))
                return true;
            CommonFunc.ShowLogMsg("INIProperty_ScdInst", "Run_INIProperty_ScdInst_Check_Exec", "Missing : " + ItemDir, true, "");
            return false;
        }
    }

    /// <summary>
    /// [Driver_CD] of the main INI: IgnoreBSOD, FeaturePC, Offline_DCH, Offline_UWP and Model,
    /// the machine models the CD is for (a list; empty means any).
    /// </summary>
    public class INIProperty_DriverCD
    {
        public bool bIgnoreBSOD;
        public bool bFeaturePC;
        private string Model;

        public INIProperty_DriverCD(INIReadHandle InstINI)
        {
            bIgnoreBSOD = INIValue.Flag(InstINI.IniReadValue("Driver_CD", "IgnoreBSOD"));
            bFeaturePC = INIValue.Flag(InstINI.IniReadValue("Driver_CD", "FeaturePC"));
            FilePath.g_bOffline_DCH = INIValue.Flag(InstINI.IniReadValue("Driver_CD", "Offline_DCH"));
            FilePath.g_bOffline_UWP = INIValue.Flag(InstINI.IniReadValue("Driver_CD", "Offline_UWP"));
            Model = InstINI.IniReadValue("Driver_CD", "Model");
        }

        public bool Run_DriverCD_Check_Exec(Property_Inst IP, INIProperty_ScdInst SIP)
        {
            CommonFunc.ShowLogMsg("INIProperty_DriverCD", "Run_DriverCD_Check_Exec", "Model : " + IP.ModelName + " CD : " + Model, false, "");
            return Model.Equals("") || CommonFunc.StringMatchList(Model.Split(','), IP.ModelName);
        }
    }

    /// <summary>
    /// One install item, section "Stage n" of the main INI. Each INI_X member reads key X; the
    /// item's folders are under ItemDir.
    /// </summary>
    public class INIProperty_Stage
    {
        private readonly string Section;
        private readonly INIReadHandle InstINI;
        private readonly Property_Inst IP;

        public bool StageExist;
        public int StageNumber;
        public bool Stage499Flag;
        public string INI_Type, INI_AsType, INI_APP_Name, INI_Vendor, INI_Version, INI_Version_Path, INI_APPID, INI_System_Type;
        public string INI_DriverType, INI_DriverExtensionID, INI_HDIGroup, INI_Wait_Time;
        public bool INI_AsWay_Flag, INI_RBTAFTUNINSTFlag, INI_RBTAFTPREFlag, INI_RBTAFTINSTFlag, INI_RestartFlag, INI_DesktopIconFlag;
        public bool INI_ignore_Version_CheckingFlag, INI_ignore_HW_CheckingFlag;
        /// <summary>
        /// Matched by index: ConfigPath[i] (under InstallDirPath) is copied to ConfigFinalPath[i].
        /// </summary>
        public List<string> INI_ConfigPath, INI_ConfigFinalPath;
        public List<string> HWList, HWVersionList, HWDateList;
        public string InstallDirPath, InstallFilePath, FileName, FileParam;
        public string UninstallDirPath, Uninstall_Name, Uninstall_Param;
        /// <summary>
        /// Programs in InstallDirPath run before and after the install; null when not given.
        /// </summary>
        public string AsPreCheckPath, AsPostCheckPath;

        public INIProperty_Stage(int n, INIReadHandle InstINI, Property_Inst IP, INIProperty_ScdInst SIP)
        {
            Section = "Stage " + n;
            this.InstINI = InstINI;
            this.IP = IP;
            StageNumber = n;
            Stage499Flag = n == 499;
            INI_Type = Read("Type");
            StageExist = !INI_Type.Equals("");
            INI_AsType = Read("AsType");
            INI_APP_Name = Read("APP_Name");
            INI_Vendor = Read("Vendor");
            INI_Version = Read("Version");
            INI_Version_Path = Read("Version_Path");
            INI_APPID = Read("APPID");
            INI_System_Type = Read("System_Type");
            INI_DriverType = Read("DriverType");
            INI_DriverExtensionID = Read("DriverExtensionID");
            INI_HDIGroup = Read("HDIGroup");
            INI_Wait_Time = Read("Wait_Time");
            INI_AsWay_Flag = INIValue.Flag(Read("AsWay_Flag"));
            INI_RBTAFTUNINSTFlag = INIValue.Flag(Read("RBTAFTUNINSTFlag"));
            INI_RBTAFTPREFlag = INIValue.Flag(Read("RBTAFTPREFlag"));
            INI_RBTAFTINSTFlag = INIValue.Flag(Read("RBTAFTINSTFlag"));
            INI_RestartFlag = INIValue.Flag(Read("RestartFlag"));
            INI_DesktopIconFlag = INIValue.Flag(Read("DesktopIconFlag"));
            INI_ignore_Version_CheckingFlag = INIValue.Flag(Read("ignore_Version_CheckingFlag"));
            INI_ignore_HW_CheckingFlag = INIValue.Flag(Read("ignore_HW_CheckingFlag"));
            INI_ConfigPath = INIValue.List(Read("ConfigPath"));
            INI_ConfigFinalPath = INIValue.List(Read("ConfigFinalPath"));
            HWList = INIValue.List(Read("HWList"));
            HWVersionList = INIValue.List(Read("HWVersionList"));
            HWDateList = INIValue.List(Read("HWDateList"));
            InstallDirPath = Path.Combine(SIP.ItemDir, Read("InstallDir"));
            InstallFilePath = Path.Combine(InstallDirPath, Read("FilePath"));
            FileName = Read("FileName");
            FileParam = Read("FileParam");
            UninstallDirPath = Path.Combine(InstallDirPath, Read("UninstallDir"));
            Uninstall_Name = Read("Uninstall_Name");
            Uninstall_Param = Read("Uninstall_Param");
            AsPreCheckPath = INIValue.Or(Read("AsPreCheckPath"), null);
            AsPostCheckPath = INIValue.Or(Read("AsPostCheckPath"), null);
        }

        private string Read(string key)
        {
            return InstINI.IniReadValue(Section, key);
        }

        /// <summary>
        /// The item's OS and Platform keys fit this machine.
        /// </summary>
        public bool Run_INIStage_Environment_Check(Property_Inst IP, INIProperty_ScdInst SIP, Property_Flow FP)
        {
            return INIValue.FitsOS(Read("OS"), Read("Platform"), IP);
        }

        /// <summary>
        /// The item's installer is on the driver CD.
        /// </summary>
        public bool Run_INIStage_Data_Check(Property_Inst IP, INIProperty_ScdInst SIP)
        {
            if (File.Exists(Path.Combine(InstallFilePath, FileName)))
                return true;
            CommonFunc.ShowLogMsg("INIProperty_Stage", "Run_INIStage_Data_Check", "Missing : " + Path.Combine(InstallFilePath, FileName), true, "");
            return false;
        }

        /// <summary>
        /// False when the file named by AsChkExit exists: the item is not wanted then.
        /// </summary>
        public bool Run_INIStage_AsChkExit_Exec()
        {
            return Read("AsChkExit").Equals("") || !File.Exists(Read("AsChkExit"));
        }

        /// <summary>
        /// False when the file named by AsChkRun is missing: the item runs only beside it.
        /// </summary>
        public bool Run_INIStage_AsChkRun_Exec()
        {
            return Read("AsChkRun").Equals("") || File.Exists(Read("AsChkRun"));
        }

        /// <summary>
        /// One of the item's hardware ids is on this machine, unless the item ignores hardware.
        /// </summary>
        public bool Run_INIStage_HWCheckRun_Exec(DeviceData Device)
        {
            return INI_ignore_HW_CheckingFlag || HWList.Count == 0 || Device.HWExist(HWList);
        }

        /// <summary>
        /// The program named by MoreCheckIfRun, in InstallDirPath, returns 0.
        /// </summary>
        public bool Run_INIStage_MoreCheckIfRun_Exec()
        {
            return Read("MoreCheckIfRun").Equals("") ||
                ProcessHandle.StartAndKillTimeOut(InstallDirPath, Read("MoreCheckIfRun"), "", IP.Time, false, true, false) == 0;
        }

        /// <summary>
        /// Clears the item's hardware lists once it is done.
        /// </summary>
        public void DeleteInfo()
        {
            CommonFunc.ShowLogMsg("INIProperty_Stage", "DeleteInfo", "[Item " + StageNumber + "] Done", false, "");
            HWList.Clear();
            HWVersionList.Clear();
            HWDateList.Clear();
        }
    }

    /// <summary>
    /// One system-preparation item, section "SysPrep n" of the main INI: FilePath in folder
    /// Start of the driver CD, with Param, TimeOut (seconds) and 64Force (run through cmd.exe on
    /// a 64-bit OS).
    /// </summary>
    public class INIProperty_SysPrep
    {
        private readonly string Section;
        private readonly Property_Inst IP;

        public bool StageExist;
        public string INI_Start;
        public string FilePath;
        public string Param;
        public int dwTimeOut;
        public bool b64Force;

        public INIProperty_SysPrep(INIReadHandle InstINI, Property_Inst IP, int n)
        {
            Section = "SysPrep " + n;
            this.IP = IP;
            INI_Start = Path.Combine(Property_Inst.DirPath, InstINI.IniReadValue(Section, "Start"));
            FilePath = InstINI.IniReadValue(Section, "FilePath");
            StageExist = !FilePath.Equals("");
            Param = InstINI.IniReadValue(Section, "Param");
            dwTimeOut = INIValue.Number(InstINI.IniReadValue(Section, "TimeOut"), IP.Time);
            b64Force = INIValue.Flag(InstINI.IniReadValue(Section, "64Force"));
        }

        /// <summary>
        /// The item's OS and Platform keys fit this machine.
        /// </summary>
        public bool Run_INIProperty_SysPrep_Check_Run(INIReadHandle InstINI)
        {
            return INIValue.FitsOS(InstINI.IniReadValue(Section, "OS"), InstINI.IniReadValue(Section, "Platform"), IP);
        }

        /// <summary>
        /// The item's program is on the driver CD.
        /// </summary>
        public bool Run_INIProperty_SysPrep_Check_Exec()
        {
            return File.Exists(Path.Combine(INI_Start, FilePath));
        }
    }
}

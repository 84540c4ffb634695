/*
 * Runs a resumable, INI-driven install sequence for a prepared machine, with a persisted step
 * counter so that work can go on after forced reboots. The constructor does all of the work: it
 * checks the environment and INI files, loads device data and fills the highlight list, then runs
 * the install items through RunInstAll. RunInstAll visits numbered items in order. For each item,
 * Run_RBTFlag_Stage steps through check, uninstall, pre-patch, install, version check, post-patch
 * and cleanup, keyed by FP.RBTFlag. Each step saves the next flag through FP.SaveRegistry before
 * it reboots or recurses, and FP.StageFlag marks the item in progress. RunSysPrep runs environment
 * items in separate number ranges before and after the installs, except in IsCommialMode.
 */
using ElvoZa.HighLightInstallItem;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AsInstCommomLibrary;
using InstClassLibrary;
using ElvoZa.ProjectInfo;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using Inst_ClassLibrary;
namespace InstWorkflow
{
    public class InstWorkflow
    {
        /// <summary>
        /// Filled by PowerState.SetPowerState in the constructor.
        /// </summary>
        uint powerStateTag;
        /// <summary>
        /// Flow state shared by every step: current item (StageFlag), step within the item
        /// (RBTFlag), retry count, install tags and mode flags, persisted through SaveRegistry.
        /// </summary>
        protected Property_Flow FP;
        protected Property_Inst IP;
        /// <summary>
        /// Reader for the main install INI; only usable after SetReadInIPath succeeds in the
        /// constructor, and every stage and sysprep object reads from it.
        /// </summary>
        protected INIReadHandle InstINI;
        protected INIWriteHandle INIWriteHandle_AsProcFC;
        protected DeviceData g_clsDevice;
        protected INIProperty_ScdInst SIP;
        protected INIProperty_DriverCD DCDIP;
        /// <summary>
        /// Progress callback supplied by the caller; receives 1 after the list loads and a value
        /// derived from the item number during RunInstAll.
        /// </summary>
        private Action<int> reportProgress;
        /// <summary>
        /// Set to true only at the end of a full non-IsCommialMode run, after the closing sysprep
        /// items and FP.DeleteRegistry.
        /// </summary>
        public bool InstResult = false;
        /// <summary>
        /// Re-enables the file system redirection that the constructor turned off.
        /// </summary>
        ~InstWorkflow()
        {
            Wow64FsRedirection.EnableWow64FsRedirection(true);

            CommonFunc.ShowLogMsg("InstWorkflow", "EnableWow64FsRedirection_true", "InstWorkflow_Destucture()", false, "");
        }
        /// <summary>
        /// Runs the whole workflow; the instance is done once this returns, either through an error
        /// stop, a reboot or completion with InstResult set.
        /// </summary>
        public InstWorkflow(Action<int> reportProgress)
        {
            // Redirection is off for the object's lifetime so paths like System32 resolve to the
            // native folders on a 64-bit OS.
            Wow64FsRedirection.EnableWow64FsRedirection(false);

            CommonFunc.ShowLogMsg("InstWorkflow()", "EnableWow64FsRedirection_false", "InstWorkflow_Constucture()", false, "");
            this.reportProgress = reportProgress;
            // Index 0 marks the header label; item labels added later use their item numbers so
            // HighLight(i) can find them.
            HighLightControl.InstallList.LabelList.Add(new HighLightLabel("-----Install List-----", 0));
            CommonFunc.GetAssemblyVersion();
            CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "Date Time Offset : " + DateTimeOffset.Now, false, "");
            CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "-----AsInst Executing-----", true, "");
            CommonFunc.SendMessage_MINIMIZE("System Preparation Tool 3.14");
            IP = new Property_Inst();
            FP = new Property_Flow(IP);
            // In IsCommialMode, the Finished value is 0 while work is under way and set to 1 only
            // after RunInstAll completes, just before the final reboot.
            INIWriteHandle_AsProcFC = new INIWriteHandle("C:\\eSupport\\Factory\\ProcTool\\AsProcFC.ini");
            if (FP.IsCommialMode)
            {
                INIWriteHandle_AsProcFC.IniWriteValue("ProcessFlow", "Finished", "0");
            }
            // Debug flag and ignore list are pushed into ProcessHandle's static settings before
            // any process is started.
            ProcessHandle.DebugMod = IP.DebugModFlag;
            ProcessHandle.IgnoreProcess = Property_Inst.LoadIgnoreProcess(Property_Inst.DirPath);

            // Each failed check below shows an error stop, which ends the program with exit code 0.
            if (!IP.Run_Property_Inst_Check_Exec())
            {
                CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.DriverCDMissing);
                return;
            }

            // On a first run the persisted stage is reset to 0 and desktop shortcuts are cleared
            // before any item runs.
            if (FP.FirstRun)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "First Run Executing", false, "");

                if (!FP.WriteInstStageKey("Stage", 0))
                {
                    CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.ExceptionError);
                    return;
                }
                InstFunction.DeleteDesktopShortcuts();

            }
            // Reached on every run, including the first, once the first-run setup is done.
            CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "Second or more Run Executing", false, "");
            PowerState.SetPowerState(out powerStateTag);
            InstINI = new INIReadHandle();
            // All INI-based checks below depend on this path being readable, so failure stops here
            // with DriverCDMissing.
            if (!InstINI.SetReadInIPath(IP.INIPath))
            {
                CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.DriverCDMissing);
                return;
            }
            if (!IP.SetOS(InstINI))
            {
                CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.WrongEnvironment);
                return;
            }
            // Both INI property objects read from InstINI; SIP also needs IP, and the Driver_CD
            // check in turn takes IP and SIP, so this order matters.
            DCDIP = new INIProperty_DriverCD(InstINI);
            SIP = new INIProperty_ScdInst(InstINI, IP);

            #region Scd_inst.ini Check
            if (!SIP.Run_INIProperty_ScdInst_Check_Exec())
            {
                CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.DriverCDMissing);
                return;
            }
            #endregion

            #region Driver_CD.ini Check
            if (!DCDIP.Run_DriverCD_Check_Exec(IP, SIP))
            {
                CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.WrongEnvironment);
                return;
            }
            #endregion

            #region SERROR Check
            // A memory dump found on this run is treated as a crash during the previous boot and
            // stops the run, unless the Driver_CD settings set bIgnoreBSOD.
            if (!DCDIP.bIgnoreBSOD && InstFunction.MemoryDMPExist())
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "Blue Screen after reboot. ", true, FP.StageFlag.ToString());
                CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.SystemError);
                return;
            }
            int errorid = 41;
            // The id is passed as a string to ExceptionReboot; a false result stops with
            // SystemError, skipped like the dump check when bIgnoreBSOD is set.
            if (!DCDIP.bIgnoreBSOD && !CommonFunc.ExceptionReboot(errorid.ToString()))
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "System Error ID:" + errorid.ToString(), true, FP.StageFlag.ToString());
                CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.SystemError);
                return;
            }
            #endregion
            CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "Loading Device Data", true, "");
            // Device data is loaded once here and reused by the hardware and driver signature
            // checks of every item.
            g_clsDevice = new DeviceData();
            Log.Device_Write("DeviceHelper", "Device_Information", " : First Initialize", true);
            g_clsDevice.LoadDeviceList();
            // CallTestWHQL runs only when the PRName file exists in the log directory.
            if (new FileInfo(Path.Combine(FilePath.LogDir, FilePath.PRName)).Exists)
            {
                BRIVERIAFunction.CallTestWHQL(Property_Inst.DirPath);
            }


            CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "Loading Item List", true, "");
            // StageFlag 0 (fresh start) is mapped to 50 inside LoadingInstallList, so the list
            // covers the items still ahead.
            LoadingInstallList(FP.StageFlag);

            reportProgress(1);

            CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "Setting Machine Environment", true, "");
            // The early sysprep range 0 to 45 runs only outside IsCommialMode.
            if (!FP.IsCommialMode)
            {
                RunSysPrep(0, 45);
            }
            CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "Executing Install Action", true, "");
            // On later runs the loop restarts at the saved StageFlag, which is the item that was
            // in progress; a first run always starts at 50.
            int dwBeginNum = FP.StageFlag;
            if (FP.FirstRun)
                dwBeginNum = 50;
            if (FP.IsCommialMode)
            {

                // IsCommialMode stops at item 498, so item 499 and the closing sysprep range 600
                // to 610 are not run in this mode.
                RunInstAll(dwBeginNum, 498);
                INIWriteHandle_AsProcFC.IniWriteValue("ProcessFlow", "Finished", "1");
                CommonFunc.Reboot(1);
            }
            else
            {
                // The range goes to 500 and includes item 499, the OS setting item handled by the
                // Stage499Flag branches.
                RunInstAll(dwBeginNum, 500);

                CommonFunc.ShowLogMsg("InstWorkflow", "InstWorkflow", "Setting Machine Environment", true, "");
                RunSysPrep(600, 610);
                FP.DeleteRegistry();
                InstResult = true;
            }
        }
        /// <summary>
        /// Dispatches on the persisted FP.RBTFlag. Each handler sets the next flag, saves it, then
        /// either reboots or calls back here, so one item without reboots nests calls 0 → 1 → 2 → 3
        /// → 4 → 5 → 6 before returning to RunInstAll. From 0, a skipped item jumps straight to 6;
        /// from 4, a failed version check goes back to 1.
        /// </summary>
        private bool Run_RBTFlag_Stage(INIProperty_Stage SINIP)
        {
            switch (FP.RBTFlag)
            {
                case 0:
                    RunInstAll_Check_Exec(SINIP);
                    return true;
                //Uninstall
                case 1:
                    RunInstAll_Uninstall_Exec(SINIP);
                    return true;
                //PrePatch
                case 2:
                    RunInstAll_Exec_Pre(SINIP);
                    return true;
                //Install
                case 3:
                    RunInstAll_Exec(SINIP);
                    return true;
                //CheckVersion
                case 4:
                    RunInstAll_Exec_CheckVersion(SINIP);
                    return true;
                //PostPatch
                case 5:
                    RunInstAll_Exec_Post(SINIP);
                    return true;
                //Keep Or Delete Item Icon  && Delete Source File
                case 6:
                    CheckBeforeNextStage(SINIP);
                    return true;
                // Any out-of-range flag is reset to 0 and the item is started again from the check
                // step; only this path returns false.
                default:
                    FP.RBTFlag = 0;
                    Run_RBTFlag_Stage(SINIP);
                    return false;
            }
        }

        /// <summary>
        /// 0 means a fresh start, so the list is built from 50, through item 500, the last that
        /// RunInstAll runs.
        /// </summary>
        private void LoadingInstallList(int stage)
        {
            if (stage == 0)
                stage = 50;
            LoadingInstallList_OutPut(stage, 501);
        }
        /// <summary>
        /// Adds one label per item from dwStart to dwEnumEnd - 1, skipping items with an empty
        /// English title. For example, a stage of 50 with end 501 lists the titled items among 50
        /// through 500.
        /// </summary>
        private void LoadingInstallList_OutPut(int dwStart, int dwEnumEnd)
        {
            for (int i = dwStart; i < dwEnumEnd; i++)
            {
                string strItemTitle = INIProperty_SimpleStageReader.Title_ENG(i, InstINI);
                if (strItemTitle.Equals("")) continue;
                HighLightLabel tempLabel;
                // Item 499 gets a fixed "[OS Setting]" label instead of its INI title.
                if (i == 499)
                {
                    tempLabel = new HighLightLabel("[OS Setting]", i);
                }
                else
                {
                    tempLabel = new HighLightLabel("[" + strItemTitle + "] ", i);
                }
                HighLightControl.InstallList.LabelList.Add(tempLabel);
            }
        }
        /// <summary>
        /// Visits items dwStart through dwEnumEnd inclusive; the loop increments first so every
        /// path through the body, including continue, moves on to the next item.
        /// </summary>
        private void RunInstAll(int dwStart, int dwEnumEnd)
        {
            int i = dwStart - 1;
            while (i + 1 <= dwEnumEnd)
            {
                i++;
                // StageFlag is set to the loop index each pass, so the increment done in
                // CheckBeforeNextStage only matters for what was saved.
                FP.StageFlag = i;
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll", "[Item " + i + "] RunInstAll", false, "");
                HighLightControl.HighLight(i);
                // Example: item 100 reports (100 - 60 + 2) / 2 + 1 = 22, and item 500 reports 222.
                reportProgress((i - 60 + 2) / 2 + 1);
                // Records the current item before it is examined; if the write fails the run stops
                // with ExceptionError.
                if (!FP.WriteInstStageKey("Stage", i))
                {
                    CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.ExceptionError);
                    return;
                }

                INIProperty_Stage SINIP = new INIProperty_Stage(i, InstINI, IP, SIP);

                // Items not defined in the INI are skipped silently.
                if (!SINIP.StageExist) continue;
                // When the item does not apply to this environment, its install folder is deleted
                // if the item is a Hotfix or its AsType lacks INSTALLALL (case-insensitive);
                // otherwise the files are kept. The item is skipped either way.
                if (!SINIP.Run_INIStage_Environment_Check(IP, SIP, FP))
                {
                    bool DeleteFolderFlag = false;
                    if (SINIP.INI_Type.Equals("Hotfix", StringComparison.OrdinalIgnoreCase))
                    {
                        CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll", "[Item " + SINIP.StageNumber + "] Type          : " + SINIP.INI_Type + " delete flag true .", true, "");
                        DeleteFolderFlag = true;
                    }
                    else if(SINIP.INI_AsType.IndexOf("INSTALLALL",StringComparison.OrdinalIgnoreCase)==-1)
                    {
                        CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll", "[Item " + SINIP.StageNumber + "] AsType        : " + SINIP.INI_AsType + " delete flag true .", true, "");
                        DeleteFolderFlag = true;
                    }
                    if (DeleteFolderFlag)
                    {
                        CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll", "[Item " + SINIP.StageNumber + "] Delete folder : " + SINIP.InstallDirPath + " .", true, "");
                        CommonFunc.DeleteFolderFuction(SINIP.InstallDirPath);
                    }
                    continue;
                }
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll", "[Item " + i + "] Executing", true, "");
                // A failed data check stops the whole run rather than skipping the item.
                if (!SINIP.Run_INIStage_Data_Check(IP, SIP))
                {
                    CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.DriverCDMissing);
                    return;
                }

                // The item runs from whatever RBTFlag holds; after a reboot mid-item, the saved
                // flag resumes the item at the step that was next.
                Run_RBTFlag_Stage(SINIP);
            }
        }
        /// <summary>
        /// Step 0: a true result from the additional checks sends the item to step 1. Otherwise it
        /// goes to step 6, with InstallTag true only when the item was found installed offline,
        /// which drives the source cleanup and installed-app record in step 6.
        /// </summary>
        private void RunInstAll_Check_Exec(INIProperty_Stage SINIP)
        {
            CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Check_Exec", "Stage 0 : [Item " + SINIP.StageNumber + "] RunInstAll_Check_Exec Executing. ", false, "");
            CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Check_Exec", "[Item " + SINIP.StageNumber + "] Inst Install Check Executing. ", true, "");
            if (Run_Inst_Additional_Check_then_Exit(SINIP))
            {
                FP.RBTFlag = 1;
            }
            else
            {
                FP.InstallTag = false;
                if (FP.OfflineInstalled)
                    FP.InstallTag = true;
                FP.RBTFlag = 6;
            }
            FP.SaveRegistry();
            Run_RBTFlag_Stage(SINIP);
        }
        /// <summary>
        /// Returns true when the item should be installed and false when it should be skipped. Each
        /// check in turn can cause a skip: language group, AsChkExit, AsChkRun, hardware,
        /// MoreCheckIfRun, an already installed hotfix, and offline-installed DCH drivers or store
        /// apps.
        /// </summary>
        private bool Run_Inst_Additional_Check_then_Exit(INIProperty_Stage SINIP)
        {
            CommonFunc.ShowLogMsg("InstWorkflow", "Run_Inst_Additional_Check_then_Exit", "[Item " + SINIP.StageNumber + "] Run_Inst_Additional_Check_then_Exit Executing", true, "");
            // A pnputil.exe copy in the item's install file path is deleted before any check runs.
            CommonFunc.DeleteFileInFolder(Path.Combine(SINIP.InstallFilePath, "pnputil.exe"));
            if (SINIP.INI_HDIGroup != null && !SINIP.INI_HDIGroup.Equals(""))
            {
                // The item's HDI group is a comma-separated list; for example "A,B" applies only
                // if one of A or B matches IP.HDILanguageGroup. An empty or null group applies
                // everywhere.
                if (!CommonFunc.StringMatchList(SINIP.INI_HDIGroup.Split(new char[] { ',' }), IP.HDILanguageGroup))
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "Run_Inst_Additional_Check_then_Exit", "HDI Language Group does not support.", false, "");
                    return false;
                }
            }
            if (!SINIP.Run_INIStage_AsChkExit_Exec())
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "Run_Inst_Additional_Check_then_Exit", "[Item " + SINIP.StageNumber + "] AsChkExit Exist. Run Next.", true, "");
                return false;
            }
            if (!SINIP.Run_INIStage_AsChkRun_Exec())
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "Run_Inst_Additional_Check_then_Exit", "[Item " + SINIP.StageNumber + "] AsChkRun Exist. Run Next.", true, "");
                return false;
            }
            if (!SINIP.Run_INIStage_HWCheckRun_Exec(g_clsDevice))
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "Run_Inst_Additional_Check_then_Exit", "[Item " + SINIP.StageNumber + "] HW Incorrect. Run Next.", true, "");
                return false;
            }
            if (!SINIP.Run_INIStage_MoreCheckIfRun_Exec())
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "Run_Inst_Additional_Check_then_Exit", "[Item " + SINIP.StageNumber + "] More Check If Run return value incorrect. Run Next.", true, "");
                return false;
            }
            //HotFix Check
            if (SINIP.INI_Type != null && SINIP.INI_Type.Equals("Hotfix", StringComparison.OrdinalIgnoreCase) && VersionCheckFunction.HotfixCheck(SINIP.INI_Version_Path))
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "Run_Inst_Additional_Check_then_Exit", "[Item " + SINIP.StageNumber + "] KB Number was been installed.", true, "");
                return false;
            }


            #region Offline Check
            /**
             * This section check some items that has been installed offline.
             * cases:
             *      1. Offline install DCH driver 
             *      2. Offline install UWP
             */

            if (FilePath.g_bOffline_DCH & SINIP.INI_AsWay_Flag && SINIP.INI_DriverType.Equals("DCH", StringComparison.OrdinalIgnoreCase))
            {
                int  returnCode = 0;
                string versionOutput = "";
                // A matching signature means the driver is already in place; OfflineInstalled then
                // makes step 0 set InstallTag so the item is counted as installed.
                if (g_clsDevice.Driver_CheckDigitalSignature(
                        SINIP.HWDateList,
                        SINIP.HWVersionList,
                        SINIP.HWList,
                        SINIP.INI_DriverExtensionID,
                        ref returnCode, out versionOutput))
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "Run_Inst_Additional_Check_then_Exit", "[Item " + SINIP.StageNumber + "] DCH Driver was been installed offline.  Run Next.", true, "");
                    FP.OfflineInstalled = true;
                    return false;
                }
                else
                {
                    CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.OfflineInstallError);
                }
            }
            // Same pattern for store apps: the offline UWP flag and AsWay flag together, plus a
            // Store_Application type.
            if (FilePath.g_bOffline_UWP & SINIP.INI_AsWay_Flag && SINIP.INI_Type.Equals("Store_Application", StringComparison.OrdinalIgnoreCase))
            {
                int  returnCode = 0;
                string versionOutput = "";

                if (VersionCheckFunction.Software_StoreApp_Check(SINIP.INI_APPID, SINIP.INI_Version, SINIP.INI_System_Type, ref returnCode, out versionOutput))
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "Run_Inst_Additional_Check_then_Exit", "[Item " + SINIP.StageNumber + "] Store Application was been installed offline.  Run Next.", true, "");
                    FP.OfflineInstalled = true;
                    return false;
                }
                else
                {
                    CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.OfflineInstallError);
                }
            }
            #endregion




            return true;
        }
        /// <summary>
        /// Step 1: the uninstaller runs only on a retry (RetryFlag above 0) and only if the item
        /// names one, so a first pass goes straight on to step 2.
        /// </summary>
        private void RunInstAll_Uninstall_Exec(INIProperty_Stage SINIP)
        {
            CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Uninstall_Exec", "Stage 1 : [Item " + SINIP.StageNumber + "] Uninstall", false, "");

            if (FP.RetryFlag > 0 && !SINIP.Uninstall_Name.Equals(""))
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Uninstall_Exec", "[Item " + SINIP.StageNumber + "] Uninstall Executing", true, "");
                ProcessHandle.Start(SINIP.UninstallDirPath, SINIP.Uninstall_Name, SINIP.Uninstall_Param, IP.Time, true, false, false);
                // INI_Wait_Time is in seconds, for example "5" sleeps 5000 ms; int.Parse throws if
                // the value is not a whole number.
                if (!SINIP.INI_Wait_Time.Equals(""))
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Uninstall_Exec", "Wait " + (int.Parse(SINIP.INI_Wait_Time) * 1000) + " sec", false, "");
                    Thread.Sleep(int.Parse(SINIP.INI_Wait_Time) * 1000);
                }
                Thread.Sleep(500);    //Delay 0.5s for Shell_TrayWnd create;
            }

            // The next step is saved before any reboot so a restart resumes at pre-patch.
            FP.RBTFlag = 2;
            FP.SaveRegistry();
            // A reboot happens only when the uninstaller actually ran and the item asks for a
            // reboot after uninstall.
            if (FP.RetryFlag > 0 && !SINIP.Uninstall_Name.Equals("") && SINIP.INI_RBTAFTUNINSTFlag)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Uninstall_Exec", "Reboot after Uninstall", false, "");
                // Outside IsCommialMode the restart handler is registered before rebooting;
                // RunSysPrep removes it again with DeleteRestartHandler.
                if (!FP.IsCommialMode)
                {
                    if (!CommonFunc.RestartHandler(Property_Inst.FilePath))
                    {
                        CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.ExceptionError);
                        return;
                    }
                }
                CommonFunc.Reboot(1);
            }
            else
            {
                Run_RBTFlag_Stage(SINIP);
            }
        }
        /// <summary>
        /// Step 2: runs the pre-patch program from the install folder when one is set, then goes on
        /// to step 3 or reboots.
        /// </summary>
        private void RunInstAll_Exec_Pre(INIProperty_Stage SINIP)
        {
            CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_Pre", "Stage 2 : [Item " + SINIP.StageNumber + "] PrePatch", false, "");
            if (SINIP.AsPreCheckPath != null)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_Pre", "[Item " + SINIP.StageNumber + "] PrePatch Executing", true, "");
                ProcessHandle.Start(SINIP.InstallDirPath, SINIP.AsPreCheckPath, "", IP.Time, false, false, false);
            }

            FP.RBTFlag = 3;
            FP.SaveRegistry();
            // Reboot only when a pre-patch exists and INI_RBTAFTPREFlag is set.
            if (SINIP.AsPreCheckPath != null && SINIP.INI_RBTAFTPREFlag)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_Pre", "Reboot after PrePatch", false, "");
                if (!FP.IsCommialMode)
                {
                    if (!CommonFunc.RestartHandler(Property_Inst.FilePath))
                    {
                        CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.ExceptionError);
                        return;
                    }
                }
                CommonFunc.Reboot(1);
            }
            else
            {
                Run_RBTFlag_Stage(SINIP);
            }
        }
        /// <summary>
        /// Step 3: copies config folders, then runs the installer, either the item-499 command
        /// through cmd.exe or a normal item, and saves step 4 before a reboot or the version check.
        /// </summary>
        private void RunInstAll_Exec(INIProperty_Stage SINIP)
        {
            CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec", "Stage 3 : [Item " + SINIP.StageNumber + "] InstAll Executing", false, "");
            CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec", "[Item " + SINIP.StageNumber + "] InstAll Executing", true, "");

            // Any copy or compare failure stops the run with CopyConfigFileError before the
            // installer starts.
            if (SINIP.INI_ConfigFinalPath.Count > 0)
            {
                if (!CopyConfigFiles(SINIP, SINIP.INI_ConfigPath, SINIP.INI_ConfigFinalPath))
                {
                    CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.CopyConfigFileError);
                    return;
                }
            }


            // The item-499 command runs through cmd.exe on an STA thread with IP.FinalTime; any
            // nonzero return raises OSInstallError, and -1 is logged as a timeout.
            if (SINIP.Stage499Flag)
            {
                int tmpRtn = (int)Thread_STA.Execute_Thread_STA(new ProcessHandle.Process_Paramete
                {
                    workingDirectory = "C:\\Windows\\System32",
                    fileName = "cmd.exe",
                    argument = string.Format(@"/C {0}\{1} {2}", SINIP.InstallFilePath, SINIP.FileName, SINIP.FileParam),
                    ProcessTimeout = IP.FinalTime,
                    waitChild = true,
                    admin = false,
                    KillTimeOut = true
                }
                );
                if (tmpRtn != 0)
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec", "[Stage 499] Execute Fail.", true, "");
                    if (tmpRtn == -1)
                        CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec", "[Stage 499] Time Out.", true, "");
                    CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.OSInstallError);
                }
            }
            else
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec", "AP Install Executing", false, "");
                // selfFileName is set before the start, as ProcessHandle needs it while running an
                // install.
                ProcessHandle.selfFileName = Property_Inst.FilePath;
                // A timeout is only logged here; whether the install worked is decided by the
                // version check in step 4.
                if(ProcessHandle.StartAndKillTimeOut(SINIP.InstallFilePath, SINIP.FileName, SINIP.FileParam, IP.Time, true, true, false) == -1)
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec", "[Item " + SINIP.StageNumber + "] Install Time Out.", true, "");
                }
                if (!SINIP.INI_Wait_Time.Equals(""))
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec", "Wait " + (int.Parse(SINIP.INI_Wait_Time) * 1000) + " sec", false, "");
                    Thread.Sleep(int.Parse(SINIP.INI_Wait_Time) * 1000);
                }
                Thread.Sleep(500);    //Delay 0.5s for Shell_TrayWnd create;
            }
            FP.RBTFlag = 4;
            FP.SaveRegistry();
            if (SINIP.INI_RBTAFTINSTFlag)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec", "[Item " + SINIP.StageNumber + "] Reboot after Install", true, "");
                if (!FP.IsCommialMode)
                {
                    if (!CommonFunc.RestartHandler(Property_Inst.FilePath))
                    {
                        CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.ExceptionError);
                        return;
                    }
                }
                CommonFunc.Reboot(1);
            }
            else
            {
                Run_RBTFlag_Stage(SINIP);
            }
        }
        /// <summary>
        /// Step 4: checks the installed result by item type. On success it moves to step 5 and
        /// clears RetryFlag; on failure it goes back to step 1 for a retry, or stops with
        /// InstallFailed.
        /// </summary>
        private void RunInstAll_Exec_CheckVersion(INIProperty_Stage SINIP)
        {
            CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_CheckVersion", "Stage 4 : [Item " + SINIP.StageNumber + "] CheckVersion", false, "");
            string version = "";
            int flag = 0;
            // Starts true, so item 499, items with either ignore flag set, and Component items
            // count as successful without a check.
            bool bTemp = true;
            if (!SINIP.Stage499Flag && !SINIP.INI_ignore_Version_CheckingFlag && !SINIP.INI_ignore_HW_CheckingFlag)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_CheckVersion", "AP Version Check Executing", false, "");
                if (SINIP.INI_Type.Equals("Recommended_Application", StringComparison.OrdinalIgnoreCase))
                {
                    // If the first lookup fails, the version path is retried with
                    // "\\DisplayVersion" appended.
                    bTemp = VersionCheckFunction.Software_Desktop_Check(SINIP.INI_Version_Path, SINIP.INI_Version, ref flag, out version);
                    if (!bTemp)
                    {
                        bTemp = VersionCheckFunction.Software_Desktop_Check(SINIP.INI_Version_Path + "\\DisplayVersion", SINIP.INI_Version, ref flag, out version);
                    }
                }
                else if (SINIP.INI_Type.Equals("Store_Application", StringComparison.OrdinalIgnoreCase))
                {
                    bTemp = VersionCheckFunction.Software_StoreApp_Check(SINIP.INI_APPID, SINIP.INI_Version, SINIP.INI_System_Type, ref flag, out version);
                }
                else if (SINIP.INI_Type.Equals("Driver", StringComparison.OrdinalIgnoreCase))
                {
                    bTemp = g_clsDevice.Driver_CheckDigitalSignature(SINIP.HWDateList, SINIP.HWVersionList, SINIP.HWList, SINIP.INI_DriverExtensionID, ref flag, out version);
                }
                else if(SINIP.INI_Type.Equals("Hotfix", StringComparison.OrdinalIgnoreCase))
                {
                    bTemp = VersionCheckFunction.HotfixCheck(SINIP.INI_Version_Path);
                }
                else if(SINIP.INI_Type.Equals("Component", StringComparison.OrdinalIgnoreCase))
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_CheckVersion", "Type : " + SINIP.INI_Type + " does not need to check version", false, "");
                }
                else
                {
                    // An unknown type stops the run with ErrorAppType instead of being skipped.
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_CheckVersion", "[Error]Type : " + SINIP.INI_Type + " does not meet the conditions.", false, "");
                    CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.ErrorAppType);
                    return;
                }
            }
            if (!bTemp)
            {
                // flag is filled by the check functions: 2 for a wrong version, 1 for an install
                // that took too long, 0 for a plain failure.
                if (flag == 2)
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_CheckVersion", "[Item " + SINIP.StageNumber + "] The version was incorrect." + version, true, "");
                }
                else if (flag == 1)
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_CheckVersion", "[Item " + SINIP.StageNumber + "] Installing time is too long. Install failed.", true, "");
                }
                else if (flag == 0)
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_CheckVersion", "[Item " + SINIP.StageNumber + "] The installation was unsuccessful.", true, "");
                }

                // Starting from a RetryFlag of 0, failures at counts 0 through 4 each retry (five
                // retries), and a sixth failure, with RetryFlag at 5, stops with InstallFailed.
                if (FP.RetryFlag <= 4)
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_CheckVersion", "[Item " + SINIP.StageNumber + "] Reinstall again ! Count: " + FP.RetryFlag, true, "");
                    FP.RetryFlag++;
                    // Back to step 1, where RetryFlag above 0 now lets the uninstaller run before
                    // reinstalling.
                    FP.RBTFlag = 1;
                    FP.SaveRegistry();
                }
                else
                {
                    CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.InstallFailed);
                    return;
                }
            }
            else
            {
                if (!SINIP.Stage499Flag)
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_CheckVersion", "[Item " + SINIP.StageNumber + "] Version Correct. It was been installed online.", true, "");
                }
                else
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_CheckVersion", "[Item " + SINIP.StageNumber + "] Version Correct.", true, "");
                }
                FP.RBTFlag = 5;
                FP.RetryFlag = 0;
                FP.SaveRegistry();
            }
            Run_RBTFlag_Stage(SINIP);
        }
        /// <summary>
        /// Step 5: runs the post-patch program when set, saves step 6, and reboots if
        /// INI_RestartFlag is set, whether or not a post-patch ran.
        /// </summary>
        private void RunInstAll_Exec_Post(INIProperty_Stage SINIP)
        {
            CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_Post", "Stage 5 : [Item " + SINIP.StageNumber + "] PostPatch", false, "");

            if (SINIP.AsPostCheckPath != null)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_Post", "[Item " + SINIP.StageNumber + "] PostPatch Executing", true, "");
                ProcessHandle.Start(SINIP.InstallDirPath, SINIP.AsPostCheckPath, "", IP.Time, false, false, false);
            }
            FP.RBTFlag = 6;
            FP.SaveRegistry();
            if (SINIP.INI_RestartFlag)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "RunInstAll_Exec_Post", "Reboot after Postpatch", false, "");
                if (!FP.IsCommialMode)
                {
                    if (!CommonFunc.RestartHandler(Property_Inst.FilePath))
                    {
                        CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.ExceptionError);
                        return;
                    }
                }
                CommonFunc.Reboot(1);
            }
            else
            {
                Run_RBTFlag_Stage(SINIP);
            }
        }
        /// <summary>
        /// Step 6: cleans up the item, records the installed app, and advances the saved stage. It
        /// does not recurse, so control returns through the nested step calls to RunInstAll's loop.
        /// </summary>
        private void CheckBeforeNextStage(INIProperty_Stage SINIP)
        {
            CommonFunc.ShowLogMsg("InstWorkflow", "CheckPreInstallOnly", "Stage 6 : [Item " + SINIP.StageNumber + "] CheckBeforeNextStage", false, "");
            // Item 499 runs the OS-wide finishing work; other items handle their own desktop
            // icons.
            if (SINIP.Stage499Flag)
                Stage499Func();
            else
                KeepOrDeleteItemIcon(SINIP.INI_DesktopIconFlag);
            CheckedAndDeleteSourceFile(SINIP);

            SINIP.DeleteInfo();
            HighLightControl.Reset();
            // App name, type and vendor are recorded only for real items that ended with
            // InstallTag set.
            if (!SINIP.Stage499Flag && FP.InstallTag)
            {
                FP.Installed_APP_Name = SINIP.INI_APP_Name;
                FP.Installed_Type = SINIP.INI_Type;
                FP.Installed_Vendor = SINIP.INI_Vendor;
            }
            // Reset comes before the increment so the saved state points at the next item,
            // starting again from step 0.
            FP.Reset();
            FP.StageFlag++;
            FP.SaveRegistry();
        }
        /// <summary>
        /// Same copy and compare as the list-taking overload, but reads both lists from SINIP;
        /// entry i of INI_ConfigPath pairs with entry i of INI_ConfigFinalPath.
        /// </summary>
        private bool CopyConfigFiles(INIProperty_Stage SINIP)
        {
            for (int i = 0; i < SINIP.INI_ConfigFinalPath.Count; i++)
            {
                if (!SINIP.INI_ConfigFinalPath[i].Equals(""))
                {
                    string ConfigPath;
                    // Leading and trailing backslashes are stripped because Path.Combine returns a
                    // rooted second argument unchanged; for example "\\Config\\" becomes "Config"
                    // and resolves under InstallDirPath.
                    if (SINIP.INI_ConfigPath[i].StartsWith("\\") && SINIP.INI_ConfigPath[i].EndsWith("\\"))
                    {
                        ConfigPath = Path.Combine(SINIP.InstallDirPath, SINIP.INI_ConfigPath[i].Substring(1, SINIP.INI_ConfigPath[i].Length - 2));
                    }
                    else if (SINIP.INI_ConfigPath[i].StartsWith("\\"))
                    {
                        ConfigPath = Path.Combine(SINIP.InstallDirPath, SINIP.INI_ConfigPath[i].Substring(1, SINIP.INI_ConfigPath[i].Length - 1));
                    }
                    else if (SINIP.INI_ConfigPath[i].EndsWith("\\"))
                    {
                        ConfigPath = Path.Combine(SINIP.InstallDirPath, SINIP.INI_ConfigPath[i].Substring(0, SINIP.INI_ConfigPath[i].Length - 1));
                    }
                    else
                    {
                        ConfigPath = Path.Combine(SINIP.InstallDirPath, SINIP.INI_ConfigPath[i]);
                    }

                    if (!CommonFunc.CopyFolderToFolder(ConfigPath, SINIP.INI_ConfigFinalPath[i]))
                    {
                        return false;
                    }
                    if (!CommonFunc.CompareDirs(ConfigPath, SINIP.INI_ConfigFinalPath[i]))
                    {
                        return false;
                    }
                }
                else
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "CopyConfigFiles", "This item has no config path.", false, "");
                }
            }
            return true;
        }
        /// <summary>
        /// Copies each source folder, relative to InstallDirPath, to its paired destination and
        /// then compares the two. It returns false at the first failed copy or compare, and true
        /// when all pairs pass or every destination is empty. ConfigPath needs at least as many
        /// entries as ConfigFinalPath.
        /// </summary>
        private bool CopyConfigFiles(INIProperty_Stage SINIP, List<string> ConfigPath, List<string> ConfigFinalPath)
        {
            for (int i = 0; i < ConfigFinalPath.Count; i++)
            {
                // An empty destination means this entry has nothing to copy; it is logged and
                // skipped.
                if (!ConfigFinalPath[i].Equals(""))
                {
                    string ConfigPath1;
                    // Example: "\\Data" drops the leading backslash and "Data\\" drops the
                    // trailing one, so both combine to InstallDirPath\Data.
                    if (ConfigPath[i].StartsWith("\\") && ConfigPath[i].EndsWith("\\"))
                    {
                        ConfigPath1 = Path.Combine(SINIP.InstallDirPath, ConfigPath[i].Substring(1, ConfigPath[i].Length - 2));
                    }
                    else if (ConfigPath[i].StartsWith("\\"))
                    {
                        ConfigPath1 = Path.Combine(SINIP.InstallDirPath, ConfigPath[i].Substring(1, ConfigPath[i].Length - 1));
                    }
                    else if (ConfigPath[i].EndsWith("\\"))
                    {
                        ConfigPath1 = Path.Combine(SINIP.InstallDirPath, ConfigPath[i].Substring(0, ConfigPath[i].Length - 1));
                    }
                    else
                    {
                        ConfigPath1 = Path.Combine(SINIP.InstallDirPath, ConfigPath[i]);
                    }

                    if (!CommonFunc.CopyFolderToFolder(ConfigPath1, ConfigFinalPath[i]))
                    {
                        return false;
                    }
                    // A copy that reports success must also compare equal, or the whole copy
                    // fails.
                    if (!CommonFunc.CompareDirs(ConfigPath1, ConfigFinalPath[i]))
                    {
                        return false;
                    }
                }
                else
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "CopyConfigFiles", "This item has no config path.", false, "");
                }
            }
            return true;
        }
        /// <summary>
        /// With the flag set, desktop shortcuts are copied to the BRIVERIA folder first; the
        /// desktop shortcuts are deleted in both cases.
        /// </summary>
        private void KeepOrDeleteItemIcon(bool flag)
        {
            if (flag)
                InstFunction.CopyShortcutsToBRIVERIAFolder();
            InstFunction.DeleteDesktopShortcuts();
        }
        /// <summary>
        /// Finishing work for item 499: removes support folders, sets the wallpaper for the HDI
        /// language group, and restores desktop shortcuts unless DCDIP.bFeaturePC is set.
        /// </summary>
        private void Stage499Func()
        {
            if (CommonFunc.GetSystemFreeSpace("C:\\", 5))
                InstFunction.DeleteESupportEDriver();
            BRIVERIAFunction.BRIVERIAWallPaper(Property_Inst.DirPath, IP.HDILanguageGroup, InstFilePath.BRIVERIAWallPaperDir, InstFilePath.BRIVERIAWallPaperName);
            // CustomizeMS 1 removes the EDriver folder; any other value removes the I386 and
            // Windows support folders instead.
            if (IP.CustomizeMS == 1)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "CheckBeforeNextStage", "CustomizeMS " + IP.CustomizeMS, false, "");
                InstFunction.DeleteESupportEDriver();
                InstFunction.DeleteESupportEDriver();
            }
            else
            {
                InstFunction.DeleteESupportI386();
                InstFunction.DeleteESupportWindows();
            }
            if (!DCDIP.bFeaturePC)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "CheckBeforeNextStage", "bFeaturePC : " + DCDIP.bFeaturePC.ToString(), false, "");
                InstFunction.CopyShortcutsToDesktop();
            }
            // On a cloud OS the EDriver folder is removed whatever the other settings are.
            if (OSDetection.IsCloud)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "CheckBeforeNextStage", "Delete ESupport EDrive folder in Cloud OS", false, "");
                InstFunction.DeleteESupportEDriver();
            }
        }
        /// <summary>
        /// Deletes the item's install folder when the item is a Hotfix, was not marked installed,
        /// or has an AsType without INSTALLALL. The first matching reason wins.
        /// </summary>
        private void CheckedAndDeleteSourceFile(INIProperty_Stage SINIP)
        {
            bool DeleteFlag = false;
            if (SINIP.INI_Type.Equals("Hotfix", StringComparison.OrdinalIgnoreCase))
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "CheckPreInstallOnly", "SINIP.INI_Type : Hotfix", false, "");
                DeleteFlag = true;
            }
            else if (!FP.InstallTag)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "CheckPreInstallOnly", "InstallTag : false", false, "");
                DeleteFlag = true;
            }
            else if (SINIP.INI_AsType.IndexOf("INSTALLALL",StringComparison.OrdinalIgnoreCase)==-1)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "CheckPreInstallOnly", "INI_AsType : INSTALLALL", false, "");
                DeleteFlag = true;
            }

            CommonFunc.ShowLogMsg("InstWorkflow", "CheckPreInstallOnly", "DeleteFlag : " + DeleteFlag.ToString(), false, "");

            // Folders whose path contains IP.PatchDir (case-insensitive) are never deleted here.
            if (DeleteFlag && SINIP.InstallDirPath.IndexOf(IP.PatchDir, StringComparison.OrdinalIgnoreCase) < 0)
            {
                CommonFunc.ShowLogMsg("InstWorkflow", "CheckPreInstallOnly", "[Item " + SINIP.StageNumber + "] Delete folder : " + SINIP.InstallDirPath + " .", true, "");
                CommonFunc.DeleteFolderFuction(SINIP.InstallDirPath);
            }
        }
        /// <summary>
        /// Runs sysprep items dwEnumBegin through dwEnumEnd inclusive; items not in the INI or not
        /// matching the environment are skipped. The constructor calls it with 0 to 45 before
        /// installs and 600 to 610 after.
        /// </summary>
        public void RunSysPrep(int dwEnumBegin, int dwEnumEnd)
        {
            // The restart handler is removed first; if that fails the run stops with an empty
            // error message.
            if (!CommonFunc.DeleteRestartHandler(FilePath.RunKeyName))
            {
                CommonFunc.ShowSERROR(Property_Inst.DirPath, "");
                return;
            }
            int i = dwEnumBegin - 1;
            while (i + 1 <= dwEnumEnd)
            {
                i++;
                INIProperty_SysPrep SINIP = new INIProperty_SysPrep(InstINI, IP, i);
                if (!SINIP.StageExist)
                    continue;
                else
                {
                    CommonFunc.ShowLogMsg("InstWorkflow", "RunSysPrep", "[Item " + i + "] RunSysPrep Executing", false, "");
                    if (!SINIP.Run_INIProperty_SysPrep_Check_Run(InstINI))
                    {
                        CommonFunc.ShowLogMsg("InstWorkflow", "RunSysPrep", "[Item " + i + "] Environment Incorrect. Run Next.", false, "");
                        continue;
                    }

                    CommonFunc.ShowLogMsg("InstWorkflow", "RunSysPrep", "[Item " + i + "] Executing", true, "");
                    if (!SINIP.Run_INIProperty_SysPrep_Check_Exec())
                    {
                        CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.DriverCDMissing);
                        return;
                    }

                    int tmpRtn = -1;
                    int Time;
                    // Items 600 and above use their own dwTimeOut; lower items use the shared
                    // IP.Time.
                    if (i >= 600)
                        Time = SINIP.dwTimeOut;
                    else
                        Time = IP.Time;

                    // On a 64-bit OS, items with b64Force run through cmd.exe on an STA thread;
                    // others start directly with a timeout kill.
                    if (IP.OS.OSPlatform.Equals("64") && SINIP.b64Force)
                    {
                        tmpRtn = (int)Thread_STA.Execute_Thread_STA(new ProcessHandle.Process_Paramete
                        {
                            workingDirectory = "C:\\Windows\\System32",
                            fileName = "cmd.exe",
                            argument = string.Format(@"/C {0}\{1} {2}", SINIP.INI_Start, SINIP.FilePath, SINIP.Param),
                            ProcessTimeout = Time,
                            KillTimeOut = true
                        }
                        );
                    }
                    else
                    {
                        tmpRtn = ProcessHandle.StartAndKillTimeOut(SINIP.INI_Start, SINIP.FilePath, SINIP.Param, Time, false, false, false);
                    }
                    // A nonzero return is logged, and -1 is logged as a timeout; only items 600
                    // and above raise OSInstallError, so an earlier failure lets the loop go on.
                    if (tmpRtn != 0)
                    {
                        CommonFunc.ShowLogMsg("InstWorkflow", "RunSysPrep", "[Item " + i + "] Executing Fail.", true, "");
                        if(tmpRtn == -1)
                            CommonFunc.ShowLogMsg("InstWorkflow", "RunSysPrep", "[Item " + i + "] Executing Time Out.", true, "");
                        if(i >= 600)
                            CommonFunc.ShowSERROR(Property_Inst.DirPath, ErrorMessage.OSInstallError);
                    }
                }
            }
        }
    }
}

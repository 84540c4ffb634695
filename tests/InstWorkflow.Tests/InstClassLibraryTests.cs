/*
 * Tests the install class library piece by piece: settings and saved flow state, stage and
 * preparation sections, the driver CD section, driver and software version checks, shortcuts, the
 * wallpaper copy and the cloud edition check. Ini writes a fixed OSInfo.ini (Win11, JP, Pro) and
 * model X2, then loads the given text as AsInst.ini, so a Property_Inst built afterwards sees
 * those values. Calling Ini again overwrites AsInst.ini, which changes what later objects read.
 * Devices, drivers and hotfixes come from WMI records written by the test.
 */
using AsInstCommomLibrary;
using Inst_ClassLibrary;
using InstClassLibrary;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace InstWorkflow.Tests
{
    public class InstClassLibraryTests
    {
        /// <summary>
        /// Returns the reader already pointed at the new file; the OSInfo and model writes repeat
        /// on each call.
        /// </summary>
        private static INIReadHandle Ini(TestMachine machine, string text)
        {
            machine.Write(@"C:\eSupport\OSInfo.ini", "[Info]\nName=Win11\nLangGroup=JP\nEdition=Pro\n");
            machine.Wmi("Win32_ComputerSystem", "Model=X2\n");
            INIReadHandle ini = new INIReadHandle();
            ini.SetReadInIPath(machine.Write("AsInst.ini", text));
            return ini;
        }

        private static List<string> L(params string[] items)
        {
            return new List<string>(items);
        }

        [Fact]
        public void PropertyInstReadsSettingsWithDefaultsAndChecksTheCD()
        {
            using (TestMachine machine = new TestMachine())
            {
                // The relative PatchDir becomes a path under the test folder; the language group
                // and model come from OSInfo.ini and the model record, not from this section.
                Ini(machine, "[Setting]\nDebugMod=1\nTime=60\nFinalTime=90\nPatchDir=P\nCustomizeMS=5\n");
                Property_Inst ip = new Property_Inst();
                Assert.Equal(new object[] { true, 60, 90, Path.Combine(machine.Dir, "P"), 5, "JP", "X2" },
                    new object[] { ip.DebugModFlag, ip.Time, ip.FinalTime, ip.PatchDir, ip.CustomizeMS, ip.HDILanguageGroup, ip.ModelName });
                // The check fails until ProjectInfo.ini exists; an empty file is enough.
                Assert.False(ip.Run_Property_Inst_Check_Exec());
                machine.Write("ProjectInfo.ini", "");
                Assert.True(ip.Run_Property_Inst_Check_Exec());
                // The Support list is split on commas and trimmed, and win11 matches Win11
                // regardless of case.
                Assert.True(ip.SetOS(Ini(machine, "[OS]\nSupport=Win10, win11\n")));
                // Without Win11 in the list, SetOS returns false.
                Assert.False(ip.SetOS(Ini(machine, "[OS]\nSupport=Win10\n")));
                // AsInst.ini now holds only [OS], so the new object shows the defaults: debug off,
                // Time 1800, FinalTime 3600, PatchDir as Patch under the test folder, CustomizeMS
                // 0.
                ip = new Property_Inst();
                Assert.Equal(new object[] { false, 1800, 3600, Path.Combine(machine.Dir, "Patch"), 0 },
                    new object[] { ip.DebugModFlag, ip.Time, ip.FinalTime, ip.PatchDir, ip.CustomizeMS });
            }
        }

        [Fact]
        public void PropertyFlowResumesFromTheRegistry()
        {
            using (TestMachine machine = new TestMachine())
            {
                // CommercialMode=1 sets IsCommialMode; with nothing saved yet, FirstRun is true.
                Ini(machine, "[Setting]\nCommercialMode=1\n");
                Property_Inst ip = new Property_Inst();
                Property_Flow fp = new Property_Flow(ip);
                Assert.True(fp.FirstRun && fp.IsCommialMode);
                fp.StageFlag = 3;
                fp.RBTFlag = 2;
                fp.RetryFlag = 1;
                fp.Installed_APP_Name = "App";
                // SaveRegistry writes the four values, and a new Property_Flow built on the same
                // settings reads them back.
                fp.SaveRegistry();
                fp = new Property_Flow(ip);
                Assert.Equal(new object[] { 3, 2, 1, "App" }, new object[] { fp.StageFlag, fp.RBTFlag, fp.RetryFlag, fp.Installed_APP_Name });
                // Reset zeroes the restart and retry counters but keeps the app name.
                fp.Reset();
                Assert.Equal(new object[] { 0, 0, "App" }, new object[] { fp.RBTFlag, fp.RetryFlag, fp.Installed_APP_Name });
                fp.DeleteRegistry();
                // After DeleteRegistry a new object starts as a first run again.
                Assert.True(new Property_Flow(ip).FirstRun);
            }
        }

        [Fact]
        public void StageMapsKeysAndChecksEnvironment()
        {
            using (TestMachine machine = new TestMachine())
            {
                // HWList has a space after its comma and HWVersionList a trailing comma; stage 2
                // allows only Win10 and stage 3 only a 32 bit platform.
                INIReadHandle ini = Ini(machine, "[Scd_Inst]\nItemDir=Items\n[Stage 1]\nType=Driver\nAPP_Name=Audio\nAsWay_Flag=1\n" +
                    "HWList=PCI\\A, PCI\\B\nHWVersionList=1.0,\nInstallDir=Audio\nFilePath=Setup\nAsPreCheckPath=pre.exe\nOS=Win10,Win11\nPlatform=64\n" +
                    "[Stage 2]\nType=Driver\nOS=Win10\n[Stage 3]\nType=Driver\nPlatform=32\n");
                Property_Inst ip = new Property_Inst();
                INIProperty_ScdInst sip = new INIProperty_ScdInst(ini, ip);
                INIProperty_Stage stage = new INIProperty_Stage(1, ini, ip, sip);
                // AsWay_Flag=1 reads as true, a missing AsPostCheckPath is null, and
                // InstallFilePath joins the test folder, ItemDir, InstallDir and FilePath.
                Assert.Equal(new object[] { true, "Driver", "Audio", true, "pre.exe", null, Path.Combine(machine.Dir, "Items", "Audio", "Setup") },
                    new object[] { stage.StageExist, stage.INI_Type, stage.INI_APP_Name, stage.INI_AsWay_Flag, stage.AsPreCheckPath, stage.AsPostCheckPath, stage.InstallFilePath });
                // Entries are trimmed after the split.
                Assert.Equal(new[] { "PCI\\A", "PCI\\B" }, stage.HWList);
                // The trailing comma keeps an empty last entry, giving two entries, the same count
                // as HWList.
                Assert.Equal(new[] { "1.0", "" }, stage.HWVersionList);
                // A missing key gives an empty list, not null.
                Assert.Empty(stage.HWDateList);
                // Stage 1 lists Win11 and platform 64, which this machine meets.
                Assert.True(stage.Run_INIStage_Environment_Check(ip, sip, null));
                // Stage 2 fails on the OS and stage 3 on the platform.
                Assert.False(new INIProperty_Stage(2, ini, ip, sip).Run_INIStage_Environment_Check(ip, sip, null));
                Assert.False(new INIProperty_Stage(3, ini, ip, sip).Run_INIStage_Environment_Check(ip, sip, null));
                // There is no [Stage 4] section.
                Assert.False(new INIProperty_Stage(4, ini, ip, sip).StageExist);
            }
        }

        [Fact]
        public void StageRunChecksFollowFilesProgramsAndHardware()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Stage 1 uses flag files and a script that exits 0 and lists PCI\Z and pci\a;
                // stage 2's script exits 1 and it lists only PCI\Z; stage 3 sets
                // ignore_HW_CheckingFlag.
                INIReadHandle ini = Ini(machine, "[Scd_Inst]\nItemDir=Items\n[Stage 1]\nType=Driver\nAsChkExit=exit.flag\nAsChkRun=run.flag\n" +
                    "InstallDir=A\nMoreCheckIfRun=ok.sh\nHWList=PCI\\Z,pci\\a\n[Stage 2]\nType=Driver\nInstallDir=A\nMoreCheckIfRun=bad.sh\nHWList=PCI\\Z\n" +
                    "[Stage 3]\nType=Driver\nHWList=PCI\\Z\nignore_HW_CheckingFlag=1\n");
                machine.Script("Items/A/ok.sh", "exit 0");
                machine.Script("Items/A/bad.sh", "exit 1");
                machine.Wmi("Win32_PnPSignedDriver", "HardWareID=PCI\\A\n");
                DeviceData device = new DeviceData();
                // Loads the device list once, from the record of the single device PCI\A.
                device.LoadDeviceList();
                Property_Inst ip = new Property_Inst();
                INIProperty_ScdInst sip = new INIProperty_ScdInst(ini, ip);
                INIProperty_Stage one = new INIProperty_Stage(1, ini, ip, sip), two = new INIProperty_Stage(2, ini, ip, sip);
                // AsChkExit passes while exit.flag is absent and AsChkRun fails while run.flag is
                // absent; once both files exist the results swap.
                Assert.True(one.Run_INIStage_AsChkExit_Exec());
                Assert.False(one.Run_INIStage_AsChkRun_Exec());
                machine.Write("exit.flag", "");
                machine.Write("run.flag", "");
                Assert.False(one.Run_INIStage_AsChkExit_Exec());
                Assert.True(one.Run_INIStage_AsChkRun_Exec());
                // The script is found in the stage's install folder Items/A, and its exit code
                // decides: 0 passes, 1 fails.
                Assert.True(one.Run_INIStage_MoreCheckIfRun_Exec());
                Assert.False(two.Run_INIStage_MoreCheckIfRun_Exec());
                // pci\a matches the device PCI\A regardless of case, and one match in the list is
                // enough; stage 2 lists only an absent ID.
                Assert.True(one.Run_INIStage_HWCheckRun_Exec(device));
                Assert.False(two.Run_INIStage_HWCheckRun_Exec(device));
                // The ignore flag passes the check even though PCI\Z is absent.
                Assert.True(new INIProperty_Stage(3, ini, ip, sip).Run_INIStage_HWCheckRun_Exec(device));
            }
        }

        [Fact]
        public void DriverCDSetsOfflineSwitchesAndChecksModel()
        {
            // Both switches are static, so the test saves them and puts them back in finally.
            bool dch = FilePath.g_bOffline_DCH, uwp = FilePath.g_bOffline_UWP;
            try
            {
                using (TestMachine machine = new TestMachine())
                {
                    // 1 and true both turn a switch on, and the Model list is split and trimmed.
                    INIProperty_DriverCD cd = new INIProperty_DriverCD(Ini(machine, "[Driver_CD]\nOffline_DCH=1\nOffline_UWP=true\nIgnoreBSOD=1\nModel=X1, x2\n"));
                    Property_Inst ip = new Property_Inst();
                    Assert.True(FilePath.g_bOffline_DCH && FilePath.g_bOffline_UWP && cd.bIgnoreBSOD);
                    // The machine's model X2 matches x2 regardless of case.
                    Assert.True(cd.Run_DriverCD_Check_Exec(ip, null));
                    // A list without X2 fails the check, and building this object without the
                    // Offline keys sets both switches back to false.
                    Assert.False(new INIProperty_DriverCD(Ini(machine, "[Driver_CD]\nModel=X1\n")).Run_DriverCD_Check_Exec(ip, null));
                    Assert.False(FilePath.g_bOffline_DCH || FilePath.g_bOffline_UWP);
                    // With no [Driver_CD] section no model is required, so the check passes.
                    Assert.True(new INIProperty_DriverCD(Ini(machine, "")).Run_DriverCD_Check_Exec(ip, null));
                }
            }
            finally
            {
                FilePath.g_bOffline_DCH = dch;
                FilePath.g_bOffline_UWP = uwp;
            }
        }

        [Fact]
        public void SysPrepChecksOSAndProgram()
        {
            using (TestMachine machine = new TestMachine())
            {
                // SysPrep 1 sets its own TimeOut; SysPrep 2 has none and takes Time=70 from
                // [Setting].
                INIReadHandle ini = Ini(machine, "[Setting]\nTime=70\n[SysPrep 1]\nStart=Start\nFilePath=run.sh\nTimeOut=30\n64Force=1\nOS=Win11\nPlatform=64\n" +
                    "[SysPrep 2]\nFilePath=run.sh\nOS=Win10\n");
                Property_Inst ip = new Property_Inst();
                INIProperty_SysPrep one = new INIProperty_SysPrep(ini, ip, 1), two = new INIProperty_SysPrep(ini, ip, 2);
                Assert.True(one.StageExist && one.b64Force && one.dwTimeOut == 30 && two.dwTimeOut == 70);
                // SysPrep 1 matches OS Win11 and platform 64; SysPrep 2 allows only Win10.
                Assert.True(one.Run_INIProperty_SysPrep_Check_Run(ini));
                Assert.False(two.Run_INIProperty_SysPrep_Check_Run(ini));
                // The program is looked up as the Start folder joined with FilePath, here
                // Start/run.sh, and must exist.
                Assert.False(one.Run_INIProperty_SysPrep_Check_Exec());
                machine.Write("Start/run.sh", "");
                Assert.True(one.Run_INIProperty_SysPrep_Check_Exec());
                // There is no [SysPrep 3] section.
                Assert.False(new INIProperty_SysPrep(ini, ip, 3).StageExist);
            }
        }

        [Fact]
        public void DriverSignatureCheckSetsFlag()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Two device records separated by a blank line: D1 is PCI\A, signed, version 1.0,
                // dated 20240101; D2 is PCI\B and unsigned.
                machine.Wmi("Win32_PnPSignedDriver", "DeviceID=D1\nHardWareID=PCI\\A\nDriverVersion=1.0\nDriverDate=20240101\nIsSigned=True\n\n" +
                    "DeviceID=D2\nHardWareID=PCI\\B\nDriverVersion=2.0\nIsSigned=False\n");
                DeviceData device = new DeviceData();
                device.LoadDeviceList();
                // Starting at 9 makes each check's write to the flag visible.
                int flag = 9;
                // Date, version and hardware ID all match a signed driver, so the check passes and
                // reports the version found.
                Assert.True(device.Driver_CheckDigitalSignature(L("20240101"), L("1.0"), L("PCI\\A"), "", ref flag, out string version));
                Assert.Equal("1.0", version);
                // The device exists but version 9.9 does not match, giving false and flag 2.
                Assert.False(device.Driver_CheckDigitalSignature(L(), L("9.9"), L("PCI\\A"), "", ref flag, out version));
                Assert.Equal(2, flag);
                // The unsigned PCI\B device also fails, and the flag reads 2 afterwards.
                Assert.False(device.Driver_CheckDigitalSignature(L(), L(), L("PCI\\B"), "", ref flag, out version));
                Assert.Equal(2, flag);
                // No device has PCI\Z, and the flag becomes 0.
                Assert.False(device.Driver_CheckDigitalSignature(L(), L(), L("PCI\\Z"), "", ref flag, out version));
                Assert.Equal(0, flag);
            }
        }

        [Fact]
        public void DesktopStoreAppAndHotfixChecks()
        {
            using (TestMachine machine = new TestMachine())
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\App"))
                    key.SetValue("Version", "1.2");
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Appx\AppxAllUserStore\Applications\Calc_1.2.3.0_x64__8we").Dispose();
                machine.Wmi("Win32_QuickFixEngineering", "HotFixID=KB1\n\nHotFixID=KB2\n");
                string path = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\App\";
                int flag = 9;
                // The path ends in the value name; equal versions pass.
                Assert.True(VersionCheckFunction.Software_Desktop_Check(path + "Version", "1.2", ref flag, out string found));
                // A present value with another version gives false and flag 2.
                Assert.False(VersionCheckFunction.Software_Desktop_Check(path + "Version", "1.3", ref flag, out found));
                Assert.Equal(2, flag);
                // A missing value gives false and flag 0.
                Assert.False(VersionCheckFunction.Software_Desktop_Check(path + "DisplayVersion", "1.2", ref flag, out found));
                Assert.Equal(0, flag);
                // calc matches the Calc package regardless of case, together with its version and
                // architecture.
                Assert.True(VersionCheckFunction.Software_StoreApp_Check("calc", "1.2.3.0", "x64", ref flag, out found));
                // A wrong version with an empty architecture gives false and flag 2.
                Assert.False(VersionCheckFunction.Software_StoreApp_Check("Calc", "1.0", "", ref flag, out found));
                Assert.Equal(2, flag);
                // The right version with another architecture gives flag 0, the same as not found.
                Assert.False(VersionCheckFunction.Software_StoreApp_Check("Calc", "1.2.3.0", "x86", ref flag, out found));
                Assert.Equal(0, flag);
                // KB2 is the second of the two hotfix records.
                Assert.True(VersionCheckFunction.HotfixCheck("KB2"));
                Assert.False(VersionCheckFunction.HotfixCheck("KB3"));
            }
        }

        [Fact]
        public void ShortcutsRoundTripAndMemoryDump()
        {
            using (TestMachine machine = new TestMachine())
            {
                string desktop = @"C:\Users\Public\Desktop";
                machine.Write(Path.Combine(desktop, "a.lnk"), "a");
                machine.Write(Path.Combine(desktop, "b.txt"), "b");
                // Copies the desktop shortcuts aside, then deletes them from the desktop; only the
                // .lnk file goes and b.txt stays.
                InstFunction.CopyShortcutsToBRIVERIAFolder();
                InstFunction.DeleteDesktopShortcuts();
                Assert.Equal(new[] { Path.Combine(desktop, "b.txt") }, Directory.GetFiles(desktop));
                // Copying back restores a.lnk with its original content.
                InstFunction.CopyShortcutsToDesktop();
                Assert.Equal("a", File.ReadAllText(Path.Combine(desktop, "a.lnk")));
                Assert.False(InstFunction.MemoryDMPExist());
                // One .dmp file in the Minidump folder is enough for MemoryDMPExist to return
                // true.
                machine.Write(@"C:\Windows\Minidump/1.dmp", "");
                Assert.True(InstFunction.MemoryDMPExist());
            }
        }

        [Fact]
        public void WallPaperPrefersLanguageGroup()
        {
            using (TestMachine machine = new TestMachine())
            {
                machine.Write("Wallpaper/BRIVERIA.jpg", "common");
                machine.Write("Wallpaper/JP/BRIVERIA.jpg", "jp");
                string target = Path.Combine(@"C:\Windows\Web\Wallpaper\BRIVERIA", "BRIVERIA.jpg");
                // JP has its own folder, so its image is used.
                BRIVERIAFunction.BRIVERIAWallPaper(machine.Dir, "JP", "Wallpaper", "BRIVERIA.jpg");
                Assert.Equal("jp", File.ReadAllText(target));
                // FR has no folder, so the common image at the top of Wallpaper replaces the JP
                // one at the same target.
                BRIVERIAFunction.BRIVERIAWallPaper(machine.Dir, "FR", "Wallpaper", "BRIVERIA.jpg");
                Assert.Equal("common", File.ReadAllText(target));
            }
        }

        [Fact]
        public void IsCloudReadsTheEdition()
        {
            using (TestMachine machine = new TestMachine())
            {
                // No OSInfo.ini has been written in this test, and IsCloud is false.
                Assert.False(OSDetection.IsCloud);
                machine.Write(@"C:\eSupport\OSInfo.ini", "[Info]\nEdition=Windows 11 Cloud\n");
                // Once the Edition contains Cloud the property reads true at once, so it is worked
                // out on each read rather than kept from the first.
                Assert.True(OSDetection.IsCloud);
            }
        }
    }
}

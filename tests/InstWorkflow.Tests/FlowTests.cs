/*
 * Runs the whole install program end to end on a scripted driver CD inside a TestMachine, then
 * checks its exit value, the order file that installers append to, the log and the saved registry
 * state. DriverCD writes the common INI files and the model, Item adds one stage section with its
 * script, and Order reads back what ran. Each test builds its sections as text and calls
 * machine.Run, a second time where a restart is covered. A finished flow returns 1; the stop cases
 * call Run with an SERROR text built from ErrorMessage and get 0.
 */
using InstClassLibrary;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace InstWorkflow.Tests
{
    /// <summary>
    /// The whole program, started as a user starts it, on a driver CD of small script items.
    /// </summary>
    public class FlowTests
    {
        /// <summary>
        /// Registry key holding the flow's progress between starts; it is gone after a finished
        /// flow and still present after a restart or a failed closing step.
        /// </summary>
        private const string FlowKey = @"SOFTWARE\BRIVERIA\InstWorkflow";

        /// <summary>
        /// Writes the driver CD: AsInst.ini with the given sections, the project and OS INIs, and
        /// the machine's model.
        /// </summary>
        private static void DriverCD(TestMachine machine, string sections)
        {
            // Time=20 overrides the 1800 default of Property_Inst, and the supported OS must match
            // the Name written to OSInfo.ini below.
            machine.Write("AsInst.ini", "[Setting]\nTime=20\n[OS]\nSupport=Windows 11\n[Scd_Inst]\nItemDir=Items\n" + sections);
            machine.Write("ProjectInfo.ini", "[ProjectInfo]\nProduct=P1\n");
            machine.Write(@"C:\eSupport\OSInfo.ini", "[Info]\nName=Windows 11\nLangGroup=EN\n");
            // The model comes from a Win32_ComputerSystem record written by the test.
            machine.Wmi("Win32_ComputerSystem", "Model=TestBook\n");
        }

        /// <summary>
        /// An item whose installer appends its number to order.txt.
        /// </summary>
        private static string Item(TestMachine machine, int n, string keys)
        {
            // Each item's script sits in Items/AppN, matching ItemDir=Items and InstallDir=AppN,
            // and appends N to order.txt.
            machine.Script(Path.Combine("Items", "App" + n, "setup.sh"), "echo " + n + " >> " + machine.Dir + "/order.txt");
            // The caller's keys go last, so a Type, OS or flag line joins the same stage section.
            return "[Stage " + n + "]\nTitle_ENG=App " + n + "\nAsType=INSTALLALL\nInstallDir=App" + n + "\nFileName=setup.sh\n" + keys + "\n";
        }

        private static string Order(TestMachine machine)
        {
            // Line breaks become spaces, so the appends "50" and "60" read back as "50 60".
            return File.ReadAllText(Path.Combine(machine.Dir, "order.txt")).Replace("\n", " ").Trim();
        }

        [Fact]
        public void ItemsRunInOrderBetweenThePreparationItemsAndTheFlowEnds()
        {
            using (TestMachine machine = new TestMachine())
            {
                machine.Script(Path.Combine("SysPrep", "prep.sh"), "echo prep$1 >> " + machine.Dir + "/order.txt");
                // SysPrep 1 and 600 wrap the items; the stages are listed as 60, 50, 70, 200 but
                // run by number, and 70 is skipped because it wants Windows 10 while OSInfo names
                // Windows 11.
                DriverCD(machine, "[SysPrep 1]\nStart=SysPrep\nFilePath=prep.sh\nParam=1\n[SysPrep 600]\nStart=SysPrep\nFilePath=prep.sh\nParam=600\n" +
                    Item(machine, 60, "Type=Component") + Item(machine, 50, "Type=Component") +
                    Item(machine, 70, "Type=Component\nOS=Windows 10") + Item(machine, 200, "Type=Component"));

                Assert.Equal(1, machine.Run());
                Assert.Equal("prep1 50 60 200 prep600", Order(machine));
                Assert.Contains("[PrintOutput] List 5", machine.Log);
                Assert.Contains("[SetHighLight] stage : 60", machine.Log);
                // A finished flow leaves no saved state.
                Assert.Null(TestMachine.SavedValues(FlowKey));
                // The item folders are removed once the flow is done.
                Assert.False(Directory.Exists(Path.Combine(machine.Dir, "Items", "App50")));
            }
        }

        [Fact]
        public void RestartEndsTheProgramAndTheNextStartResumesAtTheSavedStep()
        {
            using (TestMachine machine = new TestMachine())
            {
                // RBTAFTINSTFlag=1 asks for a restart after item 50.
                DriverCD(machine, Item(machine, 50, "Type=Component\nRBTAFTINSTFlag=1") + Item(machine, 60, "Type=Component"));

                // The first start ends for the restart: shutdown.log exists, the step is saved
                // under FlowKey, a Run entry names InstWorkflow.exe, and only 50 has run.
                Assert.NotEqual(1, machine.Run());
                Assert.True(File.Exists(Path.Combine(machine.Dir, "shutdown.log")));
                Assert.Contains("<value name=\"Stage\"", TestMachine.SavedValues(FlowKey));
                Assert.Contains("InstWorkflow.exe", TestMachine.SavedValues(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"));
                Assert.Equal("50", Order(machine));

                // The second start resumes after the saved step, so 50 does not run again and 60
                // follows.
                Assert.Equal(1, machine.Run());
                Assert.Equal("50 60", Order(machine));
            }
        }

        [Fact]
        public void CommercialModeSkipsPreparationAndMarksTheFlowFinishedBeforeTheRestart()
        {
            using (TestMachine machine = new TestMachine())
            {
                // A Windows-style path is not rooted on this host, so Path.Combine places it under
                // the test folder.
                string procFC = Path.Combine(machine.Dir, @"C:\eSupport\Factory\ProcTool\AsProcFC.ini");
                machine.Script(Path.Combine("SysPrep", "prep.sh"), "echo prep >> " + machine.Dir + "/order.txt");
                DriverCD(machine, "[SysPrep 1]\nStart=SysPrep\nFilePath=prep.sh\n" + Item(machine, 50, "Type=Component"));
                // CommercialMode=1 goes into the [Setting] section.
                machine.Write("AsInst.ini", File.ReadAllText(Path.Combine(machine.Dir, "AsInst.ini")).Replace("[Setting]", "[Setting]\nCommercialMode=1"));
                // The item's script copies AsProcFC.ini into order.txt, capturing its state while
                // the item runs.
                machine.Script(Path.Combine("Items", "App50", "setup.sh"), "cat '" + procFC + "' > " + machine.Dir + "/order.txt");

                Assert.NotEqual(1, machine.Run());
                // While the item runs the flow is marked unfinished; by the time the program ends
                // for the restart it is marked finished.
                Assert.Contains("Finished=0", Order(machine));
                Assert.Contains("Finished=1", File.ReadAllText(procFC));
                Assert.True(File.Exists(Path.Combine(machine.Dir, "shutdown.log")));
            }
        }

        [Fact]
        public void WrongVersionRetriesThenStopsWithInstallFailedAndNothingMoreRuns()
        {
            using (TestMachine machine = new TestMachine())
            {
                // The installed version 1.0 that both versioned items compare against.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Demo"))
                {
                    key.SetValue("DisplayVersion", "1.0");
                }
                // Item 50 expects 1.0 and passes; item 60 expects 2.0, so its check fails after
                // every install.
                DriverCD(machine, Item(machine, 50, "Type=Recommended_Application\nVersion=1.0\nVersion_Path=HKEY_LOCAL_MACHINE\\SOFTWARE\\Demo") +
                    Item(machine, 60, "Type=Recommended_Application\nVersion=2.0\nVersion_Path=HKEY_LOCAL_MACHINE\\SOFTWARE\\Demo") +
                    Item(machine, 70, "Type=Component"));

                Assert.Equal(0, machine.Run("SERROR : " + ErrorMessage.InstallFailed));
                // Item 60 runs six times in all before the flow stops, and item 70 never runs.
                Assert.Equal("50 60 60 60 60 60 60", Order(machine));
                // The log names the item and ends with the version actually found.
                Assert.Contains("[Item 60] The version was incorrect.1.0", machine.Log);
            }
        }

        [Fact]
        public void ItemsWithoutTheirHardwareAreSkippedInstalledDriversAreFoundAndAnUnknownTypeStops()
        {
            using (TestMachine machine = new TestMachine())
            {
                // One signed device, PCI\VEN_1, with driver 1.0 is present.
                machine.Wmi("Win32_PnPSignedDriver", "HardWareID=PCI\\VEN_1\nDriverVersion=1.0\nIsSigned=True\n");
                // 50 needs VEN_2, which is absent; 60 needs VEN_1 at 3.1; 70 has a type the flow
                // does not handle.
                DriverCD(machine, Item(machine, 50, "Type=Driver\nHWList=PCI\\VEN_2") + Item(machine, 60, "Type=Driver\nHWList=PCI\\VEN_1\nHWVersionList=3.1") +
                    Item(machine, 70, "Type=Firmware"));
                // Item 60's script rewrites the driver record from 1.0 to 3.1, so the check after
                // its install finds the expected version.
                machine.Script(Path.Combine("Items", "App60", "setup.sh"), "echo 60 >> " + machine.Dir + "/order.txt; sed -i s/1.0/3.1/ " + machine.Dir + "/wmi/Win32_PnPSignedDriver.txt");

                Assert.Equal(0, machine.Run("SERROR : " + ErrorMessage.ErrorAppType));
                // 50 is skipped, 60 installs, and 70's script still runs before its unknown type
                // stops the flow.
                Assert.Equal("60 70", Order(machine));
                Assert.Contains("[Item 50] HW Incorrect. Run Next.", machine.Log);
                Assert.Contains("[Item 60] Version Correct", machine.Log);
            }
        }

        [Fact]
        public void UncleanRestartStopsUnlessIgnored()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Points Mono's event log at a local store in the test folder, where an error
                // entry with ID 41 from Kernel-Power is written as the unclean-shutdown record.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(machine.Dir, "eventlog"));
                EventLog.CreateEventSource("Kernel-Power", "System");
                EventLog.WriteEntry("Kernel-Power", "unclean shutdown", EventLogEntryType.Error, 41);
                DriverCD(machine, Item(machine, 50, "Type=Component"));

                // That entry stops the flow with SystemError.
                Assert.Equal(0, machine.Run("SERROR : " + ErrorMessage.SystemError));
                // IgnoreBSOD=1 under [Driver_CD] lets the same machine run through.
                machine.Write("AsInst.ini", File.ReadAllText(Path.Combine(machine.Dir, "AsInst.ini")) + "[Driver_CD]\nIgnoreBSOD=1\n");
                Assert.Equal(1, machine.Run());
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
        }

        [Fact]
        public void FailedClosingPreparationItemStopsTheFlowUnfinished()
        {
            using (TestMachine machine = new TestMachine())
            {
                // The script exits with its Param, so SysPrep 605 fails with exit 1, while 606
                // would succeed with 0.
                machine.Script(Path.Combine("SysPrep", "prep.sh"), "echo prep$1 >> " + machine.Dir + "/order.txt; exit $1");
                DriverCD(machine, "[SysPrep 605]\nStart=SysPrep\nFilePath=prep.sh\nParam=1\n[SysPrep 606]\nStart=SysPrep\nFilePath=prep.sh\nParam=0\n" + Item(machine, 50, "Type=Component"));

                Assert.Equal(0, machine.Run("SERROR : " + ErrorMessage.OSInstallError));
                // 605 runs after item 50, and 606 never runs.
                Assert.Equal("50 prep1", Order(machine));
                // The saved state stays, so the flow counts as unfinished.
                Assert.NotNull(TestMachine.SavedValues(FlowKey));
            }
        }

        [Fact]
        public void AnExceptionInTheFlowEndsTheProgramWithInstError()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Item 50 has a fractional Wait_Time.
                DriverCD(machine, Item(machine, 50, "Type=Component\nWait_Time=0.5") + Item(machine, 60, "Type=Component"));

                // After item 50's script the flow breaks off, 60 never runs, and the program ends
                // with 0 and logs INST Error.
                Assert.Equal(0, machine.Run(seconds: 20));
                Assert.Equal("50", Order(machine));
                Assert.Contains("INST Error", machine.Log);
            }
        }

        [Fact]
        public void MissingDriverCDStopsWithTheErrorMessage()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Nothing is written to the test folder, so the driver CD files are missing.
                Assert.Equal(0, machine.Run("SERROR : " + ErrorMessage.DriverCDMissing));
            }
        }

        [Fact]
        public void FinalItemRunsThroughCmdAndPutsTheKeptShortcutsBack()
        {
            using (TestMachine machine = new TestMachine())
            {
                // The Windows paths below resolve under the test folder, as Path.Combine keeps a
                // non-rooted path below it.
                string desktop = Path.Combine(machine.Dir, @"C:\Users\Public\Desktop");
                machine.Write(Path.Combine(@"C:\Users\Public\Desktop", "old.lnk"), "");
                machine.Write(Path.Combine(@"C:\eSupport\eDriver", "driver.inf"), "");
                Directory.CreateDirectory(Path.Combine(machine.Dir, "C:", "Windows", "System32"));
                machine.Script(Path.Combine("SysPrep", "prep.sh"), "echo prep >> " + machine.Dir + "/order.txt");
                // 64Force=1 on the preparation item, DesktopIconFlag=1 on item 50, and 499 as the
                // last item.
                DriverCD(machine, "[SysPrep 1]\nStart=SysPrep\nFilePath=prep.sh\n64Force=1\n" + Item(machine, 50, "Type=Component\nDesktopIconFlag=1") +
                    Item(machine, 499, "Type=Component"));
                // Item 50's script is replaced, so it only creates app.lnk and adds nothing to
                // order.txt.
                machine.Script(Path.Combine("Items", "App50", "setup.sh"), "touch '" + Path.Combine(desktop, "app.lnk") + "'");

                Assert.Equal(1, machine.Run());
                Assert.Equal("prep 499", Order(machine));
                // Both item 499 and the forced preparation item are started through cmd.exe /C,
                // with a backslash before the script name.
                Assert.Contains("Run : cmd.exe /C " + Path.Combine(machine.Dir, "Items", "App499") + "\\setup.sh", machine.Log);
                Assert.Contains("Run : cmd.exe /C " + Path.Combine(machine.Dir, "SysPrep") + "\\prep.sh", machine.Log);
                // The desktop ends with only app.lnk: old.lnk is gone and the shortcut made by the
                // flagged item is back.
                Assert.Equal(new[] { Path.Combine(desktop, "app.lnk") }, Directory.GetFiles(desktop));
                // The eDriver folder is removed as well.
                Assert.False(Directory.Exists(Path.Combine(machine.Dir, @"C:\eSupport\eDriver")));
            }
        }
    }
}

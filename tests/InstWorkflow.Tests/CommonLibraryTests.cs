/*
 * Exercises the shared helper library directly: INI reading and writing, the message buffer and
 * log, starting programs with timeouts and child handling, the registry Run entry, and folder
 * copying and comparison. Each test creates a TestMachine in a using block and works inside it,
 * reading back the files it expects by relative path. The one test that changes the static
 * IgnoreProcess list puts the old list back in a finally block, so later tests see it unchanged.
 */
using AsInstCommomLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace InstWorkflow.Tests
{
    public class CommonLibraryTests
    {
        [Fact]
        public void IniReadIgnoresCaseAndGivesEmptyForMissing()
        {
            using (TestMachine machine = new TestMachine())
            {
                // The file has a comment line and spaces around the equals sign, yet the lookup
                // below gets plain "Val".
                string file = machine.Write("a.ini", "[Sec]\n; note\nKey = Val\n[Other]\nMore=1\n");
                INIReadHandle ini = new INIReadHandle();
                // A path that does not exist is refused with false before the real file is
                // accepted.
                Assert.False(ini.SetReadInIPath("missing.ini"));
                Assert.True(ini.SetReadInIPath(file));
                // The section and key names differ from the file only in case and still match.
                Assert.Equal("Val", ini.IniReadValue("sEC", "KEY"));
                // More exists only under [Other], so a lookup is confined to the named section; a
                // miss gives an empty string, not null.
                Assert.Equal("", ini.IniReadValue("Sec", "More"));
                Assert.Equal("", ini.IniReadValue("None", "Key"));
            }
        }

        [Fact]
        public void IniWriteCreatesAndUpdatesInPlace()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Neither the ProcTool folder nor the file exists yet; the first write creates
                // them.
                INIWriteHandle ini = new INIWriteHandle(Path.Combine("ProcTool", "w.ini"));
                ini.IniWriteValue("A", "k", "1");
                ini.IniWriteValue("B", "k", "2");
                // Section A and key k match despite the case difference, so the value is replaced
                // in place and the key takes the new spelling K.
                ini.IniWriteValue("a", "K", "3");
                // A new key in an existing section goes at the end of that section, ahead of [B]:
                // the result is [A] K=3 j=4 [B] k=2.
                ini.IniWriteValue("A", "j", "4");
                Assert.Equal(new[] { "[A]", "K=3", "j=4", "[B]", "k=2" }, File.ReadAllLines(Path.Combine("ProcTool", "w.ini")));
            }
        }

        [Fact]
        public void ShownLinesAreHandedOverOnceAndAllGoToTheLog()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Reading LogMsg hands over the buffered text and empties it, so this first read
                // clears anything left by earlier code.
                string unused = CommonFunc.LogMsg;
                CommonFunc.ShowLogMsg("C", "F", "shown", true, "");
                // False keeps the line out of LogMsg; the last argument "7" adds an [Item 7]
                // prefix in the log, while the empty one above adds none.
                CommonFunc.ShowLogMsg("C", "F", "hidden", false, "7");
                Assert.Equal("shown" + Environment.NewLine, CommonFunc.LogMsg);
                // A second read right after finds nothing, so each shown line is handed over once.
                Assert.Equal("", CommonFunc.LogMsg);
                Assert.Contains("[C][F] shown", machine.Log);
                Assert.Contains("[Item 7][C][F] hidden", machine.Log);
            }
        }

        [Fact]
        public void StartReturnsExitCode()
        {
            using (TestMachine machine = new TestMachine())
            {
                machine.Script("x.sh", "exit 3");
                // The script exits with 3 well inside the 10 second limit, and that code is
                // returned unchanged.
                Assert.Equal(3, ProcessHandle.StartAndKillTimeOut(machine.Dir, "x.sh", "", 10, false, false, false));
            }
        }

        [Fact]
        public void TimeoutGivesMinusOneAndKillTimeOutEndsTheProgramAndItsChildrenOnly()
        {
            using (TestMachine machine = new TestMachine())
            {
                // The script starts a background child that touches NAME.child after 2 seconds and
                // itself touches NAME after 2 seconds, NAME being the argument; the 1 second
                // limits below cut both runs short.
                machine.Script("x.sh", "sh -c \"sleep 2; touch $1.child\" & sleep 2; touch \"$1\"");
                // With the kill flags off, a timeout returns -1 but leaves the script running, so
                // "kept" still appears later.
                Assert.Equal(-1, ProcessHandle.StartAndKillTimeOut(machine.Dir, "x.sh", "kept", 1, false, false, false));
                Process other = Unrelated();
                Assert.Equal(-1, ProcessHandle.StartAndKillTimeOut(machine.Dir, "x.sh", "killed", 1, true, true, false));
                // The first call returns at about 1 s and would create "kept" at about 2 s; the
                // second starts at 1 s, so its files would come at about 3 s; waiting 1.8 s more
                // lands near 3.8 s, after both.
                System.Threading.Thread.Sleep(1800);
                Assert.True(File.Exists("kept"));
                Assert.False(File.Exists("killed"));
                Assert.False(File.Exists("killed.child"));
                // The unrelated program's 5 second sleep outlasts the test, so it must still be
                // running.
                Assert.False(other.HasExited);
            }
        }

        /// <summary>
        /// A program that has nothing to do with the install: it starts another, for five
        /// seconds, while the install runs.
        /// </summary>
        private static Process Unrelated()
        {
            return Process.Start("sh", "-c \"sleep 0.2; sleep 5; :\"");
        }

        [Fact]
        public void WaitChildWaitsForTheProgramsChildrenButNotIgnoredOrUnrelatedOnes()
        {
            // IgnoreProcess is static and shared by every caller, so the old list is kept and
            // restored in finally.
            List<string> old = ProcessHandle.IgnoreProcess;
            try
            {
                using (TestMachine machine = new TestMachine())
                {
                    // The script exits after 0.5 s but leaves a 2 s sleep running in the
                    // background.
                    machine.Script("x.sh", "sleep 2 & sleep 0.5");
                    Process other = Unrelated();
                    Stopwatch watch = Stopwatch.StartNew();
                    Assert.Equal(0, ProcessHandle.StartAndKillTimeOut(machine.Dir, "x.sh", "", 10, true, false, false));
                    // With the wait flag on, the call returns only after the background sleep
                    // ends, about 2 s, hence the 1.5 to 3.5 s bound; the unrelated program is not
                    // waited for.
                    Assert.InRange(watch.ElapsedMilliseconds, 1500, 3500);
                    Assert.False(other.HasExited);
                    // Listing sleep.exe makes the background sleep an ignored child, so the next
                    // call returns once the script itself ends, after about 0.5 s.
                    ProcessHandle.IgnoreProcess = new List<string> { "sleep.exe" };
                    watch.Restart();
                    Assert.Equal(0, ProcessHandle.StartAndKillTimeOut(machine.Dir, "x.sh", "", 10, true, false, false));
                    Assert.True(watch.ElapsedMilliseconds < 1500);
                }
            }
            finally
            {
                ProcessHandle.IgnoreProcess = old;
            }
        }

        [Fact]
        public void RestartHandlerSetsAndDeletesTheRunValue()
        {
            using (TestMachine machine = new TestMachine())
            {
                string run = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                Assert.True(CommonFunc.RestartHandler("/cd/InstWorkflow.exe"));
                // The stored value is the given path wrapped in double quotes, under the name
                // FilePath.RunKeyName.
                Assert.Equal("\"/cd/InstWorkflow.exe\"", Registry.GetValue(run, FilePath.RunKeyName, null));
                Assert.True(CommonFunc.DeleteRestartHandler(FilePath.RunKeyName));
                Assert.Null(Registry.GetValue(run, FilePath.RunKeyName, null));
            }
        }

        [Fact]
        public void CopiedFolderComparesEqualUntilAFileChanges()
        {
            using (TestMachine machine = new TestMachine())
            {
                machine.Write("src/a.txt", "a");
                machine.Write("src/sub/b.txt", "b");
                // The copy takes the nested folder and its file along.
                Assert.True(CommonFunc.CopyFolderToFolder("src", "dst"));
                Assert.True(CommonFunc.CompareDirs("src", "dst"));
                machine.Write("dst/sub/b.txt", "c");
                // Rewriting one nested file with text of the same length is enough to make the
                // comparison fail.
                Assert.False(CommonFunc.CompareDirs("src", "dst"));
                // A missing source folder makes the copy return false.
                Assert.False(CommonFunc.CopyFolderToFolder("none", "dst2"));
            }
        }
    }
}

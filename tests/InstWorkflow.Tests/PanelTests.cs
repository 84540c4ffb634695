/*
 * Checks that creating and disposing a ProjectInfo or ComputerInfo writes the expected report,
 * built from files and WMI instances placed in a fresh TestMachine folder. Each test sets up its
 * inputs, runs the object once, then compares the whole report file.
 */
using AsInstCommomLibrary;
using ElvoZa.ProjectInfo;
using System.IO;
using Xunit;

namespace InstWorkflow.Tests
{
    public class PanelTests
    {
        [Fact]
        public void ProjectInfoSavesIniValuesAndModel()
        {
            using (TestMachine machine = new TestMachine())
            {
                // With no ProjectInfo.ini yet, only the WMI model fills a field and the rest stay
                // empty.
                machine.Wmi("Win32_ComputerSystem", "Model=X1\n");
                new ProjectInfo().Dispose();
                Assert.Equal("[Project Information]\nProject : X1\nEMSType : \nFeaturePC : \n\nProduct : \nEMSFactory : \nPlatform : \n",
                    File.ReadAllText(FilePath.ProjectInfoFilePath));
                // Ini keys arrive in a different order from the report, which the second assert
                // shows follows its own fixed order.
                machine.Write("ProjectInfo.ini", "[ProjectInfo]\nEMSType=E\nEMSFactory=M\nProduct=P\nFeaturePC=F\nPlatform=L\n");
                new ProjectInfo().Dispose();
                Assert.Equal("[Project Information]\nProject : X1\nEMSType : E\nFeaturePC : F\n\nProduct : P\nEMSFactory : M\nPlatform : L\n",
                    File.ReadAllText(FilePath.ProjectInfoFilePath));
            }
        }

        [Fact]
        public void ComputerInfoSavesOSVersionsAndHardware()
        {
            using (TestMachine machine = new TestMachine())
            {
                machine.Write(@"C:\eSupport\OSInfo.ini", "[Info]\nName=Win11\nVersion=24H2\nEdition=Pro\nLangGroup=JP\n");
                machine.Write(@"C:\Windows\AsHDIVer.txt", "H1\nH2\n");
                machine.Write(@"C:\Windows\AsKitVer.txt", "K1\n");
                // An empty file, like the absent AsToolCDVer file, still yields its label followed
                // by one empty line.
                machine.Write(@"C:\Windows\AsDCDVer.txt", "");
                machine.Write(@"C:\Windows/AsCom_Tool_Ver.txt", "T1\n");
                machine.Wmi("Win32_Processor", "Name=CPU1\n");
                // Capacities are bytes: 8589934592 is 8 GiB, reported as 8G, and 17179869184 is 16
                // GiB, reported as 16G; the instance with only Size adds no line.
                machine.Wmi("Win32_PhysicalMemory", "Capacity=8589934592\n\nSize=1\n\nCapacity=17179869184\n");
                machine.Wmi("Win32_DiskDrive", "Caption=Disk1\n");
                new ComputerInfo().Dispose();
                Assert.Equal("[OS Information]\nOS : Win11\nEdition : Pro\nVersion : 24H2\nLangGroup : JP\n[Software Information]\n" +
                    "AsHDIVer : \nH1\nAsToolCDVer : \n\nAsDCDVer : \n\nAsKitVer : \nK1\nAsCom_Tool_Ver : \nT1\n" +
                    "[Hardware Information]\nCPU : CPU1\nMemory 1. Capacity : 8G\nMemory 2. Capacity : 16G\nDisk 1. : Disk1\n",
                    File.ReadAllText(FilePath.ComputerInfoFilePath));
            }
        }
    }
}

using System.IO;

namespace AsInstCommomLibrary
{
    /// <summary>
    /// Names and places shared by the whole program.
    /// </summary>
    public static class FilePath
    {
        public static string LogDir = @"C:\eSupport\Factory\Log";
        /// <summary>
        /// A file in LogDir whose presence asks for the WHQL test call.
        /// </summary>
        public static string PRName = "PR.txt";
        /// <summary>
        /// Value name of the restart entry under the Run key.
        /// </summary>
        public static string RunKeyName = "InstWorkflow";
        /// <summary>
        /// The project INI in the driver CD folder.
        /// </summary>
        public static string DriverCDProjectInfoName = "ProjectInfo.ini";
        public static string ProjectInfoFilePath = Path.Combine(LogDir, "ProjectInfo.txt");
        public static string ComputerInfoFilePath = Path.Combine(LogDir, "ComputerInfo.txt");
        /// <summary>
        /// Driver_CD switches: items may have been installed offline, so InstWorkflow checks
        /// DCH drivers and store applications before installing them.
        /// </summary>
        public static bool g_bOffline_DCH = false;
        public static bool g_bOffline_UWP = false;
    }
}

using AsInstCommomLibrary;
using System.IO;

namespace InstClassLibrary
{
    /// <summary>
    /// Paths of the files the panels and the final item read.
    /// </summary>
    public static class InstFilePath
    {
        /// <summary>
        /// Section Info: Name, Version, Edition, LangGroup.
        /// </summary>
        public static string OSInfoINI;
        public static string AsHDIVer;
        /// <summary>
        /// Folder under the driver CD holding the wallpapers, one subfolder a language group.
        /// </summary>
        public static string BRIVERIAWallPaperDir;
        public static string BRIVERIAWallPaperName;

        /// <summary>
        /// Sets the paths and makes the log folder; runs before the panels are built.
        /// </summary>
        public static void Init()
        {
            OSInfoINI = @"C:\eSupport\OSInfo.ini";
            AsHDIVer = @"C:\Windows\AsHDIVer.txt";
            BRIVERIAWallPaperDir = "Wallpaper";
            BRIVERIAWallPaperName = "BRIVERIA.jpg";
            Directory.CreateDirectory(FilePath.LogDir);
        }
    }

    public static class ErrorMessage
    {
        public const string DriverCDMissing = "Driver CD files are missing.";
        public const string ExceptionError = "Exception error: the flow state could not be saved.";
        public const string WrongEnvironment = "This driver CD does not support this machine or OS.";
        public const string SystemError = "System error: the machine restarted abnormally.";
        public const string OfflineInstallError = "The offline installed item is not correct.";
        public const string InstallFailed = "Install failed.";
        public const string CopyConfigFileError = "Copy config file error.";
        public const string OSInstallError = "OS install error.";
        public const string ErrorAppType = "Unknown item type.";
    }
}

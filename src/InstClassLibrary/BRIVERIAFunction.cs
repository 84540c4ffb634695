using AsInstCommomLibrary;
using Microsoft.Win32;
using System.IO;

namespace InstClassLibrary
{
    /// <summary>
    /// BRIVERIA steps: the WHQL test and the wallpaper.
    /// </summary>
    public static class BRIVERIAFunction
    {
        private const string WallPaperTarget = @"C:\Windows\Web\Wallpaper\BRIVERIA";

        /// <summary>
        /// Runs the driver CD's TestWHQL.bat when it is there.
        /// </summary>
        public static void CallTestWHQL(string dir)
        {
            if (File.Exists(Path.Combine(dir, "TestWHQL.bat")))
            {
                CommonFunc.ShowLogMsg("BRIVERIAFunction", "CallTestWHQL", "TestWHQL.bat Executing", false, "");
                ProcessHandle.Start(dir, "TestWHQL.bat", "", 600, false, false, false);
            }
            else
            {
                CommonFunc.ShowLogMsg("BRIVERIAFunction", "CallTestWHQL", "TestWHQL.bat not found in " + dir, false, "");
            }
        }

        /// <summary>
        /// Copies the wallpaper of the language group (or the common one) to the BRIVERIA wallpaper
        /// folder and sets it as the current user's wallpaper.
        /// </summary>
        public static void BRIVERIAWallPaper(string dir, string langGroup, string wallPaperDir, string wallPaperName)
        {
            string source = Path.Combine(dir, wallPaperDir, langGroup, wallPaperName);
            if (!File.Exists(source))
                source = Path.Combine(dir, wallPaperDir, wallPaperName);
            if (!File.Exists(source))
            {
                CommonFunc.ShowLogMsg("BRIVERIAFunction", "BRIVERIAWallPaper", "Wallpaper not found : " + source, false, "");
                return;
            }
            Directory.CreateDirectory(WallPaperTarget);
            string target = Path.Combine(WallPaperTarget, wallPaperName);
            File.Copy(source, target, true);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop"))
            {
                key.SetValue("Wallpaper", target);
            }
            CommonFunc.ShowLogMsg("BRIVERIAFunction", "BRIVERIAWallPaper", "Wallpaper set : " + source, false, "");
        }
    }
}

using AsInstCommomLibrary;
using System.IO;

namespace InstClassLibrary
{
    /// <summary>
    /// Desktop shortcuts, crash dumps and eSupport clean-up.
    /// </summary>
    public static class InstFunction
    {
        private const string PublicDesktop = @"C:\Users\Public\Desktop";
        private const string ShortcutsDir = @"C:\eSupport\Factory\BRIVERIA\Shortcuts";

        /// <summary>
        /// Deletes every shortcut on the public desktop.
        /// </summary>
        public static void DeleteDesktopShortcuts()
        {
            if (!Directory.Exists(PublicDesktop))
                return;
            foreach (string file in Directory.GetFiles(PublicDesktop, "*.lnk"))
            {
                CommonFunc.ShowLogMsg("InstFunction", "DeleteDesktopShortcuts", "Delete " + Path.GetFileName(file), false, "");
                File.Delete(file);
            }
        }

        /// <summary>
        /// Keeps the public desktop shortcuts in the BRIVERIA Shortcuts folder.
        /// </summary>
        public static void CopyShortcutsToBRIVERIAFolder()
        {
            CopyShortcuts(PublicDesktop, ShortcutsDir);
        }

        /// <summary>
        /// Puts the kept shortcuts back on the public desktop.
        /// </summary>
        public static void CopyShortcutsToDesktop()
        {
            CopyShortcuts(ShortcutsDir, PublicDesktop);
        }

        private static void CopyShortcuts(string src, string dst)
        {
            if (!Directory.Exists(src))
                return;
            Directory.CreateDirectory(dst);
            foreach (string file in Directory.GetFiles(src, "*.lnk"))
            {
                CommonFunc.ShowLogMsg("InstFunction", "CopyShortcuts", "Copy " + Path.GetFileName(file) + " to " + dst, false, "");
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
            }
        }

        /// <summary>
        /// True when Windows left a memory dump of a crash.
        /// </summary>
        public static bool MemoryDMPExist()
        {
            return File.Exists(@"C:\Windows\MEMORY.DMP")
                || (Directory.Exists(@"C:\Windows\Minidump") && Directory.GetFiles(@"C:\Windows\Minidump", "*.dmp").Length > 0);
        }

        /// <summary>
        /// Deletes C:\eSupport\eDriver.
        /// </summary>
        public static void DeleteESupportEDriver()
        {
            DeleteFolder(@"C:\eSupport\eDriver");
        }

        /// <summary>
        /// Deletes C:\eSupport\I386.
        /// </summary>
        public static void DeleteESupportI386()
        {
            DeleteFolder(@"C:\eSupport\I386");
        }

        /// <summary>
        /// Deletes C:\eSupport\Windows.
        /// </summary>
        public static void DeleteESupportWindows()
        {
            DeleteFolder(@"C:\eSupport\Windows");
        }

        private static void DeleteFolder(string dir)
        {
            CommonFunc.ShowLogMsg("InstFunction", "DeleteFolder", "Delete " + dir, false, "");
            CommonFunc.DeleteFolderFuction(dir);
        }
    }
}

using AsInstCommomLibrary;
using System;

namespace InstClassLibrary
{
    /// <summary>
    /// Facts about the installed OS, read from the OS INI.
    /// </summary>
    public static class OSDetection
    {
        /// <summary>
        /// True when the OS edition is a Cloud edition.
        /// </summary>
        public static bool IsCloud
        {
            get
            {
                INIReadHandle ini = new INIReadHandle();
                return ini.SetReadInIPath(InstFilePath.OSInfoINI)
                    && ini.IniReadValue("Info", "Edition").IndexOf("Cloud", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }
    }
}

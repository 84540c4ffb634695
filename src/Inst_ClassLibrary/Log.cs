using AsInstCommomLibrary;
using System;
using System.IO;

namespace Inst_ClassLibrary
{
    /// <summary>
    /// The device log, Device.log in LogDir.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Appends a timestamped line to Device.log; when show is true the message also goes to the main log and the screen.
        /// </summary>
        public static void Device_Write(string cls, string func, string msg, bool show)
        {
            Directory.CreateDirectory(FilePath.LogDir);
            File.AppendAllText(Path.Combine(FilePath.LogDir, "Device.log"),
                "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "][" + cls + "][" + func + "] " + msg + Environment.NewLine);
            if (show)
                CommonFunc.ShowLogMsg(cls, func, msg, true, "");
        }
    }
}

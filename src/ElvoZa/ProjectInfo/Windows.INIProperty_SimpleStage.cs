/*
 * Picks a stage's English display title from the install INI, using the app name when no title is
 * set.
 */
using AsInstCommomLibrary;
using System;

namespace ElvoZa.ProjectInfo
{
    public class INIProperty_SimpleStageReader
    {
        /// <summary>
        /// Reads section "Stage N". For StageNumber 3, it tries Title_ENG and then APP_Name under
        /// [Stage 3], and returns "" when both are empty.
        /// </summary>
        public static string Title_ENG(int StageNumber, AsInstCommomLibrary.INIReadHandle InstINI)
        {
            string Title_ENG = InstINI.IniReadValue("Stage " + StageNumber, "Title_ENG");
            if (Title_ENG.Equals(""))
            {
                Title_ENG = InstINI.IniReadValue("Stage " + StageNumber, "APP_Name");
                if (Title_ENG.Equals(""))
                {
                    return "";
                }

            }
            return Title_ENG;
        }
    }
}

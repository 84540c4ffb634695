/*
 * Builds a project summary in two side-by-side labels from the DriverCD project INI and the model
 * name, and saves it to a file at construction.
 */
using AsInstCommomLibrary;
using InstClassLibrary;
using System;
using System.IO;
using System.Windows.Forms;

namespace ElvoZa.ProjectInfo
{
    public partial class ProjectInfo : UserControl
    {
        /// <summary>
        /// Filled by INIProperty_InfoINI. They stay null, which prints as empty, when the INI path
        /// is not accepted.
        /// </summary>
        private string EMSFactory;
        private string EMSType;
        private string FeaturePC;
        private string Platform;
        private string Product;
        private string Project;

        public ProjectInfo()
        {
            InitializeComponent();

            INIReadHandle INIReader = new INIReadHandle();
            if (INIReader.SetReadInIPath(Path.Combine(Property_Inst.DirPath, FilePath.DriverCDProjectInfoName)))
                INIProperty_InfoINI(INIReader);

            // The project name comes from the model name, not from the INI file.
            Project = new Property_Inst().ModelName;

            ProjectInfo_label.Text += "[Project Information]" + Environment.NewLine;
            ProjectInfo_label.Text += "Project : " + Project + Environment.NewLine;
            ProjectInfo_label.Text += "EMSType : " + EMSType + Environment.NewLine;
            ProjectInfo_label.Text += "FeaturePC : " + FeaturePC + Environment.NewLine;
            
            // The leading empty line skips the header row, so these three lines sit level with the
            // three value lines of the left label. Both labels start at y = 20.
            ProjectInfo_label2.Text += Environment.NewLine;
            ProjectInfo_label2.Text += "Product : " + Product + Environment.NewLine;
            ProjectInfo_label2.Text += "EMSFactory : " + EMSFactory + Environment.NewLine;
            ProjectInfo_label2.Text += "Platform : " + Platform + Environment.NewLine;
            

            // The file holds the left label's text and then the right one's. Because the left text
            // ends and the right text begins with a newline, the two groups are separated by a
            // blank line.
            File.WriteAllText(FilePath.ProjectInfoFilePath, ProjectInfo_label.Text+ProjectInfo_label2.Text);
        }

        /// <summary>
        /// Reads five keys from the [ProjectInfo] section. Calling it later only updates the
        /// fields; the label texts are built once, in the constructor.
        /// </summary>
        public void INIProperty_InfoINI(INIReadHandle InfoINI)
        {
            EMSType = InfoINI.IniReadValue("ProjectInfo", "EMSType");
            EMSFactory = InfoINI.IniReadValue("ProjectInfo", "EMSFactory");
            Product = InfoINI.IniReadValue("ProjectInfo", "Product");
            FeaturePC = InfoINI.IniReadValue("ProjectInfo", "FeaturePC");
            Platform = InfoINI.IniReadValue("ProjectInfo", "Platform");
        }
    }
}

/*
 * Main window of the installation run. The constructor sets up file paths, builds the project and
 * computer summary panels (which write their files as they are created), lays out the panels and
 * starts a BackgroundWorker. The worker creates InstWorkflow and passes it ReportProgress as its
 * callback. Each progress report calls PrintOutput on the form's thread, which moves pending
 * labels from the static HighLightControl into the list panel and applies the requested highlight.
 * A timer appends log text, and on completion the process exits with a code derived from
 * InstResult. WndProc turns minimize commands into maximize commands.
 */
using ElvoZa.HighLightInstallItem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

namespace InstWorkflow
{
    public partial class EXEForm : Form
    {
        private ElvoZa.ProjectInfo.ProjectInfo ProjectInfo_Panel;
        private ElvoZa.ProjectInfo.ComputerInfo ComputerInfo_Panel;
        private ElvoZa.HighLightInstallItem.InstallListPanel InstallList_Panel = new ElvoZa.HighLightInstallItem.InstallListPanel();
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Win32 system-command message and its minimize/maximize command values, used by WndProc.
        /// WM_MINIMIZE and WM_MAXIMIZE are further message numbers that WndProc rewrites into
        /// system commands.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x112;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_MAXIMIZE = 0xF030;
        public const int WM_MINIMIZE = 0x04C9;
        public const int WM_MAXIMIZE = 0x04CA;
        public EXEForm()
        {
            // Must run before the panels are built, because ComputerInfo reads InstFilePath
            // locations in its constructor.
            InstClassLibrary.InstFilePath.Init();
            ProjectInfo_Panel = new ElvoZa.ProjectInfo.ProjectInfo();
            ComputerInfo_Panel = new ElvoZa.ProjectInfo.ComputerInfo();
            // InitializeComponent must run before SetUI, which sizes the panels from panel_Output
            // and adds them to it.
            InitializeComponent();
            SetUI();
            InstWorkflow IWF = null;
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            // Runs on a pool thread. Any exception from the InstWorkflow constructor ends up in
            // args.Error of the completed handler.
            backgroundWorker.DoWork += (sender, args) =>
            {
                timer_Inst.Start();
                AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "EXEForm",
                    "----------------------------------------------------", false, "");
                AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "EXEForm",
                    "INST Start------------------------------------------", false, "");
                // ReportProgress is the callback given to the workflow. Each call raises
                // ProgressChanged back on the thread that started the worker, so PrintOutput can
                // touch controls.
                IWF = new InstWorkflow(backgroundWorker.ReportProgress);
            };
            backgroundWorker.RunWorkerCompleted += (sender, args) =>
            {
                PrintOutput();
                PrintOutputLog();
                // The process exit code is 1 when InstResult is true and 0 otherwise. IWF stays null
                // when its constructor threw; the exception is then logged as an error.
                if (args.Error == null && IWF.InstResult)
                {
                    AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "EXEForm",
                        "INST Completed--------------------------------------", false, "");
                    AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "EXEForm",
                        "----------------------------------------------------", false, "");

                    Environment.Exit(1);
                }
                else
                {
                    if (args.Error != null)
                        AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "EXEForm",
                            "Exception. Message : " + args.Error.Message, false, "");
                    AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "EXEForm",
                        "INST Error--------------------------------------", false, "");
                    Environment.Exit(0);
                }
                timer_Inst.Stop();
                Process.GetCurrentProcess().Kill();//To make sure the Exception window closed, use process to kill all the EXE process
                Thread.Sleep(600000);
            };
            backgroundWorker.RunWorkerAsync();
        }

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            PrintOutput();
        }

        /// <summary>
        /// Applies the pending state from HighLightControl. New labels are handed over first, and
        /// then any highlight request is applied on top.
        /// </summary>
        public void PrintOutput()
        {
            AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "PrintOutput", "List " +
                HighLightControl.InstallList.LabelList.Count, false, "");

            // Labels are passed to the panel only when some are waiting; ReSetAll follows straight
            // after.
            if (HighLightControl.InstallList.LabelList.Count != 0)
            {
                InstallList_Panel.AddList(HighLightControl.InstallList.LabelList);
                InstallList_Panel.ReSetAll();

                AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "PrintOutput",
                    "Put List ", false, "");


                // Emptying the shared list after passing it on means the next call passes only
                // labels added since.
                HighLightControl.InstallList.LabelList.Clear();
            }

            if (HighLightControl.HighLightFlag)
            {
                AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "PrintOutput",
                    "HighLight : " + HighLightControl.Stage, false, "");

                // The flag is consumed here, so a request is applied once even if PrintOutput runs
                // again before the next HighLight call.
                HighLightControl.HighLightFlag = false;
                InstallList_Panel.ReSetAll();
                // Stage 0, as set by HighLightControl.Reset, leaves every label in its reset
                // state.
                if (HighLightControl.Stage != 0)
                {
                    InstallList_Panel.SetHighLight(HighLightControl.Stage);
                }

            }
        }

        private void timer_Inst_Tick(object sender, EventArgs e)
        {
            // Each tick appends the current CommonFunc.LogMsg to the output label. The completed
            // handler appends it once more before exiting.
            PrintOutputLog();
        }

        private void PrintOutputLog()
        {
            label_Output.Text += AsInstCommomLibrary.CommonFunc.LogMsg;
        }

        [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_SYSCOMMAND:
                    int command = ((int)m.WParam);
                    // Only a minimize system command is rewritten, into maximize, so the window
                    // cannot be minimized through WM_SYSCOMMAND. Other commands pass through
                    // unchanged.
                    if (command == SC_MINIMIZE)
                    {
                        m.WParam = new IntPtr(SC_MAXIMIZE);
                    }
                    break;
                // These two messages are rewritten into system commands. Because the switch has
                // already chosen this case, a rewritten minimize reaches the base handler as
                // SC_MINIMIZE and is not turned into maximize.
                case WM_MINIMIZE:
                    m.Msg = WM_SYSCOMMAND;
                    m.WParam = new IntPtr(SC_MINIMIZE);
                    break;
                case WM_MAXIMIZE:
                    m.Msg = WM_SYSCOMMAND;
                    m.WParam = new IntPtr(SC_MAXIMIZE);
                    break;
            }
            base.WndProc(ref m);
        }

        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "Form_Closed",
                    "Form_Closed-----------------------------------------", false, "");
            AsInstCommomLibrary.CommonFunc.ShowLogMsg("EXEForm", "Form_Closed",
                "----------------------------------------------------", false, "");
        }

        private void SetUI()
        {
            // Layout: the project panel spans the top, 130 pixels high. Below it, from left to
            // right, sit the computer panel, the install list and Installing_Panel. With the
            // designer's 863-pixel output panel, each lower panel is 863 - 130 = 733 high.
            ProjectInfo_Panel.Height = 130;
            ComputerInfo_Panel.Height = (panel_Output.Height - ProjectInfo_Panel.Height);
            InstallList_Panel.Height = (panel_Output.Height - ProjectInfo_Panel.Height);
            Installing_Panel.Height = (panel_Output.Height - ProjectInfo_Panel.Height);
            // Installing_Panel takes the width left over after the two left panels, minus a
            // 10-pixel margin. With the designer's 942-pixel output panel and the 400-pixel
            // computer panel, that is 942 - 400 - list width - 10.
            Installing_Panel.Width = (panel_Output.Width - ComputerInfo_Panel.Width - InstallList_Panel.Width - 10);


            ComputerInfo_Panel.AutoScroll = true;
            Installing_Panel.VerticalScroll.Value = Installing_Panel.VerticalScroll.Maximum;
            Installing_Panel.VerticalScroll.Value = Installing_Panel.VerticalScroll.Maximum;

            InstallList_Panel.VerticalScroll.Value = InstallList_Panel.VerticalScroll.Maximum;
            InstallList_Panel.VerticalScroll.Value = InstallList_Panel.VerticalScroll.Maximum;

            ComputerInfo_Panel.VerticalScroll.Value = 0;
            ComputerInfo_Panel.HorizontalScroll.Value = ComputerInfo_Panel.HorizontalScroll.Maximum;
            ProjectInfo_Panel.Location = new System.Drawing.Point(0, 0);
            // Each x position is the sum of the widths of the panels to its left, so a change to
            // any panel's width must be matched here.
            InstallList_Panel.Location = new System.Drawing.Point(ComputerInfo_Panel.Width, ProjectInfo_Panel.Height);
            Installing_Panel.Location = new System.Drawing.Point(ComputerInfo_Panel.Width + InstallList_Panel.Width, ProjectInfo_Panel.Height);
            ComputerInfo_Panel.Location = new System.Drawing.Point(0, ProjectInfo_Panel.Height);



            // Installing_Panel is already a child of panel_Output through the designer; only the
            // three code-built panels are added here.
            panel_Output.Controls.Add(InstallList_Panel);
            panel_Output.Controls.Add(ProjectInfo_Panel);
            panel_Output.Controls.Add(ComputerInfo_Panel);
        }

        /// <summary>
        /// Keeps the lower panels filling the height under the project panel, and makes the project
        /// panel as wide as the output panel. The width here is computed without SetUI's 10-pixel
        /// margin.
        /// </summary>
        private void panel_Output_Resize(object sender, EventArgs e)
        {
            ComputerInfo_Panel.Height = (panel_Output.Height - ProjectInfo_Panel.Height);
            InstallList_Panel.Height = (panel_Output.Height - ProjectInfo_Panel.Height);
            Installing_Panel.Height = (panel_Output.Height - ProjectInfo_Panel.Height);
            Installing_Panel.Width = (panel_Output.Width - InstallList_Panel.Width - ComputerInfo_Panel.Width);
            ProjectInfo_Panel.Width = (panel_Output.Width);
        }
    }
}

/*
 * Shows HighLightLabel controls in a top-down flow panel and highlights the one for a given stage.
 * AddList fills the panel, SetHighLight marks one label and scrolls to it, and ReSetAll returns
 * every label to normal.
 */
using AsInstCommomLibrary;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ElvoZa.HighLightInstallItem
{
    public partial class InstallListPanel : UserControl
    {
        public InstallListPanel()
        {
            InitializeComponent();
        }

        internal void SetHighLight(int stage)
        {
            // The cast requires the inner panel to hold only HighLightLabel controls.
            foreach (HighLightLabel label in InstallList_Panel.Controls)
            {
                if (label.Stage == stage)
                {
                    CommonFunc.ShowLogMsg("InstallListPanel", "SetHighLight", "stage : " + stage, false, "");
                    label.SetHighLightMod();
                    // Update repaints at once; only the first label with a matching stage is
                    // highlighted, then scrolled to the top of the view.
                    label.Update();
                    AutoScrollPosition = new System.Drawing.Point(0, label.Location.Y);
                    return;
                }
            }
        }

        internal void ReSetAll()
        {
            foreach (HighLightLabel label in InstallList_Panel.Controls)
            {
                label.SetNomalMod();
                label.Update();
            }
        }


        internal void AddList(List<HighLightLabel> installList)
        {
            for (int i = 0; i < installList.Count; ++i)
            {
                InstallList_Panel.Controls.Add(installList[i]);

                // Stops before the first null, so for [a, b, null, c] only a and b are added.
                if (1 + i >= installList.Count || installList[1 + i] == null)
                {
                    break;
                }
            }

            InstallList_Panel.Update();
        }
    }
}

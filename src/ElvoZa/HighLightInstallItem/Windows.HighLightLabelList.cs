/*
 * Shares install-list state between the workflow and the form. Static HighLightControl holds a
 * pending list of labels and the stage to highlight. EXEForm.PrintOutput reads both, hands the
 * labels to its list panel and then empties the list. HighLightLabel is a single-label control
 * that carries its stage number and switches between two color modes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ElvoZa.HighLightInstallItem
{
    public class HighLightControl
    {
        /// <summary>
        /// Pending labels only: PrintOutput empties this list after passing it on, so each call
        /// passes just the labels added since the last call.
        /// </summary>
        static public HighLightLabelList InstallList = new HighLightLabelList();

        static public bool HighLightFlag = false;
        static public int Stage = 0;

        /// <summary>
        /// Only marks a request. The next PrintOutput clears the flag, resets every label and
        /// highlights this stage unless it is 0.
        /// </summary>
        static public void HighLight(int stage)
        {
            HighLightFlag = true;
            Stage = stage;
        }

        /// <summary>
        /// Setting the flag with stage 0 makes the next PrintOutput reset all labels and highlight
        /// none.
        /// </summary>
        static internal void Reset()
        {
            HighLightFlag = true;
            Stage = 0;
        }
    }

    public class HighLightLabelList
    {
        public List<HighLightLabel> LabelList = new List<HighLightLabel>();
    }


    public partial class HighLightLabel : UserControl
    {
        /// <summary>
        /// Set only by the two-argument constructor. A label made with the parameterless
        /// constructor keeps stage 0, which PrintOutput never highlights.
        /// </summary>
        public int Stage { get; private set; }

        public HighLightLabel()
        {
            InitializeComponent();
        }

        public HighLightLabel(string text, int stage)
        {
            InitializeComponent();
            this.Text_label.Text = text;
            this.Stage = stage;
        }

        internal void SetHighLightMod()
        {
            Text_label.ForeColor = Color.SteelBlue;
            this.BackColor = Color.White;
        }

        internal void SetNomalMod()
        {

            Text_label.ForeColor = System.Drawing.SystemColors.ControlText;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
        }
    }
}

namespace InstWorkflow
{
    partial class EXEForm
    {
        /// <summary>
        /// 设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EXEForm));
            this.timer_Inst = new System.Windows.Forms.Timer(this.components);
            this.label_Output = new System.Windows.Forms.Label();
            this.panel_Output = new System.Windows.Forms.Panel();
            this.Installing_Panel = new System.Windows.Forms.Panel();
            this.panel_Output.SuspendLayout();
            this.Installing_Panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer_Inst
            // 
            this.timer_Inst.Enabled = true;
            this.timer_Inst.Tick += new System.EventHandler(this.timer_Inst_Tick);
            // 
            // label_Output
            // 
            this.label_Output.AutoSize = true;
            this.label_Output.Font = new System.Drawing.Font("Calibri", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_Output.Location = new System.Drawing.Point(14, 9);
            this.label_Output.Name = "label_Output";
            this.label_Output.Size = new System.Drawing.Size(0, 29);
            this.label_Output.TabIndex = 0;
            // 
            // panel_Output
            // 
            this.panel_Output.AutoScroll = true;
            this.panel_Output.Controls.Add(this.Installing_Panel);
            this.panel_Output.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_Output.Location = new System.Drawing.Point(0, 0);
            this.panel_Output.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panel_Output.Name = "panel_Output";
            this.panel_Output.Size = new System.Drawing.Size(942, 863);
            this.panel_Output.TabIndex = 1;
            this.panel_Output.Resize += new System.EventHandler(this.panel_Output_Resize);
            // 
            // Installing_Panel
            // 
            this.Installing_Panel.AutoScroll = true;
            this.Installing_Panel.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.Installing_Panel.Controls.Add(this.label_Output);
            this.Installing_Panel.Location = new System.Drawing.Point(320, 167);
            this.Installing_Panel.Margin = new System.Windows.Forms.Padding(4);
            this.Installing_Panel.Name = "Installing_Panel";
            this.Installing_Panel.Size = new System.Drawing.Size(178, 83);
            this.Installing_Panel.TabIndex = 2;
            // 
            // EXEForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(942, 863);
            this.ControlBox = false;
            this.Controls.Add(this.panel_Output);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EXEForm";
            this.Text = "BRIVERIA Factory Installation Process";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_Closed);
            this.panel_Output.ResumeLayout(false);
            this.Installing_Panel.ResumeLayout(false);
            this.Installing_Panel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Timer timer_Inst;

        private System.Windows.Forms.Label label_Output;

        private System.Windows.Forms.Panel panel_Output;
        private System.Windows.Forms.Panel Installing_Panel;
    }
}

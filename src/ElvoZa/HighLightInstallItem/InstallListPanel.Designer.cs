namespace ElvoZa.HighLightInstallItem
{
    partial class InstallListPanel
    {
        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.FlowLayoutPanel InstallList_Panel;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            InstallList_Panel = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // InstallList_Panel
            // 
            this.InstallList_Panel.AutoSize = true;
            this.InstallList_Panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.InstallList_Panel.Location = new System.Drawing.Point(0, 0);
            this.InstallList_Panel.Margin = new System.Windows.Forms.Padding(5);
            this.InstallList_Panel.Name = "InstallList_Panel";
            this.InstallList_Panel.Size = new System.Drawing.Size(360, 100);
            this.InstallList_Panel.TabIndex = 0;
            // 
            // InstallListPanel
            // 
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.Controls.Add(this.InstallList_Panel);
            this.Name = "InstallListPanel";
            this.Size = new System.Drawing.Size(360, 105);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

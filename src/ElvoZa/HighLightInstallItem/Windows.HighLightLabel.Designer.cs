namespace ElvoZa.HighLightInstallItem
{
    partial class HighLightLabel
    {
        /// <summary> 
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受管理的資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        /// <summary> 
        /// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Text_label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Text_label
            // 
            this.Text_label.AutoSize = true;
            this.Text_label.Font = new System.Drawing.Font("Calibri", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Text_label.Location = new System.Drawing.Point(0, 0);
            this.Text_label.Name = "Text_label";
            this.Text_label.Size = new System.Drawing.Size(0, 35);
            this.Text_label.TabIndex = 0;
            // 
            // HighLightLabel
            // 
            this.AutoSize = true;
            this.Controls.Add(this.Text_label);
            this.Name = "HighLightLabel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label Text_label;
    }
}

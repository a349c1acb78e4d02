namespace CaldaVel.View.SynDoc
{
    partial class SynVersion
    {
        /// <summary>
        /// 必需的设计器变量。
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
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblContent = new System.Windows.Forms.Label();
            this.rbCloud = new System.Windows.Forms.RadioButton();
            this.rbLocal = new System.Windows.Forms.RadioButton();
            this.cbPublish = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblContent
            // 
            this.lblContent.Location = new System.Drawing.Point(20, 20);
            this.lblContent.Name = "lblContent";
            this.lblContent.Size = new System.Drawing.Size(360, 40);
            this.lblContent.TabIndex = 0;
            this.lblContent.Text = "本地与云端的幻灯片顺序不一致，请选择同步方式。";
            // 
            // rbCloud
            // 
            this.rbCloud.Checked = true;
            this.rbCloud.Location = new System.Drawing.Point(20, 64);
            this.rbCloud.Name = "rbCloud";
            this.rbCloud.Size = new System.Drawing.Size(360, 24);
            this.rbCloud.TabIndex = 1;
            this.rbCloud.TabStop = true;
            this.rbCloud.Text = "按云端顺序调整本地文稿";
            this.rbCloud.UseVisualStyleBackColor = true;
            // 
            // rbLocal
            // 
            this.rbLocal.Location = new System.Drawing.Point(20, 94);
            this.rbLocal.Name = "rbLocal";
            this.rbLocal.Size = new System.Drawing.Size(360, 24);
            this.rbLocal.TabIndex = 2;
            this.rbLocal.Text = "按本地顺序更新云端文稿";
            this.rbLocal.UseVisualStyleBackColor = true;
            this.rbLocal.CheckedChanged += new System.EventHandler(this.rbLocal_CheckedChanged);
            // 
            // cbPublish
            // 
            this.cbPublish.Enabled = false;
            this.cbPublish.Location = new System.Drawing.Point(40, 124);
            this.cbPublish.Name = "cbPublish";
            this.cbPublish.Size = new System.Drawing.Size(340, 24);
            this.cbPublish.TabIndex = 3;
            this.cbPublish.Text = "同步后发布文稿";
            this.cbPublish.UseVisualStyleBackColor = true;
            this.cbPublish.Visible = false;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(300, 164);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 30);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "同步";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(210, 164);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 30);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // SynVersion
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(400, 210);
            this.Controls.Add(this.lblContent);
            this.Controls.Add(this.rbCloud);
            this.Controls.Add(this.rbLocal);
            this.Controls.Add(this.cbPublish);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SynVersion";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "同步文稿";
            this.Load += new System.EventHandler(this.SynVersion_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblContent;
        private System.Windows.Forms.RadioButton rbCloud;
        private System.Windows.Forms.RadioButton rbLocal;
        private System.Windows.Forms.CheckBox cbPublish;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}

/*
 * Hosts the WPF update control in a borderless, centered WinForms window kept out of the taskbar,
 * passing itself to the control so the control can drag it. The client size is then rescaled
 * through CommonUtil.ResizeFormSize, and the host is stretched to fill the window.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace CaldaVel.View.Update
{
    public class UpdateForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private ElementHost elementHost1;
        private ucUpdate ucUpdate1;
        public UpdateForm()
        {
            this.InitializeComponent();
            var gp = this.CreateGraphics();
            this.ClientSize = CommonUtil.ResizeFormSize(gp, this.ClientSize);
            // The host's Dock is None, so it is sized by hand after the rescale; otherwise it
            // would keep its 550x375 designer size.
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.ucUpdate1 = new CaldaVel.View.Update.ucUpdate(this);
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.None;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(550, 375);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.ucUpdate1;
            // 
            // UpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(855, 463);
            this.Controls.Add(this.elementHost1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "更新";
            this.ResumeLayout(false);

        }
    }
}

/*
 * Hosts a WPF ucResource control inside a WinForms user control. An ElementHost docked to fill the
 * panel carries the control as its child, so the WPF content is resized together with the panel.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace CaldaVel.View.Resource
{
    public class ResourcePanel : UserControl
    {
        private IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost elementHost2;
        private ucResource ucResource1;

        public ResourcePanel()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.elementHost2 = new System.Windows.Forms.Integration.ElementHost();
            this.ucResource1 = new ucResource();
            this.SuspendLayout();
            // 
            // elementHost2
            // 
            this.elementHost2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost2.Location = new System.Drawing.Point(0, 0);
            this.elementHost2.Name = "elementHost2";
            this.elementHost2.Size = new System.Drawing.Size(150, 150);
            this.elementHost2.TabIndex = 1;
            this.elementHost2.Text = "elementHost2";
            this.elementHost2.Child = this.ucResource1;
            // 
            // ResourcePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost2);
            this.Name = "ResourcePanel";
            this.ResumeLayout(false);

        }
    }
}

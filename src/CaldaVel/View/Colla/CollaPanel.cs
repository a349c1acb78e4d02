/*
 * Wraps the WPF ucColla control in a WinForms UserControl so that it can be placed where WinForms
 * controls are expected. InitializeComponent creates an ElementHost docked to fill the panel and
 * sets ucColla as its child.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CaldaVel.View.Colla
{
    public class CollaPanel : UserControl
    {
        public CollaPanel()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.ucColla1 = new CaldaVel.View.Colla.ucColla();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(263, 263);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.ucColla1;
            // 
            // CollaPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost1);
            this.Name = "CollaPanel";
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private View.Colla.ucColla ucColla1;

    }
}

/*
 * Shows a borderless, centred WinForms dialog that hosts the WPF ucReviewDoc through an
 * ElementHost and passes itself to that control as its parent form. After the designer setup, the
 * constructor rescales the client area with CommonUtil.ResizeFormSize.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CaldaVel.View.ReviewDoc
{
    public class ReviewDoc : CXForm
    {
        private IContainer components = null;

        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private ucReviewDoc ucReviewDoc1;

        //构造函数
        public ReviewDoc()
        {
            InitializeComponent();
            Graphics g = this.CreateGraphics();
            this.ClientSize = CommonUtil.ResizeFormSize(g, this.ClientSize);

            // The host is not docked, so it must be sized by hand after the resize; with no
            // border, Width and Height match the client area.
            elementHost1.Width = this.Width - 1;
            elementHost1.Height = this.Height - 1;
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
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.ucReviewDoc1 = new CaldaVel.View.ReviewDoc.ucReviewDoc(this);
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(200, 100);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.ucReviewDoc1;
            // 
            // ReviewDoc
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1120, 860);
            this.Controls.Add(this.elementHost1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReviewDoc";
            this.Text = "ReviewDoc";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

        }
    }
}

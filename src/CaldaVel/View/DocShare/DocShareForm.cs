/*
 * Hosts the WPF ucDocShare control in a borderless WinForms dialog and turns the control's yes/no
 * signal into the dialog's result before closing.
 */
using System.Drawing;
using System.Windows.Forms;
using CaldaVel.Entity;

namespace CaldaVel.View.DocShare {
    public partial class DocShareForm : CXForm {
        public DocShareForm() {
            InitializeComponent();
            Graphics graphic = this.CreateGraphics();
            this.ClientSize = Utils.CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            // The host is kept one pixel smaller than the resized form in width and height.
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
            ucDocShare control = new ucDocShare(this);
            control.setFormButtonFlag += frm_setFormButtonFlag;
            elementHost1.Child = control;
        }

        /// <summary>
        /// A null flag leaves DialogResult untouched, and the form closes in every case.
        /// </summary>
        public void frm_setFormButtonFlag(bool? flag) {
            if (flag == true) {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            } else if(flag == false){
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
            this.Close();
        }
    }
}

/*
 * Dialog that hosts the WPF space-invitation control in an ElementHost and turns the control's
 * button callback into a DialogResult for ShowDialog.
 */
using System.Drawing;
using System.Windows.Forms;
using CaldaVel.Entity;
using CaldaVel.Utils;

namespace CaldaVel.View.CXMessage
{
    /// <summary>
    /// 空间邀请消息：加入返回 DialogResult.OK，关闭返回 DialogResult.Cancel
    /// </summary>
    public partial class CXSpaceMessage : CXForm
    {
        /// <param name="cXUser">邀请加入的空间（invitee 为邀请人）</param>
        public CXSpaceMessage(CXUser cXUser)
        {
            InitializeComponent();
            Graphics graphic = this.CreateGraphics();
            // The client size is recomputed by CommonUtil.ResizeFormSize from this form's
            // Graphics, and the host is then sized one pixel smaller than the form in each
            // direction.
            this.ClientSize = CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
            ucCXSpaceMessage control = new ucCXSpaceMessage(cXUser);
            // The WPF control reports its button through this event, and the handler both sets the
            // result and closes the form.
            control.setFormButtonFlag += frm_setFormButtonFlag;
            elementHost1.Child = control;
        }

        public void frm_setFormButtonFlag(bool? flag)
        {
            // A null flag closes without setting DialogResult; WinForms then returns Cancel from
            // ShowDialog, the same as the close button.
            if (flag == true)
            {
                this.DialogResult = DialogResult.OK;
            }
            else if (flag == false)
            {
                this.DialogResult = DialogResult.Cancel;
            }
            this.Close();
        }
    }
}

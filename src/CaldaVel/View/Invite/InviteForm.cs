/*
 * Borderless dialog that adjusts its client size through CommonUtil.ResizeFormSize, sizes the
 * ElementHost one pixel smaller than the form, then hosts a ucInvite that is given this form.
 */
using System.Drawing;
using CaldaVel.Utils;

namespace CaldaVel.View.Invite
{
    /// <summary>
    /// 添加文稿成员窗体（个人空间）
    /// </summary>
    public partial class InviteForm : CXForm
    {
        public InviteForm()
        {
            InitializeComponent();
            Graphics graphic = this.CreateGraphics();
            this.ClientSize = CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
            elementHost1.Child = new ucInvite(this);
        }
    }
}

/*
 * Borderless login dialog that adjusts its client size through CommonUtil.ResizeFormSize, fits the
 * ElementHost one pixel inside the form, then hosts a ucLogin given this form.
 */
using System.Drawing;
using CaldaVel.Utils;

namespace CaldaVel.View.Login
{
    /// <summary>
    /// 登录窗体：登录成功后由 ucLogin 关闭，结果见 UserUtil.IsLogin
    /// </summary>
    public partial class LoginForm : CXForm
    {
        public LoginForm()
        {
            InitializeComponent();
            // The Graphics object is disposed as soon as the new size is computed.
            using (Graphics graphic = this.CreateGraphics())
                this.ClientSize = CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
            ucLogin control = new ucLogin(this);
            elementHost1.Child = control;
        }
    }
}

/*
 * Message box whose WPF content, ucCXMessage, reports the user's choice through the
 * setFormButtonFlag event. The handler maps that choice to DialogResult and closes the form. The
 * form is scaled for the display, and when closeTime is positive it closes itself on a timer.
 */
using System.Drawing;
using System.Windows.Forms;
using CaldaVel.Utils;

namespace CaldaVel.View.CXMessage
{
    /// <summary>
    /// 彩漩消息框：确定返回 DialogResult.OK，取消或关闭返回 DialogResult.Cancel
    /// </summary>
    public partial class CXMessage : CXForm
    {
        /// <param name="msgType">消息类型（信息、成功、警告、错误）</param>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        /// <param name="hasCancel">是否显示取消按钮</param>
        /// <param name="buttonContent">确定按钮文字</param>
        /// <param name="closeTime">自动关闭的毫秒数，0 不自动关闭</param>
        /// <param name="buttonCancelContent">取消按钮文字</param>
        public CXMessage(EMessageType msgType, string title, string content, bool hasCancel = false,
            string buttonContent = "确定", int closeTime = 0, string buttonCancelContent = "取消")
        {
            InitializeComponent();
            using (Graphics graphic = this.CreateGraphics())
                this.ClientSize = CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
            // The control receives this form together with the texts and the cancel flag.
            ucCXMessage control = new ucCXMessage(this, msgType, title, content, hasCancel, buttonContent, buttonCancelContent);
            control.setFormButtonFlag += frm_setFormButtonFlag;
            elementHost1.Child = control;

            // When closeTime is zero or negative, no timer is set up and the form stays open until
            // the user acts.
            if (closeTime > 0)
            {
                closeTimer.Interval = closeTime;
                closeTimer.Tick += (s, e) =>
                {
                    closeTimer.Stop();
                    this.Close();
                };
                // The countdown starts on Shown, not here, so the time counts from when the form
                // becomes visible.
                this.Shown += (s, e) => closeTimer.Start();
            }
        }

        /// <summary>
        /// true gives OK and false gives Cancel. null leaves DialogResult unchanged, and the form
        /// still closes.
        /// </summary>
        public void frm_setFormButtonFlag(bool? flag)
        {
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

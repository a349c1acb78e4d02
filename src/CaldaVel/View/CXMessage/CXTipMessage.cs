/*
 * Top-most tip bar hosting ucCXTipMessage, success type by default. It is centred horizontally
 * near the top of the primary working area and closes itself on a timer once it has been shown.
 */
using System.Drawing;
using System.Windows.Forms;
using CaldaVel.Utils;

namespace CaldaVel.View.CXMessage
{
    /// <summary>
    /// 提示条：显示在屏幕上方，经过指定毫秒后自行关闭
    /// </summary>
    public partial class CXTipMessage : CXForm
    {
        /// <param name="msg">提示内容</param>
        /// <param name="msgType">提示类型</param>
        /// <param name="closeTime">自动关闭的毫秒数</param>
        public CXTipMessage(string msg, EMessageType msgType = EMessageType.success, int closeTime = 3000)
        {
            InitializeComponent();
            using (Graphics graphic = this.CreateGraphics())
                this.ClientSize = CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
            elementHost1.Child = new ucCXTipMessage(msg, msgType);

            //屏幕上方居中
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // Example: a working area of 1920×1040 at (0,0) and a form 480 wide give x =
            // (1920−480)/2 = 720 and y = 130.
            this.Location = new Point(area.Left + (area.Width - this.Width) / 2, area.Top + area.Height / 8);

            // A closeTime of zero or less falls back to 3000 ms, since the Timer needs a positive
            // interval.
            closeTimer.Interval = closeTime > 0 ? closeTime : 3000;
            closeTimer.Tick += (s, e) =>
            {
                closeTimer.Stop();
                this.Close();
            };
            this.Shown += (s, e) => closeTimer.Start();
        }
    }
}

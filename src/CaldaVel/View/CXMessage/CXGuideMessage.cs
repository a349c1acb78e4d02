/*
 * Builds the guide dialog. The designer client size is scaled for the display, the WPF host is
 * made one pixel smaller than the form, and the host shows a ucGuideMessage that handles the
 * button and the result.
 */
using System.Drawing;
using CaldaVel.Utils;

namespace CaldaVel.View.CXMessage
{
    /// <summary>
    /// 引导消息（登录、上传）：按钮的处理与结果（CXRibbon.CXMsgDialogResult）由 ucGuideMessage 完成
    /// </summary>
    public partial class CXGuideMessage : CXForm
    {
        /// <param name="btnContent">按钮文字（“登录”或“上传”）</param>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        public CXGuideMessage(string btnContent, string title, string content)
        {
            InitializeComponent();
            using (Graphics graphic = this.CreateGraphics())
                this.ClientSize = CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
            elementHost1.Child = new ucGuideMessage(btnContent, title, content);
        }
    }
}

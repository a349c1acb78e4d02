/*
 * Borderless form that hosts the WPF ucSyncDoc. Its client size is scaled through
 * CommonUtil.ResizeFormSize, and the control is given this form so it can call ResizeForm.
 */
using System.Drawing;
using CaldaVel.Utils;

namespace CaldaVel.View.SynDoc
{
    /// <summary>
    /// 同步文稿窗体
    /// </summary>
    public partial class SyncDoc : CXForm
    {
        public SyncDoc()
        {
            InitializeComponent();
            using (Graphics graphic = this.CreateGraphics())
                this.ClientSize = CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            ResizeForm();
            ucSyncDoc control = new ucSyncDoc(this);
            elementHost1.Child = control;
        }

        /// <summary>
        /// 窗体尺寸改变后（查看详情），承载控件随之调整
        /// </summary>
        public void ResizeForm()
        {
            // The host is kept one pixel smaller than the form in each direction.
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
        }
    }
}

/*
 * Resizes the client area through CommonUtil.ResizeFormSize using the form's Graphics. It then
 * fills the form with an element host whose WPF child is a ucUpdateDoc that is given this form.
 */
using System.Drawing;
using CaldaVel.Utils;

namespace CaldaVel.View.UpdateDoc
{
    /// <summary>
    /// 更新文稿窗体：初始透明，ucUpdateDoc 加载完数据后显示
    /// </summary>
    public partial class UpdateDocForm : CXForm
    {
        public UpdateDocForm()
        {
            InitializeComponent();
            using (Graphics graphic = this.CreateGraphics())
                this.ClientSize = CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
            ucUpdateDoc control = new ucUpdateDoc(this);
            elementHost1.Child = control;
        }
    }
}

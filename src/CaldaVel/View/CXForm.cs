/*
 * Base for the add-in's dialogs: no border, icon, taskbar entry or maximize and minimize boxes,
 * opened centred on the screen.
 */
using System.Windows.Forms;

namespace CaldaVel.View
{
    /// <summary>
    /// 彩漩窗体基类：无边框、不显示图标、不在任务栏显示，屏幕居中
    /// （内容由 ElementHost 承载的 WPF 控件绘制，拖动由 CommonUtil.MoveForm 完成）
    /// </summary>
    public class CXForm : Form
    {
        public CXForm()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
        }
    }
}

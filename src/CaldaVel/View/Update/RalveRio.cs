using System.Windows.Forms;

namespace CaldaVel.View.Update
{
    /// <summary>
    /// 更新窗体基类：无边框、不显示图标、不在任务栏显示，屏幕居中
    /// </summary>
    public class RalveRio : Form
    {
        public RalveRio()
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

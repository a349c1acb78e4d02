/*
 * WinForms user control for the notice panel; InitializeComponent builds its content.
 */
using System.Windows.Forms;

namespace CaldaVel.View.Notice
{
    public partial class NoticePanel : UserControl
    {
        public NoticePanel()
        {
            InitializeComponent();
        }
    }
}

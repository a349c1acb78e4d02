/*
 * WinForms user control for the assigned members panel; InitializeComponent builds its content.
 */
using System.Windows.Forms;

namespace CaldaVel.View.Teamworker
{
    /// <summary>
    /// 指派成员列表面板
    /// </summary>
    public partial class TeamworkerListPanel : UserControl
    {
        public TeamworkerListPanel()
        {
            InitializeComponent();
        }
    }
}

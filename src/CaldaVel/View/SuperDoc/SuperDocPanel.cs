/*
 * WinForms user control for the personal cloud document panel; InitializeComponent builds it.
 */
using System.Windows.Forms;

namespace CaldaVel.View.SuperDoc
{
    /// <summary>
    /// 云文稿面板（个人空间）
    /// </summary>
    public partial class SuperDocPanel : UserControl
    {
        public SuperDocPanel()
        {
            InitializeComponent();
        }
    }
}

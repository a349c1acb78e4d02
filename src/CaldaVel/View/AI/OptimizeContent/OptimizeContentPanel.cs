/*
 * WinForms user control for the AI content optimization panel; InitializeComponent builds all its
 * content.
 */
using System.Windows.Forms;

namespace CaldaVel.View.AI.OptimizeContent
{
    /// <summary>
    /// AI优化内容面板
    /// </summary>
    public partial class OptimizeContentPanel : UserControl
    {
        public OptimizeContentPanel()
        {
            InitializeComponent();
        }
    }
}

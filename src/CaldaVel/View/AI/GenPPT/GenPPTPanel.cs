/*
 * WinForms user control for the AI slide generation panel; InitializeComponent builds all its
 * content.
 */
using System.Windows.Forms;

namespace CaldaVel.View.AI.GenPPT
{
    /// <summary>
    /// AI生成PPT面板
    /// </summary>
    public partial class GenPPTPanel : UserControl
    {
        public GenPPTPanel()
        {
            InitializeComponent();
        }
    }
}

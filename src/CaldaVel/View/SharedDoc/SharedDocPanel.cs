/*
 * Hosts the cloud document view and sets IsShared after the controls are built, so it lists
 * documents shared with the user.
 */
using System.Windows.Forms;

namespace CaldaVel.View.SharedDoc
{
    /// <summary>
    /// 共享给我的文稿面板
    /// </summary>
    public partial class SharedDocPanel : UserControl
    {
        public SharedDocPanel()
        {
            InitializeComponent();
            ucSuperDoc1.IsShared = true;
        }
    }
}

/*
 * Hosts the cloud document view and switches it to the team space right after its controls are
 * built.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using System.Windows.Forms;

namespace CaldaVel.View.SuperDoc
{
    /// <summary>
    /// 云文稿面板（团队空间）
    /// </summary>
    public partial class SpaceSuperDocPanel : UserControl
    {
        public SpaceSuperDocPanel()
        {
            InitializeComponent();
            ucSuperDoc1.SpaceType = ESpaceType.team;
        }
    }
}

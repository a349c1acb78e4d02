/*
 * Windows Forms control whose designer part hosts ucSlideVersion in an ElementHost.
 */
using System.Windows.Forms;

namespace CaldaVel.View.SlideVersion
{
    public partial class SlideVersionPanel : UserControl
    {
        public SlideVersionPanel()
        {
            InitializeComponent();
        }
    }
}

/*
 * Hosts the WPF ucMyDoc control filling a Windows Forms panel.
 */
using System.Windows.Forms;

namespace CaldaVel.View.MyDoc
{
    public partial class MyDocPanel : UserControl
    {
        public MyDocPanel()
        {
            InitializeComponent();
        }
    }
}

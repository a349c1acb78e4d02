/*
 * Shows an invitation prompt for a CXUser. Init places the text preset in XAML between the
 * invitee's name and the user's name, and loads the avatar from its URI string. The close and OK
 * buttons report false or true through setFormButtonFlag.
 */
using CaldaVel.Entity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CaldaVel.View.CXMessage
{
    /// <summary>
    /// ucCXSpaceMessage.xaml 的交互逻辑
    /// </summary>
    public partial class ucCXSpaceMessage : UserControl
    {
        public event ucCXMessage.setButtonFlag setFormButtonFlag;

        public ucCXSpaceMessage(CXUser cXUser)
        {
            InitializeComponent();

            Init(cXUser);
        }

        private void Init(CXUser cXUser)
        {
            tbContent.Text = cXUser.invitee.name + tbContent.Text + cXUser.name;
            img.Source = new BitmapImage(new System.Uri(cXUser.avatar));
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            setFormButtonFlag(false);
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            setFormButtonFlag(true);
        }
    }
}

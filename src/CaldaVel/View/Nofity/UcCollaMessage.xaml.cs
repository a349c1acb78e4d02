/*
 * WPF control holding two message lists, all messages and those addressed to the user, and
 * reloading both whenever it is loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.View.Nofity
{
    /// <summary>
    /// UcCollaMessage.xaml 的交互逻辑：协作消息（全部消息、@我的消息）
    /// </summary>
    public partial class UcCollaMessage : UserControl
    {
        public UcCollaMessage()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AllMessage.RefreshList();
            ToMeMessage.RefreshList();
        }
    }
}

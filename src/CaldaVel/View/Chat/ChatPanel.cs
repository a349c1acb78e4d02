/*
 * WinForms panel whose designer fills it with an ElementHost showing ucChat.
 */
using System.Windows.Forms;

namespace CaldaVel.View.Chat
{
    public partial class ChatPanel : UserControl
    {
        public ChatPanel()
        {
            InitializeComponent();
        }
    }
}

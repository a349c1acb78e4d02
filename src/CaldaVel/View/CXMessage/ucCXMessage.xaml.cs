/*
 * Builds the body of a message box hosted in a WinForms form. The constructor fills in the title,
 * text and button captions, shows one of four icons by message type, and hides Cancel unless asked
 * for. Each button reports the user's choice through setFormButtonFlag as true for OK, false for
 * Cancel or null for close. A mouse press anywhere on the control drags the host form.
 */
using CaldaVel.Utils;
using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.View.CXMessage
{
    /// <summary>
    /// ucCXMessage.xaml 的交互逻辑
    /// </summary>
    public partial class ucCXMessage : UserControl
    {
        public ucCXMessage()
        {
            InitializeComponent();
        }

        public delegate void setButtonFlag(bool? flag);
        /// <summary>
        /// Each button handler invokes this event directly, so a handler must be attached before
        /// the control can be clicked.
        /// </summary>
        public event setButtonFlag setFormButtonFlag;

        /// <summary>
        /// This is the host form passed to CommonUtil.MoveForm on mouse down; it stays null when
        /// the parameterless constructor is used.
        /// </summary>
        System.Windows.Forms.Form parent;

        public ucCXMessage(System.Windows.Forms.Form frm, EMessageType msgType, string title, string content, bool isCancel,
            string buttonContent, string buttonCancelContent)
        {
            InitializeComponent();
            parent = frm;
            tbTitle.Text = title;
            tbcontent.Text = content;
            btnOK.Content = buttonContent;
            btnCancel.Content = buttonCancelContent;
            // Any type other than error, success or warning falls through to the info icon.
            if (msgType == EMessageType.error)
            {
                svError.Visibility = Visibility.Visible;
            }
            else if (msgType==EMessageType.success)
            {
                svSuccess.Visibility = Visibility.Visible;

            }else if (msgType == EMessageType.warning)
            {
                svWarn.Visibility = Visibility.Visible;
            }else
            {
                svInfo.Visibility = Visibility.Visible;//默认信息性质的MessageBox
            }

            // Collapsed rather than Hidden, so the absent Cancel button also gives up its layout
            // space.
            if (! isCancel)
            {
                btnCancel.Visibility = Visibility.Collapsed;
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            setFormButtonFlag(false);

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            setFormButtonFlag(true);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            setFormButtonFlag(null);
        }

        private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CommonUtil.MoveForm(parent);
        }
    }
}

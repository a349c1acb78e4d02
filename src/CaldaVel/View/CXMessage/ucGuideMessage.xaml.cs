/*
 * Shows a guide prompt. Its OK button stores DialogResult.OK in the static
 * CXRibbon.CXMsgDialogResult, closes the window, and then runs a follow-up action chosen by the
 * button caption. The cancel and close buttons both store Cancel and close the window.
 */
using CaldaVel.Utils;
using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.View.CXMessage
{
    /// <summary>
    /// ucGuideMessage.xaml 的交互逻辑
    /// </summary>
    public partial class ucGuideMessage : UserControl
    {
        public ucGuideMessage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Holds the button caption so that btnOK_Click can choose its follow-up action; it stays
        /// null when the parameterless constructor is used.
        /// </summary>
        private string _btnContent;

        //程序化创建控件
        public ucGuideMessage(string btnContent, string title, string content)
        {
            InitializeComponent();
            _btnContent = btnContent;
            btnOK.Content = btnContent;
            tbTitle.Text = title;
            tbContent.Text = content;
        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            CXRibbon cXRibbon = new CXRibbon();
            // The steps run in order: the result is stored, the window is closed, and then the
            // caption picks the follow-up. A caption other than 登录 or 上传 just closes the window.
            CXRibbon.CXMsgDialogResult = System.Windows.Forms.DialogResult.OK;
            CommonUtil.CloseWindowForm();

            if (_btnContent.Equals("登录"))
            {
                cXRibbon.btnLogin_Click(null);
            }
            else if (_btnContent.Equals("上传"))
            {
                cXRibbon.NeedUpdateToCX(true);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CXRibbon.CXMsgDialogResult = System.Windows.Forms.DialogResult.Cancel;
            CommonUtil.CloseWindowForm();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CXRibbon.CXMsgDialogResult = System.Windows.Forms.DialogResult.Cancel;
            CommonUtil.CloseWindowForm();
        }
    }
}

/*
 * Shows a tinted tip strip with a message and a type icon. The constructor selects the icon canvas
 * and the background brush by message type. A left press on the border element closes the hosting
 * window through CommonUtil.
 */
using CaldaVel.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CaldaVel.View.CXMessage
{
    /// <summary>
    /// ucCXTipMessage.xaml 的交互逻辑
    /// </summary>
    public partial class ucCXTipMessage : UserControl
    {
        public ucCXTipMessage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Success is the default type. The warning brush here uses a different hex value from the
        /// warning brush in ucCXTipButtonMessage.
        /// </summary>
        public ucCXTipMessage(string msg,EMessageType msgType=EMessageType.success)
        {
            InitializeComponent();
            tb.Text = msg;
            if (msgType == EMessageType.success)
            {
                cvSuccess.Visibility = Visibility.Visible;
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#d9f0d7"));
            }else if (msgType == EMessageType.info)
            {
                cvInfo.Visibility = Visibility.Visible;
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c6e5f9"));

            }else if(msgType == EMessageType.warning)
            {
                cvWarning.Visibility = Visibility.Visible;
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f9eec8"));

            }else if (msgType == EMessageType.error)
            {
                cvError.Visibility = Visibility.Visible;
                this.Background= new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f7e1e3"));
            }
        }

        /// <summary>
        /// A preview event is raised on its way down to the pressed element, so this handler runs
        /// before the elements inside the border handle the press.
        /// </summary>
        private void bd_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CommonUtil.CloseWindowForm();
        }
    }
}

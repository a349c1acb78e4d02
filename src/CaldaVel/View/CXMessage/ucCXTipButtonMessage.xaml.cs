/*
 * Shows a tinted tip strip with a message, a type icon and an extra caption button. The
 * constructor picks the icon canvas and the background brush by message type. A left press on the
 * border element closes the hosting window through CommonUtil, and the caption button opens a
 * fixed web address through Process.Start.
 */
using CaldaVel.Utils;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CaldaVel.View.CXMessage
{
    /// <summary>
    /// ucCXTipButtonMessage.xaml 的交互逻辑
    /// </summary>
    public partial class ucCXTipButtonMessage : UserControl
    {
        public ucCXTipButtonMessage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// With the defaults, this is a warning tip captioned 补齐字体.
        /// </summary>
        public ucCXTipButtonMessage(EMessageType msgType = EMessageType.warning, string caption = "补齐字体", string msg=null)
        {
            InitializeComponent();
            tb.Text = msg;
            btnCaption.Content = caption;
            // A type outside these four branches leaves the icons and background as the XAML sets
            // them.
            if (msgType == EMessageType.success)
            {
                cvSuccess.Visibility = Visibility.Visible;
                // ColorConverter.ConvertFromString returns object, so the parsed hex string is
                // cast to Color before being wrapped in a brush.
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#d9f0d7"));
            }
            else if (msgType == EMessageType.info)
            {
                cvInfo.Visibility = Visibility.Visible;
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c6e5f9"));

            }
            else if (msgType == EMessageType.warning)
            {
                cvWarning.Visibility = Visibility.Visible;
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF7E8"));

            }
            else if (msgType == EMessageType.error)
            {
                cvError.Visibility = Visibility.Visible;
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f7e1e3"));
            }
        }

        private void bd_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CommonUtil.CloseWindowForm();
        }

        private void btnCaption_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://wiki.example/wiki/space/7198414806943039516?ccm_open_type=lark_wiki_spaceLink");

        }
    }
}

/*
 * WPF panel whose close button raises CloseForm for the hosting window to handle, and whose update
 * button opens the pricing page built from the CXPriceUrl setting.
 */
using CaldaVel.Entity;
using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.View.AI.Ver
{
    /// <summary>
    /// ucPersonalVer.xaml 的交互逻辑
    /// </summary>
    public partial class ucPersonalVer : UserControl
    {
        public delegate void closeForm();
        public event closeForm CloseForm;

        public ucPersonalVer()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseForm();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // "pricing/" is appended with no separator, so CXPriceUrl needs its trailing slash.
            System.Diagnostics.Process.Start(System.Configuration.ConfigurationManager.AppSettings["CXPriceUrl"] + "pricing/");
        }
    }
}

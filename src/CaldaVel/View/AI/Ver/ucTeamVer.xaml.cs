/*
 * WPF panel built like ucPersonalVer: closing raises CloseForm for the host, and updating opens
 * the CXPriceUrl setting plus "pricing/".
 */
namespace CaldaVel.View.AI.Ver
{
    using CaldaVel.Entity;
    using System.Windows;
    using System.Windows.Controls;
    

    /// <summary>
    /// ucTeamVer.xaml 的交互逻辑
    /// </summary>
    public partial class ucTeamVer : UserControl
    {
        public delegate void closeForm();
        public event closeForm CloseForm;

        public ucTeamVer()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseForm();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The URL string goes to Process.Start, which opens it with the shell's default
            // handler; CXPriceUrl must end with a slash.
            System.Diagnostics.Process.Start(System.Configuration.ConfigurationManager.AppSettings["CXPriceUrl"] + "pricing/");

        }

       
    }
}

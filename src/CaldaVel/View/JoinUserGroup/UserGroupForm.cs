/*
 * Form that shows a QR code for the user-group page.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using CaldaVel.Utils;

namespace CaldaVel.View.JoinUserGroup
{
    /// <summary>
    /// 加入用户社区：显示入群二维码
    /// </summary>
    public partial class UserGroupForm : Form
    {
        public UserGroupForm()
        {
            InitializeComponent();
        }

        private void UserGroupForm_Load(object sender, EventArgs e)
        {
            // "usergroup" is appended directly to the RegisterUrl setting with no separator added;
            // a missing setting leaves just "usergroup".
            string url = ConfigurationManager.AppSettings["RegisterUrl"] + "usergroup";
            pbCode.Image = QrCodeUtil.Create(url, 250);
        }
    }
}

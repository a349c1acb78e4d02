/*
 * Confirmation form for uploading a version; the choice is made only when the OK button is
 * clicked.
 */
using System;
using System.Windows.Forms;

namespace CaldaVel.View.SlideVersion
{
    /// <summary>
    /// 上传版本确认：上传并应用返回 DialogResult.OK，仅上传返回 DialogResult.Ignore，取消返回 DialogResult.Cancel
    /// </summary>
    public partial class VersionMessageForm : Form
    {
        public VersionMessageForm()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The checkbox is read once at click time; setting DialogResult before Close makes
            // ShowDialog return it.
            this.DialogResult = cbApply.Checked ? DialogResult.OK : DialogResult.Ignore;
            this.Close();
        }
    }
}

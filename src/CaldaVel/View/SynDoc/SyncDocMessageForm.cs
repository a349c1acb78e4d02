/*
 * Confirms overwriting the cloud doc with the local one. The publish checkbox appears only if the
 * doc is shared, and it decides between OK and Ignore.
 */
using System;
using System.Windows.Forms;
using CaldaVel.Utils;

namespace CaldaVel.View.SynDoc
{
    /// <summary>
    /// 覆盖云端确认：覆盖并发布返回 DialogResult.OK，仅覆盖返回 DialogResult.Ignore，取消返回 DialogResult.Cancel
    /// </summary>
    public partial class SyncDocMessageForm : Form
    {
        public SyncDocMessageForm()
        {
            InitializeComponent();
        }

        private async void SyncDocMessageForm_Load(object sender, EventArgs e)
        {
            //已分享的文稿可同步后发布
            cbPublish.Visible = await PPTUtil.CheckDocSharedStatus();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // A ticked box that is still hidden, for example before the shared check returns,
            // yields Ignore.
            this.DialogResult = cbPublish.Visible && cbPublish.Checked ? DialogResult.OK : DialogResult.Ignore;
            this.Close();
        }
    }
}

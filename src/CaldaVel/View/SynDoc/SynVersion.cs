/*
 * Asks how to resolve a slide-order mismatch and turns the choice into a DialogResult. The publish
 * option becomes visible only if the doc is shared, which is checked asynchronously on load. It is
 * enabled only while the local option is selected.
 */
using System;
using System.Windows.Forms;
using CaldaVel.Utils;

namespace CaldaVel.View.SynDoc
{
    /// <summary>
    /// 文稿顺序不一致时选择同步方式：
    /// 以云端顺序调整本地返回 DialogResult.Yes；以本地顺序更新云端并发布返回 DialogResult.OK，
    /// 不发布返回 DialogResult.Ignore；取消返回 DialogResult.Cancel
    /// </summary>
    public partial class SynVersion : Form
    {
        public SynVersion()
        {
            InitializeComponent();
        }

        private async void SynVersion_Load(object sender, EventArgs e)
        {
            //已分享的文稿可同步后发布
            cbPublish.Visible = await PPTUtil.CheckDocSharedStatus();
        }

        private void rbLocal_CheckedChanged(object sender, EventArgs e)
        {
            cbPublish.Enabled = rbLocal.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Choosing cloud order returns Yes whatever the checkbox says. Local order returns OK
            // only when the checkbox is both shown and ticked, and Ignore otherwise.
            if (rbCloud.Checked)
            {
                this.DialogResult = DialogResult.Yes;
            }
            else if (cbPublish.Visible && cbPublish.Checked)
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                this.DialogResult = DialogResult.Ignore;
            }
            this.Close();
        }
    }
}

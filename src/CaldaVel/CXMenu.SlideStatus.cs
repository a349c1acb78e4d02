/*
 * Marks the current slide's workflow status, records a like or question stance on it, and uploads
 * the active presentation for collaboration. Each click handler first runs CheckLoginAndUpdate,
 * which may show the login dialog or start a forced update. It then awaits IsValidPPT before
 * changing the ribbon. Status handlers set the status menu's label and icon, store the status
 * through ChangeSlideStatus, adjust the shared to-do counter in CommonUtil.CollaCnt when the slide
 * is assigned to the current user, and refresh the assigned-user display. UploadActivePresentation
 * rejects web-hosted, unsaved or oversized files before it sends a presentation that is not yet
 * collaborative to the server.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.Login;
using Microsoft.Office.Tools.Ribbon;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using PPT = Microsoft.Office.Interop.PowerPoint;
using Office = Microsoft.Office.Core;

namespace CaldaVel
{
    public partial class CXMenu
    {
        #region 上传文稿
        //上传当前文稿，成功或已是协作文稿时返回true
        private async Task<bool> UploadActivePresentation()
        {
            // The collaborative state is read before any check. At the end it decides whether an
            // upload is needed at all.
            PPT.Presentation presentation = PPTApp.App.ActivePresentation;
            bool isCXPresentation = PPTUtil.IsCXPresention(presentation);

            // A full name that begins with "http" means the file was opened from a web location
            // rather than a local path, so there is no local file to send.
            if (presentation.FullName.StartsWith("http"))
            {
                MessageBox.Show(PPTApp.Instance, "该文稿没有保存在本地，无法上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            // Unsaved edits would upload stale content, and an empty Path means the presentation
            // was never written to disk, so the user must save first.
            if (presentation.Saved == Office.MsoTriState.msoFalse || string.IsNullOrEmpty(presentation.Path))
            {
                MessageBox.Show(PPTApp.Instance, "请保存文稿后再上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            if (await FileUtil.IsMoreThanSizeLimit(presentation.FullName))
            {
                // The limit message holds a "#" placeholder, which is replaced with the user's
                // per-document megabyte limit. With a limit of 50, the "#" becomes "50".
                string strMsg = ConstUtil.SizeMoreThanLimitMsg.Replace("#", NetworkUtil.CurrentUser.maxPerDocSizeMB.ToString());
                MessageBox.Show(PPTApp.Instance, strMsg, "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            // A presentation already linked to the server skips the upload and falls through to
            // return true.
            if (!isCXPresentation)
            {
                try
                {
                    LoaderUtil.ShowLoadingForm();

                    string strFullPath;
                    // In the non-PowerPoint host, the file is copied into the temp folder under
                    // its own name, overwriting any earlier copy, and that copy is uploaded. In
                    // PowerPoint the original path is sent.
                    if (PPTApp.IsPowerPoint == false)
                    {
                        //将本地文件拷贝到临时文件夹
                        strFullPath = CommonUtil.TempPath + presentation.Name;
                        File.Copy(presentation.FullName, strFullPath, true);
                    }
                    else
                    {
                        strFullPath = presentation.FullName;
                    }

                    // AddDoc returns false on failure. Every branch below closes the loading form
                    // before showing its message box, so the form does not stay over the dialog.
                    bool uploaded = await PPTUtil.AddDoc(presentation, strFullPath, presentation.Name);
                    if (uploaded)
                    {
                        LoaderUtil.CloseLoadingForm();
                        // The assigned-user display is refreshed for the newly linked
                        // presentation. It is started without being awaited.
                        RefreshAssignUser("");
                        MessageBox.Show(PPTApp.Instance, "上传完成，邀请成员加入协作。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        // The superdoc pane is rebuilt for the active window only while its toggle
                        // is checked.
                        if (btnSuperDoc.Checked)
                        {
                            RefreshSuperDocPane(PPTApp.App.ActiveWindow.HWND);
                        }
                    }
                    else
                    {
                        LoaderUtil.CloseLoadingForm();
                        // On a failed upload, the presentation's pre-sign marks are cleared before
                        // the failure is reported.
                        PPTUtil.ClearPreSign(PPTApp.App.ActivePresentation);
                        MessageBox.Show(PPTApp.Instance, "上传失败，请重新上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return false;
                    }
                }
                catch (Exception)
                {
                    // Any exception, including a failed temp-file copy, also closes the loading
                    // form and reports the failure.
                    LoaderUtil.CloseLoadingForm();
                    MessageBox.Show(PPTApp.Instance, "上传失败，请重新上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region 页面状态
        //未登录时先登录，登录失败时取消按钮选中；需要强制升级时返回false
        private bool CheckLoginAndUpdate(object sender)
        {
            // When no one is logged in, the login dialog runs modally. Success enables the menus
            // and shows the account menu. Failure unchecks the clicked control, so the sender must
            // be a RibbonToggleButton.
            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    ChangeMenuEable(true);
                    mnuMyCX.Visible = true;
                }
                else
                {
                    ((RibbonToggleButton)sender).Checked = false;
                    return false;
                }
            }

            // NeedForceUpdate may save and close every presentation and end the host process. The
            // caller continues only when it returns false.
            return !NeedForceUpdate();
        }

        private async void btnStatusNone_Click(object sender, RibbonControlEventArgs e)
        {
            if (!CheckLoginAndUpdate(sender))
            {
                return;
            }
            if (!await IsValidPPT())
            {
                return;
            }

            // Every status handler follows the same order: ribbon label and icon, the status
            // stored as the enum member's name, then the to-do counter and the assigned-user
            // refresh.
            mnuStatus.Label = "无状态\n";
            mnuStatus.Image = Properties.Resources.status;
            ChangeSlideStatus(ESlideStatus.none.ToString());
            // The teamworker menu's Tag holds the assigned users as text. When it contains the
            // current user's id, this status counts as one more to-do item, so a counter of 2
            // becomes 3 and the button reads 待办(3).
            if (mnuTeamworker.Tag != null && mnuTeamworker.Tag.ToString().Contains(NetworkUtil.CurrentUser.id))
            {
                CommonUtil.CollaCnt++;
                btnColla.Label = "待办(" + CommonUtil.CollaCnt.ToString() + ")\n";
            }
            await RefreshAssignUser("");
        }

        private async void btnStatusTodo_Click(object sender, RibbonControlEventArgs e)
        {
            if (!CheckLoginAndUpdate(sender))
            {
                return;
            }
            if (!await IsValidPPT())
            {
                return;
            }

            mnuStatus.Label = "待处理\n";
            mnuStatus.Image = Properties.Resources.todo;
            ChangeSlideStatus(ESlideStatus.todo.ToString());
            if (mnuTeamworker.Tag != null && mnuTeamworker.Tag.ToString().Contains(NetworkUtil.CurrentUser.id))
            {
                CommonUtil.CollaCnt++;
                btnColla.Label = "待办(" + CommonUtil.CollaCnt.ToString() + ")\n";
            }
            await RefreshAssignUser("");
        }

        private async void btnStatusDoing_Click(object sender, RibbonControlEventArgs e)
        {
            if (!CheckLoginAndUpdate(sender))
            {
                return;
            }
            if (!await IsValidPPT())
            {
                return;
            }

            mnuStatus.Label = "进行中\n";
            mnuStatus.Image = Properties.Resources.doing;
            ChangeSlideStatus(ESlideStatus.doing.ToString());
            if (mnuTeamworker.Tag != null && mnuTeamworker.Tag.ToString().Contains(NetworkUtil.CurrentUser.id))
            {
                CommonUtil.CollaCnt++;
                btnColla.Label = "待办(" + CommonUtil.CollaCnt.ToString() + ")\n";
            }
            await RefreshAssignUser("");
        }

        private async void btnStatusDone_Click(object sender, RibbonControlEventArgs e)
        {
            if (!CheckLoginAndUpdate(sender))
            {
                return;
            }
            if (!await IsValidPPT())
            {
                return;
            }

            mnuStatus.Label = "已完成\n";
            mnuStatus.Image = Properties.Resources.done;
            // Marking done removes one to-do item. A count of 1 drops to 0 and the label returns
            // to plain 待办. A count of 3 drops to 2 and the label reads 待办(2).
            ChangeSlideStatus(ESlideStatus.done.ToString());
            if (mnuTeamworker.Tag != null && mnuTeamworker.Tag.ToString().Contains(NetworkUtil.CurrentUser.id))
            {
                CommonUtil.CollaCnt--;
                if (CommonUtil.CollaCnt == 0)
                {
                    btnColla.Label = "待办\n";
                }
                else
                {
                    btnColla.Label = "待办(" + CommonUtil.CollaCnt.ToString() + ")\n";
                }
            }
            await RefreshAssignUser("");
        }
        #endregion

        #region 点赞与疑问
        private async void tbZan_Click(object sender, RibbonControlEventArgs e)
        {
            if (!CheckLoginAndUpdate(sender))
            {
                return;
            }
            // For an invalid presentation the toggle is reverted, so its checked state does not
            // show a stance that was never stored.
            if (!await IsValidPPT())
            {
                tbZan.Checked = false;
                return;
            }

            // The display button mirrors the toggle. Checking it first clears the existing stance
            // status and then adds this one. Unchecking removes it. The toggle's Tag supplies the
            // stance type passed to AddUserLike or DelUserLike.
            btnZan.Visible = tbZan.Checked;
            if (tbZan.Checked)
            {
                ClearLikeStatus();
                AddUserLike(tbZan.Tag.ToString());
            }
            else
            {
                DelUserLike(tbZan.Tag.ToString());
            }
            await RefreshAssignUser("");
        }

        private async void tbYi_Click(object sender, RibbonControlEventArgs e)
        {
            if (!CheckLoginAndUpdate(sender))
            {
                return;
            }
            if (!await IsValidPPT())
            {
                tbYi.Checked = false;
                return;
            }

            // Follows the same flow as the like toggle, for the question stance.
            btnYi.Visible = tbYi.Checked;
            if (tbYi.Checked)
            {
                ClearLikeStatus();
                AddUserLike(tbYi.Tag.ToString());
            }
            else
            {
                DelUserLike(tbYi.Tag.ToString());
            }
            await RefreshAssignUser("");
        }
        #endregion
    }
}

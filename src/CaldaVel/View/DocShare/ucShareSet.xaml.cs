/*
 * Share-settings panel inside a WinForms form (_parent), for the share _shareId. It shows the
 * share link, copies it, updates the share to the current branch, or turns sharing off. The
 * document and branch ids come from the active presentation's tags and feed both the logs and the
 * requests. The close button, and a successful close-share, close the parent form. Pressing the
 * mouse on the panel moves that form.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using Form = System.Windows.Forms.Form;

namespace CaldaVel.View.DocShare
{
    /// <summary>
    /// ucShareSet.xaml 的交互逻辑：文稿分享设置（分享链接、更新分享、关闭分享）
    /// </summary>
    public partial class ucShareSet : UserControl
    {
        private Form _parent;
        private string _shareId;

        public ucShareSet(string shareId, Form parent)
        {
            InitializeComponent();
            this._shareId = shareId;
            this._parent = parent;
            // The button follows the flag only at construction time; later changes to
            // CXRibbon._inviteEnabled do not reach an open panel.
            this.btnCloseShare.IsEnabled = CXRibbon._inviteEnabled;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // No separator is added before "share/", so the RegisterUrl setting must end with a
            // slash for the link to be well formed.
            tbLink.Text = ConfigurationManager.AppSettings["RegisterUrl"] + "share/" + _shareId;
        }

        /// <summary>
        /// 复制分享链接
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // The document id is used only for the log entry here.
            string docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            SqliteUtil.Instance.InsertLog(ERelationType.doc, "分享设置-复制链接按钮", docId, EActionType.click);
            Clipboard.SetDataObject(tbLink.Text);
            new CXTipMessage("复制成功。", EMessageType.success, 5000).Show(PPTApp.Instance);
        }

        /// <summary>
        /// 更新分享：分享内容更新为当前分支的最新内容
        /// </summary>
        private async void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            var pt = PPTApp.App.ActivePresentation;
            string docId = pt.Tags[ConstUtil.PPTKey];
            string branchId = pt.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.doc, "分享设置-更新分享按钮", docId, EActionType.click);
            btnUpdate.IsEnabled = false;
            try
            {
                // Two requests run in order: first the branch is fetched, then its updatedAt is
                // sent with the share id. A null branch or a null update result both end at the
                // error tip.
                var branch = await NetworkUtil.getBranchDetail(branchId);
                if (branch != null && branch.result != null)
                {
                    var response = await NetworkUtil.updateReleaseAsync(_shareId, branch.result.updatedAt);
                    if (response != null && response.result != null)
                    {
                        new CXTipMessage("分享已更新。", EMessageType.success, 5000).Show(PPTApp.Instance);
                        return;
                    }
                }
                new CXTipMessage("更新分享失败。", EMessageType.error, 5000).Show(PPTApp.Instance);
            }
            catch (Exception ex)
            {
                // An exception is only logged here; no tip is shown.
                SqliteUtil.Instance.InsertLog(ERelationType.doc, "更新文稿分享错误：" + ex.StackTrace, docId, EActionType.error);
            }
            finally
            {
                btnUpdate.IsEnabled = true;
            }
        }

        /// <summary>
        /// 关闭分享
        /// </summary>
        private async void btnCloseShare_Click(object sender, RoutedEventArgs e)
        {
            string docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            SqliteUtil.Instance.InsertLog(ERelationType.doc, "分享设置-关闭分享按钮", docId, EActionType.click);
            try
            {
                // Sharing is turned off by document id, not by _shareId. The form closes only when
                // a result comes back; a null result leaves the panel open with no tip.
                var response = await NetworkUtil.setShareAsync(docId, "no");
                if (response != null && response.result != null)
                {
                    new CXTipMessage("已关闭分享。", EMessageType.success, 5000).Show(PPTApp.Instance);
                    this._parent.Close();
                }
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.doc, "关闭文稿分享错误：" + ex.StackTrace, docId, EActionType.error);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this._parent.Close();
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // CommonUtil.MoveForm is given the parent form, so dragging anywhere on the panel
            // moves the whole window.
            CommonUtil.MoveForm(this._parent);
        }
    }
}

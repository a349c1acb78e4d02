/*
 * Uploads the active presentation, sets workflow status, assigns users and removes reactions for
 * the selected slides, and opens ribbon side panes. Most slide actions read a branch id from the
 * presentation Tags and map each selected slide to a server slide id with
 * PPTUtil.GetSlideIdByVerId. They skip slides that yield none and make one NetworkUtil call per
 * remaining slide. Account-bound handlers first pass a LoginForm gate and then NeedForceUpdate.
 * Panes are kept per window handle when PPTApp.IsPowerPoint is true and shared otherwise, and
 * ribbon buttons follow pane visibility.
 */
namespace CaldaVel
{
    using CaldaVel.Entity;
    using CaldaVel.Utils;
    using CaldaVel.View.Colla;
    using CaldaVel.View.Login;
    using CaldaVel.View.MyDoc;
    using CaldaVel.View.Notice;
    using CaldaVel.View.SuperDoc;
    using Microsoft.Office.Core;
    using Microsoft.Office.Tools.Ribbon;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using Task = System.Threading.Tasks.Task;

    public partial class CXMenu
    {
        /// <summary>
        /// Uploads the active presentation after confirmation. The checks run in order: a FullName
        /// starting with "http" is treated as an online file and refused, then an unsaved
        /// presentation or one with an empty Path is refused. Only then is the user asked, and only
        /// when PPTUtil.IsCXPresention did not already recognise the presentation; if it did, the
        /// method ends silently after the two checks.
        /// </summary>
        private async void NeedToCX()
        {
            var isValidDoc = false;
            var ppt = PPTApp.App.ActivePresentation;
            // Computed before the online and saved checks but only read after both pass.
            isValidDoc = PPTUtil.IsCXPresention(ppt);
            //是否为在线文件
            if (ppt.FullName.StartsWith("http"))
            {
                MessageBox.Show(PPTApp.Instance, "该文稿没有保存在本地，无法上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            //是否保存本地
            if (ppt.Saved == Microsoft.Office.Core.MsoTriState.msoFalse || string.IsNullOrEmpty(ppt.Path))
            {
                MessageBox.Show(PPTApp.Instance, "请保存文稿后再上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Short-circuit: the confirmation dialog is not shown at all for a recognised
            // presentation, and any answer other than OK leaves without uploading.
            if (!isValidDoc && MessageBox.Show(PPTApp.Instance, "是否要把当前文稿上传到彩漩？", "上传提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                try
                {
                    // The loading form is closed on every exit below, including the exception
                    // path, and before each message box is shown.
                    LoaderUtil.ShowLoadingForm();
                    // AddPPT is awaited, so the loader stays up for the whole upload; its bool
                    // picks the success or failure branch.
                    isValidDoc = await PPTUtil.AddPPT(ppt, ppt.FullName, ppt.Name);
                    if (isValidDoc)
                    {
                        LoaderUtil.CloseLoadingForm();
                        MessageBox.Show(PPTApp.Instance, "上传完成，邀请成员加入协作。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // After a successful upload the document list pane of the active window is
                        // refreshed, or created if that window has none yet.
                        RefreshAllDocPane(PPTApp.App.ActiveWindow.HWND);
                        return;
                    }
                    LoaderUtil.CloseLoadingForm();
                    // On failure the pre-sign on the presentation is cleared before the retry
                    // message.
                    PPTUtil.ClearPreSign(PPTApp.App.ActivePresentation);
                    MessageBox.Show(PPTApp.Instance, "上传失败，请重新上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;

                }
                catch (Exception)
                {
                    // Any exception from the upload is swallowed after closing the loader, so that
                    // path shows the user no message.
                    LoaderUtil.CloseLoadingForm();
                    return;
                }
            }

        }

        /// <summary>
        /// Uploads the active presentation with no prompt and no saved or online checks, returning
        /// AddPPT's result; on false the pre-sign is cleared via PPTUtil.ClearPreSign. Exceptions
        /// from AddPPT are not caught here and reach the awaiting caller, such as IsValidPPT.
        /// </summary>
        private async Task<bool> NeedUpdateToCX()
        {
            var isValidDoc = false;

            var rs = await PPTUtil.AddPPT(PPTApp.App.ActivePresentation, PPTApp.App.ActivePresentation.FullName, PPTApp.App.ActivePresentation.Name);
            if (!rs)
            {
                PPTUtil.ClearPreSign(PPTApp.App.ActivePresentation);
                isValidDoc = false;
            }
            else
            {
                isValidDoc = true;
            }
            return isValidDoc;
        }

        /// <summary>
        /// Sends status to the server for each selected slide. The branch id is read once from the
        /// Tags under ConstUtil.PPTBranchKey and shared by all calls; slides whose version id maps
        /// to no slide id are skipped. Example: three slides selected with one unmapped gives two
        /// modifySlideStatus calls.
        /// </summary>
        private void ChangeSlideStatus(string status)
        {
            string branchId = null;
            string sid = null;
            branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];

            foreach (Microsoft.Office.Interop.PowerPoint.Slide s in PPTApp.App.ActiveWindow.Selection.SlideRange)
            {
                sid = PPTUtil.GetSlideIdByVerId(s);
                if (!string.IsNullOrEmpty(sid))
                {
                    NetworkUtil.modifySlideStatus(branchId, sid, status);
                }
            }
        }
        /// <summary>
        /// Returns true at once for a recognised presentation; otherwise asks through a CXMessage
        /// dialog and uploads via NeedUpdateToCX. Only a Cancel result stops before the upload, so
        /// any other dialog result proceeds. False means cancelled or a failed upload.
        /// </summary>
        private async Task<bool> IsValidPPT()
        {
            bool isValidDoc = false;
            if (!PPTUtil.IsCXPresention())
            {
                var dlg = new View.CXMessage.CXMessage(EMessageType.info, "上传文稿", "将当前文稿上传到彩漩后开始协作。", true);
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    return false;
                }
                isValidDoc = await NeedUpdateToCX();
                if (!isValidDoc)
                {
                    return false;
                }
            }
            else
            {
                isValidDoc = true;
            }

            return isValidDoc;
        }

        /// <summary>
        /// Each status toggle follows one pattern: send the status for the selected slides, check
        /// only its own toggle, show its matching button, and copy its label and icon onto
        /// mnuStatus. The label text is read back by tbAssignUser_Click, so changing it changes
        /// that logic.
        /// </summary>
        private async void tbWzt_Click(object sender, RibbonControlEventArgs e)
        {
            ChangeSlideStatus(ConstUtil.NoStatus);
            tbWzt.Checked = true;
            btnWzt.Visible = true;
            tbDcl.Checked = false;
            tbJxz.Checked = false;
            tbYwc.Checked = false;
            mnuStatus.Label = "无状态\n";
            mnuStatus.Image = Properties.Resources.status;

        }

        private async void tbDcl_Click(object sender, RibbonControlEventArgs e)
        {
            ChangeSlideStatus(ConstUtil.Pending);
            tbWzt.Checked = false;
            tbDcl.Checked = true;
            btnDcl.Visible = true;
            tbJxz.Checked = false;
            tbYwc.Checked = false;
            mnuStatus.Label = "待处理\n";
            mnuStatus.Image = Properties.Resources.todo;
        }

        private async void tbJxz_Click(object sender, RibbonControlEventArgs e)
        {
            ChangeSlideStatus(ConstUtil.Processing);
            tbWzt.Checked = false;
            tbDcl.Checked = false;
            tbJxz.Checked = true;
            btnJxz.Visible = true;
            tbYwc.Checked = false;
            mnuStatus.Label = "进行中\n";
            mnuStatus.Image = Properties.Resources.doing;
        }

        private async void tbYwc_Click(object sender, RibbonControlEventArgs e)
        {
            // The finished label set below is the text tbAssignUser_Click searches for to leave
            // the to-do count unchanged.
            ChangeSlideStatus(ConstUtil.Finished);
            tbWzt.Checked = false;
            tbDcl.Checked = false;
            tbJxz.Checked = false;
            tbYwc.Checked = true;
            btnYwc.Visible = true;
            mnuStatus.Label = "已完成\n";
            mnuStatus.Image = Properties.Resources.done;
        }

        /// <summary>
        /// Removes all five reaction kinds from the selected slides, but only when more than one
        /// slide is selected; with a single slide it does nothing. Example: three selected, mapped
        /// slides produce fifteen delete calls, five DelUserLike passes of three slides each.
        /// </summary>
        private void ClearLikeStatus()
        {
            if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
            {
                DelUserLike(ConstUtil.Good);
                DelUserLike(ConstUtil.Applause);
                DelUserLike(ConstUtil.Celebrate);
                DelUserLike(ConstUtil.Like);
                DelUserLike(ConstUtil.Thinking);
            }
        }

        /// <summary>
        /// Assigns the clicked user to each selected slide, or removes the assignment when the
        /// clicked toggle has a non-null Tag. The value sent to assignSlideUser is the toggle's
        /// Name without its first two characters, so a Name shorter than two characters throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void tbAssignUser_Click(object sender, RibbonControlEventArgs e)
        {
            var btn = (RibbonToggleButton)sender;
            String sid;

            string branchId = null;
            branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];

            foreach (Microsoft.Office.Interop.PowerPoint.Slide s in PPTApp.App.ActiveWindow.Selection.SlideRange)
            {
                sid = PPTUtil.GetSlideIdByVerId(s);
                if (!string.IsNullOrEmpty(sid))
                {
                    if (btn.Tag != null)
                    {
                        NetworkUtil.delSlideAssignUser(branchId, sid);
                    }
                    else
                    {
                        NetworkUtil.assignSlideUser(branchId, sid, btn.Name.Substring(2));
                    }
                }


            }

            // The to-do counter changes in two independent steps: plus one when the clicked Id
            // contains the current user's id, minus one when the assignee held in
            // mnuTeamworker.Tag contains it, both skipped when the status label reads finished.
            // Example: count 2, moving from another user to the current user gives 3 and the label
            // 待办(3); current user to current user nets zero.
            if (btn.Id.Contains(NetworkUtil.CurrentUser.id) && !mnuStatus.Label.Contains("已完成"))
            {
                CommonUtil.CollaCnt += 1;
                btnColla.Label = "待办(" + CommonUtil.CollaCnt.ToString() + ")\n";
            }
            if (mnuTeamworker.Tag != null && mnuTeamworker.Tag.ToString().Contains(NetworkUtil.CurrentUser.id) && !mnuStatus.Label.Contains("已完成"))
            {
                CommonUtil.CollaCnt -= 1;

                // A zero count drops the number from the label; any other value, including a
                // negative one, is shown in parentheses.
                if (CommonUtil.CollaCnt == 0)
                {
                    btnColla.Label = "待办\n";

                }
                else
                {

                    btnColla.Label = "待办(" + CommonUtil.CollaCnt.ToString() + ")\n";
                }

            }
            // mnuTeamworker mirrors the assignment: after a removal it returns to the default
            // assign icon and label with a null Tag, otherwise it copies the clicked toggle's
            // image, label and Id. That Tag is read by the counter step on the next click, so it
            // must be written after that step.
            if (btn.Tag != null)
            {
                mnuTeamworker.Image = Properties.Resources.assign;
                mnuTeamworker.Label = "指派";
                mnuTeamworker.Tag = null;

            }
            else
            {
                mnuTeamworker.Image = btn.Image;
                mnuTeamworker.Label = btn.Label;
                mnuTeamworker.Tag = btn.Id;

            }
            // Every menu item is cast to RibbonToggleButton, so any other item type throws
            // InvalidCastException; all are unchecked first so only the clicked toggle ends up
            // checked.
            foreach (var c in mnuTeamworker.Items)
            {
                ((RibbonToggleButton)c).Checked = false;
            }
            btn.Checked = true;
        }

        /// <summary>
        /// Adds reaction likeValue to each selected slide that maps to a slide id; the result of
        /// addUserLikeAsync is not awaited, so the loop does not wait for the requests.
        /// </summary>
        private void AddUserLike(string likeValue)
        {
            string sid;
            foreach (Microsoft.Office.Interop.PowerPoint.Slide s in PPTApp.App.ActiveWindow.Selection.SlideRange)
            {
                sid = PPTUtil.GetSlideIdByVerId(s);
                if (!string.IsNullOrEmpty(sid))
                {
                    NetworkUtil.addUserLikeAsync(sid, likeValue);
                }
            }
        }

        /// <summary>
        /// Removes reaction likeValue the same way; ClearLikeStatus and the reaction-button
        /// handlers below all go through it.
        /// </summary>
        private void DelUserLike(string likeValue)
        {
            string sid;
            foreach (Microsoft.Office.Interop.PowerPoint.Slide s in PPTApp.App.ActiveWindow.Selection.SlideRange)
            {
                sid = PPTUtil.GetSlideIdByVerId(s);
                if (!string.IsNullOrEmpty(sid))
                {
                    NetworkUtil.delUserLikeAsync(sid, likeValue);
                }
            }
        }


        /// <summary>
        /// Sets _isValidDoc to whether the current user may work on the active presentation: true
        /// for its creator or a listed member, false when a server lookup returns null or a null
        /// result, or when the user is not a member. With no id under ConstUtil.PPTKey it returns
        /// without touching _isValidDoc, so the previous value stays.
        /// </summary>
        private async void IsValidDoc()
        {
            var ppt = PPTApp.App.ActivePresentation;
            var pptId = ppt.Tags[ConstUtil.PPTKey];

            if (string.IsNullOrEmpty(pptId))
            {
                return;
            }

            var response = await NetworkUtil.getDocDetail(pptId);
            if (response == null || response.result == null)
            {
                _isValidDoc = false;
                return;
            }

            if (!response.result.creatorId.Equals(NetworkUtil.CurrentUser.id))
            {
                var result = await NetworkUtil.getPPTMember(pptId);
                if (result == null || result.result == null)
                {
                    _isValidDoc = false;
                    return;
                }
                // Only existence of a matching userId matters, so duplicate member rows make no
                // difference.
                var user = result.result.Where(p => p.userId.Equals(NetworkUtil.CurrentUser.id)).FirstOrDefault();
                if (user == null)
                {
                    _isValidDoc = false;
                }
                else
                {
                    _isValidDoc = true;
                }
            }
            else
            {
                _isValidDoc = true;
            }
        }

        /// <summary>
        /// Passes the login gate and force-update check, starts the access check, then opens or
        /// refreshes the collaboration pane for the active window.
        /// </summary>
        private async void btnInvite_Click(object sender, RibbonControlEventArgs e)
        {
            // Login gate shared by the reaction handlers: after the modal LoginForm closes, a
            // successful login enables the menus and shows mnuMyCX, otherwise the handler stops.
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
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }

            // IsValidDoc is async void, so control comes back here at its first await and
            // RefreshCollaPane runs before _isValidDoc is updated for this click.
            IsValidDoc();

            RefreshCollaPane(PPTApp.App.ActiveWindow.HWND);

        }

        /// <summary>
        /// Removes the current reaction of this kind from the selected slides: hides the reaction
        /// button, unchecks its toggle and passes the toggle's Tag string as the reaction value.
        /// tbZan.Tag must be set, or ToString throws NullReferenceException.
        /// </summary>
        private void btnZan_Click(object sender, RibbonControlEventArgs e)
        {
            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                // Here a declined login also unchecks the sender, cast to RibbonToggleButton,
                // which the sibling handlers do not do.
                if (UserUtil.IsLogin)
                {
                    ChangeMenuEable(true);

                    mnuMyCX.Visible = true;

                }
                else
                {
                    ((RibbonToggleButton)sender).Checked = false;
                    return;
                }
            }
            if (NeedForceUpdate())
            {
                return;
            }
            btnZan.Visible = false;
            tbZan.Checked = false;
            DelUserLike(tbZan.Tag.ToString());
        }

        /// <summary>
        /// Same steps as btnZan_Click for the btnYi and tbYi pair.
        /// </summary>
        private void btnYi_Click(object sender, RibbonControlEventArgs e)
        {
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
                    return;
                }
            }
            if (NeedForceUpdate())
            {
                return;
            }
            btnYi.Visible = false;
            tbYi.Checked = false;
            DelUserLike(tbYi.Tag.ToString());
        }

        /// <summary>
        /// Same removal steps for the btnWa and tbWa pair, using tbWa.Tag as the reaction value.
        /// </summary>
        private void btnWa_Click(object sender, RibbonControlEventArgs e)
        {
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
                    return;
                }
            }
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
                    return;
                }
            }
            if (NeedForceUpdate())
            {
                return;
            }
            btnWa.Visible = false;
            tbWa.Checked = false;
            DelUserLike(tbWa.Tag.ToString());
        }

        /// <summary>
        /// Same removal steps for the btnZha and tbZha pair.
        /// </summary>
        private void btnZha_Click(object sender, RibbonControlEventArgs e)
        {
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
                    return;
                }
            }
            if (NeedForceUpdate())
            {
                return;
            }
            btnZha.Visible = false;
            tbZha.Checked = false;
            DelUserLike(tbZha.Tag.ToString());
        }

        /// <summary>
        /// Same removal steps for the btnBang and tbBang pair, using tbBang.Tag as the reaction
        /// value.
        /// </summary>
        private void btnBang_Click(object sender, RibbonControlEventArgs e)
        {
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
                    return;
                }
            }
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
                    return;
                }
            }
            if (NeedForceUpdate())
            {
                return;
            }
            btnBang.Visible = false;
            tbBang.Checked = false;
            DelUserLike(tbBang.Tag.ToString());
        }

        /// <summary>
        /// Opens or refreshes the notice pane for window HwndInt. In PowerPoint mode each window
        /// has its own pane in HwndNoticePaneDic; in the other mode one pane is shared, reused even
        /// for unregistered windows. Otherwise a new pane is created, docked right with docking
        /// locked, sized by CommonUtil.GetPanelWidth and registered. Add never meets a duplicate
        /// key, since a registered handle is caught by an earlier branch.
        /// </summary>
        private void RefreshNoticePane(Int32 HwndInt)
        {
            if (PPTApp.IsPowerPoint == true && HwndNoticePaneDic.ContainsKey(HwndInt))
            {
                // The field is pointed at this window's pane, and NoticeCustomPane_VisibleChanged
                // reads the field.
                NoticePane = HwndNoticePaneDic[HwndInt];
                // The pane's Control holds an ElementHost as its first child whose Child is the
                // ucNotice view; any other layout makes these casts throw.
                if (HwndNoticePaneDic.ContainsKey(HwndInt))
                {
                    ((ucNotice)((ElementHost)HwndNoticePaneDic[HwndInt].Control.Controls[0]).Child).Init();
                }
            }
            else if (PPTApp.IsPowerPoint == false && (NoticePane != null || HwndNoticePaneDic.ContainsKey(HwndInt)))
            {
                // 非 PowerPoint 时各窗口共用已有窗格：当前窗口未登记时沿用它
                if (HwndNoticePaneDic.ContainsKey(HwndInt))
                {
                    NoticePane = HwndNoticePaneDic[HwndInt];
                }
                ((ucNotice)((ElementHost)NoticePane.Control.Controls[0]).Child).Init();
            }
            else
            {
                var uc = new NoticePanel();
                // The pane content is a new NoticePanel; the title string is passed as given.
                NoticePane = Globals.ThisAddIn.CustomTaskPanes.Add(uc, "beltevio");
                NoticePane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                NoticePane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                NoticePane.Width = CommonUtil.GetPanelWidth();
                NoticePane.VisibleChanged += new EventHandler(NoticeCustomPane_VisibleChanged);
                HwndNoticePaneDic.Add(HwndInt, NoticePane);
            }
        }

        /// <summary>
        /// Same three-way logic as RefreshNoticePane for the collaboration pane, calling
        /// ucColla.Init on refresh and wiring CollaCustomPane_VisibleChanged on creation.
        /// </summary>
        private void RefreshCollaPane(Int32 HwndInt)
        {
            if (PPTApp.IsPowerPoint == true && HwndCollaPaneDic.ContainsKey(HwndInt))
            {
                CollaPane = HwndCollaPaneDic[HwndInt];
                if (HwndCollaPaneDic.ContainsKey(HwndInt))
                {
                    ((ucColla)((ElementHost)HwndCollaPaneDic[HwndInt].Control.Controls[0]).Child).Init();
                }
            }
            else if (PPTApp.IsPowerPoint == false && (CollaPane != null || HwndCollaPaneDic.ContainsKey(HwndInt)))
            {
                // 非 PowerPoint 时各窗口共用已有窗格：当前窗口未登记时沿用它
                if (HwndCollaPaneDic.ContainsKey(HwndInt))
                {
                    CollaPane = HwndCollaPaneDic[HwndInt];
                }
                ((ucColla)((ElementHost)CollaPane.Control.Controls[0]).Child).Init();
            }
            else
            {
                var uc = new CollaPanel();
                CollaPane = Globals.ThisAddIn.CustomTaskPanes.Add(uc, "beltevio");
                CollaPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                CollaPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                CollaPane.Width = CommonUtil.GetPanelWidth();
                CollaPane.VisibleChanged += new EventHandler(CollaCustomPane_VisibleChanged);
                HwndCollaPaneDic.Add(HwndInt, CollaPane);
            }
        }

        /// <summary>
        /// Same logic for the super-doc pane, except the shared-pane branch calls LoadDocList(0) on
        /// the view while the per-window branch calls Init.
        /// </summary>
        private void RefreshSuperDocPane(Int32 HwndInt)
        {

            if (PPTApp.IsPowerPoint == true && HwndSuperDocPaneDic.ContainsKey(HwndInt))
            {
                SuperDocPane = HwndSuperDocPaneDic[HwndInt];
                if (HwndSuperDocPaneDic.ContainsKey(HwndInt))
                {
                    ((ucSuperDoc)((ElementHost)HwndSuperDocPaneDic[HwndInt].Control.Controls[0]).Child).Init();
                }
            }
            else if (PPTApp.IsPowerPoint == false && (SuperDocPane != null || HwndSuperDocPaneDic.ContainsKey(HwndInt)))
            {
                // 非 PowerPoint 时各窗口共用已有窗格：当前窗口未登记时沿用它
                if (HwndSuperDocPaneDic.ContainsKey(HwndInt))
                {
                    SuperDocPane = HwndSuperDocPaneDic[HwndInt];
                }
                ((ucSuperDoc)((ElementHost)SuperDocPane.Control.Controls[0]).Child).LoadDocList(0);
            }
            else
            {
                var uc = new SuperDocPanel();
                SuperDocPane = Globals.ThisAddIn.CustomTaskPanes.Add(uc, "beltevio");
                SuperDocPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                SuperDocPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                SuperDocPane.Width = CommonUtil.GetPanelWidth();
                SuperDocPane.VisibleChanged += new EventHandler(SuperDocCustomPane_VisibleChanged);
                HwndSuperDocPaneDic.Add(HwndInt, SuperDocPane);
            }

        }
        /// <summary>
        /// Same logic for the document list pane, used by NeedToCX after a successful upload; both
        /// refresh branches call LoadDocList(0, 8).
        /// </summary>
        private void RefreshAllDocPane(Int32 HwndInt)
        {

            if (PPTApp.IsPowerPoint == true && HwndAllDocPaneDic.ContainsKey(HwndInt))
            {
                AllDocPane = HwndAllDocPaneDic[HwndInt];
                if (HwndAllDocPaneDic.ContainsKey(HwndInt))
                {
                    ((ucMyDoc)((ElementHost)HwndAllDocPaneDic[HwndInt].Control.Controls[0]).Child).LoadDocList(0, 8);
                }
            }
            else if (PPTApp.IsPowerPoint == false && (AllDocPane != null || HwndAllDocPaneDic.ContainsKey(HwndInt)))
            {
                // 非 PowerPoint 时各窗口共用已有窗格：当前窗口未登记时沿用它
                if (HwndAllDocPaneDic.ContainsKey(HwndInt))
                {
                    AllDocPane = HwndAllDocPaneDic[HwndInt];
                }
                ((ucMyDoc)((ElementHost)AllDocPane.Control.Controls[0]).Child).LoadDocList(0, 8);
            }
            else
            {
                var uc = new MyDocPanel();
                AllDocPane = Globals.ThisAddIn.CustomTaskPanes.Add(uc, "beltevio");
                AllDocPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                AllDocPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                AllDocPane.Width = CommonUtil.GetPanelWidth();
                AllDocPane.VisibleChanged += new EventHandler(AllDocCustomPane_VisibleChanged);
                HwndAllDocPaneDic.Add(HwndInt, AllDocPane);
            }

        }

        // 面板关闭时同步按钮的选中状态
        private void CollaCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            this.btnColla.Checked = CollaPane.Visible;
        }

        /// <summary>
        /// Reads the NoticePane field rather than sender, so with several per-window panes it
        /// reflects whichever pane the field last pointed to.
        /// </summary>
        private void NoticeCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            this.btnNotice.Checked = NoticePane.Visible;
        }

        private void SuperDocCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            // Same field-based sync for btnSuperDoc.
            this.btnSuperDoc.Checked = SuperDocPane.Visible;
        }

        private void AllDocCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            // Same field-based sync for btnAllDoc.
            this.btnAllDoc.Checked = AllDocPane.Visible;
        }
    }
}

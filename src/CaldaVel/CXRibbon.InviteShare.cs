/*
 * Runs the ribbon commands for the active PowerPoint presentation: team membership, sharing, web
 * viewing, review invitations, a font notice, search, slide version upload and reaction toggles.
 * Most handlers pass through the same gates in order before doing their work: a space check, a
 * click log keyed by the branch tag, an internet check, a login prompt that calls InitLoginInfo on
 * success, and a forced-update check. Some handlers also check whether the document is still
 * initialising, offer to upload a deck that is not yet in the cloud through NeedUpdateToCX, and
 * stop on a non-empty _spaceMsg. The presentation's Tags supply the document, branch and slide
 * version ids. Shared fields such as _inviteEnabled, _teamworkerEnabled and the per-window pane
 * dictionaries carry state between handlers, and RefreshControl pushes changes to the ribbon.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using CaldaVel.View.DocShare;
using CaldaVel.View.Invite;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using SocketIOClient;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using Dispatcher = System.Windows.Threading.Dispatcher;
using Office = Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace CaldaVel
{
    public partial class CXRibbon : Office.IRibbonExtensibility
    {
        #region 团队管理
        /// <summary>
        /// Gates the team dialog and then opens the personal or team invite form, chosen by the
        /// current document's space type. After the form closes it re-reads the user's role, which
        /// decides which ribbon controls stay enabled. Any exception ends the method in the empty
        /// catch without a message.
        /// </summary>
        private async void ShowInvite()
        {
            EUserRole role = EUserRole.none;
            bool isUploaded;
            // The branch tag serves only as the relation id of the click log entry.
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            try
            {
                // The return value is ignored, so this call can affect the flow only through side
                // effects or an exception, which the catch below absorbs.
                UserUtil.IsValidSpace();
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-成员", branchId, EActionType.click);
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage tipMsg = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    tipMsg.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    // The login dialog is modal. The handler continues only if a login succeeded
                    // while it was open, and InitLoginInfo then runs before any later check.
                    View.Login.LoginForm loginForm = new View.Login.LoginForm();
                    loginForm.ShowDialog();
                    if (UserUtil.IsLogin)
                    {
                        InitLoginInfo();
                    }
                    else
                    {
                        return;
                    }
                }

                // A true result ends the click with no further step.
                if (NeedForceUpdate())//强制升级
                {
                    return;
                }

                // For a deck that is not yet in the cloud, the user is asked to upload, and Cancel
                // or Ignore aborts. After an upload attempt the outcome is stored in _isValidDoc
                // and, on success, the assigned user display is refreshed. In every case this
                // click returns without opening the invite form, so the user has to click again.
                if (!PPTUtil.IsCXPresention())
                {
                    CXMessage message = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至云稿后继续操作。", true);
                    DialogResult drReslt = message.ShowDialog();
                    if (drReslt == DialogResult.Cancel || drReslt == DialogResult.Ignore)
                    {
                        return;
                    }
                    isUploaded = await NeedUpdateToCX(true);
                    _isValidDoc = isUploaded;
                    if (isUploaded)
                    {
                        await RefreshAssignUser();
                    }
                    return;
                }
                // A non-empty _spaceMsg blocks the action; it is shown modally and the handler
                // stops.
                if (!string.IsNullOrEmpty(_spaceMsg))
                {
                    CXMessage message = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg, false);
                    message.ShowDialog();
                    return;
                }
                // The space type string is compared with the name of ESpaceType.user. A match
                // opens the personal invite form, and any other value, including null, opens the
                // team form.
                if (NetworkUtil.CurrentUser.curDocSpaceType==ESpaceType.user.ToString())
                {
                    InviteForm form = new InviteForm();
                    form.ShowDialog(PPTApp.Instance);
                }
                else
                {
                    SpaceInviteForm form = new SpaceInviteForm();
                    form.ShowDialog(PPTApp.Instance);
                }
                // ShowDialog blocks, so the role and the assigned user are re-read only after the
                // invite form has closed.
                role = await PPTUtil.GetUserRole(NetworkUtil.CurrentUser.id);
                await RefreshAssignUser();
                // Admin and owner enable both the invite button and the teamworker menu. Editor
                // keeps the teamworker menu but loses invite. Any other role, including none, goes
                // through ResetTeamworker, which leaves _inviteEnabled unchanged.
                if (role == EUserRole.admin || role == EUserRole.owner)
                {
                    _inviteEnabled = true;
                    RefreshControl(ConstUtil.InviteButton);
                    _teamworkerEnabled = true;
                    RefreshControl(ConstUtil.MenuTeamworker);
                }
                else if (role == EUserRole.editor)
                {
                    _inviteEnabled = false;
                    _teamworkerEnabled = true;
                    RefreshControl(ConstUtil.InviteButton);
                    RefreshControl(ConstUtil.MenuTeamworker);
                }
                else
                {
                    ResetTeamworker();
                }
                // The member list refresh runs last, after the ribbon state has been updated.
                await NetworkUtil.RefreshMemberList();
            }
            catch (Exception)
            {
            }
        }

        //团队管理
        public async void btnInvite_Click(Office.IRibbonControl control)
        {
            // ShowInvite is async void, so this call starts it and returns at its first await. Its
            // exceptions stay inside its own catch.
            ShowInvite();
        }

        //设置分享
        public async void btnSetShare_Click(Office.IRibbonControl control)
        {
            // Opens the sharing dialog after the shared gates. First it fetches the document
            // detail and refuses to share a document the server marks as illegal.
            PowerPoint.Presentation pt = PPTApp.App.ActivePresentation;
            bool isUploaded;
            string branchId = pt.Tags[ConstUtil.PPTBranchKey];
            string docId = pt.Tags[ConstUtil.PPTKey];
            CXSuperDoc doc = null;
            try
            {
                UserUtil.IsValidSpace();
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-分享", branchId, EActionType.click);
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage tipMsg = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    tipMsg.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    View.Login.LoginForm form = new View.Login.LoginForm();
                    form.ShowDialog();
                    if (UserUtil.IsLogin)
                    {
                        InitLoginInfo();
                    }
                    else
                    {
                        return;
                    }
                }
                if (NeedForceUpdate())//强制升级
                {
                    return;
                }
                // While the document is still initialising, sharing is refused with a transient
                // tip.
                if (PPTUtil.IsUpgradingDoc())
                {
                    CXTipMessage message = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                    message.Show();
                    return;
                }
                // Unlike the invite flow, a successful upload here carries on to the sharing
                // checks in the same click, and a failed upload returns.
                if (!PPTUtil.IsCXPresention())
                {
                    CXMessage message = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至云稿后继续操作。", true);
                    DialogResult drReslt = message.ShowDialog();
                    if (drReslt == DialogResult.Cancel || drReslt == DialogResult.Ignore)
                    {
                        return;
                    }
                    isUploaded = await NeedUpdateToCX(true);
                    _isValidDoc = isUploaded;
                    if (isUploaded)
                    {
                        await RefreshAssignUser();
                    }
                    else
                    {
                        return;
                    }
                }
                if (!string.IsNullOrEmpty(_spaceMsg))
                {
                    CXMessage message = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg, false);
                    message.ShowDialog();
                    return;
                }
                // A null response or a null result ends the click without any message.
                var resp = await NetworkUtil.getDocDetail(docId);
                if (resp == null || resp.result == null)
                {
                    return;
                }
                doc = resp.result;
                // The flag is lowercased before comparison. For example, "YES" or "yes" blocks
                // sharing, while null, empty or "no" lets it through.
                if (!string.IsNullOrEmpty(doc.illegal) && doc.illegal.ToLower().Equals("yes"))
                {
                    // When the current thread has dispatcher access, the warning is shown
                    // directly. Otherwise it is marshalled with Invoke at DataBind priority, which
                    // does not return until the modal dialog has closed.
                    if (Dispatcher.CheckAccess())
                    {
                        CXMessage message = new CXMessage(EMessageType.warning, "分享文稿", "该文稿因传播违规内容被举报，已被禁止分享。", false);
                        message.ShowDialog(PPTApp.Instance);
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            CXMessage message = new CXMessage(EMessageType.warning, "分享文稿", "该文稿因传播违规内容被举报，已被禁止分享。", false);
                            message.ShowDialog(PPTApp.Instance);
                        }, DispatcherPriority.DataBind);
                    }
                    return;
                }
                // SetShare fetches the document detail again on its own. It is async void, so the
                // handler does not wait for it.
                SetShare();
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Chooses between editing an existing share and creating a new one. A non-null
        /// defaultShareId in the document detail means the deck is already shared, and that id is
        /// handed to ShareSetForm. Otherwise DocShareForm is opened to start a new share.
        /// </summary>
        public static async void SetShare()
        {
            PowerPoint.Presentation pt = PPTApp.App.ActivePresentation;
            string docId = pt.Tags[ConstUtil.PPTKey];
            bool isShared = false;
            string shareId = null;

            // A null response or null result leaves isShared false, so a failed request shows the
            // new-share form rather than an error.
            var docRepose = await NetworkUtil.getDocDetail(docId);
            if (docRepose != null && docRepose.result != null && docRepose.result.defaultShareId != null)
            {
                isShared = true;
                // The share id comes from a second detail request. If that request returns null,
                // ShareSetForm is opened with a null shareId.
                var response = await NetworkUtil.getDocDetail(docId);
                if (response != null && response.result != null)
                {
                    shareId = response.result.defaultShareId;
                }
            }

            if (isShared)
            {
                // Same dispatcher rule as for the illegal-content warning: the form is shown
                // directly on the dispatcher's thread and through a blocking Invoke from any other
                // thread.
                if (Dispatcher.CheckAccess())
                {
                    ShareSetForm form = new ShareSetForm(shareId);
                    form.ShowDialog(PPTApp.Instance);
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        ShareSetForm form = new ShareSetForm(shareId);
                        form.ShowDialog(PPTApp.Instance);
                    }, DispatcherPriority.DataBind);
                }
            }
            else
            {
                if (Dispatcher.CheckAccess())
                {

                    DocShareForm form = new DocShareForm();
                    form.ShowDialog(PPTApp.Instance);
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {

                        DocShareForm form = new DocShareForm();
                        form.ShowDialog(PPTApp.Instance);
                    }, DispatcherPriority.DataBind);
                }
            }
        }

        #region 指派控制
        //指派重置
        public static void ResetTeamworker()
        {
            // Puts the teamworker menu back to its unassigned state by resetting its label, both
            // tips and its icon and disabling it. RefreshControl then makes the ribbon pick up the
            // new values.
            _teamworkerLabel = "未指派\n";
            _teamworkerSuperTip = "";
            _teamworkerScreenTip = "未指派";
            _teamworkerImage = Properties.Resources.assign;
            _teamworkerEnabled = false;
            RefreshControl(ConstUtil.MenuTeamworker);
        }
        #endregion

        //网页查看
        public async void btnShare_Click(Office.IRibbonControl control)
        {
            // Opens the deck's web page after the shared gates, including the initialising check
            // and the cloud upload prompt.
            PowerPoint.Presentation pt = PPTApp.App.ActivePresentation;
            string docId, branchId;
            branchId = pt.Tags[ConstUtil.PPTBranchKey];
            UserUtil.IsValidSpace();
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-网页查看", branchId, EActionType.click);
            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage tipMsg = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                tipMsg.Show();
                return;
            }
            if (!UserUtil.IsLogin)
            {
                View.Login.LoginForm form = new View.Login.LoginForm();
                form.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    InitLoginInfo();
                }
                else
                {
                    return;
                }
            }
            if (NeedForceUpdate())//强制升级
            {
                return;
            }
            if (PPTUtil.IsUpgradingDoc())
            {
                CXTipMessage message = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                message.Show();
                return;
            }
            // After an upload attempt this click ends, so the page opens only on a later click.
            if (!PPTUtil.IsCXPresention())
            {
                CXMessage message = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至云稿后继续操作。", true);
                DialogResult drReslt = message.ShowDialog();
                if (drReslt == DialogResult.Cancel || drReslt == DialogResult.Ignore)
                {
                    return;
                }
                await NeedUpdateToCX(true);
                return;
            }
            if (!string.IsNullOrEmpty(_spaceMsg))
            {
                CXMessage message = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg, false);
                message.ShowDialog();
                return;
            }
            // The id is read again from the active presentation's tags rather than from the pt
            // captured at the start.
            docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            // The URL is the RegisterUrl setting with "deck/" and the document id appended
            // directly, so the setting must end in a slash. For example, a setting ending in "/"
            // and id "abc" give ".../deck/abc". Process.Start hands the URL to the shell.
            Process.Start(ConfigurationManager.AppSettings["RegisterUrl"] + "deck/" + docId);
        }

        //邀请审阅
        public async void btnReviewDoc_Click(Office.IRibbonControl control)
        {
            // Opens the review invitation form after the same gates as web viewing. An upload
            // triggered here also ends the click.
            PowerPoint.Presentation pt = PPTApp.App.ActivePresentation;
            string branchId = pt.Tags[ConstUtil.PPTBranchKey];
            UserUtil.IsValidSpace();
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-邀请审阅", branchId, EActionType.click);
            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage tipMsg = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                tipMsg.Show();
                return;
            }
            if (!UserUtil.IsLogin)
            {
                View.Login.LoginForm form = new View.Login.LoginForm();
                form.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    InitLoginInfo();
                }
                else
                {
                    return;
                }
            }
            if (NeedForceUpdate())//强制升级
            {
                return;
            }
            if (PPTUtil.IsUpgradingDoc())
            {
                CXTipMessage message = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                message.Show();
                return;
            }
            if (!PPTUtil.IsCXPresention())
            {
                CXMessage message = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至云稿后继续操作。", true);
                DialogResult drReslt = message.ShowDialog();
                if (drReslt == DialogResult.Cancel || drReslt == DialogResult.Ignore)
                {
                    return;
                }
                await NeedUpdateToCX(true);
                return;
            }
            if (!string.IsNullOrEmpty(_spaceMsg))
            {
                CXMessage message = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg, false);
                message.ShowDialog();
                return;
            }
            View.ReviewDoc.ReviewDoc reviewForm = new View.ReviewDoc.ReviewDoc();
            reviewForm.ShowDialog(PPTApp.Instance);
        }

        //补充字体
        public void btnAddFont_Click(Office.IRibbonControl control)
        {
            // Only shows a notice that the deck uses fonts the cloud does not have and asks the
            // user to add them; no font check or upload happens in this handler.
            CXTipBtutonMessage message = new CXTipBtutonMessage("当前文稿使用了云稿未收录的字体，为保证还原效果，请补齐字体。", EMessageType.success, 5000);
            message.Show();
        }

        //智能检索
        public void btnSearch_Click(Office.IRibbonControl control)

        {
            // The click is logged before any gate, under the user relation and with an empty id
            // instead of a branch id.
            SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-搜索", "", EActionType.click);
            try
            {
                UserUtil.IsValidSpace();
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage tipMsg = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    tipMsg.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    View.Login.LoginForm form = new View.Login.LoginForm();
                    form.ShowDialog();
                    if (UserUtil.IsLogin)
                    {
                        InitLoginInfo();
                    }
                    else
                    {
                        return;
                    }
                }
                if (NeedForceUpdate())//强制升级
                {
                    return;
                }

                // The search pane replaces every other task pane. Each pane is hidden, and its
                // dictionary is cleared, which drops the entries for every window, not just the
                // active one.
                InvisiblPane(SuperDocPane);
                HwndSuperDocPaneDic.Clear();
                InvisiblPane(GenPPTPane);
                HwndGenPPTPaneDic.Clear();
                InvisiblPane(OptimizeContentPane);
                HwndOptimizeContentPaneDic.Clear();
                InvisiblPane(SmartPicturePane);
                HwndSmartPicturePaneDic.Clear();
                InvisiblPane(VersionPane);
                HwndVersionPaneDic.Clear();
                InvisiblPane(ChatPane);
                HwndChatPaneDic.Clear();
                InvisiblPane(NoticePane);
                HwndNoticePaneDic.Clear();
                InvisiblPane(CollaPane);
                HwndCollaPaneDic.Clear();
                InvisiblPane(ResourcePane);
                HwndResourcePaneDic.Clear();
                // The active window's handle selects which window's search pane is refreshed.
                int hwnd = PPTApp.App.ActiveWindow.HWND;
                RefreshSearchPane(hwnd);
                // ShowSpaceMsg receives the current search toggle state.
                ShowSpaceMsg(_searchChecked);
            }
            catch (Exception ex)
            {
                log.Error("btnSearchSlide_Click", ex);
            }
        }

        //版本选择
        public async void btnUploadSlide_Click(Office.IRibbonControl control)
        {
            // Uploads the selected slides as new versions. When the user picks OK, it then calls
            // modifyAtomVersion for each selected slide that already carried a version id. Every
            // exit after the loading form appears closes it, including the catch.
            PowerPoint.Presentation pt = PPTApp.App.ActivePresentation;
            // result starts true and is reused: first it holds the outcome of the cloud upload,
            // then it turns false if any modifyAtomVersion call reports NotFound.
            bool result = true;
            string branchId;
            List<string> failList = new List<string>();
            // applyList holds the selected slides that already had a version id tag at selection
            // time; list holds all of them.
            List<PowerPoint.Slide> applyList = new List<PowerPoint.Slide>();
            List<PowerPoint.Slide> list = new List<PowerPoint.Slide>();

            try
            {
                if (!UserUtil.IsLogin)
                {
                    View.Login.LoginForm form = new View.Login.LoginForm();
                    form.ShowDialog();
                    if (UserUtil.IsLogin)
                    {
                        InitLoginInfo();
                    }
                    else
                    {
                        return;
                    }
                }
                if (NeedForceUpdate())//强制升级
                {
                    return;
                }
                if (!PPTUtil.IsCXPresention())
                {
                    CXMessage message = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至云稿后继续操作。", true);
                    DialogResult drReslt = message.ShowDialog();
                    if (drReslt == DialogResult.Cancel || drReslt == DialogResult.Ignore)
                    {
                        return;
                    }
                    result = await NeedUpdateToCX(true);
                    if (!result)
                    {
                        return;
                    }
                }
                // If no slide is selected, the upload stops with a notice.
                if (!PPTUtil.SelSlide())
                {
                    CXMessage message = new CXMessage(EMessageType.info, "上传提示", "未选择幻灯片，无法上传。", false);
                    message.ShowDialog();
                    return;
                }
                // The version dialog's result chooses the mode. Cancel aborts, OK uploads and then
                // applies, and Ignore uploads only. Any other result does nothing.
                View.SlideVersion.VersionMessageForm versionForm = new View.SlideVersion.VersionMessageForm();
                DialogResult drv = versionForm.ShowDialog();
                if (drv == DialogResult.Cancel)
                {
                    return;
                }
                if (drv == DialogResult.OK || drv == DialogResult.Ignore)
                {

                    // PPTUtil.EnableEvent stays off while slides are collected and uploaded, and
                    // is turned back on as soon as the upload returns.
                    PPTUtil.EnableEvent = false;
                    list.Clear();
                    List<PowerPoint.Slide> selectedSlides = new List<PowerPoint.Slide>();
                    // SlideRange is a COM collection indexed from 1 to Count inclusive.
                    for (int i = 1; i <= PPTApp.App.ActiveWindow.Selection.SlideRange.Count; i++)
                    {
                        PowerPoint.Slide slide = PPTApp.App.ActiveWindow.Selection.SlideRange[i];
                        list.Add(slide);
                        selectedSlides.Add(slide);
                        // A slide whose version id tag is empty is uploaded but never passed to
                        // modifyAtomVersion.
                        if (!string.IsNullOrEmpty(slide.Tags[ConstUtil.SlideVersionIdKey]))
                        {
                            applyList.Add(slide);
                        }
                    }
                    // Sorting by SlideNumber makes the upload follow deck order, whatever order
                    // SlideRange returns the slides in.
                    list = list.OrderBy(p => p.SlideNumber).ToList();
                    selectedSlides = selectedSlides.OrderBy(p => p.SlideNumber).ToList();
                    LoaderUtil.ShowLoadingForm();
                    // A result of "1" means success. Any other value is treated below as a failure
                    // list.
                    string uploadResult = await PPTUtil.UploadSlide(list);
                    PPTUtil.EnableEvent = true;
                    // The handle is taken after the upload and used to refresh the version pane of
                    // this window.
                    int hwnd = PPTApp.App.ActiveWindow.HWND;
                    if (uploadResult.Equals("1"))
                    {
                        if (drv == DialogResult.OK)
                        {
                            branchId = pt.Tags[ConstUtil.PPTBranchKey];
                            // Each call is awaited in turn. A NotFound error marks the apply as
                            // failed, but the loop still handles the remaining slides. A null
                            // response, or an error with any other code, leaves result unchanged.
                            foreach (var item in applyList)
                            {
                                var resp = await NetworkUtil.modifyAtomVersion(branchId, item.Tags[ConstUtil.SlideVersionIdKey]);
                                if (resp != null && resp.error != null && resp.error.code.Equals(CXError.NotFound))
                                {
                                    result = false;
                                }
                            }
                            if (result)
                            {
                                // The PowerPoint window is brought to the foreground before the
                                // loading form closes and the result dialog opens.
                                DllUtil.SetForegroundWindow(PPTApp.Handle);
                                LoaderUtil.CloseLoadingForm();

                                // The version pane is refreshed only while its toggle is on.
                                if (_versionChecked)
                                {
                                    RefreshVersionPane(hwnd);
                                }

                                CXMessage message = new CXMessage(EMessageType.info, "应用提示", "上传并应用成功。", false);
                                message.ShowDialog(PPTApp.Instance);
                            }
                            else
                            {
                                DllUtil.SetForegroundWindow(PPTApp.Handle);
                                LoaderUtil.CloseLoadingForm();
                                if (_versionChecked)
                                {
                                    RefreshVersionPane(hwnd);
                                }
                                CXMessage message = new CXMessage(EMessageType.info, "应用提示", "上传成功，应用失败。", false);
                                message.ShowDialog(PPTApp.Instance);
                            }
                        }
                        else
                        {
                            LoaderUtil.CloseLoadingForm();
                            
                            if (_versionChecked)
                            {
                                RefreshVersionPane(hwnd);
                            }
                            CXMessage message = new CXMessage(EMessageType.info, "上传版本", "上传完成。", false);
                            message.ShowDialog(PPTApp.Instance);
                        }
                        // After any successful upload, open version panes for the uploaded slides
                        // reload their lists.
                        RefreshVersionList(list);
                    }
                    else
                    {
                        // This builds readable page numbers from the failure string. For example,
                        // "0#3、#5、" loses its first character to become "#3、#5、". Replacing "#"
                        // gives "第3、第5、", replacing "、" gives "第3页、第5页、", and dropping the last
                        // character gives "第3页、第5页".
                        uploadResult = uploadResult.Substring(1, uploadResult.Length - 1);
                        uploadResult = uploadResult.Replace("#", "第");
                        uploadResult = uploadResult.Replace("、", "页、");
                        uploadResult = uploadResult.Substring(0, uploadResult.Length - 1);
                        LoaderUtil.CloseLoadingForm();
                        MessageBox.Show(PPTApp.Instance, "当前文稿中" + uploadResult + "幻灯片上传失败，请重新上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception)
            {
                // Closing the loading form here keeps it from staying on screen after a failure.
                LoaderUtil.CloseLoadingForm();
            }
        }

        /// <summary>
        /// Reloads the version list in each open version pane of the active window that belongs to
        /// one of the given slides. Keys are the window handle followed by the slide's version id
        /// tag; for example, handle 1234 and tag v9 give "1234v9". Slides with no matching key are
        /// skipped.
        /// </summary>
        private void RefreshVersionList(List<PowerPoint.Slide> list)
        {
            // 已上传幻灯片的版本面板打开时，刷新其版本列表
            int hwnd = PPTApp.App.ActiveWindow.HWND;
            foreach (PowerPoint.Slide slide in list)
            {
                // The tag is read at refresh time, so the key uses the value the slide holds after
                // the upload.
                string key = hwnd.ToString() + slide.Tags[ConstUtil.SlideVersionIdKey];
                if (HwndVersionPaneDic.ContainsKey(key))
                {
                    // The pane control's first child is an ElementHost whose WPF child is the
                    // ucSlideVersion that reloads its list.
                    var host = (System.Windows.Forms.Integration.ElementHost)((View.SlideVersion.SlideVersionPanel)HwndVersionPaneDic[key].Control).Controls[0];
                    ((View.SlideVersion.ucSlideVersion)host.Child).LoadVersionList();
                }
            }
        }

        #region 表态
        /// <summary>
        /// Each reaction toggle passes its new pressed state to ChangePositionStatus, together with
        /// its own toggle-button id, button id and reaction constant. The five handlers differ only
        /// in those three constants.
        /// </summary>
        public async void tbZan_Click(Office.IRibbonControl control, bool value)
        {
            ChangePositionStatus(value, ConstUtil.ZanToggleButton, ConstUtil.ZanButton, ConstUtil.Good);
        }

        public async void tbYi_Click(Office.IRibbonControl control, bool value)
        {
            ChangePositionStatus(value, ConstUtil.YiToggleButton, ConstUtil.YiButton, ConstUtil.Thinking);
        }

        public async void tbWa_Click(Office.IRibbonControl control, bool value)
        {
            ChangePositionStatus(value, ConstUtil.WaToggleButton, ConstUtil.WaButton, ConstUtil.Like);
        }

        public async void tbZha_Click(Office.IRibbonControl control, bool value)
        {
            ChangePositionStatus(value, ConstUtil.ZhaToggleButton, ConstUtil.ZhaButton, ConstUtil.Celebrate);
        }

        public async void tbBang_Click(Office.IRibbonControl control, bool value)
        {
            ChangePositionStatus(value, ConstUtil.BangToggleButton, ConstUtil.BangButton, ConstUtil.Applause);
        }
        #endregion
        #endregion
    }
}

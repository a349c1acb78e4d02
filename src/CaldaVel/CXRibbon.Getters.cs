/*
 * Supplies the ribbon callbacks that turn a control's Tag or Id into a label, tip, image, content
 * string or enabled, visible or checked state. It also holds the click handlers for notices,
 * updates, help, feedback and the user group, and the code that creates, reuses and forgets the
 * custom task panes for chat, notices and smart pictures. Chat panes are recorded under the window
 * handle text joined with a slide version id, while notice and smart-picture panes are recorded
 * under the window handle alone. The VisibleChanged handlers drop these records, and
 * PPTUtil.EnableEvent is switched off while a new chat pane is shown so that its record survives.
 * InitNotice fills the notice fields that GetNoticeImage and GetNoticeLabel return, then asks the
 * ribbon to refresh that button.
 */
using CaldaVel.View.Chat;
using CaldaVel.View.Login;
using CaldaVel.View.CXMessage;
using CaldaVel.View.Notice;
using CaldaVel.View.Update;
using CaldaVel.View.JoinUserGroup;
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Core;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms.Integration;

namespace CaldaVel
{
    /// <summary>
    /// Ribbon面板
    /// </summary>
    public partial class CXRibbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// 智能配图不可见则从记录里移除
        /// </summary>
        private void SmartPictureCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            // With no PowerPoint application object there is no window to look up. Otherwise the
            // active window's handle, not the sender, chooses which record is checked.
            if (Entity.PPTApp.App==null) return;
            var hwnd=Entity.PPTApp.App.ActiveWindow.HWND;
            // The record is removed only when its pane is now hidden, so a pane that has just been
            // shown keeps its record and is reused for that window.
            if (HwndSmartPicturePaneDic.ContainsKey(hwnd) && !HwndSmartPicturePaneDic[hwnd].Visible)
            {
                HwndSmartPicturePaneDic.Remove(hwnd);
            }
        }

        /// <summary>
        /// Shows the chat pane for window HwndInt and reloads its data. The lookup order is: the
        /// exact key for the current slide, then any visible pane whose key contains the handle,
        /// then a new pane, which is created only when flag is true. Keys are the handle's decimal
        /// text followed by the slide version id, so handle 1234 and version id "v9" give "1234v9".
        /// Any exception is swallowed, and nothing is shown when that happens.
        /// </summary>
        public void RefreshChatPane(int HwndInt, bool flag = true)
        {
            try
            {
                String slideVersionId;
                String ckey = null;
                bool haskey = false;
                try
                {
                    // Finds a visible pane already open in this window for some other slide. The
                    // first match wins, and it becomes the fallback used further down.
                    foreach (String key in HwndChatPaneDic.Keys)
                    {
                        if (key.Contains(HwndInt.ToString()) && HwndChatPaneDic[key].Visible)
                        {
                            ckey = key;
                            haskey = true;
                            break;
                        }
                    }
                }
                catch (Exception ) { }
                // The slide version id comes from the tags of the selected slide range. If reading
                // it throws, the outer catch ends the method and no pane is shown.
                slideVersionId = Entity.PPTApp.App.ActiveWindow.Selection.SlideRange.Tags[ConstUtil.SlideVersionIdKey];
                // There is already a pane for this window and slide: it is shown if hidden, and
                // its chat content is reloaded whether or not it was visible.
                if (HwndChatPaneDic.ContainsKey(HwndInt + slideVersionId))
                {
                    if (!HwndChatPaneDic[HwndInt + slideVersionId].Visible)
                    {
                        HwndChatPaneDic[HwndInt + slideVersionId].Visible = true;
                    }
                    ((ucChat)((ElementHost)HwndChatPaneDic[HwndInt + slideVersionId].Control.Controls[0]).Child).InitData();
                }
                else if (haskey)
                {
                    // Reuses this window's visible pane from another slide. The pane reloads its
                    // data before Visible is set, and it stays under its old key instead of being
                    // recorded under the current slide's key.
                    var pane = HwndChatPaneDic[ckey];
                    ((ucChat)((ElementHost)pane.Control.Controls[0]).Child).InitData();
                    pane.Visible = true;
                }
                else if (flag)
                {
                    // A new pane is added under the title held in _cxMenu. It is docked on the
                    // right, the user cannot move it, and its width comes from
                    // CommonUtil.GetPanelWidth.
                    ChatPanel panel = new ChatPanel();
                    ChatPane = Globals.ThisAddIn.CustomTaskPanes.Add(panel, _cxMenu);
                    ChatPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                    ChatPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                    ChatPane.Width = CommonUtil.GetPanelWidth();
                    // The handler is attached before the pane is first shown, so a later hide or
                    // show in this window clears its records.
                    ChatPane.VisibleChanged += new EventHandler(CustomChatPane_VisibleChanged);
                    // With EnableEvent false, CustomChatPane_VisibleChanged skips its removal
                    // loop. Without this, setting Visible to true would erase the record added
                    // just below. The flag is set back to true afterwards.
                    PPTUtil.EnableEvent = false;
                    // Guards Dictionary.Add, which throws ArgumentException on a duplicate key.
                    if (!HwndChatPaneDic.ContainsKey(HwndInt + slideVersionId))
                    {
                        HwndChatPaneDic.Add(HwndInt + slideVersionId, ChatPane);
                    }
                    ChatPane.Visible = true;
                    PPTUtil.EnableEvent = true;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 聊天不可见则从记录里移除
        /// </summary>
        private void CustomChatPane_VisibleChanged(object sender, EventArgs e)
        {
            Int32 hwnd = Entity.PPTApp.App.ActiveWindow.HWND;
            try
            {
                // The slide range is read inside the try, so a window with no usable selection
                // ends the handler without changing anything.
                var curSlide = Entity.PPTApp.App.ActiveWindow.Selection.SlideRange;
                String slideVersionId = curSlide.Tags[ConstUtil.SlideVersionIdKey];
                // While events are enabled, every chat record for the active window is removed,
                // for all slides. No visibility check is made, so showing a pane outside
                // RefreshChatPane's guarded block also clears the records.
                if (PPTUtil.EnableEvent)
                {
                    // ToList takes a snapshot of the keys, so removing entries inside the loop
                    // does not break the enumeration of the dictionary.
                    foreach (String key in HwndChatPaneDic.Keys.ToList())
                    {
                        if (key.Contains(hwnd.ToString()))
                        {
                            HwndChatPaneDic.Remove(key);
                        }
                    }
                }
                    
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// 通知菜单项
        /// </summary>
        public void btnNotice_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            UserUtil.IsValidSpace();
            // The click is logged before any check, so it is recorded even when the user is
            // offline or cancels the login.
            SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-通知", "", EActionType.click);
            // With no connection, a warning tip is shown and no pane state is touched.
            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage message = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning);
                message.Show();
                return;
            }
            // If the user is not logged in, a modal login dialog is shown. The method goes on only
            // when that dialog left the user logged in, after InitLoginInfo has loaded that user's
            // state.
            if (!UserUtil.IsLogin)
            {
                LoginForm form = new LoginForm();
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

            // Stops when NeedForceUpdate returns true, before any pane is closed.
            if (NeedForceUpdate()) return;

            //刷新所有面板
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

            InvisiblPane(CollaPane);
            HwndCollaPaneDic.Clear();

            InvisiblPane(SearchPane);
            HwndSearchPaneDic.Clear();

            InvisiblPane(ResourcePane);
            HwndResourcePaneDic.Clear();

            //刷新并打开通知侧边栏

            var hwnd = Entity.PPTApp.App.ActiveWindow.HWND;
            RefreshNoticePane(hwnd);
            ShowSpaceMsg(_noticeChecked);
        }

        private void RefreshNoticePane(int HwndInt, bool flag = true)
        {
          // Only a logged-in user gets a notice pane. Each window has at most one, keyed by its
          // handle. An existing pane is shown if hidden, and a new one is created only when flag
          // is true.
          if (NetworkUtil.CurrentUser == null) return; 
         if (HwndNoticePaneDic.ContainsKey(HwndInt))
         {
            if (!HwndNoticePaneDic[HwndInt].Visible)
            {
                HwndNoticePaneDic[HwndInt].Visible = true;
            }
         }
         else if(flag)
         {
                NoticePanel panel = new NoticePanel();
                NoticePane = Globals.ThisAddIn.CustomTaskPanes.Add(panel, _cxMenu);
                NoticePane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                NoticePane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                NoticePane.Width = CommonUtil.GetPanelWidth();
                NoticePane.VisibleChanged += new EventHandler(NoticeCustomPane_VisibleChanged);
                PPTUtil.EnableEvent = false;
                PPTUtil.EnableEvent = true;
                // Guards Dictionary.Add against a key that is already present.
                if (!HwndNoticePaneDic.ContainsKey(HwndInt))
                {
                    HwndNoticePaneDic.Add(HwndInt, NoticePane);
                }
                // Showing the pane fires NoticeCustomPane_VisibleChanged, which removes nothing
                // because the pane is now visible.
                NoticePane.Visible = true;
         }
        }
 
        private void NoticeCustomPane_WindowActivate(Microsoft.Office.Interop.PowerPoint.Presentation Pres, Microsoft.Office.Interop.PowerPoint.DocumentWindow WD)
        {

        }

        private void NoticeCustomPane_WindowDeactivate(Microsoft.Office.Interop.PowerPoint.Presentation Pres, Microsoft.Office.Interop.PowerPoint.DocumentWindow WD)
        {

        }

        private void NoticeCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            var hwnd = Entity.PPTApp.App.ActiveWindow.HWND;
            // A notice pane's record is dropped only after it is hidden, so the next
            // RefreshNoticePane call builds a new pane for that window.
            if (HwndNoticePaneDic.ContainsKey(hwnd) && !HwndNoticePaneDic[hwnd].Visible)
            {
                HwndNoticePaneDic.Remove(hwnd);
            }
        }

        /// <summary>
        /// Decides whether the active presentation is a server document the current user may open.
        /// The user must be its creator or appear in its member list. On success the space id and
        /// type are stored on the current user. The result is kept in _isValidDoc and returned.
        /// That field is not reset at the start, so if an exception occurs before it is assigned,
        /// the value from the previous call comes back.
        /// </summary>
        private async Task<bool> IsValidDoc()
        {
            try
            {
                Microsoft.Office.Interop.PowerPoint.Presentation pt = null;
                string pptId = null;
                // Dispatcher.Invoke runs the lambda synchronously at DataBind priority, so pt and
                // pptId are set before the checks below. When PPTApp.IsPowerPoint is false, it
                // first waits through CommonUtil.Sleep(50).
                Dispatcher.Invoke(() => {
                    if (PPTApp.IsPowerPoint==false)
                    {
                        CommonUtil.Sleep(50);
                    }
                    pt = PPTApp.App.ActivePresentation;
                    pptId = pt.Tags[ConstUtil.PPTKey];
                }, System.Windows.Threading.DispatcherPriority.DataBind);
                // A presentation with an empty document tag is not linked to a server document and
                // is invalid. In that case the space fields on the user are not touched.
                if (string.IsNullOrEmpty(pptId))
                {
                    _isValidDoc = false;
                }
                else
                {
                    // With no current user there is nothing to check membership against, so the
                    // method returns false at once.
                    if (NetworkUtil.CurrentUser == null)
                    {
                        _isValidDoc = false;
                        return _isValidDoc;
                    }
                    var spaceId = pt.Tags[ConstUtil.SpaceId];
                    var spaceType = pt.Tags[ConstUtil.SpaceType];
                    CXResponse<CXSuperDoc> doc = await NetworkUtil.getDocDetail(pptId);
                    // The current document's space id and type are cleared before the server
                    // answer is read, so an invalid document does not keep the values from the
                    // previous one.
                    NetworkUtil.CurrentUser.curDocSpaceId = "";
                    NetworkUtil.CurrentUser.curDocSpaceType = "";
                    // A failed or empty detail response makes the document invalid.
                    if (doc == null || doc.result == null)
                    {
                        _isValidDoc = false;
                    }
                    else
                    {
                        // The creator is accepted without a second request. Anyone else needs the
                        // member list.
                        if (!doc.result.creatorId.Equals(NetworkUtil.CurrentUser.id))
                        {
                            CXResponse<pptUser[]> CXpptMembers = await NetworkUtil.getPPTMember(pptId);
                            // If the member list cannot be fetched, the method returns false at
                            // once.
                            if (CXpptMembers == null || CXpptMembers.result == null)
                            {
                                _isValidDoc = false;
                                return _isValidDoc;
                            }
                            // The user must appear among the members by userId. For members with
                            // ids A and B, user C gets false.
                            if (CXpptMembers.result.Where(p => p.userId.Equals(NetworkUtil.CurrentUser.id)).FirstOrDefault() == null)
                            {
                                _isValidDoc = false;
                            }
                            else
                            {
                                _isValidDoc = true;
                                // The server's space id is written to the presentation's tags, and
                                // the space id and type are stored on the current user for later
                                // requests.
                                pt.Tags.Add(ConstUtil.SpaceId, doc.result.spaceId);
                                NetworkUtil.CurrentUser.curDocSpaceId = doc.result.spaceId;
                                NetworkUtil.CurrentUser.curDocSpaceType = doc.result.spaceType;
                            }
                        }
                        else
                        {
                            _isValidDoc = true;
                            pt.Tags.Add(ConstUtil.SpaceId, doc.result.spaceId);
                            NetworkUtil.CurrentUser.curDocSpaceId = doc.result.spaceId;
                            NetworkUtil.CurrentUser.curDocSpaceType = doc.result.spaceType;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown. The method then returns whatever
                // _isValidDoc holds at that point.
                log.Error("IsValidDoc", ex);
            }
            return _isValidDoc;
        }

        /// <summary>
        /// 软件升级
        /// </summary>
        public void btnUpdate_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            // The click is logged first. The update dialog opens only when the network is
            // available, and it is modal, owned by PPTApp.Instance.
            SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-软件更新", "", EActionType.click);
            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage message = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning);
                message.Show();
                return;
            }
            UpdateForm win = new UpdateForm();
            win.ShowDialog(PPTApp.Instance);
        }

        /// <summary>
        /// 帮助中心
        /// </summary>
        public void btnHelpCenter_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-帮助中心", "", EActionType.click);
            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage message = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning);
                message.Show();
                return;
            }
            // Opens the help page through Process.Start, which hands the address to the shell's
            // default handler.
            Process.Start("https://help.example/wiki/space/HELP_SPACE_ID?ccm_open_type=lark_wiki_spaceLink");
        }

        /// <summary>
        /// 意见反馈
        /// </summary>
        public void btnFeedback_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-产品反馈", "", EActionType.click);
            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage message = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning);
                message.Show();
                return;
            }
            // Opens the feedback page in the same way, after the same offline check.
            Process.Start("https://support.qq.com/product/PRODUCT_ID");
        }

        public void btnJoinUserGroup_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            try
            {
                // This handler has no network check. Any exception from logging or from the modal
                // form is swallowed.
                SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-客服", "", EActionType.click);
                UserGroupForm userGroupForm = new UserGroupForm();
                userGroupForm.ShowDialog();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 显示超级说明
        /// </summary>
        public string GetSupertip(Microsoft.Office.Core.IRibbonControl control)
        {
            // Tags that have no entry get an empty supertip. myCX, play and teamworker return
            // cached fields that are set elsewhere, while the others read localized text from
            // CommonUtil.ResourceDict. genPPT and AIPPT share one resource key.
            switch (control.Tag.ToString())
            { 
                case "softUpdate":
                    return CommonUtil.ResourceDict["key306"].ToString();
                case "myCX":
                    return _myCXSupertip;
                case "play":
                    return _playSupertip;
                case "superDoc":
                    return CommonUtil.ResourceDict["key246"].ToString();
                case "colla":
                    return CommonUtil.ResourceDict["key247"].ToString();
                case "updateDoc":
                    return CommonUtil.ResourceDict["key248"].ToString();
                case "invite":
                    return CommonUtil.ResourceDict["key249"].ToString();
                case "reviewDoc":
                    return CommonUtil.ResourceDict["key250"].ToString();
                case "share":
                    return CommonUtil.ResourceDict["key305"].ToString();
                case "version":
                    return CommonUtil.ResourceDict["key251"].ToString();
                case "teamworker":
                    return _teamworkerSuperTip;
                case "chat":
                    return CommonUtil.ResourceDict["key258"].ToString();
                case "genPPT":
                    return CommonUtil.ResourceDict["key260"].ToString();
                case "AIPPT":
                    return CommonUtil.ResourceDict["key260"].ToString();
                case "smartPicture":
                    return CommonUtil.ResourceDict["key261"].ToString();
                case "setShare":
                    return CommonUtil.ResourceDict["key263"].ToString();
                case "splitSlide":
                    return CommonUtil.ResourceDict["key264"].ToString();
                case "notice":
                    return CommonUtil.ResourceDict["key266"].ToString();
                case "joinUserGroup":
                    return CommonUtil.ResourceDict["key267"].ToString();
                case "about":
                    return CommonUtil.ResourceDict["key268"].ToString();
                case "helpCenter":
                    return CommonUtil.ResourceDict["key269"].ToString();
                case "feedback":
                    return CommonUtil.ResourceDict["key270"].ToString();
                case "design":
                    // The design and source tags use fixed literals rather than resource keys.
                    return "让彩漩设计师美化您的PPT文稿";
                case "source":
                    return "从模板中插入素材";
            }
            return "";
        }

        /// <summary>
        /// 显示提示信息
        /// </summary>
        public string GetScreenTip(Microsoft.Office.Core.IRibbonControl control)
        {
            // Screen tips follow the same Tag lookup, with an empty string as the default.
            // setShare, splitSlide and notice add a trailing newline, the same ending that
            // InitNotice gives the notice label.
            switch (control.Tag.ToString())
            {
                case "softUpdate":
                    return CommonUtil.ResourceDict["key19"].ToString();
                case "superDoc":
                    return CommonUtil.ResourceDict["key2"].ToString();
                case "colla":
                    return CommonUtil.ResourceDict["key3"].ToString();
                case "updateDoc":
                    return CommonUtil.ResourceDict["key4"].ToString();
                case "invite":
                    return CommonUtil.ResourceDict["key5"].ToString();
                case "reviewDoc":
                    return CommonUtil.ResourceDict["key6"].ToString();
                case "share":
                    return CommonUtil.ResourceDict["key7"].ToString();
                case "version":
                    return CommonUtil.ResourceDict["key8"].ToString();
                case "teamworker":
                    return _teamworkerScreenTip;
                case "chat":
                    return CommonUtil.ResourceDict["key11"].ToString();
                case "genPPT":
                    return CommonUtil.ResourceDict["key12"].ToString();
                case "AIPPT":
                    return CommonUtil.ResourceDict["key12"].ToString();
                case "smartPicture":
                    return CommonUtil.ResourceDict["key13"].ToString();
                case "setShare":
                    return CommonUtil.ResourceDict["key14"].ToString() + "\n";
                case "splitSlide":
                    return CommonUtil.ResourceDict["key15"].ToString() + "\n";
                case "notice":
                    return CommonUtil.ResourceDict["key16"].ToString() + "\n";
                case "joinUserGroup":
                    return CommonUtil.ResourceDict["key17"].ToString();
                case "about":
                    return CommonUtil.ResourceDict["key18"].ToString();
                case "helpCenter":
                    return CommonUtil.ResourceDict["key20"].ToString();
                case "feedback":
                    return CommonUtil.ResourceDict["key21"].ToString();
                case "myCX":
                    return _myCXScreentip;
                case "design":
                    return "设计师美化";
                case "source":
                    return "素材";
            }
            return "";
        }

        /// <summary>
        /// 返回控件是否可用
        /// </summary>
        public bool GetEnabled(Microsoft.Office.Core.IRibbonControl control)
        {
            // Only the listed tags can be disabled. invite and addMember share _inviteEnabled, so
            // they are enabled and disabled together.
            switch (control.Tag.ToString())
            {
                case "teamworker":
                    return _teamworkerEnabled;
                case "invite":
                    return _inviteEnabled;
                case "addMember":
                    return _inviteEnabled;
                case "myCX":
                    return _myCXEnabled;
            }
            return true;
        }

        /// <summary>
        /// 返回控件文字
        /// </summary>
        public string GetLabel(Microsoft.Office.Core.IRibbonControl control)
        {
            // Most labels are cached fields that other code updates before it refreshes the
            // control. AIPPT shares genPPT's label, and smartPicture shows _optimizeContent.
            // Unknown tags get an empty label.
            switch (control.Tag.ToString())
            {
                case "cxMenu":
                    return _cxMenu;
                case "gpMy":
                    return _gpMy;
                case "gpTool":
                    return _gpTool;
                case "setShare":
                    return _setShare;
                case "gpAbout":
                    return _gpAbout;
                case "splitSlide":
                    return _splitSlide;
                case "softUpdate":
                    return _softUpdate;
                case "helpCenter":
                    return _helpCenter;
                case "feedback":
                    return _feedback;
                case "about":
                    return _about;
                case "joinUserGroup":
                    return _joinUserGroup;
                case "gpAI":
                    return _gpAI;
                case "genPPT":
                    return _genPPT;
                case "AIPPT":
                    return _genPPT;
                case "smartPicture":
                    return _optimizeContent;
                case "gpDoc":
                    return _gpDoc;
                case "gpVersion":
                    return _gpVersion;
                case "superDoc":
                    return _superDoc;
                case "reviewDoc":
                    return _reviewDoc;
                case "updateDoc":
                    return _updateDoc;
                case "share":
                    return _share;
                case "colla":
                    return _collaLabel;
                case "chat":
                    return _chatLabel;
                case "version":
                    return _versionLabel;
                case "invite":
                    return _inviteLabel;
                case "notice":
                    return _noticeLabel;
                case "status":
                    return _statusLabel;
                case "teamworker":
                    return _teamworkerLabel;
                case "myCX":
                    return _myCXLabel;
                case "wzt":
                    return _wzt;
                case "dcl":
                    return _dcl;
                case "jxz":
                    return _jxz;
                case "ywc":
                    return _ywc;
                case "syncDoc":
                    return "同步文稿\n";
                case "design":
                    return "设计师美化\n";
                case "source":
                    return "素材\n";
            }
            return "";
        }

        /// <summary>
        /// 页面加载时控件是否显示
        /// </summary>
        public bool GetVisible(Microsoft.Office.Core.IRibbonControl control)
        {
            // addFont and the five reaction buttons are always hidden. gpAI and myCX follow their
            // fields, and every other tag is visible.
            switch (control.Tag.ToString())
            {
                case "gpAI":
                    return aiVisible;
                case "myCX":
                    return _myCXVisible;
                case "addFont":
                    return false;
                case "btnZan":
                case "btnYi":
                case "btnWa":
                case "btnZha":
                case "btnBang":
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 控件是否被勾选
        /// </summary>
        public bool GetChecked(Microsoft.Office.Core.IRibbonControl control)
        {
            // Any tag that is not listed reports checked, because the default is true. Each
            // toggle's state is held in its own field.
            switch (control.Tag.ToString())
            {
                case "notice":
                    return _noticeChecked;
                case "chat":
                    return _chatChecked;
                case "superDoc":
                    return _superDocChecked;
                case "search":
                    return _searchChecked;
                case "genPPT":
                    return _genPPTChecked;
                case "optimizeContent":
                    return _optimizeContentChecked;
                case "smartPicture":
                    return _smartPictureChecked;
                case "colla":
                    return _collaChecked;
                case "version":
                    return _versionChecked;
                case "zan":
                    return _zanChecked;
                case "yi":
                    return _yiChecked;
                case "wa":
                    return _waChecked;
                case "zha":
                    return _zhaChecked;
                case "bang":
                    return _bangChecked;
            }
            return true;
        }

        /// <summary>
        /// 获取成员头像
        /// </summary>
        public Image GetAvatar(Microsoft.Office.Core.IRibbonControl control)
        {
            // Uses control.Id, not Tag. The search order is: the cancel-assign id, then the cached
            // avatar dictionary, then the user list of the cached slide collection for this
            // presentation's document tag. If none of these gives an image, the result is null.
            var pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            CXSlideCollection doc = null;
            if (CommonUtil.DocDic.ContainsKey(pptId))
            {
                doc = CommonUtil.DocDic[pptId];
            }

            var key = control.Id;
            if (control.Id.Equals(ConstUtil.CancelAssign))
            {
                return Properties.Resources.unAssign;
            }
            else if (_teamworkerAvatarDic.ContainsKey(key) && _teamworkerAvatarDic[key] != null)
            {
                // new Bitmap returns a separate copy for the ribbon, and the cached avatar is
                // kept.
                return new Bitmap(_teamworkerAvatarDic[key]);
            }
            else if (doc != null)
            {
                // The user id is the control Id without its first two characters, so Id "ab123"
                // looks up userId "123". An Id shorter than two characters makes Substring throw
                // ArgumentOutOfRangeException.
                var user = doc.userList.Where(p => p.userId.Equals(key.Substring(2))).FirstOrDefault();
                if (user != null)
                {
                    return new Bitmap(user.avatar);
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// 设置控件图片
        /// </summary>
        public Image GetImage(Microsoft.Office.Core.IRibbonControl control)
        {
            // Fixed icons come from the project resources. myCX, personCenter, teamworker, status,
            // notice, softUpdate and about return fields that change with state. Unknown tags get
            // null.
            switch (control.Tag.ToString())
            {
                case "login":
                    return Properties.Resources.login;
                case "myCX":
                    return _myCXImage;
                case "personCenter":
                    return _personCenterImage;
                case "logout":
                    return Properties.Resources.logout;
                case "colla":
                    return Properties.Resources.colla;
                case "superDoc":
                    return Properties.Resources.SuperDoc;
                case "search":
                    return Properties.Resources.search;
                case "updateDoc":
                    return Properties.Resources.updateDoc;
                case "syncDoc":
                    return Properties.Resources.updateDoc;
                case "addFont":
                    return Properties.Resources.font;
                case "splitSlide":
                    return Properties.Resources.splitSlide;
                case "exportVideo":
                    return Properties.Resources.exportVideo;
                case "genPPT":
                    return Properties.Resources.genPpt;
                case "AIPPT":
                    return Properties.Resources.genPpt;
                case "optimizeContent":
                    return Properties.Resources.optimzeContent;
                case "smartPicture":
                    return Properties.Resources.smartPicture;
                case "version":
                    return Properties.Resources.version;
                case "uploadVersion":
                    return Properties.Resources.uploadVersion;
                case "uploadCurSlide":
                    return Properties.Resources.uploadCurSlide;
                case "uploadSelSlide":
                    return Properties.Resources.uploadSelSlides;
                case "invite":
                    return Properties.Resources.invite;
                case "teamworker":
                    return _teamworkerImage;
                case "addMember":
                    return Properties.Resources.addMember;
                case "status":
                    return _statusImage;
                case "wzt":
                    return Properties.Resources.snone;
                case "dcl":
                    return Properties.Resources.stodo;
                case "jxz":
                    return Properties.Resources.sdoing;
                case "ywc":
                    return Properties.Resources.sdone;
                case "chat":
                    return Properties.Resources.discuss;
                case "postion":
                    return Properties.Resources.position;
                case "zan":
                    return Properties.Resources.szan;
                case "yi":
                    return Properties.Resources.syi;
                case "wa":
                    return Properties.Resources.swa;
                case "zha":
                    return Properties.Resources.szha;
                case "bang":
                    return Properties.Resources.sbang;
                case "btnZan":
                    return Properties.Resources.zan;
                case "btnYi":
                    return Properties.Resources.yi;
                case "btnZha":
                    return Properties.Resources.zha;
                case "btnWa":
                    return Properties.Resources.wa;
                case "btnBang":
                    return Properties.Resources.bang;
                case "more":
                    return Properties.Resources.more;
                case "play":
                    return Properties.Resources.play;
                case "share":
                    return Properties.Resources.share;
                case "reviewDoc":
                    return Properties.Resources.reviewDoc;
                case "setShare":
                    return Properties.Resources.setShare;
                case "notice":
                    return _noticeImage;
                case "softUpdate":
                    return _updateImage;
                case "help":
                    return Properties.Resources.help;
                case "helpCenter":
                    return Properties.Resources.helpCenter;
                case "about":
                    return _aboutImage;
                case "feedback":
                    return Properties.Resources.feedBack;
                case "joinUserGroup":
                    return Properties.Resources.callCenter;
                case "design":
                    return Properties.Resources.design;
                case "source":
                    return Properties.Resources.source;
            }
            return null;
        }

        /// <summary>
        /// 设置控件显示内容
        /// </summary>
        public string GetContent(Microsoft.Office.Core.IRibbonControl control)
        {
            // Office calls getContent for dynamic menus. Only the teamworker and myCX tags have
            // content, held in cached fields, and every other tag gets null.
            switch (control.Tag.ToString())
            {
                case "teamworker":
                    return _teamworkerContent;
                case "myCX":
                    return _myCXContent;
            }
            return null;
        }

        /// <summary>
        /// 获取通知图片
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public System.Drawing.Image GetNoticeImage(Microsoft.Office.Core.IRibbonControl control)
        {
            // Returns the image chosen most recently by InitNotice.
            return _noticeImage;
        }

        /// <summary>
        /// 获取通知内容
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public string GetNoticeLabel(Microsoft.Office.Core.IRibbonControl control)
        {
            // Returns the label built most recently by InitNotice, including its unread count and
            // trailing newline.
            return _noticeLabel;
        }

        private async void InitNotice()
        {
            // The defaults are set first, so a logged-out user or a failed request still gets the
            // plain icon and a label with no count.
            _noticeImage = Properties.Resources.notice;
            _noticeLabel = CommonUtil.ResourceDict["key16"].ToString() + "\n";
            if (UserUtil.IsLogin)
            {
                // Requests the first page (0) of unread notices marked important. The count shown
                // below is taken from CommonUtil.UnreadNoticeCnt, not from the length of the
                // response.
                CXResponse<CXNotice[]> noticeList = await NetworkUtil.getUserNoticeAsync(0, "&status=unread", "important");
                if (noticeList != null && noticeList.result != null)
                {
                    // Any unread notice switches the icon to notice1 and adds the count to the
                    // label. A count of 5 gives "(5)"; 99 is the largest number shown, and 150
                    // gives "(99+)".
                    if (CommonUtil.UnreadNoticeCnt > 0)
                    {
                        _noticeImage = Properties.Resources.notice1;
                        if (CommonUtil.UnreadNoticeCnt <= 99)
                        {
                            _noticeLabel = CommonUtil.ResourceDict["key16"].ToString() + "(" + CommonUtil.UnreadNoticeCnt.ToString() + ")\n";
                        }
                        else
                        {
                            _noticeLabel = CommonUtil.ResourceDict["key16"].ToString() + "(99+)\n";
                        }
                    }
                    else
                    {
                        _noticeLabel = CommonUtil.ResourceDict["key16"].ToString() + "\n";
                    }
                }

            }
            // Runs in every case, so the ribbon asks again through the notice getters and shows
            // whichever values were set above.
            RefreshControl(ConstUtil.NoticeButton);
        }
    }
}

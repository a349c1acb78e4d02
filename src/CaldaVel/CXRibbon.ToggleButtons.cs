/*
 * Holds the ribbon's shared static state and the handlers for three toggle buttons that open the
 * to-do, version and discussion task panes. The static constructor sets the labels, tooltips,
 * images, flags and several pane dictionaries before any ribbon callback reads them. Each click
 * handler runs a similar chain of checks: log the click with the presentation's branch tag, check
 * connectivity, ask for login and run InitLoginInfo on success, then stop if a forced update is
 * pending. Once past these checks, a handler hides the other panes, clears their window-keyed
 * dictionaries and refreshes its own pane for the active window's handle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;

using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.Login;
using CaldaVel.View.CXMessage;

namespace CaldaVel
{
    public partial class CXRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// The static constructor runs once before the class is first used, so every static ribbon
        /// field below starts from these values whichever callback the host calls first.
        /// </summary>
        static CXRibbon()
        {
            log = new LogUtil("CaldaVel.CXRibbon");
            _spaceMsg = "";
            // Pane dictionaries map a window to its task pane. The resource, generate, optimize
            // and picture panes use int keys, matching the int window handle the handlers read,
            // while the version and chat dictionaries use string keys.
            HwndResourcePaneDic = new Dictionary<int, CustomTaskPane>();
            HwndVersionPaneDic = new Dictionary<string, CustomTaskPane>();
            HwndChatPaneDic = new Dictionary<string, CustomTaskPane>();
            HwndGenPPTPaneDic = new Dictionary<int, CustomTaskPane>();
            HwndOptimizeContentPaneDic = new Dictionary<int, CustomTaskPane>();
            HwndSmartPicturePaneDic = new Dictionary<int, CustomTaskPane>();
            _originalCXCont = "";
            _updateImage = Properties.Resources.update;
            _updateSupertip = "检查产品更新";
            _updateScreentip = "软件更新";
            _noticeChecked = false;
            _noticeImage = Properties.Resources.notice;
            _noticeLabel = "通知\n";
            _aboutImage = Properties.Resources.about;
            _loginVisble = true;
            _addFont = Properties.Resources.font;

            // ctab：名称
            _cxMenu = "beltevio";
            _superDoc = "文稿\n";
            _gpMy = "账号";
            _gpAI = "歌者AI";
            _gpTool = "实用工具";
            _setShare = "分享\n";
            _gpAbout = "更多";
            _joinUserGroup = "客服\n";
            _splitSlide = "拆分单页";
            _helpCenter = "帮助中心";
            _softUpdate = "软件更新";
            _feedback = "产品反馈";
            _about = "关于";
            _optimizeContent = "图文优化";
            _genPPT = "生成PPT";
            _gpVersion = "幻灯片";

            _myCXVisible = false;
            _addFontVisible = false;
            _updateDoc = "同步文稿";
            _share = "网页查看";

            _collaLabel = "待办\n";
            _reviewDoc = "邀请审阅";
            _gpDoc = "文稿";

            // All toggle buttons start unpressed. The handlers pass these flags to ShowSpaceMsg
            // after refreshing their pane.
            _collaChecked = false;
            _versionChecked = false;
            _chatChecked = false;
            _chatLabel = "讨论\n";
            _versionLabel = "未上传\n";
            _statusLabel = "状态\n";
            _statusImage = Properties.Resources.status;
            _genPPTChecked = false;
            _optimizeContentChecked = false;
            _smartPictureChecked = false;
            _superDocChecked = false;
            _searchChecked = false;

            // 被指派者 Ribbon 初始化
            _teamworkerImage = Properties.Resources.assign;
            _teamworkerLabel = "";
            _teamworkerSuperTip = "未指派\n";
            _teamworkerScreenTip = "未指派\n";
            // The assignee starts with no user id and a disabled control, so nothing shows as
            // assigned until other code fills these fields.
            _teamworkerUserId = null;
            _teamworkerEnabled = false;
            _teamworkerContent = "";

            // 邀请者 Ribbon 初始化
            _inviteEnabled = false;
            _inviteLabel = "文稿成员\n";

            /// 播放
            _playSupertip = "通过彩漩预览当前文稿";

            /// 分享Web端
            _setShareSupertip = "去彩漩Web端查看和分享文稿";

            /// 赞Box
            _zanChecked = false;
            _yiChecked = false;
            _waChecked = false;
            _zhaChecked = false;
            _bangChecked = false;

            // The reaction toggles start both unchecked and hidden.
            _zanVisible = false;
            _yiVisible = false;
            _waVisible = false;
            _zhaVisible = false;
            _bangVisible = false;

            // 状态状态
            _wzt = "无状态";
            _dcl = "待处理";
            _jxz = "进行中";
            _ywc = "已完成";
            // None of the four status options starts checked, so no status appears selected at
            // first.
            _wztChecked = false;
            _dclChecked = false;
            _jxzChecked = false;
            _ywcChecked = false;

            _Instance = null;

            //PPT分支下文稿成员列表中Avatar使用
            _teamworkerAvatarDic = new Dictionary<string, string>();
            _teamworkerNameDic = new Dictionary<string, string>();

            //我的彩漩
            _myCXLabel = "我的\n";
            _myCXSupertip = "我的彩漩\n";
            _myCXScreentip = "我的彩漩\n";
            _myCXImage = Properties.Resources.avatar;
            _myCXEnabled = true;
            _personCenterImage = Properties.Resources.personCenter;
            _myCXContent = "";
            _myCXSpaceId = "";
            // The space dictionary starts empty and maps string keys to CXUser entries.
            _spaceDic = new Dictionary<string, CXUser>();

            // 超级文稿是否已被打开过，标志位，使用该标志位，确保超级文稿返回登录页面后，能够切换帐号
            IsOpenedBySuperDoc = false;
            IsEnablecCache = true;
            // 是否刚更新完
            IsUpgraded = false;

            GrowlScriptToken = "GrowlScriptToken";
        }

        /// <summary>
        /// Looks up an embedded manifest resource by name, ignoring case, and returns its whole
        /// text, or null when no resource name matches. For example, a request for "a.txt" matches
        /// a resource listed as "A.TXT" because the comparison is OrdinalIgnoreCase.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The using block disposes the reader after ReadToEnd. The return inside it
                    // exits at the first match, so any later name that differs only in case is
                    // never read.
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Handles the to-do toggle. The pressed argument is not read; the shown state comes from
        /// RefreshCollaPane and _collaChecked.
        /// </summary>
        public async void btnColla_Click(IRibbonControl control, bool pressed)
        {
            try
            {
                // The branch tag from the active presentation is used here only as the id on the
                // click log entry.
                String pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-待办", pptid, EActionType.click);
                UserUtil.IsValidSpace();
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cxTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cxTip.Show();
                    return;
                }
                // When the user is not logged in, the modal login dialog blocks until it closes.
                // Only a successful login lets the handler go on, and InitLoginInfo runs first.
                if (!UserUtil.IsLogin)
                {
                    LoginForm lf = new LoginForm();
                    lf.ShowDialog();

                    if (UserUtil.IsLogin)
                    {
                        InitLoginInfo();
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

                // Every other pane is hidden and its dictionary cleared, so later lookups in those
                // dictionaries find nothing. The to-do pane and its dictionary are left alone
                // because RefreshCollaPane works with them next.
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
                InvisiblPane(SearchPane);
                HwndSearchPaneDic.Clear();
                InvisiblPane(ResourcePane);
                HwndResourcePaneDic.Clear();
                // 返回幻灯片页签，处于最高，和控件按钮显隐无关
                int hwnd = PPTApp.App.ActiveWindow.HWND;
                RefreshCollaPane(hwnd, true);

                // ShowSpaceMsg receives the to-do flag as it stands after the refresh.
                ShowSpaceMsg(_collaChecked);
            }
            catch (Exception ex)
            {
                log.Error("btnColla_Click", ex);
            }
        }
        /// <summary>
        /// Handles the version toggle. Unlike the to-do handler, it also refuses to act while the
        /// document is upgrading, and it needs the presentation and the first selected slide to be
        /// uploaded.
        /// </summary>
        public async void btnVersion_Click(IRibbonControl control, bool pressed)
        {
            try
            {
                // 版本存在两种情况：1.本地文件刚打开，版本菜单可点击（pptkey已读取，更新可能中，但是不影响版本弹窗）；2.本地文件正在打开中，版本菜单不可点击
                String pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
                UserUtil.IsValidSpace();
                // Here space validity is checked before the log insert, the reverse of the order
                // in the to-do handler.
                SqliteUtil.Instance.InsertLog(ERelationType.version, "彩漩菜单-版本", pptid, EActionType.click);
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cxTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cxTip.Show();
                    
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm lf = new LoginForm();
                    lf.ShowDialog();

                    if (UserUtil.IsLogin)
                    {
                        InitLoginInfo();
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

                // While PPTUtil reports an upgrade in progress, the handler shows a five-second
                // warning and stops without touching any pane.
                if (PPTUtil.IsUpgradingDoc())
                {
                    CXTipMessage cxTip = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                    cxTip.Show();

                    return;
                }

                // 未上传文稿提示
                if (!PPTUtil.IsCXPresention())
                {
                    CXMessage cxMessage = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至彩漩后继续操作。", true);
                    DialogResult result = cxMessage.ShowDialog();
                    // For a presentation not yet uploaded, Cancel or Ignore stops the handler. Any
                    // other result uploads the whole document and then returns, so the version
                    // pane can only open on a later click.
                    if (result == DialogResult.Cancel || result == DialogResult.Ignore)
                    {
                        return;
                    }

                    await NeedUpdateToCX(true);
                    return;
                }
                else
                {
                    // 上传幻灯片提示
                    if (PPTUtil.SelSlide())
                    {
                        // Only the first selected slide's version tag decides whether to prompt.
                        // When that tag is empty and the user confirms, every slide in the
                        // selection is collected, using the 1-based range from 1 to Count, and all
                        // are uploaded together. When the tag is set, nothing is uploaded and the
                        // pane opens directly.
                        if (string.IsNullOrEmpty(PPTApp.App.ActiveWindow.Selection.SlideRange[1].Tags[ConstUtil.SlideVersionIdKey]))
                        {
                            CXMessage cxMessage = new CXMessage(EMessageType.info, "上传幻灯片", "请将幻灯片文稿上传至彩漩后继续操作。", true);
                            if (cxMessage.ShowDialog() != DialogResult.OK)
                            {
                                return;
                            }
                            else
                            {
                                // The loading form opens before the upload and closes after the
                                // success message is dismissed. If the upload throws, the catch
                                // block closes it instead.
                                LoaderUtil.ShowLoadingForm();
                                List<Slide> slides = new List<Slide>();
                                for (var i = 1; i <= PPTApp.App.ActiveWindow.Selection.SlideRange.Count; ++i)
                                {
                                    slides.Add(PPTApp.App.ActiveWindow.Selection.SlideRange[i]);
                                }
                                await PPTUtil.UploadNewLocalSlides(slides, false);
                                CXMessage message = new CXMessage(EMessageType.info, "上传提示", "上传成功。");
                                message.ShowDialog(PPTApp.Instance);
                                LoaderUtil.CloseLoadingForm();
                            }
                        }
                    }
                    else
                    {
                        // With no slide selected, the handler stops before hiding any pane.
                        return;
                    }
                }

                // 返回幻灯片页签，处于最高，和控件按钮显隐无关
                InvisiblPane(SuperDocPane);
                HwndSuperDocPaneDic.Clear();
                InvisiblPane(GenPPTPane);
                HwndGenPPTPaneDic.Clear();
                InvisiblPane(OptimizeContentPane);
                HwndOptimizeContentPaneDic.Clear();
                InvisiblPane(SmartPicturePane);
                HwndSmartPicturePaneDic.Clear();
                InvisiblPane(ChatPane);
                HwndChatPaneDic.Clear();
                InvisiblPane(NoticePane);
                HwndNoticePaneDic.Clear();
                // Unlike the to-do handler, this one also hides the to-do pane and leaves the
                // version pane for RefreshVersionPane.
                InvisiblPane(CollaPane);
                HwndCollaPaneDic.Clear();
                InvisiblPane(SearchPane);
                HwndSearchPaneDic.Clear();
                InvisiblPane(ResourcePane);
                HwndResourcePaneDic.Clear();
                int hwnd = PPTApp.App.ActiveWindow.HWND;
                RefreshVersionPane(hwnd, true);

                ShowSpaceMsg(_versionChecked);
            }
            catch (Exception ex)
            {
                // Closing the loading form here covers an exception thrown during the slide
                // upload, which would otherwise leave the form showing.
                LoaderUtil.CloseLoadingForm();
                log.Error("btnVersion_Click", ex);
            }
        }
        /// <summary>
        /// Handles the discussion toggle. It returns at once when CommonUtil reports no slide
        /// selected, before the connectivity and login checks, and it never calls
        /// UserUtil.IsValidSpace.
        /// </summary>
        public async void btnChat_Click(IRibbonControl control, bool pressed)
        {
            try
            {
                String pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-讨论", pptid, EActionType.click);
                if (!CommonUtil.IsSlideSelected())
                {
                    return;
                }
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cxTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cxTip.Show();

                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm lf = new LoginForm();
                    lf.ShowDialog();

                    if (UserUtil.IsLogin)
                    {
                        InitLoginInfo();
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

                // 讨论存在两种情况: 1.文件刚更新完，讨论菜单可点击； 2.文件正在更新时，讨论菜单不可点击
                if (PPTUtil.IsUpgradingDoc())
                {
                    // A refused click still refreshes the chat button before the five-second
                    // warning is shown.
                    RefreshControl(ConstUtil.ChatButton);
                    CXTipMessage cxMessage = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                    cxMessage.Show();

                    return;
                }

                // 未创建文稿提示
                if (!PPTUtil.IsCXPresention())
                {
                    CXMessage cxMessage = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至彩漩后继续操作。", true);
                    DialogResult result = cxMessage.ShowDialog();
                    // Here Cancel or Abort stops the handler, whereas the version handler checks
                    // Ignore. Otherwise the upload runs: a false result stops the handler, while
                    // true falls through, so the same click goes on to open the chat pane.
                    if (result == DialogResult.Cancel || result == DialogResult.Abort)
                    {
                        return;
                    }

                    if (await NeedUpdateToCX(true) == false)
                    {
                        return;
                    }
                }
                // A selection of more than one slide is refused with a modal message. Reaching the
                // pane needs exactly one selected slide, and PPTUtil.SelSlide must also return
                // true.
                if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
                {
                    CXMessage cxMessage = new CXMessage(EMessageType.info, "讨论提醒", "不能选中多个幻灯片讨论。");
                    cxMessage.ShowDialog(PPTApp.Instance);
                    return;
                }
                // If PPTUtil.SelSlide returns false, the handler ends silently without hiding any
                // pane.
                if (PPTUtil.SelSlide())
                {
                    // 返回幻灯片页签，处于最高，和控件按钮显隐无关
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
                    InvisiblPane(NoticePane);
                    HwndNoticePaneDic.Clear();
                    InvisiblPane(CollaPane);
                    HwndCollaPaneDic.Clear();
                    InvisiblPane(SearchPane);
                    HwndSearchPaneDic.Clear();
                    InvisiblPane(ResourcePane);
                    HwndResourcePaneDic.Clear();
                    int hwnd = PPTApp.App.ActiveWindow.HWND;
                    RefreshChatPane(hwnd, true);

                    ShowSpaceMsg(_chatChecked);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here. This handler opens no loading form, so it has
                // nothing else to close.
                log.Error("btnChat_Click", ex);
            }
        }
    }
}

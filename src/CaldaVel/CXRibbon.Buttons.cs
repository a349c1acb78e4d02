/*
 * Ribbon button callbacks for a PowerPoint add-in, written as part of the partial CXRibbon class.
 * Most handlers pass the same gates in order: a network check, a login prompt that calls
 * InitLoginInfo when it succeeds, and NeedForceUpdate. Handlers that act on the current document
 * then also require that it is not being upgraded, that it is a collaborative document, that it
 * has been saved, and that _spaceMsg is empty. They then open a dialog, a browser URL or a task
 * pane. Pane handlers first hide the other panes with InvisiblPane and clear each pane's
 * dictionary keyed by window handle. They then refresh their own pane for the active window's
 * HWND, so the class-level pane fields, dictionaries and checked flags are shared by all handlers.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using CaldaVel.View.ExportVideo;
using CaldaVel.View.Login;
using CaldaVel.View.Notice;
using CaldaVel.View.SynDoc;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xaml;
using System.Net.NetworkInformation;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;
using Win32 = Microsoft.Win32;
using Forms = System.Windows.Forms;
using Microsoft.Office.Interop.PowerPoint;
using CaldaVel.View;
using CaldaVel.View.Chat;
using Point = System.Drawing.Point;
using System.Windows.Forms;
using CaldaVel.View.Search;
using System.Drawing;
using Microsoft.Win32;

namespace CaldaVel
{
    public partial class CXRibbon : IRibbonExtensibility
    {
        #region 拆分单页
        /// <summary>
        /// Exports each slide of the active presentation as its own .pptx file into a new subfolder
        /// of a folder the user picks, then opens that subfolder. It requires login and a
        /// presentation that has a file path, but it does no network check.
        /// </summary>
        public void btnSplitSlide_Click(IRibbonControl control)
        {
            Presentation presentation = PPTApp.App.ActivePresentation;
            Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog();
            // index has two uses. First it is the numeric suffix used to find a free subfolder
            // name, then it is reset and used to number the exported slide files.
            int index = 1;
            // The folder picker starts at the full path of the process's current working
            // directory.
            dialog.SelectedPath = Path.GetFullPath(".");

            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    // InitLoginInfo returns a Task that is not awaited here, so this handler
                    // continues as soon as InitLoginInfo reaches its first await.
                    InitLoginInfo();
                }
                else
                {
                    return;
                }
            }

            // An empty Path means the presentation has never been written to disk, so there is no
            // name to base the folder and files on.
            if (string.IsNullOrEmpty(presentation.Path))
            {
                CXMessage msg = new CXMessage(EMessageType.info, "拆分单页", "请保存文稿后再进行拆分单页。", false, "确定");
                msg.ShowDialog();
                return;
            }

            if (dialog.ShowDialog() == Forms.DialogResult.OK)
            {
                string folder = dialog.SelectedPath;
                string subFolder;
                // Keeps only the text before the first dot of the file name, so "Q1.plan.pptx"
                // yields "Q1".
                var subFolderTitle = presentation.Name.Split('.')[0];
                subFolder = subFolderTitle;
                // Finds the first folder name that does not exist yet. If "Deck" exists it tries
                // "Deck1" (index becomes 2), then "Deck2", and so on, stopping at the first
                // missing one.
                while (Directory.Exists(folder + "\\" + subFolder))
                {
                    subFolder = subFolderTitle + index.ToString();
                    index++;
                }
                subFolder = folder + "\\" + subFolder;
                Directory.CreateDirectory(subFolder);

                // The reset makes slide files start at _1 however many folder names were tried
                // above.
                index = 1;
                foreach (Slide s in presentation.Slides)
                {
                    // File names use the bare title, not the suffixed folder name, so slide 3
                    // lands at ...\Deck2\Deck_3.pptx. The filter is ".pptx" and the two size
                    // arguments are passed as 0.
                    s.Export(subFolder + "\\" + subFolderTitle + "_" + index.ToString() + ".pptx", ".pptx", 0, 0);
                    index++;
                }
                // The start target is a folder path rather than an executable, so opening it
                // depends on the process being started through the shell, which shows the folder
                // in a maximized window.
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = subFolder;
                startInfo.WindowStyle = ProcessWindowStyle.Maximized;
                Process proc = new Process
                {
                    StartInfo = startInfo
                };
                proc.Start();
            }
        }
        #endregion

        #region 导出视频
        /// <summary>
        /// Opens the video export form modally, owned by PPTApp.Instance, with none of the network
        /// or login gates.
        /// </summary>
        public void btnExportVideo_Click(IRibbonControl control)
        {
            ExportViedoForm exportViedoForm = new ExportViedoForm();
            exportViedoForm.ShowDialog(Entity.PPTApp.Instance);
        }
        #endregion

        #region 比对版本
        /// <summary>
        /// Same gate chain as btnUpdateDoc_Click and ends in the same SyncDoc dialog. It differs at
        /// the save step: here the user can choose to save and continue.
        /// </summary>
        public async void btnCompVerClick(IRibbonControl control)
        {
            Presentation presentation = PPTApp.App.ActivePresentation;
            // Reads the document's branch tag before the try block. The value is only used as the
            // related id in the click log below.
            string branchref = presentation.Tags[ConstUtil.PPTBranchKey];

            try
            {
                // Runs first on each call. Its team warning is read later through _spaceMsg, and
                // no return value is consulted here.
                UserUtil.IsValidSpace();
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-同步文稿", branchref, EActionType.click);
                // When offline, a warning tip is shown with the same 5000 duration value used
                // throughout this file, and the handler stops before any login prompt.
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                // If the login form closes without a login, the handler stops. After a successful
                // login it continues in the same click, without the user pressing again.
                if (!UserUtil.IsLogin)
                {
                    LoginForm loginForm = new LoginForm();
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
                // A true result stops the handler here, before any document check.
                if (NeedForceUpdate())
                {
                    return;
                }
                // Documents still being upgraded are refused with a tip rather than a dialog.
                if (PPTUtil.IsUpgradingDoc())
                {
                    CXTipMessage cXTip = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                // For a document that is not yet collaborative, the user is asked to upload it.
                // Cancel or Ignore aborts. Otherwise NeedUpdateToCX(true) is awaited and the
                // handler ends without syncing, so syncing needs another click.
                if (!PPTUtil.IsCXPresention())
                {
                    CXMessage msg = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至彩漩后继续操作。", true, "确定");
                    var ans = msg.ShowDialog();
                    if (ans == Forms.DialogResult.Cancel || ans == Forms.DialogResult.Ignore)
                    {
                        return;
                    }
                    await NeedUpdateToCX(true);
                    return;
                }

                // The document counts as unsaved when Saved is msoFalse or when it has no path.
                // Any answer other than Cancel saves it in place and the handler goes on to sync.
                if (presentation.Saved == MsoTriState.msoFalse || string.IsNullOrEmpty(presentation.Path))
                {
                    CXMessage msg = new CXMessage(EMessageType.info, "同步提示", "请将你的文稿保存，以便同步。", true, "保存后同步");
                    if (msg.ShowDialog() == Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                    presentation.Save();
                }

                // A non-empty team message from _spaceMsg blocks the action and is shown as the
                // warning text.
                if (!string.IsNullOrEmpty(_spaceMsg))
                {
                    CXMessage msg = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg, false, "确定");
                    msg.ShowDialog();
                    return;
                }

                // The sync dialog is modal and owned by PPTApp.Instance, so the handler returns
                // only after it closes.
                SyncDoc syncDoc = new SyncDoc();
                syncDoc.ShowDialog(Entity.PPTApp.Instance);
            }
            catch (Exception ex)
            {
                log.Error("btnCompareVer_Click", ex);
            }
        }
        #endregion

        #region 从彩漩覆盖
        /// <summary>
        /// Runs the same gates as the sync handlers, including save-then-continue, then overwrites
        /// from the cloud through PPTUtil.CoverCloudByClient. An exception from any step ends the
        /// handler with nothing shown or logged.
        /// </summary>
        public async void btnCoverCloudClick(IRibbonControl control)
        {
            try
            {
                Presentation presentation = PPTApp.App.ActivePresentation;
                UserUtil.IsValidSpace();
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm loginForm = new LoginForm();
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
                if (NeedForceUpdate())
                {
                    return;
                }
                if (PPTUtil.IsUpgradingDoc())
                {
                    CXTipMessage cXTip = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!PPTUtil.IsCXPresention())
                {
                    CXMessage msg = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至彩漩后继续操作。", true, "确定");
                    var ans = msg.ShowDialog();
                    if (ans == Forms.DialogResult.Cancel || ans == Forms.DialogResult.Ignore)
                    {
                        return;
                    }
                    await NeedUpdateToCX(true);
                    return;
                }
                if (presentation.Saved == MsoTriState.msoFalse || string.IsNullOrEmpty(presentation.Path))
                {
                    CXMessage msg = new CXMessage(EMessageType.info, "同步提示", "请将你的文稿保存，以便同步。", true, "保存后同步");
                    if (msg.ShowDialog() == Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                    presentation.Save();
                }
                if (!string.IsNullOrEmpty(_spaceMsg))
                {
                    CXMessage msg = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg, false, "确定");
                    msg.ShowDialog();
                    return;
                }


                // Dispatcher.Invoke is synchronous. The handler waits until CoverCloudByClient has
                // run on the dispatcher's thread at DataBind priority.
                Dispatcher.Invoke(() =>
                {
                    PPTUtil.CoverCloudByClient();
                }, DispatcherPriority.DataBind);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 同步文稿
        /// <summary>
        /// Unlike btnCompVerClick, an unsaved document is never saved here. The prompt is shown and
        /// the handler stops whatever the answer, so the user must save and click again.
        /// </summary>
        public async void btnUpdateDoc_Click(IRibbonControl control)
        {
            Presentation presentation = PPTApp.App.ActivePresentation;
            string branchref = presentation.Tags[ConstUtil.PPTBranchKey];
            try
            {
                UserUtil.IsValidSpace();
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-同步文稿", branchref, EActionType.click);
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm loginForm = new LoginForm();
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
                if (NeedForceUpdate())
                {
                    return;
                }
                if (PPTUtil.IsUpgradingDoc())
                {
                    CXTipMessage cXTip = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!PPTUtil.IsCXPresention())
                {
                    CXMessage msg = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至彩漩后继续操作。", true, "确定");
                    var ans = msg.ShowDialog();
                    if (ans == Forms.DialogResult.Cancel || ans == Forms.DialogResult.Ignore)
                    {
                        return;
                    }
                    await NeedUpdateToCX(true);
                    return;
                }
                // The dialog result is not read, so "save then sync" in the button only closes the
                // prompt.
                if (presentation.Saved == MsoTriState.msoFalse || string.IsNullOrEmpty(presentation.Path))
                {
                    CXMessage msg = new CXMessage(EMessageType.info, "同步提示", "请将你的文稿保存，以便同步。", true, "保存后同步");
                    msg.ShowDialog();
                    return;
                }
                if (!string.IsNullOrEmpty(_spaceMsg))
                {
                    CXMessage msg = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg, false, "确定");
                    msg.ShowDialog();
                    return;
                }

                SyncDoc syncDoc = new SyncDoc();
                syncDoc.ShowDialog(Entity.PPTApp.Instance);
            }
            catch (Exception ex)
            {
                log.Error("btnUpdateDoc_Click", ex);
            }
        }
        #endregion

        #region 协作文稿
        /// <summary>
        /// Opens the collaborative-document pane for the active window. The click is logged before
        /// the try, so this log call runs even when a later gate stops the handler.
        /// </summary>
        public void btnSuperDoc_Click(IRibbonControl control)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-协作文稿", "", EActionType.click);
            try
            {
                UserUtil.IsValidSpace();
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm loginForm = new LoginForm();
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

                if (NeedForceUpdate())
                {
                    return;
                }

                // Each hidden pane's dictionary is cleared as well, so no per-window entry remains
                // for a pane this handler closes. The super-doc pane itself, and the layout pane,
                // are not touched here.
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
                InvisiblPane(SearchPane);
                HwndSearchPaneDic.Clear();
                InvisiblPane(ResourcePane);
                HwndResourcePaneDic.Clear();


                // The active window's HWND keys the pane to open. The second argument true is
                // passed to RefreshSuperDocPane.
                int hwnd = PPTApp.App.ActiveWindow.HWND;
                RefreshSuperDocPane(hwnd, true);

                // Shows the team message according to _superDocChecked as it stands after the
                // refresh call.
                ShowSpaceMsg(_superDocChecked);
            }
            catch (Exception ex)
            {
                log.Error("btnSuperDoc_Click", ex);
            }
        }
        #endregion

        #region AI生成PPT
        /// <summary>
        /// Opens the AI slide-generation pane. The hide list leaves GenPPTPane, OptimizeContentPane
        /// and LayoutPane as they are and hides the other eight.
        /// </summary>
        public void btnGenPPT_Click(IRibbonControl control)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-AI生成PPT", "", EActionType.click);
            try
            {
                UserUtil.IsValidSpace();
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm loginForm = new LoginForm();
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

                if (NeedForceUpdate())
                {
                    return;
                }

                InvisiblPane(SuperDocPane);
                HwndSuperDocPaneDic.Clear();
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
                InvisiblPane(SearchPane);
                HwndSearchPaneDic.Clear();
                InvisiblPane(ResourcePane);
                HwndResourcePaneDic.Clear();

                int hwnd = PPTApp.App.ActiveWindow.HWND;
                // Refreshes the generation pane for this window's handle, then shows the team
                // message according to _genPPTChecked.
                RefreshGenPPTPane(hwnd, true);

                ShowSpaceMsg(_genPPTChecked);

            }
            catch (Exception ex)
            {
                log.Error("btnGenPPT_Click", ex);
            }
        }
        #endregion

        #region AI优化内容
        /// <summary>
        /// Toggle-button callback, where value is the pressed state the ribbon is asking for. It
        /// has no try block, and IsValidSpace and the log call run before the network check.
        /// </summary>
        public void btnOptimizeContent_Click(IRibbonControl control, bool value)
        {
            UserUtil.IsValidSpace();
            SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-AI优化内容", "", EActionType.click);
            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                cXTip.Show();
                // On the offline path and the failed-login path, the flag is forced to false and
                // the control refreshed, so the toggle is drawn unpressed again.
                _optimizeContentChecked = false;
                RefreshControl(ConstUtil.OptimizeContentButton);
                return;
            }
            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    InitLoginInfo();
                }
                else
                {
                    _optimizeContentChecked = false;
                    RefreshControl(ConstUtil.OptimizeContentButton);
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }


            // The requested state is stored only after all gates pass.
            _optimizeContentChecked = value;

            // This list also hides and clears the optimize pane itself, so the on path below
            // builds it fresh for the current window. ResourcePane and LayoutPane are not touched.
            InvisiblPane(GenPPTPane);
            HwndGenPPTPaneDic.Clear();
            InvisiblPane(OptimizeContentPane);
            HwndOptimizeContentPaneDic.Clear();
            InvisiblPane(SmartPicturePane);
            HwndSmartPicturePaneDic.Clear();
            InvisiblPane(VersionPane);
            HwndVersionPaneDic.Clear();
            InvisiblPane(SuperDocPane);
            HwndSuperDocPaneDic.Clear();
            InvisiblPane(ChatPane);
            HwndChatPaneDic.Clear();
            InvisiblPane(NoticePane);
            HwndNoticePaneDic.Clear();
            InvisiblPane(CollaPane);
            HwndCollaPaneDic.Clear();
            InvisiblPane(SearchPane);
            HwndSearchPaneDic.Clear();

            int hwnd = PPTApp.App.ActiveWindow.HWND;
            // On path: the pane for this HWND is refreshed, then made visible. If Visible reads
            // back false, the dictionary is cleared so no hidden entry lingers.
            if (_optimizeContentChecked)
            {
                RefreshOptimizeContentPane(hwnd);
                OptimizeContentPane.Visible = _optimizeContentChecked;
                if (!OptimizeContentPane.Visible)
                {
                    HwndOptimizeContentPaneDic.Clear();
                }
            }
            else
            {
                // Off path: hides every pane still listed in the dictionary, then empties it.
                foreach (int key in HwndOptimizeContentPaneDic.Keys)
                {
                    HwndOptimizeContentPaneDic[key].Visible = false;
                }
                HwndOptimizeContentPaneDic.Clear();
            }

            // The team message follows the toggle's final state.
            ShowSpaceMsg(_optimizeContentChecked);

        }
        #endregion


        #region AI生成图片
        /// <summary>
        /// Opens the AI picture pane after the usual gates. It hides and clears nine other panes,
        /// leaving only LayoutPane and the picture pane itself.
        /// </summary>
        public void btnSmartPicture_Click(IRibbonControl control)
        {
            try
            {
                UserUtil.IsValidSpace();
                SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-AI生成图片", "", EActionType.click);
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm loginForm = new LoginForm();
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

                if (NeedForceUpdate())
                {
                    return;
                }

                InvisiblPane(SuperDocPane);
                HwndSuperDocPaneDic.Clear();
                InvisiblPane(GenPPTPane);
                HwndGenPPTPaneDic.Clear();
                InvisiblPane(OptimizeContentPane);
                HwndOptimizeContentPaneDic.Clear();
                InvisiblPane(VersionPane);
                HwndVersionPaneDic.Clear();
                InvisiblPane(ChatPane);
                HwndChatPaneDic.Clear();
                InvisiblPane(NoticePane);
                HwndNoticePaneDic.Clear();
                InvisiblPane(CollaPane);
                HwndCollaPaneDic.Clear();
                InvisiblPane(SearchPane);
                HwndSearchPaneDic.Clear();
                InvisiblPane(ResourcePane);
                HwndResourcePaneDic.Clear();

                int hwnd = PPTApp.App.ActiveWindow.HWND;
                // Refreshes the picture pane for the active window's handle, then shows the team
                // message according to _smartPictureChecked.
                RefreshSmartPicturePane(hwnd, true);

                ShowSpaceMsg(_smartPictureChecked);
            }
            catch (Exception ex)
            {
                log.Error("btnSmartPicture_Click", ex);
            }
        }
        #endregion

        #region 确保登录后执行
        /// <summary>
        /// Post-login setup run in a fixed order: success tip, menus enabled, user info loaded,
        /// then IsValidDoc awaited before InitMyCXMenu is awaited, and notices initialized last. It
        /// always returns true. Callers in this file do not await it, so everything after its first
        /// await runs after the caller has moved on.
        /// </summary>
        private async Task<bool> InitLoginInfo()
        {
            CXTipMessage cXTip = new CXTipMessage("登录：登录成功", EMessageType.success, 5000);
            cXTip.Show();
            ChangeMenuEable(true);
            LoadUserInfo();
            await IsValidDoc();
            await InitMyCXMenu();
            InitNotice();
            return true;
        }
        #endregion

        #region 版本管理
        /// <summary>
        /// Opens the version pane. It has no IsValidSpace call, no click log and no document
        /// checks, only the network, login and forced-update gates.
        /// </summary>
        public async void btnVersion_Click(IRibbonControl control)
        {
            try
            {
                // Declared up front, but assigned only after the other panes are hidden, from the
                // window active at that moment.
                int hwnd;


                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm loginForm = new LoginForm();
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


                if (NeedForceUpdate())
                {
                    return;
                }

                // Hides and clears nine panes, which leaves the version pane and LayoutPane as
                // they are.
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
                InvisiblPane(CollaPane);
                HwndCollaPaneDic.Clear();
                InvisiblPane(SearchPane);
                HwndSearchPaneDic.Clear();
                InvisiblPane(ResourcePane);
                HwndResourcePaneDic.Clear();

                hwnd = PPTApp.App.ActiveWindow.HWND;
                RefreshVersionPane(hwnd, true);
            }
            catch (Exception ex)
            {
                log.Error("btnVersion_Click", ex);
            }
        }
        #endregion


        #region 资源搜索
        /// <summary>
        /// Opens the resource search pane with the network, login and forced-update gates only, and
        /// no IsValidSpace call or click log.
        /// </summary>
        public void btnResource_Click(IRibbonControl control)
        {
            try
            {
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm loginForm = new LoginForm();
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

                if (NeedForceUpdate())
                {
                    return;
                }

                // Hides and clears nine panes, which leaves the resource pane and LayoutPane as
                // they are.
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
                InvisiblPane(SearchPane);
                HwndSearchPaneDic.Clear();

                int hwnd = PPTApp.App.ActiveWindow.HWND;
                RefreshResourcePane(hwnd, true);
            }
            catch (Exception ex)
            {
                log.Error("btnVersion_Click", ex);
            }
        }
        #endregion

        #region AI助手
        /// <summary>
        /// Opens a fixed web page through the shell, with no login, network or update gate.
        /// </summary>
        public void btnAIPPT_Click(IRibbonControl control)
        {
            Process.Start("https://slides-assistant.example/homepage");
        }
        #endregion

        #region 更多设计
        /// <summary>
        /// Opens the design web page for the current collaborative document after the full gate
        /// chain. Unlike the sync handlers it has no save or team-message check. Its click log uses
        /// ERelationType.version with the branch tag.
        /// </summary>
        public async void btnDesign_Click(IRibbonControl control)
        {
            Presentation presentation = PPTApp.App.ActivePresentation;
            string branchref = presentation.Tags[ConstUtil.PPTBranchKey];
            try
            {
                UserUtil.IsValidSpace();
                SqliteUtil.Instance.InsertLog(ERelationType.version, "彩漩菜单-版本", branchref, EActionType.click);
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm loginForm = new LoginForm();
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

                if (NeedForceUpdate())
                {
                    return;
                }
                if (PPTUtil.IsUpgradingDoc())
                {
                    CXTipMessage cXTip = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!PPTUtil.IsCXPresention())
                {
                    CXMessage msg = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至彩漩后继续操作。", true, "确定");
                    var ans = msg.ShowDialog();
                    if (ans == Forms.DialogResult.Cancel || ans == Forms.DialogResult.Ignore)
                    {
                        return;
                    }
                    await NeedUpdateToCX(true);
                    return;
                }

                // The document key tag is appended to the RegisterUrl app setting with "design/"
                // between them. With key abc the URL is the RegisterUrl value followed by
                // design/abc, so the setting has to end with a slash.
                string key = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                Process.Start(ConfigurationManager.AppSettings["RegisterUrl"] + "design/" + key);
            }
            catch (Exception ex)
            {
                log.Error("btnVersion_Click", ex);
            }
        }
        #endregion

        #region 协作
        /// <summary>
        /// Opens the collaboration pane. This is the only handler in this file that hides
        /// LayoutPane. It has no awaits and no IsValidSpace call.
        /// </summary>
        public async void btnColla_Click(IRibbonControl control)
        {
            try
            {
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTip = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTip.Show();
                    return;
                }
                if (!UserUtil.IsLogin)
                {
                    LoginForm loginForm = new LoginForm();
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

                if (NeedForceUpdate())
                {
                    return;
                }


                // Hides and clears ten panes, which leaves only the collaboration pane as it is.
                InvisiblPane(SuperDocPane);
                HwndSuperDocPaneDic.Clear();
                InvisiblPane(GenPPTPane);
                HwndGenPPTPaneDic.Clear();
                InvisiblPane(OptimizeContentPane);
                HwndOptimizeContentPaneDic.Clear();
                InvisiblPane(SmartPicturePane);
                HwndSmartPicturePaneDic.Clear();
                InvisiblPane(LayoutPane);
                HwndLayoutPaneDic.Clear();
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

                int hwnd = PPTApp.App.ActiveWindow.HWND;
                RefreshCollaPane(hwnd, true);

            }
            catch (Exception ex)
            {
                log.Error("btnVersion_Click", ex);
            }
        }
        #endregion

        #region 播放文稿
        /// <summary>
        /// Opens the latest version of the current collaborative document in the browser. There is
        /// no network check here. It needs login, no forced update, and a collaborative document,
        /// and anything else gets an information dialog.
        /// </summary>
        public void btnPlay_Click(IRibbonControl control)
        {
            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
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

            if (NeedForceUpdate())
            {
                return;
            }

            if (!PPTUtil.IsCXPresention())
            {
                CXMessage msg = new CXMessage(EMessageType.info, "预览提醒", "当前文稿不是彩漩协作文稿，无法预览。", false, "确定");
                msg.ShowDialog();
                return;
            }
            // Builds the RegisterUrl value + "docs/" + key + "/LATEST/view", so key abc gives
            // docs/abc/LATEST/view after the setting's text.
            string key = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            Process.Start(ConfigurationManager.AppSettings["RegisterUrl"] + "docs/" + key + "/LATEST/view");
        }
        #endregion


    }
}

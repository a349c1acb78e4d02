/*
 * Drives the add-in's ribbon: login, version checks and forced updates, real-time notices over a
 * Socket.IO connection, task-pane toggling, and uploading, sharing and playing the active
 * presentation. A successful login in btnLogin_Click starts CheckVersion, InitNotice, InitColla
 * and MonitorNotice without waiting for any of them. Several handlers repeat an inline login
 * prompt and then call NeedForceUpdate, which can save and close every open presentation and kill
 * the host process. Task panes are tracked per document window in dictionaries. Presentation and
 * slide tags (document key, branch, version ids, upload flags) carry the file's server identity
 * between calls. The static members socket, IsUpgraded and _isValidDoc are shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using CaldaVel.Utils;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Office.Tools.Ribbon;
using System.IO;
using System.Windows.Forms;
using System.IO.Pipes;
using System.Diagnostics;
using CaldaVel.Properties;
using System.Windows.Forms.Integration;
using CaldaVel.View.Update;
using Microsoft.Office.Interop.PowerPoint;
using SocketIOClient;
using CaldaVel.View.SlideVersion;
using CaldaVel.Entity;
using NAudio.Wave;
using CaldaVel.View.Nofity;
using CaldaVel.View.Chat;
using NLog;
using System.Net;
using CaldaVel.View.JoinUserGroup;
using CaldaVel.View.Login;
using System.Runtime.InteropServices;
using CaldaVel.View.SharedDoc;
using System.Xml.Linq;
using CaldaVel.View.SuperDoc;
using CaldaVel.View.Teamworker;
using System.Management;
using Microsoft.Office.Interop.PowerPoint;
using MessageBox = System.Windows.Forms.MessageBox;
using System.Text.Json;
using System.Configuration;


namespace CaldaVel
{
    /// <summary>
    /// CXMenu类用于处理PowerPoint插件中的菜单和相关操作。
    /// 包括初始化菜单功能、处理菜单事件并实现相关业务逻辑。
    /// </summary>
    public partial class CXMenu : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        // 日志工具，用于记录运行时的信息和错误日志
        private LogUtil log = new LogUtil();
        // Socket.IO 客户端，用于与服务器进行实时通信
        public static SocketIO socket;

        // 用于标记是否已更新
        public static bool IsUpgraded;

        /// <summary>
        /// Designer container for the ribbon's components. The ribbon tab and groups below are the
        /// containers that hold the buttons used by the handlers in this class.
        /// </summary>
        private System.ComponentModel.IContainer components;
        internal RibbonTab pridevelTab;
        internal RibbonGroup group1;
        internal RibbonGroup group2;
        internal RibbonGroup group3;
        internal RibbonGroup gpColl;
        internal RibbonGroup group4;
        internal RibbonGroup gpNotice;
        internal RibbonGroup gpAccount;

        // 侧边栏面板（按窗口句柄记录）
        private Microsoft.Office.Tools.CustomTaskPane CollaPane;
        /// <summary>
        /// These fields hold the pane last created or refreshed by the Refresh*Pane methods. The
        /// handlers show, hide or reuse it through these references.
        /// </summary>
        private Microsoft.Office.Tools.CustomTaskPane SuperDocPane;
        private Microsoft.Office.Tools.CustomTaskPane NoticePane;
        private Microsoft.Office.Tools.CustomTaskPane VersionPane;
        private Microsoft.Office.Tools.CustomTaskPane ChatPane;
        private Microsoft.Office.Tools.CustomTaskPane AllDocPane;
        private Microsoft.Office.Tools.CustomTaskPane SharedDocPane;
        private Microsoft.Office.Tools.CustomTaskPane TeamworkerListPane;
        /// <summary>
        /// Version and chat panes use string keys. RefreshVersionList builds a key from the window
        /// handle followed by the slide's version id, so handle 1234 and version "v9" give
        /// "1234v9".
        /// </summary>
        private static Dictionary<string, Microsoft.Office.Tools.CustomTaskPane> HwndVersionPaneDic;
        private static Dictionary<string, Microsoft.Office.Tools.CustomTaskPane> HwndChatPaneDic;
        /// <summary>
        /// The remaining panes are keyed by the integer window handle alone. Logout clears the
        /// superdoc and colla dictionaries but keeps the others.
        /// </summary>
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndCollaPaneDic = new Dictionary<int, Microsoft.Office.Tools.CustomTaskPane>();
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndSuperDocPaneDic = new Dictionary<int, Microsoft.Office.Tools.CustomTaskPane>();
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndNoticePaneDic = new Dictionary<int, Microsoft.Office.Tools.CustomTaskPane>();
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndAllDocPaneDic = new Dictionary<int, Microsoft.Office.Tools.CustomTaskPane>();
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndSharedDocPaneDic = new Dictionary<int, Microsoft.Office.Tools.CustomTaskPane>();
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndTeamworkerListPaneDic = new Dictionary<int, Microsoft.Office.Tools.CustomTaskPane>();

        // 当前用户对各幻灯片的表态
        private Dictionary<string, List<CXLike>> SlideDataDic = new Dictionary<string, List<CXLike>>();

        // 对话框的父窗口
        private IWin32Window ParentForm;

        // 文稿上传记录
        private UploadPost post;

        // 静态属性，用于检查当前文档是否有效
        public static bool _isValidDoc { get; set; }

        /// <summary>
        /// 测试方法，用于调试验证，当前未实现具体功能。
        /// </summary>
        private void test()
        {
            
        }

        /// <summary>
        /// 异步初始化协作功能的方法，用于检查和更新文档的协作状态。
        /// 该方法会检查文件的上传状态、网络连接，并更新界面上的状态。
        /// </summary>
        private async void InitColla()
        {
            // 未登录或无网络时不更新
            if (NetworkUtil.CurrentUser == null || !CommonUtil.IsInternetAvailable())
            {
                return;
            }

            // 文稿未上传时显示默认文字
            if (!PPTUtil.IsCXPresention(PPTApp.App.ActivePresentation))
            {
                // A presentation not linked to the server shows the plain to-do label without a
                // count, and SetCollaBtnMsg is not called for it.
                btnColla.Label = "待办\n";
                return;
            }

            // 刷新待办数量
            SetCollaBtnMsg();
        }

        /// <summary>
        /// 刷新更新可执行文件的方法。
        /// 该方法检查指定目录，如果发现新版本的更新文件，则替换旧文件。
        /// 主要用于处理预下载的更新文件，并应用到程序中。
        /// </summary>
        private void RefreshUpdateExe()
        {
            // 获取应用程序的路径和预更新路径
            string appPath = CommonUtil.GetAppPath();
            // The staged updater sits in a PreUpdate subfolder of the application path. The
            // destination is the updater beside the add-in.
            string PreUpdatePath = appPath + "PreUpdate";
            string srcPreUpdatePath = PreUpdatePath + "\\UpdateCaldaVel.exe";
            string dstPath = CommonUtil.GetAppPath() + "\\UpdateCaldaVel.exe";

            try
            {
                // 如果预更新路径存在并且包含更新文件
                if (Directory.Exists(PreUpdatePath) && File.Exists(srcPreUpdatePath))
                {
                    // 删除旧的更新文件并移动新的文件到目标路径
                    File.Delete(dstPath);
                    // The old file is deleted first because File.Move throws when the destination
                    // already exists. The staged copy is moved, not copied, so a later check finds
                    // nothing to apply.
                    File.Move(srcPreUpdatePath, dstPath);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 清理更新文件：本地已是最新版本时，删除临时目录中上次下载的更新包。
        /// </summary>
        private void CleanUpdate()
        {
            try
            {
                string latestFile = ThisAddIn.UpdateInfo.latestVersionFile;
                // The cached package is kept whenever its file name is empty, the latest version
                // does not parse, or the server's version is newer than the running assembly. A
                // server version of 2.1.0 against a running 2.1.0 deletes the zip. A server
                // version of 2.2.0 keeps it.
                if (string.IsNullOrEmpty(latestFile)
                    || !Version.TryParse(ThisAddIn.UpdateInfo.latestVersion, out Version latestVersion)
                    || latestVersion > System.Reflection.Assembly.GetExecutingAssembly().GetName().Version)
                {
                    return;
                }

                // The package is looked up in the system temp folder under the server-given file
                // name, the same path NeedForceUpdate waits on.
                string zipFilePath = Path.Combine(Path.GetTempPath(), latestFile);
                if (File.Exists(zipFilePath))
                {
                    File.Delete(zipFilePath);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 刷新PowerPoint文件的方法，用于更新文件的ID和标签信息。
        /// 从服务器获取最新的PPT文件信息，并更新本地的标签数据。
        /// </summary>
        private async void RefreshPPT()
        {
            // 检查当前PowerPoint文件是否有有效的PPT Key标签
            string pptkey = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            // Only keys with the "ppt_" prefix are looked up in the server's map. The map returns
            // the replacement document id, its branches and a version id for each slide name.
            if (!string.IsNullOrEmpty(pptkey) && pptkey.StartsWith("ppt_"))
            {
                // 异步获取最新的PPT文件信息
                CXResponse<CXPPTMap> res = await NetworkUtil.getPPTMapAsync(pptkey);
                if (res != null && res.result != null)
                {
                    CXPPTMap map = res.result;

                    // 更新PPT的标签信息
                    PPTApp.App.ActivePresentation.Tags.Add(ConstUtil.PPTKey, map.newId);
                    // Tags.Add on an existing tag name overwrites its value. The document key now
                    // holds the new id, and the branch key holds the first branch value, or the
                    // default when the map has no branches.
                    PPTApp.App.ActivePresentation.Tags.Add(ConstUtil.PPTBranchKey, map.branchs.Values.FirstOrDefault());

                    // 遍历每个幻灯片，更新版本标签和MD5值
                    foreach (Slide slide in PPTApp.App.ActivePresentation.Slides)
                    {
                        // Slides are matched to version ids by slide name, and the first match
                        // wins. A slide with no matching name keeps its old version tag but still
                        // gets a freshly computed MD5 tag.
                        foreach (string name in map.versions.Keys)
                        {
                            if (slide.Name.Equals(name))
                            {
                                slide.Tags.Add(ConstUtil.SlideVersionIdKey, map.versions[name]);
                                break;
                            }
                        }
                        PPTUtil.SlideAddMD5Tag(slide);
                    }
                }
            }
        }

        /// <summary>
        /// 异步初始化通知功能的方法。
        /// 该方法通过访问通知服务获取当前用户的未读通知数量，并更新相关界面信息。
        /// </summary>
        private async void InitNotice()
        {
            // 检查用户是否已登录，未登录时直接返回
            if (!UserUtil.IsLogin)
            {
                return;
            }

            try
            {
                // 调用接口获取未读通知数量
                CXResponse<int> res = await NetworkUtil.getUnReadNoticeCntAsync();

                // Only a successful response replaces the unread count. A failed response, or any
                // exception such as a null response, leaves the previous count.
                if (res.success)
                {
                    // 更新未读通知数量
                    CommonUtil.UnreadNoticeCnt = res.result;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 根据PPT ID加入协作房间。
        /// </summary>
        public static async void JoinDocRoom(string pptId)
        {
            // The room can only be joined once MonitorNotice has created the connection. Otherwise
            // the call returns silently.
            if (socket == null)
            {
                return;
            }
            // The handlers are attached after the entrance message is sent. docUpgraded sets the
            // shared static IsUpgraded flag. The other events are only written to the console.
            await socket.EmitAsync("entrance", pptId);

            socket.On("entranced", data =>
            {
                Console.WriteLine(data);
            });

            socket.On("docUpgraded", data =>
            {
                Console.WriteLine(data);
                IsUpgraded = true;
            });
        }

        /// <summary>
        /// 监听通知消息的方法。
        /// 连接到通知服务器并处理通知消息。
        /// </summary>
        private async void MonitorNotice()
        {
            // 再次登录时先断开上一次的连接
            if (socket != null)
            {
                // Disconnecting before replacing the field leaves only one live connection when a
                // user logs in again.
                await socket.DisconnectAsync();
            }

            // The connection goes to the RegisterUrl app setting at the path /api/socket.io. It
            // uses WebSocket transport and allows up to 500000 reconnection attempts.
            socket = new SocketIO(new Uri(ConfigurationManager.AppSettings["RegisterUrl"]), new SocketIOOptions()
            {
                Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
                Reconnection = true,
                ReconnectionAttempts = 500000,
                AutoUpgrade = true,
                Path = "/api/socket.io",
            });

            // 连上前先挂上连接事件，首次连上时也发送 init
            socket.OnConnected += async (sender, e) =>
            {
                // The OnConnected handler is attached before ConnectAsync, so the init message
                // with the user's token is sent on the first connection. It reads
                // NetworkUtil.CurrentUser at that moment.
                await socket.EmitAsync("init", "user", NetworkUtil.CurrentUser.token);
            };

            await socket.ConnectAsync();

            // internalError, inited and initError are only logged to the console. The error text
            // read in initError is not used further.
            socket.On("internalError", data =>
            {
                Console.WriteLine(data);
            });

            socket.On("inited", data =>
            {
                Console.WriteLine(data);
            });

            socket.On("initError", data =>
            {
                Console.WriteLine(data);
                string error = data.GetValue<string>();
            });

            // A notice arrives as a JSON array, and only its first element is passed on. A
            // malformed payload or an empty array throws, and the empty catch drops it.
            socket.On("notice", data =>
            {
                Console.WriteLine(data);
                try
                {
                    CXNotice[] vals = JsonSerializer.Deserialize<CXNotice[]>(data.ToString());
                    RefreshNotice(vals[0]);
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// 刷新通知的方法。
        /// 更新通知图标和未读数量，并重新获取通知。
        /// </summary>
        /// <param name="item">通知对象，包含类型和内容。</param>
        private void RefreshNotice(CXNotice item)
        {
            // The notice icon switches and the count rises at once for immediate feedback.
            // InitNotice then replaces the count with the server's number when its request
            // succeeds.
            btnNotice.Image = Resources.notice1;
            CommonUtil.UnreadNoticeCnt++;
            InitNotice();
        }

        /// <summary>
        /// 检查是否需要强制更新插件的方法。
        /// 如果需要更新，强制关闭所有文档并启动更新程序。
        /// </summary>
        /// <returns>如果需要强制更新返回true，否则返回false。</returns>
        private bool NeedForceUpdate()
        {
            bool forceUpdate = false;
            // The second argument passed to the updater is "1" in the non-PowerPoint host and "0"
            // in PowerPoint.
            string isWps = "0";

            try
            {
                if (PPTApp.IsPowerPoint == false)
                {
                    isWps = "1";
                }

                // Nothing happens unless PPTUtil.ForceUpdated is set. Once it is, every open
                // presentation is saved and closed before the updater starts.
                if (PPTUtil.ForceUpdated)
                {
                    forceUpdate = true;
                    MessageBox.Show("请升级插件后继续操作，编辑操作已保存。", "升级提示", 
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    foreach (Presentation p in PPTApp.App.Presentations)
                    {
                        p.Save();
                        p.Close();
                    }

                    // The package path is built from the temp folder and the server's package file
                    // name, the same file that CleanUpdate removes once it is outdated.
                    string zipFilePath =
                        $"{Path.GetTempPath()}\\{ThisAddIn.UpdateInfo.latestVersionFile}";

                    if (File.Exists(zipFilePath))
                    {
                        long fileSize = new FileInfo(zipFilePath).Length, lastSize = -1;

                        // 安装包仍在下载时稍候再看；不再变大（下载中断或损坏）时不再等待
                        while (fileSize != ThisAddIn.UpdateInfo.latestVersionFileSize && fileSize != lastSize)
                        {
                            System.Threading.Thread.Sleep(3000);
                            lastSize = fileSize;
                            fileSize = new FileInfo(zipFilePath).Length;
                        }

                        if (fileSize == ThisAddIn.UpdateInfo.latestVersionFileSize)
                        {
                            // Only a complete package starts the updater, with the zip path and
                            // host flag as arguments. An incomplete package is left in place, but
                            // the host is still killed below.
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory + "UpdateCaldaVel.exe",
                                zipFilePath + " " + isWps);
                        }
                    }
                    
                    // Whether or not the updater started, the first process found under the host's
                    // process name is killed.
                    if (PPTApp.IsPowerPoint == true)
                    {
                        Process.GetProcessesByName("POWERPNT").ToList()[0].Kill();
                    }
                    else
                    {
                        Process.GetProcessesByName("wpp").ToList()[0].Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged. The method still returns true once the force flag was
                // seen, because forceUpdate is set before any call that can throw.
                log.Error("NeedForceUpdate", ex);
            }

            return forceUpdate;
        }

        /// <summary>
        /// 检查版本的方法。
        /// 判断当前插件和更新文件的版本，决定是否进行升级。
        /// </summary>
        private async void CheckVersion()
        {
            // 如果未登录，不进行后续操作
            if (!UserUtil.IsLogin)
            {
                return;
            }

            // 清理更新文件
            CleanUpdate();

            // 初始化状态
            ParentForm = PPTApp.Instance;

            // The whole update check needs the network. When offline, neither the updater refresh
            // nor the force logic below runs.
            if (CommonUtil.IsInternetAvailable())
            {
                // 刷新文件状态
                RefreshUpdateExe();

                // 获取最新版本判断是否强制更新
                ThisAddIn.UpdateInfo = await NetworkUtil.HasNewVersion();
                // The server's update info is stored on ThisAddIn.UpdateInfo. Every later step,
                // including CleanUpdate on the next check, reads it from there.
                if (ThisAddIn.UpdateInfo != null && ThisAddIn.UpdateInfo.latestVersion != null)
                {
                    // 判断是不是有效的文稿
                    IsValidDoc();

                    // 获取更新文件版本
                    string curPath = AppDomain.CurrentDomain.BaseDirectory;
                    // The update info file lives in the temp folder. Any earlier copy is deleted
                    // so that a stale file is never parsed.
                    string UpdateInfoPath = Path.Combine(Path.GetTempPath(), UpdateInfo.UpdateInfoFile);
                    if (File.Exists(UpdateInfoPath))
                    {
                        File.Delete(UpdateInfoPath);
                    }

                    WebClient webClient = new WebClient();
                    // The update info XML is downloaded synchronously. Its UpdateVersion/Version
                    // element is compared with the package version reported by the server.
                    webClient.DownloadFile(ThisAddIn.UpdateInfo.UpdateInfoUrl, UpdateInfoPath);
                    XDocument xmlDoc = XDocument.Load(UpdateInfoPath);
                    var updateVersion = xmlDoc.Elements("UpdateVersion").FirstOrDefault();
                    string updateFileVersion = updateVersion.Element("Version").Value;
                    
                    // A mismatch cancels a forced update. A server package version of 2.3 against
                    // an info file saying 2.2 sets forceUpdate to 0 and leads to the
                    // optional-update path below.
                    if (!string.Equals(updateFileVersion, ThisAddIn.UpdateInfo.latestVersionFileVersion))
                    {
                        ThisAddIn.UpdateInfo.forceUpdate = 0;
                    }

                    // A forced update runs only when the host window is not minimized and no
                    // UpdateCaldaVel process is already running. NeedForceUpdate then acts on its
                    // own flag, the updater starts with the package file name and "0", and the
                    // application quits.
                    if (ThisAddIn.UpdateInfo.forceUpdate == 1 && PPTApp.Minimized == false)
                    {
                        Process[] proc = Process.GetProcessesByName("UpdateCaldaVel");
                        if (proc.Length == 0)
                        {
                            NeedForceUpdate();

                            Process.Start(curPath + "UpdateCaldaVel.exe", ThisAddIn.UpdateInfo.latestVersionFile + " 0");
                            PPTApp.App.Quit();
                        }
                    }
                }

                // 如果强制更新则显示消息，退出当前进程
                if (PPTUtil.ForceUpdated)
                {
                    MessageBox.Show("请升级插件后继续操作，编辑操作已保存。", "升级提示",
                                    MessageBoxButtons.OK, MessageBoxIcon.Question);
                    PPTApp.App.Quit();
                }
                else
                {
                    // 检查服务端是否有新版本
                    if (ThisAddIn.UpdateInfo != null && ThisAddIn.UpdateInfo.latestVersion != null)
                    {
                        // 如果不是强制更新且已登录，则进行更新判断
                        if (ThisAddIn.UpdateInfo.forceUpdate == 0 && UserUtil.IsLogin)
                        {
                            // For optional updates, CheckUpgrade decides IsUpdate. When it is
                            // true, the tip group and update button replace the upgrade button.
                            // The second IsUpdate check repeats this for forced-update info that
                            // reached this point.
                            ThisAddIn.CheckUpgrade();
                            if (ThisAddIn.UpdateInfo.IsUpdate)
                            {
                                this.gpTip.Visible = true;
                                this.btnUpdate.Visible = true;
                                this.btnUpgrade.Visible = false;
                            }
                        }

                        // 如果有新版本，显示更新菜单
                        if (ThisAddIn.UpdateInfo.IsUpdate)
                        {
                            this.gpTip.Visible = true;
                            this.btnUpdate.Visible = true;
                            this.btnUpgrade.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理窗口激活事件，主要用于刷新PPT状态及UI显示
        /// </summary>
        /// <param name="Pres">当前活动的Presentation对象</param>
        /// <param name="Wn">当前活动的DocumentWindow对象</param>
        private void Application_WindowActivate(Presentation Pres, DocumentWindow Wn)
        {
            // 检查并设置当前文档的状态
            IsValidDoc();

            // 获取当前PPT的唯一标识
            var pptid = Pres.Tags[ConstUtil.PPTKey];

            // 刷新当前幻灯片中已打开的聊天信息
            RefreshOpenChatCount();

            // 初始化协作相关的功能
            InitColla();

            // 如果PPT标识为空，表示文档未上传，只设置提示信息
            if (string.IsNullOrEmpty(pptid))
            {
                // 设置播放和分享按钮的提示信息
                btnPlay.SuperTip = "将此文稿上传到彩漩，即可在线播放";
                // Without a document key, the play and share tips tell the user to upload first.
                // No team, document or member refresh is done.
                btnShare.SuperTip = "将此文稿上传到彩漩，即可分享传播";
            }
            else
            {
                // 设置播放和分享按钮的提示信息
                btnPlay.SuperTip = "通过彩漩播放";
                btnShare.SuperTip = "通过彩漩分享";

                // 隐藏未启用的按钮
                btnZan.Visible = false;
                // For a linked presentation, the stance display buttons are hidden on each
                // activation. RefreshTeam and RefreshPPT are async void and RefreshMemberList is
                // not awaited, so all of them may finish after this handler returns, in no fixed
                // order.
                btnYi.Visible = false;
                btnZha.Visible = false;
                btnBang.Visible = false;
                btnWa.Visible = false;

                // 刷新团队列表
                RefreshTeam();

                // 刷新PPT状态
                RefreshPPT();

                // 刷新成员列表
                NetworkUtil.RefreshMemberList();
            }
        }

        /// <summary>
        /// 刷新团队成员列表及相关UI显示
        /// </summary>
        private async void RefreshTeam()
        {
            // 获取当前激活窗口的句柄
            int intHwnd = PPTApp.App.ActiveWindow.HWND;

            /// <summary>
            /// 初始化状态相关的标签列表
            /// </summary>
            void InitStatusLabels()
            {
                // Local helper that resets the status menu to its default label and icon.
                // InitPositionLabels below does the same for the stance menu.
                mnuStatus.Label = "状态\n";
                mnuStatus.Image = Resources.status;
            }

            /// <summary>
            /// 初始化表态相关的标签列表
            /// </summary>
            void InitPositionLabels()
            {
                mnuPostion.Label = "表态";
                mnuPostion.Image = Resources.position;
            }

            // 如果未登录则隐藏菜单，并初始化状态和表态的标签
            if (!UserUtil.IsLogin)
            {
                // Logged-out users get the assign menu hidden and the status and stance menus
                // reset to their defaults.
                mnuTeamworker.Visible = false;
                InitStatusLabels();
                InitPositionLabels();
                return;
            }

            // 异步检查指派用户列表
            if (await RefreshAssignUser())
            {
                // 如果指派用户存在，显示团队成员菜单
                mnuTeamworker.Visible = true;

                // 如果文档层有团队列表的引用，则更新显示
                if ((TeamworkerListPane != null) && HwndTeamworkerListPaneDic.ContainsKey(intHwnd))
                {
                    // The teamworker list is refreshed only when a list pane exists for this
                    // window handle and is visible. The ?. skips the refresh when the pane's first
                    // control is not a TeamworkerListPanel.
                    var pane = HwndTeamworkerListPaneDic[intHwnd];
                    if (pane.Visible)
                    {
                        (pane.Control.Controls[0] as TeamworkerListPanel)
                             ?.ucTeamworkerList.RefreshAssignedList();
                    }
                }
            }
            else
            {
                // 如果没有指派用户，则重置相关UI元素
                InitStatusLabels();
                InitPositionLabels();
            }
        }

        /// <summary>
        /// 登录按钮点击事件处理
        /// </summary>
        private void btnLogin_Click(object sender, RibbonControlEventArgs e)
        {
            //登录
            LoginForm login = new LoginForm();
            // The dialog is modal. The follow-up calls only run when it ends with a logged-in
            // user.
            login.ShowDialog();
            // CheckVersion, InitNotice, InitColla and MonitorNotice are async void, and
            // RefreshAssignUser is not awaited. They start in this order without waiting for each
            // other, so their work can overlap.
            if (UserUtil.IsLogin == true)
            {
                //修改菜单
                ChangeMenuEable(true);

                //菜单可见
                this.mnuMyCX.Visible = true;

                //检查版本是否需要升级
                CheckVersion();

                //消息通知
                InitNotice();

                //待办
                InitColla();

                //监听
                MonitorNotice();

                //启用指派菜单
                this.mnuTeamworker.Enabled = true;

                //刷新指派用户
                RefreshAssignUser();

                int intHwnd = PPTApp.App.ActiveWindow.HWND;

                IsValidDoc();
            }
        }

        /// <summary>
        /// 异步显示待办界面
        /// </summary>
        private async void btnColla_Click(object sender, RibbonControlEventArgs e)
        {
            /// <summary>
            /// 向UI线程刷新消息的异步方法
            /// </summary>
            async Task RefreshMessage()
            {
                // Any exception is swallowed and the click then does nothing visible. This
                // includes a NullReferenceException when CollaPane was never created.
                try
                {
                    // 获取当前激活窗口的句柄（intHwnd）
                    long intHwnd = PPTApp.App.ActiveWindow.HWND;

                    // 获取会话ID
                    string sessionId =
                        PPTApp.App.ActivePresentation.Tags[ConstUtil.SlideUploadSession];

                    // 检查协作面板中的控制项是否有效
                    if ((CollaPane.Control.Controls[0]) is ElementHost)
                    {
                        // Only a pane hosting the WPF UcCollaMessage control is refreshed. The
                        // refresh covers the to-do count, the all-messages label and list, and the
                        // to-me list for this presentation's upload session. The last refresh is
                        // started without waiting, through the discard.
                        if (CollaPane.Control.Controls[0] is ElementHost host)
                        {
                            if (host.Child is UcCollaMessage ucCollaMessage)
                            {
                                // 异步刷新各种状态和消息
                                SetCollaBtnMsg();
                                ucCollaMessage.AllMessage.RefreshLabel();
                                ucCollaMessage.AllMessage.RefreshList();
                                _ = ucCollaMessage.ToMeMessage.RefreshList(sessionId);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // 刷新待办消息
            await RefreshMessage();
        }


        /// <summary>
        /// 根据用户登录状态更改菜单项的可用性。
        /// </summary>
        /// <param name="isLogin">用户是否已登录，true表示已登录，false表示未登录。</param>
        public void ChangeMenuEable(bool isLogin)
        {
            // 设置登录按钮的可见性
            this.btnLogin.Visible = !isLogin;
        }

        /// <summary>
        /// 处理用户登出按钮的点击事件。
        /// 当用户点击登出按钮时，弹出确认对话框询问是否退出登录。
        /// 如果用户确认退出，执行登出操作并更新界面相关组件的状态。
        /// </summary>
        private void btnLogout_Click(object sender, RibbonControlEventArgs e)
        {
            // Nothing changes unless the user confirms with OK.
            if (MessageBox.Show(PPTApp.Instance, "确定退出登录？", "退出提示",
                                MessageBoxButtons.OKCancel,
                                MessageBoxIcon.Question) == DialogResult.OK)
            {
                // 调用登出接口，异步处理登出请求
                NetworkUtil.logoutAsync();

                // 重置应用程序的设置
                Settings.Default.Reset();

                // 更新用户状态为未登录
                UserUtil.IsLogin = false;

                // 隐藏“我的彩漩”菜单
                this.mnuMyCX.Visible = false;

                // 根据登录状态更新菜单的可用性
                ChangeMenuEable(false);

                // 隐藏协作面板、超级文档面板、聊天面板和通知面板
                InvisiblPane(CollaPane);
                // Only the panes currently held in these fields are hidden here. The version and
                // chat panes of every window are handled below when their toggles are on.
                InvisiblPane(SuperDocPane);
                InvisiblPane(ChatPane);
                InvisiblPane(NoticePane);

                // 关闭与版本相关的面板和按钮状态
                if (btnVersion.Checked)
                {
                    btnVersion.Checked = false;
                    // Every key in the version dictionary is hidden, which covers all windows. The
                    // superdoc and colla dictionaries are cleared outright further down.
                    foreach (string key in HwndVersionPaneDic.Keys)
                    {
                        HwndVersionPaneDic[key].Visible = false;
                    }
                }

                // 关闭聊天相关的面板和按钮状态
                if (btnChat.Checked)
                {
                    btnChat.Checked = false;
                    foreach (string key in HwndChatPaneDic.Keys)
                    {
                        HwndChatPaneDic[key].Visible = false;
                    }
                }

                // 清空超级文档面板和协作面板的Dictionary
                HwndSuperDocPaneDic.Clear();
                HwndCollaPaneDic.Clear();

                // 更新按钮的图标和标签
                btnNotice.Image = Resources.notice;
                btnNotice.Label = "通知\n";
                btnColla.Label = "待办\n";
                mnuTeamworker.Label = "指派\n";
                mnuTeamworker.Image = Resources.assign;
                // A null Tag means no slide counts as assigned to the user, so status changes in
                // the status handlers no longer touch the to-do counter.
                mnuTeamworker.Tag = null;
                mnuStatus.Label = "状态\n";
                mnuStatus.Image = Resources.status;
                btnChat.Label = "讨论\n";
                mnuPostion.Label = "表态";
                mnuPostion.Image = Resources.position;

                // 隐藏按钮状态
                this.btnZan.Visible = false;
                this.tbZan.Checked = false;
                // Each stance toggle is unchecked and its stance is removed through DelUserLike,
                // using the toggle's Tag as the stance type.
                DelUserLike(tbZan.Tag.ToString());
                this.btnYi.Visible = false;
                this.tbYi.Checked = false;
                DelUserLike(tbYi.Tag.ToString());
                this.btnWa.Visible = false;
                this.tbWa.Checked = false;
                DelUserLike(tbWa.Tag.ToString());
                this.btnZha.Visible = false;
                this.tbZha.Checked = false;
                DelUserLike(tbZha.Tag.ToString());
                this.btnBang.Visible = false;
                this.tbBang.Checked = false;
                DelUserLike(tbBang.Tag.ToString());

                // 关闭“选择指派对象”菜单
                mnuTeamworker.Enabled = false;
            }
        }

        /// <summary>
        /// 超级文档按钮点击事件处理方法
        /// </summary>
        private async void btnSuperDoc_Click(object sender, RibbonControlEventArgs e)
        {
            // 检查用户是否已登录
            if (!UserUtil.IsLogin)
            {
                //登录
                LoginForm login = new LoginForm();
                // The login prompt matches CheckLoginAndUpdate: a failed login unchecks the toggle
                // and stops.
                login.ShowDialog();
                if (UserUtil.IsLogin == true)
                {
                    //修改菜单
                    ChangeMenuEable(true);

                    //菜单可见
                    this.mnuMyCX.Visible = true;
                }
                else
                {
                    ((RibbonToggleButton)sender).Checked = false;
                    return;
                }
            }

            // 如果有更新，强制更新
            if (NeedForceUpdate())
            {
                // When NeedForceUpdate returns true the session is being closed for an update, so
                // the pane is left alone.
                return;
            }

            // 获取当前激活窗口的句柄
            int hwnd = PPTApp.App.ActiveWindow.HWND;

            // 如果超级文档面板为空或超级文档需要重新加载，则刷新超级文档面板
            if (SuperDocPane == null || CommonUtil.SuperDocHasReload)
            {
                // The pane is rebuilt for this window when none exists yet or
                // CommonUtil.SuperDocHasReload asks for a reload. Otherwise the existing pane is
                // reused as is.
                RefreshSuperDocPane(hwnd);
            }

            // 隐藏其他可能显示的面板
            InvisiblPane(VersionPane);
            // The version and chat panes are hidden so they do not show beside the superdoc pane.
            // The superdoc pane then follows the toggle, opening when checked and hiding when
            // unchecked.
            InvisiblPane(ChatPane);

            // 设置超级文档面板的可见性
            SuperDocPane.Visible = btnSuperDoc.Checked;
        }

        /// <summary>
        /// 文档层被按钮点击事件处理方法
        /// </summary>
        private void btnAllDoc_Click(object sender, RibbonControlEventArgs e)
        {
            if (!UserUtil.IsLogin)
            {
                //登录
                LoginForm login = new LoginForm();
                login.ShowDialog();
                if (UserUtil.IsLogin == true)
                {
                    //修改菜单
                    ChangeMenuEable(true);

                    //菜单可见
                    this.mnuMyCX.Visible = true;
                }
                else
                {
                    ((RibbonToggleButton)sender).Checked = false;
                    return;
                }
            }

            //如果有更新，强制更新
            if (NeedForceUpdate())
            {
                return;
            }

            //关闭其他面板
            InvisiblPane(VersionPane);
            InvisiblPane(SharedDocPane);
            InvisiblPane(ChatPane);

            // Unlike the superdoc pane, the all-doc pane is refreshed for the active window on
            // every click. Afterwards it is shown or hidden with the toggle.
            RefreshAllDocPane(PPTApp.App.ActiveWindow.HWND);
            this.AllDocPane.Visible = btnAllDoc.Checked;
        }

        /// <summary>
        /// 隐藏指定的自定义窗格，避免干扰用户操作。
        /// 在登出或其他操作时用于关闭当前显示的多个自定义窗格。
        /// </summary>
        /// <param name="pane">需要隐藏的自定义窗格对象。如果窗格为空或已隐藏，则不执行任何操作。</param>
        private void InvisiblPane(Microsoft.Office.Tools.CustomTaskPane pane)
        {
            try
            {
                // 检查窗格是否存在且当前是可见状态
                if (pane != null && pane.Visible)
                {
                    // Any exception while hiding is ignored, so a caller that hides several panes
                    // in a row is not stopped partway.
                    pane.Visible = false; // 将窗格隐藏
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 处理更新文档按钮的点击事件
        /// </summary>
        private async void btnUpdateDoc_Click(object sender, RibbonControlEventArgs e)
        {
            // Only presentations whose key starts with the uploaded-id prefix can be updated
            // online. Others get the not-online message.
            if (!PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey].StartsWith(ConstUtil.UploadedPPTIdPrefix))
            {
                MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("noOnline"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                return;
            }

            //更新文档
            var updateResult = await PPTUtil.UpdateDocumentAsync(false);

            //没有选择幻灯片处理
            if (updateResult.code == -1)
            {
                // Result codes: -1 means no slide was selected, and -2 means nothing changed.
                // Success with code 0 continues to the slide processing below. Any other result is
                // reported as a failure.
                MessageBox.Show(PPTApp.Instance, ConstUtil.UploadNotice, CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                return;
            }
            //没有修改
            else if (updateResult.code == -2)
            {
                MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("noChanged"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                return;
            }
            //文件更新成功
            else if (updateResult.success && updateResult.code == 0)
            {
                //不用验证，已经在方法内部验证登录

                try
                {
                    // ProcessSlide completes the update. Code 1 refreshes the version pane for the
                    // active window before success is reported, and any other code reports
                    // failure.
                    var result = await PPTUtil.ProcessSlide(updateResult);
                    if (result.code == 1)
                    {
                        RefreshVersionPane(PPTApp.App.ActiveWindow.HWND);

                        MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("uploadSucc"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                        return;
                    }
                    else
                    {
                        MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("uploadFailed"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are written to the local log and also sent through
                    // CommonUtil.SendLog before the user sees the failure message.
                    log.Error("上传文件错误", ex);
                    CommonUtil.SendLog("上传文件错误：" + ex.Message);
                    MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("uploadFailed"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                    return;
                }
            }
            else
            {
                MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("uploadFailed"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                return;
            }
        }

        /// <summary>
        /// 处理共享文档按钮的点击事件
        /// </summary>
        private void btnSharedDoc_Click(object sender, RibbonControlEventArgs e)
        {
            if (!UserUtil.IsLogin)
            {
                //登录
                LoginForm login = new LoginForm();
                login.ShowDialog();
                if (UserUtil.IsLogin == true)
                {
                    //修改菜单
                    ChangeMenuEable(true);

                    //菜单可见
                    this.mnuMyCX.Visible = true;
                }
                else
                {
                    ((RibbonToggleButton)sender).Checked = false;
                    return;
                }
            }

            //如果有更新，强制更新
            if (NeedForceUpdate())
            {
                return;
            }


            //关闭其他面板
            InvisiblPane(VersionPane);
            InvisiblPane(AllDocPane);
            InvisiblPane(ChatPane);

            // Like the all-doc pane, the shared-doc pane is refreshed for the active window on
            // every click and then follows the toggle.
            RefreshSharedDocPane(PPTApp.App.ActiveWindow.HWND);
            this.SharedDocPane.Visible = btnSharedDoc.Checked;
        }

        /// <summary>
        /// 处理更新按钮点击事件，执行插件升级逻辑。
        /// </summary>
        private void btnUpdate_Click(object sender, RibbonControlEventArgs e)
        {
            // The update dialog is modal and owned by the host window.
            UpdateForm updateForm = new UpdateForm();
            updateForm.ShowDialog(PPTApp.Instance);
        }

        /// <summary>
        /// 按钮点击事件：打开帮助页面
        /// </summary>
        private void btnHelp_Click(object sender, RibbonControlEventArgs e)
        {
            Process.Start("https://www.slidecloud.example/");
        }

        /// <summary>
        /// 通过彩漩播放当前文稿（在浏览器中打开文稿预览），完成后恢复播放按钮。
        /// </summary>
        /// <param name="intHwnd">文稿所在窗口句柄</param>
        private Task PlayPPT(long intHwnd)
        {
            try
            {
                // The document key is inserted into the RegisterUrl address to open the online
                // viewer for the latest version in the default browser.
                string docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                Process.Start(ConfigurationManager.AppSettings["RegisterUrl"] + "docs/" + docId + "/LATEST/view");
            }
            catch (Exception ex)
            {
                log.Error("PlayPPT", ex);
            }
            finally
            {
                // The play button is re-enabled in finally, whether or not the browser started.
                // The callers disable it just before this call.
                this.btnPlay.Enabled = true;
            }

            // No asynchronous work is done. The completed task only lets callers await the call.
            return Task.CompletedTask;
        }

        /// <summary>
        /// 处理播放按钮点击事件
        /// </summary>
        private async void btnPlay_Click(object sender, RibbonControlEventArgs e)
        {
            // 检查用户是否已登录
            if (!UserUtil.IsLogin)
            {
                //登录
                LoginForm login = new LoginForm();
                login.ShowDialog();
                if (UserUtil.IsLogin == true)
                {
                    //修改菜单
                    ChangeMenuEable(true);

                    //菜单可见
                    this.mnuMyCX.Visible = true;
                }
            }

            //如果有更新，强制更新
            if (NeedForceUpdate())
            {
                return;
            }

            log.Info("Plug has opened!");
            // Playback needs _isValidDoc and a host window height greater than the slide height
            // from the page setup. Otherwise the too-small-window message is shown.
            if (_isValidDoc == false || PPTApp.Instance.Height <= PPTApp.App.ActivePresentation.PageSetup.SlideHeight)
            {
                MessageBox.Show(PPTApp.Instance, "窗口过小，无法播放（请先放大PPT窗口）", "无法播放", MessageBoxButtons.OK, MessageBoxIcon.Question);
                return;
            }

            //先看有没有上传过
            long intHwnd = PPTApp.App.ActiveWindow.HWND;
            // The server map tells whether this key was already uploaded. A successful response
            // with a non-null newId means it can be played right away.
            var res = await NetworkUtil.getPPTMapAsync(
                PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey]);

            // The window handle is stored as a presentation tag, written only when it differs from
            // the stored value.
            if (PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTHwindSession] != intHwnd + "")
            {
                PPTApp.App.ActivePresentation.Tags.Add(ConstUtil.PPTHwindSession, intHwnd + "");
            }

            if (res.success && res.result.newId != null)
            {
                //已上传过
                this.btnPlay.Enabled = false;
                await PlayPPT(intHwnd);
                this.groupStart.Visible = true;
                groupShare.Visible = true;
            }
            else
            {
                // When no mapping exists, the upload check decides. Code 1 means changes need
                // uploading, and code 2 means nothing changed.
                var pResultPPT = PPTUtil.IsNeedUploadSlideAndPPT();

                if (pResultPPT.Code == 1)
                {
                    //有修改的情况
                    var dialog = MessageBox.Show(PPTApp.Instance, ConstUtil.UploadNotice,
                                                 CommonUtil.GetMsg("tip"), MessageBoxButtons.OKCancel,
                                                 MessageBoxIcon.Question);
                    if (dialog == DialogResult.Cancel)
                    {
                        return;
                    }

                    // After confirmation, an upload record is started and the check is repeated.
                    // Its fresh result, including the branch id, drives the uploads below. A
                    // repeated result of -1 stops without a message.
                    post = PPTUploader.UploadDocumentPost();
                    pResultPPT = PPTUtil.IsNeedUploadSlideAndPPT();
                    //不用验证登录，因为已经在方法内进行验证

                    if (pResultPPT.Code == -1)
                    {
                        return;
                    }

                    // Slides are uploaded one by one by their 1-based index. A slide that is
                    // selected, exists in the presentation and has no tags is skipped. An index
                    // beyond the slide count is never skipped.
                    for (int loop = 1; loop <= pResultPPT.Slides.Count; loop++)
                    {
                        if (pResultPPT.Slides[loop - 1].Selected == Microsoft.Office.Core.MsoTriState.msoTrue
                            && (loop > PPTApp.App.ActivePresentation.Slides.Range().Count ? false : PPTApp.App.ActivePresentation.Slides[loop].Tags.Count <= 0))
                            continue;

                        var slideRes = await PPTUtil.UploadSlideToDocument(pResultPPT, loop);
                        if (slideRes.code == -1)
                        {
                            // Any failed slide deletes the server branch created for this upload,
                            // without awaiting, and clears its id. It then reports a network error
                            // (-1), a status error (-2) or a general failure, and stops.
                            NetworkUtil.delDocumentBranchAsync(pResultPPT.DocBranchID);
                            pResultPPT.DocBranchID = null;
                            MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("networkError"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                            return;
                        }
                        else if (slideRes.code == -2)
                        {
                            NetworkUtil.delDocumentBranchAsync(pResultPPT.DocBranchID);
                            pResultPPT.DocBranchID = null;
                            MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("statusError"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                            return;
                        }
                        else if (slideRes.success && slideRes.code == 0)
                        {
                            // On success the slide's version-id tag is deleted and re-added with
                            // the id the server returned.
                            PPTApp.App.ActivePresentation.Slides[loop].Tags.Delete(CaldaVel.Utils.ConstUtil.SlideVersionIdKey);
                            PPTApp.App.ActivePresentation.Slides[loop].Tags.Add(CaldaVel.Utils.ConstUtil.SlideVersionIdKey, slideRes.result.id);
                        }
                        else
                        {
                            NetworkUtil.delDocumentBranchAsync(pResultPPT.DocBranchID);
                            pResultPPT.DocBranchID = null;
                            MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("uploadFailed"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                            return;
                        }
                    }

                    // The document itself is uploaded only after every slide. Codes -1 and -2
                    // delete the branch the same way the slide failures do.
                    var uploadDoc = await PPTUtil.UploadDocument(pResultPPT);
                    int status = uploadDoc.code;
                    if (status == -1)
                    {
                        NetworkUtil.delDocumentBranchAsync(pResultPPT.DocBranchID);
                        pResultPPT.DocBranchID = null;
                        MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("networkError"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                        return;
                    }
                    else if (status == -2)
                    {
                        NetworkUtil.delDocumentBranchAsync(pResultPPT.DocBranchID);
                        pResultPPT.DocBranchID = null;
                        MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("statusError"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                        return;
                    }

                    // Any other non-zero code marks the upload record as failed with status "-1".
                    // Status "0" sets the uploaded flag and stores the returned document key.
                    post.status = (status != 0) ? "-1" : "0";
                    post.UploadEndTime = DateTime.Now.ToString();

                    if (post.status == "0")
                    {
                        PPTApp.App.ActivePresentation.Tags.Add(ConstUtil.IsUploadKey, "true");
                        PPTApp.App.ActivePresentation.Tags.Add(ConstUtil.PPTKey, uploadDoc.result);
                    }
                    else
                    {
                        MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("uploadFailed"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                        return;
                    }
                }
                else if (pResultPPT.Code == 2)
                {
                    //没有修改，查询已有版本；没有映射时沿用文稿已有的文稿ID播放

                    if (res.success && res.result.newId != null)
                    {
                        //已经上传过，把数据放入tag
                        PPTApp.App.ActivePresentation.Tags.Add(CaldaVel.Utils.ConstUtil.IsUploadKey, "true");
                        PPTApp.App.ActivePresentation.Tags.Add(CaldaVel.Utils.ConstUtil.PPTKey, res.result.newId);
                        PPTApp.App.ActivePresentation.Tags.Add(CaldaVel.Utils.ConstUtil.PPTBranchKey, res.result.branchs.Values.FirstOrDefault());
                    }
                    else if (string.IsNullOrEmpty(PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey]))
                    {
                        MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("serverError"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                        return;
                    }
                }

                // Each path that reaches this point disables the play button while the viewer
                // opens. PlayPPT re-enables it, and the start and share groups become visible.
                this.btnPlay.Enabled = false;
                await PlayPPT(intHwnd);
                this.groupStart.Visible = true;
                this.groupShare.Visible = true;
            }
        }
        /// <summary>
        /// 显示上传忙碌窗口
        /// </summary>
        private void ShowUploadBusy()
        {
            LoaderUtil.ShowLoadingForm();
        }

        /// <summary>
        /// 关闭上传忙碌窗口
        /// </summary>
        private void CloseUploadBusywindow()
        {
            LoaderUtil.CloseLoadingForm();
        }

        /// <summary>
        /// 处理分享按钮点击事件
        /// </summary>
        private async void btnShare_Click(object sender, RibbonControlEventArgs e)
        {
            if (!UserUtil.IsLogin)
            {
                //登录
                LoginForm login = new LoginForm();
                login.ShowDialog();
                if (UserUtil.IsLogin == true)
                {
                    //修改菜单
                    ChangeMenuEable(true);

                    //菜单可见
                    this.mnuMyCX.Visible = true;
                }
            }

            // A key with the uploaded prefix opens the share box at once, before the window-size
            // check.
            if (PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey].StartsWith(ConstUtil.UploadedPPTIdPrefix))
            {
                ThisAddIn.ShowQMBox(sender, e);
                return;
            }

            if (!_isValidDoc)
            {
                MessageBox.Show(PPTApp.Instance, @"窗口过小，无法分享（请先放大PPT窗口）", @"无法分享",
                                MessageBoxButtons.OK, MessageBoxIcon.Question);
                return;
            }

            //套餐一致的情况
            var tag = PPTApp.App.ActivePresentation.Tags[ConstUtil.IsUploadKey];
            // An IsUploadKey tag equal to "true" also opens the share box without another upload.
            if (tag != null && tag == "true")
            {
                ThisAddIn.ShowQMBox(sender, e);
                return;
            }

            //记录结果
            bool isUpload = false;

            //校验登录
            if (NetworkUtil.CheckLogin())
            {
                // 显示上传忙碌窗口
                ShowUploadBusy();

                //上传前重新获取人员
                NetworkUtil.RefreshMemberList();

                //如果没上传,则更新
                isUpload = await PPTUtil.UploadDocument_Ready();

                // After a successful upload IsUploadKey is set to "false". Later clicks are routed
                // by the key's prefix check at the top, not by this flag.
                if (isUpload)
                {
                    PPTApp.App.ActivePresentation.Tags.Add(ConstUtil.IsUploadKey, "false");
                }
                else
                {
                    //上传失败
                    MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("uploadFailed"),
                                    CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
                }

                //关闭上传忙碌窗口
                CloseUploadBusywindow();
            }

            //上传文稿如果成功，则弹出分享窗口
            if (isUpload && PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey].StartsWith(ConstUtil.UploadedPPTIdPrefix))
            {
                // Sharing opens only when the upload succeeded and the key now carries the
                // uploaded prefix. A key without the prefix reports failure, even after a reported
                // success.
                ThisAddIn.ShowQMBox(sender, e);
                return;
            } //如果文稿上传失败，则不弹出,否则显示异常
            else if (!PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey].StartsWith(ConstUtil.UploadedPPTIdPrefix))
            {
                MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("uploadFailed"), CommonUtil.GetMsg("tip"), MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// 处理新建按钮点击事件
        /// </summary>
        private void btnDoc_Click(object sender, RibbonControlEventArgs e)
        {
            if (!UserUtil.IsLogin)
            {
                //登录
                LoginForm login = new LoginForm();
                login.ShowDialog();
                if (UserUtil.IsLogin == true)
                {
                    //修改菜单
                    ChangeMenuEable(true);

                    //菜单可见
                    this.mnuMyCX.Visible = true;
                }
                else
                    return;
            }

            // Reached only with a logged-in user. A failed login returns before this call.
            NeedToCX();
        }

        /// <summary>
        /// 按钮点击事件：打开帮助中心页面
        /// </summary>
        private void btnHelpCenter_Click(object sender, RibbonControlEventArgs e)
        {
            Process.Start("https://help.slidecloud.example/");
        }

        /// <summary>
        /// 按钮点击事件：打开反馈页面
        /// </summary>
        private void btnFeedback_Click(object sender, RibbonControlEventArgs e)
        {
            Process.Start("https://support.qq.com/product/YOUR_PRODUCT_ID");
        }

        /// <summary>
        /// 处理加入用户社区按钮点击事件
        /// </summary>
        private void btnJoinUserGroup_Click(object sender, RibbonControlEventArgs e)
        {
            UserGroupForm userGroupForm = new UserGroupForm();
            userGroupForm.ShowDialog();
        }

        /// <summary>
        /// 处理上传选中幻灯片按钮点击事件
        /// </summary>
        private async void btnUploadSelSlide_Click(object sender, RibbonControlEventArgs e)
        {
            // Uploading slides needs a presentation linked to the server and at least one selected
            // slide.
            if (!PPTUtil.IsCXPresention(PPTApp.App.ActivePresentation))
            {
                MessageBox.Show("当前文稿尚未与云端关联，无法上传幻灯片。",
                    "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (!PPTUtil.SelSlide())
            {
                MessageBox.Show(PPTApp.Instance, "未选择幻灯片，无法上传。", "上传提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return;
            }

            // PPTUtil.EnableEvent is switched off while UploadSlide runs and back on afterwards,
            // in both the first pass and each retry.
            PPTUtil.EnableEvent = false;
            List<Slide> listSlide = new List<Slide>();
            // Every slide of the presentation is put in the list. UploadSlide returns "1" on
            // success; otherwise it returns a string whose outer characters are stripped below to
            // name the failed slides.
            for (int loop = 1; loop <= PPTApp.App.ActivePresentation.Slides.Count; loop++)
            {
                listSlide.Add(PPTApp.App.ActivePresentation.Slides[loop]);
            }
            string uploadFailedSlide = await PPTUtil.UploadSlide(listSlide);
            PPTUtil.EnableEvent = true;

            if (uploadFailedSlide.Equals("1"))
            {
                // After a successful upload, open version panes for these slides reload their
                // lists.
                RefreshVersionList(listSlide);
                MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("uploadSucc"), CommonUtil.GetMsg("tip"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // For a result of "#2、5#", removing the first and last characters leaves "2、5" for
                // the message.
                uploadFailedSlide = uploadFailedSlide.Substring(1, uploadFailedSlide.Length - 2); // 去前后#
                if (MessageBox.Show(PPTApp.Instance, "当前文稿中幻灯片" + uploadFailedSlide + "页上传失败，请重新上传。", "上传提示",
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry)
                {
                    // Each retry strips any remaining "#", splits on "、" and re-uploads only those
                    // slides by their 1-based numbers. "2、5" becomes slides 2 and 5.
                    do
                    {
                        uploadFailedSlide = uploadFailedSlide.Replace("#", "");
                        string[] failedPages = uploadFailedSlide.Split('、');
                        PPTUtil.EnableEvent = false;
                        listSlide = new List<Slide>();
                        for (int loop = 0; loop < failedPages.Length; loop++)
                        {
                            listSlide.Add(PPTApp.App.ActivePresentation.Slides[int.Parse(failedPages[loop])]);
                        }

                        uploadFailedSlide = await PPTUtil.UploadSlide(listSlide);
                        PPTUtil.EnableEvent = true;

                        if (uploadFailedSlide.Equals("1"))
                        {
                            RefreshVersionList(listSlide);
                            MessageBox.Show(PPTApp.Instance, CommonUtil.GetMsg("uploadSucc"), CommonUtil.GetMsg("tip"), 
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            uploadFailedSlide = uploadFailedSlide.Substring(1, uploadFailedSlide.Length - 2); // 去前后#
                            if (MessageBox.Show(PPTApp.Instance, "当前文稿中幻灯片" + uploadFailedSlide + "页上传失败，请重新上传。", "上传提示",
                                    MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                            {
                                // Cancel ends the loop by setting the success marker "1", without
                                // another upload or a version refresh.
                                uploadFailedSlide = "1";
                            }
                        }
                    } while (!uploadFailedSlide.Equals("1"));
                }
            }
        }

        /// <summary>
        /// 刷新已上传幻灯片对应的版本列表
        /// </summary>
        /// <param name="list">已上传的幻灯片</param>
        private void RefreshVersionList(List<Slide> list)
        {
            // Version panes are looked up by the active window handle joined with each slide's
            // version-id tag.
            int intHwnd = PPTApp.App.ActiveWindow.HWND;
            string key, versionId;
            foreach (Slide slide in list)
            {
                versionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                key = intHwnd.ToString() + versionId;
                // Only slides with an open version pane for this window are reloaded. The pane's
                // first control must be the ElementHost around ucSlideVersion, or the casts throw.
                if (HwndVersionPaneDic.ContainsKey(key))
                {
                    var panel = (SlideVersionPanel)HwndVersionPaneDic[key].Control;
                    var host = (ElementHost)panel.Controls[0];
                    ((ucSlideVersion)host.Child).LoadVersionList();
                }
            }
        }

        /// <summary>
        /// 处理上传全部幻灯片按钮点击事件
        /// </summary>
        private async void btnUploadAllSlide_Click(object sender, RibbonControlEventArgs e)
        {
            // Follows the same flow as uploading selected slides, with a plain success message. It
            // also requires a slide selection before it uploads every slide.
            if (!PPTUtil.IsCXPresention(PPTApp.App.ActivePresentation))
            {
                MessageBox.Show("当前文稿尚未与云端关联，无法上传幻灯片。",
                    "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (!PPTUtil.SelSlide())
            {
                MessageBox.Show(PPTApp.Instance, "未选择幻灯片，无法上传。", "上传提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return;
            }
            PPTUtil.EnableEvent = false;
            List<Slide> listSlide = new List<Slide>();
            for (int loop = 1; loop <= PPTApp.App.ActivePresentation.Slides.Count; loop++)
            {
                listSlide.Add(PPTApp.App.ActivePresentation.Slides[loop]);
            }
            string uploadFailedSlide = await PPTUtil.UploadSlide(listSlide);

            PPTUtil.EnableEvent = true;

            if (uploadFailedSlide.Equals("1"))
            {
                RefreshVersionList(listSlide);
                MessageBox.Show(PPTApp.Instance, "上传成功。", "上传提示", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // Failed slide numbers are handled as in the selected-slide upload: the outer
                // characters are stripped for the message, then the retry loop splits on "、" and
                // re-uploads only those slides.
                uploadFailedSlide = uploadFailedSlide.Substring(1, uploadFailedSlide.Length - 2);
                if (MessageBox.Show(PPTApp.Instance, "当前文稿中幻灯片" + uploadFailedSlide + "页上传失败，请重新上传。",
                        "上传提示", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry)
                {
                    do
                    {
                        uploadFailedSlide = uploadFailedSlide.Replace("#", "");
                        string[] failedPages = uploadFailedSlide.Split('、');
                        PPTUtil.EnableEvent = false;
                        listSlide = new List<Slide>();
                        for (int loop = 0; loop < failedPages.Length; loop++)
                        {
                            listSlide.Add(PPTApp.App.ActivePresentation.Slides[int.Parse(failedPages[loop])]);
                        }

                        uploadFailedSlide = await PPTUtil.UploadSlide(listSlide);
                        PPTUtil.EnableEvent = true;

                        if (uploadFailedSlide.Equals("1"))
                        {
                            RefreshVersionList(listSlide);
                            MessageBox.Show(PPTApp.Instance, "上传成功。", "上传提示", 
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            uploadFailedSlide = uploadFailedSlide.Substring(1, uploadFailedSlide.Length - 2);                            
                            if (MessageBox.Show(PPTApp.Instance, "当前文稿中幻灯片" + uploadFailedSlide + "页上传失败，请重新上传。", "上传提示",
                                    MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                            {
                                // Cancel ends the retry loop by setting the success marker, so no
                                // success message follows.
                                uploadFailedSlide = "1";
                            }
                        }
                    } while (!uploadFailedSlide.Equals("1"));
                }
            }

        }
    }
}

/*
 * Implements the ribbon callbacks Office calls through COM, together with the add-in's background
 * start-up. GetCustomUI serves the ribbon XML. Ribbon_Load sets up the WPF App and language, then
 * starts a 5-second one-shot timer whose handler hooks PowerPoint window and slide events, loads
 * the user and joins the document's socket room. Socket "event" messages are applied to the shared
 * CommonUtil.DocDic cache by RefreshDocCache. Ribbon text, images and check states live in static
 * fields read by the callbacks, and a repeating 10-second timer refreshes document tags.
 */
using System;
using System.Windows;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Drawing;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using Microsoft.Office.Tools;
using CaldaVel.View;
using CaldaVel.Entity;
using SocketIOClient;
using System.Text.Json;
using System.Timers;
using CaldaVel.View.Notice;
using Color = System.Drawing.Color;
using Window = System.Windows.Window;
using Process = System.Diagnostics.Process;
using CaldaVel.View.Search;
using System.Configuration;
using System.Collections.Generic;
using CaldaVel.Properties;
using CaldaVel.View.SuperDoc;
using Microsoft.Office.Tools.Ribbon;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Data;
using System.Linq;
using Image = System.Drawing.Image;
using Microsoft.Web.WebView2.Wpf;

namespace CaldaVel
{
    //工具栏按钮回调函数
    [ComVisible(true)]
    public partial class CXRibbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        public static DialogResult CXMsgDialogResult;
        /// <summary>
        /// Set from the IRibbonUI that Office passes to Ribbon_Load.
        /// </summary>
        private static IRibbonUI ribbon;
        private readonly List<CXUser> invitedList;
        private static LogUtil log;

        /// <summary>
        /// An empty message means VerifySpace shows nothing.
        /// </summary>
        public static string _spaceMsg = "";//团队提示消息
        /// <summary>
        /// Shared connection used by the static JoinDocRoom and AddMonitorEvent; the parameterless
        /// ConnectWS assigns it.
        /// </summary>
        public static SocketIO socket;

        #region 侧边栏面板（按窗口句柄记录）
        /// <summary>
        /// The most recently created pane of each kind; the Refresh and AddNew methods consult the
        /// per-window dictionaries below.
        /// </summary>
        private Microsoft.Office.Tools.CustomTaskPane CollaPane;
        private Microsoft.Office.Tools.CustomTaskPane SuperDocPane;
        private Microsoft.Office.Tools.CustomTaskPane SearchPane;
        private Microsoft.Office.Tools.CustomTaskPane NoticePane;
        private Microsoft.Office.Tools.CustomTaskPane VersionPane;
        private Microsoft.Office.Tools.CustomTaskPane ChatPane;
        private Microsoft.Office.Tools.CustomTaskPane GenPPTPane;
        private Microsoft.Office.Tools.CustomTaskPane OptimizeContentPane;
        private Microsoft.Office.Tools.CustomTaskPane SmartPicturePane;
        private Microsoft.Office.Tools.CustomTaskPane ResourcePane;
        private Microsoft.Office.Tools.CustomTaskPane LayoutPane;

        /// <summary>
        /// Six of these dictionaries are static and shared across CXRibbon instances. Version and
        /// chat panes use string keys (handle text plus slide version id); the rest use the integer
        /// handle.
        /// </summary>
        private static Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndResourcePaneDic;
        private static Dictionary<string, Microsoft.Office.Tools.CustomTaskPane> HwndVersionPaneDic;
        private static Dictionary<string, Microsoft.Office.Tools.CustomTaskPane> HwndChatPaneDic;
        private static Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndGenPPTPaneDic;
        private static Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndOptimizeContentPaneDic;
        private static Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndSmartPicturePaneDic;
        /// <summary>
        /// These instance dictionaries are created in the constructor, except HwndLayoutPaneDic,
        /// which is initialized at its declaration.
        /// </summary>
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndNoticePaneDic;
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndSuperDocPaneDic;
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndSearchPaneDic;
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndCollaPaneDic;
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> CollaPaneDic;
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndAllDocPaneDic;
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndSharedDocPaneDic;
        private Dictionary<int, Microsoft.Office.Tools.CustomTaskPane> HwndLayoutPaneDic = new Dictionary<int, Microsoft.Office.Tools.CustomTaskPane>();
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public CXRibbon()
        {
            invitedList = new List<CXUser>();
            HwndNoticePaneDic = new Dictionary<int, CustomTaskPane>();
            HwndSuperDocPaneDic = new Dictionary<int, CustomTaskPane>();
            HwndSearchPaneDic = new Dictionary<int, CustomTaskPane>();
            HwndCollaPaneDic = new Dictionary<int, CustomTaskPane>();
            CollaPaneDic = new Dictionary<int, CustomTaskPane>();
            HwndAllDocPaneDic = new Dictionary<int, CustomTaskPane>();
            HwndSharedDocPaneDic = new Dictionary<int, CustomTaskPane>();
            aiVisible = true;
            // Dispatcher is static, so each construction replaces it with the constructing
            // thread's dispatcher; dialogs raised from timer threads are marshalled to it.
            Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        private static CXRibbon _Instance;
        public static CXRibbon Instance
        {
            get
            {
                // Created on first access; later reads return the same object.
                if (_Instance == null)
                {
                    _Instance = new CXRibbon();
                }
                return _Instance;
            }
        }
        private bool aiVisible;
        private static string _originalCXCont;


        #region Image

        // 更新下拉框
        public static Bitmap _updateImage = Properties.Resources.update2;
        private static string _updateSupertip;
        private static string _updateScreentip;
        public static bool _noticeChecked;
        public static Bitmap _noticeImage = Properties.Resources.notice1;
        public static string _noticeLabel;
        public static Bitmap _aboutImage;
        private static bool _loginVisble = true;
        public static Image _addFont;

        #endregion

        #region language
        /// <summary>
        /// _cxMenu is also used as the title of every custom task pane.
        /// </summary>
        public static string _cxMenu;

        public static string _superDoc;
        public static string _gpMy;
        public static string _gpAI;
        public static string _gpTool;
        public static string _setShare;
        public static string _gpAbout;
        public static string _joinUserGroup;
        public static string _splitSlide;
        public static string _helpCenter;
        public static string _softUpdate;
        public static string _feedback;
        public static string _about;

        public static string _optimizeContent;
        public static string _genPPT;

        #endregion
        public static string _gpVersion;
        public static bool _myCXVisible = false;
        public static bool _addFontVisible;
        public static string _updateDoc;
        public static string _share;
        public static string _collaLabel;
        public static string _reviewDoc;
        public static string _gpDoc;
        private static bool _collaChecked;
        private static bool _versionChecked;
        private static bool _chatChecked;
        public static string _chatLabel;
        public static string _versionLabel;
        public static string _statusLabel;

        private static Image _statusImage;
        private static bool _genPPTChecked;
        private static bool _optimizeContentChecked;
        private static bool _smartPictureChecked;
        #region SuperDoc
        private static bool _superDocChecked;
        private static bool _searchChecked;
        #endregion
        #region 我们团队

        private static Bitmap _teamworkerImage = Properties.Resources.OwnIcon;
        public static string _teamworkerLabel;
        public static string _teamworkerSuperTip;
        public static string _teamworkerScreenTip;
        private static string _teamworkerUserId;
        public static bool _teamworkerEnabled = true;
        private static string _teamworkerContent;
        public static bool _inviteEnabled;
        public static string _inviteLabel;
        #endregion
        private static string _playSupertip;
        private static string _setShareSupertip;
        private static bool _zanChecked;
        private static bool _yiChecked;
        private static bool _waChecked;
        private static bool _zhaChecked;
        private static bool _bangChecked;
        private static bool _zanVisible;
        private static bool _yiVisible;
        private static bool _waVisible;
        private static bool _zhaVisible;
        private static bool _bangVisible;

        /// <summary>
        /// Texts of the four status items: ResetStatus sets their plain names, and SetStatus
        /// appends CheckString to the current one.
        /// </summary>
        public static string _wzt;
        public static string _dcl;
        public static string _jxz;
        public static string _ywc;
        private static bool _wztChecked;
        private static bool _dclChecked;
        private static bool _jxzChecked;
        private static bool _ywcChecked;
        #region 我们团队面板选项
        public static string _myCXLabel;
        public static string _myCXSupertip;
        public static string _myCXScreentip;
        public static Image _myCXImage;
        public static bool _myCXEnabled;

        //头像
        public static Image _personCenterImage;
        #endregion

        private static string _myCXContent;
        private static string _myCXSpaceId;

        private static Dictionary<string, CXUser> _spaceDic;

        public static Dictionary<string, string> _teamworkerAvatarDic;
        public static Dictionary<string, string> _teamworkerNameDic;


        #region 是否是第二次打开程序打开文档
        public static bool IsOpenedBySuperDoc = false;
        /// <summary>
        /// 开启缓存
        /// </summary>
        public static bool IsEnablecCache = false;
        #endregion

        #region 文档是否升级芝士
        public static bool IsUpgraded = false;
        #endregion

        /// <summary>
        /// Gates the version and discussion refreshes, and lets a document's SpaceType tag override
        /// the user's space type.
        /// </summary>
        public static bool _isValidDoc { get; set; }

        /// <summary>
        /// Built once, when the type is initialized, from "growl_" and CommonUtil.GetRand(5), and
        /// then fixed for the life of the process.
        /// </summary>
        public static readonly string GrowlScriptToken = $"growl_{CommonUtil.GetRand(5)}";

        /// <summary>
        /// Target thread for the dialogs shown by VerifySpace and InitFeeInfo when they run on
        /// timer or pool threads.
        /// </summary>
        public static System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// 获取自定义工具栏的xml
        /// </summary>
        /// <param name="ribbonID"></param>
        /// <returns></returns>
        public string GetCustomUI(string ribbonID)
        {
            // The ribbonID is ignored; every ribbon gets the same embedded CaldaVel.CXRibbon.xml
            // text.
            return GetResourceText("CaldaVel.CXRibbon.xml");
        }

        /// <summary>
        /// 工具栏初始化回调函数
        /// </summary>
        /// <param name="ribbonUI"></param>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            // A missing or empty Language setting falls back to "cn".
            var language = ConfigurationManager.AppSettings["Language"];

            // The WPF App is created and its resources initialized before UpdateLanguage runs.
            var app = new App();
       
            app.InitializeComponent();
            ribbon = ribbonUI;
            if (string.IsNullOrEmpty(language))
            {
                language = "cn";
            }
            App.UpdateLanguage(language);
            // Both kinds of host wait the same 5000 ms before RefreshMenu runs.
            if (PPTApp.IsPowerPoint == true)
            {
                LoadMenu(5000);
            }
            else
            {
                LoadMenu(5000);
            }
        }
        private void LoadMenu(int timeSpan)
        {
            // One-shot System.Timers.Timer; its Elapsed handler runs on a thread-pool thread, not
            // the UI thread.
            System.Timers.Timer timer = new System.Timers.Timer(timeSpan);//实例化Timer类，设置间隔时间
            timer.Elapsed += new ElapsedEventHandler(RefreshMenu); //到达时间的时候执行事件； 
            timer.AutoReset = false;//设置是执行一次（false）还是一直执行(true"AutoReset设置为True！！false是一次"true是以时间为周期性执行"
            timer.Enabled = true; //是否执行System.Timers.Timer.Elapsed事件；
        }
        private void RefreshMenu(object source, System.Timers.ElapsedEventArgs e)
        {
            // InitEvent's task is not awaited, so InitWindowActivate runs as soon as InitEvent
            // reaches its first incomplete await.
            InitEvent();
            InitWindowActivate();
        }
        private void ShowSpaceMsg(bool? flag = null)
        {
            System.Timers.Timer timer = new System.Timers.Timer(1000);
            // The lambda captures flag and passes it on to VerifySpace after about one second.
            timer.Elapsed += (s, e) => VerifySpace(s, e, flag);
            timer.AutoReset = false;//设置是执行一次（false）还是一直执行(true"AutoReset设置为True！！false是一次"true是以时间为周期性执行"
            timer.Enabled = true; //是否执行System.Timers.Timer.Elapsed事件；
        }

        public static void VerifySpace(object source, ElapsedEventArgs e, bool? flag = null)
        {
            var show = false;
            try
            {
                // A null flag shows any non-empty message, true behaves the same way, and false
                // suppresses the dialog.
                if (flag == null)
                {
                    show = !string.IsNullOrEmpty(_spaceMsg);
                }
                else
                {
                    show = !string.IsNullOrEmpty(_spaceMsg) && flag == true;
                }

                if (show)
                {
                    // The dialog has to run on Dispatcher's thread. It is shown directly when
                    // already on that thread; otherwise it goes through a synchronous Invoke at
                    // DataBind priority, so the timer thread waits until the dialog closes.
                    if (Dispatcher.CheckAccess())
                    {
                        CXMessage spaceMsgCXMessage = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg, false, "确定", 0, "取消");
                        spaceMsgCXMessage.ShowDialog();
                    }
                    else
                    {
                        Dispatcher.Invoke(
                            new Action(
                                () =>
                                {
                                    CXMessage spaceMsgCXMessage = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg,
                                        false, "确定", 0, "取消");
                                    spaceMsgCXMessage.ShowDialog();
                                }),
                            System.Windows.Threading.DispatcherPriority.DataBind);
                    }
                }
            }
            catch (Exception exp)
            {
              
            }
        }

        private async Task<bool> InitEvent()
        {
            // The tag refresh timer and the version check start first, whether or not a user signs
            // in.
            InitDocUpgradTimer();
            CheckVersion();

            // 开启异步加载
            await Init();
                
            return true;
        }

        /// <summary>
        /// 异步加载：监听 PowerPoint 窗口与幻灯片切换，用本地保存的账号自动登录并初始化登录后的菜单
        /// </summary>
        private async Task<bool> Init()
        {
            // PowerPoint events are hooked before the user check, so they stay attached even when
            // nobody is signed in; SlideSelectionChanged gets two handlers.
            PPTApp.App.WindowActivate += Application_WindowActivate;
            PPTApp.App.SlideSelectionChanged += CustomVersionPane_SlideSelectionChanged;
            PPTApp.App.SlideSelectionChanged += CustomChatPane_SlideSelectionChanged;

            // The updater swap runs before FillUser.
            RefreshUpdateExe();
            await FillUser();
            // A null CurrentUser after FillUser ends start-up, with only the events and the
            // updater swap done.
            if (NetworkUtil.CurrentUser == null)
            {
                return true;
            }

            UserUtil.IsLogin = true;
            ChangeMenuEable(true);
            InitNotice();
            SqliteUtil.Instance.InitLogTimer();
            InitColla();
            await MonitorNotice();
            // 启动时已打开的文稿：连上后与窗口激活时一样加载（JoinDocRoom 要求已连接）
            for (int i = 0; i < 10 && !socket.Connected; i++)
            {
                // Each pass waits 500 ms and there are at most ten, about 5 s in all; after that
                // the method goes on even if socket is still disconnected.
                await Task.Delay(500);
            }
            // The active presentation is loaded as on a window activation only when at least one
            // window is open.
            if (PPTApp.App.Windows.Count > 0)
            {
                await ApplicationActivate(PPTApp.App.ActivePresentation);
            }
            return true;
        }
       

        /// <summary>
        /// 续费提醒：团队套餐即将到期或已到期时提示续费
        /// </summary>
        public static async void InitFeeInfo()
        {
            // Shows a renewal reminder for the current space's package; it reads
            // NetworkUtil.CurrentUser, so it expects a signed-in user.
            string strContent = "";
            var feeContent = Properties.Settings.Default.PayReminder;
            bool isShowPayCloseBtn = false;
            string payTipId = "";
            string payCloseBtnTip = "立即续费";

            string bntUrl = ConfigurationManager.AppSettings["CXPriceUrl"] + "pricing/";
            bool isShowPayPanel = true;

            // 七天内到期的团队套餐
            var response = await NetworkUtil.getSpacePackageAsync();
            // No package data means no reminder.
            if (response == null || response.result == null || response.result.Length == 0)
            {
                return;
            }

            // Only the first package returned is checked.
            var package = response.result[0];
            // Days left are rounded up: 2.3 days gives 3. An end time five hours in the past gives
            // Ceiling(-0.2), which is 0 and takes the expired branch.
            int days = (int)Math.Ceiling(package.endTime.Subtract(DateTime.Now).TotalDays);
            // The tip id combines the space id with the end date in yyyyMMdd form, so a new end
            // date or another space yields a new id.
            payTipId = NetworkUtil.CurrentUser.curSpaceId + "_" + package.endTime.ToString("yyyyMMdd");
            if (days > 0)
            {
                strContent = "团队套餐将于 " + days + " 天后到期，到期后将无法继续协作，请及时续费。";
                isShowPayCloseBtn = true;
            }
            else
            {
                strContent = "团队套餐已到期，请续费后继续协作。";
            }

            // 用户关闭过的同一提醒不再显示，已到期则一直提醒
            if (isShowPayCloseBtn && payTipId.Equals(feeContent))
            {
                isShowPayPanel = false;
            }

            if (!isShowPayPanel)
            {
                return;
            }

            DialogResult result = DialogResult.None;
            // result is assigned inside the lambda; Invoke is synchronous, so it is filled before
            // being read below.
            if (Dispatcher.CheckAccess())
            {
                result = new CXMessage(EMessageType.warning, "续费提醒", strContent, isShowPayCloseBtn, payCloseBtnTip, 0, "关闭").ShowDialog(PPTApp.Instance);
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    result = new CXMessage(EMessageType.warning, "续费提醒", strContent, isShowPayCloseBtn, payCloseBtnTip, 0, "关闭").ShowDialog(PPTApp.Instance);
                }, System.Windows.Threading.DispatcherPriority.DataBind);
            }

            // OK opens the pricing page built from the CXPriceUrl setting plus "pricing/".
            if (result == DialogResult.OK)
            {
                Process.Start(bntUrl);
            }
            else if (isShowPayCloseBtn)
            {
                // Any other result on a not-yet-expired reminder stores the tip id in user
                // settings and saves, which suppresses the same reminder on later runs.
                Properties.Settings.Default.PayReminder = payTipId;
                Properties.Settings.Default.Save();
            }
        }
        private void InitDocUpgradTimer()
        {
            // Repeats every 10 s. The async void handler returns at its first await, so a new
            // RefreshDocTag call can start before the previous one finishes.
            System.Timers.Timer timer = new System.Timers.Timer(10 * 1000);//实例化Timer类，设置间隔时间10 s
            timer.Elapsed += new ElapsedEventHandler(RefreshDocUpgrade); //到达时间的时候执行事件； 
            timer.AutoReset = true;//设置是执行一次（false）还是一直执行(true"AutoReset设置为True！！false是一次)true是以时间为周期性执行"
            timer.Enabled = true; //是否执行System.Timers.Timer.Elapsed事件；
        }

        private async void RefreshDocUpgrade(object source, System.Timers.ElapsedEventArgs e)
        {
            await PPTUtil.RefreshDocTag();
        }
        private void RefreshUpdateExe()
        {
            // An updater placed in the PreUpdate folder replaces the copy in the application
            // folder.
            var preUpdateDir = CommonUtil.GetAppPath() + "PreUpdate";//检查文件夹是否存在
            var sourceFileName = preUpdateDir + "\\UpdateCaldaVel.exe";
            var destFileName = CommonUtil.GetAppPath() + "\\UpdateCaldaVel.exe";
            try
            {
                if (Directory.Exists(preUpdateDir) && File.Exists(sourceFileName))
                {
                    // The old file is deleted first because File.Move throws when the destination
                    // exists; any IO error is swallowed.
                    File.Delete(destFileName);
                    File.Move(sourceFileName, destFileName);
                }
            }
            catch (Exception e)
            {
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote for use inside a quoted SQL literal, so it's becomes
            // it''s; null stays null.
            return value?.Replace("'", "''");
        }

        //刷新消息
        private async void RefreshNotice(CXNotice item)
        {
            List<string> sqls = new List<string>();
            // The notice icon and unread count are updated before the request is sent.
            _noticeImage = Resources.notice1;
            CommonUtil.UnreadNoticeCnt++;
            string sql;
            // Requests unread notices of the important kind; rows are stored only when the result
            // is non-null.
            var rsp = await NetworkUtil.getUserNoticeAsync(0, "&status=unread", "important");
            if (rsp != null && rsp.result != null)
            {
                foreach (var notice in rsp.result)
                {
                    // Each notice gives two inserts, one for the notice and one for its creator.
                    // Both are guarded by NOT EXISTS on id, so repeated notices and already known
                    // users are not inserted twice. The notice time is converted to local time,
                    // while the user row is stamped with the current time.
                    sql = $"insert into cx_notice(id,userId,status,targetType,docId,content,createdTime)  select '{EscapeSql(notice.id)}','{EscapeSql(notice.creator.id)}','{EscapeSql(notice.status)}','{EscapeSql(notice.targetType)}','{EscapeSql(notice.docId)}','{EscapeSql(notice.description)}','{notice.createdAt.ToLocalTime().ToString(ConstUtil.SqliteDateTimeFormat)}' where not EXISTS(select id from cx_notice where id='{EscapeSql(notice.id)}')";
                    sqls.Add(sql); //存入数组中 
                    sql =
                        $"insert into cx_user(id,name,avatar,createdTime)  select '{EscapeSql(notice.creator.id)}','{EscapeSql(notice.creator.name)}','{EscapeSql(notice.creator.avatar)}','{DateTime.Now.ToString(ConstUtil.SqliteDateTimeFormat)}' where not EXISTS(select id from cx_user where id='{EscapeSql(notice.creator.id)}')";
                    sqls.Add(sql); //存入数组中

                }
                // All statements go to SqliteUtil.Instance.InsertValues in a single call.
                SqliteUtil.Instance.InsertValues(sqls);
            }
            // InitNotice runs whether or not the request returned data.
            InitNotice();
        }

        private async Task<bool> UploadSlide(List<Slide> list)
        {
            bool res = false;
            // EnableEvent is false during the upload, so handlers that check it ignore changes
            // made while uploading.
            PPTUtil.EnableEvent = false;
            var ret = await PPTUtil.UploadSlide(list);
            // PPTUtil.UploadSlide reports success as the string "1"; anything else returns false.
            if (ret.Equals("1"))
            {
                res = true;
            }
            PPTUtil.EnableEvent = true;
            return res;
        }
        public static async void JoinDocRoom(string pptId)
        {
            try
            {
                bool status = false;
                int cnt = 0;
                // Without a connected shared socket, no room is joined.
                if (socket == null || !socket.Connected)
                {
                    return;
                }
                do
                {
                    // At most ten "entrance" emits are sent, one every 500 ms; the loop ends early
                    // once an "entranced" reply sets status.
                    if (cnt == 10)
                    {
                        break;
                    }
                    await socket.EmitAsync("entrance", pptId);
                    // The "entranced" handler sets status and attaches the "event" listener
                    // through AddMonitorEvent.
                    socket.On("entranced", data =>
                    {
                        Console.WriteLine(data);
                        status = true;
                        AddMonitorEvent();
                    });
                    cnt++;
                    CommonUtil.Sleep(500);
                }
                while (!status);
            }
            catch (Exception exp)
            {
            }
        }

        public async Task<SocketIO> JoinDocRoom(SocketIO sk, string docId)
        {
            try
            {
                // A missing or disconnected socket is replaced by a new connection, initialized
                // with the user token and, when docId is non-empty, joined to that document's
                // room. A socket that is already connected gets none of these emits.
                if (sk == null || !sk.Connected)
                {
                    sk = await ConnectWS(sk);
                    sk.OnConnected += async (sender, e) =>
                    {
                    };
                    // "init" with the token identifies the user before the room is entered.
                    await sk.EmitAsync("init", "user", NetworkUtil.CurrentUser.token);
                    try
                    {
                        if (!string.IsNullOrEmpty(docId))
                        {
                            await sk.EmitAsync("entrance", docId);
                            sk.On("entranced", data =>
                            {
                                log.Info("用户加入ppt房间" + data);
                            });
                        }
                    }
                    catch (Exception exp)
                    {
                    }
                    // On every reconnection, init is sent again, followed by "iam" with the token
                    // and docId when docId is set; these emits are not awaited.
                    sk.OnReconnected += (sender, e) =>
                    {
                        sk.EmitAsync("init", "user", NetworkUtil.CurrentUser.token);
                        if (!string.IsNullOrEmpty(docId))
                            sk.EmitAsync("iam", new { CurrentDocCode = NetworkUtil.CurrentUser.token, docId = docId });
                        log.Info("重连");
                    };
                }
                sk.On("entranced", data =>
                {
                });
                // Callers must use the returned socket, since a new one may replace the one passed
                // in; on an exception, the socket as it stands at that moment is returned.
                return sk;
            }
            catch (Exception exp)
            {
                return sk;
            }
        }
        private static void AddMonitorEvent()
        {
            // Each "event" payload is read as a JSON array of CXEvent and handed to DealEvent.
            socket.On("event", data =>
            {
                Console.WriteLine(data);
                DealEvent(JsonSerializer.Deserialize<List<CXEvent>>(data.ToString()));
            });
        }

        private  void AddMonitorEvent(SocketIO sk)
        {
            // Same listener as the static overload, attached to the given socket instead of the
            // shared one.
            sk.On("event", data =>
            {
                Console.WriteLine(data);
                DealEvent(JsonSerializer.Deserialize<List<CXEvent>>(data.ToString()));
            });
        }

        private static async void DealEvent(List<CXEvent> cxEventList)
        {
            try
            {
                // Events are handled one after another, each cache update awaited before the next;
                // an exception stops the rest of the batch and is swallowed.
                foreach (var cxEvent in cxEventList)
                {
                    switch (cxEvent.type)
                    {
                        // These five slide event types play the notice sound; every event still
                        // goes through RefreshDocCache.
                        case "slide.addChat":
                        case "slide.addVersion":
                        case "slide.assignUser":
                        case "slide.removeAssignUser":
                        case "slide.changeStatus":
                            CommonUtil.PlaySound(ConstUtil.NoticeSound);
                            break;
                        default:
                            break;
                    }
                    await RefreshDocCache(cxEvent);
                    log.Info(cxEvent.type);
                }
            }
            catch (Exception exp)
            {
            }
        }

        private static async Task<bool> RefreshDocCache(CXEvent cxEvent)
        {
            var versionIds = "";
            CXPPTSlideItem slide;
            string targetId;
            // Events for documents not cached in DocDic are ignored.
            if (CommonUtil.DocDic.ContainsKey(cxEvent.docId))
            {
                targetId = cxEvent.targetId;
                // Normalizes the target id to the cached slide id form. If the two characters at
                // index 12 are "B1", they are cut out, so "AAAAAAAAAAAAB1CCCC" becomes
                // "AAAAAAAAAAAACCCC". Otherwise an id longer than 16 characters loses its last
                // six, so 22 characters become 16. An id shorter than 14 characters makes
                // Substring throw, and DealEvent's catch absorbs it.
                if (targetId.Substring(12, 2).Equals("B1"))
                {
                    targetId = targetId.Substring(0, 12) + targetId.Substring(14);
                }
                else if (targetId.Length > 16)
                {
                    targetId = targetId.Substring(0, targetId.Length - 6);
                }
                // slide stays null when no cached slide has this id.
                slide = CommonUtil.DocDic[cxEvent.docId].SlideList.Where(p => p.slideId.Equals(targetId)).FirstOrDefault();
            }
            else
            {
                return true;
            }
            switch (cxEvent.type)
            {
                // An unknown user triggers a reload of the document's whole user list rather than
                // adding just that user.
                case "doc.addUser":
                    var user = JsonSerializer.Deserialize<CXUser>(cxEvent.value);
                    //加user
                    var userTmp = CommonUtil.DocDic[cxEvent.docId].userList.Where(p => p.userId.Equals(user.userId)).FirstOrDefault();
                    if (userTmp == null)
                    {
                        PPTUtil.FillUserList(cxEvent.docId);
                    }
                    break;

                case "doc.removeUser":
                    // Matched on the raw targetId against the user's id field.
                    var removedUser = CommonUtil.DocDic[cxEvent.docId].userList.Where(p => p.id.Equals(cxEvent.targetId)).FirstOrDefault();
                    if (removedUser != null)
                    {
                        CommonUtil.DocDic[cxEvent.docId].userList.Remove(removedUser);
                    }
                    break;

                case "slide.addChat":
                    // Reloads the slide's opened chats with the owner role.
                    PPTUtil.FillSlideChat(cxEvent.docId, slide, EUserRole.owner, ESlideChatStatus.opened);
                    break;

                case "slide.addVersion":
                    var item = JsonSerializer.Deserialize<itemStatus>(cxEvent.value);
                    versionIds = "";
                    // Version ids of branch docId + "B1" are concatenated with no separator. The
                    // single new version is fetched with an "&id=" filter only when the slide is
                    // cached and does not yet list it.
                    var rsp = await NetworkUtil.getBranchDetail(cxEvent.docId + "B1");
                    if (rsp != null && rsp.result != null)
                    {
                        foreach (var ver in rsp.result.versions)
                        {
                            versionIds += ver.id;
                        }
                        if (slide != null && slide.versionList.Where(p => p.versionId.Equals(item.versionId)).FirstOrDefault() == null)
                        {
                            slide = CommonUtil.DocDic[cxEvent.docId].SlideList.Where(p => p.slideId.Equals(targetId)).FirstOrDefault();
                            await PPTUtil.FillSlideVersionList(cxEvent.docId, slide, versionIds, "&id=" + item.versionId);
                        }
                    }
                    break;

                case "chat.changeStatus":
                    item = JsonSerializer.Deserialize<itemStatus>(cxEvent.value);
                    // A "closed" value moves the chat matched by the raw targetId from unresolved
                    // to resolved; any other value moves it back. The chat's status text is
                    // updated either way.
                    if (item.value.Equals("closed"))
                    {
                        var userChat = slide?.unresolvedList.Where(p => p.id.Equals(cxEvent.targetId)).FirstOrDefault();
                        if (userChat != null)
                        {
                            userChat.status = "closed";
                            CommonUtil.DocDic[cxEvent.docId].SlideList.Where(p => p.slideId.Equals(targetId)).FirstOrDefault().unresolvedList.Remove(userChat);
                            CommonUtil.DocDic[cxEvent.docId].SlideList.Where(p => p.slideId.Equals(targetId)).FirstOrDefault().resolvedList.Add(userChat);
                        }
                    }
                    else
                    {
                        var userChat = slide?.resolvedList.Where(p => p.id.Equals(cxEvent.targetId)).FirstOrDefault();
                        if (userChat != null)
                        {
                            userChat.status = "opened";
                            CommonUtil.DocDic[cxEvent.docId].SlideList.Where(p => p.slideId.Equals(targetId)).FirstOrDefault().resolvedList.Remove(userChat);
                            CommonUtil.DocDic[cxEvent.docId].SlideList.Where(p => p.slideId.Equals(targetId)).FirstOrDefault().unresolvedList.Add(userChat);
                        }
                    }
                    break;

                case "branch.includeSlide":
                    var branchDetail = await NetworkUtil.getBranchDetail(cxEvent.docId + "B1");
                    versionIds = "";
                    item = JsonSerializer.Deserialize<itemStatus>(cxEvent.value);
                    // A bare slide item is built from the id in the event value;
                    // FillSlideVersionList is started without being awaited.
                    slide = new CXPPTSlideItem() { slideId = item.slideId };
                    if (branchDetail != null && branchDetail.result != null)
                    {
                        foreach (var ver in branchDetail.result.versions)
                        {
                            versionIds += ver.id;
                        }
                        PPTUtil.FillSlideVersionList(cxEvent.docId, slide, versionIds, "");
                    }
                    break;
                case "ChatRemoved":
                    // The removed chat's id is carried in value; it is searched among unresolved
                    // chats first, then among resolved ones.
                    var chat = slide?.unresolvedList.Where(p => p.id.Equals(cxEvent.value)).FirstOrDefault();
                    if (chat == null)
                    {
                        chat = slide?.resolvedList.Where(p => p.id.Equals(cxEvent.value)).FirstOrDefault();
                        slide?.resolvedList.Remove(chat);
                    }
                    else
                    {
                        CommonUtil.DocDic[cxEvent.docId].SlideList.Where(p => p.slideId.Equals(targetId)).FirstOrDefault().unresolvedList.Remove(chat);
                    }
                    break;

                case "slide.assignUser":
                    item = JsonSerializer.Deserialize<itemStatus>(cxEvent.value);
                    if (slide != null)
                    {
                        // The assigned user id is stored straight from the value;
                        // slide.removeAssignUser clears it to null.
                        slide.userId = item.value;
                    }
                    break;

                case "slide.removeAssignUser":
                    if (slide != null)
                    {
                        slide.userId = null;
                    }
                    break;

                case "slide.changeStatus":
                    item = JsonSerializer.Deserialize<itemStatus>(cxEvent.value);
                    if (slide != null)
                    {
                        // Stored as text; RefreshSlideStatus later parses it with Enum.Parse.
                        slide.status = item.value;
                    }
                    break;

                case "version.trash":
                    item = JsonSerializer.Deserialize<itemStatus>(cxEvent.value);
                    if (slide != null)
                    {
                        // A trashed version gets deletedAt from the event and isDelVersion false;
                        // version.recover clears deletedAt and sets isDelVersion to true.
                        var ver = slide.versionList.Where(p => p.versionId.Equals(cxEvent.targetId)).FirstOrDefault();
                        if (ver != null)
                        {
                            ver.deletedAt = DateTime.Parse(item.deletedAt);
                            ver.isDelVersion = false;
                        }
                    }
                    break;
                case "version.recover":
                    item = JsonSerializer.Deserialize<itemStatus>(cxEvent.value);
                    if (slide != null)
                    {
                        var ver = slide.versionList.Where(p => p.versionId.Equals(cxEvent.targetId)).FirstOrDefault();
                        if (ver != null)
                        {
                            ver.deletedAt = null;
                            ver.isDelVersion = true;
                        }
                    }
                    break;
                case "branch.atomUpdateVersion":
                    // After a one-second pause, the previous version is flagged isCurVersion and
                    // loses isCurrentVersion, while the new one gets isCurrentVersion and loses
                    // isCurVersion.
                    CommonUtil.Sleep(1000);
                    item = JsonSerializer.Deserialize<itemStatus>(cxEvent.value);
                    var prevVer = JsonSerializer.Deserialize<itemStatus>(cxEvent.prev);
                    if (slide != null)
                    {
                        foreach (var ver in slide.versionList)
                        {
                            if (ver.versionId.Equals(prevVer.value))
                            {
                                ver.isCurVersion = true;
                                ver.isCurrentVersion = false;
                                ver.isCurVersion = true;
                            }
                            else
                            if (ver.versionId.Equals(item.value))
                            {
                                ver.isCurrentVersion = true;
                                ver.isCurVersion = false;
                            }
                        }
                    }
                    break;
            }
            // Event types not listed above leave the cache unchanged, and every path that does not
            // throw returns true.
            return true;
        }

        private async Task<SocketIO> ConnectWS(SocketIO sk)
        {
            string registerUrl = ConfigurationManager.AppSettings["RegisterUrl"];
            // The incoming socket is not reused. A new client is built with the RegisterUrl
            // setting, WebSocket transport, path /api/socket.io and up to 500000 reconnection
            // attempts, then connected and returned.
            sk = new SocketIO(new Uri(registerUrl), new SocketIOOptions()
            {
                Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
                Reconnection = true,
                ReconnectionAttempts = 500000,
                AutoUpgrade = true,
                Path = "/api/socket.io",
            });
            await sk.ConnectAsync();
            return sk;
        }
        private async Task<SocketIO> ConnectWS()
        {
            string registerUrl = ConfigurationManager.AppSettings["RegisterUrl"];
            // Same options as the overload above, but the client is stored in the static socket
            // used by the static JoinDocRoom and AddMonitorEvent.
            socket = new SocketIO(new Uri(registerUrl), new SocketIOOptions()
            {
                Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
                Reconnection = true,
                ReconnectionAttempts = 500000,
                AutoUpgrade = true,
                Path = "/api/socket.io",
            });
            await socket.ConnectAsync();  
            return socket;
        }

    }
}

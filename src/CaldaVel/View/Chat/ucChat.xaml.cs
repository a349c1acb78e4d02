/*
 * Drives a WPF discussion panel for the selected PowerPoint slide: it lists the slide's open and
 * closed discussions, and lets the user post, reply, resolve, reopen and delete them, insert
 * @mentions, play voice notes and outline an annotated area on the slide. Shared state lives in
 * CommonUtil.DocDic, keyed by the presentation's PPTKey tag, where each slide entry owns the
 * unresolvedList and resolvedList the item controls bind to, and the member userList feeds the @
 * pickers and avatar lookups. InitData runs on Loaded and sets the pptid field that most handlers
 * use to index DocDic, so it must run before them. Server calls go through NetworkUtil, avatars
 * are downloaded or generated into CommonUtil.TempPath, and list or header changes made off the
 * dispatcher thread are sent through Dispatcher.Invoke at DataBind priority. Most handlers take
 * the first selected slide, map it to a slide id and log the click to SqliteUtil before acting.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using Microsoft.Office.Interop.PowerPoint;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

using ComboBox = System.Windows.Controls.ComboBox;
using Control = System.Windows.Controls.Control;
using Grid = System.Windows.Controls.Grid;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using Utils = CaldaVel.Utils;
using Office = Microsoft.Office.Core;

namespace CaldaVel.View.Chat
{
    /// <summary>
    /// ucChat.xaml 的交互逻辑
    /// </summary>
    public partial class ucChat : UserControl
    {               
        /// <summary>
        /// Static logger shared by every instance; in this class only the catch block of InitData
        /// writes to it, while the other handlers log failures through SqliteUtil instead.
        /// </summary>
        private static LogUtil log = new LogUtil("CaldaVel.View.Chat.ucChat");

        /// <summary>
        /// NAudio output device for voice-note playback. bd_MouseLeftButtonDown creates a new one
        /// for each playback and reads its PlaybackState to choose between starting and stopping;
        /// the PlaybackStopped handler disposes it, but the field keeps pointing at the disposed
        /// device until the next click replaces it.
        /// </summary>
        private IWavePlayer _device;        
        /// <summary>
        /// Hides the inherited DispatcherObject.Dispatcher. The constructor sets it to the
        /// dispatcher of the constructing thread, and every CheckAccess, Thread comparison and
        /// Invoke in this class uses this value.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }
        /// <summary>
        /// Reply box whose text most recently ended with "@", stored by txtReply_TextChanged so
        /// ListBox_SelectionChanged knows which box should receive the chosen member's name.
        /// </summary>
        private TextBox _tb;
        /// <summary>
        /// Starts as an empty collection, but InitMemberList points it at the shared DocDic member
        /// list, so later additions from InitList or InitMemberListWithTeam land in that shared
        /// collection and appear in every binding to it.
        /// </summary>
        public ObservableCollection<CXUser> userList = new ObservableCollection<CXUser>();
        /// <summary>
        /// Passed to DelChat by miDelChat_Click for opened chats; the lists shown on screen are the
        /// per-slide collections in DocDic, not this field.
        /// </summary>
        private ObservableCollection<UserChat> unresolvedList = new ObservableCollection<UserChat>();
        /// <summary>
        /// Counterpart of unresolvedList, passed to DelChat for chats that are not opened.
        /// </summary>
        private ObservableCollection<UserChat> resolvedList = new ObservableCollection<UserChat>();
        /// <summary>
        /// Member most recently picked from either @ list; only its name is read, when it is
        /// appended to a text box.
        /// </summary>
        private CXUser _cXUser;
        /// <summary>
        /// Presentation key read from the PPTKey tag in InitData. Handlers that index DocDic with
        /// this field depend on InitData having run; several methods declare a local of the same
        /// name and read the tag again instead.
        /// </summary>
        private String pptid;
        private bool _isOwner;

        public ucChat()
        {
            // Builds the XAML tree so the named controls (lb, txtChat, the tab headers and
            // placeholders) exist before any other member touches them.
            InitializeComponent();
            // Captured here, on the thread that creates the control, so later calls from
            // background continuations can marshal list and header updates back to it.
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading is the only entry point that fills the panel; it binds the member list and
            // the current slide's discussions.
            InitData();
        }

        /// <summary>
        /// 先初始化PPT成员列表
        /// </summary>
        private void InitMemberList()
        {
            // The tag value identifies the presentation in DocDic. If no entry exists for it, the
            // indexer fails and the caller (InitData) catches and logs the exception.
            String pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            // Replaces the field's collection with the shared one rather than copying, so this
            // panel and any other user of DocDic see the same members.
            userList = CommonUtil.DocDic[pptid].userList;
            // lb is the main @ picker; because userList is an ObservableCollection, members added
            // later show up without rebinding, as long as they are added on the dispatcher thread.
            if (Dispatcher.CheckAccess())
                lb.ItemsSource = userList;
            else
                Dispatcher.Invoke(() =>
                {
                    lb.ItemsSource = userList;
                }, DispatcherPriority.DataBind);
        }
        /// <summary>
        /// Fills the member list in two stages: InitList adds the presentation's own members, then,
        /// for a public team document, every team member not already listed by userId is added with
        /// a local avatar file. The list is rebound at the end and the method always returns true.
        /// </summary>
        private async Task<Boolean> InitMemberListWithTeam()
        {
            await InitList();
            //如果是团队文稿且公开
            CXResponse<CXSuperDoc> docDetail = await NetworkUtil.getDocDetail(pptid);
            // Both conditions must hold: the document detail's spaceType must equal the text of
            // ESpaceType.team and isPublic must be true; a private team document or a personal one
            // keeps only the presentation's members.
            if (docDetail.result.spaceType.Equals(ESpaceType.team.ToString()) && docDetail.result.isPublic == true)
            {
                // A null response or null result skips the team stage entirely and leaves the list
                // as InitList built it.
                CXResponse<CXUser[]> userResponse = await NetworkUtil.getTeamMembersAsync(0);
                if (userResponse != null && userResponse.result != null)
                {
                    foreach (CXUser cx in userResponse.result)
                    {
                        // Deduplication by userId: a team member who is already a presentation
                        // member keeps the existing entry, with its avatar and role badge, and is
                        // not added twice.
                        if (userList.Where(p => p.userId.Equals(cx.userId)).FirstOrDefault() == null)
                        {
                            // Each avatar gets a unique file name: Guid format "N" gives 32 hex
                            // digits without hyphens, so the path looks like TempPath\ followed by
                            // those digits and ".jpg".
                            String filePath = String.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                            Boolean success;
                            if (String.IsNullOrEmpty(cx.avatar))
                            {
                                // With no avatar URL, an avatar is generated from the first
                                // character of the name on light gray; Substring(0, 1) needs a
                                // name of at least one character and throws on an empty one.
                                GraphicsUtil.CreateAvatar(filePath, cx.name.Substring(0, 1), Color.LightGray);
                                success = true;
                            }
                            else
                            {
                                success = await NetworkTool.DownloadFileAsync(cx.avatar, filePath);
                            }
                            // On a failed download cx.avatar keeps its remote URL instead of a
                            // local path; the member is still added below.
                            if (success)
                                cx.avatar = filePath;
                            userList.Add(cx);
                        }
                    }

                }
            }
            // Rebinding repeats InitMemberList's work so the picker shows this collection even if
            // InitList ran first against a different one.
            if (Dispatcher.CheckAccess())
                lb.ItemsSource = userList;
            else
                Dispatcher.Invoke(() =>
                {
                    lb.ItemsSource = userList;
                }, DispatcherPriority.DataBind);
            return true;
        }
		/// <summary>
        /// 初始化成员列表
        /// </summary>
        /// <returns></returns>
        private async Task<Boolean> InitList()
        {
            // Reads the key again from the tag rather than using the field. With no key, or when
            // CXRibbon._isValidDoc is false, it returns true at once and the member list is left
            // unchanged, so the true result does not mean anything was loaded.
            String pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            if (string.IsNullOrEmpty(pptid) || !CXRibbon._isValidDoc)
            {
                return true;
            }
            // Space type of the document, used below together with the current user's space type
            // to decide which badge goes on each avatar.
            String docSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
            // Fetches the presentation's member entries; a null response or result adds nothing
            // and still returns true.
            CXResponse<pptUser[]> listResponse = await NetworkUtil.getPPTMember(pptid);
            if (listResponse != null && listResponse.result != null)
            {
                foreach (pptUser pptUser in listResponse.result)
                {
                    // One CXUser per member entry: id is the membership id, while userId, name,
                    // mobile and avatar are filled only when the entry carries a user object.
                    CXUser user = new CXUser();
                    user.id = pptUser.id;
                    if (pptUser.user != null)
                    {
                        user.userId = pptUser.user.id;
                        string filePath = String.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                        Boolean success;
                        // An empty avatar URL means the avatar is drawn locally from the first
                        // character of the name, which is treated as success; otherwise success
                        // reflects the download.
                        if (String.IsNullOrEmpty(pptUser.user.avatar))
                        {
                            GraphicsUtil.CreateAvatar(filePath, pptUser.user.name.Substring(0, 1), Color.LightGray);
                            success = true;
                        }
                        else
                        {
                            success = await NetworkTool.DownloadFileAsync(pptUser.user.avatar, filePath);
                        }
                        if (success)
                        {
                            // If either the current user's current space or this document is of
                            // the "user" space type, the member's own type is passed to
                            // AddAvatarPro; in every other case ConstUtil.Personal is passed.
                            // AddAvatarPro changes the image at filePath.
                            if (NetworkUtil.CurrentUser.curDocSpaceType.Equals(ESpaceType.user.ToString()) || docSpaceType.Equals(ESpaceType.user.ToString()))
                            {
                                GraphicsUtil.AddAvatarPro(filePath, pptUser.user.type);
                            }
                            else
                            {
                                GraphicsUtil.AddAvatarPro(filePath, ConstUtil.Personal);
                            }
                            // The local path replaces the avatar only on success, so a failed
                            // download leaves avatar unset on this new CXUser.
                            user.avatar = filePath;
                        }
                        user.name = pptUser.user.name;
                        user.mobile = pptUser.user.mobile;

                    }
                    // Adds only when no listed member has the same userId, so calling InitList
                    // again does not duplicate members.
                    if (userList.Where(p => p.userId.Equals(user.userId)).ToList().Count == 0)
                    {
                        // The collection is bound to lb, so it is changed on the dispatcher
                        // thread; Invoke blocks this continuation until the add has run.
                        if (Dispatcher.CheckAccess())
                            userList.Add(user);
                        else
                            Dispatcher.Invoke(() =>
                            {
                                userList.Add(user);

                            }, DispatcherPriority.DataBind);
                    }
                }
            }
            // Always true; callers cannot tell from the result whether any member was loaded.
            return true;
        }
        /// <summary>
        /// 初始化列表
        /// </summary>
        public void InitData()
        {
            // Binds the panel to the selected slide: resets both tab headers, binds the member
            // list, looks up the slide's DocDic entry and binds its two chat lists, then updates
            // the empty-state views. Any exception, for example from having no selected slide, is
            // logged and leaves the panel as it was.
            String slideId;
            // Sets the pptid field that the click handlers later use to index DocDic.
            pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            // Plain headers first; a count in parentheses is appended below only when a list is
            // not empty.
            tiUnresolved.Header = "未解决讨论";
            tiResolved.Header = "已解决讨论";
            try
            {
                // SlideRange is a 1-based COM collection, so index 1 is the first selected slide;
                // with no slide selected this throws and the catch below logs it.
                Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                // The DocDic slide entries are keyed by this id, not by PowerPoint's own slide
                // index.
                slideId = PPTUtil.GetSlideIdByVerId(curSlide);
                InitMemberList();
                if (!String.IsNullOrEmpty(pptid))
                {
                    // Invoke runs the block synchronously, directly when already on the dispatcher
                    // thread, so headers and bindings are set before InitData returns.
                    Dispatcher.Invoke(() =>
                    {
                        // If the slide has no entry, the item controls keep whatever ItemsSource
                        // they had, and RefreshStatus still runs against those items.
                        CXPPTSlideItem item = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();
                        if (item != null)
                        {
                            icUnresolve.ItemsSource = item.unresolvedList;
                            icResolve.ItemsSource = item.resolvedList;
                            if (item.unresolvedList.Count > 0)
                            {
                                // The header shows the bound list's size, for example three open
                                // chats give the header text followed by " (3)".
                                tiUnresolved.Header = "未解决讨论 (" + item.unresolvedList.Count + ")";
                            }
                            if (item.resolvedList.Count > 0)
                            {
                                tiResolved.Header = "已解决讨论 (" + item.resolvedList.Count + ")";
                            }
                        }
                        // Called after binding because it decides placeholder versus list from the
                        // item controls' current Items.Count.
                        RefreshStatus();
                    }, DispatcherPriority.DataBind);
                }
            }
            catch (Exception e)
            {
                log.Error("InitData", e);
            }



        }

        /// <summary>
        /// Chooses, for each tab, between an empty-state placeholder (bd... with its text and svg
        /// image) and the scrolling list (sv...). The unresolved tab's message depends on the
        /// global ClosedChatCnt, and the resolved tab's message depends on whether the unresolved
        /// tab is empty too.
        /// </summary>
        private void RefreshStatus()
        {
            if (icUnresolve.Items.Count == 0)
            {
                // ClosedChatCnt is a document-wide counter kept by the resolve and reopen
                // handlers, so an empty open list on this slide gets the first message only when
                // the counter is zero, even if other slides have open chats.
                if (CommonUtil.ClosedChatCnt == 0)
                {
                    tbUnresolve.Text = "任何建议都可以讨论一下";
                    svChat.Source = new Uri("pack://siteoforigin:,,,/Resources/emptyChat.svg");
                    // The resolved-tab visibility set in this block is set again by the icResolve
                    // check below in every case, so the final resolved-tab state always comes from
                    // that second block.
                    bdResolve.Visibility = Visibility.Visible;
                    svResolve.Visibility = Visibility.Hidden;
                }
                else
                {
                    tbUnresolve.Text = "太棒了，所有的讨论都解决了";
                    svChat.Source = new Uri("pack://siteoforigin:,,,/Resources/emptyChat1.svg");
                    bdResolve.Visibility = Visibility.Hidden;
                    svResolve.Visibility = Visibility.Visible;
                }
                bdUnresolve.Visibility = Visibility.Visible;
                svUnresolve.Visibility = Visibility.Hidden;
            }
            else
            {
                bdUnresolve.Visibility = Visibility.Hidden;
                svUnresolve.Visibility = Visibility.Visible;
            }
            // Resolved tab: with no closed chats, the message depends on whether open chats
            // remain; for example 0 closed and 2 open shows the second message and the
            // emptyChat.svg image.
            if (icResolve.Items.Count == 0)
            {
                if (icUnresolve.Items.Count == 0)
                {
                    tbResolve.Text = "没有问题就是最好的消息";
                    svChat1.Source = new Uri("pack://siteoforigin:,,,/Resources/emptyChat1.svg");
                    bdResolve.Visibility = Visibility.Visible;
                    svResolve.Visibility = Visibility.Hidden;
                }
                else
                {
                    tbResolve.Text = "加油呀，问题还没有被解决";
                    svChat1.Source = new Uri("pack://siteoforigin:,,,/Resources/emptyChat.svg");
                    bdResolve.Visibility = Visibility.Visible;
                    svResolve.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // At least one closed chat: hide the placeholder and show the list.
                bdResolve.Visibility = Visibility.Hidden;
                svResolve.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 发表讨论
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnChat_Click(object sender, RoutedEventArgs e)
        {
         
            // Guard order: connectivity, then document upgrade, then the click log, then
            // single-slide selection, content length and presentation type. A failed guard shows a
            // message and posts nothing; the first two return before the click is logged.
            if (!CaldaVel.Utils.CommonUtil.IsInternetAvailable())
            {
                CXMessage.CXTipMessage cXTipMessage = new CXMessage.CXTipMessage(CaldaVel.Utils.ConstUtil.NoInternetTip, Utils.EMessageType.warning, 5000);
                cXTipMessage.Show();
                return;
            }
            if (Utils.PPTUtil.IsUpgradingDoc())
            {
                CXMessage.CXTipMessage cXTipMessage = new CXMessage.CXTipMessage("文稿初始化中，请稍后操作", Utils.EMessageType.warning, 5000);
                cXTipMessage.Show();
                return;
            }
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            // The branch id from the presentation tags ties the click record in the local SQLite
            // log to this document branch.
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-发表讨论按钮", branchId, EActionType.click);
            try
            {
                // Chats attach to one slide, so a multi-slide selection is refused before anything
                // is sent.
                if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
                {
                    MessageBox.Show("不能选中多个幻灯片添加讨论。", "讨论提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The trimmed text must hold 1 to 5000 characters; for example "   " trims to
                // empty and is refused, and 5001 non-blank characters are refused.
                if (string.IsNullOrEmpty(txtChat.Text.Trim()) || txtChat.Text.Trim().Length > 5000)
                {
                    MessageBox.Show("讨论内容不能为空，长度不能超过5000个字符。", "讨论提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // A presentation that is not yet a CX presentation is handed to the ribbon's
                // update flow and the chat is not posted.
                if (!PPTUtil.IsCXPresention())
                {
                    await CXRibbon.Instance.NeedUpdateToCX();
                    return;
                }
                // The spinner is shown and the button disabled while the post is awaited, so the
                // user cannot send the same text twice; both are restored on success and in the
                // catch.
                tbLoading.Visibility = Visibility.Visible;
                btnChat.IsEnabled = false;
                await AddSlideChat();
                tbLoading.Visibility = Visibility.Hidden;
                btnChat.IsEnabled = true;
            }
            catch (Exception ex)
            {
                tbLoading.Visibility = Visibility.Hidden;
                btnChat.IsEnabled = true;
                // Because AddSlideChat is awaited, exceptions thrown after its awaits, such as no
                // DocDic entry for the slide, land here too and all get this single message.
                MessageBox.Show("发表讨论失败，请选中一个幻灯片后重试。", "讨论提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// 发表讨论
        /// </summary>
        /// <returns></returns>
        private async Task<Boolean> AddSlideChat()
        {
            // Posts txtChat's text as a new chat on the selected slide. A slide without an id is
            // uploaded first so the server assigns one, @names are turned into @userIds, and on a
            // good response the chat is inserted at the top of the slide's open list and the
            // ribbon label, tab header and list visibility are updated.
            String content;
            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];

            String slideId = CaldaVel.Utils.PPTUtil.GetSlideIdByVerId(curSlide);
            if (string.IsNullOrEmpty(slideId)) // 没有页面id的新页面，直接上传，由后台设置id
            {
                // The second argument passed to UploadNewLocalSlides is false; once the upload
                // finishes, the id is read again from the same slide.
                await PPTUtil.UploadNewLocalSlides(new List<Microsoft.Office.Interop.PowerPoint.Slide>() { curSlide }, false);
                slideId = PPTUtil.GetSlideIdByVerId(curSlide);
            }


            // First throws InvalidOperationException when the slide has no DocDic entry;
            // btnChat_Click catches that and shows its failure message.
            CXPPTSlideItem item = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First();
            if (slideId != null)
            {
                content = txtChat.Text.Trim();
                // Mentions are sent as user ids: each "@" plus member name becomes "@" plus that
                // member's userId, using the shared member list.
                content = GetUserIdByName(content);
                // Brackets the server call; EndAction below runs whether the response is good or
                // empty, but an exception from the call skips it.
                PerformUtil.BeginAction(EPerform.updateChat, slideId);
                CXResponse<CXChat> response = await NetworkUtil.addSlideChatAsync(slideId, content);
                // A null response or result leaves the text box as it is, so the user can retry
                // without retyping.
                if (response != null && response.result != null)
                {
                    txtChat.Text = "";
                    // Document-wide open counter, also read by LoadChatList headers and
                    // decremented by miResolve_Click.
                    CommonUtil.OpenedChatCnt++;
                    UserChat userChat = new UserChat()
                    {
                        id = response.result.id,
                        content = response.result.content,
                        status = response.result.status,
                        creatorId = response.result.creatorId,
                        createdAt = response.result.createdAt,
                        notReplied = true,
                        avatar = CommonUtil.DocDic[pptid].userList.Where(p => p.userId.Equals(NetworkUtil.CurrentUser.id)).FirstOrDefault()?.avatar,
                    };

                    // Role is fetched after the post; editors get showButton false and every other
                    // role gets true.
                    EUserRole role = await PPTUtil.GetUserRole(NetworkUtil.CurrentUser.id);

                    if (role == EUserRole.editor)
                    {
                        userChat.showButton = false;
                    }
                    else
                    {
                        userChat.showButton = true;
                    }

                    // Index 0 puts the newest chat first, matching how replies are inserted.
                    item.unresolvedList.Insert(0, userChat);
                    // Ribbon label carries the open count plus a newline, for example 2 open chats
                    // give "讨论 (2)\n"; RefreshControl makes the ribbon redraw the chat button.
                    CXRibbon._chatLabel = "讨论 (" + item.unresolvedList.Count + ")\n";
                    CXRibbon.RefreshControl(ConstUtil.ChatButton);                    
                    tiUnresolved.Header = "未解决讨论 (" + item.unresolvedList.Count + ")";
                    // Rebinds to the slide's list in case InitData had bound a different slide's
                    // list.
                    icUnresolve.ItemsSource = item.unresolvedList;
                    bdUnresolve.Visibility = Visibility.Hidden;
                    svUnresolve.Visibility = Visibility.Visible;
                }
                PerformUtil.EndAction(slideId);
            }
            // Always true; the result does not report whether the post succeeded.
            return true;
        }

        /// <summary>
        /// 加载讨论列表
        /// </summary>
        /// <param name="status"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        private async Task<Boolean> LoadChatList(ObservableCollection<UserChat> list, ESlideChatStatus status)
        {

            // Reloads one status of chats for the selected slide into list: it clears the list and
            // resets that tab header, fetches the chats, sets the header from the global counters,
            // then builds a UserChat for each top-level chat of the requested status and starts
            // loading its replies. Any exception is logged to SQLite and the method still returns
            // true.
            String docSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
            try
            {
                // Fetched once before the loop; it only controls showButton for chats written by
                // others.
                EUserRole role = await PPTUtil.GetUserRole(NetworkUtil.CurrentUser.id);

				String slideId = PPTUtil.GetSlideIdByVerId(PPTApp.App.ActiveWindow.Selection.SlideRange[1]);
                // The list is bound to the UI, so it is cleared on the dispatcher thread; if the
                // fetch below fails, the list stays empty.
                if (Dispatcher.CheckAccess())
                {
                    list.Clear();
                    if (status.Equals(ESlideChatStatus.opened))
                        tiUnresolved.Header = "未解决讨论";
                    else
                        tiResolved.Header = "已解决讨论";
                }
                else
                    Dispatcher.Invoke(() =>
                    {

                        list.Clear();
                        if (status.Equals(ESlideChatStatus.opened))
                            tiUnresolved.Header = "未解决讨论";
                        else
                            tiResolved.Header = "已解决讨论";
                    }, DispatcherPriority.DataBind);



                // status.ToString() gives the enum name ("opened" or "closed"), which is also what
                // chat.status is compared with below.
                CXResponse<CXChat[]> response = await NetworkUtil.getSlideChatList(slideId, status.ToString());
                if (response != null && response.result != null)
                {
                    if (Dispatcher.CheckAccess())
                    {
                        // The header count comes from CommonUtil.OpenedChatCnt or ClosedChatCnt,
                        // not from the response size, and is shown only when that counter is
                        // positive.
                        if (status.Equals(ESlideChatStatus.opened) && CommonUtil.OpenedChatCnt > 0)
                        {
                            tiUnresolved.Header = "未解决讨论 (" + CommonUtil.OpenedChatCnt + ")";
                            RefreshStatus();
                        }
                        else if (status.Equals(ESlideChatStatus.closed) && CommonUtil.ClosedChatCnt > 0)
                        {
                            tiResolved.Header = "已解决讨论 (" + CommonUtil.ClosedChatCnt + ")";
                            RefreshStatus();
                        }
                    }
                    else
                        Dispatcher.Invoke(() =>
                        {
                            if (status.Equals(ESlideChatStatus.opened) && CommonUtil.OpenedChatCnt > 0)
                            {
                                tiUnresolved.Header = "未解决讨论 (" + CommonUtil.OpenedChatCnt + ")";
                                RefreshStatus();
                            }
                            else if (status.Equals(ESlideChatStatus.closed) && CommonUtil.ClosedChatCnt > 0)
                            {
                                tiResolved.Header = "已解决讨论 (" + CommonUtil.ClosedChatCnt + ")";
                                RefreshStatus();
                            }

                        }, DispatcherPriority.DataBind);

                    foreach (CXChat chat in response.result)
                    {
                        UserChat uc = new UserChat();
                        // Editors see the action buttons only on chats they created; every other
                        // role sees them on all chats.
                        if (role == EUserRole.editor && !chat.creatorId.Equals(NetworkUtil.CurrentUser.id))
                        {
                            uc.showButton = false;
                        }
                        else
                        {
                            uc.showButton = true;
                        }
                        uc.isAnnotation = false;
                        // Read per chat from the selected slide's version tag; an area counts as
                        // an annotation only when the chat was made on this exact version.
                        String verId = PPTApp.App.ActiveWindow.Selection.SlideRange[1].Tags[ConstUtil.SlideVersionIdKey];
                        if (!string.IsNullOrEmpty(chat.area))
                        {
                            // For example, a chat with an area but an older versionId stays a
                            // plain chat, so Grid_MouseEnter gets no area for it and draws
                            // nothing.
                            if (chat.versionId.Equals(verId))
                            {
                                uc.isAnnotation = true;
                                uc.area = chat.area;
                            }
                        }
                        // Only top-level chats (no repliedId) become list items; replies are
                        // fetched separately per chat by AddChatReply.
                        if (chat.repliedId == null)
                        {

                            string filePath = String.Format("{0}\\{1}.jpg", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                            if (chat.creator != null)
                            {
                                // A URL is downloaded and badged as in InitList; with no URL an
                                // avatar is generated from the first character of the name. On a
                                // failed download the path is still assigned, though no file was
                                // written.
                                if (chat.creator.avatar != null)
                                {
                                    Boolean success = await NetworkTool.DownloadFileAsync(chat.creator.avatar, filePath);
                                    if (success)
                                    {
                                        if (NetworkUtil.CurrentUser.curDocSpaceType.Equals(ESpaceType.user.ToString()) || docSpaceType.Equals(ESpaceType.user.ToString()))
                                        {
                                            GraphicsUtil.AddAvatarPro(filePath, chat.creator.type);
                                        }
                                        else
                                        {
                                            GraphicsUtil.AddAvatarPro(filePath, ConstUtil.Personal);
                                        }
                                    }
                                }
                                else
                                {
                                    GraphicsUtil.CreateAvatar(filePath, chat.creator.name.Substring(0, 1), Color.LightGray);
                                }
                                uc.avatar = filePath;
                                uc.creator = chat.creator.name;
                            }
                            uc.notReplied = true;
                            uc.replied = false;
                            uc.id = chat.id;
                            uc.status = chat.status;
                            uc.voice = chat.voice;
                            uc.duration = chat.duration;
                            uc.creatorId = chat.creatorId;
                            // Stored mentions hold user ids; GetContent turns them back into names
                            // for display.
                            uc.content = GetContent(chat.content, chat.mentionUsers);
                            uc.createdAt = chat.createdAt;
                            if (chat.creatorId.Equals(NetworkUtil.CurrentUser.id))
                                uc.isOwner = true;
                            else
                                uc.isOwner = false;
                            // Every chat shares the same member collection reference, so member
                            // changes show in every chat's picker.
                            uc.creatorList = CommonUtil.DocDic[pptid].userList;
                            // hasReply is set only here for chats with replies; AddChatReply also
                            // sets it as replies arrive.
                            if (chat.replyNum > 0)
                            {
                                uc.hasReply = true;
                            }
                            // The response may hold chats of other statuses; only those matching
                            // the requested status are added, for example a "closed" chat is
                            // skipped when loading "opened".
                            if (chat.status.Equals(status.ToString()))
                            {
                                // AddChatReply is async void and not awaited, so the chat is added
                                // to the list first and its replies fill in later.
                                AddChatReply(uc, chat.id, response.result);
                                if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                                    Dispatcher.Invoke(() =>
                                    {
                                        // Checks for the id before adding, so the same chat is
                                        // never listed twice even if the response repeats it.
                                        if (list.Where(p => p.id.Equals(uc.id)).FirstOrDefault() == null)
                                            list.Add(uc);
                                    }, DispatcherPriority.DataBind);
                                else
                                {
                                    if (list.Where(p => p.id.Equals(uc.id)).FirstOrDefault() == null)
                                        list.Add(uc);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, under the branch id; the list may be partly
                // filled when this runs.
                String branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "加载讨论信息错误：" + ex.StackTrace, branchId, EActionType.error);
            }

            return true;
        }

        private String GetContent(String content, creator[] mentionUsers = null)
        {
            string result = content;
            String pptid;
            pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            result = content;

            // Null or empty content returns null rather than an empty string; the key lookup above
            // has already run.
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            foreach (CXUser cuser in CommonUtil.DocDic[pptid].userList)
            {
                result = result.Replace("@" + cuser.userId, "@" + cuser.name);
            }
            if (mentionUsers != null)
            {
                foreach (creator cc in mentionUsers)
                {
                    result = result.Replace("@" + cc.id, "@" + cc.name);
                }
            }
            return result;
        }
        /// <summary>
        /// Reverse of GetContent, used before sending: each "@" plus member name becomes "@" plus
        /// userId. Plain text replacement again, so a name that is a prefix of another name can be
        /// replaced inside it, depending on list order.
        /// </summary>
        private String GetUserIdByName(String content)
        {
            string result = content;
            String pptid;
            pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            foreach (CXUser cuser in CommonUtil.DocDic[pptid].userList)
            {
                result = result.Replace("@" + cuser.name, "@" + cuser.userId);
            }
            return result;
        }
        /// <summary>
        /// 加载子讨论
        /// </summary>
        /// <param name="userChat"></param>
        /// <param name="chatId"></param>
        private async void AddChatReply(UserChat userChat, String chatId, CXChat[] list)
        {
            // Loads the replies of one chat and appends them to userChat.replyList, creating the
            // list on first use. It is async void, so callers continue before replies arrive and
            // cannot observe its exceptions; the list parameter is not read.
            CXResponse<CXChat[]> response = await NetworkUtil.getReplyByIdAsync(chatId);
            String docSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
            if (response != null && response.result != null)
            {
                foreach (CXChat cc in response.result)
                {
                    UserChat uc = new UserChat();
                    // replyList is created lazily, only when the server returns a result, so a
                    // chat with no replies keeps a null list.
                    if (userChat.replyList == null)
                    {
                        userChat.replyList = new ObservableCollection<UserChat>();
                    }
                    string filePath = String.Format("{0}\\{1}.jpg", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                    if (cc.creator.avatar != null)
                    {
                        Boolean success = await NetworkTool.DownloadFileAsync(cc.creator.avatar, filePath);
                        if (success)
                        {
                            if (NetworkUtil.CurrentUser.curDocSpaceType.Equals(ESpaceType.user.ToString()) || docSpaceType.Equals(ESpaceType.user.ToString()))
                            {
                                GraphicsUtil.AddAvatarPro(filePath, cc.creator.type);
                            }
                            else
                            {
                                GraphicsUtil.AddAvatarPro(filePath, ConstUtil.Personal);
                            }
                        }

                    }
                    else
                    {
                        // No avatar URL: draw one from the first character of the creator's name,
                        // as in LoadChatList.
                        GraphicsUtil.CreateAvatar(filePath, cc.creator.name.Substring(0, 1), Color.LightGray);
                    }
                    uc.avatar = filePath;
                    uc.id = cc.id;
                    uc.status = cc.status;
                    uc.content = GetContent(cc.content, cc.mentionUsers);
                    uc.createdAt = cc.createdAt;
                    uc.creator = cc.creator.name;
                    // The current user may delete replies they wrote: isOwner and removeReply are
                    // true only for their own.
                    if (cc.creator.id.Equals(NetworkUtil.CurrentUser.id))
                    {
                        uc.isOwner = true;
                        uc.removeReply = true;
                    }
                    else
                    {
                        uc.isOwner = false;
                        uc.removeReply = false;
                    }
                    // Replies are appended in server order and hasReply is set true, on the
                    // dispatcher thread because replyList is bound.
                    if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)


                        Dispatcher.Invoke(() =>
                        {
                            userChat.replyList.Add(uc);
                            userChat.hasReply = true;
                        }, DispatcherPriority.DataBind);
                    else
                    {
                        userChat.replyList.Add(uc);
                        userChat.hasReply = true;
                    }

                }
            }
        }

        /// <summary>
        /// Handler with an empty body; expanding the panel changes no state here.
        /// </summary>
        private void exUnresolve_Expanded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        ///  改变未解决状态到已解决
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void miResolve_Click(object sender, RoutedEventArgs e)
        {
            // Moves a chat from the slide's open list to the top of its closed list. mi.Tag holds
            // the chat id. After the move it adjusts the document-wide counters, the ribbon label
            // and both tab headers, then shows the resolved list.
            MenuItem mi = (MenuItem)sender;
            String chatId;

            String toStatus = ESlideChatStatus.closed.ToString();
            String branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            String slideId = PPTUtil.GetSlideIdByVerId(curSlide);

            SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-设置未解决讨论为已解决状态按钮", branchId, EActionType.click);
            chatId = mi.Tag.ToString();
            // The slide's DocDic entry must exist; First throws otherwise, before any server call.
            CXPPTSlideItem item = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First();

            // ChangeStatus awaits the server before moving the item locally, so the lists change
            // only after the request completes.
            await ChangeStatus(item.unresolvedList, item.resolvedList, chatId, toStatus);
            // The counters change even when the chat id was not found in the open list.
            CommonUtil.OpenedChatCnt--;
            CommonUtil.ClosedChatCnt++;
            tiResolved.Header = "已解决讨论 (" + item.resolvedList.Count + ")";


            //未解决列表为空
            if (item.unresolvedList.Count == 0)
            {
                // No open chats left on this slide: the ribbon label loses its count and the
                // placeholder replaces the open list.
                CXRibbon._chatLabel = "讨论\n";
                CXRibbon.RefreshControl(ConstUtil.ChatButton);
                
                tiUnresolved.Header = "未解决讨论";         
                bdUnresolve.Visibility = Visibility.Visible;
                svUnresolve.Visibility = Visibility.Hidden;
            }

            else
            {
                CXRibbon._chatLabel = "讨论 (" + item.unresolvedList.Count + ")\n";
                CXRibbon.RefreshControl(ConstUtil.ChatButton);
                
                tiUnresolved.Header = "未解决讨论 (" + item.unresolvedList.Count + ")";
                bdUnresolve.Visibility = Visibility.Hidden;
                svUnresolve.Visibility = Visibility.Visible;
            }
            // The chat just moved here, so the resolved tab shows the list instead of its
            // placeholder.
            bdResolve.Visibility = Visibility.Hidden;
            svResolve.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 改变讨论状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        private async Task<Boolean> ChangeStatus(ObservableCollection<UserChat> fromList, ObservableCollection<UserChat> toList, String id, String status)
        {
            // Sends the status change, without reading its result, then moves the matching chat
            // from fromList to position 0 of toList with its status text set to the enum name. An
            // unknown id changes nothing locally. Always returns true.
            await NetworkUtil.changeSlideChatStatus(id, status);

            UserChat userChat = fromList.Where(pptUser => pptUser.id.Equals(id)).FirstOrDefault();
            if (userChat != null)
            {
                if (status.Equals(ESlideChatStatus.opened.ToString()))
                {
                    userChat.status = ESlideChatStatus.opened.ToString();
                }
                else
                {
                    userChat.status = ESlideChatStatus.closed.ToString();
                }
                // Inserted before removal, so during this step the same object sits in both
                // collections.
                toList.Insert(0, userChat);
                fromList.Remove(userChat);
            }
            
            return true;
        }
        /// <summary>
        ///  删除讨论
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miDelChat_Click(object sender, RoutedEventArgs e)
        {

            // Deletes one top-level chat. mi.Uid holds the chat's status text and mi.Tag its id.
            // The bound slide list is updated at once, while DelChat sends the delete request and
            // then removes the id from this control's own list field.
            MenuItem mi = (MenuItem)sender;
            String branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            String slideId = PPTUtil.GetSlideIdByVerId(curSlide);
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-删除未解决讨论按钮", branchId, EActionType.click);
            try
            {
                CXPPTSlideItem item = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First();

                String chatId = mi.Tag.ToString();
                // Uid equal to the text of ESlideChatStatus.opened means the chat is in the open
                // list; any other value is treated as resolved.
                if (mi.Uid.Equals(ESlideChatStatus.opened.ToString()))
                {
                    // DelChat is async void and not awaited, so the lines below run before the
                    // server has answered.
                    DelChat(unresolvedList, chatId);
                    UserChat userChat = item.unresolvedList.Where(p => p.id.Equals(chatId)).FirstOrDefault();
                    // Remove with a null item (id not found) just returns false, leaving the list
                    // unchanged.
                    item.unresolvedList.Remove(userChat);
                    if (item.unresolvedList.Count == 0)
                    {
                        // The ribbon label drops its count when no open chats remain, as in
                        // miResolve_Click.
                        CXRibbon._chatLabel = "讨论\n";
                        CXRibbon.RefreshControl(ConstUtil.ChatButton);
                        
                        tiUnresolved.Header = "未解决讨论";
                    }
                    else
                    {
                        CXRibbon._chatLabel = "讨论 (" + item.unresolvedList.Count + ")\n";
                        CXRibbon.RefreshControl(ConstUtil.ChatButton);
                        
                        tiUnresolved.Header = "未解决讨论 (" + item.unresolvedList.Count + ")";
                    }


                }
                else
                {
                    DelChat(resolvedList, chatId);
                    UserChat userChat = item.resolvedList.Where(p => p.id.Equals(chatId)).FirstOrDefault();
                    item.resolvedList.Remove(userChat);
                    if (item.resolvedList.Count == 0)
                    {
                        tiResolved.Header = "已解决讨论";
                        // With no closed chats left the resolved placeholder is shown;
                        // RefreshStatus below may change its text and image to match the open
                        // list.
                        tbResolve.Text = "加油呀，问题还没有被解决";
                        bdResolve.Visibility = Visibility.Visible;
                        svResolve.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        tiResolved.Header = "已解决讨论 (" + item.resolvedList.Count + ")";
                    }
                }

                // Recomputes both placeholders from the item controls after the removal.
                RefreshStatus();

            }
            catch (Exception ex)
            {
                // Any failure, such as no DocDic entry for the slide, is logged with its stack
                // trace and the lists are left as they are.
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "删除讨论信息错误：" + ex.StackTrace, branchId, EActionType.error);
            }



        }

        /// <summary>
        /// Waits for the server delete, then removes the first chat with that id from the given
        /// list if present; async void, so callers cannot wait for it.
        /// </summary>
        private async void DelChat(ObservableCollection<UserChat> list, String id)
        {

            await NetworkUtil.delSlideChatAsync(id);
            UserChat userChat = list.Where(pptUser => pptUser.id.Equals(id)).FirstOrDefault();
            if (userChat != null)
            {
                list.Remove(userChat);
            }
        }

        /// <summary>
        ///  将已解决讨论改为未解决
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void miUnresolve_Click(object sender, RoutedEventArgs e)
        {
            // Reopens a resolved chat: the mirror of miResolve_Click, moving it to the top of the
            // open list and adjusting the counters, the ribbon label and both headers.
            MenuItem mi = (MenuItem)sender;
            String chatId;
            String toStatus = ESlideChatStatus.opened.ToString();
            String branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            String slideId = PPTUtil.GetSlideIdByVerId(curSlide);
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-设置已解决讨论为为未解决状态按钮", branchId, EActionType.click);
            chatId = mi.Tag.ToString();
            CXPPTSlideItem item = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First();
            // fromList is resolvedList and toList is unresolvedList here, the reverse of
            // miResolve_Click.
            await ChangeStatus(item.resolvedList, item.unresolvedList, chatId, toStatus);
            // The counters change even if the chat id was not found.
            CommonUtil.OpenedChatCnt++;
            CommonUtil.ClosedChatCnt--;

            // At least one chat moved into the open list, so the label always carries a count
            // here, for example "讨论 (1)\n".
            CXRibbon._chatLabel = "讨论 (" + item.unresolvedList.Count + ")\n";
            CXRibbon.RefreshControl(ConstUtil.ChatButton);
            
            tiUnresolved.Header = "未解决讨论 (" + item.unresolvedList.Count + ")";
            if (item.resolvedList.Count == 0)
            {
                tiResolved.Header = "已解决讨论";
                // Same empty-resolved text as in miDelChat_Click.
                tbResolve.Text = "加油呀，问题还没有被解决";
                bdResolve.Visibility = Visibility.Visible;
                svResolve.Visibility = Visibility.Hidden;
            }
            else
            {
                tiResolved.Header = "已解决讨论 (" + item.resolvedList.Count + ")";
            }


            // The open tab now has at least the reopened chat, so its list replaces the
            // placeholder.
            bdUnresolve.Visibility = Visibility.Hidden;
            svUnresolve.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the reply editor of one chat by setting replied true and notReplied false; btn.Uid
        /// holds the chat's status text and btn.Tag its id. btnCancel_Click and btnReply_Click set
        /// the pair back.
        /// </summary>
        private void btnReplyUnresolve_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            String branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            // Local key read from the tag, which shadows the field for this method.
            String pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];

            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            String slideId = PPTUtil.GetSlideIdByVerId(curSlide);
            // FirstOrDefault, so a slide without an entry returns early below instead of throwing.
            CXPPTSlideItem item = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();

            SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-回复未解决讨论按钮", branchId, EActionType.click);
            // Acts only when the button is visible.
            if (btn.Visibility == Visibility.Visible)
            {
                if (item == null)
                {
                    return;
                }
                UserChat userChat;
                if (btn.Uid.Equals(ESlideChatStatus.opened.ToString()))
                {
                    userChat = item.unresolvedList.Where(p => p.id.Equals(btn.Tag.ToString())).FirstOrDefault();
                }
                else
                {
                    userChat = item.resolvedList.Where(p => p.id.Equals(btn.Tag.ToString())).FirstOrDefault();
                }
                if (userChat != null)
                {
                    userChat.replied = true;
                    userChat.notReplied = false;
                }
            }

        }
        /// <summary>
        /// The button's own text holds the expand state: when it shows the expand text it switches
        /// to the collapse text and sets isExpanded true on the chat, and otherwise it does the
        /// reverse. btn.Uid picks the open or resolved list and btn.Tag holds the chat id.
        /// </summary>
        private void btnExpandChat_Click(object sender, RoutedEventArgs e)
        {
            // First is used on the slide lookup, so a slide without a DocDic entry throws instead
            // of being skipped.
            Button btn = (Button)sender;
            String branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            String slideId = PPTUtil.GetSlideIdByVerId(curSlide);
            if (btn.Content.Equals("展开讨论"))
            {
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-展开讨论列表按钮", branchId, EActionType.click);
                btn.Content = "收起讨论";
                UserChat userChat;
                if (btn.Uid.Equals(ESlideChatStatus.opened.ToString()))
                {
                    userChat = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First().unresolvedList.Where(p => p.id.Equals(btn.Tag.ToString())).FirstOrDefault();
                }
                else
                {
                    userChat = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First().resolvedList.Where(p => p.id.Equals(btn.Tag.ToString())).FirstOrDefault();
                }
                if (userChat != null)
                {
                    userChat.isExpanded = true;
                }
            }
            else
            {
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-折叠讨论列表按钮", branchId, EActionType.click);
                btn.Content = "展开讨论";
                UserChat userChat;
                if (btn.Uid.Equals(ESlideChatStatus.opened.ToString()))
                {
                    userChat = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First().unresolvedList.Where(p => p.id.Equals(btn.Tag.ToString())).FirstOrDefault();

                }
                else
                {
                    userChat = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First().resolvedList.Where(p => p.id.Equals(btn.Tag.ToString())).FirstOrDefault();

                }
                if (userChat != null)
                {
                    userChat.isExpanded = false;
                }
            }


        }

        /// <summary>
        /// Closes the reply editor without sending: replied false, notReplied true, the same pair
        /// btnReplyUnresolve_Click sets the other way.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            String branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            String slideId = PPTUtil.GetSlideIdByVerId(curSlide);
            // First throws when the slide has no entry, so the later null check only guards the
            // result of a successful lookup.
            CXPPTSlideItem item = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First();
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-取消回复讨论按钮", branchId, EActionType.click);
            if (btn.Visibility == Visibility.Visible)
            {
                if (item == null)
                {
                    return;
                }
                UserChat userChat;
                if (btn.Uid.Equals(ESlideChatStatus.opened.ToString()))
                {
                    userChat = item.unresolvedList.Where(p => p.id.Equals(btn.Tag.ToString())).FirstOrDefault();

                }
                else
                {
                    userChat = item.resolvedList.Where(p => p.id.Equals(btn.Tag.ToString())).FirstOrDefault();
                }
                if (userChat != null)
                {
                    userChat.replied = false;
                    userChat.notReplied = true;
                }
            }
        }
        /// <summary>
        /// 回复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnReply_Click(object sender, RoutedEventArgs e)
        {
            // Sends a reply. btn.Uid carries the typed reply text, btn.Tag the parent chat id and
            // btn.Name the parent's status text. On success the reply is shown at the top of the
            // parent's replies, the editor closes and the thread expands.
            Button btn = (Button)sender;
            string content = btn.Uid;
            CXResponse<CXChat> response = null;
            String branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            String docSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
            String pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-回复讨论按钮", branchId, EActionType.click);
            // Checked before trimming, so text of only spaces passes here and is sent trimmed to
            // an empty string.
            if (content.Length == 0)
            {
                MessageBox.Show("请输入要回复的内容。", "讨论提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (!CaldaVel.Utils.CommonUtil.IsInternetAvailable())
            {
                CXMessage.CXTipMessage cXTipMessage = new CXMessage.CXTipMessage(CaldaVel.Utils.ConstUtil.NoInternetTip, Utils.EMessageType.warning, 5000);
                cXTipMessage.Show();
                return;
            }
            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            String slideId = PPTUtil.GetSlideIdByVerId(curSlide);
            // First throws when the slide has no entry; the async void handler does not catch it.
            CXPPTSlideItem slideItem = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First();

            PerformUtil.BeginAction(EPerform.updateChat, slideId);
            // Names typed after "@" are converted to user ids before sending, as for new chats.
            content = GetUserIdByName(content);
            response = await NetworkUtil.replyChatAsync(content.Trim(), btn.Tag.ToString());
            if (response != null && response.result != null)
            {
                // Clears the text carried by the button only after the server accepted the reply,
                // so a failed send keeps it.
                btn.Uid = "";
                if (slideItem == null)
                {
                    return;
                }
                UserChat userChat;
                if (btn.Name.Equals(ESlideChatStatus.opened.ToString()))
                {
                    userChat = slideItem.unresolvedList.Where(p => p.id.Equals(btn.Tag.ToString())).FirstOrDefault();
                }
                else
                {
                    userChat = slideItem.resolvedList.Where(p => p.id.Equals(btn.Tag.ToString())).FirstOrDefault();
                }
                if (userChat != null)
                {
                    // Closes the editor, marks the parent as having replies and expands it so the
                    // new reply is visible.
                    userChat.replied = false;
                    userChat.notReplied = true;
                    userChat.hasReply = true;
                    userChat.isExpanded = true;
                    if (userChat.replyList == null)
                    {
                        userChat.replyList = new ObservableCollection<UserChat>();
                    }
                    UserChat uc = new UserChat();
                    uc.id = response.result.id;
                    uc.creatorId = response.result.creatorId;
                    uc.createdAt = response.result.createdAt;
                    uc.content = GetContent(response.result.content, response.result.mentionUsers);
                    string filePath = String.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                    // The avatar comes from the shared member list by the reply's creatorId,
                    // replacing the freshly built temp path; it is null if that user is not
                    // listed.
                    filePath = CommonUtil.DocDic[pptid].userList.Where(p => p.userId.Equals(response.result.creatorId)).FirstOrDefault()?.avatar;
                    uc.avatar = filePath;
                    uc.creator = NetworkUtil.CurrentUser.name;
                    uc.isOwner = true;
                    uc.removeReply = false;
                    // Both branches give the same result: uc.creator was just set to the current
                    // user's name, so removeReply ends true and the author can delete the reply.
                    if (btn.Name.Equals(ESlideChatStatus.opened.ToString()))
                    {
                        if (userChat != null)
                        {
                            if (uc.creator.Equals(NetworkUtil.CurrentUser.name))
                                uc.removeReply = true;
                        }
                    }
                    else
                    {
                        if (userChat != null)
                        {
                            if (uc.creator.Equals(NetworkUtil.CurrentUser.name))
                                uc.removeReply = true;
                        }
                    }

                    // Index 0 shows the newest reply first, unlike AddChatReply, which appends in
                    // server order.
                    userChat.replyList.Insert(0, uc);
                }
            }
            // Ends the action started before the request; the early return when slideItem is null
            // leaves this line unreached.
            PerformUtil.EndAction(slideId);
        }
		/// <summary>
        /// 删除回复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelReply_Click(object sender, RoutedEventArgs e)
        {
            // Deletes one reply after a Yes/No prompt. btn.Tag holds the reply id and btn.Uid the
            // parent's status text, which selects the list that DelReplyChat searches.
            Button btn = (Button)sender;

            String branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            String slideId = PPTUtil.GetSlideIdByVerId(curSlide);
            CXPPTSlideItem slideItem = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First();
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-删除讨论按钮", branchId, EActionType.click);
            // Choosing No returns before anything is sent; the click is logged either way.
            if (MessageBox.Show("确定删除讨论？", "删除提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            String chatId = btn.Tag.ToString();
            if (slideItem == null)
            {
                return;
            }
            if (btn.Uid.Equals(ESlideChatStatus.opened.ToString()))
            {
                // DelReplyChat is async void, so this handler returns before the server answers.
                DelReplyChat(slideItem.unresolvedList, chatId);
            }
            else
            {
                DelReplyChat(slideItem.resolvedList, chatId);
            }

        }

        /// <summary>
        /// Waits for the server delete, then searches each top-level chat's replyList for the id
        /// and removes the first match. When that empties a chat's replies, hasReply and isExpanded
        /// are cleared so the thread collapses. Exceptions from the search are swallowed.
        /// </summary>
        private async void DelReplyChat(ObservableCollection<UserChat> list, String id)
        {
            await NetworkUtil.delSlideReplyAsync(id);
            try
            {
                foreach (UserChat userChat in list)
                {
                    if (userChat.replyList != null && userChat.replyList.Count > 0)
                    {
                        UserChat reply = userChat.replyList.Where(p => p.id.Equals(id)).FirstOrDefault();
                        if (reply != null)
                        {
                            userChat.replyList.Remove(reply);
                            if (userChat.replyList.Count == 0)
                            {
                                userChat.hasReply = false;
                                userChat.isExpanded = false;
                            }
                            // Reply ids are looked up across all chats in the list, so the loop
                            // stops at the first chat that held it.
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 已解决讨论的菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnResolveMenu_Click(object sender, RoutedEventArgs e)
        {
            // Opens the resolved-chat context menu under the clicked button; its items' handlers
            // read the chat id and status from their own Tag and Uid.
            Button btn = (Button)sender;
            mnuResolved.PlacementTarget = btn;
            mnuResolved.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            mnuResolved.IsOpen = true;
        }

        /// <summary>
        /// 未解决讨论的菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUnresolveMenu_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnResolveMenu_Click, for the open-chat menu.
            Button btn = (Button)sender;
            mnuUnresolved.PlacementTarget = btn;
            mnuUnresolved.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            mnuUnresolved.IsOpen = true;
        }


        /// <summary>
        /// Clears the ContextMenu of the send button when it is initialized, so it has no
        /// right-click menu.
        /// </summary>
        private void btnChat_Initialized(object sender, EventArgs e)
        {
            Button btnChat = (Button)sender;
            btnChat.ContextMenu = null;
        }

        /// <summary>
        /// Clears the ContextMenu of the grid when it is initialized, as for the send button.
        /// </summary>
        private void Grid_Initialized(object sender, EventArgs e)
        {
            Grid grid = (Grid)sender;
            grid.ContextMenu = null;
        }

        private void txtChat_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtChat.Text.Length > 0 && txtChat.Text.Substring(txtChat.Text.Length - 1, 1).Equals("@"))
            {
                bdSel.Visibility = Visibility.Visible;
            }
            else
            {
                bdSel.Visibility = Visibility.Hidden;
            }
        }

        private void lb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lb.SelectedItem != null)
            {
                bdSel.Visibility = Visibility.Hidden;
                _cXUser = (CXUser)lb.SelectedItem;
                txtChat.Text = txtChat.Text + _cXUser.name + " ";
                txtChat.Focus();
                txtChat.Select(txtChat.Text.Length, 0);
                lb.SelectedItem = null;
            }
        }

        /// <summary>
        /// Per-chat version of txtChat_TextChanged for reply boxes: Uid "U" marks a box under an
        /// open chat, Tag holds the chat id, and the chat's showUserList flag is set while the text
        /// ends with "@".
        /// </summary>
        private void txtReply_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            UserChat userChat;

            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            String slideId = PPTUtil.GetSlideIdByVerId(curSlide);
            CXPPTSlideItem slideItem = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First();
            if (tb.Uid.ToString().Equals("U"))
            {
                userChat = slideItem.unresolvedList.Where(pptUser => pptUser.id.Equals(tb.Tag.ToString())).FirstOrDefault();
            }
            else
            {
                userChat = slideItem.resolvedList.Where(pptUser => pptUser.id.Equals(tb.Tag.ToString())).FirstOrDefault();
            }
            if (tb.Text.Length > 0 && tb.Text.Substring(tb.Text.Length - 1, 1).Equals("@"))
            {
                userChat.showUserList = true;
                // Remembers this box so the member list's selection handler appends the name here
                // and not to the main box.
                _tb = (TextBox)sender;
            }
            else
            {
                userChat.showUserList = false;
            }
        }

        /// <summary>
        /// Handles a pick in a chat's own member list: appends the name and a space to the
        /// remembered reply box, moves the caret to the end, clears the selection and hides that
        /// chat's list. Does nothing until txtReply_TextChanged has stored a box.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            String slideId = PPTUtil.GetSlideIdByVerId(curSlide);
            CXPPTSlideItem slideItem = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First();
            if (_tb != null)
            {
                if (lb.SelectedItem != null)
                {
                    _cXUser = (CXUser)lb.SelectedItem;
                    _tb.Text = _tb.Text + _cXUser.name + " ";
                    _tb.Focus();
                    _tb.Select(_tb.Text.Length, 0);
                    lb.SelectedItem = null;
                    UserChat userChat;
                    // Uses the stored box's Uid and Tag, not the list's, to find which chat's list
                    // to hide.
                    if (_tb.Uid.ToString().Equals("U"))
                    {
                        userChat = slideItem.unresolvedList.Where(pptUser => pptUser.id.Equals(_tb.Tag.ToString())).FirstOrDefault();
                    }
                    else
                    {
                        userChat = slideItem.resolvedList.Where(pptUser => pptUser.id.Equals(_tb.Tag.ToString())).FirstOrDefault();
                    }
                    userChat.showUserList = false;
                }
            }
        }

        /// <summary>
        /// Takes the wheel event away from the inner scroll viewer and raises a new MouseWheel
        /// event on its parent, so the outer panel scrolls when the pointer is over an inner list.
        /// The Handled check means an event already handled upstream is left alone.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }
        /// <summary>
        /// 删除页面升级元素
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        /// <param name="slide"></param>
        /// <param name="shapeName"></param>
        private void RefreshDocUpgrade(object source, ElapsedEventArgs e, Microsoft.Office.Interop.PowerPoint.Slide slide, String shapeName)
        {
            // Shape removal by name; the timer-style signature with extra slide and shape-name
            // parameters fits a lambda that passes those values in.
            PPTUtil.RemoveShapeByName(slide, shapeName);
        }


        /// <summary>
        /// While the pointer is over a chat with an area, draws a dashed, unfilled rounded
        /// rectangle on the slide. The grid's Tag holds the chat id and its Uid the area as four
        /// comma-separated integers: left, top, width, height.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            String chatId;
            Int32 color = CommonUtil.ConvertRGBToInt(Color.FromArgb(0, 143, 250));
            Microsoft.Office.Interop.PowerPoint.Slide curSlide;
            String area;
            String[] arr = null;
            // Returns when more than one slide is selected, so the rectangle is drawn only on a
            // single selected slide.
            if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
            {
                return;
            }

            curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            chatId = ((Grid)sender).Tag.ToString();
            area = ((Grid)sender).Uid == null ? "" : ((Grid)sender).Uid.ToString();
            // Chats without an area have an empty Uid and draw nothing.
            if (string.IsNullOrEmpty(area)) { return; }
            if (!string.IsNullOrEmpty(area))
            {
                arr = area.Split(',');
            }
            float scaleX = 0.096f;
            float scaleY = 0.0545f;
            // Area values are scaled separately per axis: "100,200,300,400" gives left 9.6, top
            // 10.9, width 28.8 and height 21.8; int.Parse throws if a value is not an integer.
            Shape shape = curSlide.Shapes.AddShape(Office.MsoAutoShapeType.msoShapeRoundedRectangle, int.Parse(arr[0]) * scaleX, int.Parse(arr[1]) * scaleY, int.Parse(arr[2]) * scaleX, int.Parse(arr[3]) * scaleY);
            // The name is a fixed prefix plus the chat id, which is how Grid_MouseLeave finds and
            // removes this shape.
            shape.Name = ConstUtil.CXChatShape + chatId;
            shape.Line.Visible = Office.MsoTriState.msoTrue;
            shape.Line.Weight = 2.5F;
            // The border color comes from CommonUtil.ConvertRGBToInt applied to the RGB color
            // above.
            shape.Line.ForeColor.RGB = color;
            shape.Line.Transparency = 0;
            shape.Adjustments[1] = 0.08529F;
            shape.Line.DashStyle = Office.MsoLineDashStyle.msoLineDash;
            shape.Fill.Visible = Office.MsoTriState.msoFalse;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            String chatId;

            if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
            {
                return;
            }
            // Removes the highlight drawn by Grid_MouseEnter, found by the same prefix plus chat
            // id.
            Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            chatId = ((Grid)sender).Tag.ToString();
            PPTUtil.RemoveShapeByName(curSlide, ConstUtil.CXChatShape + chatId);
        }

        /// <summary>
        /// Plays or stops a voice note. The border's Tag holds the audio file path and its Uid the
        /// chat id, which is looked up first in the open list and then in the resolved one. A click
        /// while a note is playing stops it.
        /// </summary>
        private void bd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            String path = ((Border)sender).Tag.ToString();
            String id = ((Border)sender).Uid.ToString();
            //讨论列表绑定的是当前页面的列表
            String slideId = PPTUtil.GetSlideIdByVerId(PPTApp.App.ActiveWindow.Selection.SlideRange[1]);
            CXPPTSlideItem slideItem = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).First();
            UserChat uc = slideItem.unresolvedList.Where(p => p.id == id).FirstOrDefault();
            if (uc == null)
            {
                uc = slideItem.resolvedList.Where(p => p.id == id).FirstOrDefault();
            }

            // Starts new playback only when no device exists or the last one has stopped;
            // otherwise Stop raises PlaybackStopped, whose handler does the cleanup.
            if (_device == null || _device.PlaybackState == PlaybackState.Stopped)
            {
                _device = new WaveOutEvent();
                var reader = new AudioFileReader(path);

                _device.Init(reader);

                _device.Play();


                // While playing, isPlay is false and isStop true; the stop handler flips them
                // back, so the bound icons follow the playback state.
                uc.isPlay = false;
                uc.isStop = true;
                // Subscribed after Play; the handler disposes the device and reader created for
                // this playback and restores the chat's flags.
                _device.PlaybackStopped += (s, a) =>
                {
                    _device.Dispose();
                    reader.Dispose();
                    uc.isPlay = true;
                    uc.isStop = false;
                };
            }
            else
            {
                _device.Stop();
            }
        }

        /// <summary>
        /// Same checks and posting as btnChat_Click, triggered from a canvas click, and it logs the
        /// same click text; the spinner and the send button are toggled in the same way.
        /// </summary>
        private async void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!CaldaVel.Utils.CommonUtil.IsInternetAvailable())
            {
                CXMessage.CXTipMessage cXTipMessage = new CXMessage.CXTipMessage(CaldaVel.Utils.ConstUtil.NoInternetTip, Utils.EMessageType.warning, 5000);
                cXTipMessage.Show();
                return;
            }
            if (Utils.PPTUtil.IsUpgradingDoc())
            {
                CXMessage.CXTipMessage cXTipMessage = new CXMessage.CXTipMessage("文稿初始化中，请稍后操作", Utils.EMessageType.warning, 5000);
                cXTipMessage.Show();
                return;
            }
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "讨论-发表讨论按钮", branchId, EActionType.click);
            try
            {
                if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
                {
                    MessageBox.Show("不能选中多个幻灯片添加讨论。", "讨论提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (string.IsNullOrEmpty(txtChat.Text.Trim()) || txtChat.Text.Trim().Length > 5000)
                {
                    MessageBox.Show("讨论内容不能为空，长度不能超过5000个字符。", "讨论提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // As in btnChat_Click, a presentation that is not a CX presentation goes to the
                // ribbon's update flow instead of being posted to.
                if (!PPTUtil.IsCXPresention())
                {
                    await CXRibbon.Instance.NeedUpdateToCX();
                    return;
                }
                tbLoading.Visibility = Visibility.Visible;
                btnChat.IsEnabled = false;
                await AddSlideChat();
                tbLoading.Visibility = Visibility.Hidden;
                btnChat.IsEnabled = true;
            }
            catch (Exception ex)
            {
                tbLoading.Visibility = Visibility.Hidden;
                btnChat.IsEnabled = true;
                // Any exception during posting, including one from a missing slide entry, ends
                // here with the same message as the button path.
                MessageBox.Show("发表讨论失败，请选中一个幻灯片后重试。", "讨论提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}

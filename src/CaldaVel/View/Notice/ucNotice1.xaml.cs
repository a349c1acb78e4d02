/*
 * A WPF user control that shows a paged, scrollable list of "important" notices fetched from the
 * network and resolves each notice creator's avatar to a local image file. It also lets the user
 * mark notices read, delete them, or limit the list to the active PowerPoint presentation. Every
 * load goes through LoadNoticeList, which appends notices not already present (matched by id) to
 * the shared CommonUtil.NoticeList that the items control binds to, then recomputes the paging
 * position and switches between the list and the empty-state panel. Init resets and loads the
 * first page, scrolling near the bottom fetches the next page from _startIndex, and the check box
 * reloads with or without the presentation's key as a filter. Read actions lower the shared unread
 * count and rewrite the ribbon's notice label; changes to bound collections and controls are made
 * on the dispatcher thread, either directly or through Dispatcher.Invoke.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;

namespace CaldaVel.View.Notice
{
    /// <summary>
    /// ucNotice1.xaml 的交互逻辑
    /// </summary>
    public partial class ucNotice1 : UserControl
    {
        /// <summary>
        /// Static, so every instance of this control shares one list; it is cleared together with
        /// CommonUtil.NoticeList whenever the notices are reloaded.
        /// </summary>
        public static ObservableCollection<CXNotice> _noticeList = new ObservableCollection<CXNotice>();
        /// <summary>
        /// Recomputed after each load as Count / PageSize + 1; for example, if PageSize were 20,
        /// holding 45 notices gives 45 / 20 + 1 = 3.
        /// </summary>
        private int _pageNum = 1;
        /// <summary>
        /// Offset sent to the server for the next page; after each load it is set to the number of
        /// notices held, and the scroll handler only fetches while Count is at least this value.
        /// </summary>
        private int _startIndex = 0;
        /// <summary>
        /// This property hides the Dispatcher inherited from DispatcherObject, so every CheckAccess
        /// and Invoke in this class uses the dispatcher captured in the constructor.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }
        public ucNotice1()
        {
            InitializeComponent();
            // Dispatcher.CurrentDispatcher belongs to the thread running the constructor, which
            // for a XAML control is the UI thread that later calls marshal back to.
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire each time the control enters a visual tree, so each time it does,
            // the list is reset and the first page fetched again.
            Init();
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <returns></returns>
        public async void Init()
        {
            // Being async void, any exception is caught and logged with its stack trace here
            // rather than reaching the caller; if the box was checked, setting IsChecked to false
            // raises Unchecked, which starts its own reload.
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    CommonUtil.NoticeList.Clear();
                    sv.ScrollToHome();
                    cb.IsChecked = false;
                    cb.IsEnabled = false;
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        CommonUtil.NoticeList.Clear();
                        sv.ScrollToHome();
                        cb.IsChecked = false;
                        cb.IsEnabled = false;
                    }, DispatcherPriority.DataBind);
                }
                // Paging state is reset before the first fetch so LoadNoticeList starts from
                // offset 0.
                _noticeList.Clear();
                _pageNum = 1;
                _startIndex = 0;
                await LoadNoticeList();
                // Overrides the count-based offset LoadNoticeList just computed with one full page
                // size.
                _startIndex = ConstUtil.PageSize;
                if (Dispatcher.CheckAccess())
                {
                    // Rebinding and re-enabling the check box happen only after the first page has
                    // been awaited, so the filter cannot be toggled during the initial load.
                    ic.ItemsSource = CommonUtil.NoticeList;
                    cb.IsEnabled = true;
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        ic.ItemsSource = CommonUtil.NoticeList;
                        cb.IsEnabled = true;
                    }, DispatcherPriority.DataBind);
                }

            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.user, "通知-初始化错误：" + ex.StackTrace, "", EActionType.error);
            }
        }
        /// <summary>
        /// 加载通知数据
        /// </summary>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        private async Task<bool> LoadNoticeList(int startIndex = 0, string docId = "")
        {
            CXNotice notice;
            bool result = false;
            int addedCnt = 0;
            String avatarPath = null;
            String spaceId = null;
            // These PowerPoint interop calls sit before the try block, so a failure reading the
            // active presentation or its tags propagates to the caller instead of being logged
            // here.
            Presentation ppt = PPTApp.App.ActivePresentation;
            spaceId = ppt.Tags[ConstUtil.SpaceId];
            String docKey = ppt.Tags[ConstUtil.PPTKey];
            // Falls back to the current user's space when the presentation carries no space tag.
            if (string.IsNullOrEmpty(spaceId))
            {
                spaceId = NetworkUtil.CurrentUser.curSpaceId;
            }
            // Requests one page starting at startIndex, limited to the "important" type and, when
            // docId is non-empty, to that document.
            CXResponse<CXNotice[]> notices = await NetworkUtil.getUserNoticeAsync(startIndex, "", "important", docId);
            string imagePath;
            try
            {
                if (notices != null && notices.result != null)
                {
                    foreach (CXNotice item in notices.result)
                    {
                        notice = new CXNotice();
                        // A unique temp file name is generated for every notice, but it is used
                        // only when the avatar has to be downloaded.
                        imagePath = CommonUtil.TempPath + Guid.NewGuid().ToString("N") + ".jpg";
                        if (item.creator.avatar != null)
                        {
                            // Avatar lookup order is the in-memory cache by creator id, then
                            // CommonUtil.GetAvatarByUserId, then a download from the creator's
                            // avatar URL into imagePath.
                            if (CommonUtil.AvatarDic.ContainsKey(item.creatorId))
                            {

                                imagePath = CommonUtil.AvatarDic[item.creatorId];
                                result = true;
                            }
                            else
                            {

                                //获取用户头像
                                avatarPath = CommonUtil.GetAvatarByUserId(item.creatorId);
                                if (avatarPath != null)
                                {
                                    imagePath = avatarPath;
                                    result = true;
                                }
                                else
                                {
                                    result = await NetworkTool.DownloadFileAsync(item.creator.avatar, imagePath);
                                }
                            }
                            // A resolved path is cached per creator, so later notices by the same
                            // creator reuse the file without another lookup or download.
                            if (result)
                            {
                                if (!CommonUtil.AvatarDic.ContainsKey(item.creatorId))
                                {
                                    CommonUtil.AvatarDic.Add(item.creatorId, imagePath);
                                }
                                notice.avatar = imagePath;
                            }
                        }
                        else
                        {
                            // Creators without an avatar URL get the default image from the
                            // Resources folder under the application path.
                            notice.avatar = CommonUtil.GetAppPath() + "\\Resources\\defaultAvatar.png";
                        }



                        // Only the fields the list displays are copied; isNewNotice is true
                        // exactly when the server status is "unread".
                        notice.id = item.id;
                        notice.docId = item.docId;
                        notice.contentStr = item.description;
                        notice.createdAt = item.createdAt;
                        notice.isNewNotice = item.status.Equals("unread");
                        notice.status = item.status;
                        // The id check runs once without the lock and again inside it, so a notice
                        // added between the two checks is not added twice; overlapping pages
                        // therefore never duplicate entries.
                        if (CommonUtil.NoticeList.Where(p => p.id.Equals(notice.id)).ToList().Count == 0)
                        {
                            if (Dispatcher.CheckAccess())
                            {
                                lock (CommonUtil.NoticeList)
                                {
                                    if (CommonUtil.NoticeList.Where(p => p.id.Equals(notice.id)).ToList().Count == 0)
                                    {
                                        CommonUtil.NoticeList.Add(notice);
                                        addedCnt++;
                                    }
                                }
                            }
                            else
                            {
                                // Invoke is synchronous, so the item is added and addedCnt updated
                                // before the loop moves on.
                                Dispatcher.Invoke(() =>
                                {
                                    lock (CommonUtil.NoticeList)
                                    {
                                        if (CommonUtil.NoticeList.Where(p => p.id.Equals(notice.id)).ToList().Count == 0)
                                        {
                                            CommonUtil.NoticeList.Add(notice);
                                            addedCnt++;
                                        }
                                    }
                                }, DispatcherPriority.DataBind);
                            }
                        }

                    }
                }
                // Runs even when the response or its result is null, so a failed or empty fetch
                // still refreshes the paging values and can show the empty-state panel.
                if (Dispatcher.CheckAccess())
                {
                    ic.ItemsSource = CommonUtil.NoticeList;

                    _pageNum = CommonUtil.NoticeList.Count / ConstUtil.PageSize + 1;
                    _startIndex = CommonUtil.NoticeList.Count;

                    RefreshNoticeStatus();
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {

                        ic.ItemsSource = CommonUtil.NoticeList;

                        _pageNum = CommonUtil.NoticeList.Count / ConstUtil.PageSize + 1;
                        _startIndex = CommonUtil.NoticeList.Count;

                        RefreshNoticeStatus();
                    }, DispatcherPriority.DataBind);
                }


            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.user, "通知-加载通知信息错误：" + ex.StackTrace, "", EActionType.error);
            }

            // The method returns true on every path, including when the request failed or an
            // exception was logged.
            return true;
        }

        /// <summary>
        /// 刷新消息状态
        /// </summary>
        private void RefreshNoticeStatus()
        {
            try
            {
                // The empty-state border and the notice panel are kept mutually exclusive: exactly
                // one is visible.
                if (CommonUtil.NoticeList.Count > 0)
                {
                    bdEmpty.Visibility = Visibility.Collapsed;
                    spNotice.Visibility = Visibility.Visible;
                }
                else
                {
                    bdEmpty.Visibility = Visibility.Visible;
                    spNotice.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Handles every scroll change and fetches the next page when the view nears the bottom,
        /// keeping the document filter if the box is checked.
        /// </summary>
        private async void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            string docKey = "";
            if (cb.IsChecked == true)
            {
                docKey = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            }
            // Fires at 90 percent of the scrollable height; for example, with ScrollableHeight
            // 1000 a fetch starts once VerticalOffset reaches 900. The VerticalOffset != 0 test
            // keeps non-scrolling content (ScrollableHeight 0, where 0 >= 0) from triggering, and
            // Count >= _startIndex requires the last load to have reached the current offset.
            if (sv.VerticalOffset >= sv.ScrollableHeight * 9 / 10 && sv.VerticalOffset != 0 && CommonUtil.NoticeList.Count >= _startIndex)
            {
                // The check box is disabled while the page loads so the filter cannot clear the
                // list during an append.
                cb.IsEnabled = false;
                await LoadNoticeList(_startIndex, docKey);
                cb.IsEnabled = true;
            }
        }

        /// <summary>
        /// Marks every notice read on the server and resets the ribbon button to its label without
        /// a count.
        /// </summary>
        private void btnReadAll_Click(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "通知-全部已读按钮", "", EActionType.click);
            // Not awaited, so the ribbon is updated immediately, whatever the server later
            // answers.
            NetworkUtil.readAllNoticeAsync();
            CXRibbon._noticeLabel = CommonUtil.ResourceDict["key16"].ToString() + "\n";
            CXRibbon._noticeImage = Properties.Resources.notice;
            CXRibbon.RefreshControl(ConstUtil.NoticeButton);
        }

        /// <summary>
        /// Drops any context menu the grid was given in XAML as soon as the grid is initialized.
        /// </summary>
        private void gd_Initialized(object sender, EventArgs e)
        {
            ((Grid)sender).ContextMenu = null;
        }

        /// <summary>
        /// The menu item's Tag holds the notice id; local state changes only after the server
        /// returns a non-null result.
        /// </summary>
        private async void miRead_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;
            String id = null;
            string tip = CommonUtil.ResourceDict["key16"].ToString();
            if (mi.Tag != null)
            {
                id = mi.Tag.ToString();
            }
            if (id != null)
            {
                var resp = await NetworkUtil.setNoticeStatusAsync(id, ENoticeStatus.read.ToString());
                if (resp != null && resp.result != null)
                {
                    var noticeDetail = CommonUtil.NoticeList.Where(p => p.id.Equals(id)).FirstOrDefault();
                    if (noticeDetail != null)
                    {
                        noticeDetail.isNewNotice = false;
                        noticeDetail.status = ENoticeStatus.read.ToString();
                        // The unread count drives the ribbon label: above 99 shows "(99+)", 1 to
                        // 99 shows the number, and 0 or below shows the bare tip; for example, 100
                        // becomes 99 and shows "(99)".
                        CommonUtil.UnreadNoticeCnt--;
                        if (CommonUtil.UnreadNoticeCnt > 0)
                        {
                            if (CommonUtil.UnreadNoticeCnt > 99)
                            {
                                CXRibbon._noticeLabel = tip + " (99+)\n";
                            }
                            else
                            {
                                CXRibbon._noticeLabel = tip + " (" + CommonUtil.UnreadNoticeCnt.ToString() + ")\n";
                            }
                        }
                        else
                        {
                            CXRibbon._noticeLabel = tip + "\n";
                        }
                        CXRibbon.RefreshControl(ConstUtil.NoticeButton);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the notice whose id is in the menu item's Tag, removing it from the bound list
        /// only after the server returns a non-null result.
        /// </summary>
        private async void miDel_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;
            String id = null;
            if (mi.Tag != null)
            {
                id = mi.Tag.ToString();
            }
            if (id != null)
            {
                var resp = await NetworkUtil.delNoticeAsync(id);
                if (resp != null && resp.result != null)
                {
                    var noticeDetail = CommonUtil.NoticeList.Where(p => p.id.Equals(id)).FirstOrDefault();
                    if (noticeDetail != null)
                    {
                        CommonUtil.NoticeList.Remove(noticeDetail);
                    }
                }
            }
        }

        /// <summary>
        /// Drops any context menu the button was given in XAML once the button is initialized.
        /// </summary>
        private void btnMnu_Initialized(object sender, EventArgs e)
        {
            ((System.Windows.Controls.Button)sender).ContextMenu = null;
        }

        /// <summary>
        /// Clicking a notice marks it read, but only when its status is "unread"; already-read
        /// notices cause no request.
        /// </summary>
        private async void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            String id = border.Tag.ToString();
            string tip = CommonUtil.ResourceDict["key16"].ToString();
            if (id != null)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.user, "通知-点击通知", "", EActionType.click);
                var noticeDetail = CommonUtil.NoticeList.Where(p => p.id.Equals(id)).FirstOrDefault();
                if (noticeDetail != null)
                {
                    if (noticeDetail.status.Equals(ENoticeStatus.unread.ToString()))
                    {
                        var resp = await NetworkUtil.setNoticeStatusAsync(id, ENoticeStatus.read.ToString());
                        if (resp != null && resp.result != null)
                        {
                            // The notice is looked up again after the await because the list may
                            // have been cleared or reloaded while the request was pending.
                            var readNotice = CommonUtil.NoticeList.Where(p => p.id.Equals(id)).FirstOrDefault();
                            if (readNotice != null)
                            {
                                readNotice.isNewNotice = false;
                                readNotice.status = ENoticeStatus.read.ToString();
                                CommonUtil.UnreadNoticeCnt--;
                                if (CommonUtil.UnreadNoticeCnt > 0)
                                {
                                    if (CommonUtil.UnreadNoticeCnt > 99)
                                    {
                                        CXRibbon._noticeLabel = tip + " (99+)\n";
                                    }
                                    else
                                    {
                                        CXRibbon._noticeLabel = tip + " (" + CommonUtil.UnreadNoticeCnt.ToString() + ")\n";
                                    }
                                }
                                else
                                {
                                    CXRibbon._noticeLabel = tip + "\n";
                                }
                                CXRibbon.RefreshControl(ConstUtil.NoticeButton);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Limits the list to notices for the active presentation, identified by its PPTKey tag,
        /// and thins the check box border while it is checked.
        /// </summary>
        private async void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                SqliteUtil.Instance.InsertLog(ERelationType.user, "通知-勾选查看当前文稿复选框", "", EActionType.click);
                CheckBox cb = (CheckBox)sender;
                string docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                sv.ScrollToHome();
                cb.BorderThickness = new Thickness(0);

            
                if (Dispatcher.CheckAccess())
                {
                    CommonUtil.NoticeList.Clear();
                    _noticeList.Clear();
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        CommonUtil.NoticeList.Clear();
                        _noticeList.Clear();
                    }, DispatcherPriority.DataBind);
                }

                // A presentation without a key cannot match any notice, so the empty state is
                // shown and nothing is fetched.
                if (string.IsNullOrEmpty(docId))
                {
                    bdEmpty.Visibility = Visibility.Visible;
                    spNotice.Visibility = Visibility.Collapsed;
                    return;
                }
                _startIndex = 0;
                cb.IsEnabled = false;
                // The server call is filtered by docId, yet the result is also merged through the
                // shared list, so notices whose docId does not match are removed below.
                await LoadNoticeList(0, docId);
                // Matches are collected first and removed in a second loop because removing from
                // an ObservableCollection while enumerating it throws.
                System.Collections.Generic.List<CXNotice> removeList = new System.Collections.Generic.List<CXNotice>();
                foreach (CXNotice notice in CommonUtil.NoticeList)
                {
                    if (notice.docId == null || !notice.docId.Equals(docId))
                    {
                        removeList.Add(notice);
                    }
                }
                foreach (var notice in removeList)
                {
                    if (Dispatcher.CheckAccess())
                    {
                        CommonUtil.NoticeList.Remove(notice);
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            CommonUtil.NoticeList.Remove(notice);
                        }, DispatcherPriority.DataBind);
                    }
                }
              
                cb.IsEnabled = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Clearing the filter restores the border, resets the offset and reloads the first page
        /// with no document id.
        /// </summary>
        private async void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                SqliteUtil.Instance.InsertLog(ERelationType.user, "通知-不勾选查看当前文稿复选框", "", EActionType.click);
                CheckBox cb = (CheckBox)sender;
                sv.ScrollToHome();
                cb.BorderThickness = new Thickness(1);
                _startIndex = 0;
                CommonUtil.NoticeList.Clear();
                if (Dispatcher.CheckAccess())
                {
                    _noticeList.Clear();
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        _noticeList.Clear();
                    }, DispatcherPriority.DataBind);
                }
                cb.IsEnabled = false;
                await LoadNoticeList(0, "");
                cb.IsEnabled = true;
            }
            catch (Exception) { }
        }
    }
}

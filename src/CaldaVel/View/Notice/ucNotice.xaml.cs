/*
 * Shows the user's important notices in a WPF list bound to the shared CommonUtil.NoticeList,
 * loading them page by page from the server and optionally limiting them to the active PowerPoint
 * presentation. Init and the checkbox handlers reset the paging state and call LoadNoticeList for
 * the first page, and scrolling near the bottom calls it again from _startIndex. Each load
 * downloads avatars, skips notices already listed, filters by document when the checkbox is
 * checked, and updates the empty-state panels. Read and delete actions call the server first and
 * change the local notice, the unread counter and the ribbon label only when the response carries
 * a result. Collection changes go through the captured Dispatcher when the caller is on another
 * thread.
 */
using CaldaVel.Entity;
using CaldaVel.Properties;
using CaldaVel.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using System.Windows.Controls;

namespace CaldaVel.View.Notice
{
    /// <summary>
    /// ucNotice.xaml 的交互逻辑
    /// </summary>
    public partial class ucNotice : UserControl
    {
        /// <summary>
        /// Static, so every ucNotice instance shares it; each reset path clears it together with
        /// CommonUtil.NoticeList.
        /// </summary>
        public static ObservableCollection<CXNotice> _noticeList = new ObservableCollection<CXNotice>();
        /// <summary>
        /// 通知列表起始下标
        /// </summary>
        private int _startIndex = 0;
        /// <summary>
        /// Reset to 0 wherever _startIndex is reset.
        /// </summary>
        private int _dyStartIndex = 0;

        /// <summary>
        /// 获取消息队列
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }
        public ucNotice()
        {
            InitializeComponent();
            // Captures the dispatcher of the constructing thread, normally the UI thread; every
            // CheckAccess/Invoke pair in this class uses it to run list and control updates on
            // that thread. This property hides the inherited Dispatcher of the same name.
            Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }
        #region 方法
        private void InitIconTabWidth()
        {
        }
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Every Loaded event does a full reset and reload, so showing the control again
            // discards the current list and paging position.
            Init();
        }
        public async void Init()
        {
            // Resets to an unfiltered first page: clears both lists and both offsets, disables the
            // filter checkbox while the request runs, then binds the list and re-enables the
            // checkbox.
            try
            {
                InitIconTabWidth();
                CommonUtil.NoticeList.Clear();
                _noticeList.Clear();
                _startIndex = 0;
                _dyStartIndex = 0;
                cb.IsEnabled = false;
                await LoadNoticeList(0, "");
                // Replaces the offset that LoadNoticeList just set from the list count with
                // ConstUtil.PageSize, so the next scroll load starts at PageSize even if fewer
                // notices were added, for example after duplicates were skipped.
                _startIndex = ConstUtil.PageSize;
                _dyStartIndex = ConstUtil.PageSize;
                if (Dispatcher.CheckAccess())
                {
                    ic.ItemsSource = CommonUtil.NoticeList;
                    cb.IsEnabled = true;
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ic.ItemsSource = CommonUtil.NoticeList;
                        cb.IsEnabled = true;
                    }), System.Windows.Threading.DispatcherPriority.DataBind);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 分页加载通知列表
        /// </summary>
        private async System.Threading.Tasks.Task<bool> LoadNoticeList(int startIndex = 0, string docId = "")
        {
            // Requests one page of notices with the "important" filter starting at startIndex and
            // passes docId through; the unfiltered callers pass an empty docId. Every path returns
            // true, including when an exception is caught, so callers use the await only for
            // sequencing.
            try
            {
                string avatar = null;
                var rep = await NetworkUtil.getUserNoticeAsync(startIndex, "", "important", docId);
                if (rep != null && rep.result != null)
                {
                    foreach (var item in rep.result)
                    {
                        // Reset for each item so a previous notice's avatar URL is never reused.
                        avatar = null;
                        // The content string is parsed as JSON into contentValue on the response
                        // item; that value is not carried over to the CXNotice built below.
                        item.contentValue = System.Text.Json.JsonSerializer.Deserialize<CXContent>(item.content);
                        var notice = new CXNotice();
                        // A new GUID in "N" format, 32 hex digits without hyphens, gives each
                        // download its own file name under TempPath.
                        string imagePath = CommonUtil.TempPath + Guid.NewGuid().ToString("N") + ".jpg";

                        if (item.creator != null && item.creator.avatar != null)
                        {
                            avatar = item.creator.avatar;
                        }

                        if (avatar != null)
                        {
                            // notice.avatar stays unset when the download reports failure, so the
                            // notice keeps no avatar path.
                            if (await NetworkTool.DownloadFileAsync(avatar, imagePath))
                            {
                                notice.avatar = imagePath;
                            }
                        }

                        notice.id = item.id;
                        notice.docId = item.docId;
                        notice.contentStr = item.description;
                        notice.createdAt = item.createdAt;
                        // isNewNotice is true only for the exact status string "unread".
                        notice.isNewNotice = item.status.Equals("unread");
                        notice.status = item.status;

                        // Skips ids already in the list, so overlapping pages or a repeated scroll
                        // trigger add no duplicates.
                        if (CommonUtil.NoticeList.Where(p => p.id.Equals(notice.id)).ToList().Count == 0)
                        {
                            // The list is the ItemsSource of ic, so it is changed on the
                            // dispatcher thread.
                            if (Dispatcher.CheckAccess())
                            {
                                CommonUtil.NoticeList.Add(notice);
                            }
                            else
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    CommonUtil.NoticeList.Add(notice);
                                }), System.Windows.Threading.DispatcherPriority.DataBind);
                            }
                        }
                    }
                }
                if (Dispatcher.CheckAccess())
                {
                    // With the document filter on, notices for other documents are dropped after
                    // every page, so the kept count can be smaller than the page that was
                    // requested.
                    if (cb.IsChecked == true)
                    {
                        RemoveNotice(docId);
                    }
                    ic.ItemsSource = CommonUtil.NoticeList;
                    // The next page starts after the notices currently kept; for example 20 loaded
                    // and 5 removed by the filter gives 15.
                    _startIndex = CommonUtil.NoticeList.Count;
                    RefreshNoticeStatus();
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (cb.IsChecked == true)
                        {
                            RemoveNotice(docId);
                        }
                        ic.ItemsSource = CommonUtil.NoticeList;
                        _startIndex = CommonUtil.NoticeList.Count;
                        RefreshNoticeStatus();
                    }), System.Windows.Threading.DispatcherPriority.DataBind);
                }
            }
            catch (Exception ex)
            {

            }
            return true;
        }

        /// <summary>
        /// Shows the bdEmpty placeholder when the list is empty and the spNotice panel otherwise.
        /// </summary>
        private void RefreshNoticeStatus()
        {
            try
            {
                if (CommonUtil.NoticeList.Count > 0)
                {
                    bdEmpty.Visibility = System.Windows.Visibility.Hidden;
                    spNotice.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    bdEmpty.Visibility = System.Windows.Visibility.Visible;
                    spNotice.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            { }
        }
        #endregion
        #region 事件
        /// <summary>
        /// Loads the next page once the scroll position reaches nine tenths of the scrollable
        /// height; for example a ScrollableHeight of 1000 triggers at a VerticalOffset of 900 or
        /// more. The non-zero offset check stops a load at the top, including when nothing is
        /// scrollable and both values are 0.
        /// </summary>
        private async void sv_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            string docId = "";
            if (cb.IsChecked == true)
            {
                // With the filter on, the document id is read from the active presentation's tag
                // under ConstUtil.PPTKey.
                docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            }

            if (sv.VerticalOffset >= sv.ScrollableHeight * 9 / 10 && sv.VerticalOffset != 0 && CommonUtil.NoticeList.Count >= _startIndex)
            {
                // The checkbox stays disabled during the load so the filter cannot be switched
                // while a page is being fetched.
                cb.IsEnabled = false;
                await LoadNoticeList(_startIndex, docId);
                cb.IsEnabled = true;
            }
        }
        /// <summary>
        /// 全部已读
        /// </summary>
        private void btnReadAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The request is not awaited; the ribbon label and image are set back to the no-unread
            // state at once.
            NetworkUtil.readAllNoticeAsync();
            CXRibbon._noticeLabel = "通知\n";
            CXRibbon._noticeImage = Properties.Resources.notice;
            CXRibbon.RefreshControl(ConstUtil.NoticeButton);
        }

        /// <summary>
        /// Removes the grid's context menu as soon as the grid is initialized.
        /// </summary>
        private void gd_Initialized(object sender, EventArgs e)
        {
            (sender as Grid).ContextMenu = null;
        }
        /// <summary>
        /// 标为已读
        /// </summary>
        private async void miRead_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The menu item's Tag carries the notice id; without a Tag nothing is sent.
            var mi = sender as MenuItem;

            string id = null;
            if (mi.Tag != null)
            {
                id = mi.Tag.ToString();
            }
            if (id != null)
            {
                CXResponse<CXNotice> notices = null;
                notices = await NetworkUtil.setNoticeStatusAsync(id, ENoticeStatus.read.ToString());
                // Local state changes only when the server returns a result, so a failed request
                // leaves the notice unread.
                if (notices != null && notices.result != null)
                {
                    CXNotice notice = CommonUtil.NoticeList.Where(p => p.id.Equals(id)).FirstOrDefault();
                    if (notice != null)
                    {
                        notice.isNewNotice = false;
                        notice.status = ENoticeStatus.read.ToString();
                        // Example: an UnreadNoticeCnt of 3 becomes 2 and the label shows "(2)"; 1
                        // becomes 0 and the label drops the count.
                        CommonUtil.UnreadNoticeCnt--;
                        if (CommonUtil.UnreadNoticeCnt > 0)
                            CXRibbon._noticeLabel = "通知 (" + CommonUtil.UnreadNoticeCnt.ToString() + ")\n";
                        else
                            CXRibbon._noticeLabel = "通知\n";
                        CXRibbon.RefreshControl(ConstUtil.NoticeButton);
                    }
                }
            }
        }
        /// <summary>
        /// 删除消息
        /// </summary>
        private async void miDel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var mi = sender as MenuItem;

            string id = null;
            if (mi.Tag != null)
            {
                id = mi.Tag.ToString();
            }
            if (id != null)
            {
                CXResponse<CXNotice> notices = null;
                notices = await NetworkUtil.delNoticeAsync(id);
                // The notice is removed from the list only after the server response carries a
                // result.
                if (notices != null && notices.result != null)
                {
                    CXNotice notice = CommonUtil.NoticeList.Where(p => p.id.Equals(id)).FirstOrDefault();
                    if (notice != null)
                    {
                        CommonUtil.NoticeList.Remove(notice);
                    }
                }
            }
        }

        private void btnMnu_Initialized(object sender, EventArgs e)
        {
            (sender as System.Windows.Controls.Button).ContextMenu = null;
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CommonUtil.CloseWindowForm();
        }

        /// <summary>
        /// Clicking a notice marks it read only when its status is exactly "unread", then does the
        /// same server call and counter and label update as the mark-as-read menu item.
        /// </summary>
        private async void Border_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var bd = sender as System.Windows.Controls.Border;
            string id = bd.Tag.ToString();
            if (id != null)
            {
                CXNotice notice = CommonUtil.NoticeList.Where(p => p.id.Equals(id)).FirstOrDefault();
                if (notice != null)
                {
                    if (notice.status.Equals(ENoticeStatus.unread.ToString()))
                    {
                        CXResponse<CXNotice> notices = null;
                        notices = await NetworkUtil.setNoticeStatusAsync(id, ENoticeStatus.read.ToString());
                        if (notices != null && notices.result != null)
                        {
                            // The notice is looked up again after the await because the list may
                            // have been cleared or reloaded in the meantime.
                            CXNotice readNotice = CommonUtil.NoticeList.Where(p => p.id.Equals(id)).FirstOrDefault();
                            if (readNotice != null)
                            {
                                readNotice.isNewNotice = false;
                                readNotice.status = ENoticeStatus.read.ToString();
                                CommonUtil.UnreadNoticeCnt--;
                                if (CommonUtil.UnreadNoticeCnt > 0)
                                    CXRibbon._noticeLabel = "通知 (" + CommonUtil.UnreadNoticeCnt.ToString() + ")\n";
                                else
                                    CXRibbon._noticeLabel = "通知\n";
                                CXRibbon.RefreshControl(ConstUtil.NoticeButton);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches to the active presentation's notices: scrolls to the top, clears both lists,
        /// then shows the empty placeholder when the presentation has no id tag, or else reloads
        /// the first page for that id.
        /// </summary>
        private async void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // This local cb is the sender and hides the field of the same name.
                var cb = sender as System.Windows.Controls.CheckBox;

                string docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                sv.ScrollToHome();
                // A border thickness of 0 when checked and 1 when unchecked shows the filter
                // state.
                cb.BorderThickness = new System.Windows.Thickness(0);
                if (Dispatcher.CheckAccess())
                {
                    CommonUtil.NoticeList.Clear();
                    _noticeList.Clear();
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        CommonUtil.NoticeList.Clear();
                        _noticeList.Clear();
                    }), System.Windows.Threading.DispatcherPriority.DataBind);
                }
                if (String.IsNullOrEmpty(docId))
                {
                    bdEmpty.Visibility = System.Windows.Visibility.Visible;
                    spNotice.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {

                    _startIndex = 0;
                    _dyStartIndex = 0;
                    cb.IsEnabled = false;
                    await LoadNoticeList(0, docId);
                    RemoveNotice(docId);
                    cb.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Keeps only notices whose docId equals the given id and removes those with a null or
        /// different docId; a null or empty id leaves the list unchanged.
        /// </summary>
        private void RemoveNotice(string docId)
        {
            if (String.IsNullOrEmpty(docId))
            {
                return;
            }
            // Matches are collected first because removing items from the collection while
            // enumerating it would throw.
            var list= new List<CXNotice>();
            foreach (var notice in CommonUtil.NoticeList)
            {
                if (notice.docId == null || !notice.docId.Equals(docId))
                {
                    list.Add(notice);
                }
            }
            foreach (var notice in list)
            {
                if (Dispatcher.CheckAccess())
                {
                    CommonUtil.NoticeList.Remove(notice);
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        CommonUtil.NoticeList.Remove(notice);
                    }), System.Windows.Threading.DispatcherPriority.DataBind);
                }
            }
        }

        /// <summary>
        /// Returns to the unfiltered list: resets both offsets, clears both lists and reloads the
        /// first page with an empty docId while the checkbox is disabled.
        /// </summary>
        private async void CheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var cb = sender as System.Windows.Controls.CheckBox;
                cb.BorderThickness = new System.Windows.Thickness(1);
                _startIndex = 0;
                _dyStartIndex = 0;
                CommonUtil.NoticeList.Clear();
                if (Dispatcher.CheckAccess())
                {
                    _noticeList.Clear();
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        _noticeList.Clear();
                    }), System.Windows.Threading.DispatcherPriority.DataBind);
                }
                cb.IsEnabled = false;
                await LoadNoticeList(0, "");
                cb.IsEnabled = true;
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
    }
}

/*
 * WPF list of the active presentation's members, each marked as assigned or not.
 * RefreshAssignedList reads the document id from the presentation tags, fetches the assigned user
 * ids and then the member list, and downloads each avatar to a temporary file. It adds one entry
 * per user id to the bound collection. The empty-state text and the list swap visibility depending
 * on whether any member was added.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.View.Teamworker
{
    /// <summary>
    /// ucTeamworkerList.xaml 的交互逻辑：文稿成员及其指派情况
    /// </summary>
    public partial class ucTeamworkerList : UserControl
    {
        private ObservableCollection<CXUser> _userList = new ObservableCollection<CXUser>();

        public ucTeamworkerList()
        {
            InitializeComponent();
            this.ic.ItemsSource = _userList;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAssignedList();
        }

        /// <summary>
        /// 刷新文稿成员列表，标出被指派了幻灯片的成员
        /// </summary>
        public async void RefreshAssignedList()
        {
            try
            {
                // The list is cleared first, so an exception part-way through leaves the members
                // added so far, and the count and visibility are not updated.
                _userList.Clear();
                // The window handle is read before any await and is sent with the assignment
                // request.
                var hwnd = PPTApp.App.ActiveWindow.HWND;
                string pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                if (string.IsNullOrEmpty(pptid))
                {
                    this.tbEmpty.Visibility = Visibility.Visible;
                    this.sv.Visibility = Visibility.Collapsed;
                    return;
                }

                // 被指派的用户，多个以逗号分隔，没有时为 "0"
                string[] assignedIds = new string[0];
                var assignRes = await NetworkUtil.getAssignUserAsync(hwnd, pptid);
                // Ids are matched against member.userId as exact strings, so "12,57" marks only
                // users whose ids are exactly "12" and "57".
                if (assignRes != null && assignRes.result != null && assignRes.result != "0")
                {
                    assignedIds = assignRes.result.Split(',');
                }

                var res = await NetworkUtil.getPPTMember(pptid);
                if (res != null && res.result != null)
                {
                    foreach (var member in res.result)
                    {
                        CXUser user = new CXUser();
                        user.userId = member.userId;
                        user.name = member.user.name;
                        user.status = assignedIds.Contains(member.userId) ? "已指派" : "未指派";
                        // Every avatar gets a new GUID file name in the temp folder, so names
                        // never collide between members or between refreshes.
                        string avatar = string.Format(@"{0}\{1}", CommonUtil.TempPath, String.Concat(Guid.NewGuid().ToString("N"), ".jpg"));
                        // A failed download only leaves avatar unset; the member is still listed.
                        if (await NetworkTool.DownloadFileAsync(member.user.avatar, avatar))
                        {
                            user.avatar = avatar;
                        }
                        // Repeated user ids in the response are added only once, and the first
                        // occurrence is kept, although an avatar was downloaded for each repeat.
                        if (_userList.Where(p => p.userId.Equals(user.userId)).ToList().Count == 0)
                        {
                            _userList.Add(user);
                        }
                    }
                }

                this.tbNum.Text = "文稿成员(" + _userList.Count + ")";
                if (_userList.Count > 0)
                {
                    this.tbEmpty.Visibility = Visibility.Collapsed;
                    this.sv.Visibility = Visibility.Visible;
                }
                else
                {
                    this.tbEmpty.Visibility = Visibility.Visible;
                    this.sv.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.user, "指派-加载文稿成员错误：" + ex.StackTrace, "", EActionType.error);
            }
        }
    }
}

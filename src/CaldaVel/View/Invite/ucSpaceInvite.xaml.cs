/*
 * Shows, in a WPF panel hosted by a Windows Forms form, the members of the shared document tied to
 * the active PowerPoint presentation, and lets the user add team contacts to it or change or
 * remove member roles. On load, InitData fills userList (bound to ic) from the cached
 * CommonUtil.DocDic entry, fetches the current user's invite details, then fills recentContact
 * (bound to icRecentContact) with activated team members not yet in userList. The main panel
 * spMain and the contacts panel spRecntContact are swapped by visibility. Every role change goes
 * through NetworkUtil and then updates the local lists. The flags initFlag and isInited make the
 * selection handlers return early while lists and items are being filled.
 */
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using CaldaVel.Entity;

namespace CaldaVel.View.Invite
{
    /// <summary>
    /// ucSpaceInvite.xaml 的交互逻辑
    /// </summary>
    public partial class ucSpaceInvite : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Host form, passed to CommonUtil.MoveForm when the control is pressed so the window can
        /// be dragged.
        /// </summary>
        System.Windows.Forms.Form parent;

        /// <summary>
        /// Rows shown in the main panel for the document's members. RefreshTeamUsers and the add
        /// handler check it to decide whether a contact is already in the document.
        /// </summary>
        ObservableCollection<CXUser> userList = new ObservableCollection<CXUser>();

        /// <summary>
        /// Activated team members who are not yet rows in userList, offered for adding in the
        /// contacts panel.
        /// </summary>
        ObservableCollection<CXUser> recentContact = new ObservableCollection<CXUser>();


        /// <summary>
        /// Enum name of the current user's role, found in InitMember. It starts as none, so owner
        /// checks fail until the user is found among the members.
        /// </summary>
        private string role = EUserRole.none.ToString();

        /// <summary>
        /// While true, ComboBox_SelectionChanged returns before doing anything, so selection
        /// changes raised while controls are being set up are not sent to the server.
        /// </summary>
        private bool initFlag;


        /// <summary>
        /// Set in InitMember when the current user's role is owner. It decides how added and edited
        /// rows set isOwnerLogin, and whether the second combo item is hidden after a failed
        /// removal.
        /// </summary>
        private bool _isOwner;

        /// <summary>
        /// Invite details that InitData fetches using the current user's membership record id.
        /// </summary>
        private CXInvite _invite;

        /// <summary>
        /// True while RefreshTeamUsers rebuilds recentContact. cbRecentContact_SelectionChanged
        /// returns early during that time.
        /// </summary>
        private bool isInited;

        public ucSpaceInvite(System.Windows.Forms.Form frm)
        {
            parent = frm;

            // initFlag is raised around InitializeComponent so that selection events fired while
            // XAML builds the combo boxes are ignored.
            initFlag = true;

            InitializeComponent();

            initFlag = false;



        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // InitData is async void, so Loaded returns before any member data has arrived.
            InitData();


        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private async void InitData()
        {

            // InitMember has to finish first. The lookup below searches userList, and
            // RefreshTeamUsers depends on both userList and the role field that InitMember sets.
            await InitMember();

      
            // The matched row's id is the membership record id copied from member.id, not the user
            // id. That record id is what getInviteDetail receives.
            CXUser user = userList.Where(p => p.userId == NetworkUtil.CurrentUser.id).FirstOrDefault();

            if (user != null) {

            CXResponse<CXInvite> result = await NetworkUtil.getInviteDetail(user.id);

                if (result != null && result.result != null)
                {

                    _invite = result.result;

                }

            }

            // This runs after the member list is built, because a contact that already appears in
            // userList is left out of recentContact.
            await RefreshTeamUsers();


        }





        /// <summary>
        /// 初始化成员信息
        /// </summary>
        /// <returns></returns>
        private async Task<bool> InitMember()
        {
            string pptid = "";

            bool download = false;

            bool IsOwnerLogin = false;

            // Any exception in this block is written to the SQLite log with its stack trace and
            // then swallowed. This includes a missing tag, a missing DocDic key, or an unknown
            // role name. The method returns true in every case.
            try
            {




                Microsoft.Office.Interop.PowerPoint.Presentation crtPPT = PPTApp.App.ActivePresentation;
                // The document id stored in the presentation tag is both the key into
                // CommonUtil.DocDic and the id sent to the API.
                pptid = crtPPT.Tags[ConstUtil.PPTKey];


                // The fetched document is used here only for its isPublic flag. The member list
                // itself comes from the DocDic cache.
                CXResponse<CXSuperDoc> document = await NetworkUtil.getDocDetail(pptid);

                // Keeps members that are activated or hold the owner role. Distinct removes
                // repeats according to CXUser's own equality.
                List<CXUser> members = CommonUtil.DocDic[pptid].userList.Where(p => p.status.Equals(ETeamMemberStatus.activated.ToString()) || p.role.Equals(EUserRole.owner.ToString())).Distinct().ToList();

                userList.Clear();

                // A public document gets an extra first row that stands for everyone. Its label is
                // _myCXSupertip followed by the member count, for example "X(3)". Its userId is an
                // empty string and its role text comes from resource key100.
                if (document.result.isPublic)
                {
                    CXUser user = new CXUser();

                    user.isOwner = true;



                    user.role = CommonUtil.ResourceDict["key100"].ToString();
                    user.userId = "";
                    string wholeName = CXRibbon._myCXSupertip + "(" + members.Count.ToString() + ")";
                    user.wholeName = wholeName;
                    // Length is measured by CommonUtil.GetStrLength. Unlike the member rows below,
                    // this row is cut at 15 without an added "...".
                    if (CommonUtil.GetStrLength(wholeName) <= 15)
                    {
                        user.name = wholeName;
                    }
                    else
                    {
                        wholeName = CommonUtil.GetSubStr(wholeName, 15);
                        user.name = wholeName;
                    }
                    // A new GUID file name in the temp folder keeps each generated avatar from
                    // overwriting another. The avatar shows the first character of the label on
                    // light gray.
                    string avatarpath = string.Format(@"{0}\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                    GraphicsUtil.CreateAvatar(avatarpath,user.name.Substring(0,1), System.Drawing.Color.LightGray);
                    user.avatar = avatarpath;
                    userList.Add(user);
                }


                if (members.Count > 0)
                {

                    // The current user's role is read from the list before it is narrowed to
                    // memberStatus "member". An owner is therefore recognised even when their
                    // record would be filtered out.
                    CXUser item = members.Where(p => p.userId == NetworkUtil.CurrentUser.id).FirstOrDefault();

                    if (item != null)
                    {
                        this.role = item.role;
                    }


                    if (role.Equals(EUserRole.owner.ToString()))
                    {
                        IsOwnerLogin = true;
                        _isOwner = true;
                    }


                    // From here on, only records whose memberStatus is exactly "member" become
                    // rows. A record with a null memberStatus is dropped.
                    members = members.Where(p => p.memberStatus != null && p.memberStatus.Equals("member")).ToList();

                    foreach (CXUser member in members)
                    {

                        CXUser user = new CXUser();

                        user.id = member.id;
                        user.userId = member.userId;


                        string avatarpath = string.Format(@"{0}\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");

                        // A non-empty cached avatar path from GetAvatarByUserId replaces the
                        // generated temp path.
                        string avatar = CommonUtil.GetAvatarByUserId(member.userId);

                        if (!string.IsNullOrEmpty(avatar))
                        {
                            avatarpath = avatar;
                            download = true;
                        }

                        if (download)
                        {
                            user.avatar = avatarpath;
                        }



                        user.type = member.type;




                        string wholeName = member.name;

                        user.wholeName = wholeName;

                        // Names up to 15 units (by GetStrLength) are shown in full. Longer names
                        // are cut to 15 and get "..." appended, while wholeName keeps the full
                        // text.
                        if (CommonUtil.GetStrLength(wholeName) <= 15)
                        {
                            user.name = wholeName;
                        }
                        else
                        {
                            wholeName = CommonUtil.GetSubStr(wholeName, 15);

                            user.name = wholeName + "...";

                        }
                        user.isOwner = false;
                        // The server's enum name is converted to the enum's description text for
                        // display. Enum.Parse throws on an unknown name, which ends the loop in
                        // the catch block.
                        user.role = EnumUtil.GetEnumDescription((EUserRole)Enum.Parse(typeof(EUserRole), member.role));

                        // selIndex picks the combo entry: 0 when the description is member's, 1
                        // for any other role.
                        if (user.role.Equals(EnumUtil.GetEnumDescription(EUserRole.member)))
                        {
                            user.selIndex = 0;
                        }
                        else
                        {
                            user.selIndex = 1;
                        }

                        // The current user's own row gets the key117 suffix and is marked isOwner,
                        // the same as the document owner's row.
                        if (member.userId.Equals(NetworkUtil.CurrentUser.id))
                        {

                            user.name = user.name + "(" + CommonUtil.ResourceDict["key117"].ToString() + ")";

                            user.isOwner = true;

                        }

                        if (member.role.Equals(EUserRole.owner.ToString()))
                        {
                            user.isOwner = true;
                        }

                        user.mobile = member.mobile;

                        user.isDisabled = false;

                        // When the owner is logged in, every row gets isOwnerLogin. Otherwise
                        // every row gets isAdminLogin, and rows of admin members are marked
                        // isDisabled.
                        if (IsOwnerLogin)
                        {
                            user.isOwnerLogin = IsOwnerLogin;
                        }
                        else
                        {
                            user.isAdminLogin = true;
                            user.isOwnerLogin = false;

                            if (member.role.Equals(EUserRole.admin.ToString()))
                            {
                                user.isDisabled = true;
                            }


                        }

                        userList.Add(user);

                    }

                    // ItemsSource is assigned only inside this branch, so it is set only when at
                    // least one member passed the first filter.
                    ic.ItemsSource = userList;

                }

            }
            catch (Exception ex)
            {
                // The error log uses the document id, unlike the click logs, which use the branch
                // tag.
                SqliteUtil.Instance.InsertLog(ERelationType.doc, "邀请-初始化成员信息错误：" + ex.StackTrace, pptid, EActionType.error);
            }

            return true;

        }

        private void btnBackRecntContact_Click(object sender, RoutedEventArgs e)
        {
            // Every click handler first logs the action against the presentation's branch tag.
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "团队成员-返回主界面按钮", branchId, EActionType.click);


            spRecntContact.Visibility = Visibility.Hidden;

            spMain.Visibility = Visibility.Visible;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through CommonUtil.CloseWindowForm rather than through the parent
            // field.
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "团队成员-关闭按钮", branchId, EActionType.click);

            CommonUtil.CloseWindowForm();

        }

        /// <summary>
        /// Team members cached on the first RefreshTeamUsers call. Later refreshes reuse this array
        /// and do not fetch again.
        /// </summary>
        private CXUser[] teamMember;

        /// <summary>
        /// 邀请成员按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnTeamContact_Click(object sender, RoutedEventArgs e)
        {
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-最近联系人按钮", branchId, EActionType.click);


            // RefreshTeamUsers is not awaited below, so the contacts panel becomes visible while
            // its list is still being rebuilt.
            spMain.Visibility = Visibility.Hidden;


            RefreshTeamUsers();

            spRecntContact.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 团队列表
        /// </summary>
        /// <returns></returns>
        private async Task<bool> RefreshTeamUsers()
        {

            bool IsOwnerLogin = false;

            string pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            string avatarPath;


            try
            {

                // Raised for the whole rebuild and lowered on both the success and the error path.
                this.isInited = true;


                // Owner status is read from the role field, so this method gives correct rows only
                // after InitMember has run.
                if (role.Equals(EUserRole.owner.ToString()))
                {
                    IsOwnerLogin = true;

                }

                // The list is cleared and rebuilt on each call. It is the same collection instance
                // that icRecentContact is bound to.
                recentContact.Clear();

                if (teamMember == null)
                {
                    CXResponse<CXUser[]> result = await NetworkUtil.getTeamMembersAsync(0);

                    if (result != null && result.result != null)
                    {
                        teamMember = result.result;

                    }

                }


                foreach (CXUser pptUser in teamMember)
                {
                    // Only activated team members are considered. Others never appear as contacts.
                    if (pptUser.status.Equals(ETeamMemberStatus.activated.ToString()))
                    {
                        CXUser user = new CXUser();

                        user.id = pptUser.id;
                        user.userId = pptUser.userId;

                        user.type = pptUser.type;

                        user.isAdded = true;


                        avatarPath = string.Format(@"{0}\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");

                        bool download = false;

                        // A member with no avatar URL gets a generated initial avatar, which
                        // counts as available. Otherwise the image is downloaded, and download
                        // reports whether that worked.
                        if (pptUser.user.avatar == null)
                        {
                            // Substring(0, 1) throws on an empty name, which sends the whole
                            // refresh into the catch block.
                            GraphicsUtil.CreateAvatar(avatarPath, pptUser.user.name.Substring(0, 1), System.Drawing.Color.LightGray);
                            download = true;
                        }
                        else
                        {

                            download = await NetworkTool.DownloadFileAsync(pptUser.user.avatar, avatarPath);

                        }

                        if (download)
                        {
                            // Available avatars are passed through AddAvatarPro with
                            // ConstUtil.Personal before being assigned. A failed download leaves
                            // the contact without an avatar.
                            GraphicsUtil.AddAvatarPro(avatarPath, ConstUtil.Personal);
                            user.avatar = avatarPath;
                        }


                        user.isOwnerLogin = IsOwnerLogin;



                        //如果已经被添加了，就不用再重新添加了
                        if (userList.Where(p => p.userId.Equals(user.userId)).FirstOrDefault() != null)
                        {
                            // Contacts whose userId already appears in userList are skipped and
                            // not listed.
                            user.isAdded = true;
                        }
                        else
                        {
                            user.isAdded = false;


                            string wholeName = pptUser.name;

                            user.wholeName = wholeName;

                            // Contact names allow up to 60 units before being cut and given "...",
                            // a looser limit than the main list's 15.
                            if (CommonUtil.GetStrLength(wholeName) <= 60)
                            {
                                user.name = wholeName;
                            }
                            else
                            {
                                wholeName = CommonUtil.GetSubStr(wholeName, 60);

                                user.name = wholeName + "...";
                            }

                            user.mobile = pptUser.user.mobile;

                            recentContact.Add(user);
                        }


                    }


                }

                icRecentContact.ItemsSource = recentContact;

                // When every contact is already a member, an empty-state border replaces the
                // scroll viewer.
                if (recentContact.Count == 0)
                {
                    bdEmpty.Visibility = Visibility.Visible;
                    svRecentContact.Visibility = Visibility.Hidden;
                }
                else
                {
                    bdEmpty.Visibility = Visibility.Hidden;
                    svRecentContact.Visibility = Visibility.Visible;
                }
                this.isInited = false;

                return true;
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.doc, "团队邀请-初始化团队成员信息错误：" + ex.StackTrace, pptid, EActionType.error);

                this.isInited = false;

                return true;



            }

        }

        /// <summary>
        /// Does the same as btnBackRecntContact_Click, including its log text.
        /// </summary>
        private void hlRecentContact_Click(object sender, RoutedEventArgs e)
        {

            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "团队成员-返回主界面按钮", branchId, EActionType.click);




            spRecntContact.Visibility = Visibility.Hidden;

            spMain.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// 添加用户角色变化框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void cbRecentContact_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ComboBox cb = (ComboBox)sender;

            string pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];

            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "团队成员-最近联系人更改用户角色下拉框", branchId, EActionType.click);


            // SelectedItem can be null, for example when the selection is cleared. The checks
            // below allow for this.
            ComboBoxItem cbi = (ComboBoxItem)cb.SelectedItem;

            // The displayed text of the removal entry, compared with the selected item's Content
            // further down.
            string removeString = CommonUtil.ResourceDict["key123"].ToString();


            // This check comes after the click has been logged, so selection events during a
            // rebuild are still recorded.
            if (isInited)
            {
                return;
            }


            // An item tagged "none" is a placeholder and triggers nothing.
            if (cbi != null && cbi.Tag.ToString().Equals("none"))
            {
                return;
            }


            // Choosing the removal entry in this list skips the add branch entirely.
            if (cbi != null && !cbi.Content.Equals(removeString))
            {


                // Each contact's combo box carries that contact's id in its Tag, which is used to
                // find the contact's recentContact entry.
                CXUser item = recentContact.Where(p => p.id.Equals(cb.Tag.ToString())).FirstOrDefault();


                if (item != null)
                {

                    // A new row is built for the main list, and its role text is the chosen item's
                    // display content.
                    CXUser user = new CXUser();

                    user.id = item.id;
                    user.userId = item.userId;
                    user.avatar = item.avatar;
                    user.name = item.name;
                    user.wholeName = item.wholeName;
                    user.isOwner = false;
                    user.role = cbi.Content.ToString();


                    // initFlag is raised while selIndex is assigned, so ComboBox_SelectionChanged
                    // returns early if this raises a selection change.
                    this.initFlag = true;

                    if (user.role.Equals(EnumUtil.GetEnumDescription(EUserRole.member)))
                    {
                        user.selIndex = 0;
                    }
                    else
                    {
                        user.selIndex = 1;
                    }
                    this.initFlag = false;


                    user.mobile = item.mobile;

                    // This mirrors InitMember. Owners get isOwnerLogin, and for a non-owner an
                    // admin row is marked isDisabled.
                    if (this._isOwner)
                    {
                        user.isOwnerLogin = true;
                    }
                    else
                    {
                        user.isOwnerLogin = false;

                        if (cbi.Tag.ToString().Equals(EUserRole.admin.ToString()))
                        {
                            user.isDisabled = true;
                        }

                    }


                    // The chosen item's Tag holds the role's enum name, which is what the API
                    // receives.
                    CXResponse<pptUser> response = await NetworkUtil.addDocMemberAsync(pptId, user.userId, cbi.Tag.ToString(),"",false,null);

                    // If the call fails, nothing is shown and the contact stays in recentContact.
                    if (response != null && response.result != null)
                    {


                        new CXTipMessage("添加成员：添加成功", EMessageType.success, 5000).Show();



                        // The new membership record id replaces the team-member id, because
                        // delDocMember and changeDocMemberRole work with this id.
                        user.id = response.result.id;

                        // Matched by userId. An existing row only has its role text updated, so no
                        // duplicate row is added.
                        CXUser currUser = userList.Where(p => p.userId.Equals(user.userId)).FirstOrDefault();

                        //如果已经在当前文档的用户列表，就不用添加了

                        if (currUser == null)
                        {
                            // New members go to the top of the main list.
                            this.userList.Insert(0, user);
                            //缓存按成员记录保存：角色取枚举名，状态为已激活的文档成员
                            CommonUtil.DocDic[pptId].userList.Add(new CXUser() { id = user.id, userId = user.userId, name = user.wholeName, avatar = user.avatar, mobile = user.mobile, type = item.type, role = cbi.Tag.ToString(), status = ETeamMemberStatus.activated.ToString(), memberStatus = "member" });

                        }
                        else
                        {
                            // The displayed role text is updated.
                            currUser.role = cbi.Content.ToString();
                        }




                        //移除项

                        recentContact.Remove(item);

                    }


                }



                // The empty state is switched on here but never switched back off in this handler.
                if (recentContact.Count == 0)
                {
                    bdEmpty.Visibility = Visibility.Visible;
                    svRecentContact.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// 主界面更改用户角色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "团队成员-主界面更改用户角色下拉框", branchId, EActionType.click);


            // An empty RemovedItems means there was no previous selection, such as the initial
            // binding of selIndex. Such changes are ignored.
            if (e.RemovedItems.Count == 0)
            {

                return;
            }

            if (initFlag)
            {
                return;
            }

            ComboBox cb = (ComboBox)sender;

            string roleName;

            // Nothing happens when the selection was cleared.
            if (cb.SelectedValue != null)
            {
                // Keeps the combo's Text so that, if removal fails, the item whose Content matches
                // it can be selected again.
                roleName = cb.Text;

                ComboBoxItem cbi = (ComboBoxItem)cb.SelectedItem;

                //取下拉框所在行绑定的成员，不按手机号查找（公开文档项及部分成员没有手机号）
                CXUser item = (CXUser)cb.DataContext;

                if (cbi == null)
                {
                    return;
                }

                // Items tagged "remove" delete the member. Every other item is treated as a role
                // change.
                if (cbi.Tag.ToString().Equals("remove"))
                {
                    if (!await RemoveUser(item))
                    {
                        // When removal fails, the item whose Content equals roleName is
                        // reselected.
                        foreach (ComboBoxItem cbItem in cb.Items)
                        {
                            if (cbItem.Content.Equals(roleName))
                            {
                                cb.SelectedItem = cbItem;

                                // For non-owners, the second item is hidden again after the
                                // reselection.
                                if (!_isOwner)
                                {
                                    ((ComboBoxItem)cb.Items[1]).Visibility = Visibility.Hidden;
                                }

                                return;
                            }
                        }
                    }
                    else
                    {


                        // After a successful removal, the member is dropped from the ribbon's
                        // avatar dictionary, keyed "CX" plus userId, and from its name dictionary,
                        // keyed by userId.
                        CXRibbon._teamworkerAvatarDic.Remove("CX" + item.userId);
                        CXRibbon._teamworkerNameDic.Remove(item.userId);

                    }

                }
                else
                {
                    string role;
                    // The role is taken from the displayed text. Member's description maps to
                    // member, and any other text maps to admin.
                    if (cbi.Content.Equals(EnumUtil.GetEnumDescription(EUserRole.member)))
                    {
                        role = EUserRole.member.ToString();
                        // A member row always gets isOwnerLogin. An admin row gets it only when
                        // the current user is the owner.
                        item.isOwnerLogin = true;
                    }
                    else
                    {
                        role = EUserRole.admin.ToString();
                        if (_isOwner)
                        {
                            item.isOwnerLogin = true;
                        }
                        else
                        {
                            item.isOwnerLogin = false;
                        }


                    }


                    // ChangeRole is async void and is not awaited, so this handler returns before
                    // the server replies.
                    ChangeRole(item, role);

                }

            }

        }

        /// <summary>
        /// 移除成员
        /// </summary>
        /// <param name="cXUser"></param>
        private async Task<bool> RemoveUser(CXUser cXUser)
        {
            string pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];

            string tip = CommonUtil.ResourceDict["key121"].ToString();

            string msg = CommonUtil.ResourceDict["key122"].ToString();

            // The member is deleted by membership record id, not by userId.
            CXResponse<pptUser> response = await NetworkUtil.delDocMember(cXUser.id);

            // On success, only the row in userList is removed. The DocDic cache entry is left as
            // it is.
            if (response != null && response.error == null)
            {


                userList.Remove(cXUser);

                return true;
            }


            else if (response == null || response.error.code.Equals("notAllowed"))
            {

                // A null response or a notAllowed error shows the key121/key122 message box, and
                // the method returns false.
                MessageBox.Show(tip, msg, MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }

            else
            {
                CXUser user = CommonUtil.DocDic[pptid].userList.Where(p => p.userId.Equals(cXUser.userId)).FirstOrDefault();

                if (user != null)
                {
                    user.role = role;
                }
            }

            // The caller treats false as a failure and restores the previous selection.
            return false;
        }

        /// <summary>
        /// 更改成员角色
        /// </summary>
        /// <param name="cXUser"></param>
        /// <param name="role"></param>
        private async void ChangeRole(CXUser cXUser, string role)
        {
            try
            {

                string tip = CommonUtil.ResourceDict["key119"].ToString();
                string msg = CommonUtil.ResourceDict["key120"].ToString();

                // The role is sent as its enum name, and the row is identified by its membership
                // record id.
                CXResponse<pptUser> response = await NetworkUtil.changeDocMemberRole(cXUser.id, role);

                if (response != null && response.error == null)
                {

                    // On success, the row stores the role's description text, the same form
                    // InitMember uses for display.
                    cXUser.role = EnumUtil.GetEnumDescription((EUserRole)Enum.Parse(typeof(EUserRole), role));


                    // If the current user changes their own role to member, the window closes.
                    if (cXUser.userId.Equals(NetworkUtil.CurrentUser.id) && role.Equals(EUserRole.member.ToString()))
                    {

                        CommonUtil.CloseWindowForm();

                    }

                }
                else if (response != null && response.error.code.Equals(CXError.NotFound))
                {

                    // A NotFound error means the membership no longer exists on the server, so the
                    // row is also removed locally after the message.
                    MessageBox.Show(tip, msg, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    userList.Remove(cXUser);

                }

            }
            catch (Exception ex)
            {

                // Errors are logged against the branch tag and are not shown to the user.
                string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];

                SqliteUtil.Instance.InsertLog(ERelationType.branch, "团队邀请-更改成员角色错误：" + ex.StackTrace, branchId, EActionType.error);

            }

        }





        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse press anywhere on the control starts moving the host form.
            CommonUtil.MoveForm(parent);
        }


    }
}

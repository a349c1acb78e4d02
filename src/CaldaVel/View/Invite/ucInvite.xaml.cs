/*
 * Manages the member list and the invite link of the shared document tied to the active
 * presentation, as a WPF control hosted in a Windows Forms window. On load it reads the member
 * limit, then builds display copies of the cached members in CommonUtil.DocDic, then fetches the
 * current user's invite. Phone search, the recent-contact list, the per-row combos and the link
 * panel then add members, remove them, change their roles, or open and reconfigure the invite
 * through NetworkUtil, keeping userList and the DocDic cache in step. The panels spMain, spSearch,
 * spRecntContact and spQrCode are swapped by visibility, and backPanel records where search
 * returns to. The shared initFlag is set around programmatic control changes so that the selection
 * and check handlers that test it return without calling the server.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace CaldaVel.View.Invite
{
    public partial class ucInvite : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Display copies of the document members. The current user's entry is found here by
        /// userId, duplicates are detected here, and its Count is compared with maxDocUserNum to
        /// drive the limit label and the upgrade buttons.
        /// </summary>
        private ObservableCollection<CXUser> userList = new ObservableCollection<CXUser>();
        /// <summary>
        /// Collaborators from getCollaboratorsList that are not already in userList. They are
        /// removed one by one as they get added as members.
        /// </summary>
        private ObservableCollection<CXUser> recentContact = new ObservableCollection<CXUser>();
        /// <summary>
        /// Panel hidden when the search panel opens, either spMain or spRecntContact. It is
        /// assigned by the two search-box GotFocus handlers and shown again by hlback_Click.
        /// </summary>
        private StackPanel backPanel;
        /// <summary>
        /// Current user's role as an enum name string. It starts as none and InitMember replaces it
        /// when the current user appears in the cached member list. RefreshRecentContact compares
        /// it with owner.
        /// </summary>
        private string role = EUserRole.none.ToString();
        /// <summary>
        /// Result of the last phone search. Its id holds the found account's id, so it is compared
        /// with the userId of list entries, not with their id.
        /// </summary>
        private CXUser searchUser = new CXUser();
        /// <summary>
        /// True once InitMember finds the current user's role is owner. It decides whether
        /// admin-related combo items and the admin radio are offered, and how isOwnerLogin is set
        /// on rows.
        /// </summary>
        private bool _isOwner = false;
        /// <summary>
        /// Host Windows Forms window. The upgrade buttons close it and the mouse-down handler drags
        /// it.
        /// </summary>
        private System.Windows.Forms.Form parent;
        /// <summary>
        /// Member limit, 3 until InitLimit replaces it with the server value. The limit UI appears
        /// when userList.Count equals this value exactly.
        /// </summary>
        private int maxDocUserNum = 3;
        private int userNum = 1;
        /// <summary>
        /// Current invite link state. It is replaced by each successful getInviteDetail or
        /// openInviteAsync response and read by the link panel handlers for role, duration, status,
        /// code and id.
        /// </summary>
        private CXInvite _invite;
        /// <summary>
        /// Guard read by several handlers. Code sets it true before assigning SelectedIndex,
        /// IsChecked or similar and false afterwards, so that handlers raised by those assignments
        /// return early.
        /// </summary>
        private bool initFlag = false;
        private System.Drawing.Size originalSize;
        private System.Drawing.Size linklSize = new System.Drawing.Size(0, 0);

        /// <summary>
        /// Declared to satisfy INotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// initFlag is raised around InitializeComponent so that selection and check events raised
        /// while the XAML applies its initial values return early in handlers that test the flag.
        /// </summary>
        public ucInvite(System.Windows.Forms.Form frm)
        {
            parent = frm;
            initFlag = true;
            InitializeComponent();
            initFlag = false;
        }

        #region Load Data
        /// <summary>
        /// Starts InitData without awaiting it, so the control is shown while members and invite
        /// data are still loading.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitData();

        }

        /// <summary>
        /// The order matters. InitLimit runs first so maxDocUserNum is set before InitMember writes
        /// the count label and checks the limit. InitMember must finish before the current user's
        /// entry can be looked up. hlQrCode_Click also calls this method to reload everything.
        /// </summary>
        private async void InitData()
        {
            await InitLimit();
            await InitMember();
            // The entry is matched by userId, but getInviteDetail receives the entry's id, which
            // is the document-member record id.
            CXUser cXUser = userList.Where(p => p.userId == NetworkUtil.CurrentUser.id).FirstOrDefault();
            if (cXUser != null)
            {
                var res = await NetworkUtil.getInviteDetail(cXUser.id);
                if (res != null && res.result != null)
                {
                    _invite = res.result;
                }
            }
        }

        /// <summary>
        /// 获取文档成员人数上限
        /// </summary>
        /// <returns></returns>
        private async Task<bool> InitLimit()
        {
            // The document id is stored in a presentation tag under ConstUtil.PPTKey. If the
            // response or its result is null, the defaults stay in place (limit 3, userNum 1). It
            // returns true in every case so callers can simply await it.
            string pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            CXResponse<CXSuperDoc> res = await NetworkUtil.getDocDetail(pptid);
            if (res != null && res.result != null)
            {
                maxDocUserNum = res.result.maxDocUserNum;
                userNum = res.result.userNum;
            }
            return true;
        }

        /// <summary>
        /// 刷新链接信息
        /// </summary>
        private void RefreshLinkData()
        {
            // The link text is RegisterUrl + "invite/" + code + "?id=" + id. For example, base
            // "R", code "abc" and id "42" give "Rinvite/abc?id=42".
            string url = ConfigurationManager.AppSettings["RegisterUrl"];
            string pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            // A missing or disabled invite only disables and collapses the link elements.
            // Otherwise the toggle, radios and duration combo are set under initFlag so that
            // tbnLink_Checked, rbMember_Checked, rbAdmin_Checked and cbValidDate_SelectionChanged
            // do not reopen the invite on the server.
            if (_invite == null || _invite.status.Equals("disabled"))
            {
                RefreshLinkVisiblity(false);
            }
            else
            {
                initFlag = true;
                tbnLink.IsChecked = true;
                RefreshLinkVisiblity();
                InitRadio();
                InitValidDate();
                tbExpired.Text = _invite.expiredString;
                tbLinkTxt.Text = url + "invite/" + _invite.code + "?id=" + _invite.id;
                initFlag = false;
            }
            // Runs in both branches. When tbLinkTxt is empty it returns without producing an
            // image, so the previous QR image stays.
            GenerateQrCode();
        }

        /// <summary>
        /// 成员及角色数据
        /// </summary>
        private async Task<bool> InitMember()
        {
            // Local flag that marks every row built below when the current user is the owner.
            bool IsOwnerLogin = false;
            string pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            try
            {
                // Cleared first so that a repeated call, such as from hlQrCode_Click, rebuilds the
                // list instead of appending duplicates.
                userList.Clear();

                //设置成员 
                ObservableCollection<CXUser> pptUserList = CommonUtil.DocDic[pptid].userList;
                // The member list comes from the DocDic cache, not from the server. A missing
                // pptid key throws, and the catch below logs it. An empty list leaves userList
                // empty and the label untouched.
                if (pptUserList.Count > 0)
                {
                    // If the current user is not in the cached list, role keeps whatever value it
                    // already had.
                    CXUser pptCurrentUser = pptUserList.Where(p => p.userId == NetworkUtil.CurrentUser.id).FirstOrDefault();
                    if (pptCurrentUser != null)
                    {
                        role = pptCurrentUser.role;
                    }
                    if (role.Equals(EUserRole.owner.ToString()))
                    {
                        IsOwnerLogin = true;
                        _isOwner = true;
                    }
                    // Each cached entry is copied into a new CXUser so that display-only changes
                    // do not alter the cache: the truncated name, the role description, the
                    // "(key117)" suffix and the flags.
                    foreach (CXUser pptUser in pptUserList)
                    {
                        CXUser cXUser = new CXUser();
                        cXUser.id = pptUser.id;
                        cXUser.userId = pptUser.userId;
                        // A path already known to GetAvatarByUserId is reused. Otherwise the
                        // avatar downloads to a temp file named by a GUID in "N" format (32 hex
                        // digits, no hyphens) plus ".jpg". After a failed download the avatar
                        // stays unset.
                        string avatarPath = string.Format(CommonUtil.TempPath + "\\{0}", Guid.NewGuid().ToString("N") + ".jpg");
                        string dlpath = CommonUtil.GetAvatarByUserId(pptUser.userId);
                        bool dResult;
                        if (string.IsNullOrEmpty(dlpath))
                        {
                            dResult = await NetworkTool.DownloadFileAsync(pptUser.user?.avatar, avatarPath);
                        }
                        else
                        {
                            avatarPath = dlpath;
                            dResult = true;
                        }
                        if (dResult == true)
                        {
                            cXUser.avatar = avatarPath;
                        }
                        cXUser.type = pptUser.type;
                        cXUser.wholeName = pptUser.name;
                        string name = pptUser.name;
                        // Names longer than 15 by GetStrLength are cut to 15 with GetSubStr and
                        // get "..." appended. wholeName keeps the full text, for example for
                        // tooltips.
                        if (CommonUtil.GetStrLength(name) <= 15)
                        {
                            cXUser.name = name;
                        }
                        else
                        {
                            name = CommonUtil.GetSubStr(name, 15);
                            cXUser.name = name + "...";
                        }
                        cXUser.isOwner = false;
                        // A role that is a defined enum name (compared case-sensitively by
                        // Enum.IsDefined) is shown by its description. Any other string is shown
                        // as it is.
                        if (Enum.IsDefined(typeof(EUserRole), pptUser.role))
                        {
                            cXUser.role = ((EUserRole)Enum.Parse(typeof(EUserRole), pptUser.role)).GetEnumDescription();
                        }
                        else
                        {
                            cXUser.role = pptUser.role;
                        }
                        // selIndex is 0 when the role is the member description and 1 for
                        // everything else, including admin, owner and unrecognised roles.
                        if (cXUser.role.Equals(EUserRole.member.GetEnumDescription()))
                        {
                            cXUser.selIndex = 0;
                        }
                        else
                        {
                            cXUser.selIndex = 1;
                        }
                        // The current user's row gets the key117 resource text appended in
                        // parentheses and is marked isOwner. Rows whose raw role is owner are also
                        // marked isOwner.
                        if (pptUser.userId.Equals(NetworkUtil.CurrentUser.id))
                        {
                            cXUser.name = cXUser.name + "(" + CommonUtil.ResourceDict["key117"] + ")";
                            cXUser.isOwner = true;

                        }
                        if (pptUser.role.Equals(EUserRole.owner.ToString()))
                        {
                            cXUser.isOwner = true;
                        }
                        cXUser.mobile = pptUser.mobile;
                        cXUser.isDisabled = false;
                        // When the current user is the owner, every row gets isOwnerLogin true.
                        // Otherwise every row gets isAdminLogin true and isOwnerLogin false, and
                        // rows whose raw role is admin are disabled.
                        if (IsOwnerLogin)
                        {
                            cXUser.isOwnerLogin = IsOwnerLogin;
                        }
                        else
                        {
                            cXUser.isAdminLogin = true;
                            cXUser.isOwnerLogin = false;
                            if (pptUser.role.Equals(EUserRole.admin.ToString()))
                            {
                                cXUser.isDisabled = true;
                            }
                        }
                        userList.Add(cXUser);
                    }

                    ic.ItemsSource = userList;
                    // The label is the key92 resource text followed by count/limit. For example, 2
                    // members with limit 3 show " (2/3)".
                    lblMember.Text = CommonUtil.ResourceDict["key92"] + " (" + userList.Count.ToString() + "/" + maxDocUserNum.ToString() + ")";
                    // The limit UI appears only on equality. With limit 3 it shows at 3 members
                    // and not at 2.
                    if (userList.Count == maxDocUserNum)
                    {
                        lblLimit.Visibility = Visibility.Visible;
                        // Which upgrade pair appears depends on the current account type: Personal
                        // shows btnPro/btnPro1, PersonalPro shows btnTeam/btnTeam1, and any other
                        // type shows neither.
                        if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.Personal))
                        {
                            btnPro.Visibility = Visibility.Visible;
                            btnPro1.Visibility = Visibility.Visible;
                        }
                        else if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.PersonalPro))
                        {
                            btnTeam.Visibility = Visibility.Visible;
                            btnTeam1.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the list is logged with its stack trace. The method
                // still returns true, so InitData continues.
                SqliteUtil.Instance.InsertLog(ERelationType.doc, "邀请-加载成员信息错误：" + ex.StackTrace, pptid, EActionType.error);
            }
            return true;
        }

        #endregion

        #region 主界面成员

        /// <summary>
        /// 通过手机号搜索添加成员
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            // Every handler here logs its click against the branch id stored in the presentation
            // tag ConstUtil.PPTBranchKey before doing its work.
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-搜索按钮", pptBranchId, EActionType.click);
            #endregion
            // Reset on every search so that fields from a previous result cannot carry over.
            searchUser = new CXUser();
            // Only inputs exactly 11 characters long query the server. Shorter or longer inputs do
            // nothing here.
            if (txtSearch.Text.Length == 11)
            {
                // Looks up an account by mobile number. A null response or null result leads to
                // the empty state at the end.
                CXResponse<CXUser> response = await NetworkUtil.getUserInfoByPhone(txtSearch.Text);
                if (response != null && response.result != null)
                {
                    #region 用户信息          

                    imgNoData.Visibility = Visibility.Hidden;
                    tbNoData.Visibility = Visibility.Hidden;

                    // The avatar downloads to a GUID-named temp file. AddAvatarPro is applied to
                    // the file with the account type only when the download succeeded.
                    string avatarPath = string.Format(CommonUtil.TempPath + "\\{0}", Guid.NewGuid().ToString("N") + ".jpg");
                    bool result = await NetworkTool.DownloadFileAsync(response.result.avatar, avatarPath);
                    // imgBar is hidden for Personal accounts and shown for every other type.
                    searchUser.type = response.result.type;
                    if (searchUser.type.Equals(ConstUtil.Personal))
                    {
                        imgBar.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        imgBar.Visibility = Visibility.Visible;
                    }
                    if (result == true)
                    {
                        GraphicsUtil.AddAvatarPro(avatarPath, searchUser.type);
                    }
                    searchUser.avatar = response.result.avatar;
                    string name = response.result.name;
                    txtName.ToolTip = name;
                    // The display name is cut to 15 by GetStrLength plus "...". The tooltip keeps
                    // the full name.
                    if (CommonUtil.GetStrLength(name) > 15)
                    {
                        name = CommonUtil.GetSubStr(name, 15);
                        name = name + "...";
                    }
                    // The avatar image, name and phone texts are updated only when the avatar
                    // download succeeded. A file that cannot be loaded as a bitmap leaves the
                    // image empty.
                    if (result == true)
                    {
                        try
                        {
                            imgAvatar.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(avatarPath, UriKind.Absolute));
                        }
                        catch (Exception)
                        {

                            imgAvatar.Source = null;
                        }
                        txtName.Text = name;
                        txtPhone.Text = txtSearch.Text;
                    }

                    // searchUser.avatar keeps the remote avatar reference, not the temp path.
                    // AddUser downloads it again for the new row.
                    searchUser.name = response.result.name;
                    searchUser.mobile = txtSearch.Text;
                    searchUser.id = response.result.id;
                    #endregion
                    #region 搜索区分是否已添加
                    // Decides between the existing-member layout and the add-new layout.
                    // searchUser.id is the account id, so it is compared with userId.
                    CXUser existUser = userList.Where(p => p.userId.Equals(searchUser.id)).FirstOrDefault();
                    if (existUser != null)
                    {
                        // A member whose role description equals the key118 resource text cannot
                        // be changed here: the combo is hidden and txtOwner is shown.
                        if (existUser.role.Equals(CommonUtil.ResourceDict["key118"]))
                        {
                            txtOwner.Visibility = Visibility.Visible;
                            cbSearch.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            txtOwner.Visibility = Visibility.Hidden;
                            cbSearch.Visibility = Visibility.Visible;

                            // The combo is configured under initFlag so that
                            // cbSearch_SelectionChanged ignores the programmatic SelectedIndex.
                            // Item 0 is hidden and item 3 is shown. A role equal to key100 selects
                            // index 1 and hides item 2. Any other role selects index 2 and locks
                            // the combo for non-owners.
                            initFlag = true;
                            searchUser.isAdded = false;
                            searchUser.isOwnerLogin = _isOwner;
                            ((ComboBoxItem)cbSearch.Items[0]).Visibility = Visibility.Hidden;
                            ((ComboBoxItem)cbSearch.Items[3]).Visibility = Visibility.Visible;
                            if (existUser.role.Equals(CommonUtil.ResourceDict["key100"]))
                            {
                                cbSearch.SelectedIndex = 1;
                                ((ComboBoxItem)cbSearch.Items[2]).Visibility = Visibility.Hidden;
                                cbSearch.IsEnabled = true;
                            }
                            else
                            {
                                if (!_isOwner)
                                {
                                    cbSearch.IsEnabled = false;
                                }
                                cbSearch.SelectedIndex = 2;
                            }
                            initFlag = false;
                        }
                    }
                    else
                    {
                        // A non-member starts at index 0 under initFlag, with item 3 hidden.
                        // Picking another item later reaches AddUser through
                        // cbSearch_SelectionChanged.
                        searchUser.isAdded = true;
                        initFlag = true;
                        cbSearch.SelectedIndex = 0;
                        initFlag = false;
                        searchUser.isOwnerLogin = false;
                        ((ComboBoxItem)cbSearch.Items[3]).Visibility = Visibility.Hidden;
                        // At the member limit the combo is disabled, so no new member can be added
                        // from search.
                        if (userList.Count == maxDocUserNum)
                        {
                            cbSearch.IsEnabled = false;
                        }
                        else
                        {
                            cbSearch.IsEnabled = true;
                        }
                        txtOwner.Visibility = Visibility.Hidden;
                        // Non-owners do not see item 2.
                        if (!_isOwner)
                        {
                            ((ComboBoxItem)cbSearch.Items[2]).Visibility = Visibility.Hidden;
                        }
                        cbSearch.Visibility = Visibility.Visible;
                    }
                    #endregion
                    // The result panel is shown only when the lookup returned a user.
                    spResult.Visibility = Visibility.Visible;
                }
                else
                {
                    // The lookup returned nothing, so the no-data image and text replace the
                    // result panel.
                    imgNoData.Visibility = Visibility.Visible;
                    tbNoData.Visibility = Visibility.Visible;
                    spResult.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// 主界面角色权限改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            #region Log
            // Handles the role combo of each member row. The combo's Tag carries that member's
            // mobile number, which is how the row is found.
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-主界面更改用户角色下拉框", pptBranchId, EActionType.click);
            #endregion
            // A selection with nothing previously selected, such as the first selection when a row
            // is bound, is not treated as a user change.
            if (e.RemovedItems.Count == 0)
                return;
            if (initFlag)
                return;

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedValue != null)
            {
                // The previous text is captured before anything changes so a failed removal can
                // reselect the item whose Content matches it.
                string roleName = cb.Text;

                ComboBoxItem cbi = (ComboBoxItem)cb.SelectedItem;
                string mobile = cb.Tag.ToString();
                // The row is matched by mobile, the value placed in the combo's Tag.
                CXUser cxUser = userList.Where(p => p.mobile.Equals(mobile)).FirstOrDefault();
                if (cbi == null)
                {
                    return;
                }
                // An item tagged "remove" deletes the member through RemoveUser. If that fails,
                // the combo goes back to the item whose Content equals the previous text, and
                // non-owners keep item 1 hidden.
                if (cbi.Tag.ToString().Equals("remove"))
                {
                    if (!await RemoveUser(cxUser))
                    {
                        foreach (var item in cb.Items)
                        {
                            if ((item as ComboBoxItem).Content.Equals(roleName))
                            {
                                cb.SelectedItem = item as ComboBoxItem;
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
                        #region 更新人数限制
                        // After a successful removal the count is below the limit, so the limit
                        // label and every upgrade button are hidden.
                        lblLimit.Visibility = Visibility.Hidden;
                        btnPro.Visibility = Visibility.Hidden;
                        btnPro1.Visibility = Visibility.Hidden;
                        btnTeam.Visibility = Visibility.Hidden;
                        btnTeam1.Visibility = Visibility.Hidden;

                        #endregion
                    }
                }
                else
                {
                    // The member description maps to the member role name. Any other content is
                    // treated as admin, and isOwnerLogin on the row follows _isOwner.
                    string convertToRole;
                    if (cbi.Content.Equals(EUserRole.member.GetEnumDescription()))
                    {
                        convertToRole = EUserRole.member.ToString();
                        cxUser.isOwnerLogin = true;
                    }
                    else
                    {
                        convertToRole = EUserRole.admin.ToString();
                        if (_isOwner)
                        {
                            cxUser.isOwnerLogin = true;
                        }
                        else
                        {
                            cxUser.isOwnerLogin = false;
                        }
                    }
                    // ChangeRole is async void and is not awaited, so this handler returns before
                    // the server responds.
                    ChangeRole(cxUser, convertToRole);
                }
            }
        }

        /// <summary>
        /// 更改角色权限
        /// </summary>
        /// <param name="cXUser"></param>
        /// <param name="role"></param>
        private async void ChangeRole(CXUser cXUser, string role)
        {
            // The server call receives the member-record id and the role enum name, for example
            // "admin".
            string pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            CXResponse<pptUser> res = await NetworkUtil.changeDocMemberRole(cXUser.id, role);
            // These resource texts are used only for the not-found message below.
            string strMessage = CommonUtil.ResourceDict["key119"].ToString();
            string strTitle = CommonUtil.ResourceDict["key120"].ToString();
            if (res != null && res.error == null)
            {
                // 等于本人时关闭
                cXUser.role = ((EUserRole)Enum.Parse(typeof(EUserRole), role)).GetEnumDescription();
                if (cXUser.userId.Equals(NetworkUtil.CurrentUser.id) && role.Equals(EUserRole.member.ToString()))
                {
                    CommonUtil.CloseWindowForm();
                }
                // 更新缓存数据
                CXUser item = CommonUtil.DocDic[pptid].userList.Where(p => p.id.Equals(cXUser.id)).FirstOrDefault();
                if (item != null)
                {
                    item.role = role;
                }
            }
            else if (res != null && res.error.code.Equals(CXError.NotFound))
            {
                // When the server reports the member as not found, a message is shown and the row
                // is dropped from userList.
                MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                userList.Remove(cXUser);
            }
            else
            {
                // 更新缓存数据
                CXUser item = CommonUtil.DocDic[pptid].userList.Where(p => p.userId.Equals(cXUser.userId)).FirstOrDefault();
                // On any other outcome, including a null response, the cache entry matched by
                // userId is still set to the requested role name.
                if (item != null)
                {
                    item.role = role;
                }
            }
        }

        /// <summary>
        /// 移除 成员
        /// </summary>
        /// <param name="cXUser"></param>
        /// <returns></returns>
        private async Task<bool> RemoveUser(CXUser cXUser)
        {
            // Deletes by member-record id. On success it returns true and the caller updates the
            // combo and limit UI.
            string pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            CXResponse<pptUser> res = await NetworkUtil.delDocMember(cXUser.id);
            // On success the row leaves userList, the cache entry matched by userId leaves the
            // DocDic list, the label is rewritten with the fixed text shown, and RefreshLimit
            // re-syncs the limit UI.
            if (res != null && res.error == null)
            {
                userList.Remove(cXUser);
                //更新缓存
                CXUser item = CommonUtil.DocDic[pptid].userList.Where(p => p.userId.Equals(cXUser.userId)).FirstOrDefault();
                if (item != null)
                {
                    CommonUtil.DocDic[pptid].userList.Remove(item);
                }
                lblMember.Text = "成员列表 (" + userList.Count.ToString() + "/" + maxDocUserNum.ToString() + "）";
                RefreshLimit();
                return true;
            }
            else
            {
                // A null response or the notAllowed code shows the message box. Other error codes
                // return false with no message.
                if (res == null || res.error.code.Equals("notAllowed"))
                {
                    MessageBox.Show("该用户已被指派了幻灯片，无法移除。", "移除提醒", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

            }
            return false;
        }

        /// <summary>
        /// 判断是否重复添加
        /// </summary>
        /// <returns></returns>
        private bool IsNewUser()
        {
            // Compares each row's mobile with the search text and stops at the first match. An
            // empty list yields true.
            bool result = true;
            foreach (CXUser item in userList)
            {
                if (item.mobile.Equals(txtSearch.Text))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        #endregion

        #region 最近联系人

        /// <summary>
        /// 鼠标进入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtSearch_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// 自动搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing the 11th character starts a search. The null sender and arguments are fine
            // because btnSearch_Click reads neither. Any other length hides the result panel.
            if (txtSearch.Text.Length == 11)
            {
                btnSearch_Click(null, null);
            }
            else
            {
                spResult.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        /// <summary>
        /// 关闭成员界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-关闭按钮", pptBranchId, EActionType.click);
            #endregion

            // Closes the window through CommonUtil.CloseWindowForm, not through parent.
            CommonUtil.CloseWindowForm();
        }

        /// <summary>
        /// 显示链接及二维码界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLinkInvite_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-通过链接邀请按钮", pptBranchId, EActionType.click);
            #endregion
            // Link data, the toggle and the QR image are prepared before the link panel is shown.
            // Non-owners cannot choose the admin invite role.
            RefreshLinkData();
            spMain.Visibility = Visibility.Hidden;
            if (!_isOwner)
            {
                rbAdmin.IsEnabled = false;
            }
            spQrCode.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 显示最近联系人界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnRecentContact_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-最近联系人按钮", pptBranchId, EActionType.click);
            #endregion
            spMain.Visibility = Visibility.Hidden;
            // RefreshRecentContact is not awaited, so the panel appears at once and fills in as
            // downloads complete.
            RefreshRecentContact();
            spRecntContact.Visibility = Visibility.Visible;
        }

        #region Refresh Recent Contact

        /// <summary>
        /// 返回主界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBackRecntContact_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-返回主界面按钮", pptBranchId, EActionType.click);
            #endregion
            // Swaps back to the main panel. Nothing is reloaded.
            spRecntContact.Visibility = Visibility.Hidden;
            spMain.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// 刷新近期联系人
        /// </summary>
        /// <returns></returns>
        private async Task<bool> RefreshRecentContact()
        {
            // Rows built here carry isOwnerLogin true only when the role field holds owner.
            bool IsOwnerLogin = false;
            string pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            try
            {
                if (role.Equals(EUserRole.owner.ToString()))
                {
                    IsOwnerLogin = true;

                }
                // Cleared first so that each visit to the panel rebuilds the list.
                recentContact.Clear();
                CXResponse<pptUser[]> response = await NetworkUtil.getCollaboratorsList();
                if (response != null && response.result != null)
                {
                    foreach (pptUser pptUser in response.result)
                    {
                        CXUser cXUser = new CXUser();
                        cXUser.id = pptUser.id;
                        cXUser.userId = pptUser.userId;
                        cXUser.type = pptUser.type;
                        string avatarPath = string.Format(CommonUtil.TempPath + "\\{0}", Guid.NewGuid().ToString("N") + ".jpg");
                        // An avatar is downloaded for every collaborator, including those that
                        // turn out to be members already.
                        bool result = await NetworkTool.DownloadFileAsync(pptUser.avatar, avatarPath);
                        if (result == true)
                        {
                            GraphicsUtil.AddAvatarPro(avatarPath, pptUser.type);
                            cXUser.avatar = avatarPath;
                        }
                        cXUser.isOwnerLogin = IsOwnerLogin;
                        CXUser existUser = userList.Where(p => p.userId.Equals(cXUser.userId)).FirstOrDefault();
                        // Collaborators already in userList, matched by userId, are flagged but
                        // not listed, so the panel shows only non-members.
                        if (existUser != null)
                        {
                            cXUser.isAdded = true;
                        }
                        else
                        {
                            cXUser.isAdded = false;
                            string name = pptUser.name;
                            cXUser.wholeName = name;
                            if (CommonUtil.GetStrLength(name) <= 15)
                            {
                                cXUser.name = name;
                            }
                            else
                            {
                                name = CommonUtil.GetSubStr(name, 15);
                                cXUser.name = name + "...";
                            }
                            cXUser.mobile = pptUser.mobile;
                            recentContact.Add(cXUser);
                        }

                    }
                    // The collection is rebound after it is filled.
                    icRecentContact.ItemsSource = recentContact;
                }
                // The empty state also appears when the response was null, because nothing was
                // added.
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
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.doc, "邀请-加载最近联系人信息错误：" + ex.StackTrace, pptid, EActionType.error);
            }
            return true;
        }

        /// <summary>
        /// 回到主界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hlRecentContact_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-返回主界面按钮", pptBranchId, EActionType.click);
            #endregion
            // Same swap as btnBackRecntContact_Click.
            spRecntContact.Visibility = Visibility.Hidden;
            spMain.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 最近联系人添加成员
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void cbRecentContact_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handles the combo of each recent contact. Its Tag holds the contact's id, which is
            // used to find the contact.
            ComboBox cb = (ComboBox)sender;
            var pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];


            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-最近联系人更改用户角色下拉框", pptBranchId, EActionType.click);
            #endregion
            // Re-syncs the limit UI before any add is attempted.
            RefreshLimit();
            var item = cb.SelectedItem as ComboBoxItem;
            // An item tagged "none" and the item showing the already-added text are ignored.
            if (item.Tag.ToString().Equals("none"))
                return;
            CXUser cxUser;
            if (item == null || item.Content.Equals("已添加"))
                return;
            else
            {
                // The contact is matched by id against the combo's Tag.
                CXUser updateInvitePerson = recentContact.Where(p => p.id.Equals(cb.Tag.ToString())).FirstOrDefault();
                if (updateInvitePerson != null)
                {
                    // A new row object is built so the recent-contact entry can be removed on its
                    // own. role holds the item's display Content, while the server receives the
                    // item's Tag.
                    cxUser = new CXUser();
                    cxUser.id = updateInvitePerson.id;
                    cxUser.userId = updateInvitePerson.userId;
                    cxUser.avatar = updateInvitePerson.avatar;
                    cxUser.name = updateInvitePerson.name;
                    cxUser.wholeName = updateInvitePerson.wholeName;
                    cxUser.isOwner = false;
                    cxUser.role = item.Content.ToString();
                    // selIndex is set under initFlag, like the other programmatic selection
                    // changes, so handlers that test the flag ignore it.
                    initFlag = true;
                    if (cxUser.role.Equals((EUserRole.member).GetEnumDescription()))
                    {
                        cxUser.selIndex = 0;
                    }
                    else
                    {
                        cxUser.selIndex = 1;
                    }
                    initFlag = false;


                    cxUser.mobile = updateInvitePerson.mobile;
                    // Owners get isOwnerLogin. Non-owners adding an admin get a disabled row.
                    if (_isOwner)
                    {
                        cxUser.isOwnerLogin = true;
                    }
                    else
                    {
                        cxUser.isOwnerLogin = false;
                        if (item.Tag.ToString().Equals(EUserRole.admin.ToString()))
                        {
                            cxUser.isDisabled = true;
                        }
                    }

                    //添加成员
                    CXResponse<pptUser> respAdd = await NetworkUtil.addDocMemberAsync(pptId, cxUser.userId, item.Tag.ToString());
                    // On success the copied id is replaced by the new member-record id. The row
                    // goes to the top of userList and the same object is appended to the cache.
                    // The contact leaves the recent list, and the label and the limit UI are
                    // refreshed.
                    if (respAdd != null && respAdd.result != null)
                    {
                        CXTipMessage tip = new CXTipMessage("添加成员：添加成功", EMessageType.success, 5000);
                        tip.Show();
                        cxUser.id = respAdd.result.id;
                        userList.Insert(0, cxUser);
                        CommonUtil.DocDic[pptId].userList.Add(cxUser);
                        lblMember.Text = "成员列表（" + userList.Count.ToString() + "/" + maxDocUserNum.ToString() + "）";
                        recentContact.Remove(updateInvitePerson);
                        RefreshLimit();

                    }
                }
                // The empty state appears once the last contact has been added.
                if (recentContact.Count == 0)
                {
                    bdEmpty.Visibility = Visibility.Visible;
                    svRecentContact.Visibility = Visibility.Hidden;
                }


            }
        }

        /// <summary>
        /// 刷新人数限制
        /// </summary>
        private void RefreshLimit()
        {
            // At the limit the recent-contact list is disabled and the limit labels and the
            // type-specific upgrade pair are shown. Below it everything is hidden and the list is
            // enabled again. For example, with limit 3, a third member disables the list.
            if (userList.Count == maxDocUserNum)
            {
                svRecentContact.IsEnabled = false;
                lblRecentLimit.Visibility = Visibility.Visible;
                lblLimit.Visibility = Visibility.Visible;
                if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.Personal))
                {
                    btnPro.Visibility = Visibility.Visible;
                    btnPro1.Visibility = Visibility.Visible;
                }
                else if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.PersonalPro))
                {
                    btnTeam.Visibility = Visibility.Visible;
                    btnTeam1.Visibility = Visibility.Visible;
                }
            }
            else
            {
                lblRecentLimit.Visibility = Visibility.Hidden;
                lblLimit.Visibility = Visibility.Hidden;
                btnPro.Visibility = Visibility.Hidden;
                btnPro1.Visibility = Visibility.Hidden;
                btnTeam.Visibility = Visibility.Hidden;
                btnTeam1.Visibility = Visibility.Hidden;
                svRecentContact.IsEnabled = true;
            }
        }
        #endregion
        #region From Search Control
        /// <summary>
        /// 返回主界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-返回主界面按钮", pptBranchId, EActionType.click);
            #endregion
            // Delegates to hlback_Click after logging, so that path logs the click twice.
            hlback_Click(null, null);
        }

        /// <summary>
        /// 回到主界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hlback_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-返回主界面按钮", pptBranchId, EActionType.click);
            #endregion
            // Restores the panel recorded in backPanel. Clearing txtSearch first makes its
            // TextChanged hide the result, and it makes cbSearch_SelectionChanged return on the
            // SelectedIndex reset below because the search text is empty.
            spSearch.Visibility = Visibility.Hidden;
            backPanel.Visibility = Visibility.Visible;
            txtSearch.Text = "";

            ((ComboBoxItem)cbSearch.Items[0]).Visibility = Visibility.Visible;
            cbSearch.SelectedIndex = 0;
        }
        #endregion

        #region Move To Search Control
        /// <summary>
        /// 跳转邀请新成员
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearchMain_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-搜索按钮", pptBranchId, EActionType.click);
            #endregion
            // Only warns when the box is empty. Switching to search happens in
            // txtSearchMain_GotFocus.
            if (string.IsNullOrEmpty(txtSearchMain.Text))
            {
                MessageBox.Show("请输入要搜索成员的手机号。", "搜索提醒", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        /// <summary>
        /// 主界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtSearchMain_GotFocus(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-点击主界面搜索框", pptBranchId, EActionType.click);
            #endregion
            // Focusing the main box records spMain as the return target and switches to the search
            // panel. Keyboard.Focus moves typing into txtSearch.
            backPanel = spMain;
            spMain.Visibility = Visibility.Hidden;
            txtSearch.Text = "";
            spSearch.Visibility = Visibility.Visible;

            Keyboard.Focus(txtSearch);
        }


        /// <summary>
        /// 从近期界面跳转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtSearchRecntContact_GotFocus(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-点击最近联系人搜索框", pptBranchId, EActionType.click);
            #endregion
            // Same switch as txtSearchMain_GotFocus, but the return target is the recent-contact
            // panel.
            backPanel = spRecntContact;
            spRecntContact.Visibility = Visibility.Hidden;
            txtSearch.Text = "";
            spSearch.Visibility = Visibility.Visible;

            Keyboard.Focus(txtSearch);
        }


        /// <summary>
        /// 近期联系人搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearchRecentContact_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-最近联系人搜索按钮", pptBranchId, EActionType.click);
            #endregion
            // Only warns when the box is empty. Nothing else is done here.
            if (string.IsNullOrEmpty(txtSearchRecntContact.Text))
            {
                MessageBox.Show("请输入要搜索成员的手机号。", "搜索提醒", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }
        #endregion 

        #region Update User Role
        /// <summary>
        /// 搜索结果 变更用户角色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            #region Log
            // Handles the role combo of the search result. The click is logged even when the
            // guards below then return.
            ComboBox cb = (ComboBox)sender;
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-搜索结果更改用户角色下拉框", pptBranchId, EActionType.click);
            #endregion
            // Programmatic selections made in btnSearch_Click and UpdateUserRole are ignored.
            if (initFlag)
                return;
            // An empty search text means the change came from the reset in hlback_Click.
            if (string.IsNullOrEmpty(txtSearch.Text))
                return;

            // After the first real selection, the item at index 0 is hidden so it cannot be chosen
            // again.
            ComboBoxItem cbi = (ComboBoxItem)cbSearch.SelectedItem;
            ComboBoxItem removeItem = (ComboBoxItem)cbSearch.Items[0];
            if (cbi != null && removeItem.Visibility == Visibility.Visible)
            {
                ((ComboBoxItem)cbSearch.Items[0]).Visibility = Visibility.Hidden;
            }
            // A searched user not yet in userList is added. An existing member gets a role change
            // or is removed. Neither call is awaited.
            CXUser existUser = userList.Where(p => p.userId.Equals(searchUser.id)).FirstOrDefault();
            if (existUser == null)
            {
                AddUser();
            }
            else
            {
                UpdateUserRole();
            }
        }

        /// <summary>
        /// 更改权限角色
        /// </summary>
        private async void UpdateUserRole()
        {
            // Applies the search combo's choice to an existing member row.
            var pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];

            if (cbSearch.SelectedValue != null)
            {
                string origRole = cbSearch.Text;

                ComboBoxItem cbi = (ComboBoxItem)cbSearch.SelectedItem;
                // The row is matched by userId against the searched account id.
                CXUser cXUser = userList.Where(p => p.userId.Equals(searchUser.id)).FirstOrDefault();
                string convertToRole;
                try
                {
                    if (cbi == null)
                    {
                        return;
                    }
                    // Member: the role description is parsed from the item's Tag and selIndex is
                    // 0. Both are set under initFlag so handlers that test the flag ignore the
                    // change.
                    if (cbi.Content.Equals(EUserRole.member.GetEnumDescription()))
                    {
                        convertToRole = EUserRole.member.ToString();
                        cXUser.isOwnerLogin = true;
                        initFlag = true;
                        cXUser.role = ((EUserRole)Enum.Parse(typeof(EUserRole), cbi.Tag.ToString())).GetEnumDescription();
                        cXUser.selIndex = 0;
                        initFlag = false;
                    }
                    else
                    {
                        // Remove: if RemoveUser fails, the combo is reset under initFlag, to index
                        // 1 when the row's role text equals the literal checked here and to index
                        // 2 otherwise.
                        if (cbi.Content.Equals(EUserRole.remove.GetEnumDescription()))
                        {
                            if (!await RemoveUser(cXUser))
                            {
                                initFlag = true;
                                if (cXUser.role.Equals("成员"))
                                {
                                    cbSearch.SelectedIndex = 1;
                                }
                                else
                                {
                                    cbSearch.SelectedIndex = 2;
                                }
                                initFlag = false;
                                return;
                            }
                            else
                            {
                                // On success txtSearch is cleared, and its TextChanged hides the
                                // result panel.
                                userList.Remove(cXUser);
                                txtSearch.Text = "";
                                return;
                            }
                        }

                        // Admin: isOwnerLogin follows _isOwner, and the role description and
                        // selIndex 1 are set under initFlag.
                        initFlag = true;
                        convertToRole = EUserRole.admin.ToString();
                        if (_isOwner)
                        {
                            cXUser.isOwnerLogin = true;
                        }
                        else
                        {
                            cXUser.isOwnerLogin = false;
                        }
                        cXUser.role = ((EUserRole)Enum.Parse(typeof(EUserRole), cbi.Tag.ToString())).GetEnumDescription();
                        cXUser.selIndex = 1;
                        initFlag = false;
                    }
                    // The server receives the enum name in convertToRole, not the description
                    // stored on the row.
                    ChangeRole(cXUser, convertToRole);
                }
                catch (Exception ex)
                {
                    // A failed update is logged with its stack trace against the document id.
                    SqliteUtil.Instance.InsertLog(ERelationType.doc, "邀请-更新用户角色错误：" + ex.StackTrace, pptId, EActionType.error);
                }
            }
        }

        /// <summary>
        /// 邀请新成员
        /// </summary>
        private async void AddUser()
        {
            // Adds the searched user with the role taken from the selected search-combo item's
            // Tag.
            var pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            //验证是否是重复添加
            if (!IsNewUser())
            {
                // A mobile number already in userList is rejected and the search text is cleared.
                MessageBox.Show("该用户已被添加。", "添加提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSearch.Text = "";
                return;
            }
            try
            {
                // Paired with EndAction on the success path below.
                PerformUtil.BeginAction(EPerform.inviteMember, pptId);
                // The Tag holds the role enum name that the server call expects.
                searchUser.role = ((ComboBoxItem)cbSearch.SelectedItem).Tag.ToString();
                CXResponse<pptUser> respAdd = await NetworkUtil.addDocMemberAsync(pptId, searchUser.id, searchUser.role);
                if (respAdd != null && respAdd.result != null)
                {
                    #region 添加成功更新人数
                    CXTipMessage tip = new CXTipMessage("添加成员：添加成功", EMessageType.success, 5000);
                    tip.Show();
                    // The new row uses the returned member-record id and userId. The avatar is
                    // downloaded again from the remote reference kept in searchUser.
                    CXUser cxUser = new CXUser();
                    cxUser.id = respAdd.result.id;
                    cxUser.userId = respAdd.result.userId;
                    string avatarPath = string.Format(CommonUtil.TempPath + "\\{0}", Guid.NewGuid().ToString("N") + ".jpg");
                    bool result = await NetworkTool.DownloadFileAsync(searchUser.avatar, avatarPath);
                    if (result == true)
                    {
                        cxUser.avatar = avatarPath;
                    }
                    cxUser.name = searchUser.name;
                    cxUser.wholeName = searchUser.name;
                    cxUser.isOwnerLogin = _isOwner;
                    cxUser.isOwner = false;
                    // The description is parsed from the enum name. selIndex is 0 for member and 1
                    // otherwise.
                    cxUser.role = ((EUserRole)Enum.Parse(typeof(EUserRole), searchUser.role)).GetEnumDescription();
                    if (cxUser.role.Equals(EUserRole.member.GetEnumDescription()))
                    {
                        cxUser.selIndex = 0;
                    }
                    else
                    {
                        cxUser.selIndex = 1;
                    }
                    cxUser.mobile = searchUser.mobile;
                    // The row is inserted at the top so the newest member appears first, and the
                    // same object is appended to the cache list.
                    userList.Insert(0, cxUser);
                    CommonUtil.DocDic[pptId].userList.Add(cxUser);
                    // Owners get item 3 of the search combo back for the newly added member.
                    if (_isOwner)
                    {
                        ((ComboBoxItem)cbSearch.Items[3]).Visibility = Visibility.Visible;
                    }
                    // The count label is rewritten, and the limit UI appears when the count now
                    // equals the limit.
                    lblMember.Text = "成员列表（" + userList.Count.ToString() + "/" + maxDocUserNum.ToString() + "）";
                    if (userList.Count == maxDocUserNum)
                    {
                        lblLimit.Visibility = Visibility.Visible;
                        if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.Personal))
                        {
                            btnPro.Visibility = Visibility.Visible;
                            btnPro1.Visibility = Visibility.Visible;
                        }
                        else if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.PersonalPro))
                        {
                            btnTeam.Visibility = Visibility.Visible;
                            btnTeam1.Visibility = Visibility.Visible;
                        }
                    }
                    #endregion
                    PerformUtil.EndAction(pptId, 0);
                }
                else
                {
                    // A notAllowed code is reported as the member limit. Any other failure gets a
                    // generic message.
                    if (respAdd.error.code.Equals("notAllowed"))
                    {
                        MessageBox.Show("成员数量已达上限。", "添加提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    MessageBox.Show("添加成员失败。", "添加提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // Errors during the add are logged with their stack trace.
                SqliteUtil.Instance.InsertLog(ERelationType.doc, "邀请-加载讨论信息错误：" + ex.StackTrace, pptId, EActionType.error);
            }
        }

        #endregion
        #region 二维码及链接

        /// <summary>
        /// 回到主界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hlQrCode_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-返回主界面按钮", pptBranchId, EActionType.click);
            #endregion
            // Reloads the limit, the members and the invite, because link changes may have
            // replaced _invite. It is not awaited, so the main panel appears before the reload
            // finishes.
            InitData();
            spQrCode.Visibility = Visibility.Hidden;
            spMain.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 选择有效期
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void cbValidDate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reopens the invite with the newly picked duration.
            var url = ConfigurationManager.AppSettings["RegisterUrl"];
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            var pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-更改邀请有效期下拉框", pptBranchId, EActionType.click);
            #endregion
            // InitValidDate sets SelectedIndex under initFlag, and those changes are ignored.
            if (initFlag)
                return;
            // The item's Tag holds the duration string, for example "24 hours".
            ComboBoxItem item = (ComboBoxItem)cbValidDate.SelectedValue;
            _invite.duration = item.Tag.ToString();
            // The current user's member-record id is sent with the unchanged role and the new
            // duration. A successful response replaces _invite, the expiry text, the link and the
            // QR image.
            var res = await NetworkUtil.openInviteAsync(userList.Where(p => p.userId.Equals(NetworkUtil.CurrentUser.id)).FirstOrDefault().id, _invite.role, _invite.duration);
            if (res != null && res.result != null)
            {
                #region 发送链接消息
                _invite = res.result;
                tbExpired.Text = _invite.expiredString;
                tbLinkTxt.Text = url + "invite/" + _invite.code + "?id=" + _invite.id;
                #endregion
                GenerateQrCode();
            }
        }

        /// <summary>
        /// 根据链接是否开启 做显示隐藏处理
        /// </summary>
        /// <param name="visible"></param>
        private void RefreshLinkVisiblity(bool visible = true)
        {
            // When false, the link text and the copy button are disabled.
            tbLinkTxt.IsEnabled = visible;
            btnCopyLink.IsEnabled = visible;
            // Children tagged "link" are collapsed rather than hidden, so they free their layout
            // space.
            foreach (FrameworkElement ce in gd.Children)
            {
                if (ce.Tag != null && ce.Tag.ToString().Equals("link"))
                {
                    if (visible)
                        ce.Visibility = Visibility.Visible;
                    else
                        ce.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 打开邀请链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void tbnLink_Checked(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-打开邀请链接", pptBranchId, EActionType.click);
            #endregion

            // Only a user click opens the invite. When RefreshLinkData or InitLinkData sets
            // IsChecked, initFlag is true and nothing is sent. OpenInvite is awaited so that
            // InitLinkData sees the new _invite.
            if (!initFlag)
            {
                await OpenInvite();
                InitLinkData();
                RefreshLinkVisiblity();
            }
        }

        /// <summary>
        /// 关闭邀请链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbnLink_Unchecked(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-关闭邀请链接", pptBranchId, EActionType.click);
            #endregion
            // Only a user click closes the invite on the server. The link elements are hidden in
            // either case, including when InitLinkData calls this method directly.
            if (!initFlag)
            {
                CloseInvite();
            }
            RefreshLinkVisiblity(false);
        }

        /// <summary>
        /// 初始化邀请链接
        /// </summary>
        private void InitLinkData()
        {
            // Sets the toggle, radios and duration combo from _invite under initFlag so that their
            // handlers do not call the server. A missing or disabled invite only hides the link
            // elements.
            initFlag = true;
            if (_invite == null || _invite.status.Equals("disabled"))
            {
                tbnLink_Unchecked(null, null);
            }
            else
            {
                tbnLink.IsChecked = true;
                InitRadio();
                InitValidDate();
                tbExpired.Text = _invite.expiredString;
            }
            initFlag = false;
        }

        /// <summary>
        /// 初始化角色单选按钮
        /// </summary>
        private void InitRadio()
        {
            // Each radio's Uid holds a role name. Any invite role that is not the member radio's
            // Uid selects the admin radio.
            if (rbMember.Uid.ToString().Equals(_invite.role))
            {
                rbMember.IsChecked = true;
            }
            else
            {
                rbAdmin.IsChecked = true;
            }
        }

        /// <summary>
        /// 初始化日期下拉框
        /// </summary>
        private void InitValidDate()
        {
            // Maps the duration to the combo: "1 hour" to 0, "24 hours" to 1, and any other value
            // to 2.
            if (_invite.duration.Equals("1 hour"))
            {
                cbValidDate.SelectedIndex = 0;
            }
            else if (_invite.duration.Equals("24 hours"))
            {
                cbValidDate.SelectedIndex = 1;
            }
            else
            {
                cbValidDate.SelectedIndex = 2;
            }
        }

        /// <summary>
        /// Open Invite
        /// </summary>
        /// <returns></returns>
        private async Task<bool> OpenInvite()
        {
            // Nothing is sent when the current user is not in userList, but the method still
            // returns true.
            var url = ConfigurationManager.AppSettings["RegisterUrl"];
            var pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            CXUser cXUser = userList.Where(p => p.userId.Equals(NetworkUtil.CurrentUser.id)).FirstOrDefault();
            if (cXUser != null)
            {
                string role;
                string expired;
                // Without an existing invite, the role comes from the radios and the duration from
                // the selected combo item's Tag, falling back to "7 days". With an invite, its own
                // role and duration are reused.
                if (_invite == null)
                {
                    if (rbAdmin.IsChecked == true)
                    {
                        role = rbAdmin.Uid.ToString();
                    }
                    else
                    {
                        role = rbMember.Uid.ToString();
                    }
                    ComboBoxItem itemExpired = (ComboBoxItem)cbValidDate.SelectedValue;
                    if (itemExpired != null)
                    {
                        expired = itemExpired.Tag.ToString();
                    }
                    else
                    {
                        expired = "7 days";
                    }
                }
                else
                {
                    role = _invite.role;
                    expired = _invite.duration;
                }
                // A successful response replaces _invite, the link text and the QR image. A
                // failure leaves them unchanged.
                var res = await NetworkUtil.openInviteAsync(cXUser.id, role, expired);
                if (res != null && res.result != null)
                {
                    #region 发送链接消息
                    _invite = res.result;
                    tbLinkTxt.Text = url + "invite/" + _invite.code + "?id=" + _invite.id;
                    #endregion
                    GenerateQrCode();
                }
            }
            return true;
        }

        /// <summary>
        /// Close Invite
        /// </summary>
        private async void CloseInvite()
        {
            // Sends the close request with the current user's member-record id. The response is
            // not inspected and _invite is not changed here.
            CXUser cXUser = userList.Where(p => p.userId.Equals(NetworkUtil.CurrentUser.id)).FirstOrDefault();
            if (cXUser != null)
            {
                var res = await NetworkUtil.closeInviteAsync(cXUser.id);
            }
        }

        /// <summary>
        /// 生成邀请码
        /// </summary>
        private void GenerateQrCode()
        {
            try
            {
                // An empty link text means no image is produced.
                if (string.IsNullOrEmpty(tbLinkTxt.Text))
                {
                    return;
                }
                // QrCodeUtil.Create receives the link text and the size argument 250.
                System.Drawing.Bitmap bitmap = QrCodeUtil.Create(tbLinkTxt.Text, 250);
                // The file name comes from DateTime.Now.ToFileTime, which counts 100-nanosecond
                // intervals, so separate calls write separate PNG files in the temp folder.
                var clickTime = DateTime.Now.ToFileTime().ToString();
                var tempPath = string.Format(CommonUtil.TempPath + "\\{0}" + ".png", clickTime);
                // The bitmap is saved before it is disposed, and the image is then loaded from the
                // saved file by absolute URI. Any failure leaves the previous image in place.
                bitmap.Save(tempPath, System.Drawing.Imaging.ImageFormat.Png);
                bitmap.Dispose();
                imgCode.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(tempPath, UriKind.Absolute));

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 成员邀请
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbMember_Checked(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-勾选成员单选按钮", pptBranchId, EActionType.click);
            #endregion
            // InitRadio checks the radio under initFlag, so those changes are ignored.
            if (initFlag)
                return;
            // _invite.role is updated locally before the server call, and RefreshInvite receives
            // the current user's member-record id.
            _invite.role = rbMember.Uid.ToString();
            CXUser cXUser = userList.Where(p => p.userId.Equals(NetworkUtil.CurrentUser.id)).FirstOrDefault();
            RefreshInvite(cXUser.id, _invite.role, _invite.duration);
        }

        /// <summary>
        /// 成员管理员邀请
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbAdmin_Checked(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-勾选管理员单选按钮", pptBranchId, EActionType.click);
            #endregion
            if (initFlag)
                return;
            // Same as rbMember_Checked, but with the admin radio's Uid as the role.
            _invite.role = rbAdmin.Uid.ToString();
            CXUser cXUser = userList.Where(p => p.userId.Equals(NetworkUtil.CurrentUser.id)).FirstOrDefault();
            RefreshInvite(cXUser.id, _invite.role, _invite.duration);
        }

        /// <summary>
        /// 刷新邀请信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="role"></param>
        /// <param name="duration"></param>
        private async void RefreshInvite(string userId, string role, string duration)
        {
            // The userId parameter receives the member-record id passed by the radio handlers. On
            // failure it returns with the link and QR image unchanged.
            var pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            var url = ConfigurationManager.AppSettings["RegisterUrl"];
            CXResponse<CXInvite> res = await NetworkUtil.openInviteAsync(userId, role, duration);
            if (res == null || res.result == null)
            {
                return;
            }
            // A successful response replaces _invite, the link text and the QR image.
            _invite = res.result;
            tbLinkTxt.Text = url + "invite/" + _invite.code + "?id=" + _invite.id;
            GenerateQrCode();
        }

        /// <summary>
        /// 复制邀请链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopyLink_Click(object sender, RoutedEventArgs e)
        {
            #region Log
            string pptBranchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-复制链接按钮", pptBranchId, EActionType.click);
            #endregion
            // Copies the current link text, even if the link is disabled, then shows a success tip
            // owned by PPTApp.Instance.
            Clipboard.SetDataObject(tbLinkTxt.Text);
            CXTipMessage tip = new CXTipMessage("复制成功。", EMessageType.success, 5000);
            tip.Show(PPTApp.Instance);
        }

        #endregion

        #region 专业版 or 教育版
        /// <summary>
        /// 升级 专业版
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPro_Click(object sender, RoutedEventArgs e)
        {
            // Opens the pricing target for "professional" through UserUtil, then closes the host
            // window.
            UserUtil.GotoPrice("professional");
            parent.Close();
        }

        private void btnTeam_Click(object sender, RoutedEventArgs e)
        {
            // Opens the pricing target for "team", then closes the host window.
            UserUtil.GotoPrice("team");
            parent.Close();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the CXPriceUrl setting with "pricing/" appended to Process.Start.
            Process.Start(ConfigurationManager.AppSettings["CXPriceUrl"] + "pricing/");
        }
        #endregion

        #region  Mouse Drag
        /// <summary>
        /// 可拖动界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button pressed on the control starts moving the host window through
            // CommonUtil.MoveForm.
            CommonUtil.MoveForm(parent);
        }
        #endregion
    }
}

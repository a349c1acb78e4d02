/*
 * Ribbon click handlers for three like toggles, a notice pane toggle and an invite button on a
 * presentation. Every handler first requires a login: it shows the modal LoginForm and, on
 * success, enables the menus and shows mnuMyCX, while on failure it unchecks the sending toggle
 * and stops. Every handler then stops if NeedForceUpdate returns true. The like toggles add or
 * remove the button's Tag as a user like and then call RefreshAssignUser. The notice and invite
 * handlers work on panes kept in per-window dictionaries and on role-based enabling of ribbon
 * controls.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using CaldaVel.Entity;
using CaldaVel.View;
using CaldaVel.Utils;
using CaldaVel.View.Invite;
using CaldaVel.View.CXMessage;
using CaldaVel.View.Login;
using CaldaVel.View.SuperDoc;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using System.Net.NetworkInformation;

namespace CaldaVel
{
    public partial class CXMenu
    {
        private async void tbWa_Click(object sender, RibbonControlEventArgs e)
        {
            if (!UserUtil.IsLogin)
            {

                LoginForm login = new LoginForm();
                login.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    ChangeMenuEable(true);
                    mnuMyCX.Visible = true;
                }
                else
                {
                    ((RibbonToggleButton)sender).Checked = false;
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }

            // IsValidPPT is awaited only after login and the update check have passed, so an
            // invalid document never reaches AddUserLike or DelUserLike.
            if (await IsValidPPT())
            {

                // The companion button btnWa is shown only while its toggle is checked.
                btnWa.Visible = tbWa.Checked;
                if (tbWa.Checked)
                {
                    // ClearLikeStatus runs before AddUserLike, so this button's Tag is recorded
                    // only after the reset.
                    ClearLikeStatus();
                    AddUserLike(tbWa.Tag.ToString());
                }
                else
                {
                    DelUserLike(tbWa.Tag.ToString());
                }

                // RefreshAssignUser is awaited after both the add and the remove branch, so the
                // assigned-user display is refreshed either way.
                await this.RefreshAssignUser();
            }
            else
            {
                // When the document is not valid, the toggle is unchecked again, so the ribbon
                // does not show a like that was never recorded.
                tbWa.Checked = false;
            }
        }

        /// <summary>
        /// Follows the same flow as tbWa_Click, using tbZha, btnZha and tbZha.Tag.
        /// </summary>
        private async void tbZha_Click(object sender, RibbonControlEventArgs e)
        {
            if (!UserUtil.IsLogin)
            {

                LoginForm login = new LoginForm();
                login.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    ChangeMenuEable(true);
                    mnuMyCX.Visible = true;
                }
                else
                {
                    ((RibbonToggleButton)sender).Checked = false;
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }

            if (await IsValidPPT())
            {

                btnZha.Visible = tbZha.Checked;
                if (tbZha.Checked)
                {
                    ClearLikeStatus();
                    AddUserLike(tbZha.Tag.ToString());

                }
                else
                {
                    DelUserLike(tbZha.Tag.ToString());
                }

                await this.RefreshAssignUser();
            }
            else
            {
                tbZha.Checked = false;
            }
        }

        /// <summary>
        /// Follows the same flow as tbWa_Click, using tbBang, btnBang and tbBang.Tag.
        /// </summary>
        private async void tbBang_Click(object sender, RibbonControlEventArgs e)
        {
            if (!UserUtil.IsLogin)
            {

                LoginForm login = new LoginForm();
                login.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    ChangeMenuEable(true);
                    mnuMyCX.Visible = true;
                }
                else
                {
                    ((RibbonToggleButton)sender).Checked = false;
                    return;
                }
            }
            if (NeedForceUpdate())
            {
                return;
            }
            if (await IsValidPPT())
            {

                btnBang.Visible = tbBang.Checked;
                if (tbBang.Checked)
                {
                    ClearLikeStatus();
                    AddUserLike(tbBang.Tag.ToString());
                }
                else
                {
                    DelUserLike(tbBang.Tag.ToString());
                }

                await this.RefreshAssignUser();
            }
            else
            {
                tbBang.Checked = false;
            }
        }

        private async void btnNotice_Click(object sender, RibbonControlEventArgs e)
        {
            if (!UserUtil.IsLogin)
            {
                LoginForm login = new LoginForm();
                login.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    ChangeMenuEable(true);
                    mnuMyCX.Visible = true;
                }
                else
                {
                    ((RibbonToggleButton)sender).Checked = false;
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }

            // Before the notice pane is handled, the version, chat, super-doc and collaboration
            // panes are hidden and their window-handle maps are emptied.
            this.InvisiblPane(VersionPane);
            HwndVersionPaneDic.Clear();
            this.InvisiblPane(ChatPane);
            HwndChatPaneDic.Clear();
            this.InvisiblPane(SuperDocPane);
            HwndSuperDocPaneDic.Clear();
            this.InvisiblPane(CollaPane);
            HwndCollaPaneDic.Clear();

            // The active window's HWND selects which window's notice pane RefreshNoticePane
            // prepares.
            int currHWND = PPTApp.App.ActiveWindow.HWND;

            if (btnNotice.Checked)
            {
                RefreshNoticePane(currHWND);
                this.NoticePane.Visible = btnNotice.Checked;
                // If the pane did not end up visible, the notice map is cleared so no stale window
                // entries remain.
                if (!NoticePane.Visible)
                {
                    HwndNoticePaneDic.Clear();
                }
                // 填充提醒数据
                InitNotice();
            }
            else
            {
                // Unchecking hides the notice pane in every window recorded in the map, and only
                // then empties the map.
                foreach (int hwndEach in HwndNoticePaneDic.Keys)
                {
                    HwndNoticePaneDic[hwndEach].Visible = false;
                }
                HwndNoticePaneDic.Clear();
            }
        }


        private async void tbMyInvite_Click(object sender, RibbonControlEventArgs e)
        {
            // role starts as none and is set only after the invite dialog has closed.
            EUserRole role = EUserRole.none;
            // Any exception raised in this flow is caught and discarded, so the user sees no error
            // from this handler.
            try
            {
                if (!UserUtil.IsLogin)
                {
                    LoginForm login = new LoginForm();
                    login.ShowDialog();
                    if (UserUtil.IsLogin)
                    {
                        ChangeMenuEable(true);
                        mnuMyCX.Visible = true;
                    }
                    else
                    {
                        ((RibbonToggleButton)sender).Checked = false;
                        return;
                    }
                }
                if (NeedForceUpdate())
                {
                    return;
                }

                // This branch covers a presentation that IsCXPresention already accepts, so the
                // invite dialog opens directly.
                if (PPTUtil.IsCXPresention(null))
                {
                    InviteForm inviteForm = new InviteForm();
                    inviteForm.ShowDialog(PPTApp.Instance);

                    // The role is read after the dialog closes, and the ribbon controls below are
                    // enabled from that result.
                    role = await PPTUtil.GetUserRole(NetworkUtil.CurrentUser.id);

                    await this.RefreshAssignUser();
                    // Admin and owner enable both controls, and editer enables only mnuTeamworker.
                    // Any other role disables mnuTeamworker and leaves btnInvite.Enabled as it
                    // was.
                    if (role == EUserRole.admin
                        || role == EUserRole.owner)
                    {
                        btnInvite.Enabled = true;
                        mnuTeamworker.Enabled = true;
                    }
                    else if (role == EUserRole.editer)
                    {
                        btnInvite.Enabled = false;
                        mnuTeamworker.Enabled = true;
                    }
                    else 
                    {
                        mnuTeamworker.Enabled = false;
                    }

                    // The member list is refreshed last, after the role-based enabling.
                    await CaldaVel.Utils.NetworkUtil.RefreshMemberList();
                }
                else
                {
                    // For any other presentation, the user is first asked to upload it before
                    // collaboration can begin, and choosing Cancel ends the handler.
                    CXMessage message = new CXMessage(EMessageType.info, "上传文稿", "将当前文稿上传到彩漩后开始协作。", true, "确定", 0, "取消");

                    if (message.ShowDialog() == DialogResult.Cancel)
                    {
                        return;
                    }

                    // The result of NeedUpdateToCX is stored in the _isValidDoc field, and the
                    // invite flow continues only when it is true.
                    _isValidDoc = await NeedUpdateToCX();
                    if (_isValidDoc)
                    {
                        // RefreshAssignUser is called both before the dialog opens and after the
                        // role is read, so the display reflects the newly uploaded document and
                        // any membership change from the dialog.
                        await this.RefreshAssignUser();
                        InviteForm inviteForm = new InviteForm();
                        inviteForm.ShowDialog(PPTApp.Instance);

                        role = await PPTUtil.GetUserRole(NetworkUtil.CurrentUser.id);

                        await this.RefreshAssignUser();
                        if (role == EUserRole.admin
                            || role == EUserRole.owner)
                        {
                            btnInvite.Enabled = true;
                            mnuTeamworker.Enabled = true;
                        }
                        else if (role == EUserRole.editer)
                        {
                            btnInvite.Enabled = false;
                            mnuTeamworker.Enabled = true;
                        }
                        else
                        {
                            mnuTeamworker.Enabled = false;
                        }

                        await CaldaVel.Utils.NetworkUtil.RefreshMemberList();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

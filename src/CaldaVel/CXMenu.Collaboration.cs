/*
 * Ribbon logic for collaboration: it refreshes the to-do, notice and update buttons from network
 * calls and shared counters, and enables invite and assign by the user's role. It rebuilds the
 * assign menu with one toggle button per presentation member, each with a cropped avatar. It also
 * toggles the collaboration and SuperDoc task panes. Before either pane opens, the user must be
 * logged in and not blocked by a forced update. Opening one pane hides the other panes and clears
 * their window-handle dictionaries, so only one of them stays registered.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View;
using CaldaVel.View.CXMessage;
using CaldaVel.View.Login;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools.Ribbon;
using SocketIOClient;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Interop;
using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;
using Image = System.Drawing.Image;
using WPFWindow = System.Windows.Window;

namespace CaldaVel
{
	public partial class CXMenu
	{
        #region Constructor
        /// <summary>
        /// Only the version and chat pane dictionaries are created here; the collaboration, notice
        /// and SuperDoc dictionaries are set up elsewhere in the class.
        /// </summary>
        static CXMenu()
        {
            HwndVersionPaneDic = new Dictionary<string, CustomTaskPane>();
            HwndChatPaneDic = new Dictionary<string, CustomTaskPane>();
        }
        #endregion

        #region 按钮消息

        /// <summary>
        /// 更新协作按钮消息 
        /// </summary>
        private async void SetCollaBtnMsg()
        {
            string pptid = null;
            string branchId = null;
            try
            {
                branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
                pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                if (string.IsNullOrEmpty(branchId))
                {
                    btnColla.Label = "待办\n";
                    return;
                }

                // This result only decides whether the label changes; the number shown comes from
                // CommonUtil.CollaCnt, so CollaCnt = 3 gives "待办(3)\n".
                var res = await NetworkUtil.getBranchSlides(pptid, branchId, 0, 100);
                if (res != null && res.result != null)
                {
                    if (CommonUtil.CollaCnt > 0)
                    {
                        btnColla.Label = $"待办({CommonUtil.CollaCnt})\n";
                    }
                    else
                    {
                        btnColla.Label = "待办\n";
                    }
                }
            }
            catch (Exception)
            {
                btnColla.Label = "待办\n";
            }
        }

        /// <summary>
        /// 更新通知按钮消息
        /// </summary>
        private async void SetNoticeBtnMsg()
        {
            // Like the to-do button, the count shown comes from CommonUtil.UnreadNoticeCnt rather
            // than from res.
            var res = await NetworkUtil.getUserNoticeAsync(0, "&status=unread", "important", null);
            if (res != null && res.result != null)
            {
                if (CommonUtil.UnreadNoticeCnt > 0)
                {
                    btnNotice.Image = Properties.Resources.notice1;
                    btnNotice.Label = $"通知({CommonUtil.UnreadNoticeCnt})\n";
                }
                else
                {
                    btnNotice.Image = Properties.Resources.notice;
                    btnNotice.Label = "通知\n";
                }
            }
        }

        /// <summary>
        /// 更新升级按钮消息
        /// </summary>
        private async void SetUpdateBtnMsg()
        {
            // The button is only marked when an update is found; it is never reset back here.
            if (await CommonUtil.NeedUpdate(true))
            {
                btnUpdate.Image = Properties.Resources.update1;
                btnUpdate.SuperTip = $"发现新版本：彩漩  {ThisAddIn.UpdateInfo.latestVersion}，点击查看";
                btnUpdate.ScreenTip = "发现新版本";
            }
        }

        /// <summary>
        /// 按用户角色启用邀请与指派
        /// </summary>
        private async void RefreshInviteStatus()
        {
            EUserRole role = EUserRole.none;
            // A presentation that is not a CX presentation gets invite enabled and assign
            // disabled, the same as an unknown role.
            if (!PPTUtil.IsCXPresention(PPTApp.App.ActivePresentation))
            {
                btnInvite.Enabled = true;
                mnuTeamworker.Enabled = false;
                return;
            }

            // With no current user, both controls keep whatever state they already had.
            if (NetworkUtil.CurrentUser == null) return;

            role = await PPTUtil.GetUserRole(NetworkUtil.CurrentUser.id, "");
            if (role == EUserRole.admin || role == EUserRole.owner)
            {
                btnInvite.Enabled = true;
                mnuTeamworker.Enabled = true;
            }
            else if (role == EUserRole.member)
            {
                btnInvite.Enabled = false;
                mnuTeamworker.Enabled = true;
            }
            else
            {
                btnInvite.Enabled = true;
                mnuTeamworker.Enabled = false;
            }
        }

        #endregion

        #region 指派

		/// <summary>
		/// 设置每个分支任务的办理人
		/// </summary>
		private async Task<bool> RefreshAssignUser(string pptid = "")
        {
			// 清空数据
			if (string.IsNullOrEmpty(pptid))
            {
				pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
			}

			// 获取需要重绘的item 刷新指派请求
			List<RibbonToggleButton> assignList = new List<RibbonToggleButton>();

			#region 移除
			// The loop walks backwards so RemoveAt does not shift indices it has yet to visit; it
			// stops at 1, so item 0 and items tagged "F" always survive.
			for (int j = this.mnuTeamworker.Items.Count - 1; j >= 1; j--)
            {
                if (this.mnuTeamworker.Items[j].Tag == null || !this.mnuTeamworker.Items[j].Tag.ToString().Equals("F"))
                {
					this.mnuTeamworker.Items.RemoveAt(j);
				}
            }

			// Without a presentation id, the menu is reset and disabled, and false is returned;
			// every other path returns true, even when the member fetch fails.
			if (string.IsNullOrEmpty(pptid))
            {
				this.mnuTeamworker.Image = Properties.Resources.assign;
				this.mnuTeamworker.Label = "指派\n";
				this.mnuTeamworker.Enabled = false;
				this.mnuTeamworker.Tag = null;
				return false;
			}

			this.mnuTeamworker.Enabled = true;
			#endregion
			var res = await NetworkUtil.getPPTMember(pptid);
			if (res != null && res.result != null)
			{
				mnuTeamworker.Enabled = true;
				for (int i = 0; i < res.result.Length; ++i)
				{
					var member = res.result[i];
					RibbonToggleButton tb = this.Factory.CreateRibbonToggleButton();
					#region 绘制
					tb.Click += tbAssignUser_Click;

					// Each avatar goes to its own GUID-named file in the temp folder, so repeated
					// refreshes never overwrite an earlier file.
					string avatar = string.Format(@"{0}\{1}", CommonUtil.TempPath, String.Concat(Guid.NewGuid().ToString("N"), ".jpg"));
					await NetworkTool.DownloadFileAsync(member.user.avatar, avatar);

					Image image = Bitmap.FromFile(avatar);
					image = GraphicsUtil.CutEllipse(image, new Rectangle(0, 0, image.Width, image.Height), new Size(image.Width, image.Height));//保持原始大小
					tb.Image = image;
					tb.Label = member.user.name;
					// The name "CX" plus the user id is the key used by the duplicate check below.
					tb.Name = "CX" + member.userId.ToString();
					#endregion

					tb.ShowImage = true;
					//memo: 分支任务，子任务设置办理人
					if (!this.mnuTeamworker.Items.Where(p => p.Name.Equals(tb.Name)).FirstOrDefault()?.Name?.Equals(tb.Name) ?? true)
					{
						this.mnuTeamworker.Items.Add(tb);
					}

				}
			}
            else
            {
                mnuTeamworker.Enabled = false;
            }
			return true;
        }
        #endregion

        #region 协作

		private async void ToggleCollaPane(object sender)
		{
			if (!UserUtil.IsLogin)
			{
				// 这是强制登录
				LoginForm lf = new LoginForm();
				// The login form is modal, so IsLogin is checked again only after it closes.
				lf.ShowDialog();

				// 登录成功则启用菜单 // 加载完成自动登录 忽略

				if (UserUtil.IsLogin)
				{
					// 启用菜单部分
					ChangeMenuEable(true);

					mnuMyCX.Visible = true;
				}
				else
				{
					((RibbonToggleButton)sender).Checked = false;
					return;
				}
			}

			// The same login and forced-update gate is repeated in ToggleSuperDocPane.
			if (NeedForceUpdate()) { return; }

			if (!PPTUtil.IsCXPresention(null))
			{
				// A presentation that is not a CX presentation must be uploaded first; cancelling,
				// or a failed upload, unchecks the button and leaves the panes untouched.
				CaldaVel.View.CXMessage.CXMessage msg = new CaldaVel.View.CXMessage.CXMessage(EMessageType.info, "上传文稿", "将当前文稿上传到彩漩后开始协作。", true, "确定", 0, "取消");
				if (msg.ShowDialog() == DialogResult.Cancel)
				{
					btnColla.Checked = false;
					return;
				}

				bool isValid = await NeedUpdateToCX();
				_isValidDoc = isValid;
				if (!isValid)
				{
					btnColla.Checked = false;
					return;
				}

				// After a successful upload, the assign menu is rebuilt for the newly uploaded
				// presentation.
				await RefreshAssignUser("");
			}

			// The other panes are hidden and their dictionaries cleared, so they are recreated the
			// next time they open.
			InitColla();
			InvisiblPane(VersionPane);
			HwndVersionPaneDic.Clear();
			InvisiblPane(ChatPane);
			HwndChatPaneDic.Clear();
			InvisiblPane(NoticePane);
			HwndNoticePaneDic.Clear();
			InvisiblPane(SuperDocPane);
			HwndSuperDocPaneDic.Clear();

			// The pane is refreshed for the active window's handle, which is the key type used by
			// HwndCollaPaneDic.
			int currHwnd = PPTApp.App.ActiveWindow.HWND;
			if (btnColla.Checked)
			{
				RefreshCollaPane(currHwnd);
				CollaPane.Visible = btnColla.Checked;
				if (!CollaPane.Visible)
				{
					HwndCollaPaneDic.Clear();
				}
			}
			else
			{
				// When unchecked, the pane of every window is hidden before the dictionary is
				// emptied.
				foreach (int key in HwndCollaPaneDic.Keys)
				{
					HwndCollaPaneDic[key].Visible = false;
				}
				HwndCollaPaneDic.Clear();
			}
		}
        #endregion

        #region SuperDoc

		/// <summary>
		/// Mirrors ToggleCollaPane, but with no upload step; here CollaPane is among the panes
		/// hidden instead of SuperDocPane.
		/// </summary>
		private async void ToggleSuperDocPane(object sender)
		{
			if (!UserUtil.IsLogin)
			{
				// 这是强制登录
				LoginForm lf = new LoginForm();
				lf.ShowDialog();

				// 登录成功则启用菜单 // 加载完成自动登录 忽略

				if (UserUtil.IsLogin)
				{
					// 启用菜单部分
					ChangeMenuEable(true);

					mnuMyCX.Visible = true;
				}
				else
				{
					((RibbonToggleButton)sender).Checked = false;
					return;
				}
			}

			if (NeedForceUpdate()) { return; }

			InvisiblPane(VersionPane);
			HwndVersionPaneDic.Clear();
			InvisiblPane(ChatPane);
			HwndChatPaneDic.Clear();
			InvisiblPane(NoticePane);
			HwndNoticePaneDic.Clear();
			InvisiblPane(CollaPane);
			HwndCollaPaneDic.Clear();

			int currHwnd = PPTApp.App.ActiveWindow.HWND;
			if (btnSuperDoc.Checked)
			{
				// Visibility follows btnSuperDoc.Checked; if it ends up hidden, the per-window
				// entries are dropped.
				RefreshSuperDocPane(currHwnd);
				SuperDocPane.Visible = btnSuperDoc.Checked;
				if (!SuperDocPane.Visible)
				{
					HwndSuperDocPaneDic.Clear();
				}
			}
			else
			{
				foreach (int key in HwndSuperDocPaneDic.Keys)
				{
					HwndSuperDocPaneDic[key].Visible = false;
				}
				HwndSuperDocPaneDic.Clear();
			}
		}
        #endregion
    }
}

/*
 * Ribbon callbacks for a PowerPoint add-in: five per-slide reaction toggles, four slide workflow
 * statuses, and login, logout and personal-center buttons. Each reaction kind has a checked flag
 * and a visible flag. RefreshButtonStatus and the remove buttons set these flags, then
 * RefreshControl is called for the affected control id. Most actions pass the same gates in order:
 * a login dialog when logged out, then NeedForceUpdate, then IsValidPPT. Only after those gates
 * are server calls made for the selected slides. Status changes also snapshot the selection,
 * upload slides that have no version tag, send the status per slide and refresh the cached
 * document entry.
 */
using CaldaVel.Utils;
using HandyControl.Controls;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using NAudio.Utils;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using SocketIOClient;
using System.Data.SQLite;
using System.Windows.Forms.Integration;
using Microsoft.Web.WebView2.Core.Raw;
using System.Text.Json;
using CaldaVel.View.Search;
using static System.Windows.Forms.LinkLabel;
using System.IO.Compression;
using System.Windows.Documents;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using Button = System.Windows.Controls.Button;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Task = System.Threading.Tasks.Task;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Timers;
using CaldaVel.View.CXMessage;
using CaldaVel.View.Login;
using CaldaVel.Entity;
using CaldaVel.Properties;
using ZXing.Aztec;
using OperatingSystem = System.OperatingSystem;
using System.Xaml.Permissions;
using System.Configuration;
using static System.Net.Mime.MediaTypeNames;
using static System.Net.WebRequestMethods;
using File = System.IO.File;
using Convert = System.Convert;
using Path = System.IO.Path;

namespace CaldaVel
{
    public partial class CXRibbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        #region 按赞踩逻辑
        /// <summary>
        /// Maps a reaction value to its pair of fields and sets both. A value matching none of the
        /// five constants changes nothing, and a null likeValue throws because Equals is called on
        /// it.
        /// </summary>
        private void RefreshButtonStatus(bool tbChecked, bool btnVisible, string likeValue)
        {
            if (likeValue.Equals(ConstUtil.Good))
            {
                _zanChecked = tbChecked;
                _zanVisible = btnVisible;
            }
            else if (likeValue.Equals(ConstUtil.Applause))
            {
                _bangChecked = tbChecked;
                _bangVisible = btnVisible;
            }
            else if (likeValue.Equals(ConstUtil.Celebrate))
            {
                _zhaChecked = tbChecked;
                _zhaVisible = btnVisible;
            }
            else if (likeValue.Equals(ConstUtil.Like))
            {
                _waChecked = tbChecked;
                _waVisible = btnVisible;
            }
            else if (likeValue.Equals(ConstUtil.Thinking))
            {
                _yiChecked = tbChecked;
                _yiVisible = btnVisible;
            }
        }

        /// <summary>
        /// Handles a reaction toggle: value is the toggle's new state, tb is the toggle's control
        /// id and btn is the companion button's id. If login is cancelled or the deck is not valid,
        /// the toggle is forced back to unchecked and only tb is refreshed. If NeedForceUpdate is
        /// true, it returns without touching any flags.
        /// </summary>
        private async void ChangePositionStatus(bool value, string tb, string btn, string likeValue)
        {
            bool tbChecked = false;
            bool btnVisible = false;
            List<Slide> slideList = new List<Slide>();
            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    //登录后续逻辑
                    InitLoginInfo();
                }
                else
                {
                    // btnVisible is still false here, so a cancelled login both unchecks and hides
                    // this reaction.
                    tbChecked = false;
                    RefreshButtonStatus(tbChecked, btnVisible, likeValue);
                    RefreshControl(tb);
                    return;
                }
            }

            // This return leaves the toggle in whatever state the ribbon gave it, because no flag
            // is reset and nothing is refreshed.
            if (NeedForceUpdate())
            {
                return;
            }

            if (await IsValidPPT())
            {
                // New slides are uploaded before any reaction is sent, because DelUserLike and
                // AddUserLike skip slides whose id lookup returns empty.
                await PPTUtil.UploadNewSlides();
                btnVisible = value;
                tbChecked = value;
                RefreshButtonStatus(tbChecked, btnVisible, likeValue);
                RefreshControl(btn);
                // Checking clears first, then adds. For example, with three slides selected and
                // Good checked, ClearLikeStatus sends a delete for each of the five kinds on each
                // slide that has an id, then Good is added to each of them. With one slide
                // selected, the clear step does nothing and only the add is sent.
                if (tbChecked)
                {
                    ClearLikeStatus();
                    AddUserLike(likeValue);
                }
                else
                {
                    DelUserLike(likeValue);
                }
                // Runs after the reaction calls are started, not after they finish, since those
                // calls are not awaited.
                await RefreshAssignUser("");
            }
            else
            {
                tbChecked = false;
                RefreshButtonStatus(tbChecked, btnVisible, likeValue);
                RefreshControl(tb);
            }
        }

        /// <summary>
        /// Returns true at once for a deck PPTUtil already recognises. Otherwise it shows an upload
        /// prompt: Cancel or Ignore gives false, and any other result gives whatever
        /// NeedUpdateToCX(true) returns.
        /// </summary>
        private async Task<bool> IsValidPPT()
        {
            var isValid = false;
            if (!PPTUtil.IsCXPresention())
            {
                CXMessage message = new CXMessage(EMessageType.info, "上传文稿", "请将文稿上传至彩漩后继续操作。", true, "确定");
                var res = message.ShowDialog();
                if (res == System.Windows.Forms.DialogResult.Cancel || res == System.Windows.Forms.DialogResult.Ignore)
                {
                    return false;
                }
                else
                {
                    isValid = await NeedUpdateToCX(true);
                    if (!isValid)
                    {
                        return false;
                    }
                }
            }
            else
            {
                isValid = true;
            }
            return isValid;
        }

        /// <summary>
        /// Removes all five reaction kinds from the selected slides, but only when more than one
        /// slide is selected. With no slide selected, or exactly one, it does nothing, so a single
        /// slide can keep several reactions.
        /// </summary>
        private void ClearLikeStatus()
        {
            if (!CommonUtil.IsSlideSelected())
            {
                return;
            }
            if (Entity.PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
            {
                //多选的时候要清空
                DelUserLike(ConstUtil.Good);
                DelUserLike(ConstUtil.Applause);
                DelUserLike(ConstUtil.Celebrate);
                DelUserLike(ConstUtil.Like);
                DelUserLike(ConstUtil.Thinking);
            }
        }

        /// <summary>
        /// Sends a delete for one reaction kind for every slide in the current selection. Slides
        /// whose id lookup returns an empty string are skipped. Each network call is started
        /// without being awaited, so the loop moves on at once.
        /// </summary>
        private void DelUserLike(string likeValue)
        {
            string slideId = "";
            foreach (Slide slide in Entity.PPTApp.App.ActiveWindow.Selection.SlideRange)
            {
                slideId = PPTUtil.GetSlideIdByVerId(slide);

                if (!string.IsNullOrEmpty(slideId))
                {
                    NetworkUtil.delUserLikeAsync(slideId, likeValue);
                }
            }
        }

        /// <summary>
        /// Mirrors DelUserLike: one add per selected slide that has an id. The calls are not
        /// awaited, and the selection is read at call time.
        /// </summary>
        private void AddUserLike(string likeValue)
        {
            string slideId = "";
            foreach (Slide slide in Entity.PPTApp.App.ActiveWindow.Selection.SlideRange)
            {
                slideId = PPTUtil.GetSlideIdByVerId(slide);

                if (!string.IsNullOrEmpty(slideId))
                {
                    NetworkUtil.addUserLikeAsync(slideId, likeValue);
                }
            }

        }

        /// <summary>
        /// Remove button for the Thinking reaction. After the login and force-update gates, it
        /// hides the button, unchecks the toggle and deletes the reaction from the selected slides.
        /// Unlike ChangePositionStatus, it does not check IsValidPPT or upload slides first.
        /// </summary>
        public void btnYi_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    //登录后续逻辑
                    InitLoginInfo();
                }
                else
                {
                    // A cancelled login returns here without changing the flags, so the button
                    // stays as it was.
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }
            _yiVisible = false;
            RefreshControl(ConstUtil.YiButton);

            _yiChecked = false;
            RefreshControl(ConstUtil.YiToggleButton);
            DelUserLike(ConstUtil.Thinking);
        }
        /// <summary>
        /// Same sequence as btnYi_Click, for the Applause reaction and its button and toggle ids.
        /// </summary>
        public void btnBang_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    //登录后续逻辑
                    InitLoginInfo();
                }
                else
                {
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }

            _bangVisible = false;
            RefreshControl(ConstUtil.BangButton);

            _bangChecked = false;
            RefreshControl(ConstUtil.BangToggleButton);
            DelUserLike(ConstUtil.Applause);
        }
        /// <summary>
        /// Same sequence as btnYi_Click, for the Celebrate reaction.
        /// </summary>
        public void btnZha_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    //登录后续逻辑
                    InitLoginInfo();
                }
                else
                {
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }
            _zhaVisible = false;
            RefreshControl(ConstUtil.ZhaButton);

            _zhaChecked = false;
            RefreshControl(ConstUtil.ZhaToggleButton);
            DelUserLike(ConstUtil.Celebrate);
        }
        /// <summary>
        /// Same sequence as btnYi_Click, for the Like reaction.
        /// </summary>
        public void btnWa_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    //登录后续逻辑
                    InitLoginInfo();
                }
                else
                {
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }
            _waVisible = false;
            RefreshControl(ConstUtil.WaButton);

            _waChecked = false;
            RefreshControl(ConstUtil.WaToggleButton);
            DelUserLike(ConstUtil.Like);
        }
        /// <summary>
        /// Same sequence as btnYi_Click, for the Good reaction. This is the only remove handler
        /// that also unchecks its toggle when login is cancelled.
        /// </summary>
        public void btnZan_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    //登录后续逻辑
                    InitLoginInfo();
                }
                else
                {
                    _zanChecked = false;
                    RefreshControl(ConstUtil.ZanToggleButton);
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }
            _zanVisible = false;
            RefreshControl(ConstUtil.ZanButton);
            _zanChecked = false;
            RefreshControl(ConstUtil.ZanToggleButton);
            DelUserLike(ConstUtil.Good);
        }

        #endregion

        /// <summary>
        /// Status menu item for "none". The click is logged against the deck's branch tag before
        /// anything else, so it is recorded even when ChangeStatus later rejects it. ResetStatus
        /// runs before the CheckString suffix is appended to this item's field.
        /// </summary>
        public void tbWzt_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var branchId = Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-无状态", branchId, EActionType.click);
            ResetStatus();
            _wzt += ConstUtil.CheckString;
            ChangeStatus(ConstUtil.WztButton, "无状态\n", Properties.Resources.status, ESlideStatus.none);
        }

        public void tbDcl_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var branchId = Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-待处理", branchId, EActionType.click);
            ResetStatus();
            _dcl += ConstUtil.CheckString;
            ChangeStatus(ConstUtil.DclButton, "待处理\n", Properties.Resources.todo, ESlideStatus.todo);
        }
        /// <summary>
        /// Status menu item for "doing". It follows the same sequence as tbWzt_Click.
        /// </summary>
        public void tbJxz_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var branchId = Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-进行中", branchId, EActionType.click);
            ResetStatus();
            _jxz += ConstUtil.CheckString;
            ChangeStatus(ConstUtil.JxzButton, "进行中\n", Properties.Resources.doing, ESlideStatus.doing);
        }
        /// <summary>
        /// Status menu item for "done". It follows the same sequence as tbWzt_Click.
        /// </summary>
        public void tbYwc_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var branchId = Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "彩漩菜单-已完成", branchId, EActionType.click);
            ResetStatus();
            _ywc += ConstUtil.CheckString;
            ChangeStatus(ConstUtil.YwcButton, "已完成\n", Properties.Resources.done, ESlideStatus.done);
        }

        /// <summary>
        /// Applies a status to all selected slides. The gates run in this order: slide selected,
        /// internet, login, force update, document upgrading, space message, valid deck, and
        /// confirmation when more than one slide is selected. Any failed gate returns before the
        /// status label, the image or the server are changed.
        /// </summary>
        private async void ChangeStatus(string btn, string label, System.Drawing.Image image, ESlideStatus status)
        {
            // value and pptid are read before any gate runs. pptid is used later as the key into
            // CommonUtil.DocDic.
            string value = _statusLabel;
            var pptid = Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            if (!CommonUtil.IsSlideSelected())
            {
                return;
            }

            UserUtil.IsValidSpace();

            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage error = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                error.Show();
                return;
            }

            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    //登录后续逻辑
                    InitLoginInfo();
                }
                else
                {
                    RefreshControl(btn);
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }

            // While the document is being upgraded, the status menu is refreshed so it shows its
            // previous label, and a tip asks the user to retry later.
            if (PPTUtil.IsUpgradingDoc())
            {
                RefreshControl(ConstUtil.MenuStatus);
                CXTipMessage failInitMsg = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                failInitMsg.Show();
                return;
            }

            // A non-empty space message blocks the change and is shown to the user instead.
            if (!string.IsNullOrEmpty(_spaceMsg))
            {
                CXMessage msgBox = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg);
                msgBox.ShowDialog();
                return;
            }
            if (await IsValidPPT())
            {
                if (Entity.PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
                {

                    CXMessage confirmMessage = new CXMessage(EMessageType.info, "状态", $"确认修改选中 {Entity.PPTApp.App.ActiveWindow.Selection.SlideRange.Count.ToString()} 页的状态吗？", true);
                    if (confirmMessage.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                }
                // SlideRange is indexed from 1, so this is the first selected slide. Its id is
                // used to time the action and to update the cache.
                string slideId = PPTUtil.GetSlideIdByVerId(Entity.PPTApp.App.ActiveWindow.Selection.SlideRange[1]);

                PerformUtil.BeginAction(EPerform.updateStatus, slideId);


                // The selection is copied into a list before any await, so the slides that get the
                // status are the ones selected when the user clicked.
                List<Slide> list = new List<Slide>();

                foreach (Slide slide in Entity.PPTApp.App.ActiveWindow.Selection.SlideRange)
                {
                    list.Add(slide);
                }

                foreach (var slide in list)
                {
                    // Slides with no version tag are uploaded one at a time first, because
                    // ChangeSlideStatus skips slides whose id lookup is empty.
                    if (string.IsNullOrEmpty(slide.Tags[ConstUtil.SlideVersionIdKey]))
                    {
                        await PPTUtil.UploadNewLocalSlides(new List<Slide>() { slide }, false);
                    }
                }
                // The menu label and image change before the server calls are made, so the ribbon
                // shows the new status while the requests are still running.
                _statusLabel = label;
                _statusImage = image;
                RefreshControl(ConstUtil.MenuStatus);

                await ChangeSlideStatus(list, status.ToString());


                // The success tip is queued at DataBind priority and is shown whatever the
                // individual server calls returned.
                Dispatcher.Invoke(new Action(async () =>
                {
                    CXTipMessage msg = new CXTipMessage("状态修改：修改成功", EMessageType.success, 5000);
                    msg.Show();
                }), DispatcherPriority.DataBind);

                

                // Only the cache entry for the first selected slide gets the new status. A missing
                // entry is skipped.
                var statusItem = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();
                if (statusItem != null)
                {
                    statusItem.status = status.ToString();
                }
                InitColla();

                await RefreshAssignUser("");

                // Closes the timing that BeginAction opened for the same slide id.
                PerformUtil.EndAction(slideId, 0);
            }
        }

        /// <summary>
        /// Shows the login dialog, then runs the post-login setup only if a login actually
        /// happened. Setup steps run in order, and the awaited ones (IsValidDoc, InitMyCXMenu)
        /// finish before the later steps start. Any exception is logged and not rethrown, so a
        /// failing step skips every step after it.
        /// </summary>
        public async void btnLogin_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            LoginForm loginForm = new LoginForm();
            loginForm.ShowDialog();

            try
            {
                if (UserUtil.IsLogin)
                {
                    CXTipMessage msg = new CXTipMessage("登录：登录成功", EMessageType.success, 5000);
                    msg.Show();
                    ChangeMenuEable(true);
                    LoadUserInfo();
                    await IsValidDoc();
                    await InitMyCXMenu();
                    CheckVersion();
                    InitNotice();
                    SqliteUtil.Instance.InitLogTimer();
                    InitColla();
                    MonitorNotice();
                    _teamworkerEnabled = true;
                    RefreshControl(ConstUtil.MenuTeamworker);
                    RefreshAssignUser("");
                    var hwnd = Entity.PPTApp.App.ActiveWindow.HWND;
                    RefreshTeam();
                }
            }
            catch (Exception ex)
            {
                log.Error("btnLogin_Click", ex);
            }
        }

        /// <summary>
        /// Opens the web profile page after the internet, login and force-update gates. The path
        /// appended to the RegisterUrl app setting depends on whether the current space type is the
        /// personal "user" type. Process.Start with a URL opens it in the default browser.
        /// </summary>
        public void btnPersonCenter_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-个人中心", "", EActionType.click);

            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage error = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                error.Show();
                return;
            }

            if (!UserUtil.IsLogin)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.ShowDialog();
                if (UserUtil.IsLogin)
                {
                    //登录后续逻辑
                    InitLoginInfo();
                }
                else
                {
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }

            if (NetworkUtil.CurrentUser.curSpaceType.Equals(ESpaceType.user.ToString()))
            {
                System.Diagnostics.Process.Start(ConfigurationManager.AppSettings["RegisterUrl"] + "settings/profile");
            }
            else
            {
                System.Diagnostics.Process.Start(ConfigurationManager.AppSettings["RegisterUrl"] + "i/macroverse/settings/profile");
            }
        }
        /// <summary>
        /// Logs the click before checking the connection, so the click is recorded even when logout
        /// is refused offline. After confirmation, the log cache is handled, the logout request is
        /// started without awaiting, and the user and token are cleared locally. The UI is then
        /// reset.
        /// </summary>
        public void btnLogout_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            var desAvatarPath = CommonUtil.GetAppPath() + @"\Resources\avatar.jpg";
            var sourceAvatarPath = CommonUtil.GetAppPath() + @"\Resources\avatar1.jpg";

            SqliteUtil.Instance.InsertLog(ERelationType.user, "彩漩菜单-退出登录", "", EActionType.click);
            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage error = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                error.Show();
                return;
            }

            CXMessage confirmMessage = new CXMessage(EMessageType.warning, "退出提示", "确定退出登录？", true);
            if (confirmMessage.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // Runs while the user and token are still set, before they are cleared on the next
            // lines.
            SqliteUtil.Instance.DealLogCache(false);

            NetworkUtil.logoutAsync();
            NetworkUtil.CurrentUser = null;
            NetworkTool.authToken = "";

            try
            {
                // Restores the default avatar by replacing avatar.jpg with a copy of avatar1.jpg.
                // Any file error is swallowed, so logout continues even if the avatar cannot be
                // replaced.
                System.IO.File.Delete(desAvatarPath);
                System.IO.File.Copy(sourceAvatarPath, desAvatarPath);
            }
            catch (Exception)
            {

            }

            // Resets all saved user settings to their defaults. The ribbon state is reset
            // afterwards, with ClearData last.
            Properties.Settings.Default.Reset();
            UserUtil.IsLogin = false;
            _myCXVisible = false;
            RefreshControl(ConstUtil.MenuMyCX);
            ChangeMenuEable(false);
            _myCXContent = "";
            _teamworkerAvatarDic.Clear();
            ClearData();
        }

        /// <summary>
        /// Resets ribbon state and pane dictionaries after logout. Chat panes are hidden only while
        /// the chat toggle is on. The other pane dictionaries are cleared without hiding their
        /// panes. Labels are reset from ResourceDict, so they appear in the current UI language.
        /// </summary>
        private void ClearData()
        {
            if (_chatChecked)
            {
                _chatChecked = false;
                RefreshControl(ConstUtil.ChatButton);
                //移除对应页的窗口（隐藏时 VisibleChanged 会从字典中移除，先取键的副本）
                foreach (var key in HwndChatPaneDic.Keys.ToList())
                {
                    HwndChatPaneDic[key].Visible = false;
                }
            }

            HwndSuperDocPaneDic.Clear();
            HwndCollaPaneDic.Clear();
            HwndSearchPaneDic.Clear();

            InitNotice();

            _collaLabel = string.Concat(CommonUtil.ResourceDict["key3"].ToString(), "\n");
            RefreshControl(ConstUtil.CollaButton);

            _teamworkerLabel = CommonUtil.ResourceDict[CommonUtil.GetResourceKey("未指派")].ToString() + "\n";
            _teamworkerSuperTip = "";
            _teamworkerScreenTip = "未指派";
            _teamworkerImage = Properties.Resources.assign;
            _teamworkerUserId = null;
            RefreshControl(ConstUtil.MenuTeamworker);

            _statusLabel = CommonUtil.ResourceDict[CommonUtil.GetResourceKey("状态")].ToString() + "\n";
            _statusImage = Properties.Resources.status;
            RefreshControl(ConstUtil.MenuStatus);

            //邀请
            RefreshControl(ConstUtil.InviteButton);

            // The teamworker fields are set again after ResetChat and ResetVersion. This time the
            // menu is also disabled, so its final state is disabled and unassigned.
            ResetChat();
            ResetVersion();

            _teamworkerEnabled = false;
            _teamworkerLabel = CommonUtil.ResourceDict[CommonUtil.GetResourceKey("未指派")].ToString() + "\n";
            _teamworkerSuperTip = "";
            _teamworkerScreenTip = "未指派";
            _teamworkerImage = Properties.Resources.assign;
            RefreshControl(ConstUtil.MenuTeamworker);

            // Cleared last, so the deck has to be validated again after the next login.
            _isValidDoc = false;
        }
        /// <summary>
        /// flag is true when a user is logged in, which hides the login button. It is false after
        /// logout, which shows the login button again.
        /// </summary>
        public void ChangeMenuEable(bool flag)
        {
            _loginVisble = !flag;
            RefreshControl(ConstUtil.LoginButton);
        }
        //通过二次加载显示我的彩漩
        public bool GetMyCXVisible(Microsoft.Office.Core.IRibbonControl control)
        {
            // Ribbon getter for the My menu. It reads the field that logout sets to false before
            // refreshing MenuMyCX.
            return _myCXVisible;
        }

        private async Task<bool> ChangeSlideStatus(List<Slide> list, string status)
        {
            string slideId = null;
            bool isOfflineUploaded = true;
            var branchId = Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            foreach (var item in list)
            {
                slideId = PPTUtil.GetSlideIdByVerId(item);
                if (!string.IsNullOrEmpty(slideId))
                {
                    await NetworkUtil.modifySlideStatus(branchId, slideId, status);
                }
            }
            return isOfflineUploaded;
        }
    }
}

/*
 * Drives the ribbon's per-slide and per-space controls. It copies a selected slide's status,
 * assignee and reaction data into ribbon fields, then calls RefreshControl with the matching
 * control id so the ribbon redraws. Slide data comes from CommonUtil.DocDic, keyed by the
 * presentation's PPTKey tag, and slides are matched by the id PPTUtil.GetSlideIdByVerId derives
 * from each slide. Click handlers switch spaces, assign or unassign the selected slides through
 * NetworkUtil, open the document panel and upload an untracked presentation; after an upload, a
 * repeating timer refreshes the document data. Several flows check internet availability first and
 * show a CXTipMessage or CXMessage instead of going on.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using Microsoft.Web.WebView2.Wpf;
using NLog;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools.Ribbon;
using NAudio.Wave;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows.Forms;
using Size = System.Drawing.Size;
using CaldaVel.View;
using System.Timers;
using HandyControl.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Linq.Expressions;
using System.Data.SQLite;
using System.Drawing.Imaging;
using System.Dynamic;
using System.Diagnostics.Eventing.Reader;
using System.Security.Policy;
using System.Security.Permissions;
using Microsoft.Web.WebView2.Core;
using WindowState = System.Windows.WindowState;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Rect = System.Windows.Rect;
using Screen = System.Windows.Forms.Screen;
using Application = System.Windows.Application;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Office.Tools;

namespace CaldaVel
{
    public partial class CXRibbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        // 切换状态
        private async void ChangeSlideStatus()
        {
            // Rebuilds the status and assignee ribbon state for the current selection. Per-slide
            // data is shown only when the presentation has a branch tag and exactly one slide is
            // selected. Any other selection, a slide that PPTUtil.IsCXSlide rejects, or a slide
            // missing from the document's SlideList falls back to the default status label and the
            // unassigned menu. Any exception, such as a missing DocDic entry or an unparsable
            // status, ends the method silently and keeps whatever fields were already changed.
            try
            {

                //初始化指派人下拉列表
                string pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                // Awaited before any field below is set, so the rest of the method runs only after
                // the assignee list refresh finishes.
                await RefreshAssignUser();
                if (!string.IsNullOrEmpty(PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey]) && PPTApp.App.ActiveWindow.Selection.SlideRange.Count == 1)
                {
                    // PowerPoint collections are 1-based, so index 1 is the single selected slide.
                    Slide slide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                    string slideVersionId = slide.Tags[ConstUtil.SlideVersionIdKey];

                    // The id used to match SlideList entries is derived from the slide, while
                    // IsCXSlide below is tested on the raw version-id tag.
                    string slideId = PPTUtil.GetSlideIdByVerId(slide);
                    if (!PPTUtil.IsCXSlide(slideVersionId))
                    {//不是彩漩的幻灯片
                        ResetStatusLabel();

                        //重置指派人
                        _teamworkerImage = Properties.Resources.assign;
                        _teamworkerUserId = null;
                        _teamworkerLabel = "未指派\n";
                        _teamworkerSuperTip = "";
                        _teamworkerScreenTip = "未指派";
                        RefreshControl(ConstUtil.MenuTeamworker);
                    }
                    else
                    {
                        ResetStatusLabel();

                        CXPPTSlideItem slideItem = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();
                        if (slideItem != null)
                        {
                            // Enum.Parse is case-sensitive and throws on a status string with no
                            // matching ESlideStatus member; the surrounding catch then ends the
                            // update.
                            var status = (ESlideStatus)Enum.Parse(typeof(ESlideStatus), slideItem.status);
                            //切换幻灯片状态
                            if (slideItem.status.Equals(ESlideStatus.none.ToString()))
                            {
                                // The "none" status keeps the generic label and image and instead
                                // puts ConstUtil.CheckString on the no-status entry, refreshing
                                // only that button.
                                _statusLabel = "状态\n";
                                _statusImage = Properties.Resources.status;
                                _wzt = "无状态" + ConstUtil.CheckString;
                                RefreshControl(ConstUtil.WztButton);
                            }
                            else
                            {
                                // Any other status shows its enum description and its status
                                // image, and the parsed value is passed to SetStatus.
                                _statusLabel = status.GetEnumDescription() + "\n";
                                _statusImage = status.GetImageByStatus();
                                SetStatus(status);
                            }
                            RefreshControl(ConstUtil.MenuStatus);

                            //切换指派人
                            if (slideItem.userId != null)
                            {
                                // Members are matched on userId in the document's userList; a
                                // userId with no matching member falls through to the unassigned
                                // state below.
                                CXUser user = CommonUtil.DocDic[pptid].userList.Where(p => p.userId.Equals(slideItem.userId)).FirstOrDefault();

                                if(user != null){
                                    _teamworkerLabel = user.name;

                                    RefreshAssUser(user.name);

                                    if (_teamworkerLabel.GetStrLength() <= 10)
                                    {
                                        _teamworkerLabel = _teamworkerLabel + "\n";
                                    }
                                    else
                                    {
                                        _teamworkerLabel = _teamworkerLabel.GetSubStr(10) + "..." + "\n";
                                    }
                                }
                                

                                if (user != null)
                                {
                                    // A member found here switches the button to the member's
                                    // avatar image, the fixed "已指派" label, and the member name as
                                    // the super tip.
                                    _teamworkerImage = new System.Drawing.Bitmap(user.avatar);
                                    _teamworkerSuperTip = user.name;
                                    _teamworkerScreenTip = "已指派";

                                    _teamworkerLabel = "已指派" + "\n";
                                    RefreshControl(ConstUtil.MenuTeamworker);
                                    RefreshAssUser(user.name);
                                }
                                else{
                                    _teamworkerLabel = "未指派\n";
                                    _teamworkerSuperTip = "";
                                    _teamworkerScreenTip = "未指派";
                                    _teamworkerUserId = null;
                                    _teamworkerImage = Properties.Resources.assign;
                                    RefreshControl(ConstUtil.MenuTeamworker);
                                }
                            }
                            else
                            {
                                _teamworkerImage = Properties.Resources.assign;
                                _teamworkerLabel = "未指派\n";
                                _teamworkerSuperTip = "";
                                _teamworkerScreenTip = "未指派";
                                _teamworkerUserId = null;
                                RefreshControl(ConstUtil.MenuTeamworker);
                            }
                        }
                        else
                        {

                            // A CX slide with no SlideList entry shows the same defaults as a
                            // non-CX slide.
                            _teamworkerImage = Properties.Resources.assign;
                            _teamworkerLabel = "未指派\n";
                            _teamworkerSuperTip = "";
                            _teamworkerScreenTip = "未指派";
                            _teamworkerUserId = null;

                            RefreshControl(ConstUtil.MenuTeamworker);
                            ResetStatusLabel();
                        }
                    }
                }
                else
                {
                    // No branch tag, or zero or several selected slides: status and assignee go
                    // back to their defaults.
                    ResetStatusLabel();
                    //重置指派人
                    _teamworkerImage = Properties.Resources.assign;
                    _teamworkerUserId = null;
                    _teamworkerLabel = "未指派\n";
                    _teamworkerSuperTip = "";
                    _teamworkerScreenTip = "未指派";
                    RefreshControl(ConstUtil.MenuTeamworker);
                }
            }
            catch (Exception)
            {
            }
        }

        private  async void ChangeLikeStatus()
        {
        }

        /// <summary>
        /// Applies a slide's reaction list to the five reaction toggles and buttons, one
        /// RefreshPositonStatus call per reaction constant. A null or empty list returns at once
        /// and leaves every toggle as it was; ResetStatusButton is what clears them all.
        /// </summary>
        private void ChangeTBStatus(List<CXLike> list)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }

            RefreshPositonStatus(list, ConstUtil.Good, ref _zanChecked, ConstUtil.ZanToggleButton, ref _zanVisible, ConstUtil.ZanButton);
            RefreshPositonStatus(list, ConstUtil.Thinking, ref _yiChecked, ConstUtil.YiToggleButton, ref _yiVisible, ConstUtil.YiButton);
            RefreshPositonStatus(list, ConstUtil.Celebrate, ref _zhaChecked, ConstUtil.ZhaToggleButton, ref _zhaVisible, ConstUtil.ZhaButton);
            RefreshPositonStatus(list, ConstUtil.Like, ref _waChecked, ConstUtil.WaToggleButton, ref _waVisible, ConstUtil.WaButton);
            RefreshPositonStatus(list, ConstUtil.Applause, ref _bangChecked, ConstUtil.BangToggleButton, ref _bangVisible, ConstUtil.BangButton);
        }

        private void RefreshPositonStatus(List<CXLike> list, string likeValue, ref bool tbChecked, string tb,  ref bool btnVisible, string btn)
        {
            // Only the first entry with this like value matters; an entry whose like is null
            // throws here.
            var currentLike = list.Where(p => p.like.Equals(likeValue)).FirstOrDefault();
            // The toggle and its button change only when the checked flag differs from what the
            // list implies, so unchanged reactions cause no RefreshControl calls. Example: a list
            // holding only ConstUtil.Good checks the zan toggle and shows its button, and unchecks
            // and hides any of the other four that were checked. The visible flag is written only
            // together with the checked flag.
            if (currentLike == null)
            {
                if (tbChecked)
                {
                    tbChecked = false;

                    RefreshControl(tb);
                    btnVisible = false;

                    RefreshControl(btn);
                }
            }
            else
            {
                if (!tbChecked)
                {
                    tbChecked = true;
                    RefreshControl(tb);
                    btnVisible = true;

                    RefreshControl(btn);
                }
            }
        }

        /// <summary>
        /// Restores the generic status label and image on the status menu; being static, it can be
        /// called without a ribbon instance.
        /// </summary>
        public static void ResetStatusLabel()
        {
            _statusLabel = "状态\n";
            _statusImage = Properties.Resources.status;
            RefreshControl(ConstUtil.MenuStatus);
        }

        public static void ResetChat()
        {
            _chatLabel = "讨论\n";
            RefreshControl(ConstUtil.ChatButton);
        }
        /// <summary>
        /// Puts the version button back to the not-uploaded label.
        /// </summary>
        public static void ResetVersion()
        {
            _versionLabel = "未上传\n";
            RefreshControl(ConstUtil.VersionButton);
        }
        /// <summary>
        /// Unchecks all five reaction toggles and hides all five reaction buttons, refreshing each
        /// control right after its field changes.
        /// </summary>
        public static void ResetStatusButton()
        {

            _zanChecked = false;

            RefreshControl(ConstUtil.ZanToggleButton);
            _yiChecked = false;

            RefreshControl(ConstUtil.YiToggleButton);
            _bangChecked = false;

            RefreshControl(ConstUtil.BangToggleButton);
            _zhaChecked = false;

            RefreshControl(ConstUtil.ZhaToggleButton);
            _waChecked = false;

            RefreshControl(ConstUtil.WaToggleButton);
            _zanVisible = false;

            RefreshControl(ConstUtil.ZanButton);
            _yiVisible = false;

            RefreshControl(ConstUtil.YiButton);
            _bangVisible = false;

            RefreshControl(ConstUtil.BangButton);
            _zhaVisible = false;

            RefreshControl(ConstUtil.ZhaButton);
            _waVisible = false;

            RefreshControl(ConstUtil.WaButton);
        }

        /// <summary>
        /// Moves the check mark in the assignee menu content to the entries labelled userName.
        /// Every ConstUtil.CheckString occurrence is stripped first, then each label="userName"
        /// attribute gets the mark inside its quotes; for "Ann", label="Ann" becomes label="Ann"
        /// plus the mark. The match includes the closing quote, so "An" does not mark "Ann", and an
        /// empty name strips the marks and marks only an entry whose label is empty.
        /// </summary>
        private static void RefreshAssUser(string userName)
        {
            _teamworkerContent = _teamworkerContent.Replace(ConstUtil.CheckString, "");
            _teamworkerContent = _teamworkerContent.Replace("label=\"" + userName + "\"", "label=\"" + userName + ConstUtil.CheckString + "\"");
            RefreshControl(ConstUtil.MenuTeamworker);
        }

        public async void tbAddMember_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            ShowInvite();
        }

        //切换空间
        public void tbSpace_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            // The clicked control's Id is the target space id and its Tag the space name; clicking
            // the current space does nothing.
            string target = control.Id;
            if (target.Equals(NetworkUtil.CurrentUser.curSpaceId))
                return;
            SwitchSpace(control.Tag, target);
        }

        /// <summary>
        /// 切换空间（个人/团队）：通知云端，保存当前空间，关闭原空间的面板并刷新【我的】菜单
        /// </summary>
        /// <param name="spaceName">空间名称</param>
        /// <param name="spaceId">空间Id</param>
        private async void SwitchSpace(string spaceName, string spaceId)
        {
            try
            {
                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage noInternetMessage = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    noInternetMessage.Show();
                    return;
                }

                // The server is told first; a null response or a null result leaves local state
                // untouched and shows a failure tip.
                var response = await NetworkUtil.selectSpaceAsync(spaceId);
                if (response == null || response.result == null)
                {
                    CXTipMessage failMessage = new CXTipMessage("切换失败，请稍后重试", EMessageType.warning, 5000);
                    failMessage.Show();
                    return;
                }

                // The space type comes from _spaceDic and defaults to team when the id is unknown;
                // it is stored on the current user and saved in the settings so the choice
                // persists.
                string spaceType = _spaceDic.ContainsKey(spaceId) ? _spaceDic[spaceId].type : ESpaceType.team.ToString();
                NetworkUtil.CurrentUser.curSpaceId = spaceId;
                NetworkUtil.CurrentUser.curSpaceType = spaceType;
                Properties.Settings.Default.SpaceId = spaceId;
                Properties.Settings.Default.SpaceType = spaceType;
                Properties.Settings.Default.Save();

                //关闭原空间的面板
                InvisiblPane(SuperDocPane);
                // Panes opened for the old space are hidden and their hwnd-keyed maps cleared.
                HwndSuperDocPaneDic.Clear();
                InvisiblPane(SearchPane);
                HwndSearchPaneDic.Clear();
                InvisiblPane(ResourcePane);
                HwndResourcePaneDic.Clear();

                _myCXContent = "";
                await InitMyCXMenu();
                await UserUtil.IsValidSpace();

                CXTipMessage successMessage = new CXTipMessage("已切换到：" + spaceName, EMessageType.success, 5000);
                successMessage.Show();
                ShowSpaceMsg();
            }
            catch (Exception e)
            {
                // Exceptions are only logged; state changed before the failure, including the
                // saved settings, stays as it is.
                log.Error("SwitchSpace", e);
            }
        }

        /// <summary>
        /// 关闭已打开的彩漩窗体
        /// </summary>
        private void CloseForms()
        {
            // OpenForms is copied to a list first because closing a form removes it from that
            // collection, which would break a foreach over it directly. Only CXForm instances are
            // closed.
            foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is CXForm)
                {
                    form.Close();
                }
            }
        }

        private bool IsExpiredSpace()
        {
            return true;
        }
        //空间下是否有文稿
        private bool VerifySpaceDocs(string spaceId)
        {
            // Returns false when any open presentation carries a SpaceId tag other than spaceId;
            // untagged presentations are ignored. If every open presentation is tagged with
            // another space, a new presentation with one title-only slide is added, exported as a
            // 10 by 10 jpg to the temp folder, and the first window activated. Example: three
            // open, two tagged with another space and one untagged gives countDoc 2, so false and
            // no new presentation; with none open, countDoc 0 equals the count and a new one is
            // added.
            bool result = true;
            int countDoc = 0;
            if (_spaceDic[spaceId] != null)
            {
                foreach (Presentation presentationt in PPTApp.App.Presentations)
                {
                    string space = presentationt.Tags[ConstUtil.SpaceId];
                    if (string.IsNullOrEmpty(space))
                        continue;
                    if (!space.Equals(spaceId))
                    {
                        result = false;
                        countDoc++;
                    }
                }
            }
           
            if (countDoc == PPTApp.App.Presentations.Count)
            {
                Presentation pt = PPTApp.App.Presentations.Add(MsoTriState.msoTrue);
                pt.Slides.Add(1, PpSlideLayout.ppLayoutTitleOnly);
                pt.Slides[1].Export(CommonUtil.TempPath + "\\temp.jpg", "jpg", 10, 10);
                PPTApp.App.Windows[1].Activate();
            }
            return result;
        }

        private void ShowDocPanel()
        {
            // Opens the document panel once; when it is already checked nothing happens. Without
            // internet the button is unchecked and refreshed so it does not stay pressed.
            // Otherwise every other floating pane is hidden and its hwnd-keyed map cleared, CX
            // forms are closed outside the base program, and the document pane is refreshed for
            // the active window's handle and shown.
            try
            {
                if (_superDocChecked)
                    return;
                // IsValidSpace is started here without being awaited, so the checks below do not
                // wait for it.
                UserUtil.IsValidSpace();
                if(!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage cXTipMessage = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                    cXTipMessage.Show();
                    _superDocChecked = false;
                    RefreshControl(ConstUtil.SuperDocButton);
                    return;

                }
                _superDocChecked = true;
                //关闭其他所有的浮动菜单栏
                InvisiblPane(GenPPTPane);
                HwndGenPPTPaneDic.Clear();
                InvisiblPane(OptimizeContentPane);
                HwndOptimizeContentPaneDic.Clear();
                InvisiblPane(SmartPicturePane);
                HwndSmartPicturePaneDic.Clear();
                InvisiblPane(VersionPane);
                HwndVersionPaneDic.Clear();
                InvisiblPane(ChatPane);
                HwndChatPaneDic.Clear();
                InvisiblPane(NoticePane);
                HwndNoticePaneDic.Clear();
                InvisiblPane(CollaPane);
                HwndCollaPaneDic.Clear();
                if (ProgramUtil.CurProgram != EProgram.base_)
                    CloseForms();
                int hwnd = PPTApp.App.ActiveWindow.HWND;
                if (_superDocChecked)
                {
                    RefreshSuperDocPane(hwnd, false);
                    SuperDocPane.Visible = _superDocChecked;
                    if (!SuperDocPane.Visible)
                        HwndSuperDocPaneDic.Clear();
                }
                else
                {
                    foreach (int key in HwndSuperDocPaneDic.Keys)
                    {
                        HwndSuperDocPaneDic[key].Visible = false;
                    }

                    HwndSuperDocPaneDic.Clear();
                }

                ShowSpaceMsg(_superDocChecked);


            }
            catch (Exception e)
            {
                log.Error("ShowDocPanel", e);
            }
        }

        //指派幻灯片给成员
        public async void tbAssignUser_Click(Microsoft.Office.Core.IRibbonControl control)
        {
            // Assigns or unassigns every selected slide. A button id of the form "CX" plus a user
            // id assigns to that member, for example "CXu42" assigns user "u42"; any other id
            // removes the assignment.
            List<Slide> slideList = new List<Slide>();
            string pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            UserUtil.IsValidSpace();
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            // The click is logged before any check, so it is recorded even when the method returns
            // early.
            SqliteUtil.Instance.InsertLog(ERelationType.slide, "彩漩菜单-指派幻灯片给成员", branchId, EActionType.click);
            string buttonId = control.Id;
            if (!CommonUtil.IsInternetAvailable())
            {
                CXTipMessage noInternetMessage = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning, 5000);
                noInternetMessage.Show();
                return;
            }
            // While the document is still upgrading, the assignee menu is refreshed and the action
            // refused.
            if (PPTUtil.IsUpgradingDoc())
            {
                RefreshControl(ConstUtil.MenuTeamworker);
                CXTipMessage upgradingMessage = new CXTipMessage("文稿初始化中，请稍后操作", EMessageType.warning, 5000);
                upgradingMessage.Show();
                return;
            }
            // Several selected slides need confirmation; the blocking _spaceMsg warning is checked
            // only when one slide is selected.
            if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
            {
                CXMessage confirmMessage = new CXMessage(EMessageType.info, "指派", "确认修改选中 " + PPTApp.App.ActiveWindow.Selection.SlideRange.Count.ToString() + " 页的指派信息吗？", true, "确定", 0, "取消");
                if (confirmMessage.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
            }
            else if (!string.IsNullOrEmpty(_spaceMsg))
            {
                CXMessage spaceMessage = new CXMessage(EMessageType.warning, "团队提示", _spaceMsg, false, "确定", 0, "取消");
                spaceMessage.ShowDialog();
                return;
            }

            // The first selected slide's id tags the BeginAction/EndAction pair; every early
            // return above happens before BeginAction.
            string firstSlideId = PPTUtil.GetSlideIdByVerId(PPTApp.App.ActiveWindow.Selection.SlideRange[1]);
            PerformUtil.BeginAction(EPerform.updateAssign, firstSlideId);
            // The selection is copied into a list so the upload and assignment loops below walk
            // the same slides.
            foreach (Slide slide in PPTApp.App.ActiveWindow.Selection.SlideRange)
            {
                slideList.Add(slide);
            }
            //未上传的幻灯片先上传
            foreach (Slide slide in slideList)
            {
                // Slides without a version-id tag are uploaded one at a time before any
                // assignment.
                if (string.IsNullOrEmpty(slide.Tags[ConstUtil.SlideVersionIdKey]))
                    await PPTUtil.UploadNewLocalSlides(new List<Slide>() { slide }, false);
            }
            foreach (Slide slide in slideList)
            {
                string slideId = PPTUtil.GetSlideIdByVerId(slide);
                CXPPTSlideItem slideItem = CommonUtil.DocDic[pptId].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();
                // A slide whose id is still empty is skipped.
                if (string.IsNullOrEmpty(slideId))
                    continue;
                string tip;
                if (buttonId.StartsWith("CX"))
                {
                    // The server call is awaited before the cached slide item is updated, so the
                    // local userId changes only after the request returns.
                    await NetworkUtil.assignSlideUser(branchId, slideId, buttonId.Substring(2));
                    slideItem.userId = buttonId.Substring(2);
                    tip = "指派：指派成功";
                }
                else
                {
                    await NetworkUtil.delSlideAssignUser(branchId, slideId);
                    slideItem.userId = buttonId;
                    tip = "指派：取消指派成功";
                }
                // One success tip per slide, shown through Dispatcher.Invoke at DataBind priority.
                Dispatcher.Invoke(new Action(() =>
                {
                    CXTipMessage successMessage = new CXTipMessage(tip, EMessageType.success, 5000);
                    successMessage.Show();
                }), DispatcherPriority.DataBind);
            }
            // InitColla runs once, after all slides are processed.
            InitColla();
            if (buttonId.StartsWith("CX"))
            {
                _teamworkerLabel = control.Tag;
                if (_teamworkerLabel.GetStrLength() <= 10)
                {
                    _teamworkerLabel = _teamworkerLabel + "\n";
                }
                else
                {
                    _teamworkerLabel = _teamworkerLabel.GetSubStr(10) + "..." + "\n";
                }
                // The button ends with the fixed "已指派" label, plus the member's avatar and name
                // when the member is in userList.
                _teamworkerLabel = "已指派" + "\n";
                CXUser user = CommonUtil.DocDic[pptId].userList.Where(p => p.userId.Equals(buttonId.Substring(2))).FirstOrDefault();
                if (user != null)
                {
                    _teamworkerImage = new System.Drawing.Bitmap(user.avatar);
                    RefreshAssUser(user.name);
                    _teamworkerSuperTip = user.name;
                }
                else
                {
                    _teamworkerSuperTip = "已指派";
                }
                _teamworkerScreenTip = "已指派";
                // _teamworkerUserId keeps the full button id, "CX" prefix included.
                _teamworkerUserId = control.Id;
            }
            else
            {
                _teamworkerImage = Properties.Resources.assign;
                _teamworkerLabel = "未指派\n";
                _teamworkerSuperTip = "";
                _teamworkerScreenTip = "未指派";
                _teamworkerUserId = null;
                // An empty name strips every check mark from the assignee menu content.
                RefreshAssUser("");
            }
            RefreshControl(ConstUtil.MenuTeamworker);
            PerformUtil.EndAction(firstSlideId, 0L);
        }

        //上传文稿到云端
        public async Task<bool> NeedUpdateToCX(bool askInvite = true)
        {
            // Returns false only when the presentation is not stored locally, is unsaved, has no
            // path, or a personal space lacks room for the file. Every other path returns true,
            // including a presentation IsCXPresention accepts (which is not uploaded), a failed
            // upload and an exception. So true means the checks passed, not that an upload
            // happened.
            string errorMsg = "";
            Presentation pt = PPTApp.App.ActivePresentation;
            bool isCXPresentation = PPTUtil.IsCXPresention(pt);
            // A FullName starting with "http" marks a presentation without a local file, which
            // cannot be uploaded from disk.
            if (pt.FullName.StartsWith("http"))
            {
                CXMessage onlineMessage = new CXMessage(EMessageType.info, "上传提示", "该文稿没有保存在本地，无法上传。", false, "确定", 0, "取消");
                onlineMessage.ShowDialog(PPTApp.Instance);
                return false;
            }
            if (pt.Saved == MsoTriState.msoFalse || string.IsNullOrEmpty(pt.Path))
            {
                CXMessage saveMessage = new CXMessage(EMessageType.info, "上传提示", "请保存文稿后再上传。", false, "确定", 0, "取消");
                saveMessage.ShowDialog(PPTApp.Instance);
                return false;
            }
            await UserUtil.UpdateUserStatus();
            // The storage check applies only in a personal (user) space.
            if (NetworkUtil.CurrentUser.curSpaceType.Equals(ESpaceType.user.ToString()) && !UserUtil.IsEnoughSpace(pt.FullName))
                return false;
            if (!isCXPresentation)
            {
                try
                {
                    LoaderUtil.ShowLoadingForm();
                    string filePath;
                    // When the host is not PowerPoint, the file is copied, overwriting, to the
                    // temp folder under the same name and the copy is uploaded; under PowerPoint
                    // the original path is uploaded.
                    if (PPTApp.IsPowerPoint == false)
                    {
                        filePath = CommonUtil.TempPath + pt.Name;
                        File.Copy(pt.FullName, filePath, true);
                    }
                    else
                    {
                        filePath = pt.FullName;
                    }
                    // An empty result is treated as success; any other text is shown as the error.
                    errorMsg = await PPTUtil.AddDocToCloud(pt, filePath, pt.Name);
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        LoaderUtil.CloseLoadingForm();
                        _isValidDoc = true;
                        // A repeating 5000 ms timer runs RefreshNewDocUpgrade on each tick, and
                        // the version label starts at "版本(1)".
                        System.Timers.Timer upgradeTimer = new System.Timers.Timer(5000);
                        upgradeTimer.Elapsed += RefreshNewDocUpgrade;
                        upgradeTimer.AutoReset = true;
                        upgradeTimer.Enabled = true;
                        _versionLabel = "版本(1)\n";
                        RefreshControl(ConstUtil.VersionButton);
                        PPTUtil.ActivateWindow(pt.Name);
                        if (askInvite)
                        {
                            // The invite dialog is shown on the dispatcher's thread, directly when
                            // already on it and otherwise via Invoke; accepting calls InitInvite.
                            if (Dispatcher.CheckAccess())
                            {
                                CXMessage inviteMessage = new CXMessage(EMessageType.info, "添加成员", "文稿已上传，添加成员开始协作吧。", true, "添加成员", 0, "暂不添加");
                                if (inviteMessage.ShowDialog(PPTApp.Instance) == System.Windows.Forms.DialogResult.OK)
                                    InitInvite();
                            }
                            else
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    CXMessage inviteMessage = new CXMessage(EMessageType.info, "添加成员", "文稿已上传，添加成员开始协作吧。", true, "添加成员", 0, "暂不添加");
                                    if (inviteMessage.ShowDialog(PPTApp.Instance) == System.Windows.Forms.DialogResult.OK)
                                        InitInvite();
                                }), DispatcherPriority.DataBind);
                            }
                        }
                    }
                    else
                    {
                        LoaderUtil.CloseLoadingForm();
                        // On failure, ClearPreSign is applied to the active presentation before
                        // the error text is shown.
                        PPTUtil.ClearPreSign(PPTApp.App.ActivePresentation);
                        CXMessage errorMessage = new CXMessage(EMessageType.info, "上传提示", errorMsg, false, "确定", 0, "取消");
                        errorMessage.ShowDialog(PPTApp.Instance);
                    }
                }
                catch (Exception)
                {
                    // An exception only closes the loading form; the method still returns true.
                    LoaderUtil.CloseLoadingForm();
                }
            }
            return true;
        }

        //新上传文稿初始化后刷新
        private async void RefreshNewDocUpgrade(object source, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed of a System.Timers.Timer fires on a thread-pool thread. Each tick reads
            // whichever presentation is active at that moment. It refreshes that presentation's
            // document data, assignee list and team only while it still carries the PPTUnUpgraded
            // tag. RefreshAssignUser is not awaited, so RefreshTeam starts without waiting for it,
            // and exceptions are discarded.
            try
            {
                Presentation pt = PPTApp.App.ActivePresentation;
                string pptid = pt.Tags[ConstUtil.PPTKey];
                if (!PPTUtil.IsExistedKey(pt.Tags, ConstUtil.PPTUnUpgraded))
                    return;
                await PPTUtil.FillDocDic(pptid);
                RefreshAssignUser();
                RefreshTeam();
            }
            catch (Exception)
            {
            }
        }
    }
}

/*
 * Opens and tracks the right-docked Office custom task panes beside each PowerPoint window, and
 * updates the ribbon's slide status, version and discussion labels. Each pane type keeps a
 * dictionary keyed by window handle; version panes use the handle's text followed by the selected
 * slide's version id tag. Refresh*Pane methods show the pane registered for a window or, when flag
 * is true, create, register and show one. AddNew* methods hide every pane of their type and
 * register a new, hidden one. VisibleChanged handlers drop the active window's entry, so the next
 * Refresh call builds a fresh pane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CaldaVel.Entity;
using CaldaVel.Properties;
using CaldaVel.Utils;
using CaldaVel.View;
using CaldaVel.View.AI.GenPPT;
using CaldaVel.View.AI.OptimizeContent;
using CaldaVel.View.AI.OptimizeImageText;
using CaldaVel.View.Colla;
using CaldaVel.View.Invite;
using CaldaVel.View.Resource;
using CaldaVel.View.Search;
using CaldaVel.View.SlideVersion;
using CaldaVel.View.SuperDoc;
using HandyControl.Controls;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;

namespace CaldaVel
{
    /// <summary>
    /// 超文档按钮
    /// </summary>
    public partial class CXRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// 邀请成员
        /// </summary>
        private async void InitInvite()
        {
            // A personal space (curSpaceType equal to the name of ESpaceType.user) gets
            // InviteForm; any other space type gets SpaceInviteForm. ShowDialog is modal on
            // PPTApp.Instance, so the steps after the if/else run only once the dialog has closed.
            if (NetworkUtil.CurrentUser.curSpaceType == ESpaceType.user.ToString())
            {
                var form = new InviteForm();
                form.ShowDialog(PPTApp.Instance);
            }
            else
            {
                var form = new SpaceInviteForm();
                form.ShowDialog(PPTApp.Instance);
            }

            // After the dialog closes, assigned users are reloaded with an empty argument. The
            // invite and teamworker flags are set back to true, each control is redrawn right
            // after its flag changes, and the member list is fetched again last.
            await RefreshAssignUser("");
            _inviteEnabled = true;
            RefreshControl(ConstUtil.InviteButton);
            _teamworkerEnabled = true;
            RefreshControl(ConstUtil.MenuTeamworker);
            await NetworkUtil.RefreshMemberList();
        }

        /// <summary>
        /// 刷新【资料夹】
        /// </summary>
        /// <param name="HwndInt"></param>
        /// <param name="flag">是否当打开帮助面板时，窗体Visible属性为false时显示，不更新页面</param>
        public void RefreshResourcePane(int HwndInt, bool flag = true)
        {
            var spaceType = NetworkUtil.CurrentUser?.curSpaceType;

            // Without a logged-in user no pane is created or shown.
            if (NetworkUtil.CurrentUser == null)
            {
                return;
            }

            // A window that already has a resource pane only gets it made visible again; its panel
            // is not rebuilt or reloaded.
            if (HwndResourcePaneDic.ContainsKey(HwndInt))
            {
                if (!HwndResourcePaneDic[HwndInt].Visible)
                {
                    HwndResourcePaneDic[HwndInt].Visible = true;
                }
            }
            else
            {
                // With flag false the method only reuses an existing pane, so a window without one
                // gets nothing.
                if (flag)
                {
                    // 资料库
                    var userControl = new ResourcePanel();
                    // The pane is added with _cxMenu as its title, docked on the right with
                    // docking locked so the user cannot move it, and sized by
                    // CommonUtil.GetPanelWidth.
                    ResourcePane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
                    ResourcePane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                    ResourcePane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                    ResourcePane.Width = CommonUtil.GetPanelWidth();
                    // Visibility changes of this pane go to SuperDocCustomPane_VisibleChanged,
                    // which looks up HwndSuperDocPaneDic by the active window's handle.
                    ResourcePane.VisibleChanged += SuperDocCustomPane_VisibleChanged;

                    // Dictionary.Add throws on a duplicate key, so the entry is added only when
                    // the handle is absent.
                    if (!HwndResourcePaneDic.ContainsKey(HwndInt))
                    {
                        HwndResourcePaneDic.Add(HwndInt, ResourcePane);
                    }

                    // Showing is the last step, after registration, so a later call for the same
                    // handle takes the reuse branch above.
                    ResourcePane.Visible = true;
                }
            }
        }

        #region 版本

        /// <summary>
        /// 刷新【版本SlideVersion】
        /// </summary>
        /// <param name="HwndInt"></param>
        /// <param name="flag">是否当打开帮助面板时，窗体Visible属性为false时显示，不更新页面</param>
        public void RefreshVersionPane(int HwndInt, bool flag = true)
        {
            // Set when a version pane of this window, for any slide, is currently visible; it
            // selects the reuse branch further down.
            var hasVisiblePane = false;
            try
            {
                // Nothing happens unless a slide is selected, because the pane key needs the
                // selected slide's version id tag.
                if (!CommonUtil.IsSlideSelected())
                {
                    return;
                }

                string key = null;

                try
                {
                    // Keys are the handle's decimal text plus a slide version id. For example,
                    // handle 4096 with id "v7" gives "4096v7", so Contains on the handle text
                    // finds this window's panes. The first visible match wins, and an exception
                    // during the scan leaves key null.
                    foreach (var k in HwndVersionPaneDic.Keys)
                    {
                        if (k.Contains(HwndInt.ToString()) && HwndVersionPaneDic[k].Visible)
                        {
                            key = k;

                            hasVisiblePane = true;

                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

                // The selected slide's version id tag completes the key; HwndInt + slideVerId
                // concatenates the handle's decimal text with it, matching the key format scanned
                // above.
                var slideVerId = PPTApp.App.ActiveWindow.Selection.SlideRange.Tags[ConstUtil.SlideVersionIdKey];

                // Exact match: the pane for this window and slide is shown if hidden, and its
                // version list is reloaded.
                if (HwndVersionPaneDic.ContainsKey(HwndInt + slideVerId))
                {
                    if (!HwndVersionPaneDic[HwndInt + slideVerId].Visible)
                    {
                        HwndVersionPaneDic[HwndInt + slideVerId].Visible = true;
                    }

                    //刷新
                    var host = (System.Windows.Forms.Integration.ElementHost)((SlideVersionPanel)HwndVersionPaneDic[HwndInt + slideVerId].Control).Controls[0];
                    // The pane's control is a SlideVersionPanel whose first child is a WinForms
                    // ElementHost; its WPF child ucSlideVersion owns LoadVersionList.
                    var uc = (ucSlideVersion)host.Child;
                    uc.LoadVersionList();
                }
                else if (hasVisiblePane)
                {
                    // A visible pane opened for another slide of this window is reused. Its list
                    // is reloaded for the current selection, while it stays stored under the old
                    // slide's key.
                    var visiblePane = HwndVersionPaneDic[key];

                    var host = (System.Windows.Forms.Integration.ElementHost)((SlideVersionPanel)visiblePane.Control).Controls[0];
                    var uc = (ucSlideVersion)host.Child;
                    uc.LoadVersionList();

                    visiblePane.Visible = true;
                }
                else
                {
                    // No pane for this window: a new one is built only when flag is true. The
                    // slide-selection handler passes false, so selection changes never create
                    // version panes.
                    if (flag)
                    {
                        // 版本
                        var userControl = new SlideVersionPanel();
                        VersionPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
                        VersionPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                        VersionPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                        VersionPane.Width = CommonUtil.GetPanelWidth();
                        VersionPane.VisibleChanged += CustomVersionPane_VisibleChanged;


                        // EnableEvent is false while the entry is added and the pane is shown.
                        // CustomVersionPane_VisibleChanged clears entries only when EnableEvent is
                        // true, so it leaves the new entry in place.
                        PPTUtil.EnableEvent = false;
                        if (!HwndVersionPaneDic.ContainsKey(HwndInt + slideVerId))
                        {
                            HwndVersionPaneDic.Add(HwndInt + slideVerId, VersionPane);
                        }

                        VersionPane.Visible = true;
                        PPTUtil.EnableEvent = true;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void CustomVersionPane_VisibleChanged(object sender, EventArgs e)
        {
            // The sender is not used; the pane is identified through the active window's handle.
            var hWnd = PPTApp.App.ActiveWindow.HWND;
            try
            {
                var slideVerId = PPTApp.App.ActiveWindow.Selection.SlideRange.Tags[ConstUtil.SlideVersionIdKey];
                // When events are enabled, any visibility change, showing as well as hiding,
                // removes every key containing this handle's text, for all slides. Keys are copied
                // with ToList first, because removing while enumerating the live key collection
                // throws.
                if (PPTUtil.EnableEvent)
                {
                    foreach (var k in HwndVersionPaneDic.Keys.ToList())
                    {
                        if (k.Contains(hWnd.ToString()))
                        {
                            HwndVersionPaneDic.Remove(k);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// 同时改变的幻灯片
        /// </summary>
        /// <param name="slideRange"></param>
        private async void CustomVersionPane_SlideSelectionChanged(SlideRange slideRange)
        {
            // Runs on PowerPoint's SlideSelectionChanged; the slideRange argument is not read and
            // nothing is awaited, so the whole body runs synchronously.
            var hWnd = PPTApp.App.ActiveWindow.HWND;
            // Every selection change reuses the version pane (flag false) and redraws the status
            // menu. Discussion and version labels are refreshed as well only for a logged-in user,
            // with events enabled, in a presentation that IsCXPresention accepts.
            if (UserUtil.IsLogin && PPTUtil.EnableEvent && PPTUtil.IsCXPresention(null))
            {
                //显示
                RefreshVersionPane(hWnd, false);
                //显示状态
                ChangeSlideStatus();
                //讨论
                RefreshSlideOpenedChat();
                //版本
                RefreshSlideVersion();
            }
            else
            {
                //显示
                RefreshVersionPane(hWnd, false);
                //显示状态
                ChangeSlideStatus();
            }
        }
        #endregion

        #region 幻灯片状态

        /// <summary>
        /// 显示幻灯片状态
        /// </summary>
        public static void RefreshSlideStatus()
        {
            // The presentation's PPTKey tag selects the cached document in CommonUtil.DocDic. That
            // entry must exist, because the dictionary indexer below throws otherwise and nothing
            // here catches it.
            var pptKey = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];

            // Only the first slide of the selection is used; its version id is mapped to a slide
            // id.
            var slideId = PPTUtil.GetSlideIdByVerId(PPTApp.App.ActiveWindow.Selection.SlideRange[1]);

            // Clearing all four check marks first leaves at most one of them marked afterwards.
            ResetStatus();

            // When the slide is not cached, the status items are reset, but the status menu label
            // and image are left unchanged.
            CXPPTSlideItem slideItem = CommonUtil.DocDic[pptKey].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();

            if (slideItem != null)
            {
                if (slideItem != null)
                {
                    // Enum.Parse throws if status is not an ESlideStatus name. For "none", the
                    // menu shows the plain label with the default image and "无状态" gets the check
                    // mark. Any other status shows its enum description as the label and a
                    // status-specific image.
                    var eSlideStatus = (ESlideStatus)Enum.Parse(typeof(ESlideStatus), slideItem.status);
                    if (slideItem.status.Equals(ESlideStatus.none.ToString()))
                    {
                        _statusLabel = "状态\n";

                        _statusImage = Resources.status;

                        _wzt = "无状态" + ConstUtil.CheckString;
                        RefreshControl(ConstUtil.WztButton);


                    }
                    else
                    {
                        _statusLabel = EnumUtil.GetEnumDescription(eSlideStatus) + "\n";
                        _statusImage = CommonUtil.GetImageByStatus(eSlideStatus);

                        SetStatus(eSlideStatus);
                    }
                }

                // Redraws the status menu so it picks up the new label and image.
                RefreshControl(ConstUtil.MenuStatus);
            }
        }

        /// <summary>
        /// 设置状态
        /// </summary>
        /// <param name="es"></param>
        private static void SetStatus(ESlideStatus es)
        {
            // The status's enum description is matched against the four label texts, which
            // ResetStatus has just set to plain names. For example, a description of "进行中" equals
            // _jxz, which becomes "进行中" plus CheckString. A description that matches none of the
            // first three marks _ywc.
            var s = EnumUtil.GetEnumDescription(es);
            if (_wzt.Equals(s))
            {
                _wzt += ConstUtil.CheckString;
            }
            else if (_dcl.Equals(s))
            {
                _dcl += ConstUtil.CheckString;
            }
            else if (_jxz.Equals(s))
            {
                _jxz += ConstUtil.CheckString;
            }
            else
            {
                _ywc += ConstUtil.CheckString;
            }

            // Only the status menu is redrawn here; the item buttons were redrawn by ResetStatus
            // before the mark was appended.
            RefreshControl(ConstUtil.MenuStatus);
        }

        /// <summary>
        /// 修改幻灯片状态
        /// </summary>
        private static void ResetStatus()
        {
            // 状态

            _wzt = "无状态";
            // Each label goes back to its plain name, dropping any CheckString, and its button is
            // redrawn right after.
            RefreshControl(ConstUtil.WztButton);

            _dcl = "待处理";
            RefreshControl(ConstUtil.DclButton);

            _jxz = "进行中";
            RefreshControl(ConstUtil.JxzButton);

            _ywc = "已完成";
            RefreshControl(ConstUtil.YwcButton);
        }
        #endregion

        /// <summary>
        /// 刷新版本
        /// </summary>
        public static async void RefreshSlideVersion()
        {
            // The presentation key is read before the try block, so a failure reading the tag is
            // not logged by the catch below.
            var pptKey = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];

            try
            {
                // Needs a logged-in user and a document flagged valid; otherwise the label and
                // button are left as they were.
                if (NetworkUtil.CurrentUser == null || !_isValidDoc)
                {
                    return;
                }

                var branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];

                // This default is kept when the presentation has no branch tag, more than one
                // slide is selected, or the slide is not cached with a version list. Otherwise the
                // count of versionList entries is shown; for example, three entries give "版本
                // (3)\n".
                _versionLabel = "未上传\n";
                if (!string.IsNullOrEmpty(branchId) && PPTApp.App.ActiveWindow.Selection.SlideRange.Count == 1)
                {
                    var slideId = PPTUtil.GetSlideIdByVerId(PPTApp.App.ActiveWindow.Selection.SlideRange[1]);
                    var slideItem = CommonUtil.DocDic[pptKey].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();

                    if (slideItem != null
                        && slideItem.versionList != null)
                    {
                        _versionLabel = "版本 (" + slideItem.versionList.Count + ")\n";
                    }
                }

                // Redrawn in every case that passes the guard, so an earlier count is replaced
                // even when the default applies.
                RefreshControl(ConstUtil.VersionButton);
            }
            catch (Exception ex)
            {
                log.Error(nameof(RefreshSlideVersion), ex);
            }
        }

        /// <summary>
        /// 刷新讨论
        /// </summary>
        public static async void RefreshSlideOpenedChat()
        {
            try
            {
                // Same guard as RefreshSlideVersion: with no user or no valid document, the
                // discussion button is left untouched.
                if (NetworkUtil.CurrentUser == null || !_isValidDoc)
                {
                    return;
                }

                var branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];

                // The label is reset to its plain text on every call before any count is applied.
                _chatLabel = "讨论\n";

                if (!string.IsNullOrEmpty(branchId) && PPTApp.App.ActiveWindow.Selection.SlideRange.Count == 1)
                {
                    var slide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                    var slideVerId = slide.Tags[ConstUtil.SlideVersionIdKey];
                    var slideId = PPTUtil.GetSlideIdByVerId(slide);

                    // A slide that IsCXSlide rejects keeps the plain label, and no request is
                    // sent.
                    if (!PPTUtil.IsCXSlide(slideVerId))
                    {
                        RefreshControl(ConstUtil.ChatButton);
                        return;
                    }

                    // The request only has to return a non-null result. The number shown comes
                    // from CommonUtil.OpenedChatCnt; for example, 2 gives "讨论 (2)\n", while 0
                    // keeps the plain label.
                    var response = await NetworkUtil.getSlideOpenedChatUrl(slideId);

                    if (response != null && response.result != null && CommonUtil.OpenedChatCnt > 0)
                    {
                        _chatLabel = "讨论 (" + CommonUtil.OpenedChatCnt + ")\n";
                    }
                }

                // Exceptions, including failures of the awaited request, are swallowed, and in
                // that case the button is not redrawn.
                RefreshControl(ConstUtil.ChatButton);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #region 协同

        /// <summary>
        /// 刷新【协同关联】
        /// </summary>
        /// <param name="HwndInt"></param>
        /// <param name="flag">是否当打开帮助面板时，窗体Visible属性为false时显示，不更新页面</param>
        private void RefreshCollaPane(int HwndInt, bool flag = true)
        {
            if (NetworkUtil.CurrentUser == null)
            {
                return;
            }

            // Same reuse-or-create pattern as the resource pane: an existing pane is only made
            // visible, and with flag false nothing is created.
            if (HwndCollaPaneDic.ContainsKey(HwndInt))
            {
                if (!HwndCollaPaneDic[HwndInt].Visible)
                {
                    HwndCollaPaneDic[HwndInt].Visible = true;
                }
            }
            else
            {
                if (flag)
                {
                    // 协同关联
                    var userControl = new CollaPanel();
                    CollaPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
                    CollaPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                    CollaPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                    CollaPane.Width = CommonUtil.GetPanelWidth();
                    // CollaCustomPane_VisibleChanged removes the active window's entry once its
                    // pane is hidden.
                    CollaPane.VisibleChanged += CollaCustomPane_VisibleChanged;

                    PPTUtil.EnableEvent = false;

                    PPTUtil.EnableEvent = true;
                    if (!HwndCollaPaneDic.ContainsKey(HwndInt))
                    {
                        HwndCollaPaneDic.Add(HwndInt, CollaPane);
                    }

                    CollaPane.Visible = true;
                }
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="HwndInt"></param>
        private void AddNewColla(int HwndInt)
        {
            // Hides every registered collaboration pane across all windows before creating one;
            // keys are copied with ToList so the loop does not enumerate the live key collection.
            foreach (var k in HwndCollaPaneDic.Keys.ToList())
            {
                HwndCollaPaneDic[k].Visible = false;
            }

            // 协同关联
            var userControl = new CollaPanel();
            // The new pane is registered but left hidden; showing it is up to the caller.
            // Dictionary.Add throws if HwndInt is still a key.
            CollaPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
            CollaPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            CollaPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
            CollaPane.Width = CommonUtil.GetPanelWidth();
            CollaPane.VisibleChanged += CollaCustomPane_VisibleChanged;

            HwndCollaPaneDic.Add(HwndInt, CollaPane);
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void CollaCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            // The active window's handle, not the sender, decides which entry is checked, and the
            // entry is removed only when that window's pane is hidden. There is no try/catch here,
            // so a failure reading ActiveWindow reaches the event's raiser.
            var HwndInt = PPTApp.App.ActiveWindow.HWND;
            if (HwndCollaPaneDic.ContainsKey(HwndInt))
            {
                if (!HwndCollaPaneDic[HwndInt].Visible)
                {
                    HwndCollaPaneDic.Remove(HwndInt);
                }
            }
        }
        #endregion

        #region 超文档
        /// <summary>
        /// 刷新【超文档】
        /// </summary>
        /// <param name="HwndInt"></param>
        /// <param name="flag">是否当打开帮助面板时，窗体Visible属性为false时显示，不更新页面</param>
        private void RefreshSuperDocPane(int HwndInt, bool flag = true)
        {
            // The space type defaults to the user's current space. For a valid document whose
            // SpaceType tag is non-empty, the document's own type wins. For example, a user
            // currently in a personal space who opens a document tagged with another space type
            // gets SpaceSuperDocPanel.
            var spaceType = NetworkUtil.CurrentUser?.curSpaceType;

            var pptSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];

            if (_isValidDoc && !string.IsNullOrEmpty(pptSpaceType))
            {
                spaceType = pptSpaceType;
            }

            // The tag read above happens before this check; without a user, the method returns
            // without touching any pane.
            if (NetworkUtil.CurrentUser == null)
            {
                return;
            }
            if (HwndSuperDocPaneDic.ContainsKey(HwndInt))
            {
                if (!HwndSuperDocPaneDic[HwndInt].Visible)
                {
                    HwndSuperDocPaneDic[HwndInt].Visible = true;
                }
            }
            else
            {
                if (flag)
                {
                    UserControl userControl;
                    // A personal space ("user") gets SuperDocPanel; any other type gets
                    // SpaceSuperDocPanel.
                    if (spaceType.Equals(ESpaceType.user.ToString()))
                    {
                        userControl = new SuperDocPanel();
                    }
                    else
                    {
                        userControl = new SpaceSuperDocPanel();
                    }

                    SuperDocPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
                    SuperDocPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                    SuperDocPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                    SuperDocPane.Width = CommonUtil.GetPanelWidth();
                    // SuperDocCustomPane_VisibleChanged drops the entry when this window's pane is
                    // hidden. The next call then rebuilds it, re-evaluating spaceType, so the
                    // panel type can differ.
                    SuperDocPane.VisibleChanged += SuperDocCustomPane_VisibleChanged;

                    PPTUtil.EnableEvent = false;
                    PPTUtil.EnableEvent = true;

                    if (!HwndSuperDocPaneDic.ContainsKey(HwndInt))
                    {
                        HwndSuperDocPaneDic.Add(HwndInt, SuperDocPane);
                    }

                    SuperDocPane.Visible = true;
                }
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="HwndInt"></param>
        private void AddNewSuperPanel(string spaceType, int HwndInt)
        {
            try
            {
                // Hides every super doc pane in all windows, then builds a pane for the given
                // spaceType and registers it hidden.
                foreach (var k in HwndSuperDocPaneDic.Keys.ToList())
                {
                    HwndSuperDocPaneDic[k].Visible = false;
                }
                UserControl userControl;
                if (spaceType.Equals(ESpaceType.user.ToString()))
                {
                    userControl = new SuperDocPanel();
                }
                else
                {
                    userControl = new SpaceSuperDocPanel();
                }
                SuperDocPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
                SuperDocPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                SuperDocPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                SuperDocPane.Width = CommonUtil.GetPanelWidth();
                SuperDocPane.VisibleChanged += SuperDocCustomPane_VisibleChanged;
                // Any exception, including Add finding HwndInt already present, is swallowed by
                // the catch below.
                HwndSuperDocPaneDic.Add(HwndInt, SuperDocPane);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void SuperDocCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                // Errors reading the active window are absorbed by the catch; an entry is removed
                // only when that window's pane is hidden.
                var hWnd = PPTApp.App.ActiveWindow.HWND;
                if (HwndSuperDocPaneDic.ContainsKey(hWnd))
                {
                    if (!HwndSuperDocPaneDic[hWnd].Visible)
                    {
                        HwndSuperDocPaneDic.Remove(hWnd);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion

        #region 搜索

        /// <summary>
        /// 刷新【搜索】
        /// </summary>
        /// <param name="HwndInt"></param>
        /// <param name="flag">是否当打开帮助面板时，窗体Visible属性为false时显示，不更新页面</param>
        private void RefreshSearchPane(int HwndInt, bool flag = true)
        {
            // Same reuse-or-create pattern for the search panel; without a user nothing happens.
            if (NetworkUtil.CurrentUser == null)
            {
                return;
            }

            if (HwndSearchPaneDic.ContainsKey(HwndInt))
            {
                if (!HwndSearchPaneDic[HwndInt].Visible)
                {
                    HwndSearchPaneDic[HwndInt].Visible = true;
                }
            }
            else
            {
                if (flag)
                {
                    // 搜索
                    var userControl = new searchPanel();
                    SearchPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
                    SearchPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                    SearchPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                    SearchPane.Width = CommonUtil.GetPanelWidth();
                    // SearchSlideCustomPane_VisibleChanged removes the active window's entry once
                    // its pane is hidden.
                    SearchPane.VisibleChanged += SearchSlideCustomPane_VisibleChanged;

                    PPTUtil.EnableEvent = false;
                    PPTUtil.EnableEvent = true;
                    if (!HwndSearchPaneDic.ContainsKey(HwndInt))
                    {
                        HwndSearchPaneDic.Add(HwndInt, SearchPane);
                    }

                    SearchPane.Visible = true;
                }
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="HwndInt"></param>
        private void AddNewSearch(int HwndInt)
        {
            // Hides the search pane of every window before a new, hidden pane is registered for
            // HwndInt; Add throws if that key is still present.
            foreach (var k in HwndSearchPaneDic.Keys.ToList())
            {
                HwndSearchPaneDic[k].Visible = false;
            }
            // 搜索
            var userControl = new searchPanel();
            SearchPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
            SearchPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            SearchPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
            SearchPane.Width = CommonUtil.GetPanelWidth();
            SearchPane.VisibleChanged += SearchSlideCustomPane_VisibleChanged;

            HwndSearchPaneDic.Add(HwndInt, SearchPane);
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void SearchSlideCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                var hWnd = PPTApp.App.ActiveWindow.HWND;
                // The entry is removed only when the active window's search pane is hidden; any
                // error is ignored.
                if (HwndSearchPaneDic.ContainsKey(hWnd))
                {
                    if (!HwndSearchPaneDic[hWnd].Visible)
                    {
                        HwndSearchPaneDic.Remove(hWnd);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion

        #region AI生成PPT
        /// <summary>
        /// 刷新【AI生成PPT】
        /// </summary>
        /// <param name="HwndInt"></param>
        /// <param name="flag">是否当打开帮助面板时，窗体Visible属性为false时显示，不更新页面</param>
        private void RefreshGenPPTPane(int HwndInt, bool flag = true)
        {
            // Same pattern as the search pane, but any exception is logged under this method's
            // name instead of propagating.
            try
            {
                if (NetworkUtil.CurrentUser == null)
                {
                    return;
                }
                if (HwndGenPPTPaneDic.ContainsKey(HwndInt))
                {
                    if (!HwndGenPPTPaneDic[HwndInt].Visible)
                    {
                        HwndGenPPTPaneDic[HwndInt].Visible = true;
                    }
                }
                else
                {
                    if (flag)
                    {
                        // AI生成PPT
                        var userControl = new GenPPTPanel();
                        GenPPTPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
                        GenPPTPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                        GenPPTPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                        GenPPTPane.Width = CommonUtil.GetPanelWidth();
                        // GenPPTCustomPane_VisibleChanged removes the active window's entry once
                        // its pane is hidden.
                        GenPPTPane.VisibleChanged += GenPPTCustomPane_VisibleChanged;

                        PPTUtil.EnableEvent = false;
                        PPTUtil.EnableEvent = true;
                        if (!HwndGenPPTPaneDic.ContainsKey(HwndInt))
                        {
                            HwndGenPPTPaneDic.Add(HwndInt, GenPPTPane);
                        }

                        GenPPTPane.Visible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(RefreshGenPPTPane), ex);
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="HwndInt"></param>
        private void AddNewGentPPT(int HwndInt)
        {
            // Hides the AI generation pane in every window, then registers a new, hidden pane for
            // HwndInt; Add throws on an existing key.
            foreach (var k in HwndGenPPTPaneDic.Keys.ToList())
            {
                HwndGenPPTPaneDic[k].Visible = false;
            }
            // AI生成PPT
            var userControl = new GenPPTPanel();
            GenPPTPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
            GenPPTPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            GenPPTPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
            GenPPTPane.Width = CommonUtil.GetPanelWidth();
            GenPPTPane.VisibleChanged += GenPPTCustomPane_VisibleChanged;

            HwndGenPPTPaneDic.Add(HwndInt, GenPPTPane);
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void GenPPTCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                var hWnd = PPTApp.App.ActiveWindow.HWND;
                if (HwndGenPPTPaneDic.ContainsKey(hWnd))
                {
                    if (!HwndGenPPTPaneDic[hWnd].Visible)
                    {
                        HwndGenPPTPaneDic.Remove(hWnd);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion

        #region 智能生图
        /// <summary>
        /// 刷新【AI优化内容】
        /// </summary>
        /// <param name="HwndInt"></param>
        private void RefreshOptimizeContentPane(int HwndInt)
        {
            try
            {
                // In PowerPoint, the pane registered for this window becomes the current pane;
                // visibility is not changed anywhere in this method.
                if (PPTApp.IsPowerPoint == true && HwndOptimizeContentPaneDic.ContainsKey(HwndInt))
                {
                    this.OptimizeContentPane = HwndOptimizeContentPaneDic[HwndInt];
                }
                else
                {
                    // Outside PowerPoint, one pane can serve several windows. For example, after
                    // window 100 has created a pane, window 200 with no entry reuses that same
                    // pane, and nothing is registered for 200.
                    if (PPTApp.IsPowerPoint == false && (this.OptimizeContentPane != null || HwndOptimizeContentPaneDic.ContainsKey(HwndInt)))
                    {
                        // 非 PowerPoint 宿主：该窗口还没有窗格时沿用已有的窗格
                        this.OptimizeContentPane = HwndOptimizeContentPaneDic.ContainsKey(HwndInt) ? HwndOptimizeContentPaneDic[HwndInt] : this.OptimizeContentPane;
                    }
                    else
                    {
                        // AI优化内容
                        var userControl = new OptimizeContentPanel();
                        // Reached when PowerPoint has no entry for this window, or, outside
                        // PowerPoint, when there is neither a current pane nor an entry; the new
                        // pane is registered but not shown.
                        OptimizeContentPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControl, _cxMenu);
                        OptimizeContentPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                        OptimizeContentPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                        OptimizeContentPane.Width = CommonUtil.GetPanelWidth();
                        OptimizeContentPane.VisibleChanged += OptimizeContentCustomPane_VisibleChanged;

                        HwndOptimizeContentPaneDic.Add(HwndInt, OptimizeContentPane);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged under this method's name and the current pane is left as
                // it was.
                log.Error(nameof(RefreshOptimizeContentPane), ex);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void OptimizeContentCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                var hWnd = PPTApp.App.ActiveWindow.HWND;
                // The entry is removed only when the active window's pane is hidden; any error is
                // ignored.
                if (HwndOptimizeContentPaneDic.ContainsKey(hWnd))
                {
                    if (!HwndOptimizeContentPaneDic[hWnd].Visible)
                    {
                        HwndOptimizeContentPaneDic.Remove(hWnd);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// 刷新【AI图片取词】
        /// </summary>
        /// <param name="HwndInt"></param>
        /// <param name="flag">是否当打开帮助面板时，窗体Visible属性为false时显示，不更新页面</param>
        private void RefreshSmartPicturePane(int HwndInt, bool flag = true)
        {
            // Same reuse-or-create pattern for the image text panel; without a user nothing
            // happens.
            if (NetworkUtil.CurrentUser == null)
            {
                return;
            }
            if (HwndSmartPicturePaneDic.ContainsKey(HwndInt))
            {
                if (!HwndSmartPicturePaneDic[HwndInt].Visible)
                {
                    HwndSmartPicturePaneDic[HwndInt].Visible = true;
                }
            }
            else
            {
                if (flag)
                {
                    // AI图片取词
                    var customTaskPaneControl = new OptimizeImageTextPanel();
                    SmartPicturePane = Globals.ThisAddIn.CustomTaskPanes.Add(customTaskPaneControl, _cxMenu);
                    SmartPicturePane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                    SmartPicturePane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                    SmartPicturePane.Width = CommonUtil.GetPanelWidth();
                    // SmartPictureCustomPane_VisibleChanged receives this pane's visibility
                    // changes.
                    SmartPicturePane.VisibleChanged += SmartPictureCustomPane_VisibleChanged;

                    PPTUtil.EnableEvent = false;
                    PPTUtil.EnableEvent = true;
                    if (!HwndSmartPicturePaneDic.ContainsKey(HwndInt))
                    {
                        HwndSmartPicturePaneDic.Add(HwndInt, SmartPicturePane);
                    }

                    SmartPicturePane.Visible = true;
                }
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="HwndInt"></param>
        private void AddNewSmartPicture(int HwndInt)
        {
            // Hides the image text pane in every window before a new one is created.
            foreach (var k in HwndSmartPicturePaneDic.Keys.ToList())
            {
                HwndSmartPicturePaneDic[k].Visible = false;
            }
            // AI图片取词
            var customTaskPaneControl = new OptimizeImageTextPanel();

            SmartPicturePane = Globals.ThisAddIn.CustomTaskPanes.Add(customTaskPaneControl, _cxMenu);
            SmartPicturePane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            SmartPicturePane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
            SmartPicturePane.Width = CommonUtil.GetPanelWidth();
            SmartPicturePane.VisibleChanged += SmartPictureCustomPane_VisibleChanged;


            // The new pane is registered hidden; Add throws if HwndInt is still a key.
            HwndSmartPicturePaneDic.Add(HwndInt, SmartPicturePane);
        }

        #endregion

    }
}

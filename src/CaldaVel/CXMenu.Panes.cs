/*
 * Manages the right-docked task panes for the shared document, slide version history and chat, and
 * keeps the ribbon buttons in step with them. Each kind of pane is cached in a dictionary keyed by
 * window handle. Version panes also add the slide's version-id tag to the key, and chat panes add
 * the slide name, so a pane is built once per key and then reused. The version and chat refreshes
 * hide every cached pane of that kind before showing the one for the current key. When a new pane
 * is created, PPTUtil.EnableEvent is switched off while the older panes are hidden, so the
 * VisibleChanged handlers don't uncheck the button. Slide-selection handlers run these refreshes
 * and ask DocService for the slide's status and likes, which set the status image, the position
 * toggles and their related buttons.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View;
using CaldaVel.View.Chat;
using CaldaVel.View.SharedDoc;
using CaldaVel.View.SlideVersion;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;
using Point = System.Drawing.Point;
using TextBox = System.Windows.Forms.TextBox;
namespace CaldaVel
{
    public partial class CXMenu : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        #region 判断共同编辑窗格

        // 检查共同编辑窗格并将其链接到演示文稿编辑窗口
        private void RefreshSharedDocPane(int HwndInt)
        {
            // In PowerPoint each window handle gets its own shared-document pane, and a handle
            // already in HwndSharedDocPaneDic just makes its pane current again.
            if (PPTApp.IsPowerPoint == true &&
                HwndSharedDocPaneDic.ContainsKey(HwndInt))
            {
                SharedDocPane = HwndSharedDocPaneDic[HwndInt];
            }
            else if (PPTApp.IsPowerPoint == false &&
                (SharedDocPane != null || HwndSharedDocPaneDic.ContainsKey(HwndInt)))
            {
                // 非 PowerPoint 时各窗口共用已有窗格：当前窗口未登记时沿用它
                if (HwndSharedDocPaneDic.ContainsKey(HwndInt))
                {
                    // When the handle is not registered, SharedDocPane keeps pointing to the pane
                    // built earlier. Outside PowerPoint a pane is therefore created only once,
                    // when SharedDocPane is still null and the handle is unknown.
                    SharedDocPane = HwndSharedDocPaneDic[HwndInt];
                }
            }
            else
            {
                // 自定义 UserControl
                UserControl sharedDocControl = new SharedDocPanel();
                // This branch is reached only when the handle is not in the dictionary, so the Add
                // below never meets a duplicate key.
                SharedDocPane = Globals.ThisAddIn.CustomTaskPanes.Add(sharedDocControl, "彩漩");
                SharedDocPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;  // 设置位置
                SharedDocPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange; // 禁止位置调整

                SharedDocPane.Width = CommonUtil.GetPanelWidth();
                SharedDocPane.VisibleChanged += SharedDocCustomPane_VisibleChanged;

                HwndSharedDocPaneDic.Add(HwndInt, SharedDocPane);
            }
        }

        // 面板关闭时同步按钮的选中状态
        private void SharedDocCustomPane_VisibleChanged(object sender, EventArgs e)
        {
            // This reads the SharedDocPane field rather than sender, so the button follows
            // whichever pane is current when any registered pane changes visibility.
            this.btnSharedDoc.Checked = SharedDocPane.Visible;
        }

        #endregion

        #region 判断历史版本窗格

        // 检查历史版本窗格并将其链接到演示文稿编辑窗口
        public void RefreshVersionPane(int HwndInt)
        {
            try
            {
                // 是否开启状态
                if (this.btnVersion.Checked)
                {
                    // Version panes are keyed by the handle text joined to the slide's version-id
                    // tag. For example, handle 1234 and tag "v9" give "1234v9". If reading
                    // Selection.SlideRange throws, for instance with no slide selected, the outer
                    // catch ends the method and leaves the panes unchanged.
                    string currentSlideVersionId = PPTApp.App.ActiveWindow.Selection.SlideRange.Tags[ConstUtil.SlideVersionIdKey];
                    // 如果已经有窗格满足条件就显示
                    if (HwndVersionPaneDic.ContainsKey(HwndInt.ToString() + currentSlideVersionId))
                    {
                        // 之前的窗格关掉
                        foreach (string key in HwndVersionPaneDic.Keys)
                        {
                            // Each pane is hidden inside its own try, so one pane that throws does
                            // not stop the loop from hiding the rest.
                            try
                            {
                                HwndVersionPaneDic[key].Visible = false;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        // 当前窗格打开
                        VersionPane = HwndVersionPaneDic[HwndInt.ToString() + currentSlideVersionId];
                        // 版本信息刷新
                        (((ElementHost)((SlideVersionPanel)VersionPane.Control).Controls[0]).Child as ucSlideVersion).LoadVersionList();
                        // LoadVersionList runs first. It reaches the WPF ucSlideVersion through
                        // the ElementHost at Controls[0] of SlideVersionPanel. With any other
                        // child layout that line throws, and the outer catch skips showing the
                        // pane.
                        VersionPane.Visible = true;
                    }
                    // 没有对应的窗格，说明是新窗口
                    else
                    {
                        // 未开启状态，直接退出
                        if (!this.btnVersion.Checked) return;

                        // 自定义 UserControl
                        UserControl historyControl = new SlideVersionPanel();
                        VersionPane = Globals.ThisAddIn.CustomTaskPanes.Add(historyControl, "彩漩");
                        VersionPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;  // 设置位置
                        VersionPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange; // 禁止位置调整

                        VersionPane.Width = CommonUtil.GetPanelWidth();
                        VersionPane.VisibleChanged += CustomVersionPane_VisibleChanged;

                        // 防止联动,因为关闭容易触发联动
                        PPTUtil.EnableEvent = false;
                        // While EnableEvent is false, CustomVersionPane_VisibleChanged returns
                        // early, so hiding the older panes does not uncheck btnVersion as the new
                        // pane opens.
                        foreach (string key in HwndVersionPaneDic.Keys)
                        {
                            try
                            {
                                HwndVersionPaneDic[key].Visible = false;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                        PPTUtil.EnableEvent = true;

                        // The key was checked absent above, so this Add does not throw.
                        HwndVersionPaneDic.Add(HwndInt.ToString() + currentSlideVersionId, VersionPane);
                        VersionPane.Visible = true;
                    }
                }
                // 按钮状态为关闭所有历史版本窗格关闭
                else
                {
                    // When the button is off, every cached version pane is hidden but stays in the
                    // dictionary to be reused later.
                    foreach (string key in HwndVersionPaneDic.Keys)
                    {
                        try
                        {
                            HwndVersionPaneDic[key].Visible = false;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void CustomVersionPane_VisibleChanged(object sender, EventArgs e)
        {
            // The handler reads the VersionPane field, not sender, so it reports the current
            // pane's visibility whichever pane raised the event.
            if (PPTUtil.EnableEvent)
            {
                this.btnVersion.Checked = VersionPane.Visible;
            }
            else
            {
                return;
            }

            // Runs only with events enabled. A hidden current pane leaves btnVersion unchecked.
            if (!VersionPane.Visible)
            {
                this.btnVersion.Checked = false;
            }
        }

        private void CustomChatPane_VisibleChanged(object sender, EventArgs e)
        {
            // Same pattern as the version handler, using ChatPane and btnChat, and silenced by the
            // same EnableEvent flag.
            if (PPTUtil.EnableEvent)
            {
                this.btnChat.Checked = ChatPane.Visible;
            }
            else
            {
                return;
            }

            if (!ChatPane.Visible)
            {
                this.btnChat.Checked = false;
            }
        }

        private async void CustomVersionPane_SlideSelectionChanged(SlideRange slideRange)
        {
            // The version pane and open-chat count refresh only for a logged-in user, with events
            // enabled, on a presentation that IsCXPresention accepts. Like and slide status are
            // fetched in both branches.
            if (UserUtil.IsLogin && PPTUtil.EnableEvent && PPTUtil.IsCXPresention(null))
            {
                RefreshVersionPane(PPTApp.App.ActiveWindow.HWND);
                // ChangeLikeStatus and ChangeSlideStatus are async void and are not awaited. Both
                // requests run at once, and their results can arrive in either order.
                ChangeLikeStatus();
                ChangeSlideStatus();

                // 聊天窗口需要联动
                RefreshOpenChatCount();
            }
            else
            {
                ChangeLikeStatus();
                ChangeSlideStatus();
            }
        }

        private void CustomChatPane_SlideSelectionChanged(SlideRange slideRange)
        {
            if (PPTUtil.EnableEvent)
            {
                // The chat pane is refreshed for the active window only while events are enabled,
                // so changes made during pane switching don't loop back.
                RefreshChatPane(PPTApp.App.ActiveWindow.HWND);
            }
        }
        private async void ChangeSlideStatus()
        {
            // 获取当前显示页状态
            var statusResult = await DocService.GetDocStatus(PPTApp.App.ActivePresentation.FullName,
                    PPTApp.App.ActiveWindow.Selection.SlideRange.Tags[ConstUtil.SlideVersionIdKey]);

            // Code 0 shows the status image for data and code 1 shows the none image. Code 2 tells
            // the user the presentation is not co-built. Any other code shows msg, but only when
            // running in PowerPoint.
            if (statusResult.code == 0)
            {
                this.btnSlideStatus.Image = GetImageByStatus(statusResult.data);
            }
            else if (statusResult.code == 2)
            {
                ThemedMessageBox.Show("提示", "当前演示文稿尚未共建，无法获取聊天记录");
            }
            else if (statusResult.code == 1)
            {
                this.btnSlideStatus.Image = CaldaVel.Properties.Resources.none;
            }
            else
            {
                if (PPTApp.IsPowerPoint)
                {
                    ThemedMessageBox.Show("错误", statusResult.msg);
                }
            }
        }
        private Image GetImageByStatus(ESlideStatus status)
        {
            switch (status)
            {
                case ESlideStatus.todo:
                    return CaldaVel.Properties.Resources.todo;
                case ESlideStatus.doing:
                    return CaldaVel.Properties.Resources.doing;
                case ESlideStatus.done:
                    return CaldaVel.Properties.Resources.done;
                default:
                    return CaldaVel.Properties.Resources.none;
            }
        }

        private async void ChangeLikeStatus()
        {
            // 获取当前显示页状态
            var myCXLikeResult = await DocService.GetLikeWithCount(PPTApp.App.ActivePresentation.FullName,
               PPTApp.App.ActiveWindow.Selection.SlideRange.Tags[ConstUtil.SlideVersionIdKey]);

            // There is no case for code 1 here, so every code other than 0 and 2 goes to the error
            // branch.
            if (myCXLikeResult.code == 0)
            {
                // The indexer overwrites the current user's entry, so repeated calls never hit a
                // duplicate key.
                SlideDataDic[UserUtil.UserId] = myCXLikeResult.data;
                ChangeTBStatus(myCXLikeResult.data);
            }
            else if (myCXLikeResult.code == 2)
            {
                ThemedMessageBox.Show("提示", "当前演示文稿尚未共建，无法获取聊天记录");
            }
            else
            {
                if (PPTApp.IsPowerPoint)
                {
                    ThemedMessageBox.Show("错误", myCXLikeResult.msg);
                }
            }
        }

        private void ChangeTBStatus(List<CXLike> list)
        {
            // A null list leaves every toggle and button as it was.
            if (list == null)
            {
                return;
            }

            // The foreach casts each item, so every item in mnuPostion must be a
            // RibbonToggleButton, and its Tag must be non-null for ToString. For example, likes
            // ["a"] check the toggle tagged "a" and show the gpColl buttons tagged "a". A toggle
            // tagged "b" is unchecked and its buttons are hidden.
            foreach (RibbonToggleButton rb in mnuPostion.Items)
            {
                if (list.Where(cxLike => cxLike.like.Equals(rb.Tag.ToString())).ToList().Count() == 0)
                {
                    rb.Checked = false;
                    ChangeBtnStatus(rb.Tag.ToString(), false);
                }
                else
                {
                    // A toggle that is already checked is skipped, so its buttons' visibility is
                    // not set again.
                    if (!rb.Checked)
                    {
                        rb.Checked = true;
                        ChangeBtnStatus(rb.Tag.ToString(), true);
                    }
                }
            }

        }

        private void ChangeBtnStatus(string tagName, bool visible)
        {
            foreach (RibbonControl ctrl in gpColl.Items)
            {
                // Only RibbonButton items whose non-null Tag matches change visibility. Other
                // controls in gpColl keep their state.
                if (ctrl is RibbonButton && ctrl.Tag != null && ctrl.Tag.ToString().Equals(tagName))
                {
                    ctrl.Visible = visible;
                }
            }
        }

        #endregion

        #region 对话窗格
        // 检查聊天窗格并将其链接到演示文稿编辑窗口
        public void RefreshChatPane(int HwndInt)
        {
            // 字符串定义
            string strSlideName = string.Empty;
            // Chat panes are keyed by handle, slide name and this suffix. For example, handle 1234
            // and slide "Slide3" give "1234Slide3_Chat".
            const string chat = "_Chat";

            try
            {
                // 是否开启状态
                if (this.btnChat.Checked)
                {
                    // Reading the selection can throw, and the outer catch then leaves all chat
                    // panes untouched.
                    strSlideName = PPTApp.App.ActiveWindow.Selection.SlideRange.Name;

                    // 如果已经有窗格满足条件就显示
                    if (HwndChatPaneDic.ContainsKey(HwndInt.ToString() + strSlideName + chat))
                    {
                        // 之前的窗格关掉
                        foreach (string key in HwndChatPaneDic.Keys)
                        {
                            try
                            {
                                HwndChatPaneDic[key].Visible = false;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        // 当前窗格打开
                        ChatPane = HwndChatPaneDic[HwndInt.ToString() + strSlideName + chat];
                        // 聊天窗口刷新
                        (((ElementHost)(ChatPane.Control as ChatPanel).Controls[0]).Child as ucChat).InitData();

                        // InitData on the hosted ucChat reloads the conversation before the reused
                        // pane is shown.
                        ChatPane.Visible = true;
                    }
                    // 没有对应的窗格，说明是新窗口
                    else
                    {
                        // 未开启状态，直接退出
                        if (!this.btnChat.Checked) return;

                        // 自定义 UserControl
                        ChatPanel chatControl = new ChatPanel();
                        ChatPane = Globals.ThisAddIn.CustomTaskPanes.Add(chatControl, "彩漩");
                        ChatPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;  // 设置位置
                        ChatPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange; // 禁止位置调整

                        // The chat pane is 30 pixels wider than the common panel width from
                        // CommonUtil.
                        ChatPane.Width = CommonUtil.GetPanelWidth() + 30;// 聊天框略宽
                        ChatPane.VisibleChanged += CustomChatPane_VisibleChanged;

                        // 防止联动,因为关闭容易触发联动
                        PPTUtil.EnableEvent = false;

                        // 之前的窗格关掉
                        foreach (string key in HwndChatPaneDic.Keys)
                        {
                            try
                            {
                                HwndChatPaneDic[key].Visible = false;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        // EnableEvent was off while the older chat panes were hidden, so
                        // CustomChatPane_VisibleChanged skipped them and btnChat stayed checked.
                        // The flag is restored before the new pane is shown.
                        PPTUtil.EnableEvent = true;

                        // The key was absent in the check above, so this Add does not throw.
                        HwndChatPaneDic.Add(HwndInt.ToString() + strSlideName + chat, ChatPane);
                        ChatPane.Visible = true;
                    }
                }
                // 按钮状态为关闭所有聊天窗格关闭
                else
                {
                    // When the button is off, every cached chat pane is hidden but kept for reuse.
                    foreach (string key in HwndChatPaneDic.Keys)
                    {
                        try
                        {
                            HwndChatPaneDic[key].Visible = false;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region 组件资源清理

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on the disposing path, while base.Dispose
            // runs in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

    }
}

/*
 * Ribbon click handlers for a PowerPoint add-in. Three of them open a side pane or a browser
 * preview, and the fourth uploads the selected slides as new versions. Each handler first runs the
 * same gate: it shows a modal login if nobody is signed in, stops when `NeedForceUpdate` reports
 * true, and checks that the active presentation is a CaldaVel one. The pane handlers then hide
 * every other pane and clear its matching `Hwnd...Dic` before refreshing their own pane for the
 * active window's HWND. Slide upload turns off `PPTUtil.EnableEvent` while it runs and turns it
 * back on on both the success and the failure path.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using CaldaVel.View.Login;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools.Ribbon;
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace CaldaVel
{
    public partial class CXMenu
    {
        /// <summary>
        /// 预览文稿点击事件
        /// </summary>
        private async void btnVersion_Click(object sender, RibbonControlEventArgs e)
        {
            // Any exception in this handler is only logged, so the user gets no message and the
            // toggle keeps whatever state it had.
            try
            {
                // Login gate: after the modal dialog closes, a successful login enables the menu
                // and shows `mnuMyCX`, while a failed or cancelled login unchecks the toggle so it
                // does not stay pressed with no pane open.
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

                // When a forced update is required the handler returns and leaves the toggle's
                // `Checked` state as it is, unlike the other early exits.
                if (NeedForceUpdate())
                {
                    return;
                }

                //判断是否是彩漩文稿
                if (!PPTUtil.IsCXPresention())
                {
                    // Offers to upload a presentation that is not yet a CaldaVel one. Whatever
                    // `NeedUpdateToCX` returns, the button is unchecked and no pane opens, so the
                    // user must click again after uploading.
                    var result = new CXMessage(EMessageType.info, "上传文稿", "将当前文稿上传到彩漩后开始协作。", true, "确定", 0, "取消").ShowDialog();
                    if (result == DialogResult.Cancel)
                    {
                        btnVersion.Checked = false;
                        return;
                    }

                    await NeedUpdateToCX();
                    btnVersion.Checked = false;
                    return;
                }

                // Hides the other panes and clears each one's dictionary, so only the version pane
                // can be shown.
                InvisiblPane(ChatPane);
                HwndChatPaneDic.Clear();
                InvisiblPane(SuperDocPane);
                HwndSuperDocPaneDic.Clear();
                InvisiblPane(NoticePane);
                HwndNoticePaneDic.Clear();
                InvisiblPane(CollaPane);
                HwndCollaPaneDic.Clear();

                // The pane is refreshed for the active window's handle, then its visibility
                // follows the toggle, so unchecking the button hides it. `VersionPane` is tested
                // for null before use.
                RefreshVersionPane(PPTApp.App.ActiveWindow.HWND);
                if (VersionPane != null)
                    VersionPane.Visible = btnVersion.Checked;
            }
            catch (Exception ex)
            {
                log.Error("btnVersion_Click", ex);
            }


        }

        /// <summary>
        /// Opens the online preview. A presentation that is not a CaldaVel one only gets an
        /// information box here and is never offered for upload, and the toggle is not unchecked on
        /// that path.
        /// </summary>
        private async void btnPlayMode_Click(object sender, RibbonControlEventArgs e)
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

            if (!PPTUtil.IsCXPresention())
            {
                MessageBox.Show("当前文稿不是彩漩协作文稿，无法播放。", "播放提醒", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The document id comes from the presentation tag, and the target is the `RegisterUrl`
            // setting joined directly with "preview/" and the id. For example, "X/" and "42" give
            // "X/preview/42", so the setting needs its own trailing separator.
            var docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            Process.Start(ConfigurationManager.AppSettings["RegisterUrl"] + "preview/" + docId);
        }

        /// <summary>
        /// Same gate as the version pane, with one difference: after a successful upload the
        /// handler goes on to open the chat.
        /// </summary>
        private async void btnChat_Click(object sender, RibbonControlEventArgs e)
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
                    btnChat.Checked = false;
                    return;
                }
            }

            if (NeedForceUpdate())
            {
                return;
            }

            //判断是否是彩漩文稿
            if (!PPTUtil.IsCXPresention())
            {
                var result = new CXMessage(EMessageType.info, "上传文稿", "将当前文稿上传到彩漩后开始协作。", true, "确定", 0, "取消").ShowDialog();

                if (result == DialogResult.Cancel)
                {
                    btnChat.Checked = false;
                    return;
                }

                // A failed upload unchecks the chat button and stops.
                if (!await NeedUpdateToCX())
                {
                    btnChat.Checked = false;
                    return;
                }
            }

            // Discussion works on one slide at a time, so selecting several slides cancels the
            // action and unchecks the button.
            if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
            {
                MessageBox.Show(PPTApp.Instance, "不能选中多个幻灯片讨论。", "讨论提醒", MessageBoxButtons.OK, MessageBoxIcon.Information);
                btnChat.Checked = false;
                return;
            }

            InvisiblPane(SuperDocPane);
            HwndSuperDocPaneDic.Clear();
            InvisiblPane(VersionPane);
            HwndVersionPaneDic.Clear();
            InvisiblPane(NoticePane);
            HwndNoticePaneDic.Clear();
            InvisiblPane(CollaPane);
            HwndCollaPaneDic.Clear();

            RefreshChatPane(PPTApp.App.ActiveWindow.HWND);
            // This can only turn the chat pane off: it hides a visible pane when the button is
            // unchecked, and otherwise leaves whatever `RefreshChatPane` set.
            if (ChatPane != null && ChatPane.Visible)
                ChatPane.Visible = btnChat.Checked;
        }

        #region 版本预览

        /// <summary>
        /// 上传幻灯片点击事件
        /// </summary>
        private async void btnUploadSlides_Click(object sender, RibbonControlEventArgs e)
        {
            // The presentation is captured before any dialog runs, and its branch tag is read
            // later to apply the versions.
            var presentation = PPTApp.App.ActivePresentation;
            // Stays true unless a version-apply call returns a `NotFound` error.
            bool isVerify = true;
            //已在云端的幻灯片
            List<Slide> versionSLiLst = new List<Slide>();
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

                //判断是否是彩漩文稿
                if (!PPTUtil.IsCXPresention())
                {
                    var result = new CXMessage(EMessageType.info, "上传文稿", "将当前文稿上传到彩漩后开始协作。", true, "确定", 0, "取消").ShowDialog();
                    if (result == DialogResult.Cancel)
                    {
                        return;
                    }

                    // A presentation that is not a CaldaVel one only gets the upload offer, and
                    // the handler ends without uploading slides.
                    isVerify = await NeedUpdateToCX();
                    return;
                }

                if (!PPTUtil.SelSlide())
                {
                    MessageBox.Show((PPTApp.Instance), "未选择幻灯片，无法上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }


                PPTUtil.EnableEvent = false;
                //选中的幻灯片
                List<Slide> sliList = new List<Slide>();
                List<Slide> rowSLiLst = new List<Slide>();
                // `SlideRange` is a 1-based COM collection, so the loop runs from 1 to `Count`.
                // Slides that already carry a version id tag are also collected into
                // `versionSLiLst`.
                for (int i = 1; i <= PPTApp.App.ActiveWindow.Selection.SlideRange.Count; i++)
                {
                    var item = PPTApp.App.ActiveWindow.Selection.SlideRange[i];
                    sliList.Add(item);
                    rowSLiLst.Add(item);
                    if (!string.IsNullOrEmpty(item.Tags[ConstUtil.SlideVersionIdKey]))
                    {
                        versionSLiLst.Add(item);
                    }
                }
                // Sorting by `SlideNumber` makes the upload follow the order of the deck, not the
                // order of the selection.
                sliList = sliList.OrderBy(p => p.SlideNumber).ToList();
                rowSLiLst = rowSLiLst.OrderBy(p => p.SlideNumber).ToList();
                LoaderUtil.ShowLoadingForm();
                string msg = await PPTUtil.UploadSlide(sliList);
                LoaderUtil.CloseLoadingForm();
                PPTUtil.EnableEvent = true;
                // "1" signals that every slide uploaded successfully.
                if (msg.Equals("1"))
                {
                    //内容更新
                    var applyResult = MessageBox.Show((PPTApp.Instance), "上传完成，是否直接应用为最新版本？", "上传版本", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    if (applyResult == DialogResult.OK)
                    {
                        #region 应用本次修改
                        // The apply step only covers slides that already had a version id before
                        // the upload, but it reads their tag now. A `NotFound` on any of them
                        // marks the whole apply as failed, and other errors do not change
                        // `isVerify`.
                        var BranchId = presentation.Tags[ConstUtil.PPTBranchKey];
                        foreach (var item in versionSLiLst)
                        {
                            //应用本次修改
                            var checkrsp = await NetworkUtil.modifyAtomVersion(BranchId, item.Tags[ConstUtil.SlideVersionIdKey]);
                            if (checkrsp != null && checkrsp.error != null && checkrsp.error.code.Equals(CXError.NotFound))
                            {
                                isVerify = false;
                            }
                        }
                        if (isVerify)
                        {
                            // PowerPoint is brought to the foreground first so the result box is
                            // not hidden behind other windows.
                            DllUtil.SetForegroundWindow(PPTApp.Handle);
                            MessageBox.Show((PPTApp.Instance), "应用成功。", "应用提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            DllUtil.SetForegroundWindow(PPTApp.Handle);
                            MessageBox.Show((PPTApp.Instance), "应用失败。", "应用提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        #endregion
                    }
                    // The version list is refreshed for the uploaded slides whether or not the
                    // user chose to apply them.
                    RefreshVersionList(sliList);
                }
                else
                {
                    // Turns the failure code into page names. For example, "0#2、#5、" loses its
                    // first character, giving "#2、#5、", then becomes "第2、第5、", then "第2页、第5页、",
                    // and finally loses its last character, giving "第2页、第5页".
                    msg = msg.Substring(1, msg.Length - 1);
                    msg = msg.Replace("#", "第");
                    msg = msg.Replace("、", "页、");
                    msg = msg.Substring(0, msg.Length - 1);
                    MessageBox.Show((PPTApp.Instance), "当前文稿中" + msg + "幻灯片上传失败，请重新上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                sliList = null;
            }
            catch (Exception ex)
            {
                LoaderUtil.CloseLoadingForm();
                PPTUtil.EnableEvent = true;
                log.Error("btnUploadSlides_Click", ex);
                MessageBox.Show((PPTApp.Instance), "幻灯片上传失败，请重新上传。", "上传提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion
    }
}

/*
 * Refreshes the slide-related controls of CXMenu for the current selection: the status menu, the
 * assignee menu, the discussion button, the position toggles and the collection buttons. Each
 * refresh first checks the selection and the presentation and slide tags. If the selection or
 * slide does not qualify, it resets its controls to their defaults. Otherwise it awaits a
 * NetworkUtil request and fills the controls from the result. The methods are async void and catch
 * every exception, so callers cannot await them or see failures, and a failure ends a refresh
 * silently.
 */
using System;
using System.Linq;

using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Interop.PowerPoint;

using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.Properties;

namespace CaldaVel
{
    public partial class CXMenu
    {
        /// <summary>
        /// Sets the status menu from the selected slide's server status. It checks the assignee
        /// toggle whose Name is "CX" plus the slide's userId and copies that toggle's image, Id and
        /// wrapped label onto mnuTeamworker.
        /// </summary>
        private async void RefreshTeamworkerInfo()
        {
            try
            {
                // Completes before any tag, selection or assignee toggle below is read.
                await RefreshAssignUser("");

                string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
                // A missing branch tag, or a selection of zero or several slides, resets both
                // menus to their default labels and images and clears the assignee Tag.
                if (string.IsNullOrEmpty(branchId) || PPTApp.App.ActiveWindow.Selection.SlideRange.Count != 1)
                {
                    mnuStatus.Label = "状态";
                    mnuStatus.Image = Resources.status;
                    mnuTeamworker.Image = Resources.assign;
                    this.mnuTeamworker.Label = "指派\n";
                    this.mnuTeamworker.Tag = null;
                    return;
                }

                Slide slide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                string verId = slide.Tags[ConstUtil.SlideVersionIdKey];
                // verId decides below whether the slide is handled at all, while slideId is the
                // key matched against the server list.
                string slideId = PPTUtil.GetSlideIdByVerId(slide);

                if (!PPTUtil.IsCXSlide(verId))
                {
                    mnuStatus.Label = "状态";
                    mnuStatus.Image = Resources.status;
                    mnuTeamworker.Image = Resources.assign;
                    this.mnuTeamworker.Label = "指派";
                    this.mnuTeamworker.Tag = null;
                    return;
                }

                // Fetches the slide items of the branch. A null response or a null result leaves
                // every control unchanged.
                var response = await NetworkUtil.getBranchSlideDetail(branchId, string.Empty);
                if (response != null && response.result != null)
                {
                    // Null entries are skipped, and the first item whose slideId matches is used.
                    CXPPTSlideItem slideItem = response.result
                        .Where(x => x != null && x.slideId.Equals(slideId))
                        .FirstOrDefault();

                    if (slideItem != null)
                    {
                        // Enum.Parse throws on a status string that is not an ESlideStatus name,
                        // and the catch below then ends the refresh.
                        ESlideStatus status = (ESlideStatus)Enum.Parse(typeof(ESlideStatus), slideItem.status);
                        // The none status keeps the default status label. Any other status gets
                        // its enum description plus a line break and the image from
                        // GetImageByStatus.
                        if (slideItem.status.Equals(ESlideStatus.none.ToString()))
                        {
                            mnuStatus.Label = "状态";
                            mnuStatus.Image = Resources.status;
                        }
                        else
                        {
                            mnuStatus.Label = EnumUtil.GetEnumDescription(status) + "\n";
                            mnuStatus.Image = this.GetImageByStatus(status);
                        }
                        
                        if (slideItem.userId != null)
                        {
                            // Every toggle is visited: the one whose Name equals "CX" + userId is
                            // checked and all others are unchecked.
                            for (int i = 0; i < this.mnuTeamworker.Items.Count; i++)
                            {
                                RibbonToggleButton rb = (RibbonToggleButton)mnuTeamworker.Items[i];
                                if (rb.Name.Equals("CX" + slideItem.userId))
                                {
                                    rb.Checked = true;

                                    mnuTeamworker.Image = rb.Image;
                                    // The chosen toggle's Id is kept in mnuTeamworker.Tag, which
                                    // the default branches reset to null.
                                    this.mnuTeamworker.Tag = rb.Id;

                                    // Wraps the label by CommonUtil.GetStrLength. Up to 8 fits on
                                    // one line. Up to 16 splits after the prefix GetSubStr(label,
                                    // 8) returns and puts the rest on a second line. Longer labels
                                    // keep that prefix, then the next 3 characters and "...".
                                    if (CommonUtil.GetStrLength(rb.Label) <= 8)
                                    {
                                        this.mnuTeamworker.Label = rb.Label + "\n";
                                    }
                                    else if (CommonUtil.GetStrLength(rb.Label) <= 16)
                                    {
                                        string line = CommonUtil.GetSubStr(rb.Label, 8);
                                        this.mnuTeamworker.Label = line + "\n" + rb.Label.Substring(line.Length) + "\n";
                                    }
                                    else
                                    {
                                        string line = CommonUtil.GetSubStr(rb.Label, 8);
                                        this.mnuTeamworker.Label = line + "\n" + rb.Label.Substring(line.Length, 3) + "...\n";
                                    }
                                }
                                else
                                {
                                    rb.Checked = false;
                                }
                            }
                        }
                        else
                        {
                            // With no assigned user, the toggle whose Tag is "F" is checked, and
                            // the menu returns to its default image, label and null Tag.
                            for (int i = 0; i < this.mnuTeamworker.Items.Count; i++)
                            {
                                RibbonToggleButton rb = (RibbonToggleButton)mnuTeamworker.Items[i];
                                if (rb.Tag != null && rb.Tag.ToString().Equals("F"))
                                {
                                    rb.Checked = true;
                                }
                                else
                                {
                                    rb.Checked = false;
                                }
                            }
                            mnuTeamworker.Image = Resources.assign;
                            this.mnuTeamworker.Label = "指派";
                            this.mnuTeamworker.Tag = null;
                        }
                    }
                    else
                    {
                        // The slide is missing from the branch list, so the assignee toggles get
                        // the same reset as in the no-user case, and the status menu also returns
                        // to its default.
                        for (int i = 0; i < this.mnuTeamworker.Items.Count; i++)
                        {
                            RibbonToggleButton rb = (RibbonToggleButton)mnuTeamworker.Items[i];
                            if (rb.Tag != null && rb.Tag.ToString().Equals("F"))
                            {
                                rb.Checked = true;
                            }
                            else
                            {
                                rb.Checked = false;
                            }
                        }
                        mnuTeamworker.Image = Resources.assign;
                        this.mnuTeamworker.Label = "指派";
                        this.mnuTeamworker.Tag = null;

                        mnuStatus.Label = "状态";
                        mnuStatus.Image = Resources.status;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the discussion label with a count in parentheses when CommonUtil.OpenedChatCnt is
        /// above zero, so a count of 3 gives "讨论(3)". Otherwise, or on any early exit, the plain
        /// label is shown.
        /// </summary>
        private async void RefreshOpenChatCount()
        {
            try
            {
                string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
                if (string.IsNullOrEmpty(branchId) || PPTApp.App.ActiveWindow.Selection.SlideRange.Count != 1)
                {
                    btnChat.Label = "讨论\n";
                    return;
                }

                Slide slide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                string verId = slide.Tags[ConstUtil.SlideVersionIdKey];
                string slideId = PPTUtil.GetSlideIdByVerId(slide);
                if (!PPTUtil.IsCXSlide(verId))
                {
                    btnChat.Label = "讨论\n";
                    return;
                }

                // The response only decides whether the count is shown. The count itself is read
                // from the shared CommonUtil.OpenedChatCnt, not from response.result.
                var response = await NetworkUtil.getSlideOpenedChatUrl(slideId);
                if (response != null && response.result != null)
                {
                    if (CommonUtil.OpenedChatCnt > 0)
                    {
                        btnChat.Label = "讨论("+ CommonUtil.OpenedChatCnt + ")\n";
                    }
                    else
                    {
                        btnChat.Label = "讨论\n";
                    }
                }
                else
                {
                    btnChat.Label = "讨论\n";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Updates the position toggles and collection buttons by passing the selected slide's like
        /// list to ChangeTBStatus.
        /// </summary>
        private async void RefreshSlideLikes()
        {
            try
            {
                // With no single slide selected, every toggle in mnuPostion is unchecked and each
                // RibbonButton in gpColl with a non-null Tag is hidden. Untagged buttons are left
                // as they are.
                if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count != 1)
                {
                    foreach (RibbonToggleButton rb in mnuPostion.Items)
                    {
                        rb.Checked = false;
                    }
                    foreach (Microsoft.Office.Tools.Ribbon.RibbonControl rb in this.gpColl.Items)
                    {
                        if (rb is RibbonButton && rb.Tag != null)
                            rb.Visible = false;
                    }
                    return;
                }

                // Unlike the other refreshes, this one applies no branch tag or IsCXSlide check.
                // Only an empty slideId triggers the same reset.
                string slideId = PPTUtil.GetSlideIdByVerId(PPTApp.App.ActiveWindow.Selection.SlideRange[1]);
                if (string.IsNullOrEmpty(slideId))
                {
                    foreach (RibbonToggleButton rb in mnuPostion.Items)
                    {
                        rb.Checked = false;
                    }
                    foreach (Microsoft.Office.Tools.Ribbon.RibbonControl rb in this.gpColl.Items)
                    {
                        if (rb is RibbonButton && rb.Tag != null)
                            rb.Visible = false;
                    }
                    return;
                }

                var response = await NetworkUtil.getSlideLikeListAsync(slideId);
                // A null response leaves the toggles and buttons as they were. response.result is
                // passed to ChangeTBStatus even when it is null.
                if (response != null)
                {
                    ChangeTBStatus(response.result);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

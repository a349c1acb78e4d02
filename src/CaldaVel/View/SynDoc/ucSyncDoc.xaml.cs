/*
 * Compares the active PowerPoint presentation with its cloud branch and brings the two into line,
 * inside a WPF control hosted by a WinForms form. CompareLocalCloud sorts slides into the list
 * fields (new local, locally newer, cloud newer, cloud-only, deleted on either side, restorable
 * from the recycle bin, unchanged), and every apply step reads those fields, so the comparison
 * must run first. The parent-form constructor runs SyncDoc, which compares, applies and shows
 * counts in one pass. The button path lets btnSync_Click either overwrite the cloud or compare and
 * show a summary, and btnOk_Click then applies it. Both paths end by pushing the slide order to
 * the branch and, when the publish box is shown and ticked, publishing.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Timer = System.Timers.Timer;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using Form = System.Windows.Forms.Form;
using DialogResult = System.Windows.Forms.DialogResult;
using UserControl = System.Windows.Controls.UserControl;

namespace CaldaVel.View.SynDoc
{
    /// <summary>
    /// ucSyncDoc.xaml 的交互逻辑
    /// </summary>
    public partial class ucSyncDoc : UserControl
    {
        private int height = 306;
        private int width = 500;

        /// <summary>
        /// Hosting WinForms form. It is closed when a flow ends, and its Left is raised by 10000
        /// pixels before modal dialogs so it moves out of view while they show.
        /// </summary>
        private Form _parent;
        /// <summary>
        /// Slide id to the 1-based slide index at comparison time, only for slides that carry an
        /// updated-time tag; DelLocalSlides finds the slides to delete through it.
        /// </summary>
        private Dictionary<string, int> _localSlideDic = new Dictionary<string, int>();
        /// <summary>
        /// Every local slide id found during comparison; RecoverRecycleSlides only restores a cloud
        /// version whose slide id is in this list.
        /// </summary>
        private List<string> _localSlideIdsList = new List<string>();
        /// <summary>
        /// Slide indexes of local slides with no version-id tag, uploaded as new slides.
        /// </summary>
        private List<int> _localNewList = new List<int>();
        /// <summary>
        /// Slide indexes whose local content is pushed over the cloud copy: newer locally with a
        /// different MD5, or tagged with an id that is absent from the cloud order.
        /// </summary>
        private List<int> _localList = new List<int>();
        /// <summary>
        /// Slides whose cloud copy is newer; each entry holds the local index, the cloud file path
        /// and the cloud update time used to replace the local slide.
        /// </summary>
        private List<SlideConflict> _cloudList = new List<SlideConflict>();
        /// <summary>
        /// Slide indexes judged identical on both sides; they only feed the summary counts.
        /// </summary>
        private List<int> _noChangeList = new List<int>();
        /// <summary>
        /// Slide id to local deletion time, parsed from the presentation's deleted-slides tag at
        /// the end of a comparison.
        /// </summary>
        private Dictionary<string, DateTime> _localDelSlideDic = new Dictionary<string, DateTime>();
        /// <summary>
        /// Cloud slide id to version info. Recycled slides are added later with only updatedAt and
        /// path set, so lookups by id also find them.
        /// </summary>
        private Dictionary<string, CXSlideVersion> _cloudDic = new Dictionary<string, CXSlideVersion>();
        private LogUtil log = new LogUtil("CaldaVel.ucSyncDoc");
        /// <summary>
        /// Version ids of recycled cloud slides whose local copy was edited after the cloud
        /// deletion; they are re-added to the branch.
        /// </summary>
        private List<String> _recoverCloudList = new List<string>();
        /// <summary>
        /// Slide ids deleted in the cloud at or after their last local edit; these slides are
        /// removed locally.
        /// </summary>
        private List<String> _delLocalList = new List<string>();
        /// <summary>
        /// Slide ids still in the cloud but deleted locally after the cloud's last update; they are
        /// deleted from the branch.
        /// </summary>
        private List<String> _delCloudList = new List<string>();
        /// <summary>
        /// Cloud versions with no tagged local counterpart; each is downloaded and inserted into
        /// the presentation.
        /// </summary>
        private List<CXSlideVersion> _cloudNewList = new List<CXSlideVersion>();
        public ucSyncDoc()
        {
            // Only builds the XAML; no sync starts and _parent stays null.
            InitializeComponent();
        }

        public ucSyncDoc(Form parent)
        {
            InitializeComponent();
            // SyncDoc is async void, so it runs only up to its first await before control returns
            // here and _parent is assigned.
            SyncDoc();
            _parent = parent;
        }

        /// <summary>
        /// Joins the local slide ids in presentation order with commas and compares them to the
        /// branch's sortedSlideIds. It returns true when the two strings match, so callers treat
        /// false as "order differs". If the branch request fails, the cloud string stays empty.
        /// </summary>
        private async Task<bool> IsSlidesOrderDiff()
        {
            var presentation = PPTApp.App.ActivePresentation;
            var localSlides = "";
            var cloudSlides = "";
            foreach (Slide sl in presentation.Slides)
            {
                var slideId = PPTUtil.GetSlideIdByVerId(sl);
                localSlides += slideId + ",";
            }
            // Drops the trailing comma, e.g. "a,b,c," becomes "a,b,c"; with no slides the string
            // stays empty.
            if (localSlides.Length > 0)
            {
                localSlides = localSlides.Substring(0, localSlides.Length - 1);
            }

            // Reads the branch's current slide order from the server using the presentation's
            // branch tag.
            var resp = await NetworkUtil.getBranchDetail(presentation.Tags[ConstUtil.PPTBranchKey]);
            if (resp != null && resp.result != null)
            {
                cloudSlides = resp.result.sortedSlideIds;
            }
            return localSlides.Equals(cloudSlides);
        }

        /// <summary>
        /// Runs the mode the user picked: overwrite the cloud outright, or compare versions and
        /// then either handle an order-only difference here or show the change summary for
        /// btnOk_Click to apply.
        /// </summary>
        private async void btnSync_Click(object sender, RoutedEventArgs e)
        {
            var success = false;
            var publishedFlag = false;
            var branchid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            var result = DialogResult.Retry;
            var needToPublish = false;
            String msg = CommonUtil.ResourceDict["key237"].ToString();
            string qd = CommonUtil.ResourceDict["key75"].ToString();
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "同步文稿-同步按钮", branchid, EActionType.click);
            // CoverCloud is async void and not awaited; it shows its own dialogs and closes the
            // parent itself.
            if (rbCloud.IsChecked == true)
            {
                CoverCloud();
            }
            else
            {
                spLoad.Visibility = Visibility.Visible;
                // Fills the list fields that the emptiness test below and the summary counts read.
                await CompareLocalCloud();
                // Every bucket is empty, so no slide content differs and only the slide order can
                // still differ.
                if (_localList.Count == 0 && _localNewList.Count == 0 && _cloudList.Count == 0 && _recoverCloudList.Count == 0 && _delCloudList.Count == 0 && _delLocalList.Count == 0 && _cloudNewList.Count == 0)
                {
                    // Moves the host form aside so the dialogs below show alone.
                    _parent.Left += 10000;
                    var isSlidesOrderDiff = await IsSlidesOrderDiff();
                    // IsSlidesOrderDiff returns true when the orders match, so this branch handles
                    // differing orders.
                    if (!isSlidesOrderDiff)
                    {
                        //文稿目录顺序不同
                        SynVersion synVersion = new SynVersion();
                        DialogResult synOrderResult;
                        // Cancel closes without changes; Yes applies the cloud order locally; OK
                        // pushes the local order and then publishes; Ignore pushes the local order
                        // without publishing. Any other result leaves success false and leads to
                        // the failure message.
                        synOrderResult = synVersion.ShowDialog(PPTApp.Instance);
                        if (synOrderResult == DialogResult.Cancel)
                        {
                            _parent.Close();
                            return;
                        }
                        if (synOrderResult == DialogResult.Yes)
                        {
                            success = await ReorderLocal();
                        }
                        else if (synOrderResult == DialogResult.OK)
                        {
                            needToPublish = true;
                            success = await ReorderCloud();
                        }
                        else if (synOrderResult == DialogResult.Ignore)
                        {
                            success = await ReorderCloud();
                        }

                        // Publishing runs only after ReorderCloud, and its outcome replaces the
                        // reorder outcome in success.
                        if (needToPublish)
                        {
                            success = await PPTUtil.PublishDoc();
                            publishedFlag = success;
                        }
                        if (success)
                        {
                            String tbwc = CommonUtil.ResourceDict["key238"].ToString();
                            String gb = CommonUtil.ResourceDict["key94"].ToString();
                            string qfx = CommonUtil.ResourceDict["key243"].ToString();
                            // Only this variant of the success dialog can return OK, which later
                            // triggers CXRibbon.SetShare after the parent closes.
                            if (needToPublish && publishedFlag)
                            {
                                msg += CommonUtil.ResourceDict["key242"].ToString();
                                CXForm messageForm = new CXMessage.CXMessage(EMessageType.success, tbwc, msg, true, qfx, 0, gb);
                                result = messageForm.ShowDialog(PPTApp.Instance);
                            }
                            else
                            {
                                CXForm messageForm = new CXMessage.CXMessage(EMessageType.success, tbwc, msg, false, qd, 0, "取消");
                                messageForm.ShowDialog(PPTApp.Instance);
                            }
                        }
                        else
                        {
                            String tbsb = CommonUtil.ResourceDict["key240"].ToString();
                            String wgtbsb = CommonUtil.ResourceDict["key239"].ToString();
                            CXForm messageForm = new CXMessage.CXMessage(EMessageType.error, tbsb, wgtbsb, false, qd, 0, "取消");
                            messageForm.ShowDialog(PPTApp.Instance);
                        }
                    }
                    else
                    {
                        // Orders already match, so only an informational message is shown and
                        // nothing is changed.
                        var tsh = CommonUtil.ResourceDict["key4"].ToString();
                        string xxzdws = CommonUtil.ResourceDict["key241"].ToString();
                        CXMessage.CXMessage messageForm = new CXMessage.CXMessage(EMessageType.info, tsh, xxzdws , false, qd, 0, "取消");
                        messageForm.ShowDialog(PPTApp.Instance);
                    }
                    _parent.Close();
                    // result stays Retry unless the publish success dialog returned OK.
                    if (result == DialogResult.OK)
                    {
                        CXRibbon.SetShare();
                    }
                    return;
                }
                // Differences exist: hide the selection, loading and progress panels and show the
                // summary instead.
                spSel.Visibility = Visibility.Hidden;
                spLoad.Visibility = Visibility.Hidden;
                spPb.Visibility = Visibility.Hidden;
                // Items to sync, excluding unchanged slides and recycle restores. Example: 2 local
                // edits, 1 new local slide and 3 cloud-newer slides give count 6, localChanged 3
                // and cloudChanged 3.
                var count = _localList.Count + _localNewList.Count + _cloudList.Count + _cloudNewList.Count + _delCloudList.Count + _delLocalList.Count;
                var countStr = count.ToString();
                var localChanged = (_localList.Count + _localNewList.Count + _delCloudList.Count).ToString();
                var cloudChanged = (_cloudList.Count + _cloudNewList.Count + _delLocalList.Count).ToString();
                // Total slides covered by the comparison: the content buckets plus unchanged
                // slides, without deletions.
                var allNum = (_localList.Count + _localNewList.Count + _cloudList.Count + _noChangeList.Count + _cloudNewList.Count).ToString();
                // Fills the #1 to #4 placeholders in the summary text; once replaced they are
                // gone, so a second pass would not change the text.
                tbResult.Text = tbResult.Text.Replace("#1", countStr);
                tbResult.Text = tbResult.Text.Replace("#2", localChanged);
                tbResult.Text = tbResult.Text.Replace("#3", cloudChanged);
                tbResult.Text = tbResult.Text.Replace("#4", allNum);
                // Async and not awaited; the publish checkbox appears later, only if the document
                // is shared.
                CheckDocSharedStatus();
                spSummary.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Marks the single selected slide as edited when its MD5 no longer matches the stored MD5
        /// tag, by writing the current time into the updated-time tag that CompareLocalCloud later
        /// compares with the cloud's updatedAt.
        /// </summary>
        private void VerifyCurSlideChange()
        {
            if (!CommonUtil.IsSlideSelected())
            {
                //没有选中任何的slide时，jump out;
                return;
            }
            // With more than one slide selected nothing is checked.
            if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
            {
                return;
            }
            Slide slide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            var lastMD5 = slide.Tags[ConstUtil.PPTSlideMD5];
            // Slides without a stored MD5 are left untouched.
            if (!string.IsNullOrEmpty(lastMD5))
            {
                var curMD5 = PPTUtil.GetSlideMD5(slide);

                if (!lastMD5.Equals(curMD5))
                {
                    slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, System.DateTime.Now.ToString(ConstUtil.DateTimeLongFormat));
                }
            }
        }
        /// <summary>
        /// Classifies every local and cloud slide into the list fields by version tag, update times
        /// and MD5. It always returns true; an exception is logged with its stack trace, and the
        /// lists keep whatever was added before the failure.
        /// </summary>
        private async Task<bool> CompareLocalCloud()
        {
            var presentation = PPTApp.App.ActivePresentation;
            var branchId = presentation.Tags[ConstUtil.PPTBranchKey];

            var branchDetail = await NetworkUtil.getBranchDetail(presentation.Tags[ConstUtil.PPTBranchKey]);
            // Requests the branch's slides whose deletedAt is null, with the arguments 0 and 100.
            var branchSlides = await NetworkUtil.getDocBranchSlides(presentation.Tags[ConstUtil.PPTBranchKey], "&deletedAt= .null.", 0, 100);
            var sortedSlides = "";
            Dictionary<string, DateTime> localSlideDic = new Dictionary<string, DateTime>();
            try
            {
                _cloudDic = new Dictionary<string, CXSlideVersion>();
                _recoverCloudList = new List<string>();
                Dictionary<string, DateTime> delCloudSlideDic = new Dictionary<string, DateTime>();
                // The tag holds comma-separated "slideId#time" entries. Entries of 25 characters
                // or fewer are skipped, and the first entry for an id wins.
                String delSlideIds = presentation.Tags[ConstUtil.DELSlideIds];
                if (!string.IsNullOrEmpty(delSlideIds))
                {
                    foreach (var item in delSlideIds.Split(','))
                    {
                        if (item.Length > 25)
                        {
                            string[] str = item.Split('#');
                            if (!delCloudSlideDic.ContainsKey(str[0]))
                            {
                                delCloudSlideDic.Add(str[0], DateTime.Parse(str[1]));
                            }
                        }
                    }
                }
                // The cloud map is built only when the branch detail arrived. Each version's
                // updatedAt is replaced by the slide record's updatedAt, so later time comparisons
                // use the slide-level time.
                if (branchDetail != null && branchDetail.result != null)
                {
                    sortedSlides = branchDetail.result.sortedSlideIds;
                    foreach (var item in branchSlides.result)
                    {
                        item.version.updatedAt = item.updatedAt;
                        _cloudDic.Add(item.slideId, item.version);
                    }
                }
                // Runs before ids are collected, so a duplicated or foreign slide has its tags
                // cleared first and is not added twice to the dictionaries below.
                CheckRepeatedSlide();
                //记录本地slide, 后期需要判断云端被删除slide在本地是否还存在；
                for (var i = 1; i <= presentation.Slides.Count; i++)
                {
                    var slide = presentation.Slides[i];
                    var slideId = PPTUtil.GetSlideIdByVerId(slide);

                    if (!string.IsNullOrEmpty(slideId))
                    {
                        // Every slide with an id goes into the id list, but only slides with an
                        // updated-time tag enter the two dictionaries. A tagged slide without that
                        // time therefore counts as missing when cloud slides are matched below.
                        _localSlideIdsList.Add(slideId);
                        var str = slide.Tags[ConstUtil.PPTSlideUpdatedTime];
                        if (!string.IsNullOrEmpty(str))
                        {
                            localSlideDic.Add(slideId, DateTime.Parse(str));
                            _localSlideDic.Add(slideId, i);
                        }

                    }

                }
                // 查看云端已同步的slide在本地是否还存在，如果不存在添加到删除组
                foreach (var slideid in _cloudDic.Keys)
                {
                    // A cloud slide missing locally is deleted from the cloud only if its local
                    // deletion was recorded after the cloud's last update. Otherwise it is
                    // downloaded as new. Example: cloud updated 10:00 and deleted locally 10:05
                    // gives a cloud delete; a cloud update at 10:10 gives a re-download.
                    if (!localSlideDic.ContainsKey(slideid))
                    {
                        if (delCloudSlideDic.ContainsKey(slideid))
                        {
                            if (_cloudDic[slideid].updatedAt.ToLocalTime() < delCloudSlideDic[slideid])
                            {
                                //_localSlideIdsList 不存在证明本地被删除
                                _delCloudList.Add(slideid);
                                continue;
                            }
                        }
                        _cloudNewList.Add(_cloudDic[slideid]);
                    }
                }
                // Recycle-bin pass: recycled slides join the cloud map with their path and time.
                // If the slide still exists locally, a cloud deletion at or after the local edit
                // schedules a local delete; a newer local edit schedules restoring that cloud
                // version.
                var recycles = await NetworkUtil.getDocBranchSlides(branchId, "&deletedAt!=.null.", 0, 100);
                if (recycles != null && recycles.result != null)
                {
                    foreach (var item in recycles.result)
                    {
                        if (!_cloudDic.ContainsKey(item.version.slideId))
                        {
                            _cloudDic.Add(item.version.slideId, new CXSlideVersion() { updatedAt = item.version.updatedAt, path = item.version.path });
                        }
                        // deletedAt is parsed from its string form and converted to local time to
                        // match the local tag times.
                        var deletedAt = DateTime.Parse(item.deletedAt.ToString());
                        var cloudDeleteAt = deletedAt.ToLocalTime();
                        var slideId = item.version.slideId;
                        if (localSlideDic.ContainsKey(slideId))
                        {
                            var localUpdateAt = localSlideDic[slideId];
                            if (cloudDeleteAt >= localUpdateAt)
                            {
                                _delLocalList.Add(item.version.slideId);
                            }
                            else
                            {
                                _recoverCloudList.Add(item.version.id);
                            }
                        }
                    }
                }

                // Second pass over local slides by current index; pb advances once per slide.
                for (var i = 1; i <= presentation.Slides.Count; i++)
                {
                    var slide = presentation.Slides[i];
                    pb.Value += 1;
                    var versionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                    var slideId = PPTUtil.GetSlideIdByVerId(slide); ;
                    // No version id means the slide was never synced.
                    if (string.IsNullOrEmpty(versionId))
                    {
                        //如果versionId为空，说明是新添加的, 那么就上传
                        _localNewList.Add(slide.SlideIndex);
                    }
                    else
                    {
                        // A substring test on the comma-joined order string.
                        if (sortedSlides.Contains(slideId))
                        {
                            //版本：[本地slide是在云端slide的基础之上进行现在p2，在没有对比之前，无法认定那一个slide需要覆盖；]
                            var slideLastUpdateTimeStr = slide.Tags[ConstUtil.PPTSlideUpdatedTime];
                            // A slide in the cloud order without an updated-time tag is placed in
                            // no list.
                            if (!string.IsNullOrEmpty(slideLastUpdateTimeStr))
                            {
                                var localUpdatedAt = DateTime.Parse(slideLastUpdateTimeStr);
                                // Local time is newer, but the content may still match. The cloud
                                // snapshot's hash is fetched: an equal MD5 marks the slide
                                // unchanged and copies the cloud time into the tag so the next
                                // comparison sees equal times; a different MD5 schedules an
                                // upload.
                                if (localUpdatedAt > _cloudDic[slideId].updatedAt.ToLocalTime())
                                {
                                    //如果版本时间戳大于云端， 证明本地和云端存在差异，下载cloud中的file，比较slide的md5值， 相同则更新标签， 不相同则上传
                                    var cloudMD5 = "";
                                    var result = await NetworkUtil.getClipMetaAsync(_cloudDic[slideId].snapImage);
                                    if (result != null && result.result != null)
                                    {
                                        cloudMD5 = result.result.hash;
                                    }
                                    if (PPTUtil.GetSlideMD5(slide).Equals(cloudMD5))
                                    {
                                        _noChangeList.Add(slide.SlideIndex);
                                        slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, _cloudDic[slideId].updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                                    }
                                    else
                                    {
                                        //这个比较特殊，也加入本地覆盖云端队列
                                        _localList.Add(slide.SlideIndex);
                                    }
                                }
                                else if (localUpdatedAt < _cloudDic[slideId].updatedAt.ToLocalTime())
                                {
                                    //如果时间戳小于云端，证明本地落后版本
                                    var item = new SlideConflict();
                                    item.slideIndex = slide.SlideIndex;
                                    item.cloudFile = _cloudDic[slideId].path;
                                    item.cloudUpdatedAt = _cloudDic[slideId].updatedAt;
                                    _cloudList.Add(item);
                                }
                                else
                                {
                                    // Equal times: nothing to do.
                                    _noChangeList.Add(slide.SlideIndex);
                                }
                            }
                        }
                        else
                        {
                            //cloud中没有，但有id。判断为本地删除操作：1、云端在本地被删除，需要保留；2、云端被删除，本地也需要删除；
                            slideId = PPTUtil.GetSlideIdByVerId(slide);
                            if (!_delLocalList.Contains(slideId))
                            {
                                _localList.Add(slide.SlideIndex);
                            }
                        }
                    }
                }

                //记录本地的删除组
                if (!string.IsNullOrEmpty(delSlideIds))
                {
                    foreach (var item in delSlideIds.Split(','))
                    {
                        if (!string.IsNullOrEmpty(item) && item.Length > 25)
                        {
                            string[] str = item.Split('#');
                            if (!_localDelSlideDic.ContainsKey(str[0]))
                            {
                                _localDelSlideDic.Add(str[0], DateTime.Parse(str[1]));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the stack trace to the local SQLite log under the branch id.
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "同步-版本对比错误：" + e.StackTrace, branchId, EActionType.error);
            }
            return true;
        }
        /// <summary>
        /// Clears all tags of a slide whose id does not contain the document key, and of every
        /// repeat after the first slide with a given id. Example: ids A, B, A give the third slide
        /// cleared tags, while the first A keeps its own.
        /// </summary>
        private void CheckRepeatedSlide()
        {
            var presentation = PPTApp.App.ActivePresentation;
            List<string> slideIdList = new List<string>();
            var pptid = presentation.Tags[ConstUtil.PPTKey];
            foreach (Slide slide in presentation.Slides)
            {
                var slideId = PPTUtil.GetSlideIdByVerId(slide);
                if (!string.IsNullOrEmpty(slideId))
                {
                    if (slideId.Contains(pptid))
                    {
                        if (slideIdList.Contains(slideId))
                        {
                            PPTUtil.ClearAllTags(slide.Tags);
                        }
                        else
                        {
                            slideIdList.Add(slideId);
                        }
                    }
                    else
                    {
                        PPTUtil.ClearAllTags(slide.Tags);
                    }
                }
            }
        }
        /// <summary>
        /// Overwrites the cloud with the whole local presentation after a confirmation dialog.
        /// Cancel closes with no change; OK also publishes and then offers sharing; any other
        /// result overwrites without publishing. Timing is recorded around the upload, and errors
        /// are logged.
        /// </summary>
        private async void CoverCloud()
        {
            var pt = PPTApp.App.ActivePresentation;
            var id = pt.Tags[ConstUtil.PPTKey];
            bool needToPublish = false;
            String msg = CommonUtil.ResourceDict["key237"].ToString();

            String tbwc = CommonUtil.ResourceDict["key238"].ToString();
            String qd = CommonUtil.ResourceDict["key75"].ToString();
            string qfx = CommonUtil.ResourceDict["key243"].ToString();
            spSel.Visibility = Visibility.Hidden;
            this._parent.Left += 10000;
            SyncDocMessageForm syncDocMessageForm = new SyncDocMessageForm();
            DialogResult result = syncDocMessageForm.ShowDialog(PPTApp.Instance);
            if (result == DialogResult.Cancel)
            {
                _parent.Close();
                return;
            }
            if (result == DialogResult.OK)
            {
                needToPublish = true;
            }

            // The host form is closed before the upload starts; progress is no longer shown in
            // this control.
            _parent.Close();
            try
            {
                // EndAction is reached only on success; an exception skips it and goes to the log.
                PerformUtil.BeginAction(EPerform.coverCloud, id);
                if (needToPublish)
                {
                    await PPTUtil.CoverCloudByClient(needToPublish);
                    PerformUtil.EndAction(id, pt.Slides.Count);
                    msg += CommonUtil.ResourceDict["key242"].ToString();
                    CXForm messageForm = new CXMessage.CXMessage(EMessageType.success, tbwc, msg, true, qfx, 0, qd);
                    if (messageForm.ShowDialog(PPTApp.Instance) == DialogResult.OK)
                    {
                        CXRibbon.SetShare();
                    }
                }
                else
                {
                    await PPTUtil.CoverCloudByClient(needToPublish);
                    PerformUtil.EndAction(id, pt.Slides.Count);
                }
            }
            catch (Exception e)
            {
                var branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "同步-覆盖云端错误：" + e.StackTrace, branchId, EActionType.error);
                log.Error("CoverCloud", e);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Logs the close click under the branch id before closing.
            var branchid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "同步文稿-关闭按钮", branchid, EActionType.click);
            _parent.Close();
        }

        /// <summary>
        /// Applies the buckets filled by btnSync_Click's comparison: parallel uploads, overwrites
        /// and deletes, then local deletions, downloads of cloud-only slides, an order push and an
        /// optional publish, followed by the result dialog.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var pt = PPTApp.App.ActivePresentation;
            var branchId = pt.Tags[ConstUtil.PPTBranchKey];
            var docid = pt.Tags[ConstUtil.PPTKey];
            var success = true;
            String msg = "文稿已同步。";
            try
            {
                String tbsb = CommonUtil.ResourceDict["key240"].ToString();
                String wgtbsb = CommonUtil.ResourceDict["key239"].ToString();
                String tbwc = CommonUtil.ResourceDict["key238"].ToString();
                String gb = CommonUtil.ResourceDict["key94"].ToString();
                string qfx = CommonUtil.ResourceDict["key243"].ToString();
                string qd = CommonUtil.ResourceDict["key75"].ToString();
                var start = DateTime.Now;
                string[] cloudSlides = null;
                CXResponse<CXPPTBranchDetail> response = null;
                DialogResult result = DialogResult.Retry;
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "同步文稿-确定同步按钮", branchId, EActionType.click);
                spPb.Visibility = Visibility.Visible;
                // Progress maximum equals the number of queued items; every apply step and each
                // download advances pbing by one.
                pbing.Maximum = _localNewList.Count + _localList.Count + _cloudList.Count + _recoverCloudList.Count + _delLocalList.Count + _cloudNewList.Count + _delCloudList.Count;

                PerformUtil.BeginAction(EPerform.compareVer, docid);
                // The five steps start together and interleave at their awaits. Replacement keeps
                // the slide count and the positions of other slides, so indexes recorded at
                // comparison time stay valid for all of them.
                await Task.WhenAll(UploadLocalNewSlides(), RecoverRecycleSlides(), CoverCloudByLocal(), CoverLocalByCloud(), DelCloudSlides());
                //本地删除放在按页码上传、覆盖之后，避免删除后页码前移
                await DelLocalSlides();
                // Fetches the cloud order again after the uploads, so downloaded slides are
                // positioned against the current order.
                response = await NetworkUtil.getBranchDetail(pt.Tags[ConstUtil.PPTBranchKey]);
                if (response != null && response.result != null)
                {
                    cloudSlides = response.result.sortedSlideIds.Split(',');
                }

                foreach (var item in _cloudNewList)
                {
                    pbing.Value += 1;
                    await DownloadCloud(item.path, cloudSlides);
                }

                // While downloading, ChangeCloudNewSlidePos skips slides tagged NEW when it looks
                // for anchors; the marker is removed once all downloads are placed.
                if (_cloudNewList.Count > 0)
                {
                    foreach (Slide slide in pt.Slides)
                    {
                        slide.Tags.Delete(ConstUtil.NewCloudSlide);
                    }
                }
                // In PowerPoint the order push and publish run inline. Otherwise a one-shot 1 ms
                // timer runs RefreshReorderCloud on a timer thread.
                if (PPTApp.IsPowerPoint == true)
                {
                    await ReorderCloud();
                    if (cb.Visibility == Visibility.Visible && cb.IsChecked == true)
                    {
                        // Blocks the UI thread for 100 ms before publishing.
                        System.Threading.Thread.Sleep(100);
                        await PPTUtil.PublishDoc();
                    }
                }
                else
                {
                    Timer myTimer = new Timer(1);
                    myTimer.Elapsed += new System.Timers.ElapsedEventHandler(RefreshReorderCloud);
                    myTimer.AutoReset = false;//false代表只会执行一次
                    myTimer.Enabled = true;//需要设置为true不然timer不会启动
                }
                // Moves the host form out of view before the result dialog.
                _parent.Left += 10000;
                PerformUtil.EndAction(docid, (long)pbing.Maximum);
                if (success)
                {
                    if (cb.Visibility == Visibility.Visible && cb.IsChecked == true)
                    {
                        msg += CommonUtil.ResourceDict["key242"].ToString();
                        CXForm messageForm = new CXMessage.CXMessage(EMessageType.success, tbwc, msg, true, qfx, 0, gb);
                        result = messageForm.ShowDialog(PPTApp.Instance);
                    }
                    else
                    {
                        CXForm messageForm = new CXMessage.CXMessage(EMessageType.success, tbwc, msg, false, qd, 0, "取消");
                        messageForm.ShowDialog(PPTApp.Instance);
                    }
                    // Recorded local deletions have now been applied, so the tag is removed and
                    // they are not applied again.
                    PPTApp.App.ActivePresentation.Tags.Delete(ConstUtil.DELSlideIds);
                }
                else
                {
                    CXForm messageForm = new CXMessage.CXMessage(EMessageType.error, tbsb, wgtbsb, false, qd, 0, "取消");
                    messageForm.ShowDialog(PPTApp.Instance);
                }
                _parent.Close();
                // Only the publish variant of the dialog can return OK and trigger sharing.
                if (result == DialogResult.OK)
                {
                    CXRibbon.SetShare();
                }
            }
            catch (Exception ex)
            {
                log.Error("btnOk_Click", ex);
            }
        }
        /// <summary>
        /// Automatic sync started by the constructor. It compares and applies in one run with the
        /// same steps as btnOk_Click, without a confirmation step, then shows the counts in the
        /// result panel. Exceptions are only logged, and the loading panel then stays visible.
        /// </summary>
        private async void SyncDoc()
        {
            var pt = PPTApp.App.ActivePresentation;
            var branchId = pt.Tags[ConstUtil.PPTBranchKey];
            var docid = pt.Tags[ConstUtil.PPTKey];
            try
            {
                String tbsb = CommonUtil.ResourceDict["key240"].ToString();
                String wgtbsb = CommonUtil.ResourceDict["key239"].ToString();
                String tbwc = CommonUtil.ResourceDict["key238"].ToString();
                String gb = CommonUtil.ResourceDict["key94"].ToString();
                string qfx = CommonUtil.ResourceDict["key243"].ToString();
                string qd = CommonUtil.ResourceDict["key75"].ToString() ;
                var start = DateTime.Now;

                string[] cloudSlides = null;
                CXResponse<CXPPTBranchDetail> response = null;
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "同步文稿-确定同步按钮", branchId, EActionType.click);

                await CompareLocalCloud();
               
                // The extra 1 in this maximum is added on top of the queued item count.
                pb.Maximum = _localNewList.Count + _localList.Count + _cloudList.Count + _recoverCloudList.Count + _delLocalList.Count + _cloudNewList.Count +_delCloudList.Count + 1;

                PerformUtil.BeginAction(EPerform.compareVer, docid);
                await Task.WhenAll(UploadLocalNewSlides(), RecoverRecycleSlides(), CoverCloudByLocal(), CoverLocalByCloud(), DelCloudSlides());
                //本地删除放在按页码上传、覆盖之后，避免删除后页码前移
                await DelLocalSlides();
                response = await NetworkUtil.getBranchDetail(pt.Tags[ConstUtil.PPTBranchKey]);
                if (response != null && response.result != null)
                {
                    cloudSlides = response.result.sortedSlideIds.Split(',');
                }
                // Downloads are sequential and advance pb; the apply steps above advance pbing.
                foreach (var item in _cloudNewList)
                {
                    pb.Value += 1;
                    await DownloadCloud(item.path, cloudSlides);
                }
                if (_cloudNewList.Count > 0)
                {
                    foreach (Slide slide in pt.Slides)
                    {
                        slide.Tags.Delete(ConstUtil.NewCloudSlide);
                    }
                }

                if (PPTApp.IsPowerPoint == true)
                {
                    await ReorderCloud();
                    if (cb.Visibility == Visibility.Visible && cb.IsChecked == true)
                    {
                        System.Threading.Thread.Sleep(100);
                        await PPTUtil.PublishDoc();
                    }
                }
                else
                {
                    Timer myTimer = new Timer(1);
                    myTimer.Elapsed += new System.Timers.ElapsedEventHandler(RefreshReorderCloud);
                    myTimer.AutoReset = false;//false代表只会执行一次
                    myTimer.Enabled = true;//需要设置为true不然timer不会启动
                }
                // Removed after the apply steps, so recorded local deletions are consumed once.
                PPTApp.App.ActivePresentation.Tags.Delete(ConstUtil.DELSlideIds);
                PerformUtil.EndAction(docid, (long)pbing.Maximum);
                // Same sums as the btnSync_Click summary: #2 gets local-side changes (edits, new
                // slides, cloud deletions), #3 cloud-side changes and #4 the total compared.
                var syncCount = _localList.Count + _localNewList.Count + _cloudList.Count + _cloudNewList.Count + _delCloudList.Count + _delLocalList.Count;
                var count = syncCount.ToString();
                var localChanged = (_localList.Count + _localNewList.Count + _cloudList.Count + _noChangeList.Count + _cloudNewList.Count).ToString();
                var localDel = (_localList.Count + _localNewList.Count + _delCloudList.Count).ToString();
                var cloudChanged = (_cloudList.Count + _cloudNewList.Count + _delLocalList.Count).ToString();
                tbResult.Text = tbResult.Text.Replace("#1", count);
                tbResult.Text = tbResult.Text.Replace("#2", localDel);
                tbResult.Text = tbResult.Text.Replace("#3", cloudChanged);
                tbResult.Text = tbResult.Text.Replace("#4", localChanged);
                spLoading.Visibility = Visibility.Hidden;
                spResult.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                log.Error("btnOk_Click", ex);
            }
        }

        /// <summary>
        /// Timer callback outside the UI thread. It pushes the order, then uses Dispatcher.Invoke
        /// to read the WPF checkbox and publish on the control's own thread.
        /// </summary>
        private async void RefreshReorderCloud(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            await ReorderCloud();
            this.Dispatcher.Invoke(new Action(async () =>
            {
                if (cb.Visibility == Visibility.Visible && cb.IsChecked == true)
                {
                    System.Threading.Thread.Sleep(100);
                    await PPTUtil.PublishDoc();
                }
            }), System.Windows.Threading.DispatcherPriority.DataBind);
        }
        /// <summary>
        /// Fetches the current cloud order, then downloads each cloud-only slide in turn, advancing
        /// pbing for each one.
        /// </summary>
        private async Task<bool> DownloadFromCloud()
        {
            string[] cloudSlides = null;
            var pt = PPTApp.App.ActivePresentation;
            CXResponse<CXPPTBranchDetail> response = null;

            response = await NetworkUtil.getBranchDetail(pt.Tags[ConstUtil.PPTBranchKey]);
            if (response != null && response.result != null)
            {
                cloudSlides = response.result.sortedSlideIds.Split(',');
            }

            foreach (var item in _cloudNewList)
            {
                pbing.Value += 1;
                await DownloadCloud(item.path, cloudSlides);
            }
            return true;
        }
        /// <summary>
        /// The delete requests are started without being awaited, so this method completes at once
        /// and their results are not checked here.
        /// </summary>
        private async Task<bool> DelCloudSlides()
        {
            var branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            foreach (var item in _delCloudList)
            {
                pbing.Value += 1;
                NetworkUtil.delBranchSlideAsync(branchId, item);
            }
            return true;
        }
        /// <summary>
        /// Replaces conflicts one at a time. Each replacement pastes after the old slide and then
        /// deletes it, so later conflict indexes still point at the right slides.
        /// </summary>
        private async Task<bool> CoverLocalByCloud()
        {

            for (var i = 0; i < _cloudList.Count; i++)
            {
                pbing.Value += 1;
                await ReplaceLocalByCloud(_cloudList[i]);
            }
            return true;
        }
        /// <summary>
        /// Removes slides deleted in the cloud, using indexes recorded at comparison time. Each id
        /// here came from the dictionary filled together with _localSlideDic, so the lookup finds
        /// it.
        /// </summary>
        private async Task<bool> DelLocalSlides()
        {
            var presentation = PPTApp.App.ActivePresentation;
            //按页码从大到小删除，避免前面的删除使后面的页码前移
            _delLocalList.Sort((a, b) => _localSlideDic[b].CompareTo(_localSlideDic[a]));
            foreach (var item in _delLocalList)
            {
                pbing.Value += 1;
                Slide slide = presentation.Slides[_localSlideDic[item]];
                var slideId = PPTUtil.GetSlideIdByVerId(slide);
                // Drops the slide id from the all-ids tag after wrapping the tag in commas.
                // Example: "a,b,c" becomes ",a,b,c,", and removing "b," leaves ",a,c,".
                var allSlideIds = presentation.Tags[ConstUtil.AllSlideIds];
                if (!string.IsNullOrEmpty(allSlideIds))
                {
                    if (!allSlideIds.Substring(0, 1).Equals(","))
                    {
                        allSlideIds = "," + allSlideIds;
                    }
                    if (!allSlideIds.Substring(allSlideIds.Length - 1, 1).Equals(","))
                    {
                        allSlideIds = allSlideIds + ",";
                    }
                    allSlideIds = allSlideIds.Replace(slideId + ",", "");
                    presentation.Tags.Add(ConstUtil.AllSlideIds, allSlideIds);
                }
                slide.Delete();
            }
            return true;
        }
        /// <summary>
        /// Pushes each locally newer slide: sends its notes text from the second notes placeholder
        /// without awaiting, awaits the slide upload, then marks its version on the branch without
        /// awaiting.
        /// </summary>
        private async Task<bool> CoverCloudByLocal()
        {
            var pt = PPTApp.App.ActivePresentation;
            var branchId = pt.Tags[ConstUtil.PPTBranchKey];
            int i = 0;
            Slide slide = null;
            while (i < _localList.Count)
            {
                pbing.Value += 1;
                slide = pt.Slides[_localList[i]];
                var slideId = PPTUtil.GetSlideIdByVerId(slide);
                var notes = slide.NotesPage.Shapes.Placeholders[2].TextFrame.TextRange.Text;
                NetworkUtil.ModifySlideNotesAsync(slideId, notes);
                await PPTUtil.UploadSlide(new List<Slide> { slide });
                var versionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                if (!string.IsNullOrEmpty(versionId))
                {
                    NetworkUtil.modifyAtomVersion(branchId, versionId);
                }

                i++;
            }
            return true;
        }
        /// <summary>
        /// Uploads each new local slide on its own, in list order, passing false as the second
        /// argument.
        /// </summary>
        private async Task<bool> UploadLocalNewSlides()
        {
            var pt = PPTApp.App.ActivePresentation;
            List<Task> tasks = new List<Task>();
            for (var i = 0; i < _localNewList.Count; i++)
            {
                pbing.Value += 1;
                await PPTUtil.UploadNewLocalSlides(new List<Slide> { pt.Slides[_localNewList[i]] }, false);
            }
            return true;
        }
        /// <summary>
        /// Re-adds recycled cloud versions whose slide still exists locally. The slide id is taken
        /// as the version id without its last six characters; for example, a 30-character version
        /// id yields its first 24 characters. The add request is not awaited.
        /// </summary>
        private async Task<bool> RecoverRecycleSlides()
        {
            var pt = PPTApp.App.ActivePresentation;
            var branchId = pt.Tags[ConstUtil.PPTBranchKey];
            foreach (var item in _recoverCloudList)
            {
                pbing.Value += 1;
                string recoverId = item;
                string slideId = recoverId.Substring(0, recoverId.Length - 6);
                if (_localSlideIdsList.Contains(slideId))
                {
                    NetworkUtil.addBranchSlideAsync(branchId, recoverId);
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads one cloud slide file to a uniquely named temp .pptx and pastes its first slide
        /// after the last local slide with source formatting. It then tags, registers and positions
        /// that slide. If the download fails, nothing changes, and the method still returns true.
        /// </summary>
        private async Task<bool> DownloadCloud(string path, string[] cloudSlides)
        {
            var pt = PPTApp.App.ActivePresentation;
            var toPPT = PPTApp.App.ActivePresentation;
            string filePath = string.Format("{0}\\{1}.pptx", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
            if (await NetworkTool.DownloadFileAsync(path, filePath))
            {
                // Turns the add-in's slide event handling off during the paste and on again once
                // the slide is placed.
                PPTUtil.EnableEvent = false;
                // Selecting the last slide makes the paste land at the end, which is why the new
                // slide is read from the last index.
                pt.Slides[pt.Slides.Count].Select();
                // Opened read-only, as not untitled and without a window.
                var from = PPTApp.App.Presentations.Open(filePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                from.Slides[1].Copy();
                pt.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                from.Close();
                pt.Slides[1].Export(CommonUtil.TempPath + "\\temp.jpg", "jpg", 10, 10);
                Slide newSlide = pt.Slides[pt.Slides.Count];
                PPTUtil.SlideAddMD5Tag(newSlide);
                var versionId = newSlide.Tags[ConstUtil.SlideVersionIdKey];
                var allSlideIds = pt.Tags[ConstUtil.AllSlideIds];
                var slideId = PPTUtil.GetSlideIdByVerId(newSlide);
                // Async void and not awaited; the version and chat caches fill in the background.
                RefreshCache(slideId, versionId);
                if (_cloudDic.ContainsKey(slideId))
                {
                    // Gives the slide the cloud's update time so the next comparison sees equal
                    // times.
                    newSlide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, _cloudDic[slideId].updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                }
                // Marks the slide as just downloaded so positioning of later downloads ignores it
                // as an anchor.
                newSlide.Tags.Add(ConstUtil.NewCloudSlide, "NEW");
                // Appends the id to the all-ids tag, adding a separator only when the tag does not
                // already end with one.
                if (!string.IsNullOrEmpty(allSlideIds))
                {
                    if (!allSlideIds.Substring(allSlideIds.Length - 1, 1).Equals(","))
                    {
                        allSlideIds = allSlideIds + ",";
                    }
                    allSlideIds = allSlideIds + slideId;
                    pt.Tags.Add(ConstUtil.AllSlideIds, allSlideIds);
                }

                PPTUtil.FillSlideNote(newSlide);

                ChangeCloudNewSlidePos(newSlide, cloudSlides);
                PPTUtil.EnableEvent = true;
            }
            return true;
        }

        /// <summary>
        /// Loads the branch slide record for one version, joins the ids of all branch versions with
        /// no separator, and fills the version list and the opened and closed chat data for the
        /// document.
        /// </summary>
        private async void RefreshCache(string slideId, string versionId)
        {
            var presentation = PPTApp.App.ActivePresentation;
            var pptid = presentation.Tags[ConstUtil.PPTKey];
            var branchId = presentation.Tags[ConstUtil.PPTBranchKey];
            var allSlideIds = presentation.Tags[ConstUtil.AllSlideIds];
            var versionIds = "";
            var sliderResponse = await NetworkUtil.getBranchSlideDetail(branchId, "&versionId=" + versionId);
            if (sliderResponse != null && sliderResponse.result != null)
            {
                var slide = sliderResponse.result.FirstOrDefault();
                CXResponse<CXPPTBranchDetail> response = await NetworkUtil.getBranchDetail(PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey]);
                if (response != null && response.result != null)
                {
                    foreach (var item in response.result.versions)
                    {
                        versionIds += item.id;
                    }
                }
                await PPTUtil.FillSlideVersionList(pptid, slide, versionIds, "&id=" + versionId);
                PPTUtil.FillSlideChat(pptid, slide, EUserRole.owner, ESlideChatStatus.opened);
                PPTUtil.FillSlideChat(pptid, slide, EUserRole.owner, ESlideChatStatus.closed);
            }

        }

        /// <summary>
        /// Moves a just-pasted slide, which is last, toward its cloud position. The slide is moved
        /// to the first non-NEW slide only when no earlier cloud slide is present locally but a
        /// later one is. If an earlier cloud slide exists locally, the slide stays at the end.
        /// Example: cloud X,A,B with local A,B,X moves X to 1; cloud A,X,B with local A,B,X leaves
        /// X last.
        /// </summary>
        private void ChangeCloudNewSlidePos(Slide slide, string[] cloudSlides)
        {
            var presentation = PPTApp.App.ActivePresentation;
            string slideId;
            var pos = 0;
            var res = -1;
            // Without a cloud order, the slide stays at the end.
            if (cloudSlides == null)
            {
                return;
            }
            slideId = PPTUtil.GetSlideIdByVerId(slide);
            if (slideId.Equals(cloudSlides[0]))
            {
                res = -1;
                for (var i = 1; i < cloudSlides.Length; i++)
                {
                    // j stops before the last slide, so the pasted slide itself is never matched.
                    for (var j = 1; j < presentation.Slides.Count; j++)
                    {
                        string localIndexSlideId = PPTUtil.GetSlideIdByVerId(presentation.Slides[j]);
                        if (cloudSlides[i].Equals(localIndexSlideId))
                        {
                            res = 2;
                            break;
                        }
                    }
                    if (res != -1)
                    {
                        break;
                    }
                }
            }
            else
            {
                //值不一样，那么取slideId的前面位置，无法取到前一个，则继续查找前，再前一个，直至循环取位
                res = -1;
                for (var i = 0; i < cloudSlides.Length; i++)
                {
                    // 取当前slideid位置
                    if (cloudSlides[i].Equals(slideId))
                    {
                        // Reaching the slide's own id ends the scan of earlier ids; pos marks
                        // where the later-id scan starts.
                        pos = i + 1;
                        break;
                    }
                    // 检查前一个slide 是否存在本地
                    for (var j = 1; j < presentation.Slides.Count; j++)
                    {
                        string localIndexSlideId = PPTUtil.GetSlideIdByVerId(presentation.Slides[j]);
                        var localSliderNewCloud = presentation.Slides[j].Tags[ConstUtil.NewCloudSlide];
                        // Earlier cloud slides count only if they were present before this sync,
                        // not downloaded in it.
                        if (cloudSlides[i].Equals(localIndexSlideId) && string.IsNullOrEmpty(localSliderNewCloud))
                        {
                            res = 1;
                            break;
                        }
                    }
                    if (res != -1)
                    {
                        break;
                    }
                }
                // 检查后面的slide 是否存在于本地
                if (res == -1)
                {
                    for (var i = pos; i < cloudSlides.Length; i++)
                    {
                        for (var j = 1; j < presentation.Slides.Count; j++)
                        {
                            string localIndexSlideId = PPTUtil.GetSlideIdByVerId(presentation.Slides[j]);
                            if (cloudSlides[i].Equals(localIndexSlideId))
                            {
                                res = 2;
                                break;
                            }
                        }
                        if (res != -1)
                        {
                            break;
                        }
                    }
                }
            }
            // res becomes the index of the first slide without the NEW marker, and the slide is
            // moved there.
            if (res == 2)
            {
                foreach (Slide item in presentation.Slides)
                {
                    var localSliderNewCloud = item.Tags[ConstUtil.NewCloudSlide];
                    if (string.IsNullOrEmpty(localSliderNewCloud))
                    {
                        res = item.SlideIndex;
                        break;
                    }

                }
                slide.MoveTo(res);
            }
        }
        /// <summary>
        /// Sends the version-id tag of every slide in presentation order as the branch's new order,
        /// including empty tags. Any exception is swallowed, and the method returns false.
        /// </summary>
        private async Task<bool> ReorderCloud()
        {
            var pt = PPTApp.App.ActivePresentation;
            List<String> versionIds = new List<String>();
            var branchId = pt.Tags[ConstUtil.PPTBranchKey];
            bool success = false;
            try
            {
                foreach (Slide slide in pt.Slides)
                {
                    var versionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                    versionIds.Add(versionId);
                    log.Info("versionId:" +versionId);
                }
                await NetworkUtil.changeBranchSlidesOrderAsync(branchId, versionIds);
                success = true;
            }
            catch (Exception e)
            {

            }
            return success;
        }

        /// <summary>
        /// Applies the cloud order locally: for each cloud id, the first local slide with that id
        /// moves to position i+1. Missing cloud ids still use up a position. Example: cloud C,A
        /// with local A,B (C missing) moves A to 2, giving B,A. Exceptions give false; a failed
        /// fetch still gives true.
        /// </summary>
        private async Task<bool> ReorderLocal()
        {
            CXResponse<CXPPTBranchDetail> response = null;
            var pt = PPTApp.App.ActivePresentation;
            bool success = false;
            try
            {
                response = await NetworkUtil.getBranchDetail(pt.Tags[ConstUtil.PPTBranchKey]);
                if (response != null && response.result != null)
                {
                    var cloudSlides = response.result.sortedSlideIds.Split(',');
                    for (var i = 0; i < cloudSlides.Length; i++)
                    {
                        foreach (Slide slide in pt.Slides)
                        {
                            string localIndexSlideId = PPTUtil.GetSlideIdByVerId(slide);
                            if (localIndexSlideId.Equals(cloudSlides[i]))
                            {
                                slide.MoveTo(i + 1);
                                break;
                            }
                        }
                    }
                }
                success = true;
            }
            catch (Exception e)
            {

            }
            return success;
        }
        /// <summary>
        /// Shows the publish checkbox when the document is shared and never hides it.
        /// </summary>
        private async void CheckDocSharedStatus()
        {
            var result = await PPTUtil.CheckDocSharedStatus();
            if (result == true)
            {
                cb.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Replaces one local slide with its cloud version, keeping its index: the downloaded slide
        /// is pasted right after the selected original, tagged with an MD5 and the cloud update
        /// time, and the original is deleted. Failures restore the event flag, and the method still
        /// returns true.
        /// </summary>
        private async Task<bool> ReplaceLocalByCloud(SlideConflict slide)
        {
            Presentation toPPT = PPTApp.App.ActivePresentation;
            try
            {
                Slide slideToDel = toPPT.Slides[slide.slideIndex];
                string tempFile = string.Format("{0}\\{1}.pptx", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                // Downloads the cloud file with ConstUtil.ThreadNum as the thread count and 20 as
                // the last argument.
                var multiDownloadUtil = new MultiDownloadUtil(ConstUtil.ThreadNum, slide.cloudFile, tempFile, 20);
                if (multiDownloadUtil.Start(true))
                {
                    PPTUtil.EnableEvent = false;
                    toPPT.Slides[slide.slideIndex].Select();
                    var from = PPTApp.App.Presentations.Open(tempFile, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                    from.Slides[1].Copy();
                    toPPT.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                    from.Close();
                    toPPT.Slides[1].Export(CommonUtil.TempPath + "\\temp.jpg", "jpg", 10, 10);
                    // The paste lands directly after the selected slide, so the new slide sits at
                    // slideIndex + 1 until the original is deleted.
                    Slide newSlide = toPPT.Slides[slide.slideIndex + 1];
                    PPTUtil.SlideAddMD5Tag(newSlide);
                    newSlide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, slide.cloudUpdatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                    slideToDel.Delete();
                    PPTUtil.EnableEvent = true;
                }
            }
            catch (Exception e)
            {
                PPTUtil.EnableEvent = true;
            }
            return true;
        }

        private void tbkCloud_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the label text selects its radio button.
            rbCloud.IsChecked = true;
        }

        private void tbVersion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the label text selects its radio button.
            rbVer.IsChecked = true;
        }

        private void rbVer_Checked(object sender, RoutedEventArgs e)
        {
            var branchid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "同步文稿-版本对比单选按钮", branchid, EActionType.click);
            // The Sync button stays disabled until one of the two modes is chosen.
            btnSync.IsEnabled = true;
        }

        private void rbCloud_Checked(object sender, RoutedEventArgs e)
        {
            var branchid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "同步文稿-覆盖云端单选按钮", branchid, EActionType.click);
            // Logs the choice and enables Sync, as for the version option.
            btnSync.IsEnabled = true;
        }

        private void cb_Checked(object sender, RoutedEventArgs e)
        {
            // A ticked box drops its border; unticking restores a 1-pixel border.
            cb.BorderThickness = new Thickness(0);
        }

        private void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            cb.BorderThickness = new Thickness(1);
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the borderless host form from anywhere on the control.
            CommonUtil.MoveForm(_parent);
        }
        /// <summary>
        /// 点击查看详情按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Reveals the detail text and grows the host form by 160 by 180. The cast requires
            // _parent to be a SyncDoc form.
            tbResult.Visibility = Visibility.Visible;
            rect.Visibility = Visibility.Visible;
            tbInfo.Visibility = Visibility.Visible;
            _parent.Width += 160;
            _parent.Height += 180;
            (_parent as SyncDoc).ResizeForm();

        }

        private void btnOK_Click_1(object sender, RoutedEventArgs e)
        {
            // Closes the host form from the result panel.
            _parent.Close();
        }
    }
}

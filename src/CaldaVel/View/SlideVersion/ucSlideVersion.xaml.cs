/*
 * Shows the stored versions of the first selected PowerPoint slide in a WPF panel and lets the
 * user upload, apply, insert, replace or recover them. The state every member shares is one
 * observable collection of CXDoc entries, bound to the item list. The cached loader copies entries
 * from the slide lists in CommonUtil.DocDic, the paged loader fetches them from the server and
 * downloads snapshot and avatar images to the temp folder, and the upload path inserts the new
 * version at the top. The same slide lookup feeds the count shown on the panel and on the ribbon
 * version button. The apply, insert, replace and recover buttons carry the version id in their
 * Tag, and insert and replace also carry the version file location in their Uid. Upload and
 * replace turn PPTUtil.EnableEvent off while they change slides and back on afterwards, and the
 * hover handlers only flip display flags on the entries.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CaldaVel.View.SlideVersion
{
    /// <summary>
    /// Interaction logic for ucSlideVersion.xaml
    /// </summary>
    public partial class ucSlideVersion : UserControl
    {
        /// <summary>
        /// Static logger shared by all instances; only the paged loader and the upload and replace
        /// handlers write errors to it from their catch blocks.
        /// </summary>
        static LogUtil log = new LogUtil("CaldaVel.View.SlideVersion.ucSlideVersion");
        /// <summary>
        /// Hides the Dispatcher inherited from DispatcherObject; every CheckAccess and Invoke in
        /// this class goes through this property, which the constructor sets.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }
        /// <summary>
        /// The one collection bound to ic.ItemsSource; the loaders, the upload refresh and the
        /// button and hover handlers all read or change its CXDoc entries, matching them by
        /// versionId.
        /// </summary>
        private ObservableCollection<CXDoc> _versionList = new ObservableCollection<CXDoc>();
        int curNum = 8;


        public ucSlideVersion()
        {
            InitializeComponent();
            // Dispatcher.CurrentDispatcher returns the dispatcher of the calling thread, so the
            // control has to be built on its UI thread for the later Invoke calls to reach that
            // thread.
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        #region ########--BASE--########

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Called with no arguments, overload resolution picks the parameterless
            // LoadVersionList, which reads the cached lists, rather than the paged server loader
            // whose parameters are all optional.
            LoadVersionList();
        }

        /// <summary>
        /// Writes the history count of the first selected slide to tbNum and to the ribbon version
        /// button. Example: a found slide item with 3 versions gives the key192 text plus " (3)" on
        /// the panel and the key8 text plus " (3)" and a newline on the ribbon. With 0 versions the
        /// panel shows the bare text but the ribbon still gets " (0)". If the document or slide is
        /// not found, both show the bare text.
        /// </summary>
        public void RefreshVersionCnt()
        {
            string activeDocId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            string btnLabel;
            string historyLabel = CommonUtil.ResourceDict["key192"].ToString();
            CXPPTSlideItem item = null;
            // A document missing from DocDic skips the lookup, leaving item null so both labels
            // fall back to the bare resource text.
            if (CommonUtil.DocDic.ContainsKey(activeDocId))
            {
                // SlideRange is 1-based in the PowerPoint object model, so index 1 is the first
                // selected slide; only that slide's count is shown even when several are selected.
                Microsoft.Office.Interop.PowerPoint.Slide sl = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                var slideId = PPTUtil.GetSlideIdByVerId(sl);
                if (!string.IsNullOrEmpty(slideId))
                {
                    // FirstOrDefault leaves item null when no entry in the document's slide list
                    // has the slideId that GetSlideIdByVerId derived from the slide.
                    item = CommonUtil.DocDic[activeDocId].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();
                    if (item != null)
                    {
                        if (item.versionList.Count == 0)
                        {
                            historyLabel = CommonUtil.ResourceDict["key192"].ToString();
                        }
                        else
                        {
                            historyLabel = CommonUtil.ResourceDict["key192"].ToString() + " (" + item.versionList.Count.ToString() + ")";
                        }
                    }
                }
            }

            // The method handles callers on any thread: the text is set directly when the current
            // thread owns the dispatcher and is otherwise marshalled with a synchronous Invoke.
            if (this.Dispatcher.CheckAccess())
            {
                tbNum.Text = historyLabel;
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    tbNum.Text = historyLabel;
                }), DispatcherPriority.DataBind);
            }

            // The static label is assigned before RefreshControl so that the version button is
            // refreshed after its text has changed.
            btnLabel = CommonUtil.ResourceDict["key8"].ToString(); ;
            if (item == null)
            {
                CXRibbon._versionLabel = btnLabel + "\n";
            }
            else
            {
                CXRibbon._versionLabel = btnLabel + " (" + item.versionList.Count.ToString() + ")\n";
            }

            CXRibbon.RefreshControl(ConstUtil.VersionButton);
        }

        /// <summary>
        /// Rebuilds the list from the versions cached for the first selected slide in
        /// CommonUtil.DocDic, with no network calls. The count labels are refreshed even when no
        /// slide is selected, while the list is cleared only after the selection check passes. The
        /// DocDic indexer here has no ContainsKey guard, so an unknown document id throws
        /// KeyNotFoundException inside the try.
        /// </summary>
        public async void LoadVersionList()
        {
            string activeDocId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            try
            {
                RefreshVersionCnt();
                if (!CommonUtil.IsSlideSelected())
                {
                    return;
                }

                // Each change to the bound collection goes through a synchronous Invoke at
                // DataBind priority, so the clear and every add run on the UI thread and in order,
                // whichever thread calls this.
                Dispatcher.Invoke(new Action(() =>
                {
                    _versionList.Clear();
                }), DispatcherPriority.DataBind);

                #region 取得继承自文档的历史版本
                Microsoft.Office.Interop.PowerPoint.Slide sl = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                var slideId = PPTUtil.GetSlideIdByVerId(sl);
                if (!string.IsNullOrEmpty(slideId))
                {
                    CXPPTSlideItem item = CommonUtil.DocDic[activeDocId].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();
                    if (item != null)
                    {
                        if (item.versionList.Count > 0)
                        {
                            // Entries are added one by one in cached order. The list holds the
                            // same CXDoc objects as the cache, so flag changes made through the
                            // panel are also seen in DocDic.
                            foreach (CXDoc version in item.versionList)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    _versionList.Add(version);
                                }), DispatcherPriority.DataBind);
                            }
                        }
                    }
                }
                #endregion

                // Visibility is first set to the non-empty state and then corrected by count: an
                // empty list hides the scroll viewer and tbNum and shows bdEmpty, and a non-empty
                // list does the reverse.
                Dispatcher.Invoke(new Action(() =>
                {
                    bdEmpty.Visibility = Visibility.Hidden;
                    sv.Visibility = Visibility.Visible;
                    ic.ItemsSource = _versionList;
                    if (_versionList.Count == 0)
                    {
                        sv.Visibility = Visibility.Hidden;
                        tbNum.Visibility = Visibility.Hidden;
                        bdEmpty.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        sv.Visibility = Visibility.Visible;
                        tbNum.Visibility = Visibility.Visible;
                        bdEmpty.Visibility = Visibility.Hidden;
                    }

                }), DispatcherPriority.DataBind);

               
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Loads one page of the selected slide's versions from the server and appends the new ones
        /// to the list. A startIndex of 0 starts over by clearing the list; any other value keeps
        /// the loaded entries and adds only versions whose id is not present yet. The three numbers
        /// are passed to NetworkUtil.getSlideVersion unchanged. Which entries are marked current
        /// comes from the version ids listed in the branch detail.
        /// </summary>
        public async void LoadVersionList(int startIndex = 0, int endIndex = 8, int maxResults = 8)
        {
            CXDoc doc;
            List<CXSlideVersion> versionList = new List<CXSlideVersion>();
            List<string> curVersionList = new List<string>();

            // Read before the try so the catch block can tag its error log with the branch.
            var branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            try
            {
                if (!CommonUtil.IsSlideSelected())
                {
                    return;
                }
                RefreshVersionCnt();
                Microsoft.Office.Interop.PowerPoint.Slide sl = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                // Unlike the cached loader, this one identifies the slide by its raw version-id
                // tag rather than through PPTUtil.GetSlideIdByVerId.
                var slideId = sl.Tags[ConstUtil.SlideVersionIdKey];
                // For an untagged slide nothing is requested: the empty panel is shown,
                // CommonUtil.VersionCnt is zeroed and the labels are refreshed a second time
                // before returning.
                if (string.IsNullOrEmpty(slideId))
                {
                    bdEmpty.Visibility = Visibility.Visible;
                    sv.Visibility = Visibility.Hidden;
                    CommonUtil.VersionCnt = 0;
                    RefreshVersionCnt();
                    return;
                }

                if (startIndex == 0)
                {
                    _versionList.Clear();
                }

                // Stays null when the branch request fails or has no result, and then every loaded
                // version is marked with isCurVersion true.
                string versionIds = null;
                var branchResult = await NetworkUtil.getBranchDetail(PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey]);
                if (branchResult != null && branchResult.result != null)
                {
                    // Ids are joined with no separator, so the later Contains call is a substring
                    // test on one string. For example, branch versions "a1" and "b2" give "a1b2",
                    // and a slide version "b2" is then marked current.
                    foreach (CXPPTVersionItem v in branchResult.result.versions)
                    {
                        versionIds += v.id;
                    }
                }

                // When this returns null, no result or an empty array, neither the list nor its
                // visibility changes, apart from the clear already done for startIndex 0.
                var result = await NetworkUtil.getSlideVersion(slideId, startIndex, endIndex, maxResults);
                if (result != null && result.result != null && result.result.Length > 0)
                {
                    string smallSnapImage;

                    foreach (var version in result.result)
                    {
                        // This first duplicate check skips versions that are already shown before
                        // any image is downloaded for them.
                        if (_versionList.ToList().Where(p => p.versionId.Equals(version.id)).ToList().Count == 0)
                        {
                                smallSnapImage = version.smallSnapImage;
                                // Each image gets a fresh GUID file name in the temp folder,
                                // formatted with "N" as 32 hex digits, so separate downloads do
                                // not share a file name.
                                var snapImagePath = string.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                                var bResult = await NetworkTool.DownloadFileAsync(smallSnapImage, snapImagePath);

                                doc = new CXDoc();
                                doc.versionId = version.id;
                                doc.docPath = version.path;
                                // A failed snapshot download still adds the entry, only without
                                // imagePath.
                                if (bResult)
                                {
                                    doc.imagePath = snapImagePath;
                                }

                                if (version.creator != null)
                                {
                                    if (version.creator.avatar != null)
                                    {
                                        snapImagePath = string.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                                        bool downloaded = await NetworkTool.DownloadFileAsync(version.creator.avatar, snapImagePath);
                                        if (downloaded)
                                        {
                                            // The avatar file is passed to
                                            // GraphicsUtil.AddAvatarPro with the creator type and
                                            // stored on the entry only when its download
                                            // succeeded; otherwise avatar stays unset.
                                            GraphicsUtil.AddAvatarPro(snapImagePath, version.creator.type);
                                            doc.avatar = snapImagePath;
                                        }
                                    }
                                    doc.wholeCreator = version.creator.name;
                                    // Names longer than 15 by CommonUtil.GetStrLength are cut to
                                    // that limit with GetSubStr for display, while wholeCreator
                                    // keeps the full name. For example, a name measuring 20 is
                                    // shortened and one measuring 15 is kept as it is.
                                    if (CommonUtil.GetStrLength(version.creator.name) <= 15)
                                    {
                                        doc.creator = version.creator.name;
                                    }
                                    else
                                    {
                                        doc.creator = CommonUtil.GetSubStr(version.creator.name, 15);
                                    }
                                    // The time string is set only inside the creator check, so a
                                    // version without a creator gets no update time.
                                    doc.updateAtString = version.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeMidFormat);
                                }

                                // isCurrentVersion and isCurVersion are kept opposite: a version
                                // found in the branch id string is marked current, and every other
                                // one gets isCurVersion true.
                                if (versionIds != null && versionIds.Contains(version.id))
                                {
                                    doc.isCurrentVersion = true;
                                    doc.isCurVersion = false;
                                }
                                else
                                {
                                    doc.isCurVersion = true;
                                }

                                doc.curVerImgPath = CommonUtil.GetAppPath() + "\\Resources\\currentVersion.png";

                                // In case this runs away from the UI thread, the add is done
                                // directly only when this thread owns the dispatcher. The id is
                                // checked again just before adding because another call of this
                                // loader can add the same version while this one awaits its
                                // downloads.
                                if (this.Dispatcher.CheckAccess())
                                {
                                    lock (_versionList)
                                    {
                                        if (_versionList.ToList().Where(p => p.versionId.Equals(doc.versionId)).ToList().Count == 0)
                                        {
                                            _versionList.Add(doc);
                                        }
                                    }
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                    lock (_versionList)
                                        {
                                            if (_versionList.ToList().Where(p => p.versionId.Equals(doc.versionId)).ToList().Count == 0)
                                            {
                                                _versionList.Add(doc);
                                            }
                                        }
                                    }), DispatcherPriority.DataBind);
                                }
                        }
                    }

                    // Reached only when the server returned at least one version; the collection
                    // is bound again and the list shown even if every returned version was already
                    // present.
                    if (this.Dispatcher.CheckAccess())
                    {
                        bdEmpty.Visibility = Visibility.Hidden;
                        sv.Visibility = Visibility.Visible;
                        ic.ItemsSource = _versionList;
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            bdEmpty.Visibility = Visibility.Hidden;
                            sv.Visibility = Visibility.Visible;
                            ic.ItemsSource = _versionList;
                        }), DispatcherPriority.DataBind);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadVersionList", ex);
                // The error log stores the stack trace text under the branch id that was read
                // before the try.
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "版本-加载版本信息错误：" + ex.StackTrace, branchId, EActionType.error);
            }
        }
        #endregion

        private void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        #region ########--插入--########

        /// <summary>
        /// Inserts a stored version as a new slide. The version file is downloaded to a temp .pptx
        /// and opened read-only without a window. Its first slide is copied and pasted into the
        /// active presentation with source formatting, and then the downloaded presentation is
        /// closed. A failed download does nothing.
        /// </summary>
        private async void OpenSlide(string pptPath)
        {
            Presentation activePres = PPTApp.App.ActivePresentation;
            Presentation copyPres = PPTApp.App.ActivePresentation;
            var branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            try
            {
                if (!CommonUtil.IsSlideSelected())
                {
                    return;
                }
                // The selected index is captured before the paste; afterwards the notes are filled
                // on the slide at the next position, which the code takes to be the pasted one.
                var selSlideIndex = PPTApp.App.ActiveWindow.Selection.SlideRange[1].SlideIndex;
                var filePath = string.Format("{0}\\{1}.pptx", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                var result = await NetworkTool.DownloadFileAsync(pptPath, filePath);
                if (result)
                {
                    Presentation pres = PPTApp.App.Presentations.Open(filePath, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                    pres.Slides[1].Copy();
                    // ExecuteMso runs the built-in PasteSourceFormatting command on the clipboard
                    // that Copy just filled, so Copy must come first and the downloaded
                    // presentation stays open until the paste is done.
                    activePres.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                    pres.Close();
                    // Slide.Export is given a width and height of 10 and writes the first slide to
                    // a fixed temp file name, which each call overwrites.
                    activePres.Slides[1].Export(CommonUtil.TempPath + "\\temp.jpg", "jpg", 10, 10);

                    PPTUtil.FillSlideNote(activePres.Slides[selSlideIndex + 1]);
                }
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "版本-插入版本错误：" + ex.StackTrace, branchId, EActionType.error);
            }
        }

        /// <summary>
        /// Moves the current mark to the applied version. Its entry becomes isCurrentVersion true
        /// and isCurVersion false, any other entry that was current is switched back, and entries
        /// that were not current are left alone.
        /// </summary>
        private void ResetButtonStatus(string applyVersionId)
        {
            foreach (CXDoc item in _versionList)
            {
                if (item.versionId.Equals(applyVersionId))
                {
                    item.isCurVersion = false;
                    item.isCurrentVersion = true;
                }
                else
                {
                    if (item.isCurrentVersion)
                    {
                        item.isCurVersion = true;
                        item.isCurrentVersion = false;
                    }
                }
            }            
        }
        #endregion

        #region ########--上传--########
        /// <summary>
        /// Uploads the selected slides as new versions once a slide is selected,
        /// PPTUtil.IsCXPresention passes, the network is available and the document is not
        /// upgrading. The VersionMessageForm result decides the path. OK uploads and then sets each
        /// uploaded slide's version on the branch, and Ignore only uploads. Cancel stops, and any
        /// other result stops after PerformUtil.BeginAction without uploading.
        /// </summary>
        private async void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            bool flag = false;
            try
            {


                var okText = CommonUtil.ResourceDict["key75"].ToString();
                var uploadVersionTitle = CommonUtil.ResourceDict["key193"].ToString();
                var uploadDocTitle = CommonUtil.ResourceDict["key200"].ToString();
                var applyTitle = CommonUtil.ResourceDict["key202"].ToString();
                var success = CommonUtil.ResourceDict["key203"].ToString();
                var fail = CommonUtil.ResourceDict["key204"].ToString();
                var uploadDone = CommonUtil.ResourceDict["key205"].ToString();
                var uploadFail = CommonUtil.ResourceDict["key206"].ToString();
                var uploadDocTip = CommonUtil.ResourceDict["key201"].ToString();
                var upgrading = CommonUtil.ResourceDict["key53"].ToString();

                if (!CommonUtil.IsSlideSelected())
                {
                    return;
                }

                // flag first holds the PPTUtil.IsCXPresention result. The OK path later reuses it
                // as the overall result of the branch updates, where a single failed slide turns
                // it false.
                flag = PPTUtil.IsCXPresention(PPTApp.App.ActivePresentation);

                if (!CommonUtil.IsInternetAvailable())
                {
                    CXTipMessage ctm = new CXTipMessage(ConstUtil.NoInternetTip, EMessageType.warning);
                    ctm.Show();
                    return;
                }

                if (PPTUtil.IsUpgradingDoc())
                {
                    CXTipMessage ctm = new CXTipMessage(upgrading, EMessageType.warning);
                    ctm.Show();
                    return;
                }

                var branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "历史版本-上传版本按钮", branchId, EActionType.click);

                if (!flag)
                {
                    var message = new CXMessage.CXMessage(EMessageType.info, uploadDocTitle, uploadDocTip, false, okText);
                    message.ShowDialog(PPTApp.Instance);
                    return;
                }

                VersionMessageForm vmf = new VersionMessageForm();
                System.Windows.Forms.DialogResult drv = vmf.ShowDialog();

                if (drv == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }

                // Every selected slide is collected by 1-based index, so a multi-slide selection
                // is uploaded together, while the perform action is named after the first slide
                // only.
                List<Slide> slides = new List<Slide>();
                for (int i = 1; i <= PPTApp.App.ActiveWindow.Selection.SlideRange.Count; i++)
                {
                    slides.Add(PPTApp.App.ActiveWindow.Selection.SlideRange[i]);
                }

                var slideName = PPTUtil.GetSlideIdByVerId(PPTApp.App.ActiveWindow.Selection.SlideRange[1]);
                PerformUtil.BeginAction(EPerform.openDoc, slideName);
                if (drv == System.Windows.Forms.DialogResult.OK || drv == System.Windows.Forms.DialogResult.Ignore)
                {
                    // EnableEvent is turned off for the upload and set back on after both the
                    // success and failure branches, and also in the catch, so an exception does
                    // not leave it off.
                    PPTUtil.EnableEvent = false;
                    if (await PPTUtil.UploadNewLocalSlides(slides, false))
                    {
                        if (drv == System.Windows.Forms.DialogResult.OK)
                        {
                            // CommonUtil.Sleep(1000) pauses between the upload and the branch
                            // updates; each slide's SlideVersionIdKey tag is then sent to
                            // modifyAtomVersion.
                            CommonUtil.Sleep(1000);
                            foreach (Slide item in slides)
                            {
                                var modifyResult = await NetworkUtil.modifyAtomVersion(branchId, item.Tags[ConstUtil.SlideVersionIdKey]);
                                if (modifyResult == null || modifyResult.error != null)
                                {
                                    flag = false;
                                }
                            }

                            PerformUtil.EndAction(slideName);
                            if (flag)
                            {
                                // Only the full-success path awaits the refresh with setCurrent
                                // true, which marks the newly inserted entry as current. The other
                                // paths refresh without changing the current marks and do not wait
                                // for it.
                                await RefreshVersionList(true);
                                CXTipMessage ctm = new CXTipMessage(success, EMessageType.success);
                                ctm.Show();
                            }
                            else
                            {
                                RefreshVersionList();
                                CXTipMessage ctm = new CXTipMessage(fail, EMessageType.warning);
                                ctm.Show();
                            }
                        }
                        else
                        {
                            // The Ignore path uploads without changing the branch, so this refresh
                            // keeps the existing current marks.
                            RefreshVersionList();
                            CXTipMessage ctm = new CXTipMessage(uploadDone, EMessageType.success);
                            ctm.Show();
                        }
                    }
                    else
                    {
                        CXTipMessage ctm = new CXTipMessage(uploadFail, EMessageType.warning);
                        ctm.Show();
                        DllUtil.SetForegroundWindow(PPTApp.Handle);
                    }
                    PPTUtil.EnableEvent = true;
                }
                
            }
            catch (Exception ex)
            {
                log.Error("btnUpload_Click", ex);
                PPTUtil.EnableEvent = true;
            }
        }

        /// <summary>
        /// Puts one entry at the top of the list after an upload. The entry is built from
        /// CommonUtil.uploadSlide when that static value is set and otherwise taken from the first
        /// cached version of the slide. The static value is reset to null after use, so a later
        /// call without a new upload falls back to the cache. The method sets tbNum and visibility
        /// directly, which works from the click handler because its awaited continuation resumes on
        /// the UI thread.
        /// </summary>
        private async Task<bool> RefreshVersionList(bool setCurrent = false)
        {
            string uploadSlideId;
            CXDoc doc = new CXDoc();
            string activeDocId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            #region 取得继承自文档的历史版本

            Microsoft.Office.Interop.PowerPoint.Slide sl = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
            var slideId = PPTUtil.GetSlideIdByVerId(sl);
            // If the slide has no item in the document's list, nothing is inserted and the labels
            // stay as they were; the DocDic indexer throws for an unknown document id.
            CXPPTSlideItem item = CommonUtil.DocDic[activeDocId].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();
            if (item != null)
            {
                if (CommonUtil.uploadSlide != null)
                {
                    // As in the paged loader, a failed snapshot download leaves imagePath unset.
                    string snapImagePath = string.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                    var result = await NetworkTool.DownloadFileAsync(CommonUtil.uploadSlide.smallSnapImage, snapImagePath);
                    doc = new Entity.CXDoc();
                    doc.versionId = CommonUtil.uploadSlide.id;
                    doc.docPath = CommonUtil.uploadSlide.path;
                    doc.deletedAt = CommonUtil.uploadSlide.deletedAt;
                    doc.isCurVersion = true;
                    doc.isCurrentVersion = false;
                    if (result)
                    {
                        doc.imagePath = snapImagePath;
                    }

                    if (CommonUtil.uploadSlide.creator != null)
                    {
                        // Here the avatar is stored as the creator gives it, with no download and
                        // no GraphicsUtil step.
                        doc.avatar = CommonUtil.uploadSlide.creator.avatar;
                        doc.wholeCreator = CommonUtil.uploadSlide.creator.name;
                        if (CommonUtil.GetStrLength(CommonUtil.uploadSlide.creator.name) <= 15)
                        {
                            doc.creator = CommonUtil.uploadSlide.creator.name;
                        }
                        else
                        {
                            doc.creator = CommonUtil.GetSubStr(CommonUtil.uploadSlide.creator.name, 15);
                        }


                    }

                    doc.updateAtString = CommonUtil.uploadSlide.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeMidFormat);

                    doc.curVerImgPath = CommonUtil.GetAppPath() + "\\Resources\\currentVersion.png";
                    uploadSlideId = CommonUtil.uploadSlide.id;

                }
                else
                {
                    // The first cached version stands in as the newest one; indexing an empty
                    // cached list throws ArgumentOutOfRangeException.
                    doc = item.versionList[0];
                    uploadSlideId = doc.versionId;
                }

                // Inserting at index 0 puts the new entry above all the entries already loaded.
                _versionList.Insert(0, doc);
                // With setCurrent, only the entry whose id equals uploadSlideId is marked current
                // and every other entry gets isCurVersion true. Without it, the new entry keeps
                // the flags it was built with.
                if (setCurrent)
                {
                    foreach (CXDoc i in _versionList)
                    {
                        if (!i.versionId.Equals(uploadSlideId))
                        {
                            i.isCurVersion = true;
                            i.isCurrentVersion = false;
                        }
                        else
                        {
                            if (i.versionId.Equals(uploadSlideId))
                            {
                                i.isCurrentVersion = true;
                                i.isCurVersion = false;
                            }

                        }
                    }
                }
                // Both labels use fixed text with the list count rather than resource keys; for
                // example, five entries show a count of 5 on the panel and on the ribbon button.
                tbNum.Text = "历史版本（" + _versionList.Count.ToString() + "）";
                CXRibbon._versionLabel = "版本（" + _versionList.Count.ToString() + "）\n";
                CXRibbon.RefreshControl(ConstUtil.VersionButton);

                CommonUtil.uploadSlide = null;

                // The panel is switched to the list state only if the scroll viewer was not
                // already visible.
                if (sv.Visibility != Visibility.Visible)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        sv.Visibility = Visibility.Visible;
                        tbNum.Visibility = Visibility.Visible;
                        bdEmpty.Visibility = Visibility.Hidden;
                    }), DispatcherPriority.DataBind);
                }
            }
            #endregion
            return true;
        }
        #endregion

        #region ########--copy btnApply_Click--########
        /// <summary>
        /// Sets the hover state of the entry whose id is in the Image's Tag when that entry is not
        /// deleted. isMouseHover becomes false, and isCurMouseHover becomes false for entries
        /// marked isCurVersion and true for the current one. Entries with deletedAt set, and ids
        /// not in the list, are left unchanged.
        /// </summary>
        private void imgVer_MouseEnter(object sender, MouseEventArgs e)
        {
            var s = sender as Image;
            var id = s.Tag.ToString();
            CXDoc doc = _versionList.Where(p => p.versionId.Equals(id)).FirstOrDefault();
            if (doc != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (doc.deletedAt == null)
                    {
                        doc.isMouseHover = false;
                        if (doc.isCurVersion)
                        {
                            doc.isCurMouseHover = false;
                        }
                        else
                        {
                            doc.isCurMouseHover = true;
                        }
                    }
                }), DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// Sets both hover flags back to true on every entry, not only the one under the pointer,
        /// with one synchronous Invoke per entry.
        /// </summary>
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            var id = (sender as Border).Tag.ToString();
            try
            {
                foreach (CXDoc doc in _versionList)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        doc.isMouseHover = true;
                        doc.isCurMouseHover = true;
                    }), DispatcherPriority.DataBind);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Sends the version id from the button's Tag to modifyAtomVersion to make that version the
        /// branch's atom version. A failure shows a warning dialog and leaves the marks unchanged.
        /// Success moves the current mark with ResetButtonStatus and shows an info dialog. In both
        /// cases the PowerPoint window is then brought to the front.
        /// </summary>
        private async void btnApply_Click(object sender, RoutedEventArgs e)
        {
            var branchId = "";
            Button mi = sender as Button;
            var versionId = mi.Tag.ToString();
            try
            {
                var success = CommonUtil.ResourceDict["key323"].ToString();
                var fail = CommonUtil.ResourceDict["key324"].ToString();
                var btn = CommonUtil.ResourceDict["key75"].ToString();
                var title = CommonUtil.ResourceDict["key202"].ToString();

                SqliteUtil.Instance.InsertLog(ERelationType.version, "历史版本-应用版本按钮", versionId, EActionType.click);

                Presentation activePres = PPTApp.App.ActivePresentation;
                branchId = activePres.Tags[ConstUtil.PPTBranchKey];
                var result = await NetworkUtil.modifyAtomVersion(branchId, versionId);
                if (result == null || result.error != null)
                {
                    //版本已被删除时提示已删除，其余错误或无响应时提示应用失败
                    var tip = result != null && result.error.code.Equals(CXError.NotFound) ? fail : "应用失败，请稍后重试。";
                    CXMessage.CXMessage message = new CXMessage.CXMessage(EMessageType.warning, title, tip, false, btn);
                    message.ShowDialog(PPTApp.Instance);
                }
                else
                {
                    ResetButtonStatus(versionId);

                    CXMessage.CXMessage message = new CXMessage.CXMessage(EMessageType.info, title, success, false, btn);
                    message.ShowDialog(PPTApp.Instance);
                }

                DllUtil.SetForegroundWindow(PPTApp.Handle);
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "版本-应用版本错误：" + ex.StackTrace, branchId, EActionType.error);
            }
        }
        
        private void btnApply_MouseLeave(object sender, MouseEventArgs e)
        {
            HideMask(sender);
        }
              
        /// <summary>
        /// Inserts the version whose file location is in the button's Uid; the Tag carries the
        /// version id, which here is used only for the click log. An empty Uid only logs the click.
        /// OpenSlide is async void, so it is started without waiting, and its errors are handled
        /// inside it.
        /// </summary>
        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            Button mi = sender as Button;
            var uid = mi.Uid.ToString();
            try
            {                
                SqliteUtil.Instance.InsertLog(ERelationType.version, "历史版本-插入版本按钮", mi.Tag.ToString(), EActionType.click);
                if (!string.IsNullOrEmpty(uid))
                {
                    OpenSlide(uid);
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Replaces the selected slide with a stored version. The file named in the button's Uid is
        /// downloaded and its first slide is pasted into the active presentation. The pasted slide
        /// gets the version id and an update time as tags, then the original slide is deleted and
        /// the pasted one selected. EnableReplaceSlide is on and EnableEvent off from before the
        /// paste to the end, and the catch restores both. A failed download changes nothing.
        /// </summary>
        private async void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            Presentation activePres = PPTApp.App.ActivePresentation;
            Presentation copyPres = PPTApp.App.ActivePresentation;
            var branchId = "";
            try
            {
                Button mi = sender as Button;
                var versionId = mi.Tag.ToString();
                SqliteUtil.Instance.InsertLog(ERelationType.version, "历史版本-替换版本按钮", versionId, EActionType.click);

                Microsoft.Office.Interop.PowerPoint.Slide curSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                var selSlideIndex = curSlide.SlideIndex;
                var sourceSlideName = curSlide.Name;

                var filePath = string.Format("{0}\\{1}.pptx", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                var result = await NetworkTool.DownloadFileAsync(mi.Uid.ToString(), filePath);
                if (result)
                {
                    PPTUtil.EnableReplaceSlide = true;
                    PPTUtil.EnableEvent = false;
                    Presentation pres = PPTApp.App.Presentations.Open(filePath, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                    pres.Slides[1].Copy();
                    activePres.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                    pres.Close();
                    activePres.Slides[1].Export(CommonUtil.TempPath + "\\temp.jpg", "jpg", 10, 10);

                    Slide copySlide;
                    // After the paste, the slide count is compared with the selected index: if
                    // they are equal, the slide at the selected index is used, otherwise the one
                    // right after it.
                    if (selSlideIndex == activePres.Slides.Count)
                    {
                        copySlide = activePres.Slides[selSlideIndex];
                    }
                    else
                    {
                        copySlide = activePres.Slides[selSlideIndex + 1];
                    }   

                    copySlide.Tags.Add(ConstUtil.SlideVersionIdKey, mi.Tag.ToString());

                    branchId = activePres.Tags[ConstUtil.PPTBranchKey];
                    var docId = activePres.Tags[ConstUtil.PPTKey];
                    // Derives the slide id by dropping the last six characters of the version id
                    // and replacing the document id with the branch id. For example, version
                    // "D1S2abcdef" with document "D1" and branch "B9" gives "D1S2" and then
                    // "B9S2". A version id shorter than six characters makes Substring throw.
                    var slideId = versionId.Substring(0, versionId.Length - 6);
                    slideId = slideId.Replace(docId, branchId);
                    var response = await NetworkUtil.getDocBranchSlideIds(branchId, slideId);
                    // The server time is used only when the first returned entry carries the same
                    // version id, and it is taken from the entry whose id equals the derived slide
                    // id; if no entry matches, no time tag is added. In every other case the local
                    // current time is stored.
                    if (response != null && response.result != null && response.result.Length > 0 && response.result[0].versionId.Equals(versionId))
                    {
                        foreach (CXPPTSlideItem cx in response.result)
                        {
                            if (cx.id.Equals(slideId))
                            {
                                copySlide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, cx.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                                break;
                            }
                        }
                    }
                    else
                    {
                        copySlide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, DateTime.Now.ToString(ConstUtil.DateTimeLongFormat));
                    }



                    // curSlide was captured before the paste, so it still refers to the original
                    // slide even though the paste shifted the slide indices.
                    curSlide.Delete();
                    copySlide.Select();
                    PPTUtil.FillSlideNote(copySlide);
                    PPTUtil.EnableEvent = true;
                    PPTUtil.EnableReplaceSlide = false;
                }
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "版本-替换版本错误：" + ex.StackTrace, branchId, EActionType.error);
                log.Error("btnReplace_Click", ex);
                PPTUtil.EnableEvent = true;
                PPTUtil.EnableReplaceSlide = false;
            }
        }

        private void btnInsert_MouseLeave(object sender, MouseEventArgs e)
        {
            HideMask(sender);
        }

        private void btnReplace_MouseLeave(object sender, MouseEventArgs e)
        {          
            HideMask(sender);
        }

        /// <summary>
        /// Shared by the MouseLeave handlers of the apply, insert, replace and recover buttons. It
        /// finds the entry by the Button's Tag id and sets both hover flags back to true on the UI
        /// thread. A sender that is not a Button makes the cast null, and the Tag access then
        /// throws.
        /// </summary>
        private void HideMask(object sender)
        {
            var mi = sender as Button;
            var id = mi.Tag.ToString();
            CXDoc doc = _versionList.Where(p => p.versionId.Equals(id)).FirstOrDefault();
            if (doc != null)
            {
                if (this.Dispatcher.CheckAccess())
                {
                    doc.isMouseHover = true;
                    doc.isCurMouseHover = true;
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        doc.isMouseHover = true;
                        doc.isCurMouseHover = true;
                    }), DispatcherPriority.DataBind);
                }
            }
        }
        #endregion

        #region ########--点击恢复按钮--########
        /// <summary>
        /// The recover button's Tag carries the version id; RecoverVersion is async void, so the
        /// click returns before the server answers.
        /// </summary>
        private void btnRecover_Click(object sender, RoutedEventArgs e)
        {
            var id = (sender as Button).Tag.ToString();
            RecoverVersion(id);
        }

        /// <summary>
        /// Asks the server to restore a deleted version. On a non-null result, the displayed entry
        /// gets isDelVersion true and deletedAt null. The same version in the slide's cached list
        /// in DocDic also loses deletedAt, so a later cached load does not show it as deleted. A
        /// null result changes nothing and shows no message.
        /// </summary>
        private async void RecoverVersion(string versionId)
        {
            var result = await NetworkUtil.recoverVersionAsync(versionId);
            if (result != null && result.result != null)
            {
                CXDoc doc = _versionList.Where(p => p.versionId.Equals(versionId)).FirstOrDefault();
                if (doc != null)
                {
                    doc.isDelVersion = true;
                    doc.deletedAt = null;
                }

                #region 把子页面中的版本恢复
                string activeDocId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                Microsoft.Office.Interop.PowerPoint.Slide sl = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                var slideId = PPTUtil.GetSlideIdByVerId(sl);
                CXPPTSlideItem item = CommonUtil.DocDic[activeDocId].SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();
                if (item != null)
                {
                    CXDoc cachedDoc = item.versionList.Where(p => p.versionId.Equals(versionId)).FirstOrDefault();
                    if (cachedDoc != null)
                    {
                        cachedDoc.deletedAt = null;
                    }
                }
                #endregion

                CXTipMessage ctm = new CXTipMessage("恢复成功！", EMessageType.success);
                ctm.Show();
            }
        }
        #endregion

        #region ########--END--########

        /// <summary>
        /// Like the other button leave handlers, this only resets the hover flags through HideMask.
        /// </summary>
        private void btnRecover_MouseLeave(object sender, MouseEventArgs e)
        {
            HideMask(sender);
        }
        #endregion
    }
}

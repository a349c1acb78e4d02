/*
 * A WPF panel hosted in PowerPoint that lists two things: the slides of the active presentation's
 * branch, each with its status, and the collaboration presentations the server returns for it.
 * Init resets the paging counters and both collections. If the active presentation carries a
 * branch tag, it fetches and reorders all branch slides and fills the first current-document page.
 * It then loads and binds the first collaboration page. Scrolling near the bottom of either
 * ScrollViewer loads another page of 8 through the same loaders, starting at a later index. Every
 * change to a collection or control runs directly when CheckAccess is true and through
 * Dispatcher.Invoke otherwise. Clicking an item either jumps to or pastes in a slide, or downloads
 * and opens a collaboration presentation.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using CaldaVel.View.SuperDoc;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ListBox = HandyControl.Controls.ListBox;

namespace CaldaVel.View.Colla
{
    /// <summary>
    /// ucColla.xaml 的交互逻辑
    /// </summary>
    public partial class ucColla : UserControl
    {
        /// <summary>
        /// Collaboration presentations bound to icCollaDoc; each item's versionId holds the branch
        /// id, and additions are deduplicated on it.
        /// </summary>
        private ObservableCollection<CXDoc> _pptList = new ObservableCollection<CXDoc>();
        /// <summary>
        /// Every slide of the current branch, filled by GetAllSlides and ordered by ResortSlide;
        /// LoadCurDocList reads pages out of it by index.
        /// </summary>
        private List<CXPPTSlideItem> _slideList = new List<CXPPTSlideItem>();
        /// <summary>
        /// Current-document items bound to icCurDoc; each item's versionId holds a slide version
        /// id.
        /// </summary>
        private ObservableCollection<CXDoc> _versionList = new ObservableCollection<CXDoc>();

        /// <summary>
        /// The item border highlighted by the last click, kept so its colour can be reset when
        /// another item is clicked; Init sets it back to null.
        /// </summary>
        private Border _oldBorder;

        /// <summary>
        /// Start index of the next current-document page, and also the count _versionList must
        /// reach before another page is requested; it grows by 8 per scroll load.
        /// </summary>
        private int curDocNum = 8;
        /// <summary>
        /// Same paging counter as curDocNum, but for the collaboration list.
        /// </summary>
        private int collDocNum = 8;

        /// <summary>
        /// Hides the inherited DispatcherObject.Dispatcher; every CheckAccess/Invoke branch in this
        /// control uses this property.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        public ucColla()
        {
            InitializeComponent();
            // Captures the dispatcher of the thread constructing the control, which is the thread
            // that owns its elements.
            this.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Declared async void, so a caller such as UserControl_Loaded returns at the first await
        /// and cannot wait for the lists to finish loading.
        /// </summary>
        public async void Init()
        {
            // Read before anything is reset; an empty value means the presentation is not linked
            // to a branch, and then the slide list is skipped.
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            _oldBorder = null;
            if (this.Dispatcher.CheckAccess())
            {
                // Restores both counters to the first page size, so scroll paging restarts at
                // index 8.
                curDocNum = 8;
                collDocNum = 8;
                _versionList.Clear();
                _pptList.Clear();
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    curDocNum = 8;
                    collDocNum = 8;
                    _versionList.Clear();
                    _pptList.Clear();
                }, DispatcherPriority.DataBind);
            }
            // Returns both viewers to the top so reloaded lists are shown from their first page.
            this.svCurDoc.ScrollToHome();
            this.svCollDoc.ScrollToHome();

            // A fresh list replaces the old one, so a branch-less presentation leaves it empty
            // rather than keeping slides from a previous document.
            _slideList = new List<CXPPTSlideItem>();

            if (!string.IsNullOrEmpty(branchId))
            {
                // Awaited so that _slideList is complete and sorted before LoadCurDocList pages
                // through it. LoadCurDocList is async void and is not awaited, so LoadCollaList
                // can start while slide thumbnails are still downloading.
                await ReorgnizeData();
                LoadCurDocList();
            }

            // The defaults (0, 8) make this a fresh load: _pptList is cleared and the first 8
            // branches are requested.
            await LoadCollaList();

            // Bound after loading; because _pptList is an ObservableCollection, later scroll pages
            // still appear in the view.
            if (this.Dispatcher.CheckAccess())
            {
                this.icCollaDoc.ItemsSource = _pptList;
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.icCollaDoc.ItemsSource = _pptList;
                }, DispatcherPriority.DataBind);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the control enters the visual tree, so both lists are rebuilt
            // on every load.
            Init();
        }

        /// <summary>
        /// 刷新版本数量
        /// </summary>
        ///
        public void RefreshVersionCnt()
        {
            // Label text comes from the resource key, with CommonUtil.CollaCnt appended in
            // parentheses when it is non-zero (a count of 3 gives "<label>(3)"). A zero count
            // shows the current-document empty placeholder in place of its list.
            string tip = CommonUtil.ResourceDict["key3"].ToString();
            if (this.Dispatcher.CheckAccess())
            {
                if (CommonUtil.CollaCnt == 0)
                {
                    this.tbNum.Text = tip;
                    this.bdCurDocEmpty.Visibility = Visibility.Visible;
                    this.svCurDoc.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.tbNum.Text = tip + "(" + CommonUtil.CollaCnt + ")";
                    this.bdCurDocEmpty.Visibility = Visibility.Collapsed;
                    this.svCurDoc.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (CommonUtil.CollaCnt == 0)
                    {
                        this.tbNum.Text = tip;
                        this.bdCurDocEmpty.Visibility = Visibility.Visible;
                        this.svCurDoc.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.tbNum.Text = tip + "(" + CommonUtil.CollaCnt + ")";
                        this.bdCurDocEmpty.Visibility = Visibility.Collapsed;
                        this.svCurDoc.Visibility = Visibility.Visible;
                    }
                }, DispatcherPriority.DataBind);
            }
        }

        //排序slide
        private async Task<bool> ResortSlide()
        {
            // Maps each slide id to its 1-based position in the server's comma-separated
            // sortedSlideIds; for example "a,b,c" gives a=1, b=2, c=3.
            Dictionary<string, int> dic = new Dictionary<string, int>();
            int i = 1;
            // When the active document is not valid, returns false without any network call.
            if (!CXRibbon._isValidDoc)
            {
                return false;
            }
            CXResponse<CXPPTBranchDetail> result = await NetworkUtil.getBranchDetail(PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey]);
            if (result != null && result.result != null)
            {
                // A repeated id makes Dictionary.Add throw, and the exception propagates to the
                // awaiting caller.
                foreach (var id in result.result.sortedSlideIds.Split(','))
                {
                    dic.Add(id, i);
                    i++;
                }
                // Slides whose id is absent from the server order keep whatever slideOrder they
                // already had.
                foreach (var slide in _slideList)
                {
                    if (dic.ContainsKey(slide.id))
                    {
                        slide.slideOrder = dic[slide.id];
                    }
                }
                // OrderBy is stable, so slides with equal orders keep the order they were fetched
                // in; the sorted copy replaces _slideList.
                _slideList = _slideList.OrderBy(p => p.slideOrder).ToList();
            }
            // Also returns true when the response was empty, in which case the list stays in fetch
            // order.
            return true;
        }

        //获取所有内容
        private async Task<bool> GetAllSlides()
        {
            if (!CXRibbon._isValidDoc)
            {
                return false;
            }
            // Both the presentation id and the branch id come from tags on the active
            // presentation.
            string pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];

            // A single request from index 0 with at most 500 results, so only the slides in that
            // response are ever listed.
            CXResponse<CXPPTSlideItem[]> result = await NetworkUtil.getBranchSlides(pptId, branchId, 0, 500);
            if (result != null && result.result != null)
            {
                _slideList = result.result.ToList();
            }
            else
            {
                // On a missing response the list is emptied, which later makes LoadCurDocList show
                // the empty placeholder.
                if (this.Dispatcher.CheckAccess())
                {
                    _slideList.Clear();
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        _slideList.Clear();
                    }, DispatcherPriority.DataBind);
                }
            }
            return true;
        }

        private async Task<bool> ReorgnizeData()
        {
            // The order matters: ResortSlide sorts the list that GetAllSlides has just replaced.
            // The boolean results of both calls are ignored.
            await GetAllSlides();
            await ResortSlide();
            return true;
        }

        /// <summary>
        /// Loads one page of collaboration presentations; startIndex 0 means a fresh load that
        /// clears _pptList first.
        /// </summary>
        private async Task<bool> LoadCollaList(int startIndex = 0, int maxResults = 8)
        {
            CXDoc item;
            List<CXPPTFileItem> shareList = new List<CXPPTFileItem>();
            string pptId = "", spaceType = "";
            try
            {
                // For a valid document, the presentation id and space type come from its tags;
                // otherwise pptId stays "" and the space type comes from the current user.
                if (CXRibbon._isValidDoc)
                {
                    pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                    spaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
                }
                else
                {
                    spaceType = NetworkUtil.CurrentUser.curSpaceType;
                }
                if (startIndex == 0)
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        _pptList.Clear();
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            _pptList.Clear();
                        }, DispatcherPriority.DataBind);
                    }
                }

                CXResponse<CXPPTFileItem[]> results = await NetworkUtil.getCollaPptList(pptId, startIndex, maxResults);
                if (results != null && results.result != null)
                {
                    foreach (var branch in results.result)
                    {
                        // Skips branches already listed, so a page fetched again adds no
                        // duplicates.
                        if (_pptList.Where(p => p.versionId.Equals(branch.id)).ToList().Count == 0)
                        {
                            //下载头像
                            string avatar = String.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                            bool isSuc = await NetworkTool.DownloadFileAsync(branch.avatar, avatar);
                            item = new CXDoc();
                            item.versionId = branch.id;
                            if (isSuc)
                            {
                                item.imagePath = avatar;
                            }
                            // Name, creator text and creator avatar are filled only when the
                            // branch has a creator; otherwise those fields stay unset.
                            if (branch.creator != null)
                            {
                                if (branch.creator.avatar != null)
                                {
                                    avatar = String.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                                    isSuc = await NetworkTool.DownloadFileAsync(branch.creator.avatar, avatar);
                                    if (isSuc)
                                    {
                                        // In a user space the avatar is processed with the
                                        // creator's own type; in any other space it always uses
                                        // ConstUtil.Personal.
                                        if (spaceType.Equals(ESpaceType.user.ToString()))
                                        {
                                            GraphicsUtil.AddAvatarPro(avatar, branch.creator.type);
                                        }
                                        else
                                        {
                                            GraphicsUtil.AddAvatarPro(avatar, ConstUtil.Personal);
                                        }
                                        item.avatar = avatar;
                                    }
                                }
                                // docNameStr keeps the full name, while docName holds names up to
                                // length 18 as-is and shortens longer ones with GetSubStr plus
                                // "...".
                                item.docNameStr = branch.name;
                                if (CommonUtil.GetStrLength(branch.name) <= 18)
                                {
                                    item.docName = branch.name;
                                }
                                else
                                {
                                    item.docName = CommonUtil.GetSubStr(branch.name, 18) + "...";
                                }
                                // wholeCreator keeps the full name; creator is cut to 25 with no
                                // ellipsis.
                                item.wholeCreator = branch.creator.name;
                                if (CommonUtil.GetStrLength(branch.creator.name) <= 25)
                                {
                                    item.creator = branch.creator.name;
                                }
                                else
                                {
                                    item.creator = CommonUtil.GetSubStr(branch.creator.name, 25);
                                }
                            }

                            item.unsolvedSlideNum = branch.unsolvedSlideNum;

                            // The duplicate check is repeated inside the lock because the awaits
                            // above let another load, such as a scroll-triggered page, add the
                            // same branch in the meantime.
                            if (this.Dispatcher.CheckAccess())
                            {
                                lock (_pptList)
                                {
                                    if (_pptList.Where(p => p.versionId.Equals(item.versionId)).ToList().Count == 0)
                                    {
                                        _pptList.Add(item);
                                    }
                                }
                            }
                            else
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    lock (_pptList)
                                    {
                                        if (_pptList.Where(p => p.versionId.Equals(item.versionId)).ToList().Count == 0)
                                        {
                                            _pptList.Add(item);
                                        }
                                    }
                                }, DispatcherPriority.DataBind);
                            }
                        }
                    }
                    // After each page, shows the list if it has any items and the empty
                    // placeholder otherwise.
                    if (this.Dispatcher.CheckAccess())
                    {
                        if (_pptList.Count > 0)
                        {
                            this.bdCollDocEmpty.Visibility = Visibility.Collapsed;
                            this.svCollDoc.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.bdCollDocEmpty.Visibility = Visibility.Visible;
                            this.svCollDoc.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            if (_pptList.Count > 0)
                            {
                                this.bdCollDocEmpty.Visibility = Visibility.Collapsed;
                                this.svCollDoc.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this.bdCollDocEmpty.Visibility = Visibility.Visible;
                                this.svCollDoc.Visibility = Visibility.Collapsed;
                            }
                        }, DispatcherPriority.DataBind);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the stack trace and presentation id; the method still
                // returns true, so callers cannot tell a failed load apart.
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "加载协作文稿信息错误：" + ex.StackTrace, pptId, EActionType.error);
            }
            return true;
        }

        /// <summary>
        /// Turns a window of _slideList into CXDoc items for the current branch. It is async void,
        /// so neither Init nor the scroll handler waits for it.
        /// </summary>
        public async void LoadCurDocList(int startIndex = 0, int maxResults = 8)
        {
            CXDoc item;
            List<string> shareList = new List<string>();
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            try
            {
                // An invalid document returns before any list or visibility changes.
                if (!CXRibbon._isValidDoc)
                {
                    return;
                }
                // Without a branch tag, only the empty placeholder is shown.
                if (string.IsNullOrEmpty(branchId))
                {
                    this.bdCurDocEmpty.Visibility = Visibility.Visible;
                    this.svCurDoc.Visibility = Visibility.Collapsed;
                    return;
                }

                // Only a fresh load (index 0) clears the items; later pages append.
                if (startIndex == 0)
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        _versionList.Clear();
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            _versionList.Clear();
                        }, DispatcherPriority.DataBind);
                    }
                }

                //加载所有幻灯片slide
                if (_slideList != null)
                {
                    // The bound is inclusive, so a page visits up to maxResults + 1 indices: start
                    // 0 with max 8 covers 0..8, and the next scroll page starts at 8. The
                    // versionId check before Add keeps that shared index from being listed twice.
                    int i = startIndex;
                    while (i <= startIndex + maxResults)
                    {
                        // Stops early once the end of the slide list is reached.
                        if (i >= _slideList.Count)
                        {
                            break;
                        }
                        if (_versionList.Where(p => p.versionId.Equals(_slideList[i].id)).ToList().Count == 0)
                        {
                            // The small snapshot goes to a random temp file; imagePath is set only
                            // on a successful download.
                            string snapImagePath = String.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                            bool isSuc = await NetworkTool.DownloadFileAsync(_slideList[i].version.smallSnapImage, snapImagePath);
                            item = new CXDoc();
                            // The item is keyed by the slide's version id and carries the version
                            // path.
                            item.versionId = _slideList[i].version.id;
                            item.docPath = _slideList[i].version.path;
                            if (isSuc)
                            {
                                item.imagePath = snapImagePath;
                            }
                            int index = _slideList[i].id.LastIndexOf('S');
                            // Text is resource key66, the slide's order from ResortSlide, and
                            // resource key67, joined by spaces; order 3 gives "<key66> 3 <key67>".
                            // A missing resource contributes an empty part.
                            item.wholeCreator = CommonUtil.ResourceDict["key66"]?.ToString()
                                + " " + _slideList[i].slideOrder + " " + CommonUtil.ResourceDict["key67"]?.ToString();
                            // Status decides the item's creator text and icon.
                            ConvertInfo(item, _slideList[i]);

                            // Checked again under the lock because the download await lets a
                            // concurrent page load add the same version first.
                            if (this.Dispatcher.CheckAccess())
                            {
                                lock (_versionList)
                                {
                                    if (_versionList.Where(p => p.versionId.Equals(item.versionId)).ToList().Count == 0)
                                    {
                                        _versionList.Add(item);
                                    }
                                }
                            }
                            else
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    lock (_versionList)
                                    {
                                        if (_versionList.Where(p => p.versionId.Equals(item.versionId)).ToList().Count == 0)
                                        {
                                            _versionList.Add(item);
                                        }
                                    }
                                }, DispatcherPriority.DataBind);
                            }
                        }

                        i += 1;
                    }

                    // Shows the list or the empty placeholder depending on whether any items exist
                    // after this page.
                    if (this.Dispatcher.CheckAccess())
                    {
                        if (_versionList.Count > 0)
                        {
                            this.bdCurDocEmpty.Visibility = Visibility.Collapsed;
                            this.svCurDoc.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.bdCurDocEmpty.Visibility = Visibility.Visible;
                            this.svCurDoc.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            if (_versionList.Count > 0)
                            {
                                this.bdCurDocEmpty.Visibility = Visibility.Collapsed;
                                this.svCurDoc.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this.bdCurDocEmpty.Visibility = Visibility.Visible;
                                this.svCurDoc.Visibility = Visibility.Collapsed;
                            }
                        }, DispatcherPriority.DataBind);
                    }
                }
                // The same collection is assigned after every page; later additions appear through
                // ObservableCollection notifications.
                if (this.Dispatcher.CheckAccess())
                {
                    this.icCurDoc.ItemsSource = _versionList;
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.icCurDoc.ItemsSource = _versionList;
                    }, DispatcherPriority.DataBind);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged against the branch id, and the list keeps whatever was added
                // before the failure.
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "加载当前文稿协作信息错误：" + ex.StackTrace, branchId, EActionType.error);
            }
        }

        private void ConvertInfo(CXDoc cXDoc, CXPPTSlideItem slide)
        {
            if (slide.status.Equals(ESlideStatus.none.ToString()))
            {
                cXDoc.creator = EnumUtil.GetEnumDescription(ESlideStatus.none);
                cXDoc.avatar = "pack://application:,,,/CaldaVel;component/Resources/none.png";
            }
            else if (slide.status.Equals(ESlideStatus.todo.ToString()))
            {
                cXDoc.creator = EnumUtil.GetEnumDescription(ESlideStatus.todo);
                cXDoc.avatar = "pack://application:,,,/CaldaVel;component/Resources/todo.png";
            }
            else if (slide.status.Equals(ESlideStatus.doing.ToString()))
            {
                cXDoc.creator = EnumUtil.GetEnumDescription(ESlideStatus.doing);
                cXDoc.avatar = "pack://application:,,,/CaldaVel;component/Resources/doing.png";
            }
        }

        private void svCurDoc_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Loads more once the offset reaches 90% of the scrollable height, the offset is
            // non-zero, and the previous page was full. With ScrollableHeight 500 it fires from
            // offset 450 onward.
            if (this.svCurDoc.VerticalOffset >= this.svCurDoc.ScrollableHeight * 9 / 10 && this.svCurDoc.VerticalOffset != 0 && _versionList.Count >= curDocNum)
            {
                // Not awaited. Advancing the counter right away raises the threshold (8 to 16), so
                // further ScrollChanged events are ignored until the new page has filled
                // _versionList.
                LoadCurDocList(curDocNum);
                curDocNum += 8;
            }
        }

        /// <summary>
        /// The button's Uid carries a slide version id and its Tag a download URL for that slide.
        /// </summary>
        private async void btnDoc_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            var activePres = PPTApp.App.ActivePresentation;

            try
            {
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "待办-当前文稿幻灯片跳转按钮", "", EActionType.click);

                string uid = btn.Uid;
                string tagUrl = btn.Tag.ToString();
                // Version ids are compared with their last six characters removed on both sides,
                // so ids that differ only in that suffix match.
                string visitTag = uid.Substring(0, uid.Length - 6);
                foreach (Slide cur in activePres.Slides)
                {
                    string tVersion = cur.Tags[ConstUtil.SlideVersionIdKey];
                    if (!string.IsNullOrEmpty(tVersion))
                    {
                        tVersion = tVersion.Substring(0, tVersion.Length - 6);
                        if (tVersion.Equals(visitTag))
                        {
                            // If the slide is already in the presentation, the method just
                            // navigates to it and downloads nothing.
                            PPTApp.App.ActiveWindow.View.GotoSlide(cur.SlideIndex);
                            return;
                        }
                    }
                }

                int curIndex = PPTApp.App.ActiveWindow.Selection.SlideRange[1].SlideIndex;
                // Otherwise the slide's presentation is downloaded to a random temp .pptx.
                string filePath = String.Format("{0}\\{1}.pptx", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                bool isSuc = await NetworkTool.DownloadFileAsync(tagUrl, filePath);
                if (isSuc)
                {
                    //定位到最后一页
                    PPTApp.App.ActiveWindow.View.GotoSlide(activePres.Slides[activePres.Slides.Count].SlideIndex);
                    //打开ppt，选择第一页ctrl+c，在最后一页ctrl+v
                    Presentation srcPowerPoint = PPTApp.App.Presentations.Open(filePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                    // The first slide of the downloaded file is copied and pasted through the
                    // ribbon command that keeps source formatting.
                    srcPowerPoint.Slides[1].Copy();
                    activePres.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                    srcPowerPoint.Close();
                    //填充备注slideId
                    activePres.Slides[1].Export(CommonUtil.TempPath + "\\" + Guid.NewGuid().ToString("N") + ".jpg", "jpg", 10, 10);
                    // The pasted slide is now the last one; its notes are filled before the view
                    // moves to it.
                    PPTUtil.FillSlideNote(activePres.Slides[activePres.Slides.Count]);
                    PPTApp.App.ActiveWindow.View.GotoSlide(activePres.Slides.Count);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens a branch's preview presentation. Because isSuccess turns false only when the
        /// branch detail is missing, the finally block shows the "deleted" warning in just that
        /// case. The method always returns true.
        /// </summary>
        private async Task<bool> OpenPPT(string branchId, string fileName, bool sameName = false)
        {
            bool isSuccess = true;

            Dictionary<string, string> dic = new Dictionary<string, string>();
            try
            {
                CXResponse<CXPPTBranchDetail> response = await NetworkUtil.getBranchDetail(branchId);
                if (response != null && response.result != null)
                {
                    LoaderUtil.ShowLoadingForm();
                    if (response != null && response.result != null)
                    {
                        //如果未预览则调用预览
                        if (!response.result.previewedAt.HasValue || response.result.previewedAt < response.result.updatedAt)
                        {
                            response = await NetworkUtil.callBranchPreviewAsync(branchId);
                        }
                        string pptUrl = response.result.previewPath;
                        //下载预览的文件
                        var path = CommonUtil.TempPath;
                        // With sameName, the file goes into a new directory named by appending a
                        // random suffix to the temp path, so it cannot clash with an open
                        // presentation of the same file name.
                        if (sameName)
                        {
                            path += Guid.NewGuid().ToString("N");
                            Directory.CreateDirectory(path);
                        }

                        // fileName becomes the file's own name, which is also the window caption
                        // matched further down.
                        string filePath = String.Format("{0}\\{1}.pptx", path, fileName);
                        bool isSuc = await NetworkTool.DownloadFileAsync(pptUrl, filePath);
                        if (isSuc)
                        {
                            //打开预览
                            CXRibbon.IsOpenedBySuperDoc = true;
                            // Opened editable, titled and with a window.
                            Presentation pt = PPTApp.App.Presentations.Open
                            (filePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                            CXRibbon.IsOpenedBySuperDoc = false;
                            // The opened presentation is tagged with the current user's space id
                            // and type.
                            pt.Tags.Add(ConstUtil.SpaceId, NetworkUtil.CurrentUser.curSpaceId);
                            pt.Tags.Add(ConstUtil.SpaceType, NetworkUtil.CurrentUser.curSpaceType);
                            //slideversion的updatedAt加在slide的tags上
                            var slideResults = await NetworkUtil.getDocBranchSlides(branchId, "&deletedAt= .null.", 0, 100);
                            foreach (var slide in slideResults.result)
                            {
                                dic.Add(slide.version.id, slide.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                            }
                            // Every slide gets its notes filled; slides whose version id is in the
                            // map also get the update-time tag.
                            foreach (Slide slide in pt.Slides)
                            {
                                PPTUtil.FillSlideNote(slide);

                                string slideVersionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                                if (dic.ContainsKey(slideVersionId))
                                    slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, dic[slideVersionId]);
                            }
                            // Window indexes are 1-based. The window whose caption equals the
                            // file's name (the last segment of FullName) is activated. When it is
                            // the only window, PowerPoint is also brought to the foreground.
                            for (int i = 1; i <= PPTApp.App.Windows.Count; i++)
                            {
                                var paths = pt.FullName.Split('\\');
                                if (PPTApp.App.Windows[i].Caption.Equals(paths[paths.Length - 1]))
                                {
                                    PPTApp.App.Windows[i].Activate();
                                    if (PPTApp.App.Windows.Count == 1)
                                    {
                                        DllUtil.SetForegroundWindow(PPTApp.Handle);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    isSuccess = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the stack trace and reported by the error dialog; the
                // finally block then closes the loading form on every path.
                SqliteUtil.Instance.InsertLog(ERelationType.doc, "打开协作文稿错误：" + ex.StackTrace, branchId, EActionType.error);
                new SuperDocErrorForm().ShowDialog();
            }
            finally
            {
                LoaderUtil.CloseLoadingForm();
                if (!isSuccess)
                {
                    new CXMessage.CXMessage(EMessageType.warning, "打开文稿", "该文稿已删除。", false, "确定", 0, "取消").ShowDialog();
                }
            }
            return true;
        }

        private void border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            // Only one item is highlighted at a time: the previous border returns to #f5f5f5 and
            // the clicked one turns #C64829.
            if (_oldBorder != null)
            {
                _oldBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f5f5f5"));
            }
            border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C64829"));

            _oldBorder = border;
        }

        private void svCollDoc_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Same 90% trigger and full-page condition as svCurDoc_ScrollChanged. The returned
            // Task is not awaited, and the counter advance blocks repeated loads until the page
            // arrives.
            if (this.svCollDoc.VerticalOffset >= this.svCollDoc.ScrollableHeight * 9 / 10 && this.svCollDoc.VerticalOffset != 0 && _pptList.Count >= collDocNum)
            {
                LoadCollaList(collDocNum);
                collDocNum += 8;
            }
        }

        private async void btnCollaDoc_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            string fileName, branchId;
            string title = CommonUtil.ResourceDict["key215"].ToString();
            string content = CommonUtil.ResourceDict["key68"].ToString();

            // The button's Tag carries the file name; the branch id is the Uid with "B1" appended.
            fileName = btn.Tag.ToString();
            branchId = btn.Uid.ToString() + "B1";
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "待办-正在协作打开文稿按钮", branchId, EActionType.click);
            // Detects a presentation open under the same name: fileName "Report" gives
            // "Report.pptx", which contains an active name of "Report.pptx". Cancelling the
            // confirmation returns focus to PowerPoint and stops.
            if (fileName != null && (fileName + ".pptx").Contains(PPTApp.App.ActivePresentation.Name))
            {
                if (MessageBox.Show(content, title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    DllUtil.SetForegroundWindow(PPTApp.Handle);
                    return;
                }
            }
            try
            {
                // sameName is always true here, so every collaboration open downloads into its own
                // new directory.
                await OpenPPT(branchId, fileName, true);
            }
            catch (Exception ex)
            { }
        }
    }
}

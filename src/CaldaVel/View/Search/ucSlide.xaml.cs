/*
 * Implements a WPF slide search panel that queries the server for slide versions, shows recent
 * search words and a paged grid of results, and lets the user open, insert or download a chosen
 * slide through PowerPoint interop. SearchSlide starts each search: it saves the word to history,
 * fills _docList with the first page and binds it. svResult_ScrollChanged then pulls further pages
 * through LoadSlideList, using curNum as the next offset. Clicking a result runs InitDetail, which
 * fills slideDetail and shows the detail panel. The open, insert and download buttons read their
 * paths from that shared slideDetail. UI changes go straight to the controls on the dispatcher
 * thread and are marshalled with Dispatcher.Invoke from any other thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using CaldaVel.Entity;
using CaldaVel.Utils;

using Microsoft.Office.Core;

using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.Forms.DataFormats;
using DialogResult = System.Windows.Forms.DialogResult;
using Path = System.IO.Path;
using View = Microsoft.Office.Interop.PowerPoint.View;

namespace CaldaVel.View.Search;

/// <summary>
/// ucSlide.xaml 的交互逻辑
/// </summary>
public partial class ucSlide : UserControl
{
    /// <summary>
    /// Offset of the next page to request. It is 10 after a first search with results, grows by 10
    /// on each near-bottom scroll, and returns to 0 on Init or an empty search. Example: after a
    /// search curNum is 10, and the first scroll load requests index 10 and leaves curNum at 20.
    /// </summary>
    private int curNum = 0;
    /// <summary>
    /// Slide shown in the detail panel; InitDetail replaces it, and the open, insert and download
    /// handlers read docPath, slidePath and docName from it, so before any detail is opened they
    /// see an empty object.
    /// </summary>
    private CXSearchSlide slideDetail = new CXSearchSlide();

    /// <summary>
    /// Result items bound to icResult; versionId is the key used by the hover handlers and by the
    /// duplicate check in LoadSlideList.
    /// </summary>
    private ObservableCollection<CXDoc> _docList = new ObservableCollection<CXDoc>();
    /// <summary>
    /// Recent search words (at most six), kept as JSON in the searchHistory setting and bound to
    /// ic.
    /// </summary>
    private ObservableCollection<CXDoc> historyList = new ObservableCollection<CXDoc>();

    public ucSlide()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        Init();
    }

    public void Init()
    {
        // The collection and controls belong to the dispatcher thread, so the reset runs directly
        // there or synchronously through Invoke from elsewhere.
        if (Dispatcher.CheckAccess())
        {
            sv.ScrollToHome();
            curNum = 0;
            _docList.Clear();
        }
        else
        {
            Dispatcher.Invoke(() =>
            {
                sv.ScrollToHome();
                curNum = 0;
                _docList.Clear();
            }, DispatcherPriority.DataBind);
        }
        // History is reread from settings on every Init, so it reflects whatever SearchSlide or
        // btnDel_Click last saved.
        InitHistory();
    }

    /// <summary>
    /// Appends the page starting at startIndex for the current search text, skipping versions
    /// already listed; it returns true in every case, including when not logged in and after an
    /// exception, so the result carries no success information.
    /// </summary>
    public async Task<bool> LoadSlideList(int startIndex = 0)
    {
        CXResponse<CXSlideVersion[]> histories = null;
        try
        {
            if (!UserUtil.IsLogin) { return true; }
            // Uses the raw box text for the request, while the stored searchWord below is trimmed.
            histories = await NetworkUtil.getSearchVersionsAsync(tbSearch.Text, startIndex);
            if (histories != null && histories.result != null)
            {
                var searchWord = tbSearch.Text.Trim();
                foreach (CXSlideVersion ppt in histories.result)
                {
                    // Dedup by versionId keeps overlapping pages or repeated scroll events from
                    // adding the same version twice.
                    if (_docList.Where(p => p.versionId.Equals(ppt.id)).ToList().Count == 0)
                    {
                        var doc = new CXDoc();
                        // Unlike SearchSlide, these later pages keep the remote thumbnail address
                        // instead of downloading a local copy.
                        doc.imagePath = ppt.smallImage;
                        doc.versionId = ppt.id;
                        var slide = new CXSearchSlide();
                        slide.versionId = ppt.id;
                        slide.searchWord = searchWord;
                        slide.docName = ppt.docName;
                        // With a missing key189-style resource the null-conditional yields null,
                        // which concatenates as empty, giving ":name".
                        slide.creator = CommonUtil.ResourceDict["key187"]?.ToString() + ":" + ppt.creator.name;
                        slide.createdAt = ppt.createdAt;
                        slide.imagePath = ppt.smallImage;
                        slide.docId = ppt.docId;
                        doc.slideDetail = slide;
                        if (Dispatcher.CheckAccess())
                        {
                            _docList.Add(doc);
                        }
                        else
                        {
                            Dispatcher.Invoke(() =>
                            {
                                _docList.Add(doc); //数据添加
                            }, DispatcherPriority.DataBind);
                        }
                    }
                }

            }
        }
        catch (Exception ex)
        {
            // Only the stack trace is logged, under the user relation type with an empty relation
            // id.
            SqliteUtil.Instance.InsertLog(ERelationType.user, "搜索幻灯片-加载搜索幻灯片信息错误：" + ex.StackTrace, "", EActionType.error);
        }
        return true;
    }

    private void InitHistory()
    {
        var history = Properties.Settings.Default.searchHistory;

        if (!string.IsNullOrEmpty(history))
        {
            // Deserializing creates a new collection and replaces the field, which is why
            // ItemsSource is assigned afterwards.
            historyList = JsonSerializer.Deserialize<ObservableCollection<CXDoc>>(history);
        }
        ic.ItemsSource = historyList;
    }

    /// <summary>
    /// Builds the detail view from a CXSearchSlide tag in three awaited requests, in order: version
    /// detail (path, version, slideId), the branch slide check, then document detail for the page
    /// position; it finally shows the panel with the slide as DataContext.
    /// </summary>
    private async void InitDetail(object tag)
    {
        var slide = (CXSearchSlide)tag;

        var branchId = "";
        var slideId = "";

        string unapply = "";

        CXResponse<CXPPTVersionItem> version = await NetworkUtil.getVersionDetailAsync(slide.versionId);
        if (version != null && version.result != null)
        {
            slide.slidePath = version.result.path;
            slide.version = version.result.version;
            slide.slideId = version.result.slideId;
            // The branch id is the docId plus "B1", and the branch slide id is that branch id plus
            // slideId from character 12 on. Example: a slideId whose tail after 12 characters is
            // "XYZ" gives docId + "B1" + "XYZ". Substring throws if slideId is shorter than 12
            // characters.
            branchId = slide.docId + "B1";
            slideId = branchId + slide.slideId.Substring(12);
        }


        //请求页面验证接口
        CXResponse<CXPPTSlideItem[]> slideIds = await NetworkUtil.getDocBranchSlideIds(branchId, slideId);
        if (slideIds != null && slideIds.result != null)
        {
            // If the branch's first returned slide carries a different version, the page label
            // gets the key188 prefix. A null response gets the key189 prefix instead, and a
            // response with a null result adds no prefix.
            if (!slideIds.result[0].versionId.Equals(slide.versionId))
            {
                unapply = CommonUtil.ResourceDict["key188"]?.ToString() + ": ";//"非应用并";
            }
        }
        else if (slideIds == null)
        {
            unapply = CommonUtil.ResourceDict["key189"]?.ToString() + ": ";//"该幻灯片所在的主干已被删除，";
        }

        var doc = await NetworkUtil.getPPTDetail(slide.docId);
        if (doc != null && doc.result != null)
        {
            slide.docPath = doc.result.branch.path;
            // The page is the slide's position in the comma-separated sortedSlideIds plus one.
            // Example: "s1,s2,s3" with slide s2 gives index 1, so the label shows page 2 of
            // slideNum. An id that is absent gives IndexOf -1, which shows as page 0.
            var index = Array.IndexOf(doc.result.branch.sortedSlideIds.Split(','), slide.slideId);
            var pageNum = index + 1;
            slide.page = CommonUtil.ResourceDict["key190"]?.ToString() + ": " + pageNum + "/" + doc.result.branch.slideNum + "（" + unapply + CommonUtil.ResourceDict["key8"]?.ToString() + slide.version + "）";//页号
        }

        // DataContext drives the panel bindings, and slideDetail keeps the same object for the
        // action buttons.
        DataContext = slide;
        slideDetail = slide;
        imgMask.Visibility = Visibility.Visible;
        bdDetail.Visibility = Visibility.Visible;
    }

    private void tbSearch_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            try
            {
                // SearchSlide is async void and catches its own exceptions, so this catch only
                // sees failures raised before its first await.
                SearchSlide();
            }
            catch (Exception) { }
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // The history button's Tag holds the stored search word, which is reused as the new query.
        var docName = ((Button)sender).Tag.ToString();
        tbSearch.Text = docName;
        SearchSlide();
    }

    /// <summary>
    /// 搜索幻灯片
    /// </summary>
    private async void SearchSlide()
    {
        // Ignores blank input. Otherwise it clears results, moves the word to the front of the
        // saved history and requests page 0. Each hit's thumbnail is downloaded in turn, then the
        // count and result list are shown, or the empty panel when nothing matched.
        try
        {
            var searchWord = tbSearch.Text.Trim();
            if (string.IsNullOrEmpty(searchWord))
            {
                return;
            }

            //搜索幻灯片共有##个
            var tip = CommonUtil.ResourceDict["key180"].ToString();

            _docList.Clear();

            spHistory.Visibility = Visibility.Collapsed;//搜索幻灯片

            var doc = new CXDoc() { docName = searchWord };

            // History update example: with [a,b,c,d,e,f], searching "c" gives [c,a,b,d,e,f].
            // Searching "g" gives seven entries, so the last one, f, is dropped. Matching is exact
            // and case-sensitive on the trimmed word.
            var item = historyList.Where(p => p.docName == searchWord).FirstOrDefault();
            if (item != null)
            {
                historyList.Remove(item);
            }
            historyList.Insert(0, doc);
            if (historyList.Count > 6)
            {
                historyList.RemoveAt(historyList.Count - 1);
            }
            Properties.Settings.Default.searchHistory = JsonSerializer.Serialize(historyList);
            Properties.Settings.Default.Save();



            // The loading indicator appears only after this request returns with results, and it
            // covers the thumbnail downloads below.
            var histories = await NetworkUtil.getSearchVersionsAsync(searchWord, 0);

            if (histories != null && histories.result != null && histories.result.Length > 0)
            {
                if (Dispatcher.CheckAccess())
                {
                    bdLoading.Visibility = Visibility.Visible;
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        bdLoading.Visibility = Visibility.Visible;
                    }, DispatcherPriority.DataBind);
                }
                foreach (CXSlideVersion version in histories.result)//搜索结果
                {
                    var slide = new CXSearchSlide();

                    doc = new CXDoc();
                    doc.docNameStr = searchWord;
                    // Each thumbnail is awaited one after another, so total time grows with the
                    // number of hits. The GUID "N" format (32 hex digits, no hyphens) gives every
                    // file a unique name in the temp folder.
                    var path = $"{CommonUtil.TempPath}\\{Guid.NewGuid().ToString("N") + ".jpg"}";
                    var downloaded = await NetworkTool.DownloadFileAsync(version.smallImage, path);
                    if (downloaded)
                    {
                        doc.imagePath = path;
                    }
                    else
                    {
                        // When the download fails the remote address is used instead, and
                        // slide.imagePath below takes whichever path was chosen.
                        doc.imagePath = version.smallImage;
                    }
                    doc.versionId = version.id;
                    doc.docId = version.docId;
                    slide.versionId = version.id;
                    slide.searchWord = searchWord;
                    slide.docName = version.docName;
                    slide.creator = CommonUtil.ResourceDict["key187"]?.ToString() + ": " + version.creator.name;
                    slide.createdAt = version.createdAt;
                    slide.imagePath = doc.imagePath;
                    slide.docId = version.docId;
                    doc.slideDetail = slide;

                    if (Dispatcher.CheckAccess())
                    {
                        _docList.Add(doc);
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            _docList.Add(doc); //数据添加
                        }, DispatcherPriority.DataBind);
                    }
                }

                // The total comes from CommonUtil.SearchSlideCnt, not from the length of this
                // page.
                tip = tip.Replace("##", CommonUtil.SearchSlideCnt.ToString());
                if (Dispatcher.CheckAccess())
                {
                    svResult.Visibility = Visibility.Visible;
                    tbTotal.Text = tip;
                    tbTotal.Visibility = Visibility.Visible;
                    bdEmpty.Visibility = Visibility.Collapsed;
                    // Binding the same observable instance means items that LoadSlideList appends
                    // later show up without rebinding.
                    icResult.ItemsSource = _docList;
                    svResult.ScrollToHome();
                    bdLoading.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        svResult.Visibility = Visibility.Visible;
                        tbTotal.Text = tip;
                        tbTotal.Visibility = Visibility.Visible;
                        bdEmpty.Visibility = Visibility.Collapsed;
                        icResult.ItemsSource = _docList;
                        svResult.ScrollToHome();
                        bdLoading.Visibility = Visibility.Collapsed;
                    }, DispatcherPriority.DataBind);
                }
                // Scroll paging continues from offset 10 after this first page.
                curNum = 10;
            }
            else
            {
                // An empty search resets paging so the scroll handler requests nothing until the
                // next successful search.
                curNum = 0;
                if (Dispatcher.CheckAccess())
                {
                    svResult.Visibility = Visibility.Collapsed;
                    bdEmpty.Visibility = Visibility.Visible;
                    tbTotal.Text = "";
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        svResult.Visibility = Visibility.Collapsed;
                        bdEmpty.Visibility = Visibility.Visible;
                        tbTotal.Text = "";
                    }, DispatcherPriority.DataBind);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void btnDel_Click(object sender, RoutedEventArgs e)
    {
        // Clearing in place keeps ic bound to the same collection, so the list empties at once;
        // the saved value becomes an empty JSON array, which InitHistory reads back as an empty
        // list.
        historyList.Clear();
        Properties.Settings.Default.searchHistory = JsonSerializer.Serialize(historyList);
        Properties.Settings.Default.Save();
    }


    private void cvDel_MouseLeave(object sender, MouseEventArgs e)
    {
        HideMask(sender);
    }

    /// <summary>
    /// The Border's Tag holds a versionId. A null Tag returns early, and otherwise the matching
    /// item gets all three hover flags set to true. Any exception is swallowed.
    /// </summary>
    private void HideMask(object sender)
    {
        var bdRoot = (Border)sender;
        try
        {

            if (bdRoot.Tag == null)
            {
                return;
            }
            string id = bdRoot.Tag.ToString();

            var item = _docList.Where(p => p.versionId.Equals(id)).FirstOrDefault();
            if (item != null)
            {
                if (Dispatcher.CheckAccess())
                {
                    item.isMouseHover = true;
                    item.isCurMouseHover = true;
                    item.isCurrentMouseHover = true;
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        item.isMouseHover = true;
                        item.isCurMouseHover = true;
                        item.isCurrentMouseHover = true;
                    }, DispatcherPriority.DataBind);
                }
            }
        }
        catch (Exception)
        {
        }

    }

    private void cvExit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var bdRoot = (Border)sender;
        // The Border's Uid, not its Tag, carries the document id here.
        var docId = bdRoot.Uid;
        OpenPPTFile(docId);
    }

    /// <summary>
    /// Opens the document's branch preview: it fetches branch docId + "B1" and regenerates the
    /// preview when needed. It then writes previewPath into the shared slideDetail and calls
    /// OpenPPT. If the first fetch fails, OpenPPT still runs with the existing docPath.
    /// </summary>
    private async void OpenPPTFile(string docId)
    {
        var branchId = docId + "B1";

        var branchDetailRes = await NetworkUtil.getBranchDetail(branchId);

        if (branchDetailRes != null && branchDetailRes.result != null)
        {

            if (branchDetailRes != null && branchDetailRes.result != null)
            {
                // A preview is regenerated when none exists or it is older than the last update.
                // Example: previewed at 10:00 and updated at 10:05 triggers
                // callBranchPreviewAsync, and a failed call returns without opening.
                if (branchDetailRes.result.previewedAt == null || (branchDetailRes.result.previewedAt != null && branchDetailRes.result.previewedAt < branchDetailRes.result.updatedAt))
                {
                    branchDetailRes = await NetworkUtil.callBranchPreviewAsync(branchId);
                    if (branchDetailRes == null || branchDetailRes.result == null)
                    {
                        return;
                    }
                }
                slideDetail.docPath = branchDetailRes.result.previewPath;
            }

            slideDetail.docPath = branchDetailRes.result.previewPath;
        }
        OpenPPT();
    }


    private void cvExit_MouseLeave(object sender, MouseEventArgs e)
    {
        HideMask(sender);
    }

    private void cvDel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var bdRoot = (Border)sender;
        try
        {
            // InitDetail is async void, so this catch only sees exceptions raised before its first
            // await, such as the cast of Tag.
            InitDetail(bdRoot.Tag);
        }
        catch (Exception) { }
    }

    private void bd_MouseEnter(object sender, MouseEventArgs e)
    {
        var bdRoot = (Border)sender;
        string id = bdRoot.Tag.ToString();
        var item = _docList.Where(p => p.versionId.Equals(id)).FirstOrDefault();
        if (item != null)
        {
            // All items are set to true and then only the hovered one is set to false, so at most
            // one item has isMouseHover false at a time.
            foreach (var it in _docList)
            {
                it.isMouseHover = true;
            }
            item.isMouseHover = false;
        }
    }

    private void Image_MouseLeave(object sender, MouseEventArgs e)
    {
        var img = (System.Windows.Controls.Image)sender;
        string id = img.Tag.ToString();
        try
        {
            // Leaving an image sets every item back to true; the Tag id read above does not change
            // which items are updated.
            foreach (CXDoc doc in _docList)
            {
                if (Dispatcher.CheckAccess())
                {
                    doc.isMouseHover = true;
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        doc.isMouseHover = true;
                    }, DispatcherPriority.DataBind);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
        // Closes the detail panel the same way a click on the mask does.
        bdDetail.Visibility = Visibility.Collapsed;
        imgMask.Visibility = Visibility.Collapsed;
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
        var docId = ((Hyperlink)sender).Tag.ToString();
        OpenPPTFile(docId);
    }

    /// <summary>
    /// Downloads slideDetail.docPath to a GUID-named .pptx in the temp folder. Presentations.Open
    /// is then called with ReadOnly true, Untitled false and WithWindow true. A failed download
    /// opens nothing.
    /// </summary>
    private async void OpenPPT()
    {
        var filePath = $"{CommonUtil.TempPath}\\{Guid.NewGuid().ToString("N") + ".pptx"}";
        var downloaded = await NetworkTool.DownloadFileAsync(slideDetail.docPath, filePath);
        if (downloaded)
        {
            PPTApp.App.Presentations.Open(filePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoTrue);
        }
    }

    private async void OpenSlide(string pptPath, bool open = false)
    {
        // The active presentation and branch tag are read before the try and before any await, so
        // a failure here is not logged. Later steps paste into the presentation that was active
        // when the action started, even if the user switches during the download.
        var activePres = PPTApp.App.ActivePresentation;

        string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
        try
        {
            // SlideRange is a 1-based COM collection; this is the index of the first selected
            // slide.
            int selSlideID = PPTApp.App.ActiveWindow.Selection.SlideRange[1].SlideIndex;

            var filePath = $"{CommonUtil.TempPath}\\{Guid.NewGuid().ToString("N") + ".pptx"}";
            var downloaded = await NetworkTool.DownloadFileAsync(pptPath, filePath);
            if (downloaded)
            {
                // In open mode the file opens read-only in its own window. In insert mode it opens
                // windowless and its first slide is pasted with source formatting. The temporary
                // presentation is then closed.
                if (open)
                {
                    PPTApp.App.Presentations.Open(filePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoTrue);
                }
                else
                {
                    var pres = PPTApp.App.Presentations.Open(filePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);

                    pres.Slides[1].Copy();
                    activePres.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                    pres.Close();
                    // Exports slide 1 of the target presentation as JPEG to a fixed temp.jpg, with
                    // 10 and 10 as the width and height arguments, replacing the file on each
                    // insert.
                    activePres.Slides[1].Export(CommonUtil.TempPath + @"\temp.jpg", "jpg", 10, 10);
                    // The tag goes on the slide just after the selection. Example: a selection on
                    // slide 3 means slide 4 is tagged.
                    PPTUtil.SlideAddMD5Tag(activePres.Slides[selSlideID + 1]);
                }
            }
        }
        catch (Exception ex)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "版本-插入版本错误：" + ex.StackTrace, branchId, EActionType.error);
        }
    }

    private void btnInsert_Click(object sender, RoutedEventArgs e)
    {
        // Insert and open both use the slidePath that InitDetail stored; before any detail is
        // opened that path is unset.
        OpenSlide(slideDetail.slidePath, false);
    }

    private void btnOpen_Click(object sender, RoutedEventArgs e)
    {
        OpenSlide(slideDetail.slidePath, true);
    }

    private void btnDownload_Click(object sender, RoutedEventArgs e)
    {
        DownloadSlide();
    }

    /// <summary>
    /// 下载
    /// </summary>
    private async void DownloadSlide()
    {
        // Proposes docName.pptx and, after a successful download, opens the folder that holds the
        // saved file.
        var save = new System.Windows.Forms.SaveFileDialog();
        var fileName = slideDetail.docName + ".pptx";
        save.Title = "保存幻灯片";
        save.FileName = fileName;
        save.DefaultExt = ".pptx";
        save.Filter = "PPT文件|*.pptx";
        if (save.ShowDialog() == DialogResult.OK)
        {
            fileName = save.FileName;
            var downloaded = await NetworkTool.DownloadFileAsync(slideDetail.slidePath, save.FileName);
            if (downloaded)
            {
                // The folder is found by dropping the last backslash-separated segment. Example:
                // "C:\a\b\x.pptx" becomes "C:\a\b".
                var arr = fileName.Split('\\');
                arr = arr.Take(arr.Length - 1).ToArray();
                string path = string.Join("\\", arr);

                var psi = new ProcessStartInfo();
                psi.FileName = path;
                psi.WindowStyle = ProcessWindowStyle.Maximized;
                var p = new Process();
                p.StartInfo = psi;
                p.Start();
            }
        }
    }

    private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var bdRoot = (Border)sender;
        // The Tag holds a versionId. This path inserts the slide straight from the grid, without
        // the detail panel or slideDetail.
        var verId = bdRoot.Tag.ToString();
        InsertSlide(verId);
    }

    private async void InsertSlide(string versionId)
    {
        var version = await NetworkUtil.getVersionDetailAsync(versionId);
        if (version != null && version.result != null)
        {
            var path = version.result.path;
            // OpenSlide is called in insert mode with the version's own path.
            OpenSlide(path, false);
        }
    }

    private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Only an empty box restores the history view; other edits start no search, which runs
        // only on Enter or a history click.
        if (string.IsNullOrEmpty(tbSearch.Text))
        {
            if (Dispatcher.CheckAccess())
            {
                spHistory.Visibility = Visibility.Visible;
                svResult.Visibility = Visibility.Collapsed;
                bdEmpty.Visibility = Visibility.Collapsed;
                tbTotal.Text = "";
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    spHistory.Visibility = Visibility.Visible;
                    svResult.Visibility = Visibility.Collapsed;
                    bdEmpty.Visibility = Visibility.Collapsed;
                    tbTotal.Text = "";
                }, DispatcherPriority.DataBind);
            }
        }
    }

    private void bd_MouseLeave(object sender, MouseEventArgs e)
    {
    }

    private void imgMask_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Clicking the mask dismisses the detail panel, as btnClose does.
        imgMask.Visibility = Visibility.Collapsed;
        bdDetail.Visibility = Visibility.Collapsed;
    }

    private void svResult_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Loads more when the offset reaches 90% of the scrollable height, away from the top, and
        // the list holds at least curNum items. Example: with curNum 20, 20 items, scrollable
        // height 1000 and offset 920 (at least 900), it loads from 20 and sets curNum to 30.
        // LoadSlideList is not awaited, so curNum rises at once. Events that fire before the page
        // arrives then fail the count check, and so does a short final page.
        if (svResult.VerticalOffset >= svResult.ScrollableHeight * 9 / 10 && svResult.VerticalOffset != 0 && _docList.Count >= curNum)
        {
            LoadSlideList(curNum);
            curNum += 10;
        }
    }
}

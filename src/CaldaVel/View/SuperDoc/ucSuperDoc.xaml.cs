/*
 * Shows a paged list of the current user's cloud docs and opens a clicked one in PowerPoint.
 * LoadDocList picks the source (shared docs, personal space or team space) from IsShared and
 * SpaceType, then merges each page into _docList, which the items control shows. sv_ScrollChanged
 * asks for the next page near the bottom of the list. A click finds the doc in _docList and calls
 * OpenPPT, which downloads the branch's preview file to a fresh temp folder, opens it, and tags
 * the presentation with its space and each slide with its cloud update time.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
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

namespace CaldaVel.View.SuperDoc
{
    /// <summary>
    /// ucSuperDoc.xaml 的交互逻辑：云文稿列表，点击打开文稿
    /// </summary>
    public partial class ucSuperDoc : UserControl
    {
        /// <summary>
        /// Bound once to the items control and kept free of repeated ids. Only a load from index 0
        /// clears it.
        /// </summary>
        private ObservableCollection<CXSuperDoc> _docList = new ObservableCollection<CXSuperDoc>();

        /// <summary>
        /// 空间类型：个人空间（users/{id}/docs）或团队空间（spaces/{id}/my/docs）
        /// </summary>
        public ESpaceType SpaceType { get; set; } = ESpaceType.user;

        /// <summary>
        /// 是否为共享给我的文稿（spaces/{id}/shared/in/docs）
        /// </summary>
        public bool IsShared { get; set; } = false;

        public ucSuperDoc()
        {
            InitializeComponent();
            // The binding is set once, so later Clear and Add calls update the view directly.
            this.ic.ItemsSource = _docList;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Every Loaded event reloads from the first page.
            Init();
        }

        /// <summary>
        /// 重新加载文稿列表
        /// </summary>
        public void Init()
        {
            // Moves the list back to its top before the first page is fetched again.
            this.sv.ScrollToHome();
            LoadDocList(0);
        }

        /// <summary>
        /// 分页加载文稿列表（每页20条）
        /// </summary>
        /// <param name="startIndex"></param>
        public async void LoadDocList(int startIndex = 0)
        {
            // Callers cannot await this async void method, so two loads can interleave. The id
            // check below stops that from adding a doc twice.
            CXResponse<CXSuperDoc[]> docs;
            try
            {
                // With no signed-in user, the title, the list and the visibility are all left
                // unchanged.
                if (NetworkUtil.CurrentUser == null)
                {
                    return;
                }
                // IsShared takes precedence over SpaceType. Any SpaceType other than user loads
                // team-space docs.
                if (IsShared)
                {
                    this.tbTitle.Text = "共享给我的文稿";
                    docs = await NetworkUtil.getSharedDocsAsync(startIndex);
                }
                else if (SpaceType == ESpaceType.user)
                {
                    this.tbTitle.Text = "云文稿";
                    docs = await NetworkUtil.getSuperDocs(startIndex);
                }
                else
                {
                    this.tbTitle.Text = "团队云文稿";
                    docs = await NetworkUtil.getSpaceMyDocsAsync(startIndex);
                }
                // The clear runs after the await, so the old items stay on screen until the new
                // page arrives.
                if (startIndex == 0)
                {
                    _docList.Clear();
                }
                if (docs != null && docs.result != null)
                {
                    foreach (var doc in docs.result)
                    {
                        // Skips a doc whose id is already listed, for example when a page overlaps
                        // one loaded earlier.
                        if (_docList.Where(p => p.id.Equals(doc.id)).ToList().Count == 0)
                        {
                            _docList.Add(doc);
                        }
                    }
                }
                if (_docList.Count > 0)
                {
                    this.tbEmpty.Visibility = Visibility.Collapsed;
                    this.sv.Visibility = Visibility.Visible;
                }
                else
                {
                    this.tbEmpty.Visibility = Visibility.Visible;
                    this.sv.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged. The list keeps whatever it already held.
                SqliteUtil.Instance.InsertLog(ERelationType.user, "云文稿-加载文稿列表错误：" + ex.StackTrace, "", EActionType.error);
            }
        }

        private void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Loads more once the offset reaches 90% of the scrollable height. An offset of 0 is
            // excluded: with no items, 0 % PageSize is 0 and the offset is 0. With a page size of
            // 20, 40 items request index 40, while 37 items mean the last page was short, so no
            // further request is made.
            if (this.sv.VerticalOffset >= this.sv.ScrollableHeight * 9 / 10 && this.sv.VerticalOffset != 0 && _docList.Count % ConstUtil.PageSize == 0)
            {
                LoadDocList(_docList.Count);
            }
        }

        private async void btnDoc_Click(object sender, RoutedEventArgs e)
        {
            // The button's Uid is read as the doc id. An id not found in the list does nothing.
            string docId = ((Button)sender).Uid;
            var doc = _docList.Where(p => p.id.Equals(docId)).FirstOrDefault();
            if (doc == null)
            {
                return;
            }
            SqliteUtil.Instance.InsertLog(ERelationType.doc, "云文稿-打开文稿按钮", docId, EActionType.click);
            // Opens the branch whose id is the doc id with "B1" appended.
            await OpenPPT(doc.id + "B1", doc.name, doc.spaceId, doc.spaceType);
        }

        /// <summary>
        /// 下载分支的预览文件并在PowerPoint中打开
        /// </summary>
        internal static async Task<bool> OpenPPT(string branchId, string fileName, string spaceId, string spaceType)
        {
            // Becomes false only when the branch detail or its result is null. The finally block
            // reports that case as a deleted doc.
            bool isSuccess = true;
            // Maps each slide version id to its update time, converted to local time and
            // formatted.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            try
            {
                CXResponse<CXPPTBranchDetail> response = await NetworkUtil.getBranchDetail(branchId);
                if (response != null && response.result != null)
                {
                    // Shown only after the detail is found, but closed in finally on every path.
                    LoaderUtil.ShowLoadingForm();
                    //如果未预览则调用预览
                    if (!response.result.previewedAt.HasValue || response.result.previewedAt < response.result.updatedAt)
                    {
                        // Regenerates the preview when the branch was never previewed or was
                        // previewed before its last update. The new response then supplies
                        // previewPath.
                        response = await NetworkUtil.callBranchPreviewAsync(branchId);
                    }
                    // Each open gets its own folder, so two docs with the same name never collide.
                    string path = CommonUtil.TempPath + Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(path);
                    foreach (char c in Path.GetInvalidFileNameChars())
                    {
                        // For example, "Q1/Q2" becomes "Q1_Q2".
                        fileName = fileName.Replace(c, '_');
                    }
                    string filePath = String.Format("{0}\\{1}.pptx", path, fileName);
                    if (await NetworkTool.DownloadFileAsync(response.result.previewPath, filePath))
                    {
                        CXRibbon.IsOpenedBySuperDoc = true;
                        // The flag is raised only around this Open call. In order, the three flags
                        // are ReadOnly false, Untitled false and WithWindow true.
                        Presentation pt = PPTApp.App.Presentations.Open(filePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                        CXRibbon.IsOpenedBySuperDoc = false;
                        // Falls back to the current user's space id and type when the doc has
                        // none.
                        pt.Tags.Add(ConstUtil.SpaceId, string.IsNullOrEmpty(spaceId) ? NetworkUtil.CurrentUser.curSpaceId : spaceId);
                        pt.Tags.Add(ConstUtil.SpaceType, string.IsNullOrEmpty(spaceType) ? NetworkUtil.CurrentUser.curSpaceType : spaceType);
                        //slideversion的updatedAt加在slide的tags上
                        var slideResults = await NetworkUtil.getDocBranchSlides(branchId, "&deletedAt= .null.");
                        if (slideResults != null && slideResults.result != null)
                        {
                            foreach (var slide in slideResults.result)
                            {
                                // A repeated version id keeps the last time seen.
                                dic[slide.version.id] = slide.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat);
                            }
                        }
                        foreach (Slide slide in pt.Slides)
                        {
                            // Slides that lack the version-id tag, or whose version has no cloud
                            // record, get no time tag.
                            string slideVersionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                            if (!string.IsNullOrEmpty(slideVersionId) && dic.ContainsKey(slideVersionId))
                            {
                                slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, dic[slideVersionId]);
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
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "云文稿-打开文稿错误：" + ex.StackTrace, branchId, EActionType.error);
                new SuperDocErrorForm().ShowDialog();
            }
            finally
            {
                LoaderUtil.CloseLoadingForm();
                if (!isSuccess)
                {
                    // Shown after the loading form is closed.
                    new CXMessage.CXMessage(EMessageType.warning, "打开文稿", "该文稿已删除。", false, "确定").ShowDialog();
                }
            }
            return isSuccess;
        }
    }
}

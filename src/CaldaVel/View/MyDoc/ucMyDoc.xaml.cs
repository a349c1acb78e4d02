/*
 * Lists the user's documents in pages of eight, filling a bound collection from
 * NetworkUtil.getPPTs and downloading each document's first thumbnail to a temp file. Loading
 * starts on Loaded at index 0, which clears the list. sv_ScrollChanged then requests the next page
 * near the bottom, and docNum holds the count expected once the pending page arrives. Clicking a
 * document opens its branch through ucSuperDoc.OpenPPT.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.SuperDoc;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.View.MyDoc
{
    /// <summary>
    /// ucMyDoc.xaml 的交互逻辑：我的文稿列表，点击打开文稿
    /// </summary>
    public partial class ucMyDoc : UserControl
    {
        /// <summary>
        /// Bound to ic in the constructor, so adding or clearing items updates the list view
        /// directly; docId stays unique within it.
        /// </summary>
        private ObservableCollection<CXDoc> _docList = new ObservableCollection<CXDoc>();

        /// <summary>
        /// Item count expected once the last requested page arrives; a next page is fetched only
        /// when the list holds at least this many.
        /// </summary>
        private int docNum = 8;

        public ucMyDoc()
        {
            InitializeComponent();
            this.ic.ItemsSource = _docList;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            docNum = 8;
            this.sv.ScrollToHome();
            LoadDocList(0, 8);
        }

        /// <summary>
        /// 分页加载我的文稿
        /// </summary>
        /// <param name="startIndex">起始下标</param>
        /// <param name="maxResults">加载条数</param>
        public async void LoadDocList(int startIndex = 0, int maxResults = 8)
        {
            try
            {
                if (NetworkUtil.CurrentUser == null)
                {
                    return;
                }
                // Starting from zero is a full refresh: the expected count is reset and old items
                // are dropped.
                if (startIndex == 0)
                {
                    docNum = maxResults;
                    _docList.Clear();
                }
                CXResponse<CXPPTFileItem[]> results = await NetworkUtil.getPPTs("", startIndex, startIndex + maxResults);
                if (results != null && results.result != null)
                {
                    foreach (var ppt in results.result)
                    {
                        // Documents already listed are skipped, for example when a page overlaps
                        // items loaded earlier.
                        if (_docList.Where(p => p.docId.Equals(ppt.id)).ToList().Count == 0)
                        {
                            CXDoc item = new CXDoc();
                            item.docId = ppt.id;
                            item.branchId = ppt.defaultBranchId;
                            item.docName = ppt.name;
                            item.docNameStr = ppt.name;
                            item.updateAtString = ppt.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat);
                            // Only the first small snapshot is downloaded; if the download fails,
                            // the item is still added without an imagePath.
                            if (ppt.smallSnapImages != null && ppt.smallSnapImages.Length > 0)
                            {
                                //下载缩略图
                                string snapImagePath = String.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                                if (await NetworkTool.DownloadFileAsync(ppt.smallSnapImages[0], snapImagePath))
                                {
                                    item.imagePath = snapImagePath;
                                }
                            }
                            // Checked again because another call of this async void method may
                            // have added the same document while the thumbnail download was
                            // awaited.
                            if (_docList.Where(p => p.docId.Equals(item.docId)).ToList().Count == 0)
                            {
                                _docList.Add(item);
                            }
                        }
                    }
                }
                // The empty-state text shows only when nothing is listed, including after an empty
                // or failed request.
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
                // Errors are logged with their stack trace and otherwise swallowed, since nothing
                // awaits this method.
                SqliteUtil.Instance.InsertLog(ERelationType.user, "我的文稿-加载文稿列表错误：" + ex.StackTrace, "", EActionType.error);
            }
        }

        private void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Fires at 90% of the scroll range: with ScrollableHeight 1000, an offset of 900
            // qualifies. The nonzero-offset rule stops a load at the top of a short list, where
            // both values are 0.
            if (this.sv.VerticalOffset >= this.sv.ScrollableHeight * 9 / 10 && this.sv.VerticalOffset != 0 && _docList.Count >= docNum)
            {
                LoadDocList(docNum, 8);
                // Raised right after the load starts, not after it finishes, so later scroll
                // events see Count below docNum and do not request the same page again. With 8
                // items, docNum becomes 16 until that page arrives.
                docNum += 8;
            }
        }

        private async void btnDoc_Click(object sender, RoutedEventArgs e)
        {
            // The button's Uid holds the branch id and its Tag the file name; a null Tag throws
            // here.
            Button btn = (Button)sender;
            string branchId = btn.Uid;
            string fileName = btn.Tag.ToString();
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "我的文稿-打开文稿按钮", branchId, EActionType.click);
            await ucSuperDoc.OpenPPT(branchId, fileName, null, null);
        }
    }
}

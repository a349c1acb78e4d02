/*
 * Shows resources in pages fetched by NetworkUtil.getResourceAsync and inserts a chosen one into
 * the active PowerPoint presentation. Loaded resets the list and loads from index 0, and
 * sv_ScrollChanged loads further pages using the list count as the start index. btnInsert_Click
 * fetches the resource detail and downloads the file to a temp path. It then either pastes every
 * slide of a presentation file or places the file as a picture on the current slide.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.View.Resource
{
    /// <summary>
    /// ucResource.xaml 的交互逻辑：资料夹，点击插入到当前幻灯片
    /// </summary>
    public partial class ucResource : UserControl
    {
        /// <summary>
        /// Bound to ic in the constructor; ids are kept unique by the checks in LoadResourceList.
        /// </summary>
        private ObservableCollection<CXResource> _resourceList = new ObservableCollection<CXResource>();

        public ucResource()
        {
            InitializeComponent();
            this.ic.ItemsSource = _resourceList;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.sv.ScrollToHome();
            LoadResourceList(0);
        }

        /// <summary>
        /// 分页加载当前空间的资料（每页20条）
        /// </summary>
        /// <param name="startIndex"></param>
        private async void LoadResourceList(int startIndex = 0)
        {
            try
            {
                if (NetworkUtil.CurrentUser == null)
                {
                    return;
                }
                // Index 0 means a fresh load, so existing items are cleared first.
                if (startIndex == 0)
                {
                    _resourceList.Clear();
                }
                CXResponse<CXResource[]> results = await NetworkUtil.getResourceAsync(startIndex);
                if (results != null && results.result != null)
                {
                    foreach (var rs in results.result)
                    {
                        // Duplicate ids are skipped, so a page requested twice by quick scroll
                        // events adds nothing new.
                        if (_resourceList.Where(p => p.id.Equals(rs.id)).ToList().Count == 0)
                        {
                            _resourceList.Add(rs);
                        }
                    }
                }
                if (_resourceList.Count > 0)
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
                // Failures are logged and swallowed; the list keeps whatever was added before the
                // error.
                SqliteUtil.Instance.InsertLog(ERelationType.user, "资料夹-加载资料错误：" + ex.StackTrace, "", EActionType.error);
            }
        }

        private void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Another page is requested only when the count is a whole multiple of
            // ConstUtil.PageSize, since a short last page means there is no more. With PageSize
            // 20, 40 items load from index 40, while 37 items load nothing.
            if (this.sv.VerticalOffset >= this.sv.ScrollableHeight * 9 / 10 && this.sv.VerticalOffset != 0 && _resourceList.Count % ConstUtil.PageSize == 0)
            {
                LoadResourceList(_resourceList.Count);
            }
        }

        /// <summary>
        /// 插入资料：幻灯片文件插入到当前页之后，图片插入到当前页
        /// </summary>
        private async void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            string rsId = btn.Uid;
            // Captured before any await, so the insertion targets the presentation that was active
            // when the button was clicked.
            Presentation pt = PPTApp.App.ActivePresentation;
            try
            {
                // Disabled while working to block repeated clicks; the finally block re-enables it
                // on every path, including the early returns.
                btn.IsEnabled = false;
                SqliteUtil.Instance.InsertLog(ERelationType.user, "资料夹-插入资料按钮", rsId, EActionType.click);
                CXResponse<CXResourceDetail> detail = await NetworkUtil.getResourceDetailAsync(rsId);
                if (detail == null || detail.result == null)
                {
                    return;
                }
                string ext = detail.result.ext;
                // Without a stored extension, it is taken from the download URL's path, so
                // .../a.pptx gives .pptx. A bare png then becomes .png.
                if (string.IsNullOrEmpty(ext))
                {
                    ext = System.IO.Path.GetExtension(new Uri(detail.result.path).AbsolutePath);
                }
                if (!ext.StartsWith("."))
                {
                    ext = "." + ext;
                }
                // A fresh GUID name keeps downloads from overwriting each other in the temp
                // folder.
                string tempFile = CommonUtil.TempPath + Guid.NewGuid().ToString("N") + ext;
                if (!await NetworkTool.DownloadFileAsync(detail.result.path, tempFile))
                {
                    return;
                }
                // The prefix test matches .ppt, .pptx and .pptm alike, ignoring case.
                if (ext.ToLower().StartsWith(".ppt"))
                {
                    //打开资料文稿，逐页复制到当前页之后
                    Presentation tpt = PPTApp.App.Presentations.Open(tempFile, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                    // tpt was opened read-only and without a window; the finally block closes it
                    // even if a copy or paste fails.
                    try
                    {
                        // Slides are numbered from 1 in PowerPoint's object model. Each slide is
                        // copied and pasted into the active window with its source formatting
                        // kept.
                        for (int i = 1; i <= tpt.Slides.Count; i++)
                        {
                            tpt.Slides[i].Copy();
                            pt.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                        }
                    }
                    finally
                    {
                        tpt.Close();
                    }
                }
                else
                {
                    // The picture goes on the first slide of the current selection.
                    Slide slide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                    // The picture's top-left corner sits at one third of the slide width and
                    // height; on a 960 by 540 slide that is 320, 180.
                    float left = pt.PageSetup.SlideWidth / 3, top = pt.PageSetup.SlideHeight / 3;
                    // Embedded rather than linked and saved with the document, drawn at its own
                    // size since width and height are -1, then brought in front of other shapes.
                    slide.Shapes.AddPicture(tempFile, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, -1, -1).ZOrder(MsoZOrderCmd.msoBringToFront);
                }
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.user, "资料夹-插入资料错误：" + ex.StackTrace, rsId, EActionType.error);
            }
            finally
            {
                btn.IsEnabled = true;
            }
        }
    }
}

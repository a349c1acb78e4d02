/*
 * Drives a two-step dialog that brings the active PowerPoint presentation in line with a cloud
 * branch. On load it groups the local slides that share a slide id. If any group holds more than
 * one slide, a preview step shows each group in turn, the user keeps one slide per group, and
 * every other slide in the group has all its tags removed. A conflict step then fetches the slide
 * conflict list and walks through it one item at a time, asking for a local or cloud choice. On
 * completion it uploads, downloads, replaces or deletes slides item by item, then moves local
 * slides into the server's sorted order.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FWindow = System.Windows.Forms.Form;

namespace CaldaVel.View.UpdateDoc
{
    /// <summary>
    /// ucUpdateDoc.xaml 的交互逻辑
    /// </summary>
    public partial class ucUpdateDoc : UserControl
    {
        /// <summary>
        /// Hides the inherited Dispatcher. The constructors set it to the dispatcher of the thread
        /// that builds the control, and ChangeCurSlide marshals RefreshData onto it.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        private FWindow _parent; 
        private ObservableCollection<CXDoc> _versionList = new ObservableCollection<CXDoc>();
        
        private string _image;
        /// <summary>
        /// Zero-based index into lstConflict of the duplicate group shown in the preview step.
        /// </summary>
        private int _pIndex;

        private SolidColorBrush _selBrush = new SolidColorBrush(((Color)ColorConverter.ConvertFromString("#C64829")));
        private SolidColorBrush _unselBrush = new SolidColorBrush(((Color)ColorConverter.ConvertFromString("#999999")));

        /// <summary>
        /// Maps a slide id to the local slides that carry it. After InitRepeatedSlideId runs, only
        /// ids shared by two or more slides remain.
        /// </summary>
        private Dictionary<string, ObservableCollection<SlideConflict>> dicConflict = new Dictionary<string, ObservableCollection<SlideConflict>>();
        /// <summary>
        /// The duplicate groups in the order they are previewed. _pIndex selects one of them.
        /// </summary>
        private ObservableCollection<ObservableCollection<SlideConflict>> lstConflict = new ObservableCollection<ObservableCollection<SlideConflict>>();
        /// <summary>
        /// Conflict items from PPTUtil.GetSlideConflictList, walked by _curIndex and applied by
        /// btnDone_Click.
        /// </summary>
        private ObservableCollection<SlideConflict> _list = new ObservableCollection<SlideConflict>();
        private ObservableCollection<SlideConflict> _preList = new ObservableCollection<SlideConflict>();
        /// <summary>
        /// The single object used as DataContext in the conflict step. RefreshData copies the
        /// current item's fields into it, so the binding target never changes.
        /// </summary>
        private SlideConflict _slideConflict = new SlideConflict();
        /// <summary>
        /// One-based position of the current item in _list. It drives both the label and
        /// _list[_curIndex - 1].
        /// </summary>
        private int _curIndex = 1;
        /// <summary>
        /// One-based position, within the current preview group, of the slide marked to keep.
        /// ChangeContent shows it.
        /// </summary>
        private int _curPIndex = 1;

        #region 冲突采取
        public ucUpdateDoc(ObservableCollection<SlideConflict> list)
        {
            InitializeComponent();
            // Captures the constructing thread's dispatcher for later cross-thread updates in
            // ChangeCurSlide.
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        private async Task<int> VerifyData()
        {
            // Replaces _list wholesale. The constant return value is never read; JumpToConflict
            // only awaits the call.
            _list = await PPTUtil.GetSlideConflictList();
            return 2;
        }

        /// <summary>
        /// Expects a non-empty _list, which JumpToConflict ensures. It shows item 1 of N with the
        /// previous button hidden. A single item offers Done at once; otherwise Next is shown and
        /// Done waits for the last item.
        /// </summary>
        private void Init()
        {
            lblCnt.Content = "更新文稿（1/" + _list.Count.ToString() + "）";
            _curIndex = 1;
            ChangeCurSlide();
            DataContext = _slideConflict;
            btnPre.Visibility = Visibility.Hidden;

            if (_list.Count == 1)
            {
                btnNext.Visibility = Visibility.Hidden;
            }
            else
            {
                btnDone.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Rewrites only the number between the full-width bracket and the slash. For example,
        /// "更新文稿（1/5）" with _curIndex 3 keeps "更新文稿（", appends "3", then appends "/5）" from the
        /// slash onward.
        /// </summary>
        private void ChangeIndex()
        {
            int index = lblCnt.Content.ToString().IndexOf('（') + 1;
            string str = lblCnt.Content.ToString().Substring(0, index);
            index = lblCnt.Content.ToString().IndexOf('/');
            str += _curIndex.ToString() + lblCnt.Content.ToString().Substring(index);
            lblCnt.Content = str;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            FillData();
        }
        #endregion
        #region 采用预览
        public ucUpdateDoc(FWindow frm)
        {
            InitializeComponent();
            _parent = frm;
            Dispatcher = Dispatcher.CurrentDispatcher;
        }
        /// <summary>
        /// Runs on Loaded. With no duplicated slide ids it goes straight to the conflict step.
        /// Otherwise it opens the preview step at the first group.
        /// </summary>
        private void FillData()
        {
            InitRepeatedSlideId();
            if (dicConflict.Count == 0)
            {
                JumpToConflict();
                return;
            }

            _pIndex = 0;
            lblCnt.Content = "更新文稿";
            _curPIndex = 1;

            _preList = lstConflict[_pIndex];

            ChangePStatus();

            vb.Visibility = Visibility.Visible;

            _parent.Opacity = 100;
        }
        #endregion

        /// <summary>
        /// Shared entry to the conflict step, reached from FillData or after the preview step
        /// finishes. An empty conflict list ends the dialog with a message; otherwise the conflict
        /// panel replaces the preview panel.
        /// </summary>
        private async void JumpToConflict()
        {
            await VerifyData();
            _parent.Opacity = 100;
            if (_list.Count == 0)
            {
                // Moves the first open form far off-screen so that only the message box is visible
                // before the window closes.
                System.Windows.Forms.Application.OpenForms[0].Left = -10000;
                MessageBox.Show("没有需要更新的数据。", "更新提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                CommonUtil.CloseWindowForm();
            }
            else
            {
                Init();

                spPre.Visibility = Visibility.Hidden;
                spConflict.Visibility = Visibility.Visible;
                vb.Visibility = Visibility.Visible;

                if (_parent.Left < 0)
                {
                    _parent.Opacity = 100;
                }

                bdLocal.BorderBrush = _selBrush;
            }
        }

        #region 冲突采取
        /// <summary>
        /// The previous and next handlers keep _curIndex within 1.._list.Count by hiding the button
        /// that would step past either end.
        /// </summary>
        private void btnPre_Click(object sender, RoutedEventArgs e)
        {
            btnDone.Visibility = Visibility.Hidden;
            btnNext.Visibility = Visibility.Visible;
            _curIndex--;
            if (_curIndex == 1)
            {
                btnPre.Visibility = Visibility.Hidden;
            }
            ChangeCurSlide();
        }

        /// <summary>
        /// Reaching the last item swaps Next for Done, so the choices can only be applied after the
        /// user has navigated to the end.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            btnPre.Visibility = Visibility.Visible;
            _curIndex++;
            ChangeCurSlide();
            if (_curIndex == _list.Count)
            {
                btnNext.Visibility = Visibility.Hidden;
                btnDone.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Updates the counter label first, then loads the item at the one-based _curIndex.
        /// RefreshData runs directly on the captured dispatcher's thread, or is invoked there
        /// synchronously at DataBind priority.
        /// </summary>
        private void ChangeCurSlide()
        {
            ChangeIndex();
            var item = _list[_curIndex - 1];
            if (Dispatcher.CheckAccess())
            {
                RefreshData(item);
            }
            else
            {
                Dispatcher.Invoke(new Action(() => {
                    RefreshData(item);
                }), DispatcherPriority.DataBind);
            }
        }

        private void RefreshData(SlideConflict item)
        {
            _slideConflict.slideId = item.slideId;
            _slideConflict.slideIndex = item.slideIndex;
            _slideConflict.isLocalSel = item.isLocalSel;
            _slideConflict.localImage = item.localImage;
            _slideConflict.isDelLocal = item.isDelLocal;
            _slideConflict.isNewLocal = item.isNewLocal;
            _slideConflict.isCloudSel = item.isCloudSel;
            _slideConflict.cloudImage = item.cloudImage;
            _slideConflict.isDelCloud = item.isDelCloud;
            _slideConflict.isNewCLoud = item.isNewCLoud;
            _slideConflict.cloudVerId = item.cloudVerId;
            _slideConflict.cloudFile = item.cloudFile;
        }
        
        /// <summary>
        /// Applies each item's choice in list order. A local choice either deletes the branch's
        /// cloud copy of a new local slide, uploads the slide, or queues a local-only slide for a
        /// batch upload. A cloud choice replaces the local slide, downloads a new cloud slide, or
        /// deletes the local slide. Any exception re-enables PPTUtil events, clears the busy
        /// overlay and reports the error while leaving the window open.
        /// </summary>
        private async void btnDone_Click(object sender, RoutedEventArgs e)
        {
            List<Slide> uploadList = new List<Slide>();
            Presentation pt = PPTApp.App.ActivePresentation;
            List<Slide> newCloudList = new List<Slide>();
            int delCnt = 0;
            try
            {
                vb.IsEnabled = false;
                bdLoader.Visibility = Visibility.Visible;
                foreach (var item in _list)
                {
                    //前面已删除的本地页使后面的页码前移
                    item.slideIndex -= delCnt;
                    if (item.isLocalSel)
                    {
                        if (item.isNewLocal && !string.IsNullOrEmpty(item.cloudImage))
                        {
                            await NetworkUtil.delBranchSlideAsync(pt.Tags[ConstUtil.PPTBranchKey], item.slideId);
                        }
                        else if (!string.IsNullOrEmpty(item.localImage) && !string.IsNullOrEmpty(item.cloudImage))
                        {
                            // The list is reused so that each UploadSlide call carries exactly
                            // this one slide.
                            uploadList.Clear();
                            uploadList.Add(pt.Slides[item.slideIndex]);
                            await PPTUtil.UploadSlide(uploadList);
                        }
                        else if (!string.IsNullOrEmpty(item.localImage) && string.IsNullOrEmpty(item.cloudImage))
                        {
                            newCloudList.Add(pt.Slides[item.slideIndex]);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.localImage) && !string.IsNullOrEmpty(item.cloudImage))
                        {
                            await ReplaceLocalByCloud(item);
                        }
                        else if (item.isNewLocal && !string.IsNullOrEmpty(item.cloudImage))
                        {
                            await DownloadCloud(item);
                        }
                        else
                        {
                            pt.Slides[item.slideIndex].Delete();
                            delCnt++;
                        }
                    }
                }
                // New local-only slides collected above are uploaded in one batch after the loop,
                // so their indices are read before any later deletion could shift them.
                await PPTUtil.UploadNewLocalSlides(newCloudList, false);
                ReorderLocal();
                bdLoader.Visibility = Visibility.Hidden;
                vb.IsEnabled = true;
                MessageBox.Show("更新完成。", "更新提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                CommonUtil.CloseWindowForm();
            }
            catch (Exception ex)
            {
                PPTUtil.EnableEvent = true;
                bdLoader.Visibility = Visibility.Hidden;
                vb.IsEnabled = true;
                MessageBox.Show("更新失败：" + ex.Message, "更新提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// If the download reports failure, the presentation is left unchanged and true is still
        /// returned.
        /// </summary>
        private async Task<bool> ReplaceLocalByCloud(SlideConflict slide)
        {
            Presentation pt = PPTApp.App.ActivePresentation;
            Slide curSlide;
            Presentation tempPt = null;
            try
            {
                curSlide = pt.Slides[slide.slideIndex];
                string filePath = string.Format("{0}\\{1}.pptx", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                if (await NetworkTool.DownloadFileAsync(slide.cloudFile, filePath))
                {
                    PPTUtil.EnableEvent = false;
                    // Selecting the local slide makes the paste land directly after it, which is
                    // why the pasted copy is found at slideIndex + 1.
                    pt.Slides[slide.slideIndex].Select();
                    
                    // The arguments open the downloaded file read-only, titled, and without a
                    // window. Only its first slide is used.
                    tempPt = PPTApp.App.Presentations.Open(filePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                    tempPt.Slides[1].Copy();
                    pt.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                    tempPt.Close();
                    tempPt = null;
                    pt.Slides[1].Export(CommonUtil.TempPath + "\\temp.jpg", "jpg", 10, 10);
                    PPTUtil.SlideAddMD5Tag(pt.Slides[slide.slideIndex+1]);

                    // Deleting the original afterwards lets the pasted cloud slide take over its
                    // index, so the slide count stays the same.
                    curSlide.Delete();
                    
                    PPTUtil.EnableEvent = true;
                }
            }
            catch (Exception)
            {
                //打开、复制或粘贴失败时恢复事件处理，关闭临时文稿，并交给调用处提示
                PPTUtil.EnableEvent = true;
                if (tempPt != null)
                {
                    tempPt.Close();
                }
                // Rethrows so that btnDone_Click stops the whole run and shows the failure.
                throw;
            }
            return true;
        }

        /// <summary>
        /// Appends the first slide of the downloaded cloud file at the end of the presentation and
        /// tags it. Exceptions are not caught here; they reach btnDone_Click, whose handler
        /// re-enables PPTUtil events.
        /// </summary>
        private async Task<bool> DownloadCloud(SlideConflict slide)
        {
            Presentation pt = PPTApp.App.ActivePresentation;
            Presentation cloudPT = PPTApp.App.ActivePresentation;
            string filePath = string.Format("{0}\\{1}.pptx", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
            if (await NetworkTool.DownloadFileAsync(slide.cloudFile, filePath))
            {
                PPTUtil.EnableEvent = false;
                // Selecting the last slide makes the paste append, so earlier slide indices in
                // _list stay valid.
                pt.Slides[pt.Slides.Count].Select();
                Presentation tempPt = PPTApp.App.Presentations.Open(filePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                tempPt.Slides[1].Copy();
                pt.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                tempPt.Close();
                pt.Slides[1].Export(CommonUtil.TempPath + "\\temp.jpg", "jpg", 10, 10);
                PPTUtil.SlideAddMD5Tag(pt.Slides[pt.Slides.Count]);
                PPTUtil.EnableEvent = true;
                
            }
            return true;
        }

        /// <summary>
        /// The radio button's Uid tells local ("isLocal") from cloud, and its Tag holds the slide
        /// id of the item to update. Only the first item with that id is changed, and the two
        /// preview borders are restyled to show which side is chosen.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            string islocal = rb.Uid;
            if (rb.Tag != null)
            {
                foreach (var item in _list)
                {
                    if (item.slideId.Equals(rb.Tag.ToString()))
                    {
                        item.isLocalSel = islocal.Equals("isLocal");
                        if (item.isLocalSel)
                        {
                            bdLocal.BorderThickness = new Thickness(3, 3, 3, 3);
                            bdLocal.BorderBrush = _selBrush;
                            bdCloud.BorderThickness = new Thickness(1, 1, 1, 1);
                            bdCloud.BorderBrush = _unselBrush;
                        }
                        else
                        {
                            bdCloud.BorderThickness = new Thickness(3, 3, 3, 3);
                            bdCloud.BorderBrush = _selBrush;
                            bdLocal.BorderThickness = new Thickness(1, 1, 1, 1);
                            bdLocal.BorderBrush = _unselBrush;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clicking a preview border highlights it and checks the matching radio button, so a click
        /// on the image has the same effect as a click on the button.
        /// </summary>
        private void bdLocal_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bdCloud.BorderThickness = new Thickness(1, 1, 1, 1);
            bdCloud.BorderBrush = _unselBrush;
            bdLocal.BorderThickness = new Thickness(3, 3, 3, 3);
            bdLocal.BorderBrush = _selBrush;
            rbLocal.IsChecked = true;
        }

        private void bdCloud_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bdCloud.BorderThickness = new Thickness(3, 3, 3, 3);
            bdCloud.BorderBrush = _selBrush;
            bdLocal.BorderThickness = new Thickness(1, 1, 1, 1);
            bdLocal.BorderBrush = _unselBrush;
            rbCloud.IsChecked = true;
        }

        /// <summary>
        /// Reads the branch's comma-separated sortedSlideIds and, for each position i, moves the
        /// first local slide whose id matches to slot i + 1. For example, "a,b,c" puts a first, b
        /// second and c third. Slides whose id is not in the list drift behind the ordered ones.
        /// </summary>
        private async void ReorderLocal()
        {
            CXResponse<CXPPTBranchDetail> result = null;
            Presentation pt = PPTApp.App.ActivePresentation;
            result = await NetworkUtil.getBranchDetail(pt.Tags[ConstUtil.PPTBranchKey]);
            if (result != null && result.result != null)
            {
                var ids = result.result.sortedSlideIds.Split(',');
                for (int i = 0; i < ids.Length; i++)
                {
                    foreach (Slide s in pt.Slides)
                    {
                        if (PPTUtil.GetSlideIdByVerId(s).Equals(ids[i]))
                        {
                            s.MoveTo(i + 1);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds dicConflict from every slide that yields a non-empty id, then keeps only the ids
        /// shared by two or more slides. For each kept id it exports every slide to a uniquely
        /// named JPG and overwrites slideId with the display label "第k页", where k is the slide's
        /// position in the group. The first slide of each group is preselected.
        /// </summary>
        private void InitRepeatedSlideId()
        {
            string slideId;
            SlideConflict item;

            ObservableCollection<SlideConflict> sameIdList;
            List<string> key = new List<string>();
            string filePath = "";
            Presentation pt = PPTApp.App.ActivePresentation;
            int index = 0;
            foreach (Slide s in pt.Slides)
            {
                slideId = PPTUtil.GetSlideIdByVerId(s);
                if (!string.IsNullOrEmpty(slideId))
                {
                    item = new SlideConflict();
                    item.slideIndex = s.SlideIndex;
                    if (dicConflict.ContainsKey(slideId))
                    {
                        sameIdList = dicConflict[slideId];
                        sameIdList.Add(item);
                    }
                    else
                    {
                        item.isLocalSel = true;
                        sameIdList = new ObservableCollection<SlideConflict>() { item };
                        dicConflict.Add(slideId, sameIdList);
                    }
                }
            }

            // Keys are collected first and removed in a separate loop, because removing entries
            // while enumerating the dictionary would throw InvalidOperationException.
            foreach (string k in dicConflict.Keys)
            {
                if (dicConflict[k].Count == 1)
                {
                    key.Add(k);
                }
            }

            foreach (var k in key)
            {
                dicConflict.Remove(k);
            }

            foreach (string k in dicConflict.Keys)
            {
                index = 1;
                sameIdList = new ObservableCollection<SlideConflict>();

                foreach (SlideConflict s in dicConflict[k])
                {
                    filePath = CommonUtil.TempPath + Guid.NewGuid().ToString("N") + ".jpg";
                    pt.Slides[s.slideIndex].Export(filePath, "JPG", 0, 0);
                    s.localImage = filePath;
                    s.slideId = "第" + index.ToString() + "页";
                    if(index == 1)
                    {
                        s.isLocalSel = true;
                    }
                    else
                    {
                        s.isLocalSel = false;
                    }
                    sameIdList.Add(s);
                    index++;
                }
                lstConflict.Add(sameIdList);
            }
        }
        #endregion

        #region 采用预览
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CommonUtil.CloseWindowForm();
        }

        /// <summary>
        /// The previous and next group handlers stay in range because ChangePStatus hides the
        /// button that would leave 0..lstConflict.Count - 1.
        /// </summary>
        private void btnFPre_Click(object sender, RoutedEventArgs e)
        {
            _pIndex--;
            ChangePStatus();
        }

        private void btnFNext_Click(object sender, RoutedEventArgs e)
        {
            _pIndex++;
            ChangePStatus();
        }

        /// <summary>
        /// Strips every tag from each slide the user did not keep, then moves on to the conflict
        /// step.
        /// </summary>
        private void btnFDone_Click(object sender, RoutedEventArgs e)
        {
            Slide s;
            Presentation pt = PPTApp.App.ActivePresentation;
            int tagCount;
            foreach (var item in lstConflict)
            {
                foreach (var p in item)
                {
                    if (!p.isLocalSel)
                    {
                        s = pt.Slides[p.slideIndex];
                        tagCount = s.Tags.Count;
                        for (int i = 1; i <= tagCount; i++)
                        {
                            // Each deletion shifts the remaining tags down, so the first tag is
                            // removed tagCount times instead of indexing by i.
                            s.Tags.Delete(s.Tags.Name(1));
                        }
                    }
                }
            }
            
            JumpToConflict();
        }

        /// <summary>
        /// The radio button's Content equals the "第k页" label that InitRepeatedSlideId stored in
        /// slideId. The matching slide becomes the only kept one in its group, and its image is
        /// shown.
        /// </summary>
        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            bool findTarget = false;
            string slideId = rb.Content.ToString();
            var item = _preList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();
            if (item != null)
            {
                _curPIndex = 1;
                foreach (var p in _preList)
                {
                    if (p.slideId.Equals(slideId))
                    {
                        p.isLocalSel = true;
                        _image = p.localImage;
                        img.Source = new BitmapImage(new Uri(_image));
                        findTarget = true;
                    }
                    else
                    {
                        p.isLocalSel = false;
                    }
                    // Counts the items before the match. For the third item, _curPIndex is
                    // incremented on the first two only and ends at 3, because findTarget is
                    // already set when the match itself is checked.
                    if (!findTarget)
                    {
                        _curPIndex++;
                    }
                }

                ChangeContent();
            }
        }

        /// <summary>
        /// Rewrites two numbers in the label. The first four characters are kept, followed by the
        /// group size, then the rest of the text from the first " 页". In that result, the text
        /// between "第 " and the character just before the next "页" is replaced by _curPIndex.
        /// </summary>
        private void ChangeContent()
        {
            var labelText = lbPre.Content.ToString();
            int start = 4;
            int end = labelText.IndexOf(" 页");
            string str = labelText.Substring(0, start) + _preList.Count.ToString() + labelText.Substring(end);
            start = str.IndexOf("第 ") + 2;
            end = str.IndexOf("页", start);
            lbPre.Content = str.Substring(0, start) + _curPIndex.ToString() + str.Substring(end - 1);
        }

        /// <summary>
        /// Loads group _pIndex, shows its first slide's image, and sets _curPIndex to the one-based
        /// position of the first kept slide. The navigation buttons are then set so that Done
        /// appears only when one group exists or on the last group.
        /// </summary>
        private void ChangePStatus()
        {
            _curPIndex = 1;
            _preList = lstConflict[_pIndex];
            _image = _preList[0].localImage;
            img.Source = new BitmapImage(new Uri(_image));
            ic.ItemsSource = _preList;

            foreach (var item in _preList)
            {
                if (item.isLocalSel)
                {
                    break;
                }
                _curPIndex++;
            }

            ChangeContent();

            if (lstConflict.Count == 1)
            {
                btnFPre.Visibility = Visibility.Hidden;
                btnFNext.Visibility = Visibility.Hidden;
                btnFDone.Visibility = Visibility.Visible;
            }
            else if (_pIndex == 0)
            {
                btnFNext.Visibility = Visibility.Visible;
                btnFPre.Visibility = Visibility.Hidden;
                btnFDone.Visibility = Visibility.Hidden;
            }
            else if (_pIndex == (lstConflict.Count - 1))
            {
                btnFNext.Visibility = Visibility.Hidden;
                btnFPre.Visibility = Visibility.Visible;
                btnFDone.Visibility = Visibility.Visible;
            }
            else
            {
                btnFNext.Visibility = Visibility.Visible;
                btnFPre.Visibility = Visibility.Visible;
                btnFDone.Visibility = Visibility.Hidden;
            }

            ChangeContent();
        }
        #endregion
    }
}

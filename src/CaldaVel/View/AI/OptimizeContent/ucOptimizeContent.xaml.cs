/*
 * WPF view that reads the text of the selected text box, sends it to an AI service and writes the
 * returned text back. GetSelText records the slide and shape the text came from in _slideId and
 * _shapeId. btnReplace_Click uses those fields to find that shape again, so the new text goes to
 * the box that was read, not to whatever is selected later. Optimizing only fills txtResult; the
 * presentation changes only when the replace button is pressed.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.View.AI.OptimizeContent
{
    /// <summary>
    /// ucOptimizeContent.xaml 的交互逻辑：取选中文本框的文字，AI 优化后替换回去
    /// </summary>
    public partial class ucOptimizeContent : UserControl
    {
        private int _slideId = 0;
        private string _shapeId = null;

        public ucOptimizeContent()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            GetSelText();
        }

        private void btnGetText_Click(object sender, RoutedEventArgs e)
        {
            GetSelText();
        }

        /// <summary>
        /// 取当前选中的文本框（或组合中的文本框）的文字
        /// </summary>
        private void GetSelText()
        {
            string shapeId = null;
            try
            {
                string txt = CommonUtil.GetSlideShape(ref shapeId);
                // _shapeId is overwritten even when nothing suitable is selected, so after such a
                // read btnReplace_Click does nothing until a text box is read again.
                _shapeId = shapeId;
                if (shapeId == null)
                {
                    tbTip.Text = "请先选中幻灯片中的文本框";
                    return;
                }
                // The slide is fixed at read time from the current selection, and the replace step
                // later looks it up by this id.
                _slideId = PPTApp.App.ActiveWindow.Selection.SlideRange[1].SlideID;
                txtContent.Text = txt;
                txtResult.Text = "";
                tbTip.Text = "";
            }
            catch (Exception)
            {
            }
        }

        private async void btnOptimize_Click(object sender, RoutedEventArgs e)
        {
            // The prompt is the content box as the user may have edited it, not a fresh read from
            // the slide.
            string prompt = txtContent.Text.Trim();
            if (string.IsNullOrEmpty(prompt))
            {
                tbTip.Text = "请先选中幻灯片中的文本框";
                return;
            }
            var item = (ComboBoxItem)cbType.SelectedItem;
            // The selected item's Tag names the kind of optimization sent to the service; its
            // Content only labels the log entry.
            string tipType = item.Tag.ToString();
            SqliteUtil.Instance.InsertLog(ERelationType.user, "AI优化内容-" + item.Content, "", EActionType.click);
            try
            {
                // Both buttons stay disabled while the request runs, so no second request or
                // replace can start meanwhile; finally re-enables them on every path, including
                // exceptions.
                btnOptimize.IsEnabled = false;
                btnReplace.IsEnabled = false;
                tbTip.Text = "正在优化内容";
                CXResponse<CXAI> response = await NetworkUtil.getAIAsync(prompt, tipType);
                // Only a result in txt format is shown; a null response, a missing result or any
                // other format counts as failure.
                if (response != null && response.result != null && response.result.format.Equals("txt"))
                {
                    txtResult.Text = response.result.rawText;
                    tbTip.Text = "已完成优化，可修改后替换";
                }
                else
                {
                    tbTip.Text = "优化内容失败，请重试！";
                }
            }
            catch (Exception ex)
            {
                tbTip.Text = "优化内容失败，请重试！";
                SqliteUtil.Instance.InsertLog(ERelationType.user, "AI优化内容错误：" + ex.StackTrace, "", EActionType.error);
            }
            finally
            {
                btnOptimize.IsEnabled = true;
                btnReplace.IsEnabled = true;
            }
        }

        /// <summary>
        /// 用优化后的文字替换取词时的文本框
        /// </summary>
        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtResult.Text) || _shapeId == null)
            {
                return;
            }
            try
            {
                Slide slide = PPTUtil.GetSlideById(_slideId);
                if (slide != null)
                {
                    // When no top-level shape on the slide has that id, the text is assumed to sit
                    // inside a group and goes to the current child selection, so that branch
                    // depends on the group child still being selected.
                    Shape shape = PPTUtil.GetShapeById(slide, int.Parse(_shapeId));
                    if (shape != null)
                    {
                        shape.TextFrame2.TextRange.Text = txtResult.Text;
                    }
                    else
                    {
                        //组合中的文本框
                        PPTApp.App.ActiveWindow.Selection.ChildShapeRange.TextFrame2.TextRange.Text = txtResult.Text;
                    }
                    // If no slide with _slideId exists any more, nothing is written and the tip
                    // stays unchanged.
                    tbTip.Text = "已替换";
                }
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.user, "AI优化内容-替换错误：" + ex.StackTrace, "", EActionType.error);
            }
        }
    }
}

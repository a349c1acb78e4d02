/*
 * Lets the user turn a topic into an AI-written outline, and then into slides added to the end of
 * the active PowerPoint presentation. The outline button sends the topic to NetworkUtil and puts
 * the returned outline in the outline box. The generate button sends the outline, or the topic
 * when the outline is empty, downloads the returned .pptx to a temp file and pastes its slides
 * after the last slide. Both handlers disable both buttons while waiting and enable them again in
 * finally. Failures show a retry tip; exceptions also log their stack trace.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.View.AI.GenPPT
{
    /// <summary>
    /// ucGenPPT.xaml 的交互逻辑：输入主题，AI 生成大纲和幻灯片，插入到当前文稿
    /// </summary>
    public partial class ucGenPPT : UserControl
    {
        /// <summary>
        /// Style and Theme go unchanged with both the outline request and the slide request, so the
        /// outline and the deck use the same settings.
        /// </summary>
        private const string Style = "general";
        private const string Theme = "classicalGray";

        public ucGenPPT()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 根据主题生成大纲
        /// </summary>
        private async void btnOutline_Click(object sender, RoutedEventArgs e)
        {
            string topic = txtTopic.Text.Trim();
            // Trim makes whitespace-only input count as empty, so the tip appears without logging
            // and without calling the service.
            if (string.IsNullOrEmpty(topic))
            {
                tbTip.Text = "请输入PPT主题";
                return;
            }
            SqliteUtil.Instance.InsertLog(ERelationType.user, "AI生成PPT-生成大纲按钮", "", EActionType.click);
            try
            {
                SetEnabled(false);
                tbTip.Text = "正在生成大纲";
                // The second argument tells the service what the value is; this handler always
                // sends "topic", while btnGenPPT_Click may send "outline".
                CXResponse<CXGenDoc> response = await NetworkUtil.AIGenOutlineAsync(Style, "topic", topic, Theme);
                // A null response or null result counts as a failure, like an exception, but
                // nothing is logged.
                if (response != null && response.result != null)
                {
                    txtOutline.Text = response.result.outline;
                    tbTip.Text = "已生成大纲";
                }
                else
                {
                    tbTip.Text = "生成大纲失败，请重试！";
                }
            }
            catch (Exception ex)
            {
                tbTip.Text = "生成大纲失败，请重试！";
                SqliteUtil.Instance.InsertLog(ERelationType.user, "AI生成PPT-生成大纲错误：" + ex.StackTrace, "", EActionType.error);
            }
            finally
            {
                // This runs on success, failure and exception alike, so the buttons cannot stay
                // disabled after a request.
                SetEnabled(true);
            }
        }

        /// <summary>
        /// 根据大纲（没有大纲时根据主题）生成幻灯片，插入到当前文稿末尾
        /// </summary>
        private async void btnGenPPT_Click(object sender, RoutedEventArgs e)
        {
            // The outline wins over the topic, including any edits the user made to it. Example:
            // topic "Climate" with an empty outline box sends ("topic", "Climate"); once an
            // outline is present, it is sent with type "outline".
            string type = "outline";
            string value = txtOutline.Text.Trim();
            if (string.IsNullOrEmpty(value))
            {
                type = "topic";
                value = txtTopic.Text.Trim();
            }
            if (string.IsNullOrEmpty(value))
            {
                tbTip.Text = "请输入PPT主题";
                return;
            }
            SqliteUtil.Instance.InsertLog(ERelationType.user, "AI生成PPT-生成PPT按钮", "", EActionType.click);
            try
            {
                SetEnabled(false);
                tbTip.Text = "正在生成PPT";
                CXResponse<GenDocSlides> response = await NetworkUtil.AIGenPPTAsync(Style, type, value, Theme);
                // The early returns inside try still pass through finally, so the buttons are
                // enabled again.
                if (response == null || response.result == null)
                {
                    tbTip.Text = "生成PPT失败，请重试！";
                    return;
                }
                // The GUID in "N" format is 32 hex digits with no dashes, which gives each
                // generation its own file name under the temp path.
                string tempFile = string.Format("{0}\\{1}.pptx", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                if (!await NetworkTool.DownloadFileAsync(response.result.path, tempFile))
                {
                    tbTip.Text = "生成PPT失败，请重试！";
                    return;
                }
                int cnt = InsertSlides(tempFile);
                tbTip.Text = "已插入 " + cnt + " 页幻灯片";
            }
            catch (Exception ex)
            {
                tbTip.Text = "生成PPT失败，请重试！";
                SqliteUtil.Instance.InsertLog(ERelationType.user, "AI生成PPT-生成PPT错误：" + ex.StackTrace, "", EActionType.error);
            }
            finally
            {
                SetEnabled(true);
            }
        }

        /// <summary>
        /// 打开生成的文稿，逐页复制到当前文稿最后一页之后
        /// </summary>
        /// <returns>插入的页数</returns>
        private int InsertSlides(string filePath)
        {
            // The view moves to the last slide first because the pastes go after the selected
            // slide. Without this, the new slides would land in the middle of the deck.
            Presentation pt = PPTApp.App.ActivePresentation;
            if (pt.Slides.Count > 0)
            {
                //定位到最后一页
                PPTApp.App.ActiveWindow.View.GotoSlide(pt.Slides.Count);
            }
            // The arguments are read-only true, untitled false and with-window false. The
            // generated deck opens without a window of its own, so the active window stays the
            // paste target.
            Presentation tpt = PPTApp.App.Presentations.Open(filePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
            int cnt = tpt.Slides.Count;
            try
            {
                // PowerPoint's Slides collection is 1-based, so the loop runs from 1 to Count
                // inclusive.
                for (int i = 1; i <= cnt; i++)
                {
                    tpt.Slides[i].Copy();
                    // PasteSourceFormatting keeps the generated deck's own design instead of
                    // taking on the target presentation's theme.
                    pt.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                }
            }
            finally
            {
                // Closing in finally releases the generated presentation even when a copy or paste
                // throws partway through.
                tpt.Close();
            }
            // The returned value is the slide count of the source deck, and the tip reports this
            // number.
            return cnt;
        }

        private void SetEnabled(bool enabled)
        {
            btnOutline.IsEnabled = enabled;
            btnGenPPT.IsEnabled = enabled;
        }
    }
}

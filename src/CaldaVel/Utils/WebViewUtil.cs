/*
 * Applies content from a CXWebView to PowerPoint. Slides and images are downloaded to uniquely
 * named temporary files and inserted, and edited text is written back into the shape named by ids
 * carried in the CXWebView.
 */
using CaldaVel.Entity;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Threading.Tasks;

namespace CaldaVel.Utils
{
    public class WebViewUtil
    {
        private static LogUtil log = new LogUtil("CaldaVel.Utils.WebViewUtil");

        /// <summary>
        /// Opens the downloaded .pptx read-only without a window, copies its first slide and pastes
        /// it with source formatting, so the clipboard is overwritten and the paste follows the
        /// active window's selection. It returns true even when the download fails.
        /// </summary>
        public static async Task<bool> InsertSlide(Presentation pt, CXWebView cXWebView)
        {
            string tempFile=string.Format("{0}\\{1}.pptx", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
            if(await NetworkTool.DownloadFileAsync(cXWebView.file,tempFile))
            {
                log.Info(cXWebView.file);
                var tpt = PPTApp.App.Presentations.Open(tempFile, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                tpt.Slides[1].Copy();
                pt.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                tpt.Close();
            }
            return true;
        }

        /// <summary>
        /// Same steps as the overload above, but takes the URL directly.
        /// </summary>
        public static async Task<bool> InsertSlide(Presentation pt, string fileUrl)
        {
            string tempFile = string.Format("{0}\\{1}.pptx", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
            if (await NetworkTool.DownloadFileAsync(fileUrl, tempFile))
            {
                log.Info(fileUrl);
                var tpt = PPTApp.App.Presentations.Open(tempFile, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                tpt.Slides[1].Copy();
                pt.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                tpt.Close();
            }
            return true;
        }

        /// <summary>
        /// As async void, it cannot be awaited and its exceptions do not reach the caller. The
        /// picture is embedded at its native size (-1), placed at one third of the slide's width
        /// and height on the first selected slide, and brought to front.
        /// </summary>
        public static async void InsertImage(Presentation pt, CXWebView cXWebView)
        {
            string tempFile = CommonUtil.TempPath + Guid.NewGuid().ToString("N") + ".png";
            if (await NetworkTool.DownloadFileAsync(cXWebView.file, tempFile))
            {
                Slide slide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                float left= pt.PageSetup.SlideWidth / 3, top = pt.PageSetup.SlideHeight / 3;
                slide.Shapes.AddPicture(tempFile, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, -1, -1).ZOrder(MsoZOrderCmd.msoBringToFront);
            }
        }

        public static void OptimizeContent(CXWebView webView)
        {
            try
            {
                if (webView != null && !string.IsNullOrEmpty(webView.file))
                {
                    // The fields are reused: docId holds the slide id, type holds the shape id and
                    // file holds the new text. A non-numeric id throws and is ignored by the
                    // catch.
                    Slide slide = PPTUtil.GetSlideById(int.Parse(webView.docId));
                    if (slide != null)
                    {

                        Shape shape = PPTUtil.GetShapeById(slide, int.Parse(webView.type));
                        if (shape != null)
                        {
                            shape.TextFrame2.TextRange.Text = webView.file;
                        }
                        else
                        {
                            PPTApp.App.ActiveWindow.Selection.ChildShapeRange.TextFrame2.TextRange.Text = webView.file;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}

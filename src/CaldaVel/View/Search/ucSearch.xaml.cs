/*
 * Hosts a WebView2 search page for the user's current space and acts on messages that page posts
 * back. The space id comes from the active presentation's space-type tag when the ribbon marks the
 * document valid, and otherwise from the user's current space. Once WebView2 is ready, it receives
 * an access_token cookie and a web-message handler. A "doc" message opens a document:
 * non-PowerPoint types open in the browser, while PowerPoint files are downloaded from a branch
 * preview and opened with space and slide tags. A "slide" message appends a slide to the active
 * presentation.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Web.WebView2.Core;
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Windows.Controls;
using PPTApp = CaldaVel.Entity.PPTApp;
using System.Diagnostics;
using System.Collections.Generic;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using CaldaVel.View;
using CaldaVel.View.CXMessage;
using CaldaVel.View.SuperDoc;
namespace CaldaVel.View.Search
{
    /// <summary>
    /// ucSearch.xaml 的交互逻辑
    /// </summary>
    public partial class ucSearch : UserControl
    {
        static LogUtil log = new LogUtil("CaldaVel.View.Search.ucSearch");
        public ucSearch()
        {
            InitializeComponent();
            // InitializeAsync is async void, so the constructor returns before WebView2 is ready;
            // failures are only logged inside it.
            InitializeAsync();
        }
        private async void InitializeAsync()
        {
            string spaceId = null;
            Presentation pt = PPTApp.App.ActivePresentation;
            string spaceType = null;
            spaceType = pt.Tags[ConstUtil.SpaceType];
            // A user-type space maps to the user's own id, and any other non-empty type maps to
            // the current space id.
            if (CXRibbon._isValidDoc && !string.IsNullOrEmpty(spaceType))
            {
                if(spaceType.Equals(ESpaceType.user.ToString()))
                {
                    spaceId = NetworkUtil.CurrentUser.id;
                }
                else
                {
                    spaceId = NetworkUtil.CurrentUser.curSpaceId;
                }
            }
            // This covers an invalid document, a missing tag, or an empty id from the branch
            // above.
            if (string.IsNullOrEmpty(spaceId))
            {
                spaceId = NetworkUtil.CurrentUser.curSpaceId;
            }
            string cxUrl = ConfigurationManager.AppSettings["RegisterUrl"];
            // RegisterUrl is joined with no separator added, so a base ending in a slash gives
            // base/search?platform=CaldaVel&spaceId=<id>.
            var url = cxUrl + "search?platform=CaldaVel&spaceId=" + spaceId;
            try
            {
                // WebView2 reads CreationProperties only before the core is created, so this must
                // come before EnsureCoreWebView2Async; the data folder sits under the shared temp
                // path.
                wv2.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties
                {
                    UserDataFolder = CommonUtil.TempPath + @"\WebView2UDF"
                };
                await wv2.EnsureCoreWebView2Async();
                wv2.CoreWebView2.Navigate(url);
            }
            catch (Exception e)
            {
                log.Error("InitializeAsync", e);
            }
        }
        /// <summary>
        /// The cookie domain is "." plus CXBaseUrl, so it also covers that host's subdomains. The
        /// message handler is attached only here, so messages are handled only after initialization
        /// succeeds.
        /// </summary>
        private void wv2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            string cxBaseUrl = ConfigurationManager.AppSettings["CXBaseUrl"];
            try
            {
                CoreWebView2Cookie cookie = wv2.CoreWebView2.CookieManager.CreateCookie(
                    "access_token",
                    Utils.NetworkUtil.CurrentUser.token,
                    "."+ cxBaseUrl,
                    "/"
                );
                wv2.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
                wv2.CoreWebView2.Settings.UserAgent += " CaldaVel";
                wv2.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            }
            catch (Exception exc)
            {
                log.Error("wv2_CoreWebView2InitializationCompleted", exc);
            }
        }

        /// <summary>
        /// ppt中的js回调方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            Presentation pt = PPTApp.App.ActivePresentation;
            try
            {
                // The message must be posted as a JSON string. Parse errors, unknown types and any
                // exception from the handlers called below are all swallowed.
                CXSearch search = JsonSerializer.Deserialize<CXSearch>(e.TryGetWebMessageAsString());
                switch (search.data.type)
                {
                    case "doc":
                        // OpenPPT's task is not awaited, so this handler returns before the
                        // document is opened.
                        OpenPPT(search);
                        break;
                    case "slide":
                        InsertSlide(search);
                        break;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The slide id is derived from the version id, and the request is narrowed with
        /// "&amp;id=&lt;versionId&gt;". When no version comes back, the message's avatar image is
        /// used as a fallback.
        /// </summary>
        private async void InsertSlide(CXSearch cXSearch)
        {
            string versionId = cXSearch.data.id;
            var filter = $"&id={versionId}";
            string slideId = PPTUtil.GetSlideIdByVerId(versionId);
            Presentation pt = PPTApp.App.ActivePresentation;
            var cxVersions = await NetworkUtil.getSlideVersion(slideId, 0, 1, 1, filter);

            if (cxVersions != null && cxVersions.result != null)
            {
                // Only the first returned version's path is inserted.
                string fName = cxVersions.result[0].path;
                WebViewUtil.InsertSlide(pt, fName);
            }
            else if (!string.IsNullOrEmpty(cXSearch.data.avatar))
            {
                // A fresh GUID name keeps downloads from overwriting each other in the temp
                // folder.
                string fName = CommonUtil.TempPath + @"\" + Guid.NewGuid().ToString("N") + ".jpg";
                if (await NetworkTool.DownloadFileAsync(cXSearch.data.avatar, fName))
                {
                    // Count + 1 appends the slide at the end. The picture is embedded rather than
                    // linked, placed at the top-left corner, and keeps its native size because
                    // width and height are omitted.
                    Slide newSlide = pt.Slides.Add(pt.Slides.Count + 1, PpSlideLayout.ppLayoutBlank);
                    newSlide.Shapes.AddPicture(fName, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, 0, 0);
                }
            }
        }

        /// <summary>
        /// Exceptions from Dispose are ignored, and the control's WebView cannot be used
        /// afterwards.
        /// </summary>
        public void ClearWebView()
        {
            try
            {
                wv2.Dispose();
            }
            catch (Exception) { }
        }

        private static readonly SemaphoreSlim _mutex = new SemaphoreSlim(1,1);

        /// <summary>
        /// Each invalid file-name character is replaced with an underscore, so "a/b:c" becomes
        /// "a_b_c".
        /// </summary>
        private static string ToFileName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        /// <summary>
        /// 打开文稿
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        private async Task<bool> OpenPPT(CXSearch search)
        {
            bool isSuccess = true;
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string branchId = "";
            try
            {
                string docId = search.data.id;
                // The branch id is the document id with "B1" appended.
                branchId = docId + "B1";
                var doc = await NetworkUtil.getDocDetail(docId);
                // A non-PowerPoint document is opened as a web page and reported as handled,
                // without any download.
                if (!doc.result.type.Equals(EDocType.ppt.ToString()))
                {
                    var docUrl = ConfigurationManager.AppSettings["RegisterUrl"] + $"docs/{docId}";
                    Process.Start(docUrl);
                    return true;
                }
                CXResponse<CXPPTBranchDetail> resp = await NetworkUtil.getBranchDetail(branchId);
                // A missing branch detail sets isSuccess to false, which makes the finally block
                // show the "deleted" warning.
                if (resp != null && resp.result != null)
                {
                    SqliteUtil.Instance.InsertLog(ERelationType.branch, "搜索-打开文稿", branchId, EActionType.click);
                    LoaderUtil.ShowLoadingForm();
                    // The preview is regenerated when it has never been made or is older than the
                    // branch's last update.
                    if (resp == null || resp.result == null || (resp.result.previewedAt == null || resp.result.previewedAt < resp.result.updatedAt))
                    {
                        resp = await NetworkUtil.callBranchPreviewAsync(branchId);
                    }
                    string previewPath = resp.result.previewPath;
                    string downName = ToFileName(doc.result.name + doc.result.ext);
                    previewPath = resp.result.previewPath;
                    string tempPath = CommonUtil.TempPath;
                    // The GUID is concatenated straight onto TempPath, giving each open its own
                    // folder.
                    tempPath += Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(tempPath);
                    var downFile = $@"{tempPath}\{downName}";
                    string downDir = Path.GetDirectoryName(Path.GetFullPath(downFile));
                    // This rejects names that resolve outside the new folder. For example, a name
                    // of ".." makes the full path resolve to the folder's parent, whose directory
                    // differs from tempPath, so it throws.
                    if (!string.Equals(downDir, Path.GetFullPath(tempPath).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Invalid document name: " + downName);
                    }
                    MultiDownloadUtil loader = new MultiDownloadUtil(ConstUtil.ThreadNum, previewPath, downFile, 20);
                    // If the download fails, nothing is opened and no message is shown.
                    if (loader.Start(true))
                    {
                        CXRibbon.IsOpenedBySuperDoc = true;
                        // The file opens writable, as a titled file, with a window.
                        // IsOpenedBySuperDoc is true only while Open runs.
                        Presentation pt = PPTApp.App.Presentations.Open(downFile, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);
                        CXRibbon.IsOpenedBySuperDoc = false;
                        // Space tags come from the document when available, otherwise from the
                        // user's current space.
                        if (doc != null && doc.result != null)
                        {
                            pt.Tags.Add(ConstUtil.SpaceId, doc.result.spaceId);
                            pt.Tags.Add(ConstUtil.SpaceType, doc.result.spaceType);
                        }
                        else
                        {
                            pt.Tags.Add(ConstUtil.SpaceId, NetworkUtil.CurrentUser.curSpaceId);
                            pt.Tags.Add(ConstUtil.SpaceType, NetworkUtil.CurrentUser.curSpaceType);
                        }

                        // This builds a map from slide version id to the local update time. A
                        // duplicate version id or a slide whose version tag is absent from the map
                        // throws and is handled by the catch block.
                        var slidesCxr = await NetworkUtil.getDocBranchSlides(branchId, "&deletedAt= .null.");
                        foreach (var item in slidesCxr.result)
                        {
                            dic.Add(item.version.id, item.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                        }
                        foreach (Slide slide in pt.Slides)
                        {
                            PPTUtil.SlideAddMD5Tag(slide);
                            var vid = slide.Tags[ConstUtil.SlideVersionIdKey];
                            slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, dic[vid]);
                        }

                        // COM windows are 1-based. The window whose caption matches the file name
                        // is activated, and PowerPoint itself is brought forward when only that
                        // one window exists.
                        for (int i = 1; i <= PPTApp.App.Windows.Count; i++)
                        {
                            var pathParts = pt.FullName.Split('\\');
                            if (PPTApp.App.Windows[i].Caption.Equals(pathParts[pathParts.Length - 1]))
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
                else
                {
                    isSuccess = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with their stack trace and shown in a modal dialog.
                SqliteUtil.Instance.InsertLog(Utils.ERelationType.branch, "文稿-打开我的文稿信息错误：" + ex.StackTrace, branchId, EActionType.error);
                SuperDocErrorForm form = new SuperDocErrorForm();
                form.ShowDialog();
            }
            finally
            {
                // The loading form is closed even when it was never shown.
                LoaderUtil.CloseLoadingForm();
                if (!isSuccess)
                {
                    var form = new CXMessage.CXMessage(EMessageType.warning, "打开文稿", "该文稿已删除。", false, "确定");
                    form.ShowDialog();
                }
            }
            // Every path that completes returns true; failures are reported through dialogs rather
            // than this result.
            return true;
        }
    }
}

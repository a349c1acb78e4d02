/*
 * Runs add-in jobs against a started PowerPoint and the test server by acting as the host. The
 * ribbon is obtained through the add-in's entry point, and its callbacks are invoked by name with
 * a proxy implementing the ribbon control interface. The shared helpers watch for modal dialogs
 * with a timer on the calling thread, build and upload a cloud deck and wait for its upgrade, and
 * count rows in the local log database. A dialog handler must be armed before the call that opens
 * the dialog, because that call blocks in the dialog's message loop until it closes. Several tests
 * change shared static state, such as the current user and space, PPTApp.App and ribbon flags, and
 * set it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Xunit;
using Forms = System.Windows.Forms;

namespace CaldaVel.Tests
{
    /// <summary>
    /// 作业测试的共用部分：像 PowerPoint 那样向插件要功能区并以 IRibbonControl 调用回调；
    /// 上传一份云文稿；在模态窗体出现时处理并关闭它
    /// </summary>
    internal static class Job
    {
        public static CXRibbon Ribbon()
        {
            // Reading Started.Value makes sure PowerPoint and the add-in are started before the
            // entry point is used.
            StartTests.Started.Value.ToString();
            return (CXRibbon)((IEntryPoint)Globals.ThisAddIn).RequestService(typeof(IRibbonExtensibility).GUID);
        }

        // IRibbonControl 是插件程序集中嵌入的互操作接口：按名称取得，用透明代理实现（同 examples/Host）
        public static object Control(string id, string tag)
        {
            // The type must come from CXRibbon's assembly so that the proxy has exactly the
            // parameter type the callbacks declare.
            Type type = typeof(CXRibbon).Assembly.GetType("Microsoft.Office.Core.IRibbonControl");
            // Calls made on the returned object through that interface all land in
            // ControlProxy.Invoke.
            return new ControlProxy(type, id, tag).GetTransparentProxy();
        }

        public static object Call(object ribbon, string callback, params object[] args)
        {
            // Takes the first method with this name and the same argument count, whether public or
            // private, static or instance. Overloads with equal counts are not told apart, and a
            // missing name throws from First.
            MethodInfo m = ribbon.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .First(x => x.Name == callback && x.GetParameters().Length == args.Length);
            try
            {
                // Static callbacks are invoked without a target.
                return m.Invoke(m.IsStatic ? null : ribbon, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the callback's own exception so tests can assert on its type, such as
                // Win32Exception, rather than on the reflection wrapper.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// 在当前线程下一个模态窗体出现时（其消息循环中）调用 onForm，再关闭它；closeOthers 时此后出现的模态窗体也都关闭
        /// </summary>
        public static Forms.Timer WhenShown(Action<Forms.Form> onForm, bool closeOthers = false)
        {
            // A WinForms timer ticks through the message loop of the thread that created it. A
            // modal dialog's own loop therefore keeps it running while ShowDialog blocks the test,
            // and it looks for a form every 200 ms.
            var timer = new Forms.Timer { Interval = 200 };
            // Remembers the form already handled, so later ticks with closeOthers skip it and look
            // only for newer modal forms.
            Forms.Form first = null;
            timer.Tick += (s, e) =>
            {
                // LastOrDefault picks the most recently opened modal form other than the first one
                // handled.
                Forms.Form form = Forms.Application.OpenForms.Cast<Forms.Form>().LastOrDefault(f => f.Modal && f != first);
                // No modal form yet: wait for the next tick.
                if (form == null)
                {
                    return;
                }
                // onForm runs only for the first form found; any later forms are just closed.
                if (first == null)
                {
                    first = form;
                    onForm(form);
                }
                // Without closeOthers the timer stops after the first form, so a dialog opened
                // later stays open.
                if (!closeOthers)
                {
                    timer.Stop();
                }
                // onForm may already have closed the form, for example by clicking one of its
                // buttons. Closing it again is skipped then.
                if (form.Visible)
                {
                    form.Close();
                }
            };
            timer.Start();
            // Returned so the caller can dispose it, as the upload test does with using, to stop
            // watching.
            return timer;
        }

        /// <summary>
        /// 新建并保存一份文稿（每页一个文本框），经 PPTUtil.AddDocToCloud 上传为云文稿并等它升级完成
        /// </summary>
        public static Presentation CloudDoc(params string[] texts)
        {
            Presentation pt = StartTests.Started.Value.Presentations.Add();
            foreach (string text in texts)
            {
                // Each text gets its own blank slide appended at Count + 1, so CloudDoc("a", "b")
                // gives a two-slide deck.
                Slide slide = pt.Slides.Add(pt.Slides.Count + 1, PpSlideLayout.ppLayoutBlank);
                slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 50, 50, 400, 100).TextFrame.TextRange.Text = text;
            }
            // A fresh GUID folder lets every call save under the same file name.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            pt.SaveAs(Path.Combine(dir, "云文稿.pptx"));
            // An empty string from AddDocToCloud means the upload succeeded; .Result blocks this
            // thread until it finishes.
            Assert.Equal("", PPTUtil.AddDocToCloud(pt, pt.FullName, pt.Name).Result);
            // Polls until RefreshDocTag succeeds and the PPTUnUpgraded tag is gone, which marks
            // the deck as fully upgraded to a cloud document.
            Until(() => PPTUtil.RefreshDocTag().Result && !PPTUtil.IsExistedKey(pt.Tags, ConstUtil.PPTUnUpgraded));
            // Fills the document cache that tests later read, for example for member and version
            // lookups.
            PPTUtil.FillDocDic(pt.Tags[ConstUtil.PPTKey]).Wait(); // 同窗口激活时（ApplicationActivate）
            return pt;
        }

        /// <summary>
        /// 等待条件成立，其间处理窗体消息
        /// </summary>
        public static void Until(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                // The deadline is checked before each pause. A condition that never holds fails
                // with the timeout message after about the given seconds of 100 ms sleeps.
                Assert.True(DateTime.Now < end, "等待超时");
                // DoEvents lets WhenShown's timer and anything posted to this thread run while
                // waiting.
                Forms.Application.DoEvents();
                Thread.Sleep(100);
            }
        }

        public static long LogCount(string userId)
        {
            // Counts cx_log rows in the add-in's SQLite database under FileUtil.DataPath for one
            // user id, bound as a parameter. An empty string counts rows logged while nobody was
            // signed in, as the SendLog test expects.
            using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(FileUtil.DataPath, "CaldaVel.db")))
            using (var cmd = new SQLiteCommand("select count(*) from cx_log where userId=@u", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@u", userId);
                // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long.
                return (long)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Answers every call made on the ribbon control proxy: the Id getter gives the id, and any
        /// other member gives the tag.
        /// </summary>
        private sealed class ControlProxy : RealProxy
        {
            private readonly string _id;
            private readonly string _tag;

            public ControlProxy(Type type, string id, string tag) : base(type)
            {
                _id = id;
                _tag = tag;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // A ReturnMessage with no out arguments and the caller's context completes the
                // call at once.
                return new ReturnMessage(call.MethodName == "get_Id" ? _id : _tag, null, 0, call.LogicalCallContext, call);
            }
        }
    }

    // 作业 1 启动：功能区标记与中文标签
    public class StartJobTests
    {
        [Fact]
        public void Ribbon_GetCustomUI_GivesMarkup_AndGetLabelGivesChineseLabels()
        {
            CXRibbon ribbon = Job.Ribbon();
            // The markup is parsed as XML, so a malformed string fails here.
            XElement ui = XElement.Parse(ribbon.GetCustomUI("Microsoft.PowerPoint.Presentation"));
            // Only elements whose label comes from the GetLabel callback are checked; static
            // labels are not.
            var labelled = ui.Descendants().Where(e => (string)e.Attribute("getLabel") == "GetLabel").ToList();
            Assert.NotEmpty(labelled);
            // ToDictionary throws on a repeated id, so ids in the markup must be unique.
            var labels = labelled.ToDictionary(e => (string)e.Attribute("id"),
                e => (string)Job.Call(ribbon, "GetLabel", Job.Control((string)e.Attribute("id"), (string)e.Attribute("tag"))));
            // 标签由 CXRibbon 的静态初始化给出（中文）；选项卡是品牌名，未指派时成员菜单无标签
            Assert.Equal("拆分单页", labels["SplitSlideButton"]);
            // A null label counts as empty. Every other label must contain at least one CJK
            // ideograph.
            Assert.Empty(labels.Where(kv => kv.Key != ConstUtil.CXMenu && kv.Key != ConstUtil.MenuTeamworker && !Regex.IsMatch(kv.Value ?? "", @"\p{IsCJKUnifiedIdeographs}")));
        }
    }

    // 作业 19 按页拆分：每页一个文件，放在以文稿名命名的子文件夹中
    public class SplitSlideJobTests
    {
        [Fact]
        public void SplitSlide_WritesOneFilePerSlide_NamedAfterTheDeck()
        {
            Server.NewUser();
            Presentation pt = StartTests.Started.Value.Presentations.Add();
            // Three slides with the texts "第1页" to "第3页".
            for (int i = 1; i <= 3; i++)
            {
                pt.Slides.Add(i, PpSlideLayout.ppLayoutBlank).Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 0, 0, 100, 50).TextFrame.TextRange.Text = "第" + i + "页";
            }
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The deck is saved first; the split files go into a subfolder named after the file
            // without its extension.
            pt.SaveAs(Path.Combine(folder, "季度汇报.pptx"));
            // The working directory is saved so the finally block can restore it.
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder; // 选择文件夹对话框从当前目录开始
            try
            {
                // Armed before the click because the folder dialog blocks inside the callback.
                // Pressing OK accepts the starting folder, the temp folder.
                Job.WhenShown(dialog => dialog.Controls.OfType<Forms.Button>().First(b => b.Text == "OK").PerformClick());
                // 最后用资源管理器打开子文件夹：这里没有图形外壳，Process.Start 报错
                Exception ex = Record.Exception(() => Job.Call(Job.Ribbon(), "btnSplitSlide_Click", Job.Control(ConstUtil.SplitSlideButton, "splitSlide")));
                // Either no exception or the Win32Exception from opening the folder counts as
                // success. Any other exception fails and is printed.
                Assert.True(ex == null || ex is System.ComponentModel.Win32Exception, ex?.ToString());
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            // 插件按 Windows 路径拼接（folder\子文件夹\名_序号.pptx）
            string sub = folder + "\\季度汇报";
            Assert.True(Directory.Exists(sub));
            // Files are numbered from 1, each holding one slide with its original text in order.
            for (int i = 1; i <= 3; i++)
            {
                Presentation one = StartTests.Started.Value.Presentations.Open(sub + "\\季度汇报_" + i + ".pptx", MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                Assert.Equal(1, one.Slides.Count);
                Assert.Equal("第" + i + "页", one.Slides[1].Shapes.Cast<Shape>().First().TextFrame.TextRange.Text);
                one.Close();
            }
            // No fourth file, so exactly three were written.
            Assert.False(File.Exists(sub + "\\季度汇报_4.pptx"));
            pt.Close();
        }
    }

    // 作业 23 加入用户群 + 作业 26 操作日志：点击写入本地日志，窗体显示入群二维码；SendLog 把日志传到服务器
    public class UserGroupAndLogJobTests
    {
        [Fact]
        public void JoinUserGroup_LogsClickAndShowsGroupQrCode_ThenSendLogUploadsTheLog()
        {
            CXUser user = Server.NewUser();
            string decoded = null;
            // Armed before the click. The form's single PictureBox image is decoded as a QR code
            // with ZXing.
            Job.WhenShown(form =>
            {
                var code = (System.Drawing.Bitmap)form.Controls.OfType<Forms.PictureBox>().Single().Image;
                decoded = new ZXing.BarcodeReader().Decode(code).Text;
            });
            Job.Call(Job.Ribbon(), "btnJoinUserGroup_Click", Job.Control("JoinUserGroupButton", "joinUserGroup"));
            // The decoded text must be the RegisterUrl app setting followed by "usergroup".
            Assert.Equal(System.Configuration.ConfigurationManager.AppSettings["RegisterUrl"] + "usergroup", decoded);
            // The click writes exactly one local log row for this user.
            Assert.Equal(1, Job.LogCount(user.id));

            // 上传成功（服务器无错误回答）后本地日志才被删除
            CommonUtil.SendLog("单元测试：上传日志");
            // Polls rather than checking once, because rows go only after the server's answer.
            Job.Until(() => Job.LogCount(user.id) == 0);
        }

        [Fact]
        public void SendLog_WithoutSignedInUser_KeepsLogLocally()
        {
            // 与登录后的 CXRibbon.Init 一样先启动本地日志库（建表）
            SqliteUtil.Instance.InitLogTimer();
            // No signed-in user; those rows carry an empty userId.
            NetworkUtil.CurrentUser = null;
            long before = Job.LogCount("");
            CommonUtil.SendLog("单元测试：未登录");
            // A fixed 500 ms wait for the write, then exactly one more row: nothing was uploaded
            // or removed.
            Thread.Sleep(500);
            Assert.Equal(before + 1, Job.LogCount(""));
        }
    }

    // 作业 23 检查更新：有新版本的判断（ThisAddIn.Upgrade）与强制更新的判断（PPTUtil.ForceUpdated → CXMenu.NeedForceUpdate）
    public class UpdateJobTests
    {
        [Fact]
        public void Upgrade_WhenServedVersionIsNewer_AndForceOnlyWhenForceListNamesThisVersion()
        {
            StartTests.Started.Value.ToString();
            // UpdateInfo is shared static state. The test edits its fields directly, and each
            // CheckUpgrade call re-evaluates them.
            UpdateInfo info = ThisAddIn.UpdateInfo;
            // 与服务器替身的 version.xml 相同的说明：1.0.1.0，强制更新 0.9.0.0
            info.latestVersion = "1.0.1.0";
            info.forceVersion = "0.9.0.0";
            ThisAddIn.CheckUpgrade();
            Assert.True(info.IsUpdate);
            Assert.False(PPTUtil.ForceUpdated);
            Assert.False((bool)Job.Call(Globals.Ribbons.CXMenu, "NeedForceUpdate"));

            info.latestVersion = CommonUtil.CurrentVersion;
            // The force list is comma-separated. Naming the current version forces the update even
            // though the latest equals the current version, so IsUpdate is false.
            info.forceVersion = "0.9.0.0," + CommonUtil.CurrentVersion;
            ThisAddIn.CheckUpgrade();
            Assert.False(info.IsUpdate);
            Assert.True(PPTUtil.ForceUpdated);
            // 强制更新时临时目录的安装包停在不对的大小（下载中断）：不再无休止地等待，也不启动更新程序
            info.latestVersionFile = Guid.NewGuid().ToString("N") + ".zip";
            // The package is expected to be 20 bytes, but only 10 are written, like an interrupted
            // download.
            info.latestVersionFileSize = 20;
            File.WriteAllBytes($"{Path.GetTempPath()}\\{info.latestVersionFile}", new byte[10]);
            Application app = PPTApp.App;
            // Swaps in an Application with no presentations; the original is restored right after
            // the thread ends.
            PPTApp.App = new Application(); // 没有打开的文稿
            object forced = null;
            // The thread is STA because WhenShown's WinForms timer needs that thread's message
            // loop. The empty handler just lets any modal form be closed, and IsBackground keeps a
            // stuck thread from holding the process open.
            var update = new Thread(() =>
            {
                Job.WhenShown(form => { });
                forced = Job.Call(Globals.Ribbons.CXMenu, "NeedForceUpdate");
            }) { IsBackground = true };
            update.SetApartmentState(ApartmentState.STA);
            update.Start();
            // The 30-second join turns an endless wait into a failed assertion instead of a hung
            // run.
            bool ended = update.Join(TimeSpan.FromSeconds(30));
            // Restored before the assertions so a failure does not leave the swapped application
            // behind.
            PPTApp.App = app;
            Assert.True(ended);
            // NeedForceUpdate must still report true (boxed) when the package is incomplete.
            Assert.Equal(true, forced);
            info.forceVersion = null;
            // With no version information, there is no update.
            info.latestVersion = null; // 未取到说明
            ThisAddIn.CheckUpgrade();
            Assert.False(info.IsUpdate);
        }
    }

    // 作业 24 补充字体：文稿用到的字体未收录时显示【补充字体】
    public class AddFontJobTests
    {
        [Fact]
        public void ShowAddFont_OnlyWhenTheDeckUsesFonts()
        {
            Presentation pt = StartTests.Started.Value.Presentations.Add();
            pt.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
            // A blank slide uses no fonts, so the button stays hidden. ShowAddFont also sets
            // CXRibbon._addFontVisible.
            Assert.False(PPTUtil.ShowAddFont().Result);
            Assert.False(CXRibbon._addFontVisible);

            pt.Slides[1].Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 0, 0, 100, 50).TextFrame.TextRange.Text = "字体";
            Assert.True(PPTUtil.ShowAddFont().Result);
            Assert.True(CXRibbon._addFontVisible);
            // Reset so the static flag does not affect other tests.
            CXRibbon._addFontVisible = false;
            pt.Close();
        }
    }

    // 作业 24 播放：云文稿经浏览器打开网页预览；不是云文稿时停在提示
    public class PlayJobTests
    {
        [Fact]
        public void Play_OpensWebPreviewOnlyForCloudDoc()
        {
            Server.NewUser();
            Presentation plain = StartTests.Started.Value.Presentations.Add();
            plain.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
            Exception ex = Record.Exception(() => Job.Call(Job.Ribbon(), "btnPlay_Click", Job.Control("PlayButton", "play")));
            // For a deck that is not a cloud document, the callback must not get as far as
            // starting the browser. Other exceptions, such as from the WPF prompt, are allowed.
            Assert.False(ex is System.ComponentModel.Win32Exception, ex?.ToString()); // 提示窗（WPF）在此不能显示
            plain.Close();

            Presentation pt = Job.CloudDoc("播放");
            ex = Record.Exception(() => Job.Call(Job.Ribbon(), "btnPlay_Click", Job.Control("PlayButton", "play")));
            // 这里没有浏览器：Process.Start(网页预览地址) 报错，说明已通过登录、强制更新与云文稿检查
            Assert.True(ex is System.ComponentModel.Win32Exception, ex?.ToString());
            // The uploaded deck passes the cloud-document check.
            Assert.True(PPTUtil.IsCXPPT(pt).Result);
            // 两个标记都在，但分支是另一份文稿的或云端查不到：不是有效的云文稿
            Presentation other = StartTests.Started.Value.Presentations.Add();
            // A document id the server does not know, paired with a real branch of another deck.
            other.Tags.Add(ConstUtil.PPTKey, "Dmissing0000");
            other.Tags.Add(ConstUtil.PPTBranchKey, pt.Tags[ConstUtil.PPTBranchKey]);
            Assert.False(PPTUtil.IsCXPPT(other).Result);
            // In PowerPoint, Tags.Add on an existing name replaces its value, so only the branch
            // changes here.
            other.Tags.Add(ConstUtil.PPTBranchKey, "Dmissing0000B1");
            Assert.False(PPTUtil.IsCXPPT(other).Result);
            other.Close();
            pt.Close();
        }
    }

    // 作业 17 搜索并插入：搜索页给出版本 ID，ucSearch.InsertSlide 取该版本文件交给 WebViewUtil.InsertSlide 插到当前页之后
    public class SearchInsertJobTests
    {
        [Fact]
        public void SearchHit_IsInsertedAfterTheSelectedSlide()
        {
            Server.NewUser();
            // The deck is uploaded only so its text can be found by search; it is closed at once.
            Job.CloudDoc("星辰大海计划书").Close();
            // Searching for part of the text must give exactly this one version.
            CXSlideVersion hit = NetworkUtil.getSearchVersionsAsync("星辰大海").Result.result.Single();

            Presentation pt = StartTests.Started.Value.Presentations.Add();
            // Slide 1 is selected because the version is inserted after the selected slide.
            pt.Slides.Add(1, PpSlideLayout.ppLayoutBlank).Select();
            pt.Slides.Add(2, PpSlideLayout.ppLayoutBlank);
            CXSlideVersion version = NetworkUtil.getSlideVersion(PPTUtil.GetSlideIdByVerId(hit.id), 0, 1, 1, "&id=" + hit.id).Result.result[0];
            Assert.True(WebViewUtil.InsertSlide(pt, version.path).Result);
            // 2 + 1 = 3 slides, with the inserted one at index 2, between the two blank slides.
            Assert.Equal(3, pt.Slides.Count);
            Assert.Equal("星辰大海计划书", pt.Slides[2].Shapes.Cast<Shape>().Single().TextFrame.TextRange.Text);
            pt.Close();
        }

        [Fact]
        public void MissingVersionFile_InsertsNothing()
        {
            Server.NewUser();
            Presentation pt = StartTests.Started.Value.Presentations.Add();
            pt.Slides.Add(1, PpSlideLayout.ppLayoutBlank).Select();
            // A clip the server does not have still gives true but adds no slide, so true alone
            // does not mean something was inserted.
            Assert.True(WebViewUtil.InsertSlide(pt, NetworkUtil.CXAPIUrl + "/clips/url?id=fmissing").Result);
            Assert.Equal(1, pt.Slides.Count);
            pt.Close();
        }
    }

    // 作业 21 资料夹：空间的资料（文稿）列表与详情给出可下载、可在 PowerPoint 中打开的文件（ucResource 逐页插入）
    public class ResourceJobTests
    {
        [Fact]
        public void Resource_DetailGivesTheDocFile()
        {
            Server.NewUser();
            Job.CloudDoc("资料第一页", "资料第二页").Close();
            // The single resource in the space is the deck just uploaded.
            CXResource resource = NetworkUtil.getResourceAsync(0).Result.result.Single();
            CXResourceDetail detail = NetworkUtil.getResourceDetailAsync(resource.id).Result.result;
            Assert.Equal(".pptx", detail.ext);
            string file = CommonUtil.TempPath + Guid.NewGuid().ToString("N") + detail.ext;
            Assert.True(NetworkTool.DownloadFileAsync(detail.path, file).Result);
            Presentation tpt = StartTests.Started.Value.Presentations.Open(file, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
            // The downloaded file holds both slides' texts in order.
            Assert.Equal(new[] { "资料第一页", "资料第二页" }, tpt.Slides.Cast<Slide>().Select(sl => sl.Shapes.Cast<Shape>().Single().TextFrame.TextRange.Text));
            tpt.Close();
            // "?." accepts either a null response or a null result for an unknown resource.
            Assert.Null(NetworkUtil.getResourceDetailAsync("Rmissing").Result?.result); // ucResource 不插入
        }
    }

    // 作业 6 同步：本地与云端幻灯片的冲突（PPTUtil.GetSlideConflictList），按 SlideConflict 保留本地时的处理（ucUpdateDoc.btnDone_Click）
    public class SyncJobTests
    {
        [Fact]
        public void NoConflicts_ForUnchangedCloudDoc()
        {
            Server.NewUser();
            Presentation pt = Job.CloudDoc("甲", "乙");
            // A deck that has not been changed since upload has no conflicts.
            Assert.Empty(PPTUtil.GetSlideConflictList().Result);
            pt.Close();
        }

        [Fact]
        public void Conflicts_AreFound_AndResolvedKeepingLocal()
        {
            Server.NewUser();
            Presentation pt = Job.CloudDoc("甲", "乙", "丙");
            pt.Slides[2].Shapes.Cast<Shape>().Single().TextFrame.TextRange.Text = "乙（改）";
            // Slide 2 is changed but uploaded, so it matches the cloud and must not appear as a
            // conflict.
            Assert.Equal("1", PPTUtil.UploadSlide(new List<Slide> { pt.Slides[2] }).Result); // 上传后即与云端一致（SlideAddMD5Tag）
            // Slide 1 is changed only locally, slide 3 is deleted and a new blank slide is put in
            // its place, then the deck is saved.
            pt.Slides[1].Shapes.Cast<Shape>().Single().TextFrame.TextRange.Text = "甲（改）";
            pt.Slides[3].Delete();
            pt.Slides.Add(3, PpSlideLayout.ppLayoutBlank);
            pt.Save();

            var conflicts = PPTUtil.GetSlideConflictList().Result;
            // One conflict each for the changed, deleted and new slides.
            Assert.Equal(3, conflicts.Count);
            Assert.All(conflicts, c => Assert.True(c.isLocalSel)); // 默认保留本地
            SlideConflict cloudOnly = conflicts.Single(c => c.isNewLocal);      // 云端有、本地已删（丙）
            SlideConflict changed = conflicts.Single(c => c.slideIndex == 1);    // 两边都有、本地改过（甲）
            SlideConflict localOnly = conflicts.Single(c => c.isNewCLoud);      // 本地新增
            // Only sides that exist get a preview image: the deleted slide has just a cloud image,
            // and the new slide has no cloud image.
            Assert.True(File.Exists(cloudOnly.cloudImage) && string.IsNullOrEmpty(cloudOnly.localImage));
            Assert.True(File.Exists(changed.cloudImage) && File.Exists(changed.localImage));
            Assert.True(localOnly.slideIndex == 3 && string.IsNullOrEmpty(localOnly.cloudImage));
            // The slide uploaded earlier is not in conflict.
            Assert.DoesNotContain(conflicts, c => c.slideIndex == 2);

            // 保留本地（ucUpdateDoc.btnDone_Click）：删云端页、上传改过的页、上传新页 → 云端分支与本地各页的版本一致
            string branchId = pt.Tags[ConstUtil.PPTBranchKey];
            Assert.Null(NetworkUtil.delBranchSlideAsync(branchId, cloudOnly.slideId).Result.error);
            Assert.Equal("1", PPTUtil.UploadSlide(new List<Slide> { pt.Slides[changed.slideIndex] }).Result);
            Assert.True(PPTUtil.UploadNewLocalSlides(new List<Slide> { pt.Slides[localOnly.slideIndex] }, false).Result);
            // The branch's version ids and the local slides' version tags are compared as sorted
            // lists, so order does not matter.
            var cloud = NetworkUtil.getBranchDetail(branchId).Result.result.versions.Select(v => v.id).OrderBy(x => x);
            Assert.Equal(pt.Slides.Cast<Slide>().Select(sl => sl.Tags[ConstUtil.SlideVersionIdKey]).OrderBy(x => x), cloud);

            // 一次上传几页新页：文稿缓存中每页的版本列表是它自己的
            string pptId = pt.Tags[ConstUtil.PPTKey];
            // Two new slides, "丁" and "戊", are appended and uploaded in one call.
            List<Slide> added = new[] { "丁", "戊" }.Select(text =>
            {
                Slide sl = pt.Slides.Add(pt.Slides.Count + 1, PpSlideLayout.ppLayoutBlank);
                sl.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 50, 50, 400, 100).TextFrame.TextRange.Text = text;
                return sl;
            }).ToList();
            Assert.True(PPTUtil.UploadNewLocalSlides(added, false).Result);
            foreach (Slide sl in added)
            {
                string id = PPTUtil.GetSlideIdByVerId(sl);
                // Each new slide's cache entry holds exactly one version, whose versionId equals
                // the id GetSlideIdByVerId gives for that slide.
                Assert.Equal(id, CommonUtil.DocDic[pptId].SlideList.Single(s => s.slideId == id).versionList.Single().versionId);
            }

            // 覆盖云端（ucSyncDoc → CoverCloudByClient → CheckDiff）：中途上传失败或服务器拒绝时报告失败
            MethodInfo checkDiff = typeof(PPTUtil).GetMethod("CheckDiff", BindingFlags.NonPublic | BindingFlags.Static);
            Func<bool> coverCloud = () => ((System.Threading.Tasks.Task<bool>)checkDiff.Invoke(null, null)).Result;
            pt.Slides[2].Shapes.Cast<Shape>().Single().TextFrame.TextRange.Text = "乙（再改）";
            string space = NetworkUtil.CurrentUser.curSpaceId;
            // A space id that no longer exists, so no upload token can be obtained and covering
            // fails.
            NetworkUtil.CurrentUser.curSpaceId = "t-removed"; // 取不到上传令牌
            Assert.False(coverCloud());
            NetworkUtil.CurrentUser.curSpaceId = space;
            Assert.True(coverCloud());
            // The owner is captured before Server.NewUser signs the reader in. SignInAs then
            // switches back to the owner.
            CXUser owner = NetworkUtil.CurrentUser, reader = Server.NewUser();
            CollaborationTests.SignInAs(owner);
            NetworkUtil.addDocMemberAsync(pptId, reader.id, EUserRole.reader.ToString()).Wait();
            // As owner, the first slide is removed from the branch on the server.
            Assert.Null(NetworkUtil.delBranchSlideAsync(branchId, PPTUtil.GetSlideIdByVerId(pt.Slides[1])).Result.error);
            CollaborationTests.SignInAs(reader); // 只读成员：云端已删的页放不回分支
            // As a read-only member, covering cannot put the deleted slide back and reports
            // failure.
            Assert.False(coverCloud());
            pt.Close();
        }

        // 同步窗口取云端已删除的页（ucSyncDoc.CompareLocalCloud）与按版本刷新缓存（RefreshCache）；“替换为此版本”按分支幻灯片ID查（ucSlideVersion）
        [Fact]
        public void BranchSlideFilters_DeletedOnly_ByVersion_ByBranchSlideId()
        {
            Server.NewUser();
            Presentation pt = Job.CloudDoc("甲", "乙");
            string branchId = pt.Tags[ConstUtil.PPTBranchKey], versionId = pt.Slides[2].Tags[ConstUtil.SlideVersionIdKey];
            string slideId = PPTUtil.GetSlideIdByVerId(pt.Slides[1]);
            Assert.Null(NetworkUtil.delBranchSlideAsync(branchId, slideId).Result.error);

            // Filters are passed as query fragments. "&deletedAt!=.null." gives only the deleted
            // slide, with its deletedAt set.
            CXPPTSlideItem deleted = NetworkUtil.getDocBranchSlides(branchId, "&deletedAt!=.null.", 0, 100).Result.result.Single();
            Assert.True(deleted.version.slideId == slideId && deleted.deletedAt != null);
            // The other filter gives the one remaining slide, not the deleted one.
            Assert.NotEqual(slideId, NetworkUtil.getDocBranchSlides(branchId, "&deletedAt= .null.", 0, 100).Result.result.Single().slideId);
            Assert.Equal(versionId, NetworkUtil.getBranchSlideDetail(branchId, "&versionId=" + versionId).Result.result.Single().versionId);
            // The branch-slide id is the slide id with the document id replaced by the branch id.
            string branchSlideId = PPTUtil.GetSlideIdByVerId(versionId).Replace(pt.Tags[ConstUtil.PPTKey], branchId);
            Assert.Equal(branchSlideId, NetworkUtil.getDocBranchSlideIds(branchId, branchSlideId).Result.result.Single().id);
            pt.Close();
        }
    }

    // 作业 3 空间：列表（个人 + 团队）、切换（SwitchSpace：selectSpaceAsync 后记下当前空间）、空间消息（UserUtil.IsValidSpace）
    public class SpaceJobTests
    {
        [Fact]
        public void Spaces_ListedSwitched_AndRemovedSpaceGivesMessage()
        {
            Server.NewUser();
            CXUser[] spaces = NetworkUtil.getUserSpaces().Result.result;
            // The selected space is the current one.
            Assert.Equal(NetworkUtil.CurrentUser.curSpaceId, spaces.Single(sp => sp.selected).id);
            CXUser team = spaces.Single(sp => sp.type == ESpaceType.team.ToString());
            Assert.Equal(ESpaceType.user.ToString(), spaces.Single(sp => sp != team).type);

            // The server switch and the client's curSpaceId are both set, as SwitchSpace does.
            Assert.True(NetworkUtil.selectSpaceAsync(team.id).Result.result.selected);
            NetworkUtil.CurrentUser.curSpaceId = team.id;
            Assert.Equal(team.id, NetworkUtil.getUserSpaces().Result.result.Single(sp => sp.selected).id);
            Assert.True(UserUtil.IsValidSpace().Result);
            // A valid space leaves the ribbon's space message empty.
            Assert.Equal("", CXRibbon._spaceMsg);

            NetworkUtil.CurrentUser.curSpaceId = "t-removed"; // 当前团队已不在列表中
            Assert.False(UserUtil.IsValidSpace().Result);
            Assert.Equal("该账号已被移除本团队。", CXRibbon._spaceMsg);
            // Reset so the static message does not affect other tests.
            CXRibbon._spaceMsg = "";
        }
    }

    // 作业 18 AI 的个人版/团队版：剩余次数与套餐取文稿所属空间，否则取当前空间；团队套餐未付费（已到期）
    public class AIVersionJobTests
    {
        [Fact]
        public void AITimesAndPackage_AreThoseOfTheDocSpace_ElseOfTheCurrentSpace()
        {
            Server.NewUser();
            Presentation pt = Job.CloudDoc("个人空间的文稿");
            // The personal count is read while the personal-space deck is active.
            int personal = CommonUtil.GetAITimes().Result;
            Assert.NotNull(NetworkUtil.AIGenOutlineAsync("", "theme", "季度总结", "classicalGray").Result.result); // 在当前（个人）空间用一次
            // One generation uses exactly one.
            Assert.Equal(personal - 1, CommonUtil.GetAITimes().Result);

            CXUser team = NetworkUtil.getUserSpaces().Result.result.Single(sp => sp.type == ESpaceType.team.ToString());
            NetworkUtil.selectSpaceAsync(team.id).Wait();
            NetworkUtil.CurrentUser.curSpaceId = team.id;
            NetworkUtil.CurrentUser.curSpaceType = team.type;
            // Even after switching to the team, the count follows the active deck's personal
            // space.
            Assert.Equal(personal - 1, CommonUtil.GetAITimes().Result); // 仍按文稿所属的个人空间
            Assert.Empty(NetworkUtil.getSpacePackageAsync().Result.result); // 个人空间没有套餐

            // 活动文稿不是云文稿：按当前团队空间；团队套餐未续费、已到期
            Presentation plain = StartTests.Started.Value.Presentations.Add();
            // With a plain deck active, the count is the team space's zaldanoAITimes.
            Assert.Equal(NetworkUtil.getSpaceDetailAsync(team.id).Result.result.zaldanoAITimes, CommonUtil.GetAITimes().Result);
            // The team package's end time is not after now: it has expired.
            Assert.True(NetworkUtil.getSpacePackageAsync().Result.result.Single().endTime <= DateTime.Now);
            plain.Close();
            pt.Close();

            // 智能配图网页取选中文字（WebViewHost.GetSlideShape）：没有活动窗口时返回空，异常不抛给网页
            Application app = PPTApp.App;
            // An Application with no windows; the finally block restores the original.
            PPTApp.App = new Application();
            try
            {
                // An empty string is returned instead of an exception.
                Assert.Equal("", new WebViewHost().GetSlideShape());
            }
            finally
            {
                PPTApp.App = app;
            }
        }
    }

    // 作业 8 上传选中的幻灯片：确认窗（上传并应用）→ PPTUtil.UploadSlide → 应用为分支的当前版本
    public class UploadSlideJobTests
    {
        [Fact]
        public void UploadSelectedSlide_AddsVersionAndAppliesIt()
        {
            Server.NewUser();
            Presentation pt = Job.CloudDoc("一", "二");
            string old = pt.Slides[2].Tags[ConstUtil.SlideVersionIdKey];
            pt.Slides[2].Shapes.Cast<Shape>().Single().TextFrame.TextRange.Text = "二（新）";
            // Slide 2 is selected because the callback uploads the selected slides.
            pt.Slides[2].Select();
            // 这里没有 PowerPoint 界面线程的消息循环：回调中 await 之后的部分在线程池上继续
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            // Stops WinForms from installing its own context when forms are created; both settings
            // are restored after the upload.
            Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
            // closeOthers is on: the confirm dialog's "上传" button is clicked, and any modal form
            // opened later is closed too.
            using (Job.WhenShown(form => form.Controls.OfType<Forms.Button>().Single(b => b.Text == "上传").PerformClick(), true))
            {
                Job.Call(Job.Ribbon(), "btnUploadSlide_Click", Job.Control("UploadSlideButton", "uploadVersion"));
                // 直到回调关闭加载窗（LoaderUtil.CloseLoadingForm），即上传、应用都已结束
                FieldInfo loading = typeof(LoaderUtil).GetField("_form", BindingFlags.NonPublic | BindingFlags.Static);
                // Waits until the private LoaderUtil._form is null, which means the loading form
                // has been closed.
                Job.Until(() => loading.GetValue(null) == null);
            }
            // Restores the WinForms and synchronization context settings changed above.
            Forms.WindowsFormsSynchronizationContext.AutoInstall = true;
            SynchronizationContext.SetSynchronizationContext(context);
            string now = pt.Slides[2].Tags[ConstUtil.SlideVersionIdKey];
            Assert.NotEqual(old, now);
            // The new version belongs to the same slide.
            Assert.Equal(PPTUtil.GetSlideIdByVerId(old), PPTUtil.GetSlideIdByVerId(now)); // 同一页的新版本
            string branchId = pt.Tags[ConstUtil.PPTBranchKey];
            Assert.Contains(now, NetworkUtil.getBranchDetail(branchId).Result.result.versions.Select(v => v.id)); // 已应用为当前版本

            // 一次上传几页：前面的页失败（云端查不到它的版本）、后面的页成功时，仍报告失败的页
            pt.Slides[1].Tags.Add(ConstUtil.SlideVersionIdKey, "Dmissing0000S1V00001");
            // A partial failure starts with "0" instead of the "1" of full success, followed by
            // "#", the failed slide's index and "、"; slide 2 still uploads.
            Assert.Equal("0#1、", PPTUtil.UploadSlide(new List<Slide> { pt.Slides[1], pt.Slides[2] }).Result);
            // 上一次上传成功后，这一页的文件上传失败（当前空间已不可用，取不到上传令牌）：不把上一页的文件当作这一页的新版本
            now = pt.Slides[2].Tags[ConstUtil.SlideVersionIdKey];
            string space = NetworkUtil.CurrentUser.curSpaceId;
            NetworkUtil.CurrentUser.curSpaceId = "t-removed";
            // The failure names slide 2.
            Assert.Equal("0#2、", PPTUtil.UploadSlide(new List<Slide> { pt.Slides[2] }).Result);
            // The slide tag and the branch still hold the earlier version.
            Assert.Equal(now, pt.Slides[2].Tags[ConstUtil.SlideVersionIdKey]);
            Assert.Equal(now, NetworkUtil.getBranchDetail(branchId).Result.result.versions.Single(v => PPTUtil.GetSlideIdByVerId(v.id) == PPTUtil.GetSlideIdByVerId(now)).id);
            NetworkUtil.CurrentUser.curSpaceId = space;
            pt.Close();
        }
    }
}

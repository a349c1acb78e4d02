/*
 * Runs the add-in's network and upload paths against the fake server: SMS login and restoring a
 * saved account, error mapping when the server is unreachable or answers with non-JSON, uploading
 * a deck as a cloud doc by several routes, and switching page versions. Most tests begin with
 * Server.NewUser, which sets the static current user and auth token that the NetworkUtil calls
 * then use. UploadDeck and SavedDeck create and save real presentations through the running
 * PowerPoint instance, and each test closes the decks it opens. Tests that swap the app, the token
 * or the synchronization context put them back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CaldaVel.Entity;
using CaldaVel.Properties;
using CaldaVel.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace CaldaVel.Tests
{
    // 登录、上传云文稿、页面版本，以及网络出错时的处理：经由功能区/视图调用的 NetworkUtil、PPTUtil，对着服务器替身
    public class NetworkTests
    {
        /// <summary>
        /// 像 CXRibbon.NeedUpdateToCX 那样上传一份已保存的文稿，再像收到 docUpgraded 后那样刷新页上的版本标签、填充文稿缓存
        /// </summary>
        internal static async Task<Presentation> UploadDeck(params string[] texts)
        {
            // The upload and the space check are both given pt.FullName, so the deck has to be on
            // disk first; UpdateUserStatus runs before the space check.
            Presentation pt = SavedDeck(texts);
            await UserUtil.UpdateUserStatus();
            Assert.True(UserUtil.IsEnoughSpace(pt.FullName));
            // AddDocToCloud returns an empty string on success, so any other text fails here.
            Assert.Equal("", await PPTUtil.AddDocToCloud(pt, pt.FullName, pt.Name));
            await PPTUtil.RefreshDocTag();
            // FillDocDic is given the cloud doc ID that the upload wrote into the deck's PPTKey
            // tag, so it has to come after AddDocToCloud.
            await PPTUtil.FillDocDic(pt.Tags[ConstUtil.PPTKey]);
            return pt;
        }

        /// <summary>
        /// Adds one blank slide with a textbox per text, so an empty array gives a deck with no
        /// slides. It then saves the deck under a random eight-character name in a CaldaVelTests
        /// temp folder, giving each deck its own file.
        /// </summary>
        private static Presentation SavedDeck(string[] texts)
        {
            Presentation pt = StartTests.Started.Value.Presentations.Add();
            foreach (string text in texts)
            {
                Slide slide = pt.Slides.Add(pt.Slides.Count + 1, PpSlideLayout.ppLayoutBlank);
                slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 20, 20, 400, 60).TextFrame.TextRange.Text = text;
            }
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CaldaVelTests")).FullName;
            pt.SaveAs(Path.Combine(dir, "deck" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".pptx"));
            return pt;
        }

        [Fact]
        public async Task Login_WithSmsCode_ThenInitUserFromSavedAccount()
        {
            Assert.NotNull(StartTests.Started.Value.ActivePresentation); // 插件已启动，开着一份文稿
            CXUser user = Server.NewUser();
            // 已注册的手机号：验证码登录（ucLogin）
            Assert.Equal("session", (await NetworkUtil.sendIdentifyingCodeAsync(user.mobile)).result);
            // The SMS code goes in the password position with the flag set to true, and the token
            // returned on success becomes NetworkTool.authToken.
            CXResponse<CXUser> login = await NetworkUtil.loginAsync(user.mobile, Server.SmsCode(user.mobile), true);
            Assert.Equal(user.id, login.result.id);
            Assert.Equal(login.result.token, NetworkTool.authToken);
            // 没有打开的文稿时（功能区刷新 → CXRibbon.InitFeeInfo）按当前空间查团队套餐，不抛出
            Application app = PPTApp.App;
            // A fresh Application has no presentations open; the finally block puts the running
            // one back so later tests still see their decks.
            PPTApp.App = new Application();
            try
            {
                Assert.Null((await NetworkUtil.getSpacePackageAsync()).error);
            }
            finally
            {
                PPTApp.App = app;
            }
            UserUtil.SaveUserInfo(login.result);
            // 保存的账号信息（含令牌）不能用程序里写死的 DES 密钥解开
            string opened = null;
            // TransformFinalBlock throws CryptographicException when the padding does not check
            // out, which leaves opened null; either way, the saved text must not reveal the user
            // ID.
            try
            {
                byte[] saved = Convert.FromBase64String(Settings.Default.accountInfo);
                using (var des = new DESCryptoServiceProvider())
                    opened = Encoding.UTF8.GetString(des.CreateDecryptor(Encoding.UTF8.GetBytes("CaldaVel"), Encoding.UTF8.GetBytes("CXPPT@20")).TransformFinalBlock(saved, 0, saved.Length));
            }
            catch (CryptographicException)
            {
            }
            Assert.DoesNotContain(user.id, opened ?? "");
            // 之前以 DES 保存的账号信息仍能读出
            byte[] json = Encoding.UTF8.GetBytes(user.id);
            using (var des = new DESCryptoServiceProvider())
                Assert.Equal(user.id, EncrypUtil.DecryptForUser(Convert.ToBase64String(des.CreateEncryptor(Encoding.UTF8.GetBytes("CaldaVel"), Encoding.UTF8.GetBytes("CXPPT@20")).TransformFinalBlock(json, 0, json.Length))));

            // 下次启动：CXRibbon.FillUser 从保存的账号信息恢复登录
            NetworkUtil.CurrentUser = null;
            NetworkTool.authToken = "";
            // 恢复之前还没有登录用户：空间、套餐、消息都答“未登录”
            Assert.Same(CXError.notLogin, (await NetworkUtil.getSpaceDetailAsync()).error);
            Assert.Same(CXError.notLogin, (await NetworkUtil.getSpacePackageAsync()).error);
            Assert.Same(CXError.notLogin, (await NetworkUtil.getUserNoticeAsync(0, "&status=unread", "important")).error);
            // InitUser takes the decrypted JSON and sets both CurrentUser and the auth token, as
            // the next asserts check.
            await NetworkUtil.InitUser(EncrypUtil.DecryptForUser(Settings.Default.accountInfo));
            Assert.Equal(user.id, NetworkUtil.CurrentUser.id);
            Assert.Equal(login.result.token, NetworkTool.authToken);
            Assert.Equal(user.id, (await NetworkUtil.getUserDetailAsync()).result.id);
            // 保存的账号信息坏了：不算初始化成功
            Assert.False(await NetworkUtil.InitUser("{\"id\":"));
            Assert.Equal(user.id, NetworkUtil.CurrentUser.id);
        }

        [Fact]
        public async Task Login_WithWrongPassword_SaysUserNotRegistered()
        {
            CXUser user = Server.NewUser();
            // The server answers a wrong password with the not-registered message, even though
            // this user was just registered.
            CXResponse<CXUser> login = await NetworkUtil.loginAsync(user.mobile, "wrong-password");
            Assert.Null(login.result);
            Assert.Equal("用户未注册！", login.error.message);
        }

        [Fact]
        public async Task BadToken_IsUnauthorized()
        {
            Server.NewUser();
            string token = NetworkTool.authToken;
            // Prefixing the real token makes it invalid; the finally block restores it so the
            // session stays usable.
            NetworkTool.authToken = "expired" + token;
            try
            {
                CXResponse<CXUser> res = await NetworkUtil.getUserDetailAsync();
                Assert.Null(res.result);
                // Only the error code is compared here, unlike the Assert.Same checks used for
                // other shared errors.
                Assert.Equal(CXError.unauthorized.code, res.error.code);
            }
            finally
            {
                NetworkTool.authToken = token;
            }
        }

        [Fact]
        public async Task NoServer_IsServerError()
        {
            // Nothing listens on a port taken from the OS and freed at once, so these requests are
            // refused and must map to the shared CXError.serverError.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string url = "http://127.0.0.1:" + port + "/api/session";

            Assert.Same(CXError.serverError, (await NetworkTool.getAsync<CXUser>(url)).error);
            Assert.Same(CXError.serverError, (await NetworkTool.postAsync<CXUser>(url, new Dictionary<string, object>())).error);

            // 服务器回错误状态且内容不是 JSON（对象存储的 XML 错误）：返回未知错误，不抛出
            string xmlUrl = NetworkUtil.CXAPIUrl.Replace("/api", "/oss/none");
            Assert.Equal("未知错误", (await NetworkTool.getAsync<CXUser>(xmlUrl)).error.message);
            Assert.Equal("未知错误", (await NetworkTool.delAsync<CXUser>(xmlUrl)).error.message);
            Assert.Equal("未知错误", (await NetworkTool.postAsync<CXUser>(xmlUrl, new Dictionary<string, object>())).error.message);
            Assert.Equal("未知错误", (await NetworkTool.putAsync<CXUser>(xmlUrl, new Dictionary<string, object>())).error.message);
        }

        [Fact]
        public async Task UploadPresentation_MakesCloudDocWithTaggedSlides()
        {
            CXUser user = Server.NewUser();
            Presentation pt = await UploadDeck("第一页", "第二页");
            string pptId = pt.Tags[ConstUtil.PPTKey];

            // The doc is named after the file without its extension, is created by this user, and
            // is flagged super as "yes".
            CXSuperDoc doc = (await NetworkUtil.getDocDetail(pptId)).result;
            Assert.Equal(Path.GetFileNameWithoutExtension(pt.Name), doc.name);
            Assert.Equal(user.id, doc.creatorId);
            Assert.Equal("yes", doc.super);
            // The fake server builds IDs from the doc ID: the branch is pptId+"B1", and the slides
            // are pptId+"S1" and "S2" in slide order, joined by commas in sortedSlideIds.
            Assert.Equal(pptId + "B1", pt.Tags[ConstUtil.PPTBranchKey]);
            Assert.Equal(pptId + "S1," + pptId + "S2", (await NetworkUtil.getBranchDetail(pptId + "B1")).result.sortedSlideIds);
            Assert.True(PPTUtil.IsCXPresention(pt));
            Assert.False(PPTUtil.IsUpgradingDoc());
            // 升级后页上是云端的版本 ID，文稿缓存里有这两页
            Assert.Equal(new[] { pptId + "S1", pptId + "S2" }, pt.Slides.Cast<Slide>().Select(s => PPTUtil.GetSlideIdByVerId(s)));
            Assert.Equal(2, CommonUtil.DocDic[pptId].SlideList.Count);
            pt.Close();
        }

        [Fact]
        public async Task UploadActivePresentation_DesignerRibbonPath_AddsDoc()
        {
            Server.NewUser();
            Presentation pt = SavedDeck(new[] { "菜单上传" });
            // CXMenu.UploadActivePresentation：大小检查后经代理上传（PPTUtil.AddDoc）
            Assert.False(await FileUtil.IsMoreThanSizeLimit(pt.FullName)); // 未超过单文稿上限
            // AddDoc is handed a copy in CommonUtil.TempPath, which overwrites any copy left from
            // an earlier run, while the deck itself stays open.
            string copy = CommonUtil.TempPath + pt.Name;
            File.Copy(pt.FullName, copy, true);
            Assert.True(await PPTUtil.AddDoc(pt, copy, pt.Name));

            string pptId = pt.Tags[ConstUtil.PPTKey];
            Assert.Equal(Path.GetFileNameWithoutExtension(pt.Name), (await NetworkUtil.getDocDetail(pptId)).result.name);
            Assert.Equal(pptId + "S1", (await NetworkUtil.getBranchDetail(pt.Tags[ConstUtil.PPTBranchKey])).result.sortedSlideIds);
            // The upload writes the cloud slide ID into the slide's version tag.
            Assert.Equal(pptId + "S1", pt.Slides[1].Tags[ConstUtil.SlideVersionIdKey]);

            // 分片上传给定的文件（两片）：云端保存的就是这个文件的字节
            byte[] bytes = new byte[5 * 1024 * 1024 + 100];
            new Random(7).NextBytes(bytes);
            string big = CommonUtil.TempPath + Guid.NewGuid().ToString("N") + ".pptx";
            File.WriteAllBytes(big, bytes);
            string id = (await new NetworkUtil().uploadFileBySlice(big, "分片.pptx")).result.id;
            string back = big + ".down";
            // Downloading through the clips URL and comparing every byte shows that the slices
            // were joined in order with nothing lost.
            Assert.True(await NetworkTool.DownloadFileAsync(NetworkUtil.CXAPIUrl + "/clips/url?id=" + id, back));
            Assert.Equal(bytes, File.ReadAllBytes(back));
            pt.Close();

            // 分片上传（PPTUtil.AddPPTBySlice）：报告成功时云端才有这份文稿
            Presentation sliced = SavedDeck(new[] { "分片上传" });
            // Counting super docs before and after shows that the sliced upload really added a
            // doc, rather than only returning true.
            int docs = (await NetworkUtil.getSuperDocs()).result.Length;
            Assert.True(await PPTUtil.AddPPTBySlice(sliced, sliced.FullName, sliced.Name));
            Assert.True((await NetworkUtil.getSuperDocs()).result.Length > docs);
            sliced.Close();
            // 上传失败（没有幻灯片的文稿）时提示并返回 false，不当作已上传
            Presentation empty = SavedDeck(new string[0]);
            // With no synchronization context and AutoInstall off, this thread gets no WinForms
            // context, so continuations inside the ribbon method run on pool threads instead of
            // waiting for a message loop.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
            // 提示框在线程池线程上弹出：在它自己的线程上关掉
            Task<bool> upload = (Task<bool>)Job.Call(Globals.Ribbons.CXMenu, "UploadActivePresentation");
            // Polls until the task ends and closes each visible modal form through BeginInvoke, so
            // the close runs on the form's own thread; ToList copies the open forms first because
            // closing them changes that collection.
            Job.Until(() =>
            {
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    form.BeginInvoke(new Action(form.Close));
                }
                return upload.IsCompleted;
            });
            // Both settings go back to their earlier values so later tests run with the usual
            // context.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = true;
            SynchronizationContext.SetSynchronizationContext(context);
            // The task has already completed, so reading Result does not block.
            Assert.False(upload.Result);
            Assert.False(PPTUtil.IsCXPresention(empty));
            empty.Close();
        }

        [Fact]
        public async Task SlideVersion_UploadThenApplyOlderThenRecover()
        {
            Server.NewUser();
            // With a one-slide deck, the branch's versionIds holds a single ID, which the asserts
            // compare directly.
            Presentation pt = await UploadDeck("旧版本");
            Slide slide = pt.Slides[1];
            string branchId = pt.Tags[ConstUtil.PPTBranchKey];
            string slideId = PPTUtil.GetSlideIdByVerId(slide);
            string oldVersion = slide.Tags[ConstUtil.SlideVersionIdKey];

            // ucSlideVersion 上传版本：传新版本，并设为当前版本
            slide.Shapes.Cast<Shape>().First().TextFrame.TextRange.Text = "新版本";
            // UploadNewLocalSlides writes a new version ID into the slide's tag, and the slide ID
            // part of it stays the same.
            Assert.True(await PPTUtil.UploadNewLocalSlides(new List<Slide> { slide }));
            string newVersion = slide.Tags[ConstUtil.SlideVersionIdKey];
            Assert.NotEqual(oldVersion, newVersion);
            Assert.Equal(slideId, PPTUtil.GetSlideIdByVerId(newVersion));
            // modifyAtomVersion makes the given version the current one on the branch.
            Assert.Null((await NetworkUtil.modifyAtomVersion(branchId, newVersion)).error);
            // The slide now has two versions: the one from the first upload and this new one.
            Assert.Equal(2, (await NetworkUtil.getSlideVersion(slideId, 0, 8, 8)).result.Length);
            Assert.Equal(newVersion, (await NetworkUtil.getBranchDetail(branchId)).result.versionIds);

            // 应用旧版本、恢复版本
            Assert.Null((await NetworkUtil.modifyAtomVersion(branchId, oldVersion)).error);
            Assert.Equal(oldVersion, (await NetworkUtil.getBranchDetail(branchId)).result.versionIds);
            // recoverVersionAsync returns the recovered version, whose ID is the old one.
            Assert.Equal(oldVersion, (await NetworkUtil.recoverVersionAsync(oldVersion)).result.id);
            NetworkUtil.CurrentUser.curSpaceId = "t-removed"; // 取不到上传令牌：上传版本失败，不报告成功
            Assert.False(await PPTUtil.UploadNewLocalSlides(new List<Slide> { slide }));
            pt.Close();

            // 没有选中的幻灯片时关掉版本窗格：窗格的 VisibleChanged 不抛出
            Presentation empty = StartTests.Started.Value.Presentations.Add();
            // The handler is called with a null sender on a new deck that has no slides, so
            // nothing is selected.
            Job.Call(Job.Ribbon(), "CustomVersionPane_VisibleChanged", null, EventArgs.Empty);
            empty.Close();
        }
    }
}

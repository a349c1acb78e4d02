using System;
using System.Configuration;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace CaldaVel.Tests
{
    // 实时：窗口激活后，另一位成员的改动经 socket.io 推送 event（DealEvent 刷新本地文稿缓存）与 notice（RefreshNotice 记下未读公告）
    public class RealtimeTests
    {
        /// <summary>
        /// Runs step every 200 ms for up to 10 s. It returns on timeout without failing, so the
        /// assertions that follow report the failure.
        /// </summary>
        private static async Task Until(Func<bool> done, Func<Task> step)
        {
            var wait = Stopwatch.StartNew();
            while (!done() && wait.ElapsedMilliseconds < 10000)
            {
                await step();
                await Task.Delay(200);
            }
        }

        [Fact]
        public async Task DocEventFromAnotherMember_ReachesDealEvent_AndRefreshesCache()
        {
            CXUser member = Server.NewUser();
            CXUser owner = Server.NewUser();
            Presentation other = await NetworkTests.UploadDeck("另一份");
            Presentation pt = await NetworkTests.UploadDeck("实时");
            string pptId = pt.Tags[ConstUtil.PPTKey];
            string slideId = PPTUtil.GetSlideIdByVerId(pt.Slides[1]);
            await NetworkUtil.addDocMemberAsync(pptId, member.id, EUserRole.editor.ToString());

            // 窗口激活时 CXRibbon 先以 MonitorNotice 建立连接，连上后再次激活时记下活动文稿、以 JoinDocRoom 进入文稿房间
            // （ApplicationActivate 经 WPF 的 Dispatcher 判断文稿，在此的 Mono 下不能运行）
            // 登录后的 Init：先启动本地库（cx_notice 等表），再以 MonitorNotice 连接
            SqliteUtil.Instance.InitLogTimer();
            // Clearing the socket makes MonitorNotice open a new connection.
            CXRibbon.socket = null;
            // MonitorNotice is private, so it is invoked by reflection and its Task<bool> is
            // awaited.
            await (Task<bool>)typeof(CXRibbon).GetMethod("MonitorNotice", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(CXRibbon.Instance, null);
            await Until(() => CXRibbon.socket.Connected, () => Task.CompletedTask);
            CommonUtil.ActiveDocId = pptId;
            CXRibbon.JoinDocRoom(pptId);

            // 另一位成员（另一台电脑）把第一页指派给我：notice 推送 → 未读数加一、公告存入本地库
            int unread = CommonUtil.UnreadNoticeCnt;
            // The request carries the member's token on its own client, leaving the shared
            // NetworkTool token untouched.
            using (var web = new WebClient())
            {
                web.Headers.Add("X-Auth-Token", member.token);
                web.UploadString(ConfigurationManager.AppSettings["CXAPIUrl"] + "/slides/" + slideId + "/users/" + owner.id, "PUT", "");
            }
            CXNotice notice = null;
            // The loop waits until the notice exists on the server and has also been written to
            // the local database.
            await Until(() => notice != null && StoredNotice(notice.id), async () => notice = (await NetworkUtil.getUserNoticeAsync(0, "&status=unread", "important", pptId)).result.FirstOrDefault());
            Assert.True(StoredNotice(notice.id));
            Assert.Equal(unread + 1, CommonUtil.UnreadNoticeCnt);

            // 进入房间前的事件收不到：一直改到本地缓存变了为止
            CollaborationTests.SignInAs(member);
            CXPPTSlideItem cached = CommonUtil.DocDic[pptId].SlideList.Single(s => s.slideId == slideId);
            // The status change is repeated until the cache changes, because events sent before
            // the room was joined are lost.
            await Until(() => cached.status == "done", () => NetworkUtil.modifySlideStatus(pptId + "B1", slideId, ESlideStatus.done.ToString()));
            Assert.Equal("done", cached.status);

            // 我转到另一份云文稿；成员上传第一页的新版本：slide.addVersion → 事件所在文稿的缓存版本列表里有它
            CommonUtil.ActiveDocId = other.Tags[ConstUtil.PPTKey];
            pt.Slides[1].Shapes.Cast<Shape>().Single().TextFrame.TextRange.Text = "实时（新版）";
            Assert.Equal("1", await PPTUtil.UploadSlide(new[] { pt.Slides[1] }.ToList()));
            string versionId = pt.Slides[1].Tags[ConstUtil.SlideVersionIdKey];
            bool added = false;
            await Until(() =>
            {
                try
                {
                    added = cached.versionList.Any(v => v.versionId == versionId);
                }
                catch (InvalidOperationException)
                {
                    // 事件在 socket 线程上往列表里加版本，此时枚举出错：下一轮再看
                }
                return added;
            }, () => Task.CompletedTask);
            Assert.True(added);

            // The connection is closed and cleared so that later tests start without it.
            await CXRibbon.socket.DisconnectAsync();
            CXRibbon.socket = null;

            // 设计器功能区（CXMenu）每次登录都以 MonitorNotice 连接：再次登录时上一次的连接先断开
            MethodInfo monitor = typeof(CXMenu).GetMethod("MonitorNotice", BindingFlags.Instance | BindingFlags.NonPublic);
            monitor.Invoke(Globals.Ribbons.CXMenu, null);
            await Until(() => CXMenu.socket.Connected, () => Task.CompletedTask);
            // The first socket is kept so the test can check that it was disconnected once
            // MonitorNotice ran again.
            var first = CXMenu.socket;
            monitor.Invoke(Globals.Ribbons.CXMenu, null);
            await Until(() => CXMenu.socket != first && CXMenu.socket.Connected, () => Task.CompletedTask);
            Assert.False(first.Connected);
            await CXMenu.socket.DisconnectAsync();
            CXMenu.socket = null;
            pt.Close();
            other.Close();
        }

        private static bool StoredNotice(string id)
        {
            using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(FileUtil.DataPath, "CaldaVel.db")))
            using (var cmd = new SQLiteCommand("select count(*) from cx_notice where id=@id", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@id", id);
                return (long)cmd.ExecuteScalar() == 1;
            }
        }
    }
}

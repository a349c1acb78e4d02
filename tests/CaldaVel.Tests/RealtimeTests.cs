using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace CaldaVel.Tests
{
    // 实时文稿事件：另一位成员改了页面状态，服务器经 socket.io 推送 event，DealEvent 刷新本地文稿缓存
    public class RealtimeTests
    {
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
            Server.NewUser();
            Presentation pt = await NetworkTests.UploadDeck("实时");
            string pptId = pt.Tags[ConstUtil.PPTKey];
            string slideId = PPTUtil.GetSlideIdByVerId(pt.Slides[1]);
            await NetworkUtil.addDocMemberAsync(pptId, member.id, EUserRole.editor.ToString());

            // 窗口激活时 CXRibbon 先以 MonitorNotice 建立连接，连上后再次激活时 JoinDocRoom 进入文稿房间
            CXRibbon.socket = null;
            await (Task<bool>)typeof(CXRibbon).GetMethod("MonitorNotice", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(CXRibbon.Instance, null);
            await Until(() => CXRibbon.socket.Connected, () => Task.CompletedTask);
            CXRibbon.JoinDocRoom(pptId);

            // 进入房间前的事件收不到：一直改到本地缓存变了为止
            CollaborationTests.SignInAs(member);
            CXPPTSlideItem cached = CommonUtil.DocDic[pptId].SlideList.Single(s => s.slideId == slideId);
            await Until(() => cached.status == "done", () => NetworkUtil.modifySlideStatus(pptId + "B1", slideId, ESlideStatus.done.ToString()));
            Assert.Equal("done", cached.status);

            await CXRibbon.socket.DisconnectAsync();
            CXRibbon.socket = null;
            pt.Close();
        }
    }
}

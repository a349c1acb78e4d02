/*
 * Exercises the add-in's collaboration calls against the test server, each test working as a
 * freshly created signed-in user. The last user made with Server.NewUser is the one the calls act
 * as, so tests that need two people create the bystander first and the acting user last, or switch
 * with SignInAs. A deck is uploaded through NetworkTests.UploadDeck, and its cloud ids are then
 * read back from the presentation tags. Each server answer is checked on its result or error
 * field, often by querying the same data again, before the deck is closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace CaldaVel.Tests
{
    // 协作：成员与邀请链接、讨论、表态、页面状态与指派、通知、审阅、分享、AI 生成，按各视图/功能区回调的调用顺序
    public class CollaborationTests
    {
        /// <summary>
        /// Sets both places that hold the signed-in identity, the user object and the request
        /// token, so that later calls act as the given user. SyncJobTests also uses this to switch
        /// between an owner and a read-only member.
        /// </summary>
        internal static void SignInAs(CXUser user)
        {
            NetworkUtil.CurrentUser = user;
            NetworkTool.authToken = user.token;
        }

        /// <summary>
        /// Joins the text of every shape on the slide with spaces, so a word can be searched for
        /// anywhere on the page.
        /// </summary>
        private static string Text(Slide slide) => string.Join(" ", slide.Shapes.Cast<Shape>().Select(s => s.TextFrame.TextRange.Text));

        [Fact]
        public async Task Members_AddByMobileAndRemove_InviteLinkOpenAndClose()
        {
            // Order matters: me is created last and so is the signed-in owner who uploads the
            // deck; other is only looked up by mobile number.
            CXUser other = Server.NewUser();
            CXUser me = Server.NewUser();
            Presentation pt = await NetworkTests.UploadDeck("成员");
            // After upload, the deck's cloud document id is kept in the presentation tag named by
            // ConstUtil.PPTKey.
            string pptId = pt.Tags[ConstUtil.PPTKey];

            // ucInvite：按手机号找到用户，加为成员；移除成员
            CXUser found = (await NetworkUtil.getUserInfoByPhone(other.mobile)).result;
            Assert.Equal(other.id, found.id);
            // The role is sent as the enum name. The returned member record's own id, not its
            // userId, is what delDocMember takes later.
            pptUser added = (await NetworkUtil.addDocMemberAsync(pptId, found.id, EUserRole.editor.ToString())).result;
            Assert.Equal(other.id, added.userId);
            // Membership is checked by listing the members on the server again, not by trusting
            // the returned record.
            Assert.Contains(other.id, (await NetworkUtil.getPPTMember(pptId)).result.Select(m => m.user.id));
            Assert.Null((await NetworkUtil.delDocMember(added.id)).error);
            Assert.DoesNotContain(other.id, (await NetworkUtil.getPPTMember(pptId)).result.Select(m => m.user.id));

            // 邀请链接挂在自己的成员记录上
            string myMemberId = CommonUtil.DocDic[pptId].userList.Single(u => u.userId == me.id).id;
            // The invite hangs on the caller's member record id, read from CommonUtil.DocDic,
            // which must already hold this document. The validity period is passed as the text "7
            // days".
            CXInvite invite = (await NetworkUtil.openInviteAsync(myMemberId, EUserRole.editor.ToString(), "7 days")).result;
            Assert.False(string.IsNullOrEmpty(invite.code));
            Assert.Equal(invite.code, (await NetworkUtil.getInviteDetail(myMemberId)).result.code);
            // Closing answers with the invite in status "disabled".
            Assert.Equal("disabled", (await NetworkUtil.closeInviteAsync(myMemberId)).result.status);
            pt.Close();
        }

        [Fact]
        public async Task SlideChat_AddReplyAndClose()
        {
            Server.NewUser();
            Presentation pt = await NetworkTests.UploadDeck("讨论");
            // PowerPoint slide collections start at 1, so this is the first slide's id.
            string slideId = PPTUtil.GetSlideIdByVerId(pt.Slides[1]);

            // A new discussion starts in status "opened".
            CXChat chat = (await NetworkUtil.addSlideChatAsync(slideId, "标题太长")).result;
            Assert.Equal("opened", chat.status);
            Assert.Equal("已改短", (await NetworkUtil.replyChatAsync("已改短", chat.id)).result.content);
            // Exactly one reply is expected after the single replyChatAsync.
            Assert.Single((await NetworkUtil.getReplyByIdAsync(chat.id)).result);

            // Closing is a status change passed as the enum name. The chat must then leave the
            // opened list and appear as the only entry of the closed list.
            Assert.Null((await NetworkUtil.changeSlideChatStatus(chat.id, ESlideChatStatus.closed.ToString())).error);
            Assert.Empty((await NetworkUtil.getSlideChatList(slideId, ESlideChatStatus.opened.ToString())).result);
            Assert.Equal(chat.id, (await NetworkUtil.getSlideChatList(slideId, ESlideChatStatus.closed.ToString())).result.Single().id);
            pt.Close();
        }

        [Fact]
        public async Task Like_AddedThenRemoved()
        {
            CXUser me = Server.NewUser();
            Presentation pt = await NetworkTests.UploadDeck("表态");
            string slideId = PPTUtil.GetSlideIdByVerId(pt.Slides[1]);

            // Removal later names the same slide and like value rather than the like's id.
            await NetworkUtil.addUserLikeAsync(slideId, ConstUtil.Good);
            CXLike like = (await NetworkUtil.getSlideLikeListAsync(slideId)).result.Single();
            Assert.Equal(ConstUtil.Good, like.like);
            // The like is recorded as created by the signed-in user.
            Assert.Equal(me.id, like.creatorId);
            Assert.Null((await NetworkUtil.delUserLikeAsync(slideId, ConstUtil.Good)).error);
            Assert.Empty((await NetworkUtil.getSlideLikeListAsync(slideId)).result);
            pt.Close();
        }

        [Fact]
        public async Task SlideStatusAndAssignment_ChangedOnServer()
        {
            CXUser me = Server.NewUser();
            Presentation pt = await NetworkTests.UploadDeck("状态");
            // Status and assignment calls take the branch id from the PPTBranchKey tag as well as
            // the slide id.
            string branchId = pt.Tags[ConstUtil.PPTBranchKey];
            string slideId = PPTUtil.GetSlideIdByVerId(pt.Slides[1]);

            await NetworkUtil.modifySlideStatus(branchId, slideId, ESlideStatus.doing.ToString());
            Assert.Equal("doing", (await NetworkUtil.getSlideDetail(slideId)).result.status);

            await NetworkUtil.assignSlideUser(branchId, slideId, me.id);
            Assert.Equal(me.id, (await NetworkUtil.getSlideDetail(slideId)).result.userId);
            await NetworkUtil.delSlideAssignUser(branchId, slideId);
            // After removing the assignee, userId reads back as null.
            Assert.Null((await NetworkUtil.getSlideDetail(slideId)).result.userId);

            // 指派菜单：文稿不在本地缓存时从云端取成员
            CommonUtil.DocDic.Remove(pt.Tags[ConstUtil.PPTKey]);
            // Both the document cache entry and the private static menu cache _teamworkerContent
            // are cleared, the latter by reflection. RefreshAssignUser then has to rebuild the
            // member menu from the server.
            typeof(CXRibbon).GetField("_teamworkerContent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The static flag is forced on only around the refresh and reset afterwards, so it
            // does not leak into other tests.
            CXRibbon._isValidDoc = true;
            await CXRibbon.RefreshAssignUser(pt.Tags[ConstUtil.PPTKey]);
            CXRibbon._isValidDoc = false;
            // GetContent is the dynamic-menu callback. Its XML must contain an item whose id is
            // "CX" followed by the signed-in user's id.
            Assert.Contains("id=\"CX" + me.id + "\"", (string)Job.Call(Job.Ribbon(), "GetContent", Job.Control(ConstUtil.MenuTeamworker, "teamworker")));

            // 设计器功能区（CXMenu）的状态按钮只改页面状态与状态菜单，不当作指派成员
            CXMenu menu = Globals.Ribbons.CXMenu;
            pt.Slides[1].Select();
            // The assignee label is saved before the click to show that the status button leaves
            // it unchanged.
            string assignLabel = menu.mnuTeamworker.Label;
            // The private click handler is invoked by name, with the button as sender and null
            // event arguments.
            Job.Call(menu, "tbYwc_Click", menu.tbYwc, null);
            Assert.Equal("已完成\n", menu.mnuStatus.Label);
            Assert.Equal(assignLabel, menu.mnuTeamworker.Label);
            // The server status can arrive after the click returns, so the test polls up to 50
            // times with 100 ms waits, about 5 seconds. The assertion below fails if "done" never
            // arrives.
            for (int i = 0; i < 50 && (await NetworkUtil.getSlideDetail(slideId)).result.status != ESlideStatus.done.ToString(); i++)
            {
                await Task.Delay(100);
            }
            Assert.Equal("done", (await NetworkUtil.getSlideDetail(slideId)).result.status);
            // Setting the status must not assign the slide to anyone.
            Assert.Null((await NetworkUtil.getSlideDetail(slideId)).result.userId);
            pt.Close();
        }

        [Fact]
        public async Task Notices_ListedReadAndDeleted()
        {
            CXUser invitee = Server.NewUser();
            // Owner is created last and so is signed in while uploading and adding the member; the
            // notice then names owner as creator.
            CXUser owner = Server.NewUser();
            Presentation pt = await NetworkTests.UploadDeck("通知");
            string pptId = pt.Tags[ConstUtil.PPTKey];
            await NetworkUtil.addDocMemberAsync(pptId, invitee.id, EUserRole.editor.ToString());

            SignInAs(invitee);
            // The unread filter is passed as a ready-made query fragment starting with "&". Single
            // requires the membership notice to be the only unread important one for this
            // document.
            CXNotice notice = (await NetworkUtil.getUserNoticeAsync(0, "&status=unread", "important", pptId)).result.Single();
            Assert.Equal(owner.id, notice.creator.id);
            Assert.Equal(ENoticeStatus.read.ToString(), (await NetworkUtil.setNoticeStatusAsync(notice.id, ENoticeStatus.read.ToString())).result.status);
            // Marking it read empties the unread query, but the notice still exists until
            // delNoticeAsync; an empty filter then shows it gone.
            Assert.Empty((await NetworkUtil.getUserNoticeAsync(0, "&status=unread", "important", pptId)).result);
            await NetworkUtil.delNoticeAsync(notice.id);
            Assert.Empty((await NetworkUtil.getUserNoticeAsync(0, "", "important", pptId)).result);
            pt.Close();
        }

        [Fact]
        public async Task ReviewLink_AddedListedAndRefreshed()
        {
            Server.NewUser();
            Presentation pt = await NetworkTests.UploadDeck("审阅");
            string docId = pt.Tags[ConstUtil.PPTKey];

            // The reviewer is added under a display name, and the new link reports itself valid.
            CXReview reviewer = (await NetworkUtil.addDocReviewerAsync(docId, "王老师")).result;
            Assert.True(reviewer.isValidLink);
            Assert.Equal(reviewer.id, (await NetworkUtil.getDocReviewerListAsync(docId)).result.Single().id);
            // Refreshing keeps the reviewer id but issues a different token.
            Assert.NotEqual(reviewer.token, (await NetworkUtil.refreshDocReviewerAsync(reviewer.id)).result.token);
            pt.Close();
        }

        [Fact]
        public async Task Share_OpenedThenClosed()
        {
            Server.NewUser();
            Presentation pt = await NetworkTests.UploadDeck("分享");
            string docId = pt.Tags[ConstUtil.PPTKey];
            // A freshly uploaded deck is not shared.
            Assert.False(await PPTUtil.CheckDocSharedStatus());

            // ucDocShare 开启分享；CXRibbon.SetShare 此后按 defaultShareId 打开 ucShareSet：更新分享、关闭分享
            string shareId = (await NetworkUtil.openShareAsync(docId)).result.id;
            // setShareAsync with "yes" switches sharing on. From then on, the document's
            // defaultShareId is the share just opened.
            Assert.Equal(docId, (await NetworkUtil.setShareAsync(docId, "yes")).result.id);
            Assert.True(await PPTUtil.CheckDocSharedStatus());
            Assert.Equal(shareId, (await NetworkUtil.getDocDetail(docId)).result.defaultShareId);
            // The release update is given the share id and the branch's updatedAt read just
            // before.
            DateTime updatedAt = (await NetworkUtil.getBranchDetail(pt.Tags[ConstUtil.PPTBranchKey])).result.updatedAt;
            Assert.Equal(docId, (await NetworkUtil.updateReleaseAsync(shareId, updatedAt)).result.id);
            // "no" switches sharing off again, and the shared check turns false.
            Assert.Equal(docId, (await NetworkUtil.setShareAsync(docId, "no")).result.id);
            Assert.False(await PPTUtil.CheckDocSharedStatus()); // 关闭后分享按钮重新打开 DocShareForm
            pt.Close();
        }

        [Fact]
        public async Task AIGenPPT_GeneratesDeckOnTopic()
        {
            Server.NewUser();
            // ucGenPPT：按主题生成大纲，再按大纲生成、下载；逐页插入在 WPF 控件 ucGenPPT 里，此处只打开下载的文稿
            string outline = (await NetworkUtil.AIGenOutlineAsync("general", "topic", "城市交通", "classicalGray")).result.outline;
            GenDocSlides gen = (await NetworkUtil.AIGenPPTAsync("general", "outline", outline, "classicalGray")).result;
            // A GUID name in the temp folder keeps repeated runs from colliding.
            string file = Path.Combine(CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".pptx");
            Assert.True(await NetworkTool.DownloadFileAsync(gen.path, file));
            // Presentations.Open arguments are ReadOnly true, Untitled false, WithWindow false:
            // the deck opens read-only without a window.
            Presentation deck = StartTests.Started.Value.Presentations.Open(file, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
            // One slide per outline line is expected. For example, an outline of five lines split
            // on '\n' must give five slides.
            Assert.Equal(outline.Split('\n').Length, deck.Slides.Count);
            Assert.Contains("城市交通", Text(deck.Slides[1]));
            deck.Close();
        }
    }
}

/*
 * Builds the ribbon's assignee drop-down as customUI menu XML and keeps the shared static fields
 * that the ribbon callbacks read up to date: label, tips, image, enabled flags, avatar and name
 * dictionaries, and the menu content string. RefreshAssignUser picks the path. A document already
 * held in CommonUtil.DocDic is handled by createLocalTeamMenu, which reads the cached user and
 * slide lists. Any other document goes to createTeamMenu, which fetches members from the network,
 * may merge in team members, prepares avatar files and then builds the menu. Both paths call
 * RefreshControl so the ribbon re-queries its callbacks.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using CaldaVel.Entity;
using CaldaVel.Properties;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using CaldaVel.View.Login;
using Microsoft.Office.Core;
using Microsoft.Win32;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Thread = System.Threading.Thread;
using Timer = System.Threading.Timer;

namespace CaldaVel
{
    public partial class CXRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// Builds the menu from cached data only, with no network calls. It returns false when
        /// nobody is logged in or no document id can be resolved, and true otherwise, including
        /// after a caught exception.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> createLocalTeamMenu(string pptid)
        {
            if (NetworkUtil.CurrentUser == null)
                return false;
            try
            {
                // A caller may pass an empty id, so the id falls back to the active presentation's
                // tag. That tag may also be empty, which the check below handles.
                if (string.IsNullOrEmpty(pptid))
                {
                    pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                }
                // 动态构建 XML 字符串
                StringBuilder xmlBuilder = new StringBuilder();
                // The customUI namespace must be on the root menu element for the ribbon to accept
                // the dynamic menu content.
                xmlBuilder.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");

                // SlideRange is 1-based in COM, so index 1 is the first selected slide. Its
                // derived id is matched against the cached slide records further down.
                PowerPoint.Slide currentSlide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                var slideId = PPTUtil.GetSlideIdByVerId(currentSlide);
                // With no document id, the control is reset to the unassigned state and disabled
                // while invite stays enabled. _teamworkerContent is not rebuilt on this path, so
                // the previous menu string remains.
                if (string.IsNullOrEmpty(pptid))
                {
                    _teamworkerImage = Resources.assign;
                    _teamworkerUserId = null;
                    _teamworkerLabel = "未指派\n";
                    _teamworkerSuperTip = "";
                    _teamworkerScreenTip = "未指派";
                    _teamworkerEnabled = false;
                    RefreshControl(ConstUtil.MenuTeamworker);

                    _inviteEnabled = true;
                    RefreshControl(ConstUtil.InviteButton);
                    return false;
                }

                // The cancel-assign entry shares the click handler with the user entries; only its
                // id sets it apart.
                xmlBuilder.Append($"<button id=\"{ConstUtil.CancelAssign}\" label=\"取消指派\" onAction=\"tbAssignUser_Click\" getImage=\"GetAvatar\" />");
                // RefreshAssignUser only calls this method once it has confirmed the key exists in
                // DocDic.
                var slideCollection = CommonUtil.DocDic[pptid];
                if (slideCollection != null)
                {
                    _inviteEnabled = true;
                    RefreshControl(ConstUtil.InviteButton);
                    _teamworkerEnabled = true;
                    foreach (var user in slideCollection.userList)
                    {
                        // Escaping keeps names containing quotes, '<' or '&' from breaking the XML
                        // attribute they are placed in.
                        var userName = SecurityElement.Escape(user.name);
                        // The id is "CX" followed by the userId, for example user 42 gives "CX42".
                        // This is the same format createTeamMenu uses as the key in
                        // _teamworkerAvatarDic.
                        xmlBuilder.Append($"<button id=\"CX{user.userId}\" label=\"{userName}\" onAction=\"tbAssignUser_Click\" getImage=\"GetAvatar\" tag=\"{userName}\"/>");
                    }
                    xmlBuilder.Append("<menuSeparator id=\"separator\"/>");
                    xmlBuilder.Append("<button id=\"CXAddMember\" label=\"文稿成员\" onAction=\"tbAddMember_Click\" getImage=\"GetImage\" getEnabled=\"GetEnabled\" tag =\"addMember\"/>");
                    // The menu content is only replaced inside this branch. When the collection is
                    // null, the previously built menu is kept.
                    xmlBuilder.Append("</menu>");
                    // 获取最终的菜单XML字符串
                    _teamworkerContent = xmlBuilder.ToString();
                    // If the current slide has no record, or its userId is not in the cached user
                    // list, the label, tips and image keep whatever values they already had.
                    var slideItem = slideCollection.SlideList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();
                    if (slideItem != null)
                    {
                        var assignUser = CommonUtil.DocDic[pptid].userList.Where(p => p.userId.Equals(slideItem.userId)).FirstOrDefault();
                        if (assignUser != null)
                        {
                            _teamworkerLabel = "已指派\n";
                            _teamworkerSuperTip = assignUser.name + "\n";
                            _teamworkerScreenTip = "已指派";
                            _teamworkerImage = new Bitmap(assignUser.avatar);
                            RefreshAssUser(assignUser.name);
                        }
                    }
                }
                else
                {
                    // A null cached collection is shown as unassigned and disabled.
                    _inviteEnabled = true;
                    RefreshControl(ConstUtil.InviteButton);

                    _teamworkerEnabled = false;
                    _teamworkerLabel = "未指派\n";
                    _teamworkerSuperTip = "";
                    _teamworkerScreenTip = "未指派";
                    _teamworkerImage = Resources.assign;
                }
                // Called on every non-returning path so the ribbon re-reads the label, image and
                // enabled state set above.
                RefreshControl(ConstUtil.MenuTeamworker);
            }
            catch (Exception ex)
            {

            }

            return true;
        }

        /// <summary>
        /// This is the network-backed counterpart of createLocalTeamMenu. It additionally requires
        /// _isValidDoc and returns false without touching any state when that flag is not set.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> createTeamMenu(string pptid)
        {
            string spaceType = null;
            if (NetworkUtil.CurrentUser == null)
                return false;
            if (!_isValidDoc)
                return false;
            try
            {
                    // With no id passed, both the id and the space type come from the presentation
                    // tags. With an id passed, the space type comes from the cloud document
                    // detail, and the null-conditionals give null if the request or its result is
                    // missing.
                    if (string.IsNullOrEmpty(pptid))
                    {
                        pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                        spaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
                    }
                    else
                    {
                        // 未缓存的文稿：空间类型取云端的文稿详情
                        spaceType = (await NetworkUtil.getDocDetail(pptid))?.result?.spaceType;
                    }
                    // 动态构建 XML 字符串
                    StringBuilder xmlBuilder = new StringBuilder();
                    xmlBuilder.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");

                    if (string.IsNullOrEmpty(pptid))
                    {
                        _teamworkerImage = Resources.assign;
                        _teamworkerUserId = null;
                        _teamworkerLabel = "未指派\n";
                        _teamworkerSuperTip = "";
                        _teamworkerScreenTip = "未指派";
                        _teamworkerEnabled = false;
                        RefreshControl(ConstUtil.MenuTeamworker);

                        _inviteEnabled = true;
                        RefreshControl(ConstUtil.InviteButton);
                        return false;
                    }
   
                        xmlBuilder.Append($"<button id=\"{ConstUtil.CancelAssign}\" label=\"取消指派\" onAction=\"tbAssignUser_Click\" getImage=\"GetAvatar\" />");
                        // The member list from this request is the base set that team members are
                        // merged into below.
                        var response = await NetworkUtil.getPPTMember(pptid);
                        if (response != null&&response.result!=null)
                        {
                        _inviteEnabled = true;
                        RefreshControl(ConstUtil.InviteButton);
                        _teamworkerEnabled = true;
                        var pptMembers = response.result.ToList();
                            // The document detail is fetched again here so its isPublic flag can
                            // be checked. Only public documents in a team space have every team
                            // member from getTeamMembersAsync(0) merged into the list.
                            if (spaceType.Equals(ESpaceType.team.ToString()))
                            {
                                var resSpaceDetail = await NetworkUtil.getDocDetail(pptid);
                                if (resSpaceDetail.result.spaceType.Equals(ESpaceType.team.ToString()) && resSpaceDetail.result.isPublic)
                                {
                                    var resSpaceMember = await NetworkUtil.getTeamMembersAsync(0);
                                    if (resSpaceMember != null && resSpaceMember.result != null)
                                    {
                                        foreach (var teamMember in resSpaceMember.result)
                                        {
                                            // Members already present are matched by userId, so
                                            // merging adds no duplicates.
                                            if (pptMembers.Where(p => p.userId.Equals(teamMember.userId)).FirstOrDefault() == null)
                                            {
                                                var pptUser = new pptUser();                                          
                                                pptUser.userId = teamMember.userId;
                                                pptUser.user = teamMember;
                                                // Guid format "N" gives 32 hex digits with no
                                                // hyphens, so each avatar gets its own temp file.
                                                var destPath = string.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg"); ;
                                                bool isSuccess = false;
                                                if (string.IsNullOrEmpty(teamMember.avatar))
                                                {
                                                    // A member with no avatar URL gets a generated
                                                    // placeholder drawn from the first character of
                                                    // their name on light gray.
                                                    GraphicsUtil.CreateAvatar(destPath, teamMember.name.Substring(0, 1), Color.LightGray);
                                                    isSuccess = true;
                                                }
                                                else
                                                {
                                                    isSuccess = await NetworkTool.DownloadFileAsync(teamMember.avatar, destPath);
                                                }
                                                // A failed download leaves avatar unset, but the
                                                // member is still added to the menu.
                                                if (isSuccess)
                                                {
                                                    pptUser.avatar = destPath;
                                                }
                                                pptMembers.Add(pptUser);
                                            }
                                        }
                                    }
                                }
                            }                             
                            // Every member, merged ones included, gets a fresh avatar file for the
                            // ribbon image. When user details are missing, isSuccess stays false.
                            foreach (var pptUser in pptMembers)
                            {                      
                                string destPath = CommonUtil.TempPath + $"{Guid.NewGuid().ToString("N") + ".jpg"}";
                                bool isSuccess = false;
                                if (pptUser.user != null)
                                {
                                    if (pptUser.user.avatar == null)
                                    {
                                        GraphicsUtil.CreateAvatar(destPath, pptUser.user.name.Substring(0, 1), Color.LightGray);
                                        isSuccess = true;
                                    }
                                    else
                                    {
                                        isSuccess = await NetworkTool.DownloadFileAsync(pptUser.user.avatar, destPath);
                                    }
                                }                           
                                // This key matches the button id built below, which lets GetAvatar
                                // resolve each menu entry's image.
                                var avatarKey = "CX" + pptUser.userId.ToString();
                                if (isSuccess)
                                {
                                    // The downloaded or generated JPEG is loaded, decorated with a
                                    // badge and saved as a new PNG. The dictionary then points to
                                    // that PNG.
                                    Image image = Image.FromFile(destPath);
                                    destPath = CommonUtil.TempPath + $"{Guid.NewGuid().ToString("N") + ".png"}";
                                    // The member's own type decides the badge when either the
                                    // current document or this document is in a user space.
                                    // Otherwise every member receives the ConstUtil.Personal
                                    // badge.
                                    if (NetworkUtil.CurrentUser.curDocSpaceType.Equals(ESpaceType.user.ToString()) || spaceType.Equals(ESpaceType.user.ToString()))
                                    {
                                        image = GraphicsUtil.AddAvatarPro(image, pptUser.user.type);
                                    }
                                    else
                                    {
                                        image = GraphicsUtil.AddAvatarPro(image, ConstUtil.Personal);
                                    }
                                    image.Save(destPath);
                                    // Existing keys are overwritten so that a later refresh
                                    // replaces an avatar path recorded earlier.
                                    if (!_teamworkerAvatarDic.ContainsKey(avatarKey))
                                    {
                                        _teamworkerAvatarDic.Add(avatarKey, destPath);
                                    }
                                    else
                                    {
                                        _teamworkerAvatarDic[avatarKey] = destPath;
                                    }
                                }
                                else
                                {
                                    // On failure a null entry is recorded only when the key is
                                    // new, so an avatar path from an earlier refresh survives.
                                    if (!_teamworkerAvatarDic.ContainsKey(avatarKey))
                                    {
                                       _teamworkerAvatarDic.Add(avatarKey, null);
                                    }
                                }                                                  
                                // The display name is stored or replaced only when user details
                                // exist. Entries with no details leave the name dictionary
                                // unchanged.
                                if (!_teamworkerNameDic.ContainsKey(pptUser.userId.ToString())&&pptUser.user!=null)
                                {
                                    _teamworkerNameDic.Add(pptUser.userId.ToString(), pptUser.user.name);
                                }
                                else if(pptUser!=null&&pptUser.user!=null)
                                {
                                    _teamworkerNameDic[pptUser.userId.ToString()] = pptUser.user.name;
                                }
                                // Members without user details get an empty label and tag in the
                                // menu.
                                var userName = pptUser.user == null ? "" : SecurityElement.Escape(pptUser.user.name);
                                xmlBuilder.Append($"<button id=\"CX{pptUser.userId}\" label=\"{userName}\" onAction=\"tbAssignUser_Click\" getImage=\"GetAvatar\" tag=\"{userName}\"/>");
                        }
                        xmlBuilder.Append("<menuSeparator id=\"separator\"/>");
                        xmlBuilder.Append("<button id=\"CXAddMember\" label=\"文稿成员\" onAction=\"tbAddMember_Click\" getImage=\"GetImage\" getEnabled=\"GetEnabled\" tag =\"addMember\"/>");
                        xmlBuilder.Append("</menu>");
                        // 获取最终的菜单XML字符串
                        _teamworkerContent = xmlBuilder.ToString();
                    }
                    else
                    {
                        // With no member response, the control shows as unassigned and is
                        // disabled.
                        _inviteEnabled = true;
                        RefreshControl(ConstUtil.InviteButton);

                        _teamworkerEnabled = false;
                        _teamworkerLabel = "未指派\n";
                        _teamworkerSuperTip = "";
                        _teamworkerScreenTip = "未指派";
                        _teamworkerImage = Resources.assign;
                    }
                    // Refreshing here makes the ribbon pick up the new content or the unassigned
                    // state.
                    RefreshControl(ConstUtil.MenuTeamworker);
                }
            catch (Exception ex)
            {

            }

            // True is also returned after a caught exception, so callers cannot use the result to
            // tell whether the menu was rebuilt.
            return true;
        }

        /// <summary>
        /// 刷新指派人下拉菜单：文稿已缓存时用本地成员，否则从云端获取成员
        /// </summary>
        /// <param name="pptid">文稿Id，为空时取当前文稿</param>
        public static async System.Threading.Tasks.Task<bool> RefreshAssignUser(string pptid = "")
        {
            // The id used only for the cache lookup falls back to the active presentation's tag.
            var docId = string.IsNullOrEmpty(pptid) ? PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey] : pptid;
            if (!string.IsNullOrEmpty(docId) && CommonUtil.DocDic.ContainsKey(docId))
            {
                return await createLocalTeamMenu(docId);
            }

            // The original pptid is passed on, not docId. When it is empty, createTeamMenu reads
            // the space type from the presentation tags instead of fetching the document detail.
            return await createTeamMenu(pptid);
        }
    }


}

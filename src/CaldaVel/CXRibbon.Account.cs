using CaldaVel.Entity;
using CaldaVel.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Threading;
using CaldaVel.View.CXMessage;
using Microsoft.Office.Tools;
using CaldaVel.View;
using System.Resources;
using System.Threading;
using CaldaVel.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NLog;
using Application = Microsoft.Office.Interop.PowerPoint.Application;

namespace CaldaVel
{
    public partial class CXRibbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        private async Task<bool> MonitorNotice()
        {
            await ConnectWS();
            // Handlers are attached after ConnectWS. Each connect sends "init" with the user's
            // token, which the server answers with "inited" or "initError".
            socket.OnConnected += async (sender, e) =>
            {
                await socket.EmitAsync("init", "user", NetworkUtil.CurrentUser.token);
            };

            // 定义一个自定义事件处理程序
            socket.On("internalError", response =>
            {
                Console.WriteLine(response);
            });
            
            socket.On("inited", response =>
            {
                Console.WriteLine(response);
            });
            
            socket.On("initError", response =>
            {
                Console.WriteLine(response);
                var result = response.GetValue<string>();
            });

            socket.On("notice", response =>
            {
                Console.WriteLine(response);
                try
                {
                    // The payload is read as an array and only the first notice is used. An empty
                    // or malformed payload throws and is ignored.
                    CXNotice[] vals = System.Text.Json.JsonSerializer.Deserialize<CXNotice[]>(response.ToString());
                    RefreshNotice(vals[0]);
                }
                catch (Exception) { }
            });

            socket.On("currentUserUpdated", response =>
            {
                try
                {
                    UserUtil.UpdateUserStatus();
                }
                catch (Exception)
                {
                    
                }
            });
            return true;
        }

        private async void InitColla()
        {
            string branchId = null;
            string pptId = null;
            try
            {
                if (NetworkUtil.CurrentUser == null)
                {
                    return;
                }
                // The label falls back to plain text without a count whenever the document is
                // invalid or the request fails.
                _collaLabel = CommonUtil.ResourceDict["key3"].ToString()+"\n";
                if (!_isValidDoc)
                {
                    // The early returns skip RefreshControl at the end, so this default label is
                    // only pushed once a later call gets through.
                    return;
                }

                branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
                pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                if (!string.IsNullOrEmpty(branchId))
                {
                    // Calls getBranchSlides with offset-like arguments 0 and 100. The label's
                    // count comes from CommonUtil.CollaCnt, not from this response.
                    var response = await NetworkUtil.getBranchSlides(pptId, branchId, 0, 100);
                    if (response != null && response.result != null)
                    {
                       
                        if (CommonUtil.CollaCnt > 0)
                        {
                            _collaLabel = CommonUtil.ResourceDict["key3"].ToString()+"("+ CommonUtil.CollaCnt.ToString()+")\n";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            RefreshControl(ConstUtil.CollaButton);
        }

        private async void CheckVersion()
        {
            var needUpdate = await CommonUtil.NeedUpdate(true);
            if (needUpdate)
            {
                var localFile = string.Format("{0}\\{1}", Path.GetTempPath(), ThisAddIn.UpdateInfo.latestVersionFile);
                if (File.Exists(localFile))
                {
                    long curLen = new FileInfo(localFile).Length, lastLen = -1;
                    // 安装包仍在下载时稍候再看；不再变大（下载中断或损坏）时不再等待
                    while (curLen != ThisAddIn.UpdateInfo.latestVersionFileSize && curLen != lastLen)
                    {
                        await Task.Delay(3000);
                        lastLen = curLen;
                        curLen = new FileInfo(localFile).Length;
                    }

                    // Only a file of exactly the expected size is extracted over the add-in
                    // folder. If the file stops at 3 MB while 5 MB is expected, nothing is
                    // extracted.
                    if (curLen == ThisAddIn.UpdateInfo.latestVersionFileSize)
                    {
                        ZipUtil.UnZip(localFile, AppDomain.CurrentDomain.BaseDirectory);
                    }
                }
            }
        }

        /// <summary>
        /// The first successful call builds the space menu XML once into _myCXContent and
        /// _originalCXCont. Later calls only pick the image, label and tips to show.
        /// </summary>
        private async Task<bool> InitMyCXMenu()
        {
            string latestSpaceId = Settings.Default.SpaceId;
            Image image = null;
            string pptId = "";
            string spaceId = "";
            string spaceType = "";
            string logOut = "退出";
            string logoutSession = "注销登录状态";
            string account = "账号与安全";
            string checkAccount = "查看我的账号";
            try
            {
                logOut = CommonUtil.ResourceDict["key282"].ToString();
                logoutSession = CommonUtil.ResourceDict["key283"].ToString();
                account = CommonUtil.ResourceDict["key281"].ToString();
                checkAccount = CommonUtil.ResourceDict["key284"].ToString();
                await IsValidDoc();
                if (_isValidDoc)
                {
                    pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                    spaceId = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceId];
                    spaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
                }

                _myCXEnabled = true;
                // A null response returns without setting _myCXContent, so the next call tries to
                // build the menu again.
                if (string.IsNullOrEmpty(_myCXContent))
                {
                    if (string.IsNullOrEmpty(pptId) || _isValidDoc)
                    {
                        // The menu is disabled while the active document's space is already the
                        // current space.
                        if (NetworkUtil.CurrentUser.curSpaceId != null && spaceId.Equals(NetworkUtil.CurrentUser.curSpaceId))
                        {
                            _myCXEnabled = false;
                        }
                    }
                    else
                    {
                        _myCXEnabled = false;
                    }

                    invitedList.Clear();
                    var sb = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                    var response = await NetworkUtil.getUserSpaces();
                    if (response == null || response.result == null)
                    {
                        return true;
                    }

                    _spaceDic.Clear();
                    if (response.result.Length > 1)
                    {
                        foreach (var pptUser in response.result)
                        {
                            // A fresh file name is used for every avatar, so earlier files stay in
                            // the temp folder instead of being overwritten.
                            var avatar = string.Format("{0}{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                            bool downSuccess = false;
                            if (pptUser != null)
                            {
                                if (pptUser.memberAvatar != null)
                                {
                                    downSuccess = await NetworkTool.DownloadFileAsync(pptUser.memberAvatar, avatar);
                                }
                                else
                                {
                                    // With no avatar URL, a light gray avatar is drawn from the
                                    // first char of memberName, which must not be empty.
                                    GraphicsUtil.CreateAvatar(avatar, pptUser.memberName.Substring(0, 1), Color.LightGray);
                                    downSuccess = true;
                                }
                            }

                            if (pptUser.memberStatus.Equals(ETeamMemberStatus.invited.ToString()))
                            {
                                invitedList.Add(pptUser);
                            }

                            // The space id is the button id in the menu XML and the key into
                            // _spaceDic and _teamworkerAvatarDic.
                            var spaceKey = pptUser.id;
                            if (!_spaceDic.ContainsKey(spaceKey))
                            {
                                _spaceDic.Add(spaceKey, pptUser);
                            }

                            // A failed download still adds the key, with a null path, so later
                            // lookups find it.
                            if (downSuccess)
                            {
                                image = Image.FromFile(avatar);
                                avatar = string.Format("{0}{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".png");
                                if (pptUser.type.Equals(ESpaceType.user.ToString()))
                                {
                                    image = GraphicsUtil.AddAvatarPro(image, NetworkUtil.CurrentUser.type);
                                }
                                else
                                {
                                    image = GraphicsUtil.AddAvatarPro(image, ConstUtil.Personal);
                                }

                                image.Save(avatar);
                                if (!_teamworkerAvatarDic.ContainsKey(spaceKey))
                                {
                                    _teamworkerAvatarDic.Add(spaceKey, avatar);
                                }
                                else
                                {
                                    _teamworkerAvatarDic[spaceKey] = avatar;
                                }
                            }
                            else if (!_teamworkerAvatarDic.ContainsKey(spaceKey))
                            {
                                _teamworkerAvatarDic.Add(spaceKey, null);
                            }

                            // A saved space id that is no longer in the list is dropped, and the
                            // space marked selected by the server is used instead.
                            if (!string.IsNullOrEmpty(latestSpaceId))
                            {
                                if (response.result.Where(p => p.id.Equals(latestSpaceId)).FirstOrDefault() == null)
                                {
                                    latestSpaceId = null;
                                }
                            }

                            if (string.IsNullOrEmpty(latestSpaceId) && pptUser.selected)
                            {
                                _myCXImage = image;
                                _myCXSupertip = pptUser.name;
                                if (pptUser.type.Equals(ESpaceType.user.ToString()))
                                {
                                    _myCXLabel = "个人";
                                    _myCXScreentip = "个人";
                                    NetworkUtil.CurrentUser.curSpaceType = ESpaceType.user.ToString();
                                }
                                else
                                {
                                    _myCXLabel = "团队";
                                    _myCXScreentip = "团队";
                                    NetworkUtil.CurrentUser.curSpaceType = ESpaceType.team.ToString();
                                }

                                _myCXSpaceId = pptUser.id;
                                NetworkUtil.CurrentUser.curSpaceId = pptUser.id;
                                NetworkUtil.CurrentUser.curSpaceType = pptUser.type;
                                Settings.Default.SpaceId = pptUser.id;
                                Settings.Default.SpaceType = NetworkUtil.CurrentUser.curSpaceType;
                                // Only the server-selected fallback is written to settings. A
                                // space restored from settings is not saved again.
                                Settings.Default.Save();
                            }
                            else if (latestSpaceId != null && latestSpaceId.Equals(pptUser.id))
                            {
                                _myCXImage = image;
                                _myCXSupertip = pptUser.name;
                                _myCXSpaceId = pptUser.id;
                                NetworkUtil.CurrentUser.curSpaceId = pptUser.id;
                                if (pptUser.type.Equals(ESpaceType.user.ToString()))
                                {
                                    _myCXLabel = "个人";
                                    _myCXScreentip = "个人";
                                    NetworkUtil.CurrentUser.curSpaceType = ESpaceType.user.ToString();
                                }
                                else
                                {
                                    _myCXLabel = "团队";
                                    _myCXScreentip = "团队";
                                    NetworkUtil.CurrentUser.curSpaceType = ESpaceType.team.ToString();
                                }
                            }

                            string spaceTip;
                            if (pptUser.type.Equals(ESpaceType.user.ToString()))
                            {
                                spaceTip = "个人";
                            }
                            else
                            {
                                spaceTip = "团队";
                            }

                            string spaceLabel;
                            if (pptUser.type.Equals(ESpaceType.user.ToString()))
                            {
                                // "&" becomes a space and the rest is XML-escaped, so names cannot
                                // break the label, supertip or tag attributes.
                                spaceLabel = pptUser.name.Replace("&", " ");
                            }
                            else
                            {
                                spaceLabel = pptUser.memberName.Replace("&", " ") + " - " + pptUser.name.Replace("&", " ");
                            }

                            spaceLabel = SecurityElement.Escape(spaceLabel);
                            sb.Append("<button id=\"" + spaceKey + "\" label=\"" + spaceLabel + "\" screentip=\"" + spaceTip + "\"\r\n                                     onAction=\"tbSpace_Click\"  supertip=\"" + spaceLabel + "\" getImage=\"GetAvatar\" tag=\"" + spaceLabel + "\"/>");
                        }

                        // If the active document belongs to another space, the button shows that
                        // space instead of the current one.
                        if (!string.IsNullOrEmpty(spaceId) && !spaceId.Equals(NetworkUtil.CurrentUser.curSpaceId))
                        {
                            if (spaceType.Equals(ESpaceType.user.ToString()))
                            {
                                _myCXScreentip = "个人";
                                _myCXLabel = "个人";
                            }
                            else
                            {
                                _myCXScreentip = "团队";
                                _myCXLabel = "团队";
                            }

                            image = Image.FromFile(_teamworkerAvatarDic[spaceId]);
                            _myCXImage = image;
                            _myCXSupertip = "";
                            if (_spaceDic.ContainsKey(spaceId))
                            {
                                _myCXSupertip = _spaceDic[spaceId].name;
                            }
                        }
                    }
                    else
                    {
                        // With one space or none, no buttons are built. The bundled avatar is
                        // shown and the current user is registered as its own space.
                        var avatar = CommonUtil.GetAppPath() + "\\Resources\\avatar.jpg";
                        image = Image.FromFile(avatar);
                        _myCXImage = image;
                        _myCXScreentip = "个人";
                        _myCXLabel = "个人";
                        _myCXSupertip = "我的云稿";
                        var curId = NetworkUtil.CurrentUser.id;
                        _spaceDic.Add(curId, NetworkUtil.CurrentUser);
                        _teamworkerAvatarDic.Add(curId, avatar);
                        NetworkUtil.CurrentUser.curSpaceId = NetworkUtil.CurrentUser.id;
                        NetworkUtil.CurrentUser.curSpaceType = ESpaceType.user.ToString();
                    }

                    // The separator only goes in when space buttons were added above it.
                    if (response.result.Length > 1)
                    {
                        sb.Append("<menuSeparator id=\"separator\"/>");
                    }

                    sb.Append("<button id='btnPersonCenter' label='" + account + "' screentip='" + account + "' supertip='" + checkAccount + "' onAction='btnPersonCenter_Click' getImage='GetImage' getEnabled='GetEnabled' tag ='personCenter'/>");
                    sb.Append("<button id='btnLogout' label='" + logOut + "' screentip='" + logOut + "' supertip='" + logoutSession + "' onAction='btnLogout_Click' getImage='GetImage' tag='logout'/>");
                    sb.Append("</menu>");
                    _myCXContent = sb.ToString();
                    _originalCXCont = _myCXContent;
                    _myCXVisible = true;
                    RefreshControl(ConstUtil.MenuMyCX);
                    return true;
                }

                // Without a valid document, or with one in the current space type, the button
                // shows the current space. Otherwise it shows the document's space and is
                // disabled.
                if (string.IsNullOrEmpty(_originalCXCont) || !_isValidDoc || string.IsNullOrEmpty(spaceType) ||
                    spaceType.Equals(NetworkUtil.CurrentUser.curSpaceType))
                {
                    _myCXContent = _originalCXCont;
                    spaceId = NetworkUtil.CurrentUser.curSpaceId;
                    spaceType = NetworkUtil.CurrentUser.curSpaceType;
                    image = Image.FromFile(_teamworkerAvatarDic[spaceId]);
                    _myCXImage = image;
                    if (spaceType.Equals(ESpaceType.user.ToString()))
                    {
                        _myCXScreentip = "个人";
                        _myCXLabel = "个人";
                    }
                    else
                    {
                        _myCXScreentip = "团队";
                        _myCXLabel = "团队";
                    }

                    _myCXSupertip = "";
                    if (_spaceDic.ContainsKey(spaceId))
                    {
                        _myCXSupertip = _spaceDic[spaceId].memberName + "(" + _spaceDic[spaceId].name + ")";
                    }
                }
                else
                {
                    _myCXEnabled = false;
                    // Falls back to the user's own id when the document's space has no avatar
                    // entry. If that is missing too, the display is left unchanged.
                    if (!_teamworkerAvatarDic.ContainsKey(spaceId))
                    {
                        spaceId = NetworkUtil.CurrentUser.id;
                    }

                    if (_teamworkerAvatarDic.ContainsKey(spaceId))
                    {
                        image = Image.FromFile(_teamworkerAvatarDic[spaceId]);
                        _myCXImage = image;
                        if (spaceType.Equals(ESpaceType.user.ToString()))
                        {
                            _myCXScreentip = "个人";
                            _myCXLabel = "个人";
                        }
                        else
                        {
                            _myCXScreentip = "团队";
                            _myCXLabel = "团队";
                        }

                        _myCXSupertip = "";
                        if (_spaceDic.ContainsKey(spaceId))
                        {
                            _myCXSupertip = _spaceDic[spaceId].name;
                        }
                    }
                }

                RefreshControl(ConstUtil.MenuMyCX);
            }
            catch (Exception e)
            {
                log.Error("InitMyCXMenu", e);
            }

            return true;
        }

        private void ShowSpaceMessage(List<CXUser> list)
        {
            DialogResult result = DialogResult.No;
            if (list.Count > 0)
            {
                // The dialog must run on the dispatcher thread. The result is captured from the
                // Invoke so it can be checked after.
                if (Dispatcher.CheckAccess())
                {
                    var spaceMessage = new CXSpaceMessage(list[0]);
                    result = spaceMessage.ShowDialog(PPTApp.Instance);
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        var spaceMessage = new CXSpaceMessage(list[0]);
                        result = spaceMessage.ShowDialog(PPTApp.Instance);
                    },DispatcherPriority.DataBind);
                }

                // Only the first invitation is offered per call. Accepting clears the whole list,
                // and declining keeps it for the next call.
                if (result == DialogResult.OK)
                {
                    var pptUser = invitedList[0];
                    invitedList.Clear();
                    SwitchSpace(pptUser.name.Replace("&", " "), pptUser.id);
                }
            }
        }

        private async Task<bool> FillUser()
        {   
            string accountInfo = Settings.Default.accountInfo;
            if (accountInfo != null && accountInfo.Length > 0)
            {
                // The saved account info is stored encrypted and must be decrypted before
                // NetworkUtil.InitUser reads it.
                accountInfo = EncrypUtil.DecryptForUser(accountInfo);
                await NetworkUtil.InitUser(accountInfo);
                LoadUserInfo();
                // IsValidDoc runs first because InitMyCXMenu reads _isValidDoc.
                await IsValidDoc();
                await InitMyCXMenu();
            }

            return true;
        }

        private void LoadUserInfo()
        {
            var name = "";
            try
            {
                // A null CurrentUser throws here, and _myCXVisible keeps its previous value.
                name = NetworkUtil.CurrentUser.name;
                _myCXVisible = true;
            }
            catch (Exception)
            {
            }
        }

        private void CustomChatPane_SlideSelectionChanged(SlideRange slideRange)
        {
            // EnableEvent is false while slides upload, so selection changes during an upload
            // leave the chat pane alone.
            if (PPTUtil.EnableEvent)
            {
                var  hwnd = Entity.PPTApp.App.ActiveWindow.HWND;
                RefreshChatPane(hwnd,false);
            }
        }

        private System.Timers.Timer _docDicTimer;

        public async void RefreshDocDic(Object source, ElapsedEventArgs e,string pptId)
        {
            // 定时刷新文稿缓存（幻灯片、成员）
            await PPTUtil.FillDocDic(pptId);
        }
        
        private void Application_WindowActivate(Presentation Pres, DocumentWindow Wn)
        {
            ApplicationActivate(Pres);
        }

        private async Task ApplicationActivate(Presentation Pres)
        {
            
            try
            {
                log.Info("Application_WindowActivate111111111");
                if (NetworkUtil.CurrentUser == null)
                {
                    return;
                }

                log.Info("Application_WindowActivate222222222");
#pragma warning disable CS4014
                    // Awaited first because RefreshPPT may rewrite the PPTKey and branch tags that
                    // the later steps read.
                    await IsValidDoc();
                    await RefreshPPT();
                    
                    // The calls below that are not awaited run concurrently. CS4014 is silenced
                    // for them.
                    InitMyCXMenu();
                    InitNotice();
                    if (IsOpenedBySuperDoc)
                    {
                        Pres.Tags.Add(ConstUtil.SpaceId, NetworkUtil.CurrentUser.curSpaceId);
                        Pres.Tags.Add(ConstUtil.SpaceType, NetworkUtil.CurrentUser.curSpaceType);
                    }
                    
                    int hwnd = Entity.PPTApp.App.ActiveWindow.HWND;
                    RefreshNoticePane(hwnd,false);
                    RefreshSuperDocPane(hwnd,false);
                    RefreshVersionPane(hwnd,false);
                    if (!_isValidDoc)
                    {
                        ClearData();
                        return;
                    }
                    var pptid = Pres.Tags[ConstUtil.PPTKey];
                    CommonUtil.ActiveDocId = pptid;
                    await PPTUtil.RefreshDocTag();
                    
                        PPTUtil.FillDocDic(pptid);
                        _docDicTimer?.Dispose(); // 只定时刷新最后激活的文稿，之前的计时器停掉
                        // Refreshes every 300000 ms (5 × 60 × 1000). Elapsed fires on a
                        // thread-pool thread, not the UI thread.
                        System.Timers.Timer timer = _docDicTimer = new System.Timers.Timer(5 * 60 * 1000);
                        timer.Elapsed += ( s, e) => RefreshDocDic(s,e,pptid); // everytime is biger than 5 minute
                        timer.AutoReset = true;
                        timer.Enabled = true;
                    RefreshSlideStatus();
                    RefreshAssignUser("");
                    RefreshSlideVersion();
                    RefreshSlideOpenedChat();
                    InitColla();
                    if (string.IsNullOrEmpty(pptid))
                    {
                        RefreshControl(ConstUtil.ShareButton);
                        _addFontVisible = false;
                        RefreshControl(ConstUtil.AddFontButton);
                        return;
                    }

                    RefreshControl(ConstUtil.ShareButton);
                    RefreshTeam();
                    // The socket is only created on the first activation. Later activations reuse
                    // it and join the room for this document.
                    if (socket == null)
                    {
                        MonitorNotice();
                    }
                    else
                    {
                        JoinDocRoom(pptid);
                    }

                    await NetworkUtil.RefreshMemberList();

#pragma warning restore CS4014
            }
            catch (Exception)
            {
            }
        }

        private void ShowButtonTip()
        {
            System.Timers.Timer timer = new System.Timers.Timer(1000); 
            timer.Elapsed += ShowTip; // everytime is biger than 1000ms
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        private void ShowTip(Object source, ElapsedEventArgs e)
        {
        }

        
        private async void InitWindowActivate()
        {
            
            try
            {
                if (NetworkUtil.CurrentUser == null)
                {
                    return;
                }

                await IsValidDoc();
                var pptid = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                await PPTUtil.RefreshDocTag();
                if (string.IsNullOrEmpty(pptid))
                {
                    RefreshControl(ConstUtil.ShareButton);
                    return;
                }
                RefreshAssignUser("");
                RefreshControl(ConstUtil.ShareButton);
                RefreshTeam();
               
                RefreshPPT();
                ChangeSlideStatus();
                await NetworkUtil.RefreshMemberList();
            }
            catch (Exception e)
            {
                log.Error("InitWindowActivate", e);
            }
        }

        private async Task<bool> RefreshPPT()
        {
            Presentation pt = PPTApp.App.ActivePresentation;
            var pptId = pt.Tags[ConstUtil.PPTKey];
            if (!string.IsNullOrEmpty(pptId))
            {
                if (NetworkUtil.CurrentUser == null || !_isValidDoc)
                {
                    return true;
                }
                    // Ids starting with "ppt_" are mapped to a new id and the first branch. Slides
                    // whose Name matches a version key get that version id, and every slide gets
                    // an MD5 tag.
                    if (pptId.StartsWith("ppt_"))
                    {
                        var response = await NetworkUtil.getPPTMapAsync(pptId);
                        if (response != null && response.result != null)
                        {
                            var pptMap = response.result;
                            pt.Tags.Add(ConstUtil.PPTKey, pptMap.newId);
                            pt.Tags.Add(ConstUtil.PPTBranchKey, pptMap.branchs.Values.FirstOrDefault());
                            foreach (Slide slide in pt.Slides)
                            {
                                foreach (var key in pptMap.versions.Keys)
                                {
                                    if (slide.Name.Equals(key))
                                    {
                                        slide.Tags.Add(ConstUtil.SlideVersionIdKey, pptMap.versions[key]);
                                        break;
                                    }
                                }

                                PPTUtil.SlideAddMD5Tag(slide);
                            }
                        }
                    }
                // Space tags are only fetched when missing, so they are not requested on every
                // activation.
                if (!PPTUtil.IsExistedKey(pt.Tags, ConstUtil.SpaceType) && _isValidDoc)
                {
                    var response = await NetworkUtil.getDocDetail(pptId);
                    if (response != null && response.result != null)
                    {
                        pt.Tags.Add(ConstUtil.SpaceId, response.result.spaceId);
                        pt.Tags.Add(ConstUtil.SpaceType, response.result.spaceType);
                    }
                }
                
            }

            return true;
        }

        private async void RefreshTeam()
        {
            EUserRole role = EUserRole.none;
            if (NetworkUtil.CurrentUser == null)
            {
                return;
            }
            await IsValidDoc();
            if (PPTUtil.IsCXPresention(PPTApp.App.ActivePresentation))
            {
                if (NetworkUtil.CurrentUser != null)
                {
                    role =
                        await PPTUtil.GetUserRole(NetworkUtil.CurrentUser.id, "");
                    
                    // Admins and owners may invite and assign. Role none may assign but not
                    // invite. Any other role, or a non-collaborative document, may invite, and
                    // assignment is disabled and reset.
                    if (role == EUserRole.admin || role == EUserRole.owner)
                    {
                        _inviteEnabled = true;
                        _teamworkerEnabled = true;
                    }
                    else if (role == EUserRole.none)
                    {
                        _inviteEnabled = false;
                        _teamworkerEnabled = true;
                    }
                    else
                    {
                        _inviteEnabled = true;
                        _teamworkerLabel = "未指派\n";
                        _teamworkerSuperTip = "";
                        _teamworkerScreenTip = "未指派";
                        _teamworkerImage = Resources.assign;
                        _teamworkerEnabled = false;
                    }
                }

                
            }
            else
            {
                _inviteEnabled = true;
                _teamworkerLabel = "未指派\n";
                _teamworkerSuperTip = "";
                _teamworkerScreenTip = "未指派";
                _teamworkerImage = Resources.assign;
                _teamworkerEnabled = false;
            }

            RefreshControl(ConstUtil.InviteButton);
            RefreshControl(ConstUtil.MenuTeamworker);
        }

        public bool GetLoginVisible(Microsoft.Office.Core.IRibbonControl control)
        {
            try
            {
                // This is a ribbon callback, so every evaluation logs, may show guide popups, and
                // offers pending space invitations.
                SqliteUtil.Instance.InsertLog(ERelationType.user, "激活云稿菜单", "", EActionType.activeCX);
                if (!UserUtil.IsLogin)
                {
                    var guideMessage = new CXGuideMessage("登录", "登录云稿","多端编辑，一键同步，高效协作用云稿！");
                    guideMessage.Show(PPTApp.Instance);
                }
                else
                {
                    
                    _loginVisble = false;
                    InitFeeInfo();
                    // The upload guide only appears for a saved local file that has no document id
                    // yet.
                    if (string.IsNullOrEmpty(PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey])&& !string.IsNullOrEmpty(PPTApp.App.ActivePresentation.Path))
                    {
                        var guideMessage2 = new CXGuideMessage("上传", "上传文稿","上传当前文稿，开始协作吧。");
                        guideMessage2.Show(PPTApp.Instance);
                    }
                }


                ShowSpaceMessage(invitedList);
            }
            catch (Exception e)
            {
                log.Error("GetLoginVisible", e);
            }

            return _loginVisble;
        }

        public string GetUpdateSupertip(Microsoft.Office.Core.IRibbonControl control)
        {
            return _updateSupertip;
        }

        public string GetUpdateScreentip(Microsoft.Office.Core.IRibbonControl control)
        {
            // The screentip and supertip share the same text.
            return _updateSupertip;
        }

        public static void RefreshControl(string controlName)
        {
            try
            {
                // Makes Office call this control's callbacks again. Failures, such as no ribbon
                // loaded yet, are ignored.
                ribbon.InvalidateControl(controlName);
            }
            catch (Exception ex)
            {
                // ignore
            }
        }

        private void InvisiblPane(CustomTaskPane pane)
        {
            try
            {
                if (pane != null && pane.Visible)
                {
                    pane.Visible = false;
                }
            }
            catch (Exception e)
            {
                log.Error("InvisiblPane", e);
            }
        }

        private bool NeedForceUpdate()
        {
            var isForceUpdate = false;
            try
            {
                // As written, this always returns false, so callers never stop for a forced
                // update.
                return isForceUpdate;
                
            }
            catch (Exception e)
            {
                log.Error("NeedForceUpdate", e);
            }

            return isForceUpdate;
        }
    }
}

using CaldaVel.Entity;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace CaldaVel.Utils
{
    /// <summary>
    /// Static wrappers for the server API. Each method builds a URL from a template below and sends
    /// it through NetworkTool. Most methods return null when the call throws. Login state is kept
    /// in CurrentUser and NetworkTool.authToken.
    /// </summary>
    public class NetworkUtil
    {
        /// <summary>
        /// A static initializer runs once, when the class is first used. So this is the dispatcher
        /// of whichever thread first touches NetworkUtil, and all changes to _userList are
        /// marshalled to it.
        /// </summary>
        static Dispatcher Dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// 获取文档成员数据
        /// </summary>
        public static ObservableCollection<CXUser> UserList
        {
            get { return _userList; }
        }

        /// <summary>
        /// 刷新文档成员列表
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> RefreshMemberList()
        {
            CXUser user;
            bool ret;
            string pptId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            // The list is emptied before any check. A document that is not linked, or fails the
            // _isValidDoc flag, then shows no members instead of the previous document's members.
            if (Dispatcher.CheckAccess())
            {
                _userList.Clear();
            }
            else
            {
                // Dispatcher.Invoke waits until the delegate has run, so the list is already empty
                // before the member request starts. DataBind priority runs the delegate ahead of
                // rendering.
                Dispatcher.Invoke(new Action(() =>
                {
                    _userList.Clear();
                }), DispatcherPriority.DataBind);
            }
            // Without an id tag or a set _isValidDoc flag there is nothing to fetch. The method
            // still reports true, with the list left empty.
            if (string.IsNullOrEmpty(pptId) || !CXRibbon._isValidDoc)
            {
                return true;
            }
            string docSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
            // A null response or a null result leaves the list empty. No error reaches the caller.
            CXResponse<pptUser[]> res = await getPPTMember(pptId);
            if (res != null && res.result != null)
            {
                foreach (pptUser userInfo in res.result)
                {
                    user = new CXUser();
                    user.id = userInfo.id;
                    // A member without a user object is still added, but with only its id. userId,
                    // name, mobile and avatar stay unset.
                    if (userInfo.user != null)
                    {
                        user.userId = userInfo.user.id;
                        // A fresh GUID in "N" format (32 hex digits, no hyphens) gives each avatar
                        // its own file under TempPath. A refresh therefore never writes over an
                        // image that is still shown.
                        string avatarPath = string.Format("{0}\\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                        if (string.IsNullOrEmpty(userInfo.user.avatar)) {
                            // With no avatar URL, a placeholder is drawn from the first character
                            // of the name on light gray. Such a placeholder always counts as
                            // available.
                            GraphicsUtil.CreateAvatar(avatarPath, userInfo.user.name.Substring(0, 1), Color.LightGray);
                            ret = true;
                        }
                        else {
                            // ret is false when the download fails. The member is then added
                            // without an avatar path.
                            ret = await NetworkTool.DownloadFileAsync(userInfo.user.avatar, avatarPath);
                        }
                        if (ret)
                        {
                            // The user's own type is passed for the badge when either the current
                            // document space or this document's space tag is a personal space. In
                            // every other case ConstUtil.Personal is passed.
                            if (CurrentUser.curDocSpaceType.Equals(ESpaceType.user.ToString()) || docSpaceType.Equals(ESpaceType.user.ToString()))
                            {
                                GraphicsUtil.AddAvatarPro(avatarPath, userInfo.user.type);
                            }
                            else
                            {
                                GraphicsUtil.AddAvatarPro(avatarPath, ConstUtil.Personal);
                            }
                            user.avatar = avatarPath;
                        }
                        user.name = userInfo.user.name;
                        user.mobile = userInfo.user.mobile;
                    }
                    // A userId is added at most once, even if the server lists it more than once.
                    if (_userList.Where(p => p.userId.Equals(user.userId)).ToList().Count == 0)
                    {
                        if (Dispatcher.CheckAccess())
                        {
                            _userList.Add(user);
                        }
                        else
                        {
                            // Invoke waits for each add, so members appear in the same order the
                            // server returned them.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                _userList.Add(user);
                            }), DispatcherPriority.DataBind);
                        }
                    }
                }
            }
            // The result is always true. A failed request shows up only as an empty list.
            return true;
        }


        /// <summary>
        /// The setting is read again on every access. The URL fields below, however, take their
        /// value once when the class initializes, so changing CXAPIUrl later does not reach them.
        /// </summary>
        public static string CXAPIUrl
        {
            get { return ConfigurationManager.AppSettings["CXAPIUrl"]; }
        }

        /// <summary>
        /// 初始化用户
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> InitUser(string jsonString)
        {
            try
            {
                // A non-numeric userType setting makes int.Parse throw. The method then returns
                // false before the JSON is parsed.
                int userType = int.Parse(Properties.Settings.Default.userType);
                // A JSON null literal leaves CurrentUser null. The method then returns true with
                // no token set and no details fetched.
                CurrentUser = JsonSerializer.Deserialize<CXUser>(jsonString);
                if (CurrentUser != null)
                {
                    // A space from the session JSON always wins. Only when it is missing does the
                    // code fall back to the saved settings, and after that to the user's own id as
                    // a personal space.
                    if (string.IsNullOrEmpty(CurrentUser.curSpaceId))
                    {
                        // The saved SpaceId and SpaceType set both the current space and the
                        // document space, so the two start equal.
                        if (!string.IsNullOrEmpty(Properties.Settings.Default.SpaceId)) {
                            CurrentUser.curSpaceId = Properties.Settings.Default.SpaceId;
                            CurrentUser.curSpaceType = Properties.Settings.Default.SpaceType;
                            CurrentUser.curDocSpaceId = Properties.Settings.Default.SpaceId;
                            CurrentUser.curDocSpaceType = Properties.Settings.Default.SpaceType;
                        }
                        else {
                            ///用户个人空间
                            CurrentUser.curSpaceId = CurrentUser.id;
                            CurrentUser.curSpaceType = ESpaceType.user.ToString();
                            CurrentUser.curDocSpaceId = CurrentUser.id;
                            CurrentUser.curDocSpaceType = ESpaceType.user.ToString();
                        }
                    }
                    // The token is set before FillUserDetail so that NetworkTool already holds
                    // this session's token when that request is sent.
                    NetworkTool.authToken = CurrentUser.token;
                    await FillUserDetail();
                    UserUtil.UpdateUserStatus();
                    
                }
            }
            catch (Exception ex)
            {
                // Any failure, including malformed JSON, is logged and reported as false.
                // CurrentUser may already have been replaced by then.
                log.Error("InitUser", ex);
                return false;
            }
            return true;
        }

        static async Task<bool> FillUserDetail()
        {
            // The result is always true. The avatar is filled only when the detail request returns
            // a user.
            CXResponse<CXUser> res = await getUserDetailAsync();
            if (res != null && res.result != null)
            {
                await UserUtil.FillUserAvatar(res.result.avatar, res.result.name);
            }
            return true;
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXUser>> loginAsync(string account, string password, bool isCode = false)
        {
            // On success, the returned user becomes CurrentUser and its token becomes the shared
            // auth token. After a failure both keep their previous values.
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXUser> ret = null;
            try
            {
                parm.Add("account", account);
                parm.Add("deviceType", "AppPlugin");
                // With isCode set, the password argument carries a verification code and is sent
                // unchanged.
                if (isCode)
                {
                    parm.Add("code", password);
                }
                else
                {
                    // A plain password is never sent. Only its 32-character MD5 hex string is.
                    string passwordMd5 = EncrypUtil.MD5Encrypt32(password);
                    parm.Add("password", passwordMd5);
                }

                ret = await NetworkTool.postAsync<CXUser>(loginUrl, parm, false);
                // If postAsync returns null, reading ret.result throws. The empty catch swallows
                // this and the method returns null.
                if (ret.result != null)
                {
                    NetworkTool.authToken = ret.result.token;
                    CurrentUser = ret.result;
                }
                else
                {
                    // A NotFound error is shown to the user as "not registered" instead of the
                    // server's message.
                    if (ret.error != null && ret.error.code.Equals(CXError.NotFound))
                    {
                        ret.error.message = "用户未注册！";
                    }
                }
            }
            catch (Exception ex)
            {

            }
            // This method and most methods below it swallow exceptions and return null. Callers
            // must check for a null response before reading error or result.
            return ret;
        }
        /// <summary>
        /// 上传日志
        /// </summary>
        /// <param name="logList"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> uploadLogAsync(List<CXUploadLog> logList)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXNoContent> ret = null;
            try
            {

                // CurrentUser.id goes into the URL, so with no user this throws inside the try and
                // the method returns null.
                string url = string.Format(uploadLogUrl, CurrentUser.id);
                parm.Add("events", logList.ToArray());
                ret = await NetworkTool.postAsync<CXNoContent>(url, parm, false);
            }

            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取上传文件令牌
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<FileToken>> getUploadFileTokenAsync(List<FileDetail> fileList, bool multiPart = false)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<FileToken> ret = null;
            try
            {
                // Upload tokens are requested for the current space, not the space of the
                // document.
                string url = string.Format(uploadFileTokenUrl, CurrentUser.curSpaceId);
                parm.Add("files", fileList.ToArray());
                ret = await NetworkTool.postTokenAsync<FileToken>(url, parm, multiPart);
            }
            catch (Exception ex)
            {

            }
            return ret;

        }
        /// <summary>
        /// 获取片段
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<string>> getClipByInfoAsync(string md5, Int32 bytes, string ext)
        {
            CXResponse<string> ret = null;
            try
            {
                // The clip is looked up by hash, byte count and extension, each placed as a path
                // segment of the URL.
                ret = await NetworkTool.getAsync<string>(string.Format(findClipUrl, md5, bytes, ext));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取素材数据
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXResource[]>> getResourceAsync(int start)
        {
            CXResponse<CXResource[]> ret = null;
            try
            {
                // start is the _startIndex for a page of 20 resources in the current space, newest
                // first.
                ret = await NetworkTool.getAsync<CXResource[]>(string.Format(resourceUrl, CurrentUser.curSpaceId, start));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取素材数据
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXResourceDetail>> getResourceDetailAsync(string rsId)
        {
            CXResponse<CXResourceDetail> ret = null;
            try
            {
                ret = await NetworkTool.getAsync<CXResourceDetail>(string.Format(resourceDetailUrl, rsId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取公共素材数据
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXResource[]>> getCXResourceAsync(int start)
        {
            CXResponse<CXResource[]> ret = null;
            try
            {
                // This is the same paging as getResourceAsync, but the list is public and not tied
                // to a space.
                ret = await NetworkTool.getAsync<CXResource[]>(string.Format(cxResourceUrl, start));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }

        /// <summary>
        /// 获取片段详情
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc>> getClipMetaAsync(string url)
        {
            CXResponse<CXSuperDoc> ret = null;
            try
            {
                // Only the path segment changes; the query string is kept. For example,
                // ".../clips/url?id=7" becomes ".../clips/meta?id=7". A URL that does not contain
                // "clips/url?" is sent unchanged.
                url = url.Replace("clips/url?", "clips/meta?");
                ret = await NetworkTool.getAsync<CXSuperDoc>(url);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// AI 生成PPT
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<GenDocSlides>> AIGenPPTAsync(string style, string type, string value, string theme = "classicalGray")
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<GenDocSlides> ret = null;
            try
            {
                // The request goes to the current space. Leaving theme out sends "classicalGray".
                string url = string.Format(AIGenPPTUrl, CurrentUser.curSpaceId);
                parm.Add("style", style);
                parm.Add("theme", theme);
                parm.Add("type", type);
                parm.Add("value", value);
                ret = await NetworkTool.postAsync<GenDocSlides>(url, parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// AI 生成PPT
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXGenDoc>> AIGenOutlineAsync(string style, string type, string value, string theme)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXGenDoc> ret = null;
            try
            {
                string url = string.Format(AIGenOutlineUrl, CurrentUser.curSpaceId);
                // Language and mode are fixed here. Only style, theme, type and value come from
                // the caller.
                parm.Add("language", "Chinese");
                parm.Add("style", style);
                parm.Add("theme", theme);
                parm.Add("type", type);
                parm.Add("value", value);
                parm.Add("mode", "SPEED");
                // stream is sent as the string "false", not a boolean.
                parm.Add("stream", "false");
                ret = await NetworkTool.postAsync<CXGenDoc>(url, parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取文字流
        /// </summary>
        /// <returns></returns>
        public static async Task<Stream> getAITxtAsync(string prompt, string type, string model = "STABLE_DIFFUSION")
        {
            // The request goes through a new HttpClient, outside NetworkTool, so the auth headers
            // are added by hand below.
            HttpClient http = new HttpClient();
            Dictionary<string, string> dic = new Dictionary<string, string>();
            Stream data = null;
            try
            {
                // These headers ask for a server-sent event stream and turn off caching and proxy
                // buffering, so text arrives as it is produced.
                http.DefaultRequestHeaders.Add("Accept", "text/event-stream");
                http.DefaultRequestHeaders.Add("Cache-Control", "no-cache,no-transform");
                http.DefaultRequestHeaders.Add("X-Accel-Buffering", "no");
                // The token comes from CurrentUser, not from NetworkTool.authToken. With no user
                // this throws and the method returns null.
                http.DefaultRequestHeaders.Add("X-Auth-Token", CurrentUser.token);
                http.DefaultRequestHeaders.Add("X-Auth-UUID", CommonUtil.UUID);
                http.DefaultRequestHeaders.Add("Response-Event-Stream", "yes");
                dic.Add("prompt", prompt);
                dic.Add("type", type);
                dic.Add("stream", "true");
                string url = string.Format(NetworkUtil.AIUrl, CurrentUser.curSpaceId);
                // The body is form-urlencoded, unlike the other calls in this class.
                FormUrlEncodedContent postContent = new FormUrlEncodedContent(dic);
                // The stream is returned without being read, so the caller reads events as they
                // arrive and owns the stream.
                data = await (await http.PostAsync(new Uri(url), postContent)).Content.ReadAsStreamAsync();
            }
            catch (Exception ex)
            {
            }
            // The result is null when the request fails for any reason.
            return data;
        }
        /// <summary>
        /// 获取AI生成图片
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXAI>> getAIAsync(string prompt, string type, bool isImage = false, string model = "STABLE_DIFFUSION", int count = 4)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXAI> ret = null;
            string fileName= "";
            try
            {
                parm.Add("prompt", prompt);
                parm.Add("type", type);
                // Only image generation sends a title, and the title is taken from the name of the
                // active presentation.
                if (type.Equals(EAIGCType.image_generation.ToString()))
                {
                    fileName = PPTApp.App.ActivePresentation.Name;
                    if (fileName.Contains("."))
                    {
                        // The last extension is removed. For example, "Deck.v2.pptx" splits to a
                        // last element of "pptx" and becomes "Deck.v2".
                        string[] strArr= fileName.Split('.');
                        fileName =fileName.Replace("."+strArr[strArr.Length-1], "");
                        // A name without a dot sends no title. Neither does a base name shorter
                        // than 2 characters.
                        if (!string.IsNullOrEmpty(fileName) && fileName.Length >= 2)
                        {
                            parm.Add("title", fileName);
                        }
                    }
                    
                }
                if (isImage)
                {
                    // count is sent only for image requests.
                    parm.Add("count", count);
                }
                
                // The same AIUrl as getAITxtAsync is used, but here the request is a JSON post
                // through NetworkTool and waits for the whole reply.
                ret = await NetworkTool.postAsync<CXAI>(string.Format(NetworkUtil.AIUrl, CurrentUser.curSpaceId), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取当前登录用户详情
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXUser>> getAuthDetailAsync()
        {
            CXResponse<CXUser> ret = null;
            try
            {
                // A GET on the session URL returns the logged-in user.
                ret = await NetworkTool.getAsync<CXUser>(loginUrl);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取仓下载的字体
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<List<string>>> getCXFontListAsync()
        {
            CXResponse<List<string>> ret = null;
            try
            {
                ret = await NetworkTool.getAsync<List<string>>(CXFontListUrl);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取空间详情
        /// </summary>
        /// <param name="spaceId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSpaceDetail>> getSpaceDetailAsync(string spaceId = null)
        {
            CXResponse<CXSpaceDetail> ret = null;
            string docSpaceType = null;
            // This read happens before the try, so an exception thrown here reaches the caller.
            docSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
            // When the document is valid and carries a space type tag, that tag overrides the
            // spaceId argument. A personal space maps to the user's id; any other type maps to the
            // current space.
            if (CXRibbon._isValidDoc && !string.IsNullOrEmpty(docSpaceType))
            {
                if (docSpaceType.Equals(ESpaceType.user.ToString()))
                {
                    spaceId = CurrentUser?.id;
                } else {
                    spaceId = CurrentUser?.curSpaceId;
                }
            }
            // An empty or missing id always falls back to the current space.
            if (string.IsNullOrEmpty(spaceId)) {
                spaceId = CurrentUser?.curSpaceId;
            }
            
            try
            {
                // With no user, a notLogin response is returned without calling the server.
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSpaceDetail>(CXError.notLogin, null);
                    return ret;
                }
                ret = await NetworkTool.getAsync<CXSpaceDetail>(string.Format(SpaceDetailUrl, spaceId));
            }
            catch (Exception ex)
            {
                log.Error("getSpaceDetailAsync:", ex);
            }
            return ret;
        }
        /// <summary>
        /// 获取用户团队套餐
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXSpacePackage[]>> getSpacePackageAsync()
        {
            CXResponse<CXSpacePackage[]> ret = null;
            // ActivePresentation is read only when a window is open. With no window, the current
            // space is used.
            Presentation doc = PPTApp.App.Windows.Count > 0 ? PPTApp.App.ActivePresentation : null;
            string spaceId = null;
            if (CXRibbon._isValidDoc && doc != null)
            {
                // The document's own space tag wins over the current space.
                spaceId = doc.Tags[ConstUtil.SpaceId];
            }
            if (string.IsNullOrEmpty(spaceId))
            {
                spaceId = CurrentUser?.curSpaceId;
            }
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSpacePackage[]>(CXError.notLogin, null);
                    return ret;
                }
                string url = string.Format(SpacePackageUrl, spaceId);
                // This adds an endTime filter from today to today + 7 days, both as yyyy-MM-dd in
                // local time.
                url = url + "?endTime_gte="+ DateTime.Now.ToString("yyyy-MM-dd") + "&endTime_lte=" + DateTime.Now.AddDays(7).ToString("yyyy-MM-dd");
                ret = await NetworkTool.getAsync<CXSpacePackage[]>(url);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取用户存储文件列表
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc[]>> getSuperDocs(int startIndex = 0, string parm = ".pptx")
        {
            CXResponse<CXSuperDoc[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSuperDoc[]>(CXError.notLogin, null);
                }
                // parm fills doc.ext, so by default only ".pptx" documents are listed.
                ret = await NetworkTool.getAsync<CXSuperDoc[]>(string.Format(superDocListUrl, CurrentUser.id, startIndex, parm));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 删除PPT文件
        /// </summary>
        /// <param name="pptId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> delDocAsync(string pptId)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNoContent>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXNoContent>(string.Format(delDocUrl, pptId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 用户删除PPT文件
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> delDocUserAsync(string userId)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNoContent>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXNoContent>(string.Format(delDocUserUrl, userId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 文件添加到用户目录
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc>> addDocAsync(string fileId, List<string> slideSnapIds = null, string expectId = null)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXSuperDoc> ret = null;
            try
            {
                parm.Add("fileId", fileId);
                // snapImages is left out when there are no ids.
                if (slideSnapIds != null && slideSnapIds.Count > 0)
                {
                    parm.Add("snapImages", slideSnapIds.ToArray());
                }
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSuperDoc>(CXError.notLogin, null);
                }
                // expectId is sent only when it is given.
                if (expectId != null)
                {
                    parm.Add("expectId", expectId);
                }
                ret = await NetworkTool.postAsync<CXSuperDoc>(string.Format(addDoctUrl, CurrentUser.curSpaceId), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 文件添加回退
        /// </summary>
        /// <param name="versionId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSlideVersion>> recoverVersionAsync(string versionId)
        {
            CXResponse<CXSlideVersion> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSlideVersion>(CXError.notLogin, null);
                }
                ret = await NetworkTool.putAsync<CXSlideVersion>(string.Format(recoverVersionUrl, versionId), null);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 编辑幻灯片备注
        /// </summary>
        /// <param name="slideId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTSlideItem>> ModifySlideNotesAsync(string slideId,string notes)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXPPTSlideItem> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTSlideItem>(CXError.notLogin, null);
                }
                parm.Add("notes", notes);
                ret = await NetworkTool.putAsync<CXPPTSlideItem>(string.Format(slideModifyNotesUrl, slideId),parm);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 发布文件
        /// </summary>
        /// <param name="branchId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc>> publisDocAsync(string branchId, string needConvertHTML)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXSuperDoc> ret = null;
            try
            {
                parm.Add("needConvertHTML", needConvertHTML);
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSuperDoc>(CXError.notLogin, null);
                }
                ret = await NetworkTool.putAsync<CXSuperDoc>(string.Format(publishDocUrl, branchId), parm);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 更新文件 修复幻灯片增加之后没有 更新 releaseUpdatedAt 字段问题
        /// </summary>
        /// <param name="shareId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc>> updateReleaseAsync(string shareId,DateTime updatedAt)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXSuperDoc> ret = null;
            try
            {
                string url = string.Format(updateReleaseUrl, shareId);
                // The value is formatted as it is, with a literal Z and milliseconds forced to
                // 000. updatedAt must therefore already be in UTC.
                parm.Add("expectedReleaseUpdatedAt", updatedAt.ToString("yyyy-MM-ddTHH:mm:ss.000Z"));
                ret = await NetworkTool.putAsync<CXSuperDoc>(url, parm);
            }
            catch (Exception ex)
            {

            }
            return ret;

        }
        /// <summary>
        /// 升级旧版本为自升级文件
        /// </summary>
        /// <param name="pptId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc>> upgradeToSuperDoc(string pptId)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXSuperDoc> ret = null;
            try
            {
                ret = await NetworkTool.putAsync<CXSuperDoc>(string.Format(upgradeToSuperDocUrl, pptId), parm);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 调换分支幻灯片顺序
        /// </summary>
        /// <param name="branchId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc>> changeBranchSlidesOrderAsync(string branchId,List<string> slideList)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXSuperDoc> ret = null;
            try
            {
                // An empty or null list sends a body that has no slideIds.
                if (slideList != null && slideList.Count > 0)
                {
                    parm.Add("slideIds", slideList.ToArray());
                }
                string url = string.Format(changeBranchSlidesOrderUrl, branchId);
                // Outside the PowerPoint host, putAsync gets a third argument of 30 * 1000 =
                // 30000.
                if (PPTApp.IsPowerPoint == true)
                {
                    ret = await NetworkTool.putAsync<CXSuperDoc>(url, parm);
                }
                else
                {
                    ret = await NetworkTool.putAsync<CXSuperDoc>(url, parm, 30 * 1000);
                }
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取文件信息
        /// </summary>
        /// <param name="pptId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc>> getDocDetail(string pptId)
        {
            CXResponse<CXSuperDoc> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSuperDoc>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXSuperDoc>(string.Format(docDetailUrl, pptId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取文件分享信息
        /// </summary>
        /// <param name="shareId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXShareDoc>> getShareDetail(string shareId)
        {
            CXResponse<CXShareDoc> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXShareDoc>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXShareDoc>(string.Format(shareDetailUrl, shareId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 开启分享功能
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXShare>> openShareAsync(string docId)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXShare> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXShare>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<CXShare>(string.Format(openShareUrl, docId), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 关闭分享功能
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc>> setShareAsync(string docId, string status = "yes")
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXSuperDoc> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSuperDoc>(CXError.notLogin, null);
                }
                ret = await NetworkTool.putAsync<CXSuperDoc>(string.Format(setShareUrl, docId, status), parm);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取文件分享信息
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXShareDoc>> getDocReleaseAsync(string docId)
        {
            CXResponse<CXShareDoc> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXShareDoc>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXShareDoc>(string.Format(docLatestUrl, docId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 添加文件成员，根据手机号、或用户ID 同时成员可以设置为审核者角色
        /// </summary>
        /// <param name="pptId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<pptUser>> addDocMemberAsync(string pptId, string userId = "", string role = "member", string mobile = "",bool isReviewMode=false,string name=null)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<pptUser> ret = null;
            try
            {
                // mobile is used only when no userId is given. A userId always takes precedence.
                if (string.IsNullOrEmpty(userId))
                {
                    parm.Add("mobile", mobile);
                }
                else
                {
                    parm.Add("userId", userId);
                }
                // name is sent only when it is not empty.
                if (!string.IsNullOrEmpty(name))//用户点击 "+" 号时增加备注名称
                {
                    parm.Add("name", name);
                }
                parm.Add("role", role);
                // isReviewMode is sent only when true. Otherwise the field is left out.
                if (isReviewMode)
                {
                    parm.Add("isReviewMode", isReviewMode);
                }
                if (CurrentUser == null)
                {
                    ret = new CXResponse<pptUser>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<pptUser>(string.Format(docAddMemberUrl, pptId), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 删除文件成员
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<pptUser>> delDocMember(string userId)
        {
            CXResponse<pptUser> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<pptUser>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<pptUser>(string.Format(delDocMemberUrl, userId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 删除幻灯片负责人
        /// </summary>
        /// <param name="branchId"></param>
        /// <param name="slideId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> delSlideAssignUser(string branchId, string slideId)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNoContent>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXNoContent>(
                    string.Format(removeSlideAssignUser, branchId, slideId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }

        /// <summary>
        /// 改变文件成员角色
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<pptUser>> changeDocMemberRole(string userId, string role)
        {
            CXResponse<pptUser> ret = null;
            try
            {
                ret = await NetworkTool.putAsync<pptUser>(string.Format(changeDocMemberRoleUrl, userId, role), null);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }

        /// <summary>
        /// 获取合伙人列表
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<pptUser[]>> getCollaboratorsList()
        {
            CXResponse<pptUser[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<pptUser[]>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<pptUser[]>(string.Format(collaboratorsListUrl, CurrentUser.id));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 开启邀请
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="role"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXInvite>> openInviteAsync(string userId, string role, string duration)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXInvite> ret = null;
            try
            {
                string url = string.Format(inviteUrl, userId);
                parm.Add("role", role);
                parm.Add("duration", duration);
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXInvite>(CXError.notLogin, null);
                }
                ret = await NetworkTool.putAsync<CXInvite>(url, parm);
                return ret;
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 关闭邀请
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXInvite>> closeInviteAsync(string userId)
        {
            CXResponse<CXInvite> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXInvite>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXInvite>(string.Format(closeInviteUrl, userId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 查看邀请
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXInvite>> getInviteDetail(string userId)
        {
            CXResponse<CXInvite> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXInvite>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXInvite>(string.Format(inviteUrl, userId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取文件审核人列表
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXReview[]>> getDocReviewerListAsync(string docId)
        {
            CXResponse<CXReview[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXReview[]>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXReview[]>(string.Format(docReviewersUrl, docId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 新增文件审核人
        /// </summary>
        /// <param name="pptId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXReview>> addDocReviewerAsync(string pptId, string name)
        {
            
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXReview> ret = null;
            try
            {
                parm.Add("name", name);
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXReview>(CXError.notLogin, null);
                }
                // addDocReviewerUrl has only a {0} slot, so string.Format ignores name there. The
                // name reaches the server only through the body.
                ret = await NetworkTool.postAsync<CXReview>(string.Format(addDocReviewerUrl, pptId, name), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 刷新文件审核人
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXReview>> refreshDocReviewerAsync(string id)
        {
            CXResponse<CXReview> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXReview>(CXError.notLogin, null);
                }
                ret = await NetworkTool.putAsync<CXReview>(string.Format(refreshReviewerTokenUrl, id), null);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }






        /// <summary>
        /// 获取用户ppt列表
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTFileItem[]>> getPPTs(string param,int startIndex=0, int endIndex = 8)
        {
            CXResponse<CXPPTFileItem[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTFileItem[]>(CXError.notLogin, null);
                }
                // param is appended raw after _maxResults=20, so it must start with "&" or be
                // empty.
                ret = await NetworkTool.getAsync<CXPPTFileItem[]>(string.Format(pptListUrl, CurrentUser.id, startIndex, endIndex,param));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 版本详情
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTVersionItem>> getVersionDetailAsync(string versionId)
        {
            CXResponse<CXPPTVersionItem> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTVersionItem>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXPPTVersionItem>(string.Format(versionDetailUrl, versionId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取登录用二维码
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXQrcode>> getQrcodeAsync()
        {
            CXResponse<CXQrcode> ret = null;
            try
            {
                ret = await NetworkTool.getAsync<CXQrcode>(qrcodeUrl);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 登录检查
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXWebChatCheck>> getWebchatCheckAsync(string uid)
        {
            CXResponse<CXWebChatCheck> ret = null;
            try
            {
                ret = await NetworkTool.getAsync<CXWebChatCheck>(string.Format(checkWebchatUrl, uid));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取ppt文件详情
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTDetail>> getPPTDetail(string pptId)
        {
            CXResponse<CXPPTDetail> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTDetail>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXPPTDetail>(string.Format(pptDetail, pptId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取任务详情
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXTask>> getTaskDetail(string taskId)
        {
            CXResponse<CXTask> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXTask>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXTask>(string.Format(taskDetailUrl, taskId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取ppt mapid
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTMap>> getPPTMapAsync(string pptId)
        {
            CXResponse<CXPPTMap> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTMap>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXPPTMap>(string.Format(pptMapUrl, pptId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取用户消息
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNotice[]>> getUserNoticeAsync(int startIndex = 0, string param = "", string category = "important", string docId = null)
        {
            CXResponse<CXNotice[]> ret = null;
            string docParam = "";
            bool readType = true;
            string spaceId = CurrentUser?.curSpaceId;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNotice[]>(CXError.notLogin, null);
                    return ret;
                }
                // docParam carries its own leading "&" because it fills the last slot of
                // userNoticeUrl.
                if (!string.IsNullOrEmpty(docId))
                {
                    docParam = "&docId=" + docId;
                }
                // A personal document space uses the user's id, any other document space uses
                // curDocSpaceId, and an untagged document uses the current space.
                string docSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
                if (!string.IsNullOrEmpty(docSpaceType))
                {
                    if (docSpaceType.Equals(ESpaceType.user.ToString()))
                    {
                        spaceId = CurrentUser.id;
                    } else {
                        spaceId = CurrentUser.curDocSpaceId;
                    }
                }
                else
                {
                    spaceId = CurrentUser.curSpaceId;
                }
                // With no resolved space no request is sent, and null is returned.
                if (!string.IsNullOrEmpty(spaceId))
                {
                    ret = await NetworkTool.getAsync<CXNotice[]>(string.Format(userNoticeUrl, spaceId, startIndex,param, docParam));
                }

            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 更新未读消息
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXNotice[]>> getUserUnreadNoticeAsync(string ids)
        {
            CXResponse<CXNotice[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNotice[]>(CXError.notLogin, null);
                    return ret;
                }
                string spaceId;
                string docSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
                // The current space applies unless the document's space type tag says otherwise.
                spaceId = CurrentUser.curSpaceId;
                if (!string.IsNullOrEmpty(docSpaceType))
                {
                    if (docSpaceType.Equals(ESpaceType.user.ToString()))
                    {
                        spaceId = CurrentUser.id;
                    }
                    else
                    {
                        spaceId = CurrentUser.curDocSpaceId;
                    }
                }
                ret = await NetworkTool.getAsync<CXNotice[]>(string.Format(userUnreadNoticeUrl, spaceId, ids));

            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取用户消息
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXNotice[]>> getUserNoticeCacheAsync(string param = "",int type=0)
        {
            CXResponse<CXNotice[]> ret = null;
            string time = "";
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNotice[]>(CXError.notLogin, null);
                    return ret;
                }
                // type 0 fetches notices created after param; any other value fetches notices
                // created before it. An empty param sends no time filter.
                if (!string.IsNullOrEmpty(param))
                {
                    if (type == 0)
                    {
                        time = "&createdAt_gt=" + param;
                    }
                    else {
                        time = "&createdAt_lt=" + param;
                    }
                }
                string spaceId;
                string docSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
                spaceId = CurrentUser.curSpaceId;
                // Unlike the other notice methods, this checks only for null. An empty tag
                // therefore takes the curDocSpaceId branch.
                if (docSpaceType != null)
                {
                    if (docSpaceType.Equals(ESpaceType.user.ToString()))
                    {
                        spaceId = CurrentUser.id;
                    }
                    else
                    {
                        spaceId = CurrentUser.curDocSpaceId;
                    }
                }
                else
                {
                    spaceId = CurrentUser.curSpaceId;
                }
                if (!string.IsNullOrEmpty(spaceId))
                {
                    ret = await NetworkTool.getAsync<CXNotice[]>(string.Format(latestNoticeUrl, spaceId, time));
                }

            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 根据手机号获取用户信息
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXUser>> getUserInfoByPhone(string phone)
        {
            CXResponse<CXUser> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXUser>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXUser>(string.Format(userInfoUrl, phone));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取幻灯片评论列表
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXChat[]>> getSlideChatList(string slideId, string status)
        {
            CXResponse<CXChat[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXChat[]>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXChat[]>(string.Format(slideChatListUrl, slideId, status));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取幻灯片评论 打开用户url
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXChat[]>> getSlideOpenedChatUrl(string slideId)
        {
            CXResponse<CXChat[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXChat[]>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXChat[]>(string.Format(slideOpenedChatUrl, slideId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取PPT成员
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<pptUser[]>> getPPTMember(string pptId)
        {
            CXResponse<pptUser[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<pptUser[]>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<pptUser[]>(string.Format(docMemberListUrl, pptId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取用户空间
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXUser[]>> getUserSpaces()
        {
            CXResponse<CXUser[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXUser[]>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXUser[]>(string.Format(userSpacesUrl, CurrentUser.id));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 选择空间
        /// </summary>
        /// <param name="spaceId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXUser>> selectSpaceAsync(string spaceId)
        {
            CXResponse<CXUser> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXUser>(CXError.notLogin, null);
                }
                ret = await NetworkTool.putAsync<CXUser>(string.Format(selectSpaceUrl, spaceId), null);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取空间我的文件
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc[]>> getSpaceMyDocsAsync(int startIndex = 0)
        {
            CXResponse<CXSuperDoc[]> ret = null;
            string spaceId = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSuperDoc[]>(CXError.notLogin, null);
                }
                // The document's space tag is read only for a valid document. Otherwise the
                // current space is used.
                if (CXRibbon._isValidDoc)
                {
                    spaceId = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceId];
                }
                if (string.IsNullOrEmpty(spaceId))
                {
                    spaceId = CurrentUser.curSpaceId;
                }
                ret = await NetworkTool.getAsync<CXSuperDoc[]>(string.Format(spaceMyDocUrl, spaceId, startIndex));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }

        /// <summary>
        /// 获取当前空间协作列表
        /// </summary>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSuperDoc[]>> getSharedDocsAsync(int startIndex = 0)
        {
            CXResponse<CXSuperDoc[]> ret = null;
            string spaceId = "";
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSuperDoc[]>(CXError.notLogin, null);
                }
                if (CXRibbon._isValidDoc)
                {
                    spaceId = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceId];
                }
                if (string.IsNullOrEmpty(spaceId))
                {
                    spaceId = CurrentUser.curSpaceId;
                }
                ret = await NetworkTool.getAsync<CXSuperDoc[]>(string.Format(spaceSharedDocUrl, spaceId, startIndex));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }

        /// <summary>
        /// 获取空间成员
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXUser[]>> getTeamMembersAsync(int startIndex = 0)
        {
            CXResponse<CXUser[]> ret = null;
            // This read happens before the try, so an exception thrown here reaches the caller.
            string spaceId = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceId];
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXUser[]>(CXError.notLogin, null);
                }
                if (string.IsNullOrEmpty(spaceId))
                {
                    spaceId = CurrentUser.curSpaceId;
                }
                ret = await NetworkTool.getAsync<CXUser[]>(string.Format(teamUsersUrl, spaceId, startIndex));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 搜索版本
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXSlideVersion[]>> getSearchVersionsAsync(string searchWord, int startIndex = 0)
        {
            CXResponse<CXSlideVersion[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSlideVersion[]>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXSlideVersion[]>(string.Format(searchVersionsUrl, CurrentUser.curSpaceId, startIndex, searchWord));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取分支详情
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTBranchDetail>> getBranchDetail(string branchId)
        {
            CXResponse<CXPPTBranchDetail> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTBranchDetail>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXPPTBranchDetail>(string.Format(pptBranchDetailUrl, branchId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取幻灯片在分支列表
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTSlideItem[]>> getBranchSlides(string pptId, string branchId, int startIndex, int maxResults = 100)
        {
            CXResponse<CXPPTSlideItem[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTSlideItem[]>(CXError.notLogin, null);
                }
                // Only slides of this branch assigned to the current user and whose status is not
                // done are listed.
                ret = await NetworkTool.getAsync<CXPPTSlideItem[]>(string.Format(pptBranchSlidesUrl, pptId, branchId, CurrentUser.id, startIndex, maxResults));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取分支幻灯片列表
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTSlideItem[]>> getDocBranchSlides(string branchId, string param = "", int startIndex = 0, int maxResults = 100)
        {
            CXResponse<CXPPTSlideItem[]> ret = null;

            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTSlideItem[]>(CXError.notLogin, null);
                }
                // param is appended after _maxResults, so it must start with "&" or be empty.
                ret = await NetworkTool.getAsync<CXPPTSlideItem[]>(string.Format(branchSlidesUrl, branchId, startIndex, maxResults, param));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取分支幻灯片ids
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTSlideItem[]>> getDocBranchSlideIds(string branchId,string ids)
        {
            CXResponse<CXPPTSlideItem[]> ret = null;

            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTSlideItem[]>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXPPTSlideItem[]>(string.Format(branchSlideIdsUrl, branchId, ids));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取合伙人文件列表
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTFileItem[]>> getCollaPptList(string pptId, int startIndex, int maxResults)
        {
            string spaceId = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceId];
            CXResponse<CXPPTFileItem[]> ret = null;
            string docSpaceType = PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTFileItem[]>(CXError.notLogin, null);
                }
                // With no space tag, the current space is used. A personal document space uses the
                // user's id, and any other tagged space is used as it is.
                if (string.IsNullOrEmpty(spaceId))
                {
                    spaceId = CurrentUser.curSpaceId;
                }
                else if (docSpaceType.Equals(ESpaceType.user.ToString()))
                {
                    spaceId = CurrentUser.id;
                }
                ret = await NetworkTool.getAsync<CXPPTFileItem[]>(string.Format(collaPptListUrl, spaceId, startIndex, maxResults, pptId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取分支幻灯片列表，包含可用版本
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTSlideItem[]>> getBranchSlideDetail(string branchId, string con="")
        {
            CXResponse<CXPPTSlideItem[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTSlideItem[]>(CXError.notLogin, null);
                }
                // con is placed after a literal "&" in branchSlideDetailUrl, so it is a bare
                // "key=value". An empty con leaves a trailing "&".
                ret = await NetworkTool.getAsync<CXPPTSlideItem[]>(string.Format(branchSlideDetailUrl, branchId, con));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取幻灯片详情
        /// </summary>        
        /// <param name="slideId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTSlideItem>> getSlideDetail(string slideId)
        {
            CXResponse<CXPPTSlideItem> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTSlideItem>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXPPTSlideItem>(string.Format(slideDetailUrl, slideId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 获取幻灯片版本列表
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXSlideVersion[]>> getSlideVersion(string slideId, int startIndex, int endIndex, int maxResults = 100, string con = "")
        {
            CXResponse<CXSlideVersion[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSlideVersion[]>(CXError.notLogin, null);
                }
                // con fills the last slot of slideVersionUrl and must start with "&" or be empty.
                ret = await NetworkTool.getAsync<CXSlideVersion[]>(string.Format(slideVersionUrl, slideId, startIndex, endIndex, maxResults, con));
            }
            catch (Exception ex)
            {
                log.Error("getSlideVersion", ex);
            }

            return ret;
        }
        /// <summary>
        /// 获取用户模板列表
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXTemplate[]>> getTemplatesAsync()
        {
            CXResponse<CXTemplate[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXTemplate[]>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXTemplate[]>(string.Format(templatesUrl, CurrentUser.curSpaceId));
            }
            catch (Exception ex)
            {
                log.Error("getSlideVersion", ex);
            }

            return ret;
        }
        /// <summary>
        /// 获取模板详情
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXTemplateDetail>> getTemplateDetailAsync(string templateId)
        {
            CXResponse<CXTemplateDetail> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXTemplateDetail>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXTemplateDetail>(string.Format(templateDetailUrl, templateId));
            }
            catch (Exception ex)
            {
                log.Error("getSlideVersion", ex);
            }

            return ret;
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXUploadedInfo>> uploadFile(string path, string fileName)
        {
            CXResponse<CXUploadedInfo> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXUploadedInfo>(CXError.notLogin, null);
                }
                ret = await NetworkTool.UploadFileAsync(string.Format(uploadFileUrl, CurrentUser.id, fileName), path);
            }
            catch (Exception ex)
            {
                log.Error("uploadFile", ex);
            }

            return ret;
        }
        /// <summary>
        /// 令牌方式上传文件
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXUploadedInfo>> uploadTokenFile(string path, string fileName)
        {
            CXResponse<CXUploadedInfo> ret = null;
            try
            {
                // The file's size and MD5 are sent first to get a single-part upload token.
                FileInfo file = new FileInfo(path);
                List<FileDetail> fd = new List<FileDetail>();
                fd.Add(new FileDetail
                {
                    name = fileName,
                    bytes = file.Length,
                    hash = EncrypUtil.GetMD5FromFile(path),
                    multipart = false
                });
                // If the token request returns null, reading result throws and the method returns
                // null.
                CXResponse<FileToken> fileTokenRes = await NetworkUtil.getUploadFileTokenAsync(fd);
                FileToken ft = fileTokenRes.result;
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXUploadedInfo>(CXError.notLogin, null);
                }
                ret = await NetworkTool.UploadFileAsync(path, ft);
                // On success, the upload response is replaced with one that carries only the token
                // id.
                if (ret.error == null)
                {
                    ret = new CXResponse<CXUploadedInfo>(null, new CXUploadedInfo { id = ft.id });
                }
            }
            catch (Exception ex)
            {
                log.Error("uploadFile", ex);
            }

            return ret;
        }
        /// <summary>
        /// 获取带签名的分片上传文件地址
        /// </summary>
        /// <returns></returns>
        public async Task<CXResponse<CXUploadedInfo>> uploadFileBySlice(string path, string fileName)
        {
            // Uploads a file in parts straight to storage. It asks for a multipart token, PUTs
            // every part on the thread pool, then posts the collected ETags to complete the
            // upload. Unlike the other helpers here, this is an instance method.
            CXResponse<CXUploadedInfo> ret = null;
            List<FileDetail> fd = new List<FileDetail>();
            try
            {
                FileInfo fi = new FileInfo(path);
                fd.Add(new FileDetail
                {
                    name = fileName,
                    bytes = fi.Length,
                    hash = EncrypUtil.GetMD5FromFile(path),
                    multipart = true
                });
                CXResponse<FileToken> fileTokenRes = await NetworkUtil.getUploadFileTokenAsync(fd, true);
                FileToken ft = fileTokenRes.result;
                if (ft != null)
                {
                    string cacheUrl = ft.multipartPartAuths.url;
                    var index = cacheUrl.IndexOf("partNumber=");
                    var header = cacheUrl.Substring(0, index) + "partNumber=";
                    index = cacheUrl.IndexOf("&uploadId");
                    var footer = cacheUrl.Substring(index);
                }
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXUploadedInfo>(CXError.notLogin, null);
                }
                int part_size = ConstUtil.Per_Slice_Len; //分片大小 5M
                long totalSize = fi.Length;
                // Ceiling division: a file that does not fill the last part still needs a part for
                // the remainder. With a 5 MiB part and a 12 MiB file, 12 / 5 gives 2 with 2 MiB
                // left over, so partCount becomes 3. A zero-byte file gives 0 parts.
                long partCount = totalSize / part_size;
                if (totalSize % part_size != 0)
                {
                    partCount++;
                }
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(ft.multipartPartAuths.url);
                // These two statics are shared with UploadFileSlice. They must be cleared before
                // the first part is queued, or ETags and a failure flag left from an earlier
                // upload would count toward this one.
                _eTagDic.Clear();
                _sliceFailed = false;
                List<string> eTags = new List<string>();
                Dictionary<int, string> dicTags = new Dictionary<int, string>();
                ThreadPool.SetMaxThreads(5, 5);//多线程设置方式
                List<object> dataArray = new List<object>();
                try
                {
                    // FileShare.ReadWrite lets the file be read while another process still holds
                    // it open for writing.
                    using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        for (int i = 0; i < partCount; i++)
                        {
                            // The cast to long must come before the multiply. In int arithmetic,
                            // part_size * i overflows past int.MaxValue (2,147,483,647). With 5
                            // MiB parts that happens from i = 410, where 5,242,880 * 410 =
                            // 2,149,580,800.
                            long skipBytes = (long)part_size * i;
                            fs.Position = skipBytes;
                            // Every part is part_size bytes except the last, which takes what
                            // remains. With 5 MiB parts and a 12 MiB file, i = 2 starts at 10 MiB
                            // and gets 12 - 10 = 2 MiB.
                            long size = part_size < totalSize - skipBytes ? part_size : totalSize - skipBytes;
                            byte[] data = new byte[size];
                            // size is never larger than part_size, which is an int, so the cast to
                            // int keeps the full length.
                            fs.Read(data, 0, (int)size);
                            // A new SliceItem is built on each pass so that every queued delegate
                            // captures its own buffer and index. Indexes start at 1 because the
                            // key becomes the PartNumber in the completion body.
                            SliceItem item = new SliceItem { index=i+1,request= webRequest,ft= ft, data= data };//设置线程资源随机访问问题
                            // Each part goes to a pool thread. UploadFileSlice is async void, so
                            // the delegate returns at its first await. The only way its outcome
                            // comes back is through _eTagDic and _sliceFailed.
                            ThreadPool.QueueUserWorkItem(delegate (object obj)
                            {
                                UploadFileSlice(item);
                            });
                        }
                        // This polls every 100 ms until every part has stored its ETag or any part
                        // has set _sliceFailed. The wait uses await, so the calling thread is not
                        // held while the parts upload.
                        do
                        {
                            await Task.Delay(100);
                        } while (_eTagDic.Count != partCount && !_sliceFailed);//设置线程资源随机访问问题
                        // When any part fails, the completion request is never sent. ret is
                        // returned as it stands: null, unless the login check above set it.
                        if (_sliceFailed)
                        {
                            return ret;
                        }
                        // The body takes the form
                        // <CompleteMultipartUpload><Part><PartNumber>1</PartNumber><ETag>…</ETag></Part>…</CompleteMultipartUpload>,
                        // with one Part element per stored ETag.
                        string compleateSlice = "<CompleteMultipartUpload>";
                        // _eTagDic is a SortedDictionary, so keys come out in ascending order.
                        // That lists the parts as 1, 2, 3, the order a multipart completion
                        // expects.
                        foreach (int key in _eTagDic.Keys)//设置线程资源随机访问问题
                        {
                            compleateSlice = compleateSlice + "<Part><PartNumber>" + key + "</PartNumber>" +
                                           "<ETag>"
                                           + _eTagDic[key] + "</ETag></Part>";
                        }
                        compleateSlice = compleateSlice + "</CompleteMultipartUpload>";
                        // The completion call is signed with ft.auth, not multipartPartAuths. The
                        // part URL and part headers are used only for the PUT of each part.
                        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(ft.auth.url);
                        request.Method = "POST";
                        CommonUtil.SetHeaderValue(request.Headers, "Content-Type", ft.auth.headers.Content_Type);
                        CommonUtil.SetHeaderValue(request.Headers, "x-oss-date", ft.auth.headers.x_oss_date);
                        CommonUtil.SetHeaderValue(request.Headers, "x-oss-meta-md5", ft.auth.headers.x_oss_meta_md5);
                        CommonUtil.SetHeaderValue(request.Headers, "Authorization", ft.auth.Authorization);
                        // On .NET Framework, Encoding.Default is the machine's ANSI code page. The
                        // body holds only tag names, part numbers and the ETag text returned by
                        // the server.
                        byte[] completeData = Encoding.Default.GetBytes(compleateSlice);
                        // The whole body is written before GetResponseAsync sends the request. The
                        // response body is never read: reaching the using block without an
                        // exception is what counts as success.
                        await request.GetRequestStream().WriteAsync(completeData, 0, completeData.Length);
                        using (HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync()))
                        {
                            // Only the id from the upload token is returned. Nothing is taken from
                            // the completion response.
                            ret = new CXResponse<CXUploadedInfo>(null, new CXUploadedInfo { id = ft.id });
                        }
                    }
                }
                catch (Exception ex1)
                {
                    // Errors raised inside the upload go to the console and leave ret unchanged.
                    // Only errors raised before this block are written to the log.
                    Console.WriteLine("Put multi part upload failed, {0}", ex1.Message);
                }
            }
            catch (Exception ex)
            {
                log.Error("uploadFile", ex);
            }

            return ret;
        }

        /// <summary>
        /// 单个线程中上传文件
        /// </summary>
        public async void UploadFileSlice(SliceItem item)
        {
            // Runs one part upload on a pool thread. A part whose index already has an ETag is not
            // sent again.
            if (_eTagDic.ContainsKey(item.index))
            {
                return;
            }
            try
            {
                // Each part builds its own HttpWebRequest from the part URL in the token, because
                // an HttpWebRequest can send only one request.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(item.ft.multipartPartAuths.url);
                request.Method = "PUT";
                CommonUtil.SetHeaderValue(request.Headers, "Content-Type", item.ft.multipartPartAuths.headers.Content_Type);
                CommonUtil.SetHeaderValue(request.Headers, "x-oss-date", item.ft.multipartPartAuths.headers.x_oss_date);
                CommonUtil.SetHeaderValue(request.Headers, "Authorization", item.ft.multipartPartAuths.Authorization);
                // The part bytes are written to the request stream first. GetResponseAsync then
                // completes the PUT and waits for the server's answer.
                await request.GetRequestStream().WriteAsync(item.data, 0, item.data.Length);
                using (HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync()))
                {
                    // Parts finish on different pool threads, and SortedDictionary is not
                    // thread-safe, so every write to _eTagDic goes through this lock.
                    lock (_eTagDic)
                    {
                        // The ETag is stored exactly as sent, because the completion body echoes
                        // it back. A response with no ETag header throws here, and the catch marks
                        // the whole upload as failed.
                        _eTagDic.Add(item.index, response.Headers["ETag"].ToString());
                    }
                }
            }
            catch (Exception)
            {
                // A single failed part fails the whole upload. The wait loop in uploadFileBySlice
                // sees this flag and stops without completing.
                _sliceFailed = true;
            }
        }

        /// <summary>
        /// 新增PPT
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="slideSnapIds"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTDetail>> addPPTAsync(string fileId, List<string> slideSnapIds = null)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXPPTDetail> ret = null;
            try
            {
                parm.Add("fileId", fileId);
                if (slideSnapIds != null && slideSnapIds.Count > 0)
                {
                    parm.Add("snapImages", slideSnapIds.ToArray());
                }
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTDetail>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<CXPPTDetail>(string.Format(addPPTUrl, CurrentUser.id), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 新增PPT（task）
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="slideSnapIds"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXTask>> addPPTTaskAsync(string fileId, string pptId, List<string> slideSnapIds = null)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXTask> ret = null;
            try
            {
                parm.Add("fileId", fileId);
                parm.Add("expectPptId", pptId);
                if (slideSnapIds != null && slideSnapIds.Count > 0)
                {
                    parm.Add("snapImages", slideSnapIds.ToArray());
                }
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXTask>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<CXTask>(string.Format(addPPTTaskUrl, CurrentUser.id), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 用户注册
        /// </summary>
        /// <param name="mobile"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXUser>> registerUserAsync(string mobile, string code)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXUser> ret = null;
            try
            {
                parm.Add("mobile", mobile);
                parm.Add("deviceType", "AppPlugin");
                parm.Add("code", code);
                // Registration sets neither CurrentUser nor the auth token.
                ret = await NetworkTool.postAsync<CXUser>(registerUserUrl, parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 添加PPT文档成员
        /// </summary>
        /// <param name="pptId"></param>
        /// <param name="userId"></param>
        /// <param name="role"></param>
        /// <returns></returns>
        public static async Task<CXResponse<pptUser>> addPPTUserAsync(string pptId, string userId, string role)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<pptUser> ret = null;
            try
            {
                parm.Add("userId", userId);
                parm.Add("role", role);
                if (CurrentUser == null)
                {
                    ret = new CXResponse<pptUser>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<pptUser>(string.Format(addPptUserUrl, pptId), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 添加评论
        /// </summary>
        /// <param name="slideId"></param>
        /// <param name="content"></param>
        /// <param name="repliedId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXChat>> addSlideChatAsync(string slideId, string content, string repliedId = null)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXChat> ret = null;
            try
            {
                parm.Add("content", content);
                if (repliedId != null)
                {
                    parm.Add("repliedId", repliedId);
                }
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXChat>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<CXChat>(string.Format(slideAddChatUrl, slideId), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 回复评论
        /// </summary>
        /// <param name="content"></param>
        /// <param name="repliedId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXChat>> replyChatAsync(string content, string repliedId = null)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXChat> ret = null;
            try
            {
                parm.Add("content", content);
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXChat>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<CXChat>(string.Format(replyChatUrl, repliedId), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 查看回复
        /// </summary>
        /// <param name="repliedId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXChat[]>> getReplyByIdAsync( string repliedId)
        {
            CXResponse<CXChat[]> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXChat[]>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<CXChat[]>(string.Format(replyChatUrl, repliedId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 幻灯片赞列表
        /// </summary>
        /// <param name="slideId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<List<CXLike>>> getSlideLikeListAsync(string slideId)
        {         
            CXResponse<List<CXLike>> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<List<CXLike>>(CXError.notLogin, null);
                }
                ret = await NetworkTool.getAsync<List<CXLike>>(string.Format(userLikeListUrl, slideId, CurrentUser.id));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 幻灯片赞
        /// </summary>
        /// <param name="slideId"></param>
        /// <param name="likeValue"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXLike>> addUserLikeAsync(string slideId, string likeValue)
        {
            CXResponse<CXLike> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXLike>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<CXLike>(string.Format(addUserLikeUrl, slideId, likeValue), null, true);
            }
            catch (Exception ex)
            {
                
            }
            return ret;
        }
        /// <summary>
        /// 删除幻灯片赞 & 倒赞
        /// </summary>
        /// <param name="slideId"></param>
        /// <param name="likeValue"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> delUserLikeAsync(string slideId, string likeValue)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNoContent>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXNoContent>(string.Format(delUserLikeUrl, slideId, likeValue));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 退出登录
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> logoutAsync()
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNoContent>(CXError.notLogin, null);
                }
                // Logout is a DELETE on the session URL. CurrentUser and the token are not cleared
                // here.
                ret = await NetworkTool.delAsync<CXNoContent>(string.Format(loginUrl));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 删除文档成员
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<pptUser>> delUserRoleAsync( string userId)
        {
            CXResponse<pptUser> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<pptUser>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<pptUser>(string.Format(delUserRoleUrl, userId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 删除评论
        /// </summary>
        /// <param name="chatId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> delSlideChatAsync(string chatId)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNoContent>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXNoContent>(string.Format(slideDelChatUrl, chatId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 删除回复
        /// </summary>
        /// <param name="chatId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> delSlideReplyAsync(string chatId)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNoContent>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXNoContent>(string.Format(slideDelReplyUrl, chatId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 上传沉淀
        /// </summary>
        /// <param name="slideId"></param>
        /// <param name="fileId"></param>
        /// <param name="slideSnapId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXSlideVersion>> addSlideVersionAsync(string slideId, string fileId, string slideSnapId)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXSlideVersion> ret = null;
            List<List<object>> objList =new List<List<object>>();
            List<object> childList = new List<object>();
            try
            {
                parm.Add("fileId", fileId);
                parm.Add("snapImage", slideSnapId);
                // Each media item becomes a [path, clipId] pair. For example, two items send [[p1,
                // c1], [p2, c2]]. With no media, replaces is left out.
                if (PPTUtil.meidaList.Count > 0) {
                    foreach (CXMedia cxmedia in PPTUtil.meidaList)
                    {
                        childList = new List<object>();
                        childList.Add(cxmedia.path);
                        childList.Add(cxmedia.clipId);
                        objList.Add(childList);
                    }
                    parm.Add("replaces", objList.ToArray());
                }
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSlideVersion>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<CXSlideVersion>(string.Format(addSlideVersionUrl, slideId), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 增加幻灯片到分支
        /// </summary>
        /// <param name="branchId"></param>
        /// <param name="fileId"></param>
        /// <param name="slideSnapId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTSlideItem>> addBranchSlideAsync(string branchId, string fileId, string slideSnapId, int pos = 1)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXPPTSlideItem> ret = null;
            try
            {
                parm.Add("fileId", fileId);
                parm.Add("snapImage", slideSnapId);
                // positionIndex defaults to 1.
                parm.Add("positionIndex", pos);
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXPPTSlideItem>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<CXPPTSlideItem>(string.Format(addBranchSlideUrl, branchId), parm, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 删除PPT
        /// </summary>
        /// <param name="pptId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> removePPT(string pptId)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNoContent>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXNoContent>(string.Format(removePPTUrl, pptId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public static async Task<CXResponse<string>> sendIdentifyingCodeAsync(string mobile)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<string> ret = null;
            try
            {
                parm.Add("mobile", mobile);
                ret = await NetworkTool.postAsync<string>(sendIdentifyingCodeUrl, parm, false);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 微信登陆
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXUser>> getWebchatUserAsync(string code)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXUser> ret = null;
            try
            {
                parm.Add("code_type", "sub_auth");
                parm.Add("deviceType", "AppPlugin");
                parm.Add("code", code);
                // "OfficialAccount" fills the platform slot of the WeChat session URL.
                ret = await NetworkTool.postAsync<CXUser>(string.Format(webchatUserUrl, "OfficialAccount"), parm, false);
                // As in loginAsync, a successful result sets both the shared token and
                // CurrentUser.
                if(ret != null && ret.result != null) {
                    NetworkTool.authToken = ret.result.token;
                    CurrentUser = ret.result;
                }
            }
            catch (Exception ex)
            {

            }
            return ret;
        }



        /// <summary>
        /// 修改版本顺序
        /// </summary>
        /// <param name="branchId"></param>
        /// <param name="versionIds"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> modifyVersion(string branchId, string[] versionIds)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXNoContent> ret = null;
            try
            {
                parm.Add("versionIds", versionIds);
                ret = await NetworkTool.putAsync<CXNoContent>(string.Format(branchModifyVersionUrl, branchId), parm);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }

        /// <summary>
        /// 已读所有通知
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> readAllNoticeAsync()
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                // With no user, CurrentUser.id throws inside the try and the method returns null.
                ret = await NetworkTool.putAsync<CXNoContent>(string.Format(readAllNotice, CurrentUser.id),null);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 已读所有通知
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> readAllNoticeAsync(string category)
        {
            CXResponse<CXNoContent> ret = null;
            Dictionary<string, object> parm = new Dictionary<string, object>();
            try
            {
                
                // This overload marks only one category as read. The request without a body,
                // above, sends no category.
                parm.Add("category", category);
                ret = await NetworkTool.putAsync<CXNoContent>(string.Format(readAllNoticeUrl, CurrentUser.id),parm);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 修改通知状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNotice>> setNoticeStatusAsync(string id,string status)
        {
            CXResponse<CXNotice> ret = null;
            try
            {
                ret = await NetworkTool.putAsync<CXNotice>(string.Format(setNoticeStatus, id,status), null);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 删除通知
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXNotice>> delNoticeAsync(string id)
        {
            CXResponse<CXNotice> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNotice>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXNotice>(string.Format(delNotice, id));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }


        public static async Task<CXResponse<CXUser>> activeUserAsync(string id,string code)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXUser> ret = null;
            try
            {
                parm.Add("code", code);
                ret = await NetworkTool.putAsync<CXUser>(string.Format(activeUserUrl,id), parm);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 从分支中删除幻灯片
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> delBranchSlideAsync(string branchId, string slideId)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNoContent>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXNoContent>(string.Format(branchExcludeSlideUrl, branchId, slideId));
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 添加幻灯片到分支
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXSlideVersion>> addBranchSlideAsync(string branchId, string versionId)
        {
            CXResponse<CXSlideVersion> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXSlideVersion>(CXError.notLogin, null);
                }
                ret = await NetworkTool.postAsync<CXSlideVersion>(string.Format(branchIncludeSlideUrl, branchId, versionId), null, true);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 通知客户端同步预览信息
        /// </summary>
        /// <param name="branchId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXPPTBranchDetail>> callBranchPreviewAsync(string branchId)
        {
            CXResponse<CXPPTBranchDetail> ret = null;
            try
            {
                ret = await NetworkTool.putAsync<CXPPTBranchDetail>(string.Format(CaldaVel.Utils.NetworkUtil.branchPreviewUrl, branchId), null);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 改变ppt文件成员 & 合伙人角色 owner admin member
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<pptUser>> changePptUserRole(string userId, string role)
        {
            CXResponse<pptUser> ret = null;
            try
            {
                ret = await NetworkTool.putAsync<pptUser>(string.Format(CaldaVel.Utils.NetworkUtil.pptChangeUserRoleUrl, userId, role), null);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 修改评论状态
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> changeSlideChatStatus(string chatId, string chatStatus)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                ret = await NetworkTool.putAsync<CXNoContent>(string.Format(slideChangeChatStatusUrl, chatId, chatStatus), null);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }
        /// <summary>
        /// 添加幻灯片负责人
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> assignSlideUser(string branchId, string slideId, string userId)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                ret = await NetworkTool.putAsync<CXNoContent>(string.Format(NetworkUtil.assignSlideUserUrl, slideId, userId), null);
            }
            catch (Exception ex)
            {

            }

            return ret;
        }
        /// <summary>
        /// 版本添加，前置页添加原子版回退
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXError>> modifyAtomVersion(string branchId, string versionId)
        {
            CXResponse<CXError> ret = null;
            try
            {
                ret = await NetworkTool.putAsync<CXError>(string.Format(branchAtomModifyVersionUrl, branchId, versionId), null);
            }
            catch (Exception ex)
            {
                log.Error("modifyAtomVersion", ex);
            }
            return ret;
                
        }
        /// <summary>
        /// 在分支上隐藏或显示幻灯片
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> modifySlideStatus(string branchId, string slideId, string status)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXNoContent> ret = null;
            try
            {
                parm.Add("branchId", branchId);
                parm.Add("slideId", slideId);
                parm.Add("value", status);
                ret = await NetworkTool.putAsync<CXNoContent>(string.Format(changeSlideStatus, branchId, slideId, status), null);
            }
            catch (Exception ex)
            {

            }

            return ret;
        }
        /// <summary>
        /// 分片上传 之前是先创建临时文件，然后在临时文件上上传，这种方式在插件内存限制的情况下会崩溃
        /// 现在改成这种，对接口进行了改造
        /// </summary>
        public static async Task<CXResponse<CXUploadedInfo>> uploadePPTSlice(int index, int total, object buffer, string hash, Int64 size)
        {
            Dictionary<string, object> parm = new Dictionary<string, object>();
            CXResponse<CXUploadedInfo> ret = null;
            try
            {
                parm.Add("index", index);
                parm.Add("total", total);
                parm.Add("hash", hash);
                parm.Add("size", size);
                parm.Add("file", buffer);
                // The buffer object is sent as the "file" field next to the slice's index, total,
                // hash and size.
                ret = await NetworkTool.putAsync<CXUploadedInfo>(string.Format(uploadFileBySliceUrl, CurrentUser.id), parm);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }

        /// <summary>
        /// 获取用户详情
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<CXUser>> getUserDetailAsync()
        {
            CXResponse<CXUser> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXUser>(CXError.notLogin, null);
                }
                // This is the same session GET as getAuthDetailAsync.
                ret = await NetworkTool.getAsync<CXUser>(NetworkUtil.loginUrl);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }

        /// <summary>
        /// 校验登录
        /// </summary>
        /// <returns></returns>
        public static bool CheckLogin()
        {
            // All three must hold: the login flag, a user, and a non-empty token.
            return UserUtil.IsLogin && CurrentUser != null && !string.IsNullOrEmpty(NetworkTool.authToken);
        }

        /// <summary>
        /// 获取最新版本信息，是否有新版本、是否强制更新
        /// </summary>
        /// <returns></returns>
        public static async Task<UpdateInfo> HasNewVersion()
        {
            try
            {
                // The shared ThisAddIn.UpdateInfo object is changed in place and returned, so
                // every caller sees the same instance.
                ThisAddIn.UpdateInfo.IsUpdate = await CommonUtil.NeedUpdate();
                // forceUpdate is stored as 1 or 0, not as a bool.
                ThisAddIn.UpdateInfo.forceUpdate = PPTUtil.ForceUpdated ? 1 : 0;
                // The info URL is the configured base with the update file name appended directly,
                // so the base must end with its own separator.
                ThisAddIn.UpdateInfo.UpdateInfoUrl = ConfigurationManager.AppSettings["UpdateVersionUrl"] + UpdateInfo.UpdateInfoFile;
            }
            catch (Exception ex)
            {
                log.Error("HasNewVersion", ex);
            }
            // On failure, the object is returned with whatever fields were already set.
            return ThisAddIn.UpdateInfo;
        }

        /// <summary>
        /// 删除文件分支
        /// </summary>
        /// <param name="branchId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<CXNoContent>> delDocumentBranchAsync(string branchId)
        {
            CXResponse<CXNoContent> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<CXNoContent>(CXError.notLogin, null);
                }
                ret = await NetworkTool.delAsync<CXNoContent>(string.Format(delDocumentBranchUrl, branchId));
            }
            catch (Exception ex)
            {
                log.Error("delDocumentBranchAsync", ex);
            }
            return ret;
        }

        /// <summary>
        /// 获取文稿幻灯片的指派用户，多个用户以逗号分隔，没有指派用户时为 "0"
        /// </summary>
        /// <param name="hwnd">文稿窗口句柄</param>
        /// <param name="pptId"></param>
        /// <returns></returns>
        public static async Task<CXResponse<string>> getAssignUserAsync(int hwnd, string pptId = "")
        {
            CXResponse<string> ret = null;
            string branchId = null;
            try
            {
                // PowerPoint window collections are 1-based, so i runs from 1 to Count inclusive.
                for (int i = 1; i <= PPTApp.App.Windows.Count; i++)
                {
                    // The window is matched by its handle. If no window matches, only the pptId
                    // argument is used.
                    if (PPTApp.App.Windows[i].HWND == hwnd)
                    {
                        Presentation doc = PPTApp.App.Windows[i].Presentation;
                        if (string.IsNullOrEmpty(pptId))
                        {
                            // The document's id tag is used only when no pptId is passed.
                            pptId = doc.Tags[ConstUtil.PPTKey];
                        }
                        branchId = doc.Tags[ConstUtil.PPTBranchKey];
                        break;
                    }
                }
                if (string.IsNullOrEmpty(branchId) && !string.IsNullOrEmpty(pptId))
                {
                    // Without a branch tag, the id is pptId with "B1" appended. For example, "P42"
                    // becomes "P42B1".
                    branchId = pptId + "B1";
                }
                List<string> userIds = new List<string>();
                if (!string.IsNullOrEmpty(branchId))
                {
                    // Up to 1000 slides are read in a single page.
                    CXResponse<CXPPTSlideItem[]> res = await getDocBranchSlides(branchId, "", 0, 1000);
                    if (res != null && res.result != null)
                    {
                        // Only non-empty user ids are kept, each once.
                        userIds = res.result.Where(p => !string.IsNullOrEmpty(p.userId)).Select(p => p.userId).Distinct().ToList();
                    }
                }
                // Ids are joined with commas, for example "u1,u2". "0" means no slide has a user.
                // When the branch request fails, the result is also "0".
                ret = new CXResponse<string>(null, userIds.Count > 0 ? string.Join(",", userIds) : "0");
            }
            catch (Exception ex)
            {
                log.Error("getAssignUserAsync", ex);
            }
            return ret;
        }

        /// <summary>
        /// 获取未读通知数量
        /// </summary>
        /// <returns></returns>
        public static async Task<CXResponse<int>> getUnReadNoticeCntAsync()
        {
            CXResponse<int> ret = null;
            try
            {
                if (CurrentUser == null)
                {
                    ret = new CXResponse<int>(CXError.notLogin, 0);
                }
                // The request is sent even when the user is not logged in. A null response throws
                // and the method returns null.
                CXResponse<CXNotice[]> res = await NetworkTool.getAsync<CXNotice[]>(unreadNoticeUrl);
                // The URL asks for at most 500 notices, so the count reported never goes above
                // 500.
                ret = new CXResponse<int>(res.error, res.result != null ? res.result.Length : 0);
            }
            catch (Exception ex)
            {
                log.Error("getUnReadNoticeCntAsync", ex);
            }
            return ret;
        }

        public static string GetRegisterUrl()
        {
            return ConfigurationManager.AppSettings["RegisterUrl"];
        }
        public static string RegisterUrl
        {
            // Unlike the URL fields, this reads the configuration on every access.
            get => GetRegisterUrl();
        }


        /// <summary>
        /// 登陆接口
        /// </summary>
        static string loginUrl = CXAPIUrl + "/session";

        /// <summary>
        /// 用户PPT列表
        /// </summary>
        static string pptListUrl = CXAPIUrl + "/users/{0}/ppts?_includes=snapImages,creator,branch&_sort=-createdAt&_startIndex={1}&_endIndex={2}&_maxResults=20{3}";
        /// <summary>
        /// 分支详情
        /// </summary>
        static string pptBranchDetailUrl = CXAPIUrl + "/branchs/{0}?_includes=versions";
        /// <summary>
        /// 分支幻灯片
        /// </summary>
        static string branchSlidesUrl = CXAPIUrl + "/branchs/{0}/slides?_includes=version&_startIndex={1}&_maxResults={2}{3}";
        /// <summary>
        /// 分支幻灯片ids
        /// </summary>
        static string branchSlideIdsUrl = CXAPIUrl + "/branchs/{0}/slides?ids={1}";
        /// <summary>
        /// 分支待处理幻灯
        /// </summary>
        static string pptBranchSlidesUrl = CXAPIUrl + "/ppts/{0}/slides?_includes=version&branchId={1}&userId={2}&status!=done&_startIndex={3}&_maxResults={4}";
        /// <summary>
        /// 合伙人文件列表
        /// </summary>
        static string collaPptListUrl = CXAPIUrl + "/spaces/{0}/docs?_includes=creator&_startIndex={1}&_maxResults={2}&unsolvedSlideNum_gt=0&doc.deletedAt=.null.&doc.id!={3}";
        /// <summary>
        /// 上传文件代理
        /// </summary>
        static string uploadFileUrl = CXAPIUrl + "/users/{0}/files?name={1}";

        /// <summary>
        /// 上传文件代理带分片
        /// </summary>
        static string uploadFileBySliceUrl = CXAPIUrl + "/users/{0}/files/slices";

        static string uploadMergeFileSliceUrl = CXAPIUrl + "/users/{0}/files/slices";
        /// <summary>
        /// 分享详情
        /// </summary>
        static string shareDetailUrl = CXAPIUrl + "/shares/{0}";
        /// <summary>
        /// 开启分享链接
        /// </summary>
        static string openShareUrl = CXAPIUrl + "/docs/{0}/shares";
        /// <summary>
        /// 分享链接相关操作
        /// </summary>
        static string setShareUrl = CXAPIUrl + "/docs/{0}/shared/{1}";
        /// <summary>
        /// 发布文件
        /// </summary>
        static string publishDocUrl = CXAPIUrl + "/branchs/{0}/publish";
        /// <summary>
        /// 更新文档发布时间
        /// </summary>
        static string updateReleaseUrl = CXAPIUrl + "/shares/{0}/release";
        /// <summary>
        /// 新增PPT
        /// </summary>
        static string addPPTUrl = CXAPIUrl + "/users/{0}/ppts";
        /// <summary>
        /// 新增PPT
        /// </summary>
        static string addPPTTaskUrl = CXAPIUrl + "/tasks/ppts";
        /// <summary>
        /// 删除PPT
        /// </summary>
        static string removePPTUrl = CXAPIUrl + "/ppts/{0}";
        /// <summary>
        /// 获取验证码
        /// </summary>
        static string sendIdentifyingCodeUrl = CXAPIUrl + "/demands/sessions";
        /// <summary>
        /// 微信登录
        /// </summary>
        static string webchatUserUrl = CXAPIUrl + "/wechat/{0}/session";
        /// <summary>
        /// 幻灯片详情
        /// </summary>
        static string slideDetailUrl = CXAPIUrl + "/slides/{0}";
        /// <summary>
        /// 幻灯片上传
        /// </summary>
        static string addSlideVersionUrl = CXAPIUrl + "/slides/{0}/versions";
        /// <summary>
        /// 添加分支幻灯片
        /// </summary>
        static string addBranchSlideUrl = CXAPIUrl + "/branchs/{0}/slides";
        /// <summary>
        /// _maxResults=999 loads a branch's slides in one page. The {1} slot follows a literal
        /// "&amp;".
        /// </summary>
        static string branchSlideDetailUrl = CXAPIUrl + "/branchs/{0}/slides?_maxResults=999&{1}";
        /// <summary>
        /// 获取文件用户信息
        /// </summary>
        static string userDetailUrl = CXAPIUrl + "/users/{0}";
        /// <summary>
        /// 查找片段
        /// </summary>
        static string findClipUrl = CXAPIUrl + "/clips/hash/{0}/bytes/{1}/{2}";


        /// <summary>
        /// 用户模板列表
        /// </summary>
        static string templatesUrl = CXAPIUrl + "/spaces/{0}/templates?_maxResults=99";
        /// <summary>
        /// 用户模板
        /// </summary>
        static string templateDetailUrl = CXAPIUrl + "/templates/{0}";
        /// <summary>
        /// 下载仓字体
        /// </summary>
        static string CXFontListUrl = CXAPIUrl + "/Fonts";
        /// <summary>
        /// 幻灯片负责人
        /// </summary>
        static string slideAssignUser = CXAPIUrl + "/slides/{0}/users/{1}";
        /// <summary>
        /// 备注
        /// </summary>
        static string slideModifyNotesUrl = CXAPIUrl + "/slides/{0}/notes";
        /// <summary>
        /// 删除幻灯片负责人
        /// </summary>
        static string removeSlideAssignUser = CXAPIUrl + "/branchs/{0}/slides/{1}/users";
        /// <summary>
        /// 修改状态
        /// </summary>
        static string changeSlideStatus = CXAPIUrl + "/branchs/{0}/slides/{1}/status/{2}";
        /// <summary>
        /// 我的素材
        /// </summary>
        static string resourceUrl = CXAPIUrl + "/spaces/{0}/resources?_startIndex={1}&_maxResults=20&_includes=creator&_sort=-createdAt";
        /// <summary>
        /// 素材详细
        /// </summary>
        static string resourceDetailUrl = CXAPIUrl + "/resources/{0}";
        /// <summary>
        /// 公共素材
        /// </summary>
        static string cxResourceUrl = CXAPIUrl + "/resources?_startIndex={0}&_maxResults=20&_includes=creator&_sort=-createdAt";
        /// <summary>
        /// 添加用户点赞
        /// </summary>
        static string addUserLikeUrl = CXAPIUrl + "/slides/{0}/users/likes/{1}";
        /// <summary>
        /// 删除赞和倒赞
        /// </summary>
        static string delUserLikeUrl = CXAPIUrl + "/slides/{0}/users/likes/{1}";
        /// <summary>
        /// 查看用户点赞
        /// </summary>
        static string userLikeListUrl = CXAPIUrl + "/slides/{0}/users/likes?creatorId={1}";
        /// <summary>
        /// 添加文件回退
        /// </summary>
        static string recoverVersionUrl = CXAPIUrl + "/versions/{0}/recover";
        /// <summary>
        /// 版本详情
        /// </summary>
        static string versionDetailUrl = CXAPIUrl + "/versions/{0}?_includes=pageNo";
        /// <summary>
        /// 分支幻灯片排序
        /// </summary>
        static string branchModifyVersionUrl = CXAPIUrl + "/branchs/{0}/versions";
        /// <summary>
        /// 从分支排除幻灯片
        /// </summary>
        static string branchExcludeSlideUrl = CXAPIUrl + "/branchs/{0}/slides/{1}";
        /// <summary>
        /// 添加幻灯片到分支
        /// </summary>
        static string branchIncludeSlideUrl = CXAPIUrl + "/branchs/{0}/versions/{1}";
        /// <summary>
        /// This template matches branchIncludeSlideUrl, but modifyAtomVersion sends a PUT to it,
        /// not a POST.
        /// </summary>
        static string branchAtomModifyVersionUrl = CXAPIUrl + "/branchs/{0}/versions/{1}";
        static string pptMemberListUrl = CXAPIUrl + "/ppts/{0}/users?_includes=user";
        /// <summary>
        /// 添加幻灯片负责人
        /// </summary>
        static string assignSlideUserUrl = CXAPIUrl + "/slides/{0}/users/{1}";
        /// <summary>
        /// 幻灯片版本列表
        /// </summary>
        static string slideVersionUrl = CXAPIUrl + "/slides/{0}/versions?_includes=creator&_startIndex={1}&_endIndex={2}&_maxResults={3}{4}";
        /// <summary>
        /// 获取幻灯片审阅列表
        /// </summary>
        static string slideChatListUrl = CXAPIUrl + "/slides/{0}/chats?status={1}&_includes=creator,mentionUsers&_sort=status%2C-createdAt&repliedId=.null.&_maxResults=100";
        /// <summary>
        /// 获取幻灯片评论详情
        /// </summary>
        static string slideOpenedChatUrl = CXAPIUrl + "/slides/{0}/chats?status=opened&_includes=creator,mentionUsers&_sort=status%2C-createdAt&repliedId=.null.&_maxResults=1";
        /// <summary>
        /// 添加评论
        /// </summary>
        static string slideAddChatUrl = CXAPIUrl + "/slides/{0}/chats";
        /// <summary>
        /// 删除评论
        /// </summary>
        static string slideDelChatUrl = CXAPIUrl + "/chats/{0}";
        /// <summary>
        /// 删除回复
        /// </summary>
        static string slideDelReplyUrl = CXAPIUrl + "/replies/{0}";
        /// <summary>
        /// 修改评论/回复状态
        /// </summary>
        static string slideChangeChatStatusUrl = CXAPIUrl + "/chats/{0}/status/{1}";
        /// <summary>
        /// 添加ppt用户成员
        /// </summary>
        static string addPptUserUrl = CXAPIUrl + "/ppts/{0}/users";
        /// <summary>
        /// 改变PPT成员角色
        /// </summary>
        static string pptChangeUserRoleUrl = CXAPIUrl + "/ppts/users/{0}/role/{1}";
        /// <summary>
        /// 通过手机号获取用户详情
        /// </summary>
        static string userInfoUrl = CXAPIUrl + "/users/mobiles/{0}/info";
        /// <summary>
        /// 用户分支退回插件预览页通知
        /// </summary>
        static string branchPreviewUrl = CXAPIUrl + "/branchs/{0}/preview";
        /// <summary>
        /// 删除PPT成员
        /// </summary>
        static string delUserRoleUrl = CXAPIUrl + "/ppts/users/{0}";
        /// <summary>
        /// 用户注册
        /// </summary>
        static string registerUserUrl = CXAPIUrl + "/users";
        /// <summary>
        /// 注册用户激活
        /// </summary>
        static string activeUserUrl = CXAPIUrl + "/users/{0}/activation";
        /// <summary>
        /// 获取消息通知
        /// </summary>
        internal static string userNoticeUrl = CXAPIUrl + "/users/{0}/notices?_startIndex={1}&_maxResults=20&_sort=status%2C-createdAt&_includes=creator{2}{3}";
        /// <summary>
        /// 批量获取通知
        /// </summary>
        internal static string userUnreadNoticeUrl = CXAPIUrl + "/users/{0}/notices?ids={1}&status=unread&_maxResults=100";
        /// <summary>
        /// 获取最新通知：消息缓存时间拉取
        /// </summary>
        internal static string userCachNoticeUrl = CXAPIUrl + "/users/{0}/notices?_startIndex={1}&_maxResults=20&_sort=status%2C-createdAt&createdAt_gt=2022-11-29T10:21:00.000Z&_includes=creator{2}{3}";
        /// <summary>
        /// 全部已读
        /// </summary>
        static string readAllNotice = CXAPIUrl + "/users/{0}/notices/status/read";
        /// <summary>
        /// 全部已读
        /// </summary>
        static string readAllNoticeUrl = CXAPIUrl + "/users/{0}/notices/status/read";
        /// <summary>
        /// 修改消息状态
        /// </summary>
        static string setNoticeStatus = CXAPIUrl + "/notices/{0}/status/{1}";
        /// <summary>
        /// 删除消息通知
        /// </summary>
        static string delNotice = CXAPIUrl + "/notices/{0}";
        /// <summary>
        /// 获取任务详情
        /// </summary>
        static string taskDetailUrl = CXAPIUrl + "/tasks/{0}";
        /// <summary>
        /// 获取taskid
        /// </summary>
        static string pptMapUrl = CXAPIUrl + "/ppts/{0}/id/maps";

        /// <summary>
        /// 获取文件信息
        /// </summary>
        static string pptDetail = CXAPIUrl + "/ppts/{0}?_includes=branch";
        /// <summary>
        /// 回复幻灯片评论
        /// </summary>
        static string replyChatUrl = CXAPIUrl + "/chats/{0}/replies?_includes=creator&_maxResults=100";
        /// <summary>
        /// 获取登录用二维码
        /// </summary>
        static string qrcodeUrl = CXAPIUrl + "/wechat/login/qrcode";
        /// <summary>
        /// 用户扫码监测
        /// </summary>
        static string checkWebchatUrl = CXAPIUrl + "/wechat/login/check?uid={0}";
        /// <summary>
        /// 获取文件列表
        /// </summary>
        static string superDocListUrl = CXAPIUrl + "/users/{0}/docs?_includes=creator&_sort=-updatedAt&doc.deletedAt=.null.&_startIndex={1}&_maxResults=20&doc.ext={2}";
        /// <summary>
        /// 删除文件
        /// </summary>
        static string delDocUrl = CXAPIUrl + "/docs/{0}";
        /// <summary>
        /// 删除文件分支
        /// </summary>
        static string delDocumentBranchUrl = CXAPIUrl + "/branchs/{0}";
        /// <summary>
        /// 用户删除文件
        /// </summary>
        static string delDocUserUrl = CXAPIUrl + "/docs/users/{0}";
        /// <summary>
        /// 添加文件
        /// </summary>
        static string addDoctUrl = CXAPIUrl + "/spaces/{0}/docs";
        /// <summary>
        /// 升级为superdoc
        /// </summary>
        static string upgradeToSuperDocUrl = CXAPIUrl + "/docs/{0}/super";
        /// <summary>
        /// 获取文件详情
        /// </summary>
        static string docDetailUrl = CXAPIUrl + "/docs/{0}";
        /// <summary>
        /// 获取文件成员列表
        /// </summary>
        static string docMemberListUrl = CXAPIUrl + "/docs/{0}/users?_includes=user";
        /// <summary>
        /// 添加文件成员
        /// </summary>
        static string docAddMemberUrl = CXAPIUrl + "/docs/{0}/users";
        /// <summary>
        /// 删除文件成员
        /// </summary>
        static string delDocMemberUrl = CXAPIUrl + "/docs/users/{0}";
        /// <summary>
        /// 改变文件成员角色
        /// </summary>
        static string changeDocMemberRoleUrl = CXAPIUrl + "/docs/users/{0}/role/{1}";
        /// <summary>
        /// 调换分支幻灯片顺序
        /// </summary>
        static string changeBranchSlidesOrderUrl = CXAPIUrl + "/branchs/{0}/orders/slides";
        /// <summary>
        /// 获取合伙人列表
        /// </summary>
        static string collaboratorsListUrl = CXAPIUrl + "/users/{0}/collaborators?_maxResults=200";
        /// <summary>
        /// 添加文件审核人
        /// </summary>
        static string addDocReviewerUrl = CXAPIUrl + "/docs/{0}/reviewers";
        /// <summary>
        /// 获取文件审核人列表
        /// </summary>
        static string docReviewersUrl = CXAPIUrl + "/docs/{0}/reviewers?_maxResults=2000";
        /// <summary>
        /// 刷新文件审核人token
        /// </summary>
        static string refreshReviewerTokenUrl = CXAPIUrl + "/reviewers/{0}/token";
        /// <summary>
        /// 开启邀请
        /// </summary>
        static string inviteUrl = CXAPIUrl + "/docs/users/{0}/invite";
        /// <summary>
        /// 关闭邀请
        /// </summary>
        static string closeInviteUrl = CXAPIUrl + "/docs/users/{0}/invite";
        /// <summary>
        /// 获取各类型消息
        /// </summary>
        static string latestNoticeUrl = CXAPIUrl + "/users/{0}/notices?_includes=creator&_maxResults=100&_sort=status%2C-createdAt{1}";
        /// <summary>
        /// 获取未读通知
        /// </summary>
        static string unreadNoticeUrl = CXAPIUrl + "/notices?_maxResults=500&status=unread";
        /// <summary>
        /// 获取用户所有的空间
        /// </summary>
        static string userSpacesUrl = CXAPIUrl + "/users/{0}/spaces?_includes=invitee";
        /// <summary>
        /// 切换空间
        /// </summary>
        static string selectSpaceUrl = CXAPIUrl + "/spaces/{0}/selected";
        /// <summary>
        /// 用户空间获取文件列表
        /// </summary>
        static string spaceMyDocUrl = CXAPIUrl + "/spaces/{0}/my/docs?_includes=creator&_sort=-updatedAt&deletedAt=.null.&_startIndex={1}&_maxResults=20&type=ppt";
        /// <summary>
        /// 用户空间获取分享文件列表
        /// </summary>
        static string spaceSharedDocUrl = CXAPIUrl + "/spaces/{0}/shared/in/docs?_includes=creator&_sort=-updatedAt&_startIndex={1}&_maxResults=20&doc.type=ppt";
        /// <summary>
        /// 获取空间的用户
        /// </summary>
        static string teamUsersUrl = CXAPIUrl + "/teams/{0}/users?_startIndex=0&_maxResults=200&_includes=user";
        /// <summary>
        /// 搜索历史版本
        /// </summary>
        static string searchVersionsUrl = CXAPIUrl + "/spaces/{0}/search/versions?_includes=creator&deleted=no&_startIndex={1}&_maxResults=10&q={2}";
        /// <summary>
        /// 上传日志
        /// </summary>
        static string uploadLogUrl = CXAPIUrl + "/users/{0}/logs";
        /// <summary>
        /// 获取文件最新发布
        /// </summary>
        static string docLatestUrl = CXAPIUrl + "/docs/{0}/releases/LATEST";
        /// <summary>
        /// 获取上传文件token
        /// </summary>
        static string uploadFileTokenUrl = CXAPIUrl + "/spaces/{0}/files/auths";


        /// <summary>
        /// 获取AI数据
        /// </summary>
        public static string AIUrl = CXAPIUrl + "/spaces/{0}/gezhe/contents";
        /// <summary>
        /// 获取空间详情
        /// </summary>
        static string SpaceDetailUrl = CXAPIUrl + "/spaces/{0}";
        /// <summary>
        /// 获取空间套餐
        /// </summary>
        static string SpacePackageUrl = CXAPIUrl + "/spaces/{0}/packages";
        /// <summary>
        /// AI 生成PPT
        /// </summary>
        static string AIGenPPTUrl = CXAPIUrl + "/spaces/{0}/gezhe/docs/slides";
        /// <summary>
        /// 生成PPT
        /// </summary>
        public static string AIGenOutlineUrl = CXAPIUrl + "/spaces/{0}/gezhe/docs/outline";
        /// <summary>
        /// 获取片段详情
        /// </summary>
        public static string ClipMeta = CXAPIUrl + "/clips/meta";
        /// <summary>
        /// 当前文档用户
        /// </summary>
        public static CXUser CurrentUser { get; internal set; } = null;
        /// <summary>
        /// 当前文档用户
        /// </summary>
        public static ObservableCollection<CXUser> _userList = new ObservableCollection<CXUser>();
        /// <summary>
        /// 微信当前文档用户
        /// </summary>
        public static WechatUser CurrentWechatUser { get; internal set; } = null;
        /// <summary>
        /// ETag 保存字典
        /// </summary>
        private static SortedDictionary<int, string> _eTagDic = new SortedDictionary<int, string>();
        /// <summary>
        /// 有分片上传失败
        /// </summary>
        private static bool _sliceFailed;

        //日志对象
        private static LogUtil log = new LogUtil("CaldaVel.Utils.NetworkUtil");
    }
   
}

/*
 * Holds the signed-in user's state and enforces storage limits. Login data is serialized to JSON,
 * encrypted and written to application settings. Quota checks read limits from
 * NetworkUtil.CurrentUser, which UpdateUserStatus refreshes from the server. When a limit is
 * exceeded, a CXMessage is shown over the PowerPoint window, and its OK button opens the pricing
 * page through GotoPrice. IsValidSpace leaves a team status message in CXRibbon._spaceMsg.
 */
using CaldaVel.Entity;
using CaldaVel.Properties;
using CaldaVel.View.CXMessage;
using NAudio.SoundFont;
using NLog;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using CaldaVel.Entity;
using System.Configuration;
using CaldaVel.Entity;

namespace CaldaVel.Utils
{
    public class UserUtil
    {
        private static LogUtil log = new LogUtil("CaldaVel.UserUtil");
        private const string LOGIN_USER_FILE = "User.dat";
        private static string LoginUserFilePath = AppPath + LOGIN_USER_FILE;
        private static bool _isLogin = false;
        private static string _appPath = null;
        public static bool IsLogin
        {
            get { return _isLogin; }
            set { _isLogin = value; }
        }

        /// <summary>
        /// 当前登录用户ID
        /// </summary>
        public static string UserId
        {
            // Null whenever NetworkUtil.CurrentUser is null, so callers must check before using it
            // as an id.
            get { return NetworkUtil.CurrentUser == null ? null : NetworkUtil.CurrentUser.id; }
        }

        public static string AppPath
        {
            get
            {
                if (_appPath == null)
                {
                    _appPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase) + "\\";
                    // Dropping the first six characters removes the file:\ prefix, which leaves
                    // C:\Addin\ in the example.
                    _appPath = _appPath.Substring(6);
                }
                return _appPath;
            }
        }

        /// <summary>
        /// Replaces the stored account: the user object is serialized to JSON, encrypted with
        /// EncrypUtil.EncryptForUser and written with the device UUID, then persisted. The user
        /// type is always stored as "2".
        /// </summary>
        public static void SaveUserInfo<T>(T user)
        {
            // Reset first returns every setting to its default, so earlier values that are not
            // written again below are lost.
            Settings.Default.Reset();
            string value = EncrypUtil.EncryptForUser(System.Text.Json.JsonSerializer.Serialize(user));
            Settings.Default.userType = 2.ToString();
            Settings.Default.accountInfo = value;
            Settings.Default.UUID = CommonUtil.UUID;
            Settings.Default.Save();
        }

        /// <summary>
        /// Downloads the avatar into Resources\avatar.jpg under the app folder. It returns true
        /// whatever DownloadFileAsync reports, and an exception from the download reaches the
        /// caller.
        /// </summary>
        public static async Task<bool> FillUserAvatar(string avatarPath, string userName)
        {
            string tempFile = CommonUtil.GetAppPath() + "\\Resources\\avatar.jpg";
            await NetworkTool.DownloadFileAsync(avatarPath, tempFile);
            return true;
        }

        public static bool IsEnoughSpace(int fileSize)
        {
            bool flag = true;
            CXMessage cXMessage = null;
            string type = "professional";
            // fileSize is in KB, matching usedDiskKB, and the MB quota is scaled by 1024. With a
            // 1024 MB quota and 1,040,000 KB used, a 9,000 KB file is rejected because 1,048,576 <
            // 1,049,000.
            if (NetworkUtil.CurrentUser.maxDiskMB * 1024 < NetworkUtil.CurrentUser.usedDiskKB + fileSize)
            {
                flag = false;
                // Only Personal and PersonalPro users get an upgrade prompt, with PersonalPro sent
                // to the team plan. Any other type returns false with no dialog, and accepting the
                // prompt does not change the result.
                if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.Personal))
                {
                    cXMessage = new CXMessage(EMessageType.info, "升级会员", "可用容量不足。免费会员可用容量为 " + (NetworkUtil.CurrentUser.maxDiskMB / (1024 )).ToString() + "G，升级会员可扩展容量至 30G。", hasCancel: true, "升级会员");
                }
                else if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.PersonalPro))
                {
                    type = "team";
                    cXMessage = new CXMessage(EMessageType.info, "升级团队版", "可用容量不足。免费会员可用容量为 " + (NetworkUtil.CurrentUser.maxDiskMB / (1024)).ToString() + "G，升级会员可扩展容量至 100G+。", hasCancel: true, "了解团队版");
                }

                if (cXMessage != null && cXMessage.ShowDialog(PPTApp.Instance) == DialogResult.OK)
                {
                    GotoPrice(type);
                }
            }

            return flag;
        }

        /// <summary>
        /// Checks in order whether the active presentation is encrypted or damaged, whether it has
        /// more than ConstUtil.MaxSlideCount slides, whether the file fits the remaining quota, and
        /// whether it is within the per-document limit. The first failure shows a warning and
        /// returns false.
        /// </summary>
        public static bool IsEnoughSpace(string filePath)
        {
            bool flag = true;
            CXMessage cXMessage = null;

            // The length is read before the try block, so a missing file throws to the caller
            // instead of being logged. num is the size in whole KB, rounded down.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
            long num = fileInfo.Length / 1024;

            string type = "professional";

            Microsoft.Office.Interop.PowerPoint.Presentation presentation = PPTApp.App.ActivePresentation;
            try
            {
                if (PPTUtil.IsEncryptPPT())
                {
                    cXMessage = new CXMessage(EMessageType.warning, "上传文稿", "文件已加密或损坏。");
                    cXMessage.ShowDialog(PPTApp.Instance);
                    return false;
                }

                if (presentation.Slides.Count > ConstUtil.MaxSlideCount)
                {
                    cXMessage = new CXMessage(EMessageType.warning, "上传文稿", "文件超过300页。");
                    cXMessage.ShowDialog(PPTApp.Instance);
                    return false;
                }

                // Same KB comparison as the int overload. The per-document limit is only checked
                // when the total quota is fine, so a file over both limits gets only the quota
                // prompt.
                if (NetworkUtil.CurrentUser.maxDiskMB * 1024 < NetworkUtil.CurrentUser.usedDiskKB + num)
                {
                    flag = false;
                    if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.Personal))
                    {
                        cXMessage = new CXMessage(EMessageType.warning, "升级会员", "可用容量不足。免费会员可用容量为 " + (NetworkUtil.CurrentUser.maxDiskMB / (1024 )).ToString() + "G，升级会员可扩展容量至 30G。", hasCancel: true, "升级会员");
                    }
                    else if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.PersonalPro))
                    {
                        cXMessage = new CXMessage(EMessageType.warning, "升级团队版", "可用容量不足。免费会员可用容量为 " + (NetworkUtil.CurrentUser.maxDiskMB / (1024 )).ToString() + "G，升级会员可扩展容量至 100G+。", hasCancel: true, "了解团队版");
                        type = "team";
                    }

                    if (cXMessage != null && cXMessage.ShowDialog(PPTApp.Instance) == DialogResult.OK)
                    {
                        GotoPrice(type);
                    }
                }
                else if (num / 1024 > NetworkUtil.CurrentUser.maxPerDocSizeMB)
                {
                    flag = false;
                    // num / 1024 is the size in whole MB. Free users above their limit are offered
                    // the paid plan up to 300 MB and the team plan above that; for example, a 350
                    // MB file on a 50 MB limit gets the team prompt.
                    if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.Personal) && num / 1024 <= 300)
                    {
                        cXMessage = new CXMessage(EMessageType.warning, "升级会员", "您当前是免费用户，仅支持上传 " + NetworkUtil.CurrentUser.maxPerDocSizeMB + "M 以下文稿。升级会员后可上传 300M 文稿。", hasCancel: true, "升级会员");
                    }
                    else if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.Personal) && num / 1024 > 300)
                    {
                        cXMessage = new CXMessage(EMessageType.warning, "升级团队版", "您当前是免费用户，仅支持上传 " + NetworkUtil.CurrentUser.maxPerDocSizeMB + "M 以下文稿。升级为「团队版」后可上传 1G 文稿。", hasCancel: true, "了解团队版");
                        type = "team";
                    }
                    else if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.PersonalPro))
                    {
                        cXMessage = new CXMessage(EMessageType.warning, "升级团队版", "仅支持上传 " + NetworkUtil.CurrentUser.maxPerDocSizeMB + "M 以下文稿。升级为「团队版」后可上传 1G 文稿。", hasCancel: true, "了解团队版");
                        type = "team";
                    }

                    if (cXMessage != null && cXMessage.ShowDialog(PPTApp.Instance) == DialogResult.OK)
                    {
                        GotoPrice(type);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and flag is returned as set so far, so it is true if the
                // failure came before a size check failed.
                log.Error("IsEnoughSpace", ex);
            }

            return flag;
        }

        /// <summary>
        /// The argument is a plan name appended after pricing/ to the CXPriceUrl app setting, e.g.
        /// pricing/team. Process.Start opens the result with the shell's default handler.
        /// </summary>
        public static void GotoPrice(string url = "professional")
        {
            string url1 = ConfigurationManager.AppSettings["CXPriceUrl"] + "pricing/" + url;
            System.Diagnostics.Process.Start(url1);
        }

        /// <summary>
        /// Copies the disk quota, type, document count limit and per-document size limit into
        /// CurrentUser; usedDiskKB is not refreshed. Failures are swallowed and true is returned
        /// regardless, so old limits stay in place.
        /// </summary>
        public static async Task<bool> UpdateUserStatus()
        {
            try
            {
                var res = await NetworkUtil.getUserDetailAsync();
                NetworkUtil.CurrentUser.maxDiskMB = res.result.maxDiskMB;
                NetworkUtil.CurrentUser.type = res.result.type;
                NetworkUtil.CurrentUser.maxDocsNum = res.result.maxDocsNum;
                NetworkUtil.CurrentUser.maxPerDocSizeMB = res.result.maxPerDocSizeMB;
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Returns false and sets CXRibbon._spaceMsg to the reason when the current space is
        /// missing from the server's list or the membership is suspended. A null response or result
        /// leaves the message untouched and returns true.
        /// </summary>
        public static async Task<bool> IsValidSpace()
        {
            bool isValid = true;
            var resp = await NetworkUtil.getUserSpaces();
            if(resp != null && resp.result != null)
            {
                var cur = resp.result.Where(p => p.id.Equals( NetworkUtil.CurrentUser.curSpaceId)).FirstOrDefault();
                if(cur == null)
                {
                    CXRibbon._spaceMsg = "该账号已被移除本团队。";
                    isValid = false;
                }
                else if (cur.memberStatus.Equals(ETeamMemberStatus.suspended.ToString()))
                {
                    CXRibbon._spaceMsg = "该账号已被暂停进入本团队。";
                    isValid = false;
                }
                else
                {
                    CXRibbon._spaceMsg = "";
                }
            }
            return isValid;
        }
    }
}

/*
 * Static helpers shared across the add-in: a table of prompt texts, shared counters and caches in
 * public static fields, input checks, DPI-based window sizing, update checking, notice text
 * building, and PowerPoint selection and package handling. All state lives in static fields, so
 * every caller sees the same NoticeList, DocDic, counters and lazily cached UUID and OS name.
 * NeedUpdate downloads a version description, copies its fields into ThisAddIn.UpdateInfo and
 * compares versions, and fetches the new package only when its path stays inside the temp
 * directory. Both RemoveElementFromSlide overloads clear and refill PPTUtil.meidaList, so that
 * list must be read after one finishes and before the next one starts. FreezeControl keeps a
 * per-control flag so that each freeze pairs with its matching unfreeze.
 */
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Resources = CaldaVel.Properties.Resources;
using System.Net.Http;
using CaldaVel.Entity;
using System.Windows.Documents;

namespace CaldaVel.Utils
{
    public static class CommonUtil
    {
        /// <summary>
        /// Logger shared by every method here; only NeedUpdate and PlaySound write to it.
        /// </summary>
        private static LogUtil log = new LogUtil("CaldaVel.Utils.CommonUtil");
        /// <summary>
        /// Observable so that bound WPF views update when notices are added or removed.
        /// </summary>
        public static ObservableCollection<CXNotice> NoticeList = new ObservableCollection<CXNotice>();

        public static int UnreadNoticeCnt { get; set; } = 0;
        public static int SuperDocCnt = 0;
        public static int VersionCnt = 0;
        public static int CollaCnt = 0;
        public static int OpenedChatCnt { get; set; } = 0;
        public static int ClosedChatCnt { get; set; } = 0;
        public static int SearchSlideCnt = 0;
        public static int GeneVersion = 1;
        public static string ActiveDocId;
        public static System.Windows.ResourceDictionary ResourceDict;
        public static string ShareId;
        public static CXSlideVersion uploadSlide;
        public static bool CacheEnabled = false;
        // 超级文档面板是否需要重新加载
        public static bool SuperDocHasReload = false;
        /// <summary>
        /// Backing field for UUID; null means it has not been computed yet.
        /// </summary>
        private static string _uuid = null;
        // 提示信息
        private static Dictionary<string, string> _msgDic = new Dictionary<string, string>
        {
            { "tip", "提示" },
            { "noOnline", "当前文稿尚未上传到彩漩，请先上传文稿。" },
            { "noChanged", "文稿没有修改，无需更新。" },
            { "uploadSucc", "上传成功。" },
            { "uploadFailed", "上传失败，请稍后重试。" },
            { "networkError", "网络异常，请检查网络后重试。" },
            { "statusError", "文稿状态异常，请刷新后重试。" },
            { "serverError", "服务器返回异常。" }
        };

        /// <summary>
        /// Device identifier, computed on first read from GetMacAddress and then cached; the setter
        /// can override it, and setting it to null makes the next read compute it again.
        /// </summary>
        public static string UUID
        {
            get
            {
                if (_uuid == null)
                {
                    _uuid = GetMacAddress();
                }
                return _uuid;
            }

            set
            {
                _uuid = value;
            }
        }

        /// <summary>
        /// Slide collections keyed by document id; GetAvatarByUserId searches the user lists held
        /// here.
        /// </summary>
        public static Dictionary<string, CXSlideCollection> DocDic = new Dictionary<string, CaldaVel.Entity.CXSlideCollection>();
        public static Dictionary<string, string> AvatarDic = new Dictionary<string, string>();
        public static Dictionary<string, DateTime> dicUpdateTime = new Dictionary<string, DateTime>();

        /// <summary>
        /// 获取提示信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetMsg(string key)
        {
            // A missing key returns the key unchanged, so callers always get a non-null string for
            // a non-null key.
            if (_msgDic.ContainsKey(key))
            {
                return _msgDic[key];
            }
            return key;
        }

        /// <summary>
        /// 根据中文文本获取语言资源的 key
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string GetResourceKey(string text)
        {
            // Starts from ResourceDict; when a WPF application is running, a merged dictionary
            // whose Source contains "cn.xaml" takes priority, and ResourceDict is the fallback.
            // Whichever dictionary is chosen must not be null, or the loop below throws.
            System.Windows.ResourceDictionary dict = ResourceDict;
            if (System.Windows.Application.Current != null)
            {
                dict = System.Windows.Application.Current.Resources.MergedDictionaries.FirstOrDefault(d =>
                    d.Source != null && d.Source.OriginalString.Contains("cn.xaml")) ?? ResourceDict;
            }
            // Reverse lookup: compares the text with each value's ToString and returns the first
            // matching key, or null when none matches.
            foreach (object key in dict.Keys)
            {
                if (text.Equals(dict[key]?.ToString()))
                {
                    return key.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// 记录错误日志并上传操作日志
        /// </summary>
        /// <param name="msg"></param>
        public static void SendLog(string msg)
        {
            // Stores the message as a user error entry first, then calls DealLogCache with true so
            // the cache is handled straight after the insert.
            SqliteUtil.Instance.InsertLog(ERelationType.user, msg, "", EActionType.error);
            SqliteUtil.Instance.DealLogCache(true);
        }

        public static bool IsMobilePhone(string input)
        {
            // Matches exactly 11 digits: a leading 1, a second digit from 3 to 9, then nine more
            // digits. For example, "1" followed by "3" and nine further digits passes, while a
            // 10-digit input fails.
            Regex regex = new Regex("^1[3456789]\\d{9}$");
            return regex.IsMatch(input);
        }

        public static bool IsMailAccount(string input)
        {
            // Allows surrounding whitespace, dotted parts in the local name, and a last domain
            // label of 2 to 5 word characters.
            Regex regex = new Regex("^\\s*([A-Za-z0-9_-]+(\\.\\w+)*@(\\w+\\.)+\\w{2,5})\\s*$");
            return regex.IsMatch(input);
        }

        public static string GetMacAddress()
        {
            // Starts from a random GUID, so a machine with no suitable adapter, or a failure in
            // the loop, still yields a non-empty id.
            string mac = "";
            try
            {
                mac = Guid.NewGuid().ToString();
                // Every matching adapter overwrites mac, so the result is the address of the last
                // adapter that is up, is not loopback and is not named as a VMware adapter.
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    string name = adapter.Name.ToLower();

                    if (adapter.OperationalStatus == OperationalStatus.Up &&
                        adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        !name.Contains("vmware network adapter"))
                    {
                        string address = adapter.GetPhysicalAddress().ToString();
                        if (!string.IsNullOrEmpty(address))
                        {
                            mac = address;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return mac;
        }

        public static string GetAppPath()
        {
            // CodeBase is a file URI; after GetDirectoryName it starts with "file:\", and
            // Substring(6) removes those six characters to leave a local directory path with a
            // trailing backslash.
            return (Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase) + "\\").Substring(6);
        }

        public static string GetRand(int num = 11)
        {
            // Builds the random string by picking characters from this table using rm.Next(61),
            // which returns indices 0 to 60.
            string charArry = "0123456789abcdefghigklmnopqrstuvwxyzABCDEFGHIGKLMNOPQRSTUVWXYZ";
            string rand = "";
            // A new Random is created on every call, seeded from the clock, so calls made very
            // close together can return the same string.
            Random rm = new Random();
            for (int i = 0; i < num; i++)
            {
                rand += charArry.Substring(rm.Next(61), 1);
            }
            return rand;
        }

        private static string GetTempPath()
        {
            // 返回当前用户的临时目录
            return Path.GetTempPath();
        }

        /// <summary>
        /// Recomputed on every read; Path.GetTempPath returns the current user's temp folder with a
        /// trailing separator.
        /// </summary>
        public static string TempPath
        {
            get
            {
                return GetTempPath();
            }
        }

        public static bool IsNumAndLetter(string value)
        {
            // One or more ASCII letters or digits; an empty string fails.
            Regex regex = new Regex("^[A-Za-z0-9]+$");
            return regex.IsMatch(value);
        }

        public static bool IsValidPage(string value)
        {
            // One or more ASCII digits, with no sign or spaces; "0" passes.
            Regex regex = new Regex("^[0-9]+$");
            return regex.IsMatch(value);
        }

        public static System.Drawing.Color GetFontColor(string fontColor = null)
        {
            // A null argument means the colour comes from ConstUtil.FontColor, which must be in a
            // form ColorTranslator.FromHtml accepts, such as "#RRGGBB" or a named colour.
            if (fontColor == null)
            {
                fontColor = ConstUtil.FontColor;
            }
            return System.Drawing.ColorTranslator.FromHtml(fontColor);
        }

        public static async Task<bool> NeedUpdate(bool downloadFlag = true)
        {
            bool result = false;
            
            string the_latest_version = "";
            string curVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // The version description is downloaded under a fresh GUID name in the temp folder, so
            // earlier downloads are never reused.
            string versionFile = string.Format("{0}\\{1}", TempPath, Guid.NewGuid().ToString("N") + ".xml");
            string versionUrl = ConfigurationManager.AppSettings["UpdateVersionUrl"];
            // A failed download skips all parsing, and the method returns false.
            if (await NetworkTool.DownloadFileAsync(
                    versionUrl + ConfigurationManager.AppSettings["VersionName"],
                    versionFile))
            {
                XElement xml = XElement.Load(versionFile);
                // Only the first child element of the root is read; it must contain every child
                // read below, and the file size must parse as a long, or an exception reaches the
                // caller.
                XElement ele = xml.Elements().Select(element => element).ToList()[0];

                the_latest_version = ele.Element("latestVersion").Value;
                ThisAddIn.UpdateInfo.latestVersion = ele.Element("latestVersion").Value;
                ThisAddIn.UpdateInfo.latestVersionFileSize = long.Parse(ele.Element("latestVersionFileSize").Value);
                ThisAddIn.UpdateInfo.latestVersionDate = ele.Element("latestVersionDate").Value;

                var latestVersionFile = ele.Element("latestVersionFile").Value;
                ThisAddIn.UpdateInfo.latestVersionFile = latestVersionFile;
                ThisAddIn.UpdateInfo.forceVersion = ele.Element("forceVersion").Value;

                string[] curArr = curVersion.Split('.');
                string[] latestArr = the_latest_version.Split('.');
                if (curArr.Length == latestArr.Length)
                {
                    for (int i = 0; i < curArr.Length; i++)
                    {
                        if (int.Parse(curArr[i]) != int.Parse(latestArr[i]))
                        {
                            if (int.Parse(curArr[i]) > int.Parse(latestArr[i]))
                            {
                                // 本地版本更大，比如： 3 > 2,3.1 > 3.0, 3.0.1 > 3.0.0
                                break;
                            }
                            else if (int.Parse(curArr[i]) < int.Parse(latestArr[i]))
                            {
                                // When downloadFlag is false, the method only reports that an
                                // update exists and downloads nothing.
                                if (downloadFlag)
                                {
                                    // The package name comes from the downloaded XML;
                                    // IsInsideFolder rejects names such as ones with ".." or a
                                    // rooted path that would resolve outside the temp folder, and
                                    // in that case it logs an error instead of downloading.
                                    versionFile = string.Format("{0}\\{1}", TempPath, latestVersionFile);
                                    if (IsInsideFolder(TempPath, versionFile))
                                    {
                                        await NetworkTool.DownloadFileAsync(versionUrl + latestVersionFile, versionFile);
                                    }
                                    else
                                    {
                                        log.Error("NeedUpdate", new ArgumentException("latestVersionFile"));
                                    }
                                }
                                // The result is true even if the package download was skipped or
                                // failed, because it reports the version comparison only.
                                result = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A different number of version parts is treated as needing an update, without
                    // comparing values.
                    result = true;
                }
            }

            return result;
        }

        private static bool IsInsideFolder(string baseDir, string path)
        {
            try
            {
                // Adds exactly one trailing separator to the root so that "C:\Temp2\x" is not
                // taken as inside "C:\Temp".
                string root = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                // Both paths are fully resolved first, so ".." segments are collapsed before the
                // prefix test; the comparison ignores case, as Windows paths do.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Paths that GetFullPath cannot resolve count as outside.
                return false;
            }
        }

        /// <summary>
        /// Tracks controls whose redraw is currently switched off; the value is true while a
        /// control is frozen.
        /// </summary>
        private static Dictionary<System.Windows.Forms.Control, bool> m_lstFreezeControl = new Dictionary<System.Windows.Forms.Control, bool>();
        /// <summary>
        /// 冻结控件重绘
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="blnToFreeze">是否冻结</param>
        public static void FreezeControl(System.Windows.Forms.Control control, bool blnToFreeze)
        {
            // Freezing needs a live, visible control with a window handle, because WM_SETREDRAW is
            // sent to that handle; a control that is already frozen is skipped so that one
            // unfreeze undoes it.
            if (blnToFreeze && control.IsHandleCreated && control.Visible && !control.IsDisposed)
            {
                if (!m_lstFreezeControl.ContainsKey(control) || (m_lstFreezeControl.ContainsKey(control) && !m_lstFreezeControl[control]))
                {
                    m_lstFreezeControl[control] = true;
                    // Removes the entry if the control is disposed while still frozen, so the
                    // dictionary does not keep dead controls.
                    control.Disposed += control_Disposed;
                    DllUtil.SendMessage(control.Handle, DllUtil.WM_SETREDRAW, 0, 0);
                }
            }
            else if (!blnToFreeze && !control.IsDisposed)
            {
                // Unfreeze acts only on controls that this method froze; others are left
                // untouched.
                if (m_lstFreezeControl.ContainsKey(control) && m_lstFreezeControl[control])
                {
                    m_lstFreezeControl.Remove(control);
                    DllUtil.SendMessage(control.Handle, DllUtil.WM_SETREDRAW, 1, 0);
                    // Redraw was off, so the whole control and its children are invalidated to
                    // repaint whatever changed meanwhile.
                    control.Invalidate(true);
                }
            }
        }

        static void control_Disposed(object sender, EventArgs e)
        {
            try
            {
                // Errors here are swallowed because this runs inside disposal.
                if (m_lstFreezeControl.ContainsKey((System.Windows.Forms.Control)sender))
                {
                    m_lstFreezeControl.Remove((System.Windows.Forms.Control)sender);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Display width in half-width units: ASCII encoding turns every non-ASCII character into
        /// '?' (byte 63), which counts 2, and other characters count 1. For example, "ab中" gives 1
        /// + 1 + 2 = 4. A literal '?' also counts 2. Null or empty input gives 0.
        /// </summary>
        public static int GetStrLength(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return 0;
            ASCIIEncoding ascii = new ASCIIEncoding();
            int TotalLength = 0;
            byte[] bytes = ascii.GetBytes(str);
            foreach (byte b in bytes)
            {
                if (b == 63)
                {
                    TotalLength += 2;
                }
                else
                {
                    TotalLength += 1;
                }
            }
            return TotalLength;
        }

        public static string GetSubStr(this string stringToSub, int length)
        {
            // Matches a single CJK unified ideograph, which is counted as width 2; every other
            // character counts 1.
            Regex regex = new Regex("[\u4E00-\u9FA5]+", RegexOptions.Compiled);
            char[] stringChar = stringToSub.ToCharArray();
            StringBuilder sb = new StringBuilder();
            int nLength = 0;
            for (int i = 0; i < stringChar.Length; i++)
            {
                if (regex.IsMatch((stringChar[i]).ToString()))
                {
                    sb.Append(stringChar[i]);
                    nLength += 2;
                }
                else
                {
                    sb.Append(stringChar[i]);
                    nLength = nLength + 1;
                }

                // The character is appended before the check, so the result can end one character
                // past the limit. For example, with length 3, "中文ab" reaches width 4 at "文" and
                // returns "中文".
                if (nLength > length)
                {
                    break;
                }
            }
            return sb.ToString();
        }

        // 当前版本
        public static string CurrentVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        // 关闭窗口
        public static void CloseWindowForm()
        {
            // Closes whichever Windows Forms form is first in OpenForms; this throws when no form
            // is open.
            System.Windows.Forms.Application.OpenForms[0].Close();
        }

        /// <summary>
        /// 解析消息通知记录
        /// </summary>
        /// <param name="notice"></param>
        /// <returns></returns>
        public static string ParseContent(CaldaVel.Entity.CXNotice notice)
        {
            string content = null;
            string creatorName = null;
            string role = null;
            string target = null;
            string collabName = null;
            // contentValue is read without a check, so it must be non-null for every notice; the
            // share name is wrapped in corner brackets.
            target = "「" + notice.contentValue.targetName + "」";    // 共享名称
            // With no creator, creatorName stays null and appears as empty text in the sentence.
            if (notice.creator != null)
            {
                creatorName = notice.creator.name;
            }

            if (notice.contentValue.user != null)
            {
                collabName = notice.contentValue.user.name;
            }

            // Each type is a separate test against a distinct string, so at most one branch sets
            // content; an unknown type returns null.
            if (notice.type.Equals("addedDocUserToUser"))
            {
                // The role string must be the exact name of an EUserRole member, or Enum.Parse
                // throws; the member's description gives the text shown.
                role = EnumUtil.GetEnumDescription((EUserRole)Enum.Parse(typeof(EUserRole), notice.contentValue.role));
                content = creatorName + "将你添加为" + target + "的" + role;
            }

            if (notice.type.Equals("removedDocUserToUser"))
            {
                content = creatorName + "将你从" + target + "中删除";
            }

            if (notice.type.Equals("addedDocUserToCollaborator"))
            {
                role = EnumUtil.GetEnumDescription((EUserRole)Enum.Parse(typeof(EUserRole), notice.contentValue.role));
                content = creatorName + "将" + collabName + "添加为" + target + "的" + role;
            }

            if (notice.type.Equals("assignedSlide"))
            {
                content = creatorName + "将" + target + "的一页幻灯片指派给你";
            }

            if (notice.type.Equals("assignedSlideAddVersion"))
            {
                content = creatorName + "在" + target + "中指派给你的幻灯片里新增版本 ";
            }

            if (notice.type.Equals("assignedSlideRemoveVersion"))
            {
                content = creatorName + "在" + target + "中指派给你的幻灯片里删除版本";
            }

            if (notice.type.Equals("assignedSlideAddChat"))
            {
                content = creatorName + "在" + target + "中指派给你的幻灯片里添加讨论";
            }

            if (notice.type.Equals("assignedSlideAddReply"))
            {
                content = creatorName + "在" + target + "中指派给你的幻灯片里回复讨论";
            }

            if (notice.type.Equals("assignedSlideChangeStatus"))
            {
                content = creatorName + "在" + target + "中指派给你的幻灯片里修改讨论状态";
            }

            if (notice.type.Equals("quitCooperation"))
            {
                content = collabName + "从" + target + "中退出";
            }

            if (notice.type.Equals("removeDocUserToCollaborator"))
            {
                content = creatorName + "将" + collabName + "从" + target + "删除";
            }

            if (notice.type.Equals("docUserChangeRoleToUser"))
            {
                role = EnumUtil.GetEnumDescription((EUserRole)Enum.Parse(typeof(EUserRole), notice.contentValue.role));
                content = creatorName + "将你在" + target + "变更为" + role;
            }

            if (notice.type.Equals("docUserChangeRoleToCollaborator"))
            {
                role = EnumUtil.GetEnumDescription((EUserRole)Enum.Parse(typeof(EUserRole), notice.contentValue.role));
                content = creatorName + "将" + collabName + "在" + target + "变更为" + role;
            }

            if (notice.type.Equals("docStartedPresentation"))
            {
                content = creatorName + "开始对" + target + "进行演讲";
            }

            if (notice.type.Equals("docEndPresentation"))
            {
                content = creatorName + "对" + target + "结束演讲";
            }

            if (notice.type.Equals("repliedChat"))
            {
                content = creatorName + "在" + target + "中回复了你的讨论";
            }

            if (notice.type.Equals("mentionInChat"))
            {
                content = creatorName + "在" + target + "中的讨论提及到你";
            }

            if (notice.type.Equals("assignedSlideChangeChatStatus"))
            {
                content = creatorName + "在" + target + "修改讨论状态";
            }

            if (notice.type.Equals("newDocViewer"))
            {
                // duration is in seconds and is formatted by ConvertDuration, for example 125
                // becomes "2分5秒".
                content = target + "新增观看者, 观看时长" + ConvertDuration(notice.contentValue.duration);
            }

            if (notice.type.Equals("newDocMessage"))
            {
                content = target + "新增留言";
            }

            if (notice.type.Equals("newDocDownload"))
            {
                content = target + "被下载";
            }

            if (notice.type.Equals("newViewerLike"))
            {
                content = target + "新增点赞";
            }

            if (notice.type.Equals("viewerCancelLike"))
            {
                content = target + "被取消点赞";
            }

            return content;
        }

        /**
       * 获取当前的缩放百分比
       */
        public static float GetWinScaling(System.Drawing.Graphics graphics = null)
        {
            if (graphics == null)
            {
                // Without a Graphics object, a new hidden form is created only to read the screen
                // DPI.
                System.Windows.Forms.Form f = new System.Windows.Forms.Form();
                graphics = f.CreateGraphics();
            }
            // Maps exact DPI values to a scale factor; 120 DPI maps to 1.1 rather than 1.25, and
            // any DPI not listed falls back to 1.0.
            int curDpi = (int)graphics.DpiX;
            if (curDpi == 96)
            {
                return 1.0f;
            }
            else if (curDpi == 120)
            {
                return 1.1f;
            }
            else if (curDpi == 144)
            {
                return 1.5f;
            }
            else if (curDpi == 168)
            {
                return 1.75f;
            }
            else if (curDpi == 192)
            {
                return 2.0f;
            }
            else if (curDpi == 216)
            {
                return 2.25f;
            }
            else if (curDpi == 240)
            {
                return 2.5f;
            }
            else if (curDpi == 288)
            {
                return 2.75f;
            }
            else if (curDpi == 384)
            {
                return 3.0f;
            }
            else if (curDpi == 480)
            {
                return 3.25f;
            }
            return 1.0f;
        }

        public static float GetSysScaling()
        {
            // graphics is always null here, so a hidden form is always created to read the DPI.
            System.Drawing.Graphics graphics = null;
            if (graphics == null)
            {
                System.Windows.Forms.Form f = new System.Windows.Forms.Form();
                graphics = f.CreateGraphics();
            }

            // Unlike GetWinScaling, DPI values from 96 to 168 all map to 1.0, so scaling starts
            // only at 192 DPI.
            int curDpi = (int)graphics.DpiX;
            if (curDpi == 96)
            {
                return 1.0f;
            }
            else if (curDpi == 120)
            {
                return 1.0f;
            }
            else if (curDpi == 144)
            {
                return 1.0f;
            }
            else if (curDpi == 168)
            {
                return 1.0f;
            }
            else if (curDpi == 192)
            {
                return 2.0f;
            }
            else if (curDpi == 216)
            {
                return 2.25f;
            }
            else if (curDpi == 240)
            {
                return 2.5f;
            }
            else if (curDpi == 288)
            {
                return 2.75f;
            }
            else if (curDpi == 384)
            {
                return 3.0f;
            }
            else if (curDpi == 480)
            {
                return 3.25f;
            }
            return 1.0f;
        }

        /**
           * 计算缩放后的尺寸
           */
        public static System.Drawing.Size ResizeFormSize(System.Drawing.Graphics graphics, System.Drawing.Size formSize)
        {
            System.Drawing.Size resultSize = new System.Drawing.Size();
            // Applies small per-DPI width and height adjustments. For example, at 120 DPI a 400 by
            // 300 size becomes 376 by 300, since 400 × 0.94 = 376. The (int) casts truncate.
            int curDpi = (int)graphics.DpiX;
            if (curDpi == 96)
            {
                resultSize.Width = formSize.Width;
                resultSize.Height = formSize.Height;
            }
            else if (curDpi == 120)
            {
                resultSize.Width = (int)(formSize.Width * 0.94);
                resultSize.Height = formSize.Height;
            }
            else if (curDpi == 144)
            {
                resultSize.Width = formSize.Width;
                resultSize.Height = formSize.Height;
            }
            else if (curDpi == 168)
            {
                resultSize.Width = (int)(formSize.Width * 0.955);
                resultSize.Height = (int)(formSize.Height * 1.003);
            }
            else if (curDpi == 192)
            {
                resultSize.Width = formSize.Width;
                resultSize.Height = formSize.Height;
            }
            else if (curDpi == 216)
            {
                resultSize.Width = (int)(formSize.Width * 0.965);
                resultSize.Height = (int)(formSize.Height * 1.002);
            }
            else if (curDpi == 240)
            {
                resultSize.Width = formSize.Width;
                resultSize.Height = (int)(formSize.Height * 1.002);
            }
            else
            {
                // Any DPI not listed, including 96-DPI multiples above 240, keeps the width and
                // multiplies the height by 1.002.
                resultSize.Width = formSize.Width;
                resultSize.Height = (int)(formSize.Height * 1.002);
            }
            return resultSize;
        }

        /**
        * 计算缩放后的panel尺寸
        */
        public static int GetPanelWidth()
        {
            // 865 remains only for scales with no branch below, that is 2.75, 3.0 and 3.25 (288,
            // 384 and 480 DPI); unknown DPIs return 1.0 from GetWinScaling and so give 335.
            int panelWidth = 865;
            float scale = CommonUtil.GetWinScaling();
            // Float scales are compared with a 0.01 tolerance rather than ==, because values such
            // as 1.1f do not compare reliably for exact equality.
            if (Math.Abs(scale - 1.0f) < 0.01f)
            {
                panelWidth = 335;
            }
            else if (Math.Abs(scale - 1.1f) < 0.01f)
            {
                panelWidth = 405;
            }
            else if (Math.Abs(scale - 1.5f) < 0.01f)
            {
                panelWidth = 520;
            }
            else if (Math.Abs(scale - 1.75f) < 0.01f)
            {
                panelWidth = 620;
            }
            else if (Math.Abs(scale - 2f) < 0.01f)
            {
                panelWidth = 630;
            }
            else if (Math.Abs(scale - 2.25f) < 0.01f)
            {
                panelWidth = 705;
            }
            else if (Math.Abs(scale - 2.5f) < 0.01f)
            {
                panelWidth = 785;
            }
            return panelWidth;
        }

        public static void Sleep(int mm)
        {
            DateTime start = DateTime.Now;
            // Spins until mm milliseconds have passed and calls DoEvents on each pass, so the UI
            // keeps responding and other event handlers can run during the wait; zero or a
            // negative value returns at once.
            while (start.AddMilliseconds(mm) > DateTime.Now)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// 转换成 时分秒的格式
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        public static string ConvertDuration(int duration)
        {
            // duration is in seconds. Example: 3725 gives 1 hour, 2 minutes and 5 seconds, which
            // becomes "1小时2分5秒"; 0 gives "0秒". Hours is the TimeSpan hour component (0–23), so
            // whole days are not included.
            TimeSpan ts = new TimeSpan(0, 0, duration);
            string format = "";
            if (ts.Hours > 0)
            {
                format = ts.Hours.ToString() + "小时" + ts.Minutes.ToString() + "分" + ts.Seconds.ToString() + "秒";
            }

            if (ts.Hours == 0 && ts.Minutes > 0)
            {
                format = ts.Minutes.ToString() + "分" + ts.Seconds.ToString() + "秒";
            }

            if (ts.Hours == 0 && ts.Minutes == 0)
            {
                format = ts.Seconds.ToString() + "秒";
            }

            return format;
        }

        public static void SetFormRoundRectRgn(System.Windows.Forms.Form form, int rgnRadius)
        {
            int IntPtrRgn = 0;
            // The region is one pixel larger than the form in each direction, with rgnRadius used
            // for both corner ellipse axes, which gives rounded corners.
            IntPtrRgn = DllUtil.CreateRoundRectRgn(0, 0, form.Width + 1, form.Height + 1, rgnRadius, rgnRadius);
            DllUtil.SetWindowRgn(form.Handle, IntPtrRgn, true);
            DllUtil.DeleteObject(IntPtrRgn);
        }

        /// <summary>
        /// 判断窗体是否可以支持透明视觉样式
        /// </summary>
        /// <returns></returns>
        public static bool CheckAeroEnabled()
        {
            // DWM composition exists only from OS major version 6 onward; earlier systems return
            // false without calling into it.
            if (Environment.OSVersion.Version.Major >= 6)
            { // 判断是否是win7或者win7以上系统
                int enabled = 0;
                DllUtil.DwmIsCompositionEnabled(ref enabled);
                // The flag is written through the ref argument; only a value of exactly 1 counts
                // as enabled.
                if (enabled != 1)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public static System.Drawing.Image GetImageByStatus(this ESlideStatus status)
        {
            switch (status)
            {
                case ESlideStatus.todo:
                    return Resources.todo;
                case ESlideStatus.doing:
                    return Resources.doing;
                case ESlideStatus.done:
                    return Resources.done;
            }
            return Resources.none;
        }

        private static string _OSName;

        public static string OSName
        {
            get
            {
                // Cached after the first read; it reflects the version string the runtime reports
                // for this process.
                if (string.IsNullOrEmpty(_OSName))
                {
                    _OSName = System.Environment.OSVersion.VersionString;
                }
                return _OSName;
            }
        }

        public static BitmapImage GenerateQrCode(string content, int size = 250)
        {
            System.Drawing.Bitmap bitmap = QrCodeUtil.Create(content, size);
            // Named by the current file time so that each call writes a new file in the temp
            // folder; the bitmap is saved in PNG format under a ".jpg" name.
            string path = string.Format(TempPath + "\\{0}.jpg", System.DateTime.Now.ToFileTime().ToString());
            bitmap.Save(path, ImageFormat.Png);
            bitmap.Dispose();
            // The image is loaded from the saved file by absolute URI; the file stays in the temp
            // folder after the call.
            return new BitmapImage(new System.Uri(path, System.UriKind.Absolute));
        }

        /// <summary>
        /// 判断是否合法的Json内容
        /// </summary>
        public static bool IsJson(string content)
        {
            bool result = false;
            try
            {
                // Valid means JavaScriptSerializer can parse it into an object graph; any
                // exception, including one for null input, gives false.
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                serializer.Deserialize(content, typeof(object));
                result = true;
            }
            catch (Exception) { }

            return result;
        }

        public static int ConvertRGBToInt(System.Drawing.Color color)
        {
            // Packs the colour as 0x00BBGGRR, red in the low byte, which is the layout Win32
            // COLORREF and Office colour values use. For example, pure red gives 255 and pure blue
            // gives 16711680.
            return ((color.B << 16) | ((ushort)((color.G << 8) | color.R)));
        }

        public static void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            // Writes straight into the non-public InnerCollection, so the checks that the public
            // header setters apply are not run; if reflection finds no such property, the call
            // does nothing.
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (property != null)
                (property.GetValue(header, null) as System.Collections.Specialized.NameValueCollection)[name] = value;
        }

        //播放提示音
        public static void PlaySound(string soundPath)
        {
            // Sound files are looked up in the Resources folder next to the add-in assembly; a
            // missing file returns silently.
            string filePath = GetAppPath() + "\\Resources\\" + soundPath;
            if (!File.Exists(filePath))
            {
                return;
            }
            try
            {
                System.Media.SoundPlayer player = new System.Media.SoundPlayer();
                player.SoundLocation = filePath;
                player.Load();
                // Play starts playback on another thread and returns immediately; load or play
                // errors are logged rather than thrown.
                player.Play();
            }
            catch (Exception e)
            {
                log.Error("PlaySound", e);
            }
        }

        /// <summary>
        /// 判断网络是否连通
        /// </summary>
        /// <returns></returns>
        public static bool IsInternetAvailable()
        {
            try
            {
                // Reachability test: opening a stream to a fixed public web address succeeds only
                // with working connectivity. Any failure, including a timeout, returns false, and
                // the call blocks until the request completes or fails.
                using (WebClient wc = new WebClient())
                {
                    using (Stream stream = wc.OpenRead("http://www.baidu.com"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 时间类型转换
        /// </summary>
        /// <param name="milliSecond"></param>
        /// <returns></returns>
        public static string RevertToTime(double milliSeconds)
        {
            double _min;
            double _seconds;
            string _minText;
            string _timeText;

            // Example: 125400 ms is 125.4 s, which gives 2 whole minutes and Math.Round(5.4) = 5
            // seconds, so the result is "2分5秒". Below one minute, only the rounded seconds are
            // shown, such as 42300 ms giving "42秒".
            _seconds = milliSeconds * 1.0 / 1000;
            _min = Math.Floor(_seconds / 60);
            _minText = string.Empty;
            _timeText = string.Empty;
            if (_min >= 1)
            {
                _minText = _min >= 10 ? string.Format("{0}", _min) : string.Format("{0}", _min);
                double min = _min * 60;
                double sec = Math.Round(_seconds - min);
                _timeText = sec >= 10 ? string.Format("{0}", sec) : string.Format("{0}", sec);
                _timeText = _minText + "分" + _timeText + "秒";
            }
            else
            {
                _seconds = Math.Round(_seconds);
                _timeText = _seconds >= 10 ? string.Format("{0}", _seconds) : string.Format("{0}", _seconds);
                _timeText = _timeText + "秒";
            }
            return _timeText;
        }

        public static bool IsSlideSelected()
        {
            try
            {
                // Indexing the first selected slide throws when the selection holds no slide, such
                // as with nothing selected, and that exception is the false case.
                var slide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }

        // 获取第一个文本类型，可选形状
        public static string GetSlideShape(ref string shapeId)
        {
            string result = "";
            try
            {
                // shapeId is reset before anything else so that a caller never keeps a stale id
                // when no text shape is found; any interop error returns an empty string.
                shapeId = null;
                // Works only when exactly one slide is in the selection.
                if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count == 1)
                {
                    foreach (Shape sharp in PPTApp.App.ActiveWindow.Selection.ShapeRange)
                    {
                        var shapeTyp = sharp.Type;
                        if (shapeTyp == Microsoft.Office.Core.MsoShapeType.msoTextBox
                            || shapeTyp == Microsoft.Office.Core.MsoShapeType.msoPlaceholder
                            || shapeTyp == Microsoft.Office.Core.MsoShapeType.msoAutoShape)
                        {
                            Shape shape = sharp;
                            // Takes the first selected shape that can hold text, with its text
                            // trimmed and its Id as a string.
                            string tempResult = shape.TextFrame2.TextRange.Text.Trim();
                            shapeId = shape.Id.ToString();
                            result = tempResult;
                            break;
                        }
                        else if (shapeTyp == Microsoft.Office.Core.MsoShapeType.msoGroup)
                        {
                            // For a group, the first selected child shape is used instead of the
                            // group itself; its text is returned untrimmed.
                            Shape shape = PPTApp.App.ActiveWindow.Selection.ChildShapeRange[1];
                            string tempResult = shape.TextFrame2.TextRange.Text;
                            shapeId = shape.Id.ToString();
                            result = tempResult;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return result;
        }

        public static void FillSlideShape(string content, bool inserted = false)
        {
            try
            {
                // Works only when exactly one slide is in the selection; interop errors are
                // swallowed.
                if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count == 1)
                {
                    // Non-group text shapes do not break the loop, so every selected text box,
                    // placeholder or auto shape is filled; a group stops the loop after its first
                    // selected child.
                    foreach (Shape sharp in PPTApp.App.ActiveWindow.Selection.ShapeRange)
                    {
                        var shapeTyp = sharp.Type;
                        if (shapeTyp == Microsoft.Office.Core.MsoShapeType.msoTextBox
                            || shapeTyp == Microsoft.Office.Core.MsoShapeType.msoPlaceholder
                            || shapeTyp == Microsoft.Office.Core.MsoShapeType.msoAutoShape)
                        {
                            Shape shape = sharp;
                            if (inserted)
                            {
                                var textRange = shape.TextFrame.TextRange;
                                // Insert mode places content on the system clipboard, replacing
                                // what was there, and pastes it at the current text selection of
                                // the first document window.
                                System.Windows.Forms.Clipboard.SetDataObject(content);
                                PPTApp.App.Windows[1].Selection.TextRange.Paste();
                            }
                            else
                            {
                                // Replace mode overwrites the shape's whole text with content.
                                shape.TextFrame2.TextRange.Text = content;
                            }
                        }
                        else if (shapeTyp == Microsoft.Office.Core.MsoShapeType.msoGroup)
                        {
                            // For a group, the first selected child shape receives the content.
                            Shape shape = PPTApp.App.ActiveWindow.Selection.ChildShapeRange[1];
                            if (inserted)
                            {
                                var textRange = shape.TextFrame.TextRange;
                                System.Windows.Forms.Clipboard.SetDataObject(content);
                                PPTApp.App.Windows[1].Selection.TextRange.Paste();
                            }
                            else
                            {
                                shape.TextFrame2.TextRange.Text = content;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        public static async Task<int> GetAITimes()
        {
            int cnt = 0;
            // A null response or null result leaves the count at 0, so callers cannot tell a
            // failed request from a zero balance.
            CXResponse<CXSpaceDetail> response = await NetworkUtil.getSpaceDetailAsync(null);
            if (response != null && response.result != null)
            {
                cnt = response.result.zaldanoAITimes;
            }
            return cnt;
        }

        public static void MoveForm(System.Windows.Forms.Form form)
        {
            IntPtr hwnd = form.Handle;
            // Mouse capture must be released first; then a system move command with the caption
            // hit-test makes Windows drag the form as if its title bar were grabbed. This is meant
            // to be called from a mouse-down handler.
            DllUtil.ReleaseCapture();
            DllUtil.SendMessage(hwnd, DllUtil.WM_SYSCOMMAND, DllUtil.SC_MOVE + DllUtil.HTCAPTION, 0);// 发送拖动事件
        }

        public static void ShowLoading(double width, System.Windows.Controls.Image img)
        {
            // Slides the image along X from 0 to width - 5 and restarts forever; with no Duration
            // set, each pass takes the DoubleAnimation default of one second.
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = 0;
            animation.To = width - 5;
            animation.RepeatBehavior = RepeatBehavior.Forever;

            TranslateTransform t = new TranslateTransform();
            // A new transform replaces any existing RenderTransform on the image on each call.
            img.RenderTransform = t;
            t.BeginAnimation(TranslateTransform.XProperty, animation);
        }

        public static bool IsExsitedShape(Slide slide, string shapeName)
        {
            bool existed = false;
            // Case-sensitive exact name match; the loop checks every shape even after a match.
            foreach (Shape shape in slide.Shapes)
            {
                if (shape.Name.Equals(shapeName))
                {
                    existed = true;
                }
            }
            return existed;
        }

        public static async Task<bool> RemoveElementFromSlide(Slide slide)
        {
            string tempFileName;
            string tempDir = TempPath;
            // meidaList is shared state: it is cleared here and refilled with the media files
            // replaced by clip ids.
            PPTUtil.meidaList.Clear();// 剪贴文件记录在 PPTUtil.meidaList，上传版本时提交
            // 30 MB threshold for both the exported slide and each media file inside it.
            long maxFileSize = 31457280; // 30MB
            string tempDirPath = "";
            string pptxFilePath;
            try
            {
                tempFileName = Guid.NewGuid().ToString("N") + ".pptx";
                //先生存单页的pptx文件
                pptxFilePath = tempDir + tempFileName;
                slide.Export(pptxFilePath, "pptx");

                FileInfo tempVideoFileInfo = new FileInfo(pptxFilePath);
                // Smaller exports are left as they are; a .pptx is a ZIP package, so larger ones
                // are unpacked to find their media.
                if (tempVideoFileInfo.Length > maxFileSize)
                {
                    var zipSrcFilePath = Path.ChangeExtension(pptxFilePath, "zip");
                    // Moving the export away frees the .pptx path, so CreateFromDirectory, which
                    // fails if its target exists, can write the repacked package there.
                    File.Move(pptxFilePath, zipSrcFilePath);

                    tempDirPath = Path.Combine(Path.GetDirectoryName(zipSrcFilePath), Guid.NewGuid().ToString());
                    Directory.CreateDirectory(tempDirPath);
                    ZipFile.ExtractToDirectory(zipSrcFilePath, tempDirPath);

                    //取得目录下所有文件，并迭代
                    DirectoryInfo theFolder = new DirectoryInfo(Path.Combine(tempDirPath, "ppt\\media"));
                    // Example: a slide with a 40 MB video and a 2 MB picture has only the video
                    // replaced; the picture is kept.
                    foreach (FileInfo file in theFolder.GetFiles("*.*", SearchOption.AllDirectories))
                    {
                        if (file.Length > maxFileSize)
                        {
                            // 视频和音频，生成剪贴文件上传
                            var response = await NetworkUtil.getClipByInfoAsync(EncrypUtil.GetMD5FromFile(file.FullName), (int)file.Length, file.Extension);
                            if (response != null && response.result != null)
                            {
                                // Stores the path relative to the package root with forward
                                // slashes, such as "ppt/media/…", then deletes the file so it is
                                // left out of the repacked package.
                                PPTUtil.meidaList.Add(new CXMedia { path = file.FullName.Replace(tempDirPath + "\\", "").Replace("\\", "/"), clipId = response.result });
                                // 删除原视频文件
                                File.Delete(file.FullName);
                            }
                        }
                    }
                    ZipFile.CreateFromDirectory(tempDirPath, pptxFilePath);
                }
            }
            finally
            {
                // The unpacked folder is removed even when an exception escapes; exceptions are
                // not caught and reach the caller.
                if (Directory.Exists(tempDirPath))
                {
                    Directory.Delete(tempDirPath, true);
                }
            }
            // The result is always true when no exception occurs, whether or not anything was
            // replaced.
            return true;
        }

        public static async Task<bool> RemoveElementFromSlide(string pptFilePath)
        {
            string tempDir = TempPath;
            // This overload works on an existing file with a 3 MB threshold for both the package
            // and each media file, and rewrites the file at pptFilePath in place.
            long maxFileSize = 3145728; // 3MB
            string tempDirPath = "";
            try
            {
                PPTUtil.meidaList.Clear();// 清空
                FileInfo tempVideoFileInfo = new FileInfo(pptFilePath);
                if (tempVideoFileInfo.Length > maxFileSize)// 大于3MB,先解压
                {
                    var zipSrcFilePath = Path.ChangeExtension(pptFilePath, "zip");
                    // Moving the package to a .zip name frees pptFilePath, so the repacked package
                    // can be saved under the original name.
                    File.Move(pptFilePath, zipSrcFilePath);

                    tempDirPath = Path.Combine(Path.GetDirectoryName(zipSrcFilePath), Guid.NewGuid().ToString());
                    Directory.CreateDirectory(tempDirPath);
                    ZipFile.ExtractToDirectory(zipSrcFilePath, tempDirPath);

                    //取得目录下所有文件，并迭代
                    DirectoryInfo theFolder = new DirectoryInfo(Path.Combine(tempDirPath, "ppt\\media"));
                    foreach (FileInfo file in theFolder.GetFiles("*.*", SearchOption.AllDirectories))
                    {
                        if (file.Length > maxFileSize)// 大于3MB,生成剪贴文件
                        {
                            // 视频和音频，生成剪贴文件上传
                            var response = await NetworkUtil.getClipByInfoAsync(EncrypUtil.GetMD5FromFile(file.FullName), (int)file.Length, file.Extension);
                            if (response != null && response.result != null)
                            {
                                // Turns the extracted file path into an entry path relative to the
                                // package root, using the forward slashes that ZIP entry names
                                // use.
                                var pathstr = file.FullName.Replace(tempDirPath + "\\", "");
                                pathstr = pathstr.Replace("\\", "/");
                                PPTUtil.meidaList.Add(new CXMedia { path = pathstr, clipId = response.result });
                                // 删除原视频文件
                                File.Delete(file.FullName);
                            }
                        }
                    }
                    var separator = Path.DirectorySeparatorChar;
                    // The folder path is converted to forward slashes before it is added; the
                    // finally block still finds it, because Windows accepts either separator.
                    tempDirPath = tempDirPath.Replace(separator, '/');
                    Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile();
                    // The folder's contents go in at the archive root, which rebuilds the package
                    // layout without the deleted media files.
                    zip.AddDirectory(tempDirPath);
                    zip.Save(pptFilePath);
                }
            }
            finally
            {
                if (Directory.Exists(tempDirPath))
                {
                    Directory.Delete(tempDirPath, true);
                }
            }
            return true;
        }

        public static string GetAvatarByUserId(string userId)
        {
            string avatar = null;
            // Returns the avatar from the first collection, in dictionary enumeration order, whose
            // user list has this user id, or null when no collection has it.
            foreach (var docId in DocDic.Keys)
            {
                var cxUser = DocDic[docId].userList.Where(p => p.userId.Equals(userId)).FirstOrDefault();
                if (cxUser != null)
                {
                    avatar = cxUser.avatar;
                    break;
                }
            }
            return avatar;
        }

        public static bool IsEqualImage(string path1, string path2)
        {
            // Files count as equal when their MD5 hashes match, which compares the file bytes
            // rather than the decoded pixels.
            string md5_1 = EncrypUtil.GetMD5HashFromFile(path1);
            string md5_2 = EncrypUtil.GetMD5HashFromFile(path2);
            return md5_1.Equals(md5_2);
        }

        public static ImageBrush GetImage(string path)
        {
            ImageBrush image = new ImageBrush();
            // The path is treated as a relative URI, so it must resolve within the application's
            // resource or base location.
            BitmapImage bitmap = new BitmapImage(new Uri(path, UriKind.Relative));
            image.ImageSource = bitmap;
            return image;
        }
    }
}

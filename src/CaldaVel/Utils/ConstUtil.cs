/*
 * Compile-time constants: ribbon control ids, tag keys stored on presentations and slides, id
 * prefixes, slide status and reaction strings, date formats, size and paging limits, and
 * user-facing messages. The status strings equal the ESlideStatus member names, so they and
 * Enum.Parse agree. Per_Slice_Len is 5 * 1024 * 1024 = 5,242,880 bytes per upload slice. In
 * SizeMoreThanLimitMsg the caller replaces the # with the limit in MB. Because these are public
 * const, their values are copied into each referencing assembly at compile time, so a changed
 * value reaches a caller only after that caller is rebuilt.
 */
namespace CaldaVel.Utils
{
    /// <summary>
    /// 常量
    /// </summary>
    public class ConstUtil
    {
        #region 功能区控件 id（即 CXRibbon.xml 中控件的 id）
        /// <summary>
        /// Each value equals its constant's name and must match an id attribute in the ribbon
        /// markup exactly, case included.
        /// </summary>
        public const string CXMenu = "CXMenu";
        public const string GPMy = "GPMy";
        public const string GPDoc = "GPDoc";
        public const string GPVersion = "GPVersion";
        public const string GPAI = "GPAI";
        public const string GPTool = "GPTool";
        public const string GPAbout = "GPAbout";
        public const string LoginButton = "LoginButton";
        public const string MenuMyCX = "MenuMyCX";
        public const string SuperDocButton = "SuperDocButton";
        public const string CollaButton = "CollaButton";
        public const string SyncButton = "SyncButton";
        public const string InviteButton = "InviteButton";
        public const string ReviewDocButton = "ReviewDocButton";
        public const string ShareButton = "ShareButton";
        public const string VersionButton = "VersionButton";
        public const string ChatButton = "ChatButton";
        public const string MenuTeamworker = "MenuTeamworker";
        /// 指派菜单中“取消指派”按钮
        public const string CancelAssign = "CancelAssign";
        public const string MenuStatus = "MenuStatus";
        public const string WztButton = "WztButton";
        public const string DclButton = "DclButton";
        public const string JxzButton = "JxzButton";
        public const string YwcButton = "YwcButton";
        /// <summary>
        /// Toggle and plain variants have distinct ids, so both kinds can sit in the markup at the
        /// same time.
        /// </summary>
        public const string ZanToggleButton = "ZanToggleButton";
        public const string YiToggleButton = "YiToggleButton";
        public const string WaToggleButton = "WaToggleButton";
        public const string ZhaToggleButton = "ZhaToggleButton";
        public const string BangToggleButton = "BangToggleButton";
        public const string ZanButton = "ZanButton";
        public const string YiButton = "YiButton";
        public const string WaButton = "WaButton";
        public const string ZhaButton = "ZhaButton";
        public const string BangButton = "BangButton";
        public const string GenPPTButton = "GenPPTButton";
        public const string OptimizeContentButton = "OptimizeContentButton";
        public const string SmartPictureButton = "SmartPictureButton";
        public const string SplitSlideButton = "SplitSlideButton";
        public const string AddFontButton = "AddFontButton";
        public const string NoticeButton = "NoticeButton";
        public const string MenuAbout = "MenuAbout";
        public const string UpdateButton = "UpdateButton";
        public const string HelpCenterButton = "HelpCenterButton";
        public const string FeedbackButton = "FeedbackButton";
        #endregion

        #region 文稿、幻灯片上的标签（Tags）
        /// 文稿ID
        public const string PPTKey = "CXPPTID";
        /// 文稿分支ID
        public const string PPTBranchKey = "CXBRANCHID";
        /// 幻灯片版本ID
        public const string SlideVersionIdKey = "CXSLIDEVERSIONID";
        /// 文稿所在空间ID
        public const string SpaceId = "CXSPACEID";
        /// 文稿所在空间类型
        public const string SpaceType = "CXSPACETYPE";
        /// 文稿全部幻灯片ID（逗号分隔）
        public const string AllSlideIds = "CXALLSLIDEIDS";
        /// 本地删除的幻灯片ID
        public const string DELSlideIds = "CXDELSLIDEIDS";
        /// 是否已上传
        public const string IsUploadKey = "CXISUPLOAD";
        /// 从云端新插入的幻灯片
        public const string NewCloudSlide = "CXNEWCLOUDSLIDE";
        /// 当前幻灯片
        public const string PPTCurSlide = "CXCURSLIDE";
        /// 当前幻灯片修改时间
        public const string PPTCurSlideTime = "CXCURSLIDETIME";
        /// 打开文稿的窗口句柄
        public const string PPTHwindSession = "CXHWNDSESSION";
        /// 幻灯片MD5
        public const string PPTSlideMD5 = "CXSLIDEMD5";
        /// 幻灯片更新时间
        public const string PPTSlideUpdatedTime = "CXSLIDEUPDATEDTIME";
        /// 未升级为云文稿的标记
        public const string PPTUnUpgraded = "CXUNUPGRADED";
        /// 幻灯片上传会话
        public const string SlideUploadSession = "CXSLIDEUPLOADSESSION";
        /// 讨论标注形状名称前缀
        public const string CXChatShape = "CXChatShape";
        #endregion

        #region 文稿、分支、幻灯片ID的前缀
        /// 文稿ID前缀（文稿ID = 前缀 + 11位随机串）
        public const string PPTValuePrefix = "P";
        /// 已上传文稿的文稿ID开头
        public const string UploadedPPTIdPrefix = PPTValuePrefix;
        /// 分支ID前缀
        public const string PPTBranchValuePrefix = "B";
        /// 幻灯片ID前缀（在文稿ID之后）
        public const string PPTSlideNamePrefix = "S";
        /// 幻灯片版本前缀
        public const string PPTSlideVersionPrefix = "V";
        #endregion

        #region 幻灯片状态
        /// 无状态
        public const string NoStatus = "none";
        /// 待处理
        public const string Pending = "todo";
        /// 进行中
        public const string Processing = "doing";
        /// 已完成
        public const string Finished = "done";
        /// 选中标记
        public const string CheckString = " √";
        #endregion

        #region 表态
        /// 赞
        public const string Good = "good";
        /// 疑
        public const string Thinking = "thinking";
        /// 哇
        public const string Like = "like";
        /// 炸
        public const string Celebrate = "celebrate";
        /// 棒
        public const string Applause = "applause";
        #endregion

        #region 账号类型
        /// 个人版
        public const string Personal = "personal";
        /// 个人专业版
        public const string PersonalPro = "personalPro";
        #endregion

        #region 格式
        /// <summary>
        /// Custom .NET format strings: HH is the 24-hour hour, MM the month and mm the minute. With
        /// DateTime.ToString these three give 19, 16 and 10 characters.
        /// </summary>
        public const string DateTimeLongFormat = "yyyy-MM-dd HH:mm:ss";
        public const string DateTimeMidFormat = "yyyy-MM-dd HH:mm";
        public const string LongDateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Same pattern as DateTimeLongFormat under a separate name for SQLite values. With
        /// four-digit years, text in this form sorts in time order.
        /// </summary>
        public const string SqliteDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        #endregion

        #region 限制
        /// 上传文稿的最大页数
        public const int MaxSlideCount = 300;
        /// 每页条数
        public const int PageSize = 20;
        /// 分片上传每片大小
        public const int Per_Slice_Len = 5 * 1024 * 1024;
        /// 多线程下载的线程数
        public const int ThreadNum = 4;
        /// 导出幻灯片图片的宽度
        public const int SlideWidth = 1280;
        #endregion

        #region 其他
        /// 分页接口返回总条数的响应头
        public const string RecordTotalNum = "X-Total-Count";
        /// 默认字体颜色
        public const string FontColor = "#333333";
        /// 通知提示音（Resources 目录下）
        public const string NoticeSound = "notice.wav";
        #endregion

        #region 提示
        /// <summary>
        /// Shown to the user exactly as written.
        /// </summary>
        public const string NoInternetTip = "网络连接异常，请检查网络后重试。";
        public const string UploadNotice = "当前文稿有修改尚未上传，是否上传？";
        /// # 处替换为单个文稿大小上限（MB）
        public const string SizeMoreThanLimitMsg = "文稿大小超过#MB，无法上传。";
        #endregion
    }
}

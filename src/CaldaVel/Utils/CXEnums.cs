/*
 * Enumerations with lowercase member names, where each Description attribute holds the Chinese
 * label that EnumUtil.GetEnumDescription returns for display. DocService turns a server status
 * string into ESlideStatus with Enum.Parse, so for that enum the member names are the data, not
 * the labels: renaming a member breaks the parsing of that string. Members get implicit integer
 * values starting at 0, in declaration order.
 */
using System.ComponentModel;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 空间类型：个人空间 或者 团队空间
    /// </summary>
    public enum ESpaceType
    {
        [Description("个人空间")]
        user,
        [Description("团队空间")]
        team,
    }

    /// <summary>
    /// 幻灯片状态
    /// </summary>
    public enum ESlideStatus
    {
        /// <summary>
        /// none has the value 0, so default(ESlideStatus) is none; DocService's result keeps this
        /// value when no status is found.
        /// </summary>
        [Description("无状态")]
        none,
        [Description("待处理")]
        todo,
        [Description("进行中")]
        doing,
        [Description("已完成")]
        done,
    }

    /// <summary>
    /// 幻灯片讨论状态
    /// </summary>
    public enum ESlideChatStatus
    {
        /// <summary>
        /// opened is 0, the default value for this enum.
        /// </summary>
        [Description("未解决")]
        opened,
        [Description("已解决")]
        closed,
    }

    /// <summary>
    /// 消息提示类型
    /// </summary>
    public enum EMessageType
    {
        [Description("提示")]
        info,
        [Description("成功")]
        success,
        [Description("警告")]
        warning,
        [Description("错误")]
        error,
    }

    /// <summary>
    /// 性能统计的操作
    /// </summary>
    public enum EPerform
    {
        [Description("加载文稿列表")]
        loadDoc,
        [Description("打开文稿")]
        openDoc,
        [Description("上传文稿")]
        uploadDoc,
        [Description("上传版本")]
        uploadVer,
        [Description("版本比对")]
        compareVer,
        [Description("覆盖云端")]
        coverCloud,
        [Description("邀请成员")]
        inviteMember,
        [Description("邀请审阅")]
        inviteReview,
        [Description("指派成员")]
        updateAssign,
        [Description("更新状态")]
        updateStatus,
        [Description("更新讨论")]
        updateChat,
        [Description("开启分享")]
        openShare,
    }

    /// <summary>
    /// 操作日志的操作类型
    /// </summary>
    public enum EActionType
    {
        [Description("点击")]
        click,
        [Description("错误")]
        error,
        [Description("超出时限")]
        exceedLimit,
        [Description("开始登录")]
        startLogin,
        [Description("完成登录")]
        finishLogin,
        [Description("加载文稿")]
        loadDoc,
        [Description("打开文稿")]
        openPPT,
        [Description("激活彩漩")]
        activeCX,
    }

    /// <summary>
    /// 操作日志的关联对象类型
    /// </summary>
    public enum ERelationType
    {
        [Description("用户")]
        user,
        [Description("文稿")]
        doc,
        [Description("分支")]
        branch,
        [Description("幻灯片")]
        slide,
        [Description("版本")]
        version,
    }

    /// <summary>
    /// AI 生成内容的类型
    /// </summary>
    public enum EAIGCType
    {
        [Description("扩写内容")]
        expansion,
        [Description("概括要点")]
        summary,
        [Description("精简内容")]
        streamline,
        /// <summary>
        /// The underscore is part of the name, so ToString returns "image_generation".
        /// </summary>
        [Description("生成图片")]
        image_generation,
        [Description("搜索图片")]
        image_searching,
    }

    /// <summary>
    /// 通知状态
    /// </summary>
    public enum ENoticeStatus
    {
        [Description("未读")]
        unread,
        [Description("已读")]
        read,
    }

    /// <summary>
    /// 文稿类型
    /// </summary>
    public enum EDocType
    {
        [Description("演示文稿")]
        ppt,
    }

    /// <summary>
    /// 当前运行的程序
    /// </summary>
    public enum EProgram
    {
        /// <summary>
        /// The trailing underscore is needed because base is a C# keyword. ToString returns
        /// "base_", while GetEnumDescription returns the label.
        /// </summary>
        [Description("基础版")]
        base_,
    }
}

using System.ComponentModel;

namespace CaldaVel.Utils
{
    /// <summary>
    /// --"initial" : Create a task. default initial
    /// --"doing" : Before the end of a task.
    /// --"done" : Mission completed.
    /// </summary>
    public enum ETaskStatus
    {
        [Description("初始化")]
        initial,
        [Description("进行中")]
        doing,
        [Description("完成")]
        done,
    }
    public enum ETeamMemberStatus
    {

        [Description("激活状态")]
        activated,
        [Description("邀请，未激活状态")]
        invited,
        [Description("暂停状态")]
        suspended,
    }
    public enum EUserRegisterStatus
    {
        [Description("用户已注册")]
        session,
        [Description("用户未注册")]
        user
    }
    /// <summary>
    /// Role of User invited .models other than 0 as stay .use for tb_campaign_users
    /// </summary>
    /// when Role == "suspend || remove", want to activated as member, need invited again
    public enum EUserRole
    {
        /// <summary>
        /// Values run 0 to 6 in declaration order, so inserting a member shifts every later value.
        /// </summary>
        [Description("成员")]
        member,
        [Description("拥有者")]
        owner,
        [Description("管理员")]
        admin,
        [Description("移除")]
        remove,
        [Description("非成员，即跟文稿没关联")]
        none,
        [Description("编辑者")]
        editor,
        /// <summary>
        /// editer reuses editor's value, so both compare equal.
        /// </summary>
        [Description("阅读者")]
        reader,
        /// 旧写法，同 editor
        [Description("编辑者")]
        editer = editor,
    }

    public enum EUserType
    {
        /// <summary>
        /// Numbering starts at 1, so default(EUserType), which is 0, is no named member.
        /// </summary>
        WechatUser = 1,
        MobileUser = 2,
    }
}

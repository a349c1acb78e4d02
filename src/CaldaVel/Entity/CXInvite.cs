namespace CaldaVel.Entity
{
    /// 邀请链接
    public class CXInvite
    {
        /// <summary>
        /// Identifier of the invite link itself, separate from its invite code.
        /// </summary>
        public string id { get; set; }
        /// 邀请码
        public string code { get; set; }
        /// 加入后的角色
        public string role { get; set; }
        /// 状态：disabled 为已关闭
        public string status { get; set; }
        /// 有效期：1 hour、24 hours …
        public string duration { get; set; }
        /// 到期说明
        public string expiredString { get; set; }
    }
}

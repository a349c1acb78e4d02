namespace CaldaVel.Entity
{
    /// 微信扫码结果
    public class CXWebChatCheck
    {
        /// 状态：pending 为未扫码
        public string status { get; set; }
        /// 授权码
        public string code { get; set; }
    }
}

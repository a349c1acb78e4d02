namespace CaldaVel.Entity
{
    /// 微信登录二维码
    public class CXQrcode
    {
        /// <summary>
        /// Identifier of this login QR code, separate from its image address.
        /// </summary>
        public string uid { get; set; }
        /// 二维码图片地址
        public string url { get; set; }
    }
}

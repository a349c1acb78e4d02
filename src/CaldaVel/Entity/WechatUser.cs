namespace CaldaVel.Entity
{
    /// 微信用户
    public class WechatUser
    {
    }
}

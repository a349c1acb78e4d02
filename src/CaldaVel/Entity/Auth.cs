namespace CaldaVel.Entity
{
    /// 用户权限
    public class Auth
    {
    }
}

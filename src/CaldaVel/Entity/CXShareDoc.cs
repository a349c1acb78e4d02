namespace CaldaVel.Entity
{
    /// 分享的文稿
    public class CXShareDoc
    {
    }
}

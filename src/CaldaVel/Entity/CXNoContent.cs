namespace CaldaVel.Entity
{
    /// 空内容
    public class CXNoContent
    {
    }
}

namespace CaldaVel.Entity
{
    /// 模板
    public class CXTemplate
    {
    }
}

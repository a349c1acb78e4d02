namespace CaldaVel.Entity
{
    /// 模板详情
    public class CXTemplateDetail
    {
    }
}

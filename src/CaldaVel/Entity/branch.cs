namespace CaldaVel.Entity
{
    /// 资料文件的分支
    public class branch
    {
    }
}

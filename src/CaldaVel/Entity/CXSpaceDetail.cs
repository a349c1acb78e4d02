namespace CaldaVel.Entity
{
    /// 空间详情
    public class CXSpaceDetail
    {
        /// 格者AI可用次数
        public int zaldanoAITimes { get; set; }
    }
}

namespace CaldaVel.Entity
{
    /// AI 流式结果的一条事件
    public class SSEEvent
    {
        /// 新增的内容
        public CXStringContent delta { get; set; }
    }
}

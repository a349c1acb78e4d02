namespace CaldaVel.Entity
{
    /// 文稿实时事件（socket 推送）
    public class CXEvent
    {
        /// 事件类型
        public string type { get; set; }
        /// <summary>
        /// Document the event belongs to; targetId points to an item inside it.
        /// </summary>
        public string docId { get; set; }
        /// 事件目标ID（幻灯片、讨论、版本等）
        public string targetId { get; set; }
        /// 新值（JSON 字符串）
        public string value { get; set; }
        /// 旧值（JSON 字符串）
        public string prev { get; set; }
    }
}

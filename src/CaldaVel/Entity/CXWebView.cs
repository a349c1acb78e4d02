namespace CaldaVel.Entity
{
    /// 网页发来的消息
    public class CXWebView
    {
        /// 动作：genImg 等
        public string action { get; set; }
        /// 文件地址或文本
        public string file { get; set; }
        /// <summary>
        /// Document the message refers to, plus a type qualifying the action.
        /// </summary>
        public string docId { get; set; }
        public string type { get; set; }
    }
}

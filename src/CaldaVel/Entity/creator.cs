namespace CaldaVel.Entity
{
    /// 创建者
    public class creator
    {
        /// <summary>
        /// Minimal user identity embedded in notices and in notice content.
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        public string avatar { get; set; }
        /// 用户类型（个人版、专业版等）
        public string type { get; set; }
    }
}

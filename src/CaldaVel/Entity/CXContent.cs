namespace CaldaVel.Entity
{
    /// 通知内容（CXNotice.content 中的 JSON）
    public class CXContent
    {
        /// 目标名称（文稿名等）
        public string targetName { get; set; }
        /// 相关的协作者
        public creator user { get; set; }
        /// 角色
        public string role { get; set; }
        /// 观看时长（秒）
        public int duration { get; set; }
    }
}

namespace CaldaVel.Entity
{
    /// 服务端任务
    public class CXTask
    {
        /// <summary>
        /// Task identifier; the task has finished once status reads done.
        /// </summary>
        public string id { get; set; }
        /// 状态：initial、doing、done
        public string status { get; set; }
        /// 任务目标ID（文稿ID）
        public string targetId { get; set; }
    }
}

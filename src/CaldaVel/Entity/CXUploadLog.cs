using System;

namespace CaldaVel.Entity
{
    /// 上传的操作日志
    public class CXUploadLog
    {
        /// <summary>
        /// One logged operation: the kind of target, which target, and the action.
        /// </summary>
        public string targetType { get; set; }
        public string targetId { get; set; }
        public string action { get; set; }
        public string content { get; set; }
        public DateTime createdAt { get; set; }
    }
}

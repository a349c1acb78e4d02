/*
 * Describes a file with its size, slide count, default branch id and nested branch detail. Most
 * string fields default to empty; isDeleted is a string, not a bool, and userId, slides and branch
 * may be null.
 */
using System;

namespace CaldaVel.Entity
{
    /// 文件详情
    public class CXPPTDetail
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
        public string defaultBranchId { get; set; } = string.Empty;
        public string isDeleted { get; set; } = string.Empty;
        public string userId { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public int slideNum { get; set; }
        public DateTime updatedAt { get; set; }
        public string slides { get; set; }

        /// 分支
        public CXPPTBranchDetail branch { get; set; }
        public DateTime createdAt { get; set; }
    }
}

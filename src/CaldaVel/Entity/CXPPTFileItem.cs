/*
 * Top-level file record as listed to the user, with snapshot image lists, size, dimensions,
 * creator, owning user and branch. Both image arrays start empty, so code can iterate them without
 * a null check unless a caller assigns null.
 */
using System;

namespace CaldaVel.Entity
{
    /// 资料文件:一个文件包含三个层级： 文件、分支、版本
    public class CXPPTFileItem
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
        public string defaultBranchId { get; set; } = string.Empty;
        public string slides { get; set; } = string.Empty;
        public string isDeleted { get; set; }
        public string[] snapImages { get; set; } = new string[] {};
        public string[] smallSnapImages { get; set; } = new string[] { };
        public string userId { get; set; }
        /// <summary>
        /// totalBytes is an int, so sizes above int.MaxValue bytes (about 2 GB) do not fit.
        /// </summary>
        public int totalBytes { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public int slideNum { get; set; }
        public creator creator { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime updatedAt { get; set; }
        public pptUser pptUser { get; set; }
        public branch branch { get; set; }
        public string avatar { get; set; }

        /// 未解决的评论数
        public int unsolvedSlideNum { get; set; }
    }
}

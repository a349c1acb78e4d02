/*
 * Describes one version of a slide page: its snapshot images, file path, notes and extracted text,
 * page number and version number. All string fields except creatorId default to empty; isDeleted
 * is a string rather than a bool.
 */
using System;

namespace CaldaVel.Entity
{
    /// 资料的版本项
    public class CXPPTVersionItem
    {
        public string id { get; set; } = string.Empty;
        public string snapImage { get; set; } = string.Empty;
        public string smallSnapImage { get; set; } = string.Empty;
        public string path { get; set; } = string.Empty;
        public string pptId { get; set; } = string.Empty;
        public string slideId { get; set; } = string.Empty;
        public string notes { get; set; } = string.Empty;
        public string text { get; set; } = string.Empty;
        public string isDeleted { get; set; } = string.Empty;

        /// 页码
        public int pageNo { get; set; }
        /// 版本号
        public int version { get; set; }
        public string creatorId { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime updatedAt { get; set; }
    }
}

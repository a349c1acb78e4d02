/*
 * Describes one branch of a file: its storage and preview paths, slide count, publish and preview
 * times, and the versions it holds. String fields start empty rather than null, except
 * sortedSlideIds and slideId; versions stays null until assigned.
 */
using System;

namespace CaldaVel.Entity
{
    /// 分支资料详情
    public class CXPPTBranchDetail
    {
        public string id { get; set; } = string.Empty;
        public string path { get; set; } = string.Empty;
        public string previewPath { get; set; } = string.Empty;
        public string pptId { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public int slideNum { get; set; }
        public string versionIds { get; set; } = string.Empty;
        public DateTime updatedAt { get; set; }
        public DateTime? previewedAt { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime? publishedAt { get; set; }
        public string sortedSlideIds { get; set; }
        public string slideId { get; set; }

        /// 分支的版本信息
        public CXPPTVersionItem[] versions { get; set; }
    }
}

/*
 * Describes one saved version of a slide, linking slide, document and version ids with image
 * paths, highlight strings and the resolved creator. Unlike the other entities here, isDeleted is
 * a bool; deletedAt is null when no deletion time is set.
 */
using System;

namespace CaldaVel.Entity
{
    /// 幻灯片版本
    public class CXSlideVersion
    {
        public string snapImage { get; set; }
        public string smallSnapImage { get; set; }
        public string smallImage { get; set; }
        public string path { get; set; }
        public string id { get; set; }
        public string versionId { get; set; }
        public string docId { get; set; }
        public string docName { get; set; }
        public string slideId { get; set; }
        public int version { get; set; }
        public string[] highlight { get; set; }
        public bool isDeleted { get; set; }
        public string creatorId { get; set; }
        public DateTime? deletedAt { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime updatedAt { get; set; }
        public creator creator { get; set; }
    }
}

using System;

namespace CaldaVel.Entity
{
    /// 搜索到的幻灯片
    public class CXSearchSlide
    {
        public string docId { get; set; }
        public string docName { get; set; }
        /// 文稿下载地址
        public string docPath { get; set; }
        public string slideId { get; set; }
        /// 幻灯片下载地址
        public string slidePath { get; set; }
        /// <summary>
        /// Version record of the slide; its number is held in version.
        /// </summary>
        public string versionId { get; set; }
        /// 版本号
        public int version { get; set; }
        public string imagePath { get; set; }
        /// 页码说明
        public string page { get; set; }
        /// <summary>
        /// Creator name as plain text, not the creator class.
        /// </summary>
        public string creator { get; set; }
        public DateTime createdAt { get; set; }
        /// 搜索词
        public string searchWord { get; set; }
    }
}

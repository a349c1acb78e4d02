namespace CaldaVel.Entity
{
    /// 文稿中的媒体文件
    public class CXMedia
    {
        /// 文件在文稿包中的路径
        public string path { get; set; }
        /// 上传后的片段ID
        public string clipId { get; set; }
    }
}

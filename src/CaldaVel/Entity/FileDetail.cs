namespace CaldaVel.Entity
{
    /// 申请上传令牌的文件信息
    public class FileDetail
    {
        /// <summary>
        /// Name, size in bytes and hash of the file to upload.
        /// </summary>
        public string name { get; set; }
        public long bytes { get; set; }
        public string hash { get; set; }
        /// 是否分片上传
        public bool multipart { get; set; }
    }
}

namespace CaldaVel.Entity
{
    /// 文件上传令牌
    public class FileToken
    {
        /// <summary>
        /// Token identifier; auth signs a single upload, and the multipart fields apply to split
        /// uploads.
        /// </summary>
        public string id { get; set; }
        public string key { get; set; }
        public string cloudPlatform { get; set; }
        public CXAuth auth { get; set; }
        /// 分片大小
        public int multipartPartSize { get; set; }
        /// 分片上传的签名
        public CXAuth multipartPartAuths { get; set; }
    }
}

namespace CaldaVel.Entity
{
    /// 上传签名的请求头
    public class CXHeader
    {
        /// Content-Type
        public string Content_Type { get; set; }
        /// Content-Length
        public int Content_Length { get; set; }
        /// x-oss-date
        public string x_oss_date { get; set; }
        /// x-oss-meta-md5
        public string x_oss_meta_md5 { get; set; }
        /// x-oss-storage-class
        public string x_oss_storage_class { get; set; }
    }
}

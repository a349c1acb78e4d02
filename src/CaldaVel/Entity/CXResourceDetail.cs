namespace CaldaVel.Entity
{
    /// 资源详情
    public class CXResourceDetail
    {
        /// 扩展名
        public string ext { get; set; }
        /// 下载地址
        public string path { get; set; }
    }
}

namespace CaldaVel.Entity
{
    /// 搜索页选中的项（文稿或幻灯片）
    public class CXSearchData
    {
        /// 类型：doc、slide
        public string type { get; set; }
        /// 文稿ID 或 版本ID
        public string id { get; set; }
        /// 缩略图地址
        public string avatar { get; set; }
    }
}

namespace CaldaVel.Entity
{
    /// 资源
    public class CXResource
    {
        /// <summary>
        /// Resource identifier; the extension is given separately in ext.
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        /// 扩展名
        public string ext { get; set; }
    }
}

namespace CaldaVel.Entity
{
    /// 上传签名
    public class CXAuth
    {
        /// <summary>
        /// Upload target; send the Authorization value and headers along with it.
        /// </summary>
        public string url { get; set; }
        public string Authorization { get; set; }
        public CXHeader headers { get; set; }
    }
}

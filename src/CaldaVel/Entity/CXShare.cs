namespace CaldaVel.Entity
{
    /// 分享
    public class CXShare
    {
        /// <summary>
        /// Share identifier, as referenced by CXSuperDoc.defaultShareId.
        /// </summary>
        public string id { get; set; }
    }
}

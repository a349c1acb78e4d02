namespace CaldaVel.Entity
{
    /// 文稿成员
    public class pptUser
    {
        /// <summary>
        /// Membership record id, distinct from userId, which identifies the member's account.
        /// </summary>
        public string id { get; set; }
        public string userId { get; set; }
        public string role { get; set; }
        public string name { get; set; }
        public string mobile { get; set; }
        public string avatar { get; set; }
        public string type { get; set; }
        /// 成员对应的用户
        public CXUser user { get; set; }
    }
}

namespace CaldaVel.Entity
{
    /// 云文稿
    public class CXSuperDoc
    {
        /// <summary>
        /// Several fields below are strings such as yes, no, user or team; compare them as text.
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        /// 扩展名
        public string ext { get; set; }
        /// 文稿类型（ppt 等）
        public string type { get; set; }
        public string hash { get; set; }
        public string creatorId { get; set; }
        /// <summary>
        /// Owning space; spaceType tells whether it is a user or team space.
        /// </summary>
        public string spaceId { get; set; }
        /// 空间类型：user、team
        public string spaceType { get; set; }
        /// 是否团队公开
        public bool isPublic { get; set; }
        /// 是否云文稿：yes、no
        public string super { get; set; }
        /// 是否违规：yes、no
        public string illegal { get; set; }
        /// 默认分享ID
        public string defaultShareId { get; set; }
        /// 文稿成员上限
        public int maxDocUserNum { get; set; }
        /// 文稿成员数
        public int userNum { get; set; }
    }
}

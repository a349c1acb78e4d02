/*
 * Records one like on a target by a creator, with the time it was made.
 */
using System;

namespace CaldaVel.Entity
{
    /// 聊天赞
    public class CXLike
    {
        public string targetId { get; set; }       // 目标ID
        public string like { get; set; }
        public string creatorId { get; set; }
        public DateTime createdAt { get; set; }
    }
}

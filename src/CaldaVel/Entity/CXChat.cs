/*
 * Holds one chat message on a slide of a presentation version, keeping raw ids alongside resolved
 * creator objects, a reply count and the id of the message it replies to.
 */
using System;

namespace CaldaVel.Entity
{
    /// 聊天
    public class CXChat
    {
        public string id { get; set; }
        public string pptId { get; set; }
        public string repliedId { get; set; }
        public int replyNum { get; set; }
        public string status { get; set; }
        public string slideId { get; set; }
        public string versionId { get; set; }
        public int duration { get; set; }
        public string content { get; set; }
        public string voice { get; set; }
        /// <summary>
        /// Mentioned ids arrive as one string while mentionUsers holds the resolved objects;
        /// nothing here keeps the two in step.
        /// </summary>
        public string mentionUserIds { get; set; }
        public string creatorId { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime updatedAt { get; set; }

        public creator creator { get; set; }
        public creator[] mentionUsers { get; set; }
        public string area { get; set; }
    }
}

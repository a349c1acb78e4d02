using System;

namespace CaldaVel.Entity
{
    /// 上传结果
    public class CXUploadedInfo
    {
        /// <summary>
        /// Identifier the server gave the upload, together with its update time.
        /// </summary>
        public string id { get; set; }
        public DateTime updatedAt { get; set; }
    }
}

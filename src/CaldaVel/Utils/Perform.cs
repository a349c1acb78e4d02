/*
 * Plain data holder for one timed operation: its key, kind, start and end times, and size.
 */
using System;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 一次操作的耗时记录
    /// </summary>
    public class Perform
    {
        public string key { get; set; }
        public EPerform ePerform { get; set; }
        public DateTime beginAt { get; set; }
        public DateTime endAt { get; set; }
        /// 大小（页数或 MB）
        public long size { get; set; }
    }
}

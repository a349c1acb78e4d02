namespace CaldaVel.Entity
{
    /// 事件中的变更项（CXEvent.value / prev）
    public class itemStatus
    {
        /// <summary>
        /// Parsed from CXEvent value or prev; deletedAt stays a string, not a date.
        /// </summary>
        public string slideId { get; set; }
        public string versionId { get; set; }
        public string value { get; set; }
        public string deletedAt { get; set; }
    }
}

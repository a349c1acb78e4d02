namespace CaldaVel.Entity
{
    /// AI 生成的大纲
    public class CXGenDoc
    {
        /// <summary>
        /// Outline produced by the AI, held as a single string.
        /// </summary>
        public string outline { get; set; }
    }
}

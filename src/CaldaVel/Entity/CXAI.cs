namespace CaldaVel.Entity
{
    /// AI 结果
    public class CXAI
    {
        /// 结果格式：txt、image
        public string format { get; set; }
        /// <summary>
        /// Result text; an image result is given by the addresses in images.
        /// </summary>
        public string rawText { get; set; }
        /// 图片地址
        public string[] images { get; set; }
    }
}

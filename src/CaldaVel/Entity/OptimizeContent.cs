namespace CaldaVel.Entity
{
    /// 交给网页优化的文本
    public class OptimizeContent
    {
        /// <summary>
        /// Slide and shape that identify where the text belongs.
        /// </summary>
        public string slideId { get; set; }
        public string shapeId { get; set; }
        public string content { get; set; }
    }
}

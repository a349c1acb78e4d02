namespace CaldaVel.Entity
{
    /// AI 生成的演示文稿
    public class GenDocSlides
    {
        /// 文稿下载地址
        public string path { get; set; }
    }
}

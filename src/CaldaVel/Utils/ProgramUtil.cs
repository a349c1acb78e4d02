namespace CaldaVel.Utils
{
    /// <summary>
    /// 当前运行的程序
    /// </summary>
    public class ProgramUtil
    {
        /// <summary>
        /// 当前程序，默认基础版
        /// </summary>
        public static EProgram CurProgram { get; set; } = EProgram.base_;
    }
}

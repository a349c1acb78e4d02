/*
 * Wraps a single content value typed as object, so any value fits.
 */
namespace CaldaVel.Entity
{
    /// 字符串内容
    public class CXStringContent
    {
        public object content { get; set; }
    }
}

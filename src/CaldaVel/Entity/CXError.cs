/*
 * Carries an error code and message, with shared static instances for common outcomes and a
 * factory for ad-hoc unknown errors. CXResponse treats a code equal to the code of success as a
 * successful call.
 */
namespace CaldaVel.Entity
{
    /// 错误对象
    public class CXError
    {
        public static string NotFound = "notFound";
        /// <summary>
        /// These instances are shared by reference and have settable properties, so changing one
        /// alters it for every later user.
        /// </summary>
        public static CXError unkownType = new CXError
        {
            code = "UnkownType",
            message = "不能正确解析返回数据"
        };
        public static CXError notLogin = new CXError
        {
            code = "NotLogin",
            message = "用户未登录"
        };
        public static CXError serverError = new CXError
        {
            code = "ServerError",
            message = "服务器返回异常"
        };
        public static CXError success = new CXError
        {
            code = "Ok",
            message = "成功"
        };
        public static CXError notFound = new CXError
        {
            code = CXError.NotFound,
            message = "用户未注册"
        };
        public static CXError unauthorized = new CXError
        {
            code = "unauthorized",
            message = "登录已过期"
        };
        public string code { get; set; } = "UnkownError";
        public string message { get; set; } = "不能解析错误返回结果";
        public object[] data { get; set; } = new object[0];
        /// <summary>
        /// Returns a fresh instance on each call, so callers may change it freely.
        /// </summary>
        public static CXError unkownError(string message = "未知错误")
        {
            return new CXError { code = "UnkownError", message = message };
        }
    }
}

/*
 * Pairs an error with the result of one request; success holds when error is null or its code
 * equals "Ok", the code of CXError.success.
 */
namespace CaldaVel.Entity
{
    // 响应结果
    public class CXResponse <T> {
        public CXResponse(CXError error, T result)
        {
            this.error = error;
            this.result = result;
        }

        public CXError error;
        public T result;

        /// 请求是否成功
        public bool success
        {
            get { return error == null || error.code == CXError.success.code; }
        }
    }
}

namespace CaldaVel.Entity
{
    // 响应结果
    public class CXResponse <T> where T : class {
        public CXResponse(CXError error, T result)
        {
            this.error = error;
            this.result = result;
        }

        public CXError error;
        public T result;
    }
}

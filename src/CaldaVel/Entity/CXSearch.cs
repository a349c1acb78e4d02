namespace CaldaVel.Entity
{
    /// 搜索页发来的消息
    public class CXSearch
    {
        /// <summary>
        /// The selected document or slide carried by the message.
        /// </summary>
        public CXSearchData data { get; set; }
    }
}

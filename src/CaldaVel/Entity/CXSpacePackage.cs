using System;

namespace CaldaVel.Entity
{
    /// 空间套餐
    public class CXSpacePackage
    {
        /// 数量
        public int amount { get; set; }
        /// 到期时间
        public DateTime endTime { get; set; }
    }
}

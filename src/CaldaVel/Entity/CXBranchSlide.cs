using System;

namespace CaldaVel.Entity
{
    /// 分支上的幻灯片
    public class CXBranchSlide
    {
        /// <summary>
        /// Time this slide was last changed on its branch.
        /// </summary>
        public DateTime updatedAt { get; set; }
    }
}

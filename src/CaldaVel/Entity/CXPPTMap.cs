using System.Collections.Generic;

namespace CaldaVel.Entity
{
    /// 旧文稿ID与新ID的对应
    public class CXPPTMap
    {
        /// 新的文稿ID
        public string newId { get; set; }
        /// 分支：旧ID -> 新ID
        public Dictionary<string, string> branchs { get; set; }
        /// 版本：幻灯片名称 -> 版本ID
        public Dictionary<string, string> versions { get; set; }
    }
}

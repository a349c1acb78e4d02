using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CaldaVel.Entity
{
    /// 一个文稿的幻灯片和成员缓存
    public class CXSlideCollection
    {
        /// <summary>
        /// Per-document cache; userList is observable so bound lists follow its changes.
        /// </summary>
        public List<CXPPTSlideItem> SlideList { get; set; }
        public ObservableCollection<CXUser> userList { get; set; }
    }
}

/*
 * Ties one slide to a branch and its current version, and also holds client-side lists: older
 * versions as CXDoc entries, and resolved and unresolved chats. The class raises no change events,
 * so bindings do not see a list being replaced, while adding to or removing from the
 * ObservableCollections does notify them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CaldaVel.Entity
{
    /// 资料的分页项(可以为当前分支对应的版本项或分支项)
    public class CXPPTSlideItem
    {
        /// 当前分支的id,可能多个不同分支都存在此项
        public string branchId { get; set; }
        /// 页码索引id(对于一个ppt不变的ID,可用于和paper联动)
        public string slideId { get; set; }
        /// <summary>
        /// version may be null; versionId and versionNum are separate fields and are not derived
        /// from it.
        /// </summary>
        public CXSlideVersion version { get; set; }
        public string hidden { get; set; }
        public string userId { get; set; }
        /// 版本号
        public int versionNum { get; set; }
        public DateTime updatedAt { get; set; }
        public DateTime? deletedAt { get; set; }
        public DateTime createdAt { get; set; }
        public int slideOrder { get; set; }
        public string versionId { get; set; }
        public string notes { get; set; }
        public CXBranchSlide branchSlide { get; set; }
        public string id { get; set; } = string.Empty;
        public string pptId { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
        public string isDeleted { get; set; } = string.Empty;
        /// 当前slide的旧版本，用于回退到版本
        public List<CXDoc> versionList { get; set; }
        public ObservableCollection<UserChat> resolvedList { get; set; }

        public ObservableCollection<UserChat> unresolvedList { get; set; }
    }
}

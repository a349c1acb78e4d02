using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CaldaVel.Entity
{
    /// 幻灯片讨论（显示用）
    public class UserChat : INotifyPropertyChanged
    {
        /// <summary>
        /// Each flag below has its own field and none is derived from another. Callers must keep
        /// pairs such as replied and notReplied, or isPlay and isStop, consistent.
        /// </summary>
        private bool _replied;
        private bool _notReplied;
        private bool _hasReply;
        private bool _isExpanded;
        private bool _showUserList;
        private bool _isPlay;
        private bool _isStop;
        private string _status;
        /// <summary>
        /// Starts null; hasReply is not computed from this list and must be set alongside it.
        /// </summary>
        private ObservableCollection<UserChat> _replyList;

        /// <summary>
        /// Plain auto-properties, including creatorList, raise no PropertyChanged, so bound views
        /// miss later changes to them.
        /// </summary>
        public string id { get; set; }
        public string creatorId { get; set; }
        /// 创建者名称
        public string creator { get; set; }
        /// 创建者头像（本地路径）
        public string avatar { get; set; }
        public string content { get; set; }
        public DateTime createdAt { get; set; }
        /// 语音地址
        public string voice { get; set; }
        /// 语音时长（秒）
        public int duration { get; set; }
        /// 标注区域
        public string area { get; set; }
        /// 是否有标注
        public bool isAnnotation { get; set; }
        /// 是否自己创建
        public bool isOwner { get; set; }
        /// 是否显示操作按钮
        public bool showButton { get; set; }
        /// 是否可删除回复
        public bool removeReply { get; set; }
        /// 可 @ 的成员
        public ObservableCollection<CXUser> creatorList { get; set; }

        /// 是否正在回复
        public bool replied
        {
            get { return _replied; }
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                _replied = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("replied"));
                }
            }
        }

        /// 是否显示回复按钮
        public bool notReplied
        {
            get { return _notReplied; }
            set
            {
                _notReplied = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("notReplied"));
                }
            }
        }

        /// 是否有回复
        public bool hasReply
        {
            get { return _hasReply; }
            set
            {
                _hasReply = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("hasReply"));
                }
            }
        }

        /// 是否展开回复
        public bool isExpanded
        {
            // Expansion state only; it neither loads nor clears replyList.
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isExpanded"));
                }
            }
        }

        /// 是否显示 @ 成员列表
        public bool showUserList
        {
            get { return _showUserList; }
            set
            {
                _showUserList = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("showUserList"));
                }
            }
        }

        /// 是否显示播放
        public bool isPlay
        {
            get { return _isPlay; }
            set
            {
                _isPlay = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isPlay"));
                }
            }
        }

        /// 是否显示停止
        public bool isStop
        {
            get { return _isStop; }
            set
            {
                _isStop = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isStop"));
                }
            }
        }

        /// 状态：opened、closed
        public string status
        {
            get { return _status; }
            set
            {
                // Expected values are opened or closed; any other string is stored as given.
                _status = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("status"));
                }
            }
        }

        /// 回复
        public ObservableCollection<UserChat> replyList
        {
            get { return _replyList; }
            set
            {
                // Notifies only when the whole list is replaced. Adding or removing replies is
                // reported by the collection itself.
                _replyList = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("replyList"));
                }
            }
        }

        /// <summary>
        /// Handlers run synchronously inside the setter that raised the event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
